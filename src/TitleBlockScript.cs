/*
 * Keeps an ordered list of title-block rows under a parent and stacks them vertically, resizing
 * this object's RectTransform to their total height. Start seeds the list from the parent's
 * existing children. AddBlock inserts a prefab row after a given row, and ImportBlock appends a
 * row with saved text. The list order drives both sibling order and position in Repositionblocks.
 * After each layout, the legend found in the scene is asked to relayout when it is docked above
 * the title block.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TitleBlockScript : MonoBehaviour
{
    public GameObject prefab;
    public Transform TitleblockParent;
    public bool isEditing = false;
    private LegendScript legend;

    [Header("")]
    public List<GameObject> blocks = new List<GameObject>();

    public void Start()
    {
        // This stays null when no legend is in the scene, and Repositionblocks checks for that.
        legend = FindFirstObjectByType<LegendScript>();
        blocks.Clear();
        for(int i = 0; i < TitleblockParent.childCount; i++)
        { 
            blocks.Add(TitleblockParent.GetChild(i).gameObject);
        }
        Repositionblocks();
    }


    public void SetEditing(bool editing)
    {
        isEditing = editing;
    }

    public void AddBlock(GameObject currentBlock)
    {
        // Build Spawn Position
        float xPos = currentBlock.transform.localPosition.x;
        float yPos = currentBlock.transform.localPosition.y + currentBlock.GetComponent<RectTransform>().sizeDelta.y;
        Vector3 spawnPos = new Vector3(xPos, yPos, 0);

        // Get Position
        int index;
        // If currentBlock isn't in the list, IndexOf gives -1 and the new row is inserted at the
        // front.
        if (currentBlock != null)
        {
            index = blocks.IndexOf(currentBlock);
        }
        else
        {
            index = 0;
        }

        // Build Object
        GameObject NewBlock = Instantiate(prefab, spawnPos, Quaternion.identity, TitleblockParent);
        NewBlock.transform.localPosition = spawnPos;
        NewBlock.gameObject.name = "Block";
        blocks.Insert(index + 1, NewBlock); 
        // The name carries the row's list index at insertion time; later insertions don't rename
        // existing rows.
        int Posindex = blocks.IndexOf(NewBlock);
        NewBlock.gameObject.name = "Block" + Posindex;


        if (currentBlock != null)
        {
            currentBlock.GetComponent<BlockScript>().ManageBlockMenu.SetActive(false);
        }
        // Only the new row's menu is left shown. Repositionblocks then replaces the spawn position
        // with the row's place in the stack.
        NewBlock.GetComponent<BlockScript>().ManageBlockMenu.SetActive(true);

        Repositionblocks();
    }

    public void ImportBlock(string HeaderText,string ContentText,bool isplaceholder) // This method is only used for importing the saved block
    {
        // Imported rows are appended at the end at position zero and stay there until
        // Repositionblocks runs. With isplaceholder, the text goes into the fields' placeholder
        // labels and the fields themselves stay empty.
        GameObject NewBlock = Instantiate(prefab, TitleblockParent.transform.localPosition, Quaternion.identity, TitleblockParent);
        blocks.Add(NewBlock);
        NewBlock.transform.localPosition = new Vector3(0,0,0);
        BlockScript newBS = NewBlock.GetComponent<BlockScript>();
        if (isplaceholder)
        {
            newBS.HeaderText.placeholder.GetComponent<TextMeshProUGUI>().text = HeaderText;
            newBS.ContentText.placeholder.GetComponent<TextMeshProUGUI>().text = ContentText;
        }
        else
        {
            newBS.HeaderText.text = HeaderText;
            newBS.ContentText.text = ContentText;
        }
        NewBlock.gameObject.name = HeaderText;
    }


    // Methods to match my value changes
    public void HideAllPrompt()
    {
        foreach (GameObject block in blocks)
        {
            BlockScript bs = block.GetComponent<BlockScript>();
            if (bs != null)
            {
                bs.ManageBlockMenu.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Hides every row's menu except the one whose GameObject is Prompt, so opening one menu closes
    /// the others.
    /// </summary>
    public void HideAllExcept(GameObject Prompt)
    {
        foreach (GameObject block in blocks)
        {
            BlockScript bs = block.GetComponent<BlockScript>();
            if (bs != null && bs.ManageBlockMenu.gameObject != Prompt)
            {
                bs.ManageBlockMenu.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Sibling order is rebuilt from the list first. Each row is then placed at the previous row's
    /// Y plus that row's height, and takes its X, so rows stack upward from Y 0 in list order.
    /// Example: heights of 30 and 50 put three rows at 0, 30 and 80.
    /// </summary>
    public void Repositionblocks()
    {
        int count = blocks.Count;
        if (count == 0) return;

        for (int i = 0; i < count; i++)
        {
            if (blocks[i] != null)
            {
                blocks[i].transform.SetSiblingIndex(i);
            }
        }

        // Anchor first at top
        RectTransform first = blocks[0].GetComponent<RectTransform>();
        first.localPosition = new Vector3(first.localPosition.x, 0);

        // Stack the rest
        for (int i = 1; i < count; i++)
        {
            RectTransform prev = blocks[i - 1].GetComponent<RectTransform>();
            RectTransform current = blocks[i].GetComponent<RectTransform>();

            float newY = prev.localPosition.y + prev.sizeDelta.y;
            current.localPosition = new Vector3(prev.localPosition.x, newY);
        }

        UpdateTitleBlockHeight();
        if (legend != null && legend.CurrentDockState == LegendScript.LegendDockState.AboveTitleBlock) legend.ScheduleLegendLayout();
    }


    /// <summary>
    /// Rows tagged Legend aren't destroyed, but they are still dropped from the list.
    /// </summary>
    public void DestroyBlocks()
    {
        foreach (GameObject block in blocks)
        {
            if (block.gameObject.tag != "Legend")
                Destroy(block);
        }
        blocks.Clear();
    }


    /// <summary>
    /// Null rows and rows without a RectTransform are skipped, so the total is the sum of the
    /// remaining heights.
    /// </summary>
    private float CalculateBlocksHeight()
    {
        float totalHeight = 0f;

        foreach (GameObject block in blocks)
        {
            if (block == null) continue;

            RectTransform rt = block.GetComponent<RectTransform>();
            if (rt == null) continue;

            totalHeight += rt.sizeDelta.y;
        }

        return totalHeight;
    }

    private void UpdateTitleBlockHeight()
    {
        RectTransform RTB = GetComponent<RectTransform>();
        if (RTB == null) return;

        float newHeight = CalculateBlocksHeight();

        // Keep width unchanged, only adjust height
        RTB.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
    }
}
