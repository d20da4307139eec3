/*
 * One entry in a legend list that the user can drag vertically to reorder or remove, with a
 * change-icon button shown on hover for entries labelled "Custom". Drag disables the parent grid
 * layout, fades the entry and raises its canvas order. While dragging, Update moves the entry with
 * the mouse inside the area's screen bounds and lights an above or below marker on the entry under
 * the pointer. Drop reads which marker is lit to work out the new index, then reorders LegendList
 * and the sibling order and turns the grid back on. Bounds are screen-space rectangles, recomputed
 * when either RectTransform reports a change.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LegendKeyScript : MonoBehaviour
{
    [Header("")]
    public GameObject AbovePrompt;
    public GameObject BelowPrompt;
    public GameObject RemoveButton;
    
    [Header("")]
    public Image Icon;
    public TMP_InputField KeyText;
    public Image ButtonImage;
    public GameObject Area;

    private Rect thisBounds;
    private Rect areaBounds;
    private Vector3 offset;
    private Vector3 mousePos;

    private RectTransform thisrect;

    public RectTransform areaRectTransform;

    public GameObject ChangeIconButton;

    private GridLayoutGroup gridlayoutgroup;
    private Canvas canvas;

    private LegendScript legendscript;

    private ExportModeManager exportMngr;

    private Color IconCol;

    bool isDragging = false;

    ColorBlock colblock;

    /// <summary>
    /// Expects the entry's parent to be the layout area and its grandparent to hold the
    /// LegendScript.
    /// </summary>
    public void Start()
    {
        canvas = GetComponent<Canvas>();
        legendscript = gameObject.transform.parent.transform.parent.GetComponent<LegendScript>();

        // Limits the label to 11 characters on one line.
        KeyText.characterLimit = 11;
        KeyText.lineType = TMP_InputField.LineType.SingleLine;

        Area = gameObject.transform.parent.gameObject;
        areaRectTransform = Area.GetComponent<RectTransform>();
        thisrect = GetComponent<RectTransform>();

        CalculateBounds();
        // Marks the area as changed so that the first Update recalculates the bounds.
        areaRectTransform.hasChanged = true;

        exportMngr = FindFirstObjectByType<ExportModeManager>();

        colblock = ButtonImage.gameObject.GetComponent<Button>().colors;
    }

    /// <summary>
    /// isDragging is set only if the mouse, as sampled in the last Update, lies inside this entry's
    /// bounds.
    /// </summary>
    public void Drag()
    {
        gridlayoutgroup = Area.GetComponent<GridLayoutGroup>();
        gridlayoutgroup.enabled = false;

        RemoveButton.SetActive(false);
        AbovePrompt.SetActive(false);
        BelowPrompt.SetActive(false);

        // Fades the background to 0.85 alpha, and makes the button image fully transparent using
        // the same RGB.
        Color col = gameObject.GetComponent<Image>().color;
        col.a = 0.85f;
        gameObject.GetComponent<Image>().color = col;

        col.a = 0f;
        ButtonImage.color = col;

        col.a = 1f;

        IconCol = Icon.color;
        IconCol.a = 0.7f;
        Icon.color = IconCol;

        // Draws the dragged entry above the others; Drop puts it back to 350. This needs a Canvas
        // on this object.
        canvas.sortingOrder = 400;

        CalculateBounds();
        if (thisBounds.Contains(mousePos))
        {
            isDragging = true;
        }

        exportMngr.isHovering = false;
    }

    /// <summary>
    /// The new index comes from the first entry in list order that has a marker lit. If no marker
    /// is lit, newIndex stays equal to index and the entry's position is unchanged.
    /// </summary>
    public void Drop() 
    {
        gridlayoutgroup = Area.GetComponent<GridLayoutGroup>();
        gridlayoutgroup.enabled = true;

        Color col = gameObject.GetComponent<Image>().color;
        col.a = 1f;
        gameObject.GetComponent<Image>().color = col;

        col = Color.white;
        ButtonImage.color = col;

        IconCol.a = 1f;
        Icon.color = IconCol;

        canvas.sortingOrder = 350;
        isDragging = false;

        int index = legendscript.LegendList.IndexOf(gameObject);
        int newIndex = legendscript.LegendList.IndexOf(gameObject);
        
        foreach (var key in legendscript.LegendList)
        {
            LegendKeyScript keyscript = key.GetComponent<LegendKeyScript>();
            if(keyscript != null)
            {
                // Above marker on entry j: moving down inserts at j - 1, because removing this
                // entry shifts the target up one. For example, index 1 onto Above of 4 gives 3,
                // which lands just above the target. Moving up inserts at j.
                if (keyscript.AbovePrompt.activeSelf)
                {
                    newIndex = legendscript.LegendList.IndexOf(key);
                    if (index >= newIndex) { break; }

                    newIndex = newIndex - 1;
                    break;
                }
                else if (keyscript.BelowPrompt.activeSelf)
                {
                    newIndex = legendscript.LegendList.IndexOf(key);
                    if (index <= newIndex) { break; }

                    newIndex = newIndex + 1;
                    break;
                }
            }
            exportMngr.isHovering = true;
        }

        Debug.Log("index: " + newIndex.ToString());

        // The markers are cleared only after the index is found, because that search reads them.
        foreach (var key in legendscript.LegendList)
        {
            LegendKeyScript keyscript = key.GetComponent<LegendKeyScript>();
            if (keyscript != null)
            {
                keyscript.AbovePrompt.SetActive(false);
                keyscript.BelowPrompt.SetActive(false);
            }
        }

        // Since newIndex is at most Count - 1, the insert after the removal stays in range.
        legendscript.LegendList.Remove(gameObject);
        legendscript.LegendList.Insert(newIndex, gameObject);

        // Walks the children in order and moves each list entry to its list position where it
        // differs, so the UI order matches LegendList.
        for (int i = 0; i < legendscript.LegendParent.childCount; i++)
        {
            Transform UIChild = legendscript.LegendParent.GetChild(i);
            GameObject listChild = legendscript.LegendList[i];
            if (UIChild.gameObject != listChild)
            {
                listChild.transform.SetSiblingIndex(i);
            }
        }
    }

    public void Hover()
    {
        // Exact comparison, so only an entry labelled exactly "Custom" shows the change-icon
        // button.
        if(KeyText.text == "Custom")
        {
            ChangeIconButton.SetActive(true);
        }

        exportMngr.isHovering = false;
    }

    public void HoverExit()
    {
        if(ChangeIconButton.activeSelf == true)
        {
            ChangeIconButton.SetActive(false);
        }

        // While dragging, the flag stays false so the export manager does not treat the pointer as
        // released.
        if (!isDragging)
        {
            exportMngr.isHovering = true;
        }
    }

    public void Update()
    {
        // Sampled every frame; Drag and CalculateBounds read this value.
        mousePos = Input.mousePosition;

        if (isDragging)
        {
            Vector3 targetPos = mousePos + offset;

            // Locks x so the drag is vertical only, and clamps y to the area's screen bounds.
            targetPos.x = gameObject.transform.position.x;
            targetPos.y = Mathf.Clamp(targetPos.y, areaBounds.yMin, areaBounds.yMax);
            gameObject.transform.position = targetPos;

            bool isOverOtherObject = false;
            for (int i = 0; i < legendscript.LegendList.Count; i++)
            {
                GameObject obj = legendscript.LegendList[i];
                if (obj != gameObject)
                {
                    RectTransform areaRect = obj.GetComponent<RectTransform>();
                    Rect areaWorldBounds = GetWorldBounds(areaRect);

                    // Both branches below test whether y is in the lower half of the hovered
                    // entry. Screen y grows upward, so the lower half lights BelowPrompt and the
                    // upper half lights AbovePrompt.
                    if (areaWorldBounds.Contains(targetPos))
                    {
                        LegendKeyScript keyscript = obj.GetComponent<LegendKeyScript>();
                        if (i == legendscript.LegendList.Count - 1)
                        {
                            float middleY = (areaWorldBounds.yMin + areaWorldBounds.yMax) / 2f;
                            if (targetPos.y < middleY)
                            {
                                keyscript.AbovePrompt.SetActive(false);
                                keyscript.BelowPrompt.SetActive(true);
                            }
                            else
                            {
                                keyscript.AbovePrompt.SetActive(true);
                                keyscript.BelowPrompt.SetActive(false);
                            }
                        }
                        else
                        {
                            float keyPosY = targetPos.y - areaWorldBounds.yMin;
                            float areaCenterY = areaWorldBounds.size.y / 2f;

                            if (keyPosY < areaCenterY)
                            {
                                keyscript.AbovePrompt.SetActive(false);
                                keyscript.BelowPrompt.SetActive(true);
                            }
                            else 
                            {
                                keyscript.AbovePrompt.SetActive(true);
                                keyscript.BelowPrompt.SetActive(false);
                            }
                        }

                        isOverOtherObject = true;
                    }
                    else
                    {
                        LegendKeyScript keyscript = obj.GetComponent<LegendKeyScript>();
                        if (keyscript != null)
                        {
                            keyscript.AbovePrompt.SetActive(false);
                            keyscript.BelowPrompt.SetActive(false);
                        }
                    }
                }
            }

            // When the pointer is over no other entry, every marker is cleared, including this
            // entry's own.
            if (!isOverOtherObject)
            {
                foreach (var obj in legendscript.LegendList)
                {
                    LegendKeyScript keyscript = obj.GetComponent<LegendKeyScript>();
                    if (keyscript != null)
                    {
                        keyscript.AbovePrompt.SetActive(false);
                        keyscript.BelowPrompt.SetActive(false);
                    }
                }
            }
        }
        if (areaRectTransform.hasChanged || thisrect.hasChanged)
        {
            CalculateBounds();

            // Clearing the flags means bounds are recomputed only after a later transform change.
            areaRectTransform.hasChanged = false;
            thisrect.hasChanged = false;
        }
    }

    void CalculateBounds()
    {
        thisBounds = GetWorldBounds(thisrect);
        areaBounds = GetWorldBounds(areaRectTransform);

        // The offset is measured from the current mouse position, so it is refreshed with the
        // bounds, except while dragging: the entry keeps the grab offset it started with.
        if (!isDragging) offset = gameObject.transform.position - mousePos;
    }

    /// <summary>
    /// Corners 0 and 2 are bottom-left and top-right. With a null camera they map to screen pixels,
    /// so the result can be compared with Input.mousePosition.
    /// </summary>
    private Rect GetWorldBounds(RectTransform rectTransform)
    {
        Vector3[] worldCorners = new Vector3[4];
        rectTransform.GetWorldCorners(worldCorners);

        Vector2 min = RectTransformUtility.WorldToScreenPoint(null, worldCorners[0]);
        Vector2 max = RectTransformUtility.WorldToScreenPoint(null, worldCorners[2]);

        return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
    }

    /// <summary>
    /// Maps the icon to the key its style is stored under, removes that entry from LegendScript's
    /// collections, then drops the entry from the list, asks for a layout pass and destroys the
    /// object at the end of the frame.
    /// </summary>
    public void RemoveKey(GameObject key)
    {
        LegendKeyScript keyscript = key.GetComponent<LegendKeyScript>();
        if (keyscript == null)
        {
            return;
        }

        Image keyIcon = keyscript.Icon;
        // An icon without a sprite gives an empty name, which falls through to the non-line
        // branch.
        string keyIconSpriteName = keyIcon.sprite != null ? keyIcon.sprite.name : "";
        Color keyIconColour = keyIcon.color;

        #region Removal Logic
        // Entries whose sprite is named "Icon" are stored under "AddBranchCircle".
        if (keyIconSpriteName == "Icon")
        {
            keyIconSpriteName = "AddBranchCircle";
        }

        if (keyIconSpriteName == "DefaultLine"
            || keyIconSpriteName == "DashedLine"
            || keyIconSpriteName == "DottedLine"
            || keyIconSpriteName == "DashDottedLine")
        {

            DrainPlan.LineType lineType = keyIconSpriteName switch
            {
                "DefaultLine" => DrainPlan.LineType.Default,
                "DashedLine" => DrainPlan.LineType.Dashed,
                "DottedLine" => DrainPlan.LineType.Dotted,
                "DashDottedLine" => DrainPlan.LineType.Hybrid,
                _ => DrainPlan.LineType.Default
            };

            // The colour is part of the key, so the same line type in different colours is a
            // separate entry.
            string styleKey = legendscript.GetKeyForLineStyle(lineType, keyIconColour);
            legendscript.LineTypes.Remove(styleKey);
        }
        else
        {
            legendscript.Styles.Remove(keyIconSpriteName);
            legendscript.Assets.Remove(keyIconSpriteName);
        }
        #endregion

        legendscript.LegendList.Remove(key);
        legendscript.ScheduleLegendLayout();

        Destroy(key);
    }
}
