using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking;
using System;
using UnityEngine.EventSystems;

/// <summary>
/// One heading and content row inside a TitleBlockScript, found on Start; the parent list order
/// drives tab navigation.
/// </summary>
public class BlockScript : MonoBehaviour
{
    [Header("")]
    public GameObject ManageBlockMenu;


    //Change header and content
    [Header("")]
    public TMP_InputField HeaderText;
    public TMP_InputField ContentText;


    public RectTransform rect;
    TitleBlockScript titleblockscript;

    public void Start()
    {
        titleblockscript = GetComponentInParent<TitleBlockScript>();
    }

    // Add more Block
    public void AddBlock(GameObject block)
    {
        // Caps the title block at eight entries; a null prefab is ignored.
        if (block != null && titleblockscript.blocks.Count < 8)
        {
            titleblockscript.AddBlock(block);
        }
    }

    public void HideOtherPrompt(GameObject Prompt)
    {
        titleblockscript.HideAllExcept(Prompt);
    }

    /// <summary>
    /// Needs at least two blocks; a single remaining block is never removed.
    /// </summary>
    public void RemoveBlock(GameObject block)
    {
        if (titleblockscript.blocks.Count >= 2)
        {
            // With two blocks left and one tagged Legend, removing either would leave the legend
            // alone or drop it, so removal stops here.
            if (titleblockscript.blocks.Count == 2 && titleblockscript.blocks.Any(b => b.CompareTag("Legend")))
            {
                return;
            }

            titleblockscript.blocks.Remove(block);
            titleblockscript.Repositionblocks();
            Destroy(block);
        }
    }

    public void AdjustRow()
    {
        // Row height is the text's preferred height plus one line of font size plus 14 padding,
        // e.g. 40 + 12 + 14 = 66, floored at 30 below.
        float preferredHeight = ContentText.textComponent.GetPreferredValues().y + ContentText.textComponent.fontSize + 14;
        float currentheight = rect.sizeDelta.y;
        preferredHeight = Mathf.Max(preferredHeight, 30);  // Ensure minimum height
        Vector2 rowSize = new Vector2(80, preferredHeight);
        rect.sizeDelta = rowSize;
        RectTransform rectText = ContentText.textComponent.gameObject.GetComponent<RectTransform>();
        rectText.offsetMin = new Vector2(0, 0);
        rectText.offsetMax = new Vector2(0, 0);

        // Repositioning only runs when the height actually changed, so unchanged rows don't
        // relayout every keypress.
        if (currentheight != preferredHeight)
        {
            TitleBlockScript titleBlockScript = GetComponentInParent<TitleBlockScript>();
            // Adjust the positions of all rows based on the new preferred height
            if (titleBlockScript != null)
            {
                titleBlockScript.Repositionblocks();
            }
        }

    }

    public void Update()
    {
        if (ContentText != null)
        {
            if (HeaderText.isFocused || ContentText.isFocused)
            {
                if (Input.GetKeyDown(KeyCode.Tab))
                {
                    if (Input.GetKey(KeyCode.LeftShift))
                    {
                        // If the content is focused, move to its header, else move to the content of the other block
                        if (!HeaderText.isFocused)
                        {
                            ContentText.DeactivateInputField();
                            // Check if the content is empty or only whitespace
                            if (string.IsNullOrWhiteSpace(ContentText.text))
                            {
                                ContentText.text = string.Empty; // Clear any whitespace
                                ContentText.placeholder.enabled = true; // Show placeholder
                            }
                            else
                            {
                                ContentText.placeholder.enabled = false; // Hide placeholder
                            }
                            HeaderText.ActivateInputField();

                        }
                        else
                        {
                            PreviousBlockField();
                        }
                    }
                    else
                    {
                        // If the content is not focused, move to the content field, else move to the next block

                        if (!ContentText.isFocused)
                        {
                            HeaderText.DeactivateInputField();
                            ContentText.ActivateInputField();
                            // Check if the content is empty or only whitespace
                            if (string.IsNullOrWhiteSpace(ContentText.text))
                            {
                                ContentText.text = string.Empty; // Clear any whitespace
                                ContentText.placeholder.enabled = true; // Show placeholder
                            }
                            else
                            {
                                ContentText.placeholder.enabled = false; // Hide placeholder
                            }
                        }
                        else
                        {
                            NextblockField();
                        }
                    }
                    // Returning skips the placeholder pass below for the frame a Tab moved focus.
                    return;
                }

                // Resize the row when lines are added or removed
                else if (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.Backspace))
                {
                    AdjustRow();
                }
            }
        }

        // Manage placeholder visibility and content state
        if (ContentText != null && ContentText.placeholder != null)
        {
            // Check if the content is empty or only whitespace
            if (string.IsNullOrWhiteSpace(ContentText.text))
            {
                ContentText.text = string.Empty; // Clear any whitespace
                ContentText.placeholder.enabled = true; // Show placeholder
            }
            else
            {
                ContentText.placeholder.enabled = false; // Hide placeholder
            }
        }
    }

    private void NextblockField()
    {
        ContentText.DeactivateInputField();
        ContentText.placeholder.enabled = string.IsNullOrEmpty(ContentText.text);
        List<GameObject> titleblocks = titleblockscript.blocks;
        // Shift-free Tab from a content field lands here. The blocks stack upward from index 0, so
        // index - 1 is the row below, and the bottom row wraps to the top one.
        int currentIndex = titleblocks.IndexOf(gameObject);
        // A block missing from the list has no neighbour to move to.
        if (currentIndex < 0 || titleblocks.Count == 0) return;

        // Wrap around to the last block if at the first block
        int previousIndex = (currentIndex - 1 + titleblocks.Count) % titleblocks.Count;
        BlockScript nextRowScript = titleblocks[previousIndex].GetComponent<BlockScript>();

        if (nextRowScript != null)
        {
            nextRowScript.HeaderText.ActivateInputField();
        }
    }

    public void PreviousBlockField()
    {
        HeaderText.DeactivateInputField();
        List<GameObject> titleblocks = titleblockscript.blocks;
        int currentIndex = titleblocks.IndexOf(gameObject);
        if (currentIndex < 0 || titleblocks.Count == 0)
        {
            // This block isn't in the list!
            return;
        }

        // Shift+Tab from a header lands here, stepping to index + 1 (the row above) and wrapping
        // from the top row to the bottom one.
        int nextIndex = (currentIndex + 1) % titleblocks.Count;
        BlockScript nextRowScript = titleblocks[nextIndex].GetComponent<BlockScript>();

        if (nextRowScript != null)
        {
            nextRowScript.ContentText.ActivateInputField();
        }
    }

    /// <summary>
    /// Marks the parent title block as being edited while a field of this block has focus.
    /// </summary>
    public void Select()
    {
        titleblockscript.isEditing = true;
    }
    public void Deselect()
    {
        titleblockscript.isEditing = false;
    }
}
