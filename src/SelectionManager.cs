/*
 * Tracks the active editing tool and the list of selected scene objects, and drives drag-rectangle
 * box selection and zoom on the drawing canvas. Update polls the mouse each frame. In BoxSelect
 * mode a drag sizes the shared zoomSelect rectangle, and on release GetAllObjectsWithinBounds
 * gathers objects from each tool's parent groups; FinalizeSelectionBox then refits the rectangle
 * around them and returns to the Select tool. In Zoom mode the release pans and zooms the view
 * instead. Deselect, DeleteSelected and DuplicateSelected act on the Selected list by tag, while
 * the tool methods, SetActiveTool and SetTheme keep the four toolbar buttons coloured to match
 * currentMode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Nearly every method reaches the cursor, prompt, help text, pan controller and drawing tools
/// through the app hub, so it must be assigned in the Inspector.
/// </summary>
public class SelectionManager : MonoBehaviour
{
    [SerializeField]
    UIServiceHub app;

    /// <summary>
    /// Set only while DeleteSelected runs, so SetSingleSelection ignores requests raised by the
    /// per-object delete routines.
    /// </summary>
    bool isDeleting = false;

    [Header("Current Mode")]
    public Mode currentMode = Mode.None;

    [Header("")]
    public GameObject selectionPanel;


    [Header("Icons")]
    public Image SelectIcon;
    public Image rotateIcon;
    public Image SelectionModeIcon;
    public Image ZoomIcon;

    [Header("buttons")]
    public Button selectModeBttn;
    public Button rotateModeBttn;
    public Button selectionModeBttn;
    public Button zoomModeBttn;

    [Header("Theme Colors")]
    public Color Light_Selected = Color.black;
    public Color Light_Inactive = new Color(0.85f, 0.85f, 0.85f, 1f);
    public Color Dark_Selected = Color.white;
    public Color Dark_Inactive = new Color(0.75f, 0.75f, 0.75f, 1f);

    bool isDarkTheme = false;

    [Header("")]
    public Sprite SelectSprite;
    public Sprite moveSprite;

    /// <summary>
    /// True from a mouse-down inside the panel bounds until a release with a non-zero drag. Box
    /// select and zoom share it but cannot both run in one frame, because currentMode holds one
    /// value.
    /// </summary>
    bool isDrawingSquare;
    /// <summary>
    /// World-space point where the drag began, read through the main camera.
    /// </summary>
    Vector2 squareStartPosition;
    /// <summary>
    /// Signed drag vector in world units, end minus start; negative parts mean the drag went left
    /// or down. Deselect also reads it.
    /// </summary>
    Vector2 squareSize;

    /// <summary>
    /// Width-to-height ratio that turns a zoom box's width into the zoom value.
    /// </summary>
    float desiredAspectRatio = 16f / 9f;


    [Header("Selected Objects")]
    public List<GameObject> Selected;

    [Header("Selection Box")]
    public float selectionPadding = 25f;

    /// <summary>
    /// Select, Rotate, BoxSelect and Zoom are each set by a tool method below; SetTheme maps any
    /// other value to the select button.
    /// </summary>
    public enum Mode
    {
        Select,
        Rotate,
        BoxSelect,
        Zoom,
        editConnections,
        None,
    }

    /// <summary>
    /// Puts the manager into its initial Select state.
    /// </summary>
    public void StartUpSequence()
    {
        SelectTool();
    }

    public void Update()
    {
        // Box-select input is read only while the pointer is over the pen canvas, so drags over
        // other UI are ignored.
        if (currentMode == Mode.BoxSelect && app.penCanvas.ishovering)
        {
            if (Input.GetMouseButtonDown(0))
            {
                // Going through the main camera gives world coordinates, the same space as
                // panelBounds and the object positions compared later.
                Vector2 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);

                // A drag that starts outside the panel never sets isDrawingSquare, so the hold and
                // release branches below do nothing for it.
                if ((app.panScript.panelBounds.Contains(mousePosition)))
                {
                    isDrawingSquare = true;

                    squareStartPosition = mousePosition;

                    // zoomSelect's RectTransform serves as the visible rubber band for both box
                    // select and zoom.
                    app.panScript.zoomSelect.SetActive(true);
                    app.panScript.zoomSelect.transform.position = squareStartPosition;
                    // Assigning a Vector2 world position puts world z at 0; resetting local z
                    // keeps the rectangle flat in its parent's plane instead.
                    var pos = app.panScript.zoomSelect.transform.localPosition;
                    pos.z = 0f;
                    app. panScript.zoomSelect.transform.localPosition = pos;
                }

            }
            else if (Input.GetMouseButton(0))
            {
                if (isDrawingSquare)
                {
                    Vector2 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

                    // Example: a start of (10,10) and a mouse at (4,16) give a size of (-6,6), a
                    // width and height of 6 and a centre of (7,13), so a drag in any direction
                    // draws the same box.
                    squareSize = mousePos - squareStartPosition;
                    float width = Mathf.Abs(squareSize.x);
                    float height = Mathf.Abs(squareSize.y);

                    Vector2 centerPos = squareStartPosition + 0.5f * squareSize;

                    RectTransform bg = app.panScript.zoomSelect.GetComponent<RectTransform>();

                    bg.sizeDelta = new Vector2(width, height);
                    bg.position = centerPos;

                    var pos1 = app.panScript.zoomSelect.transform.localPosition;
                    pos1.z = 0f;
                    app.panScript.zoomSelect.transform.localPosition = pos1;
                }
            }
            else if (Input.GetMouseButtonUp(0))
            {
                if (isDrawingSquare)
                {
                    // Stop drawing the square
                    if (squareSize.x != 0 && squareSize.y != 0)
                    {
                        isDrawingSquare = false;

                        // Get the points inside the square
                        Vector2 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

                        squareSize = mousePos - squareStartPosition;

                        // These are opposite corners in drag order; GetAllObjectsWithinBounds
                        // orders them with Min and Max.
                        Vector2 SelectMin = new Vector2(squareStartPosition.x, squareStartPosition.y);
                        Vector2 SelectMax = new Vector2(squareStartPosition.x + squareSize.x, squareStartPosition.y + squareSize.y);
                        GetAllObjectsWithinBounds(SelectMin, SelectMax);
                    }
                    // Runs after both zero and non-zero drags: it refits or hides the rectangle
                    // and returns to the Select tool.
                    FinalizeSelectionBox();
                }

            }

        }

        // More than one object must be selected; with exactly one, the key does nothing here.
        if (Input.GetKeyDown(KeyCode.Delete) && Selected.Count > 1)
        {
            DeleteSelected();
        }

        // While panning, the select icon is swapped for the move sprite; SelectTool swaps it back.
        if (app.panScript != null && app.panScript.isPanning)
        {
            SetMoving();
        }

        // Zoom drags reuse the same state and rectangle as box select and size it the same way
        // while the button is held.
        if (currentMode == Mode.Zoom && app.penCanvas.ishovering)
        {
            if (Input.GetMouseButtonDown(0))
            {
                Vector2 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);

                if ((app.panScript.panelBounds.Contains(mousePosition)))
                {
                    isDrawingSquare = true;

                    squareStartPosition = mousePosition;

                    app.panScript.zoomSelect.SetActive(true);
                    app.panScript.zoomSelect.transform.position = squareStartPosition;
                    var pos = app.panScript.zoomSelect.transform.localPosition;
                    pos.z = 0f;
                    app.panScript.zoomSelect.transform.localPosition = pos;
                }
            }
            else if (Input.GetMouseButton(0))
            {
                if (isDrawingSquare)
                {
                    Vector2 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

                    squareSize = mousePos - squareStartPosition;
                    float width = Mathf.Abs(squareSize.x);
                    float height = Mathf.Abs(squareSize.y);

                    Vector2 centerPos = squareStartPosition + 0.5f * squareSize;

                    RectTransform bg = app.panScript.zoomSelect.GetComponent<RectTransform>();

                    bg.sizeDelta = new Vector2(width, height);
                    bg.position = centerPos;
                    var pos1 = app.panScript.zoomSelect.transform.localPosition;
                    pos1.z = 0f;
                    app.panScript.zoomSelect.transform.localPosition = pos1;
                }
            }
            else if (Input.GetMouseButtonUp(0))
            {
                if (isDrawingSquare)
                {
                    Vector2 endWorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                    squareSize = endWorldPos - squareStartPosition;

                    // A release with zero width or height leaves the view unchanged.
                    if (Mathf.Abs(squareSize.x) > 0 && Mathf.Abs(squareSize.y) > 0)
                    {
                        isDrawingSquare = false;

                        // The view is shifted so the box centre lands at the screen centre, and
                        // then the zoom is set from the box width. Example: a box centre of
                        // (300,200) with the screen centre at (100,50) gives a difference of
                        // (200,150), so the pan object moves by (-200,-150). A width of 1600 gives
                        // 1600 / (16/9) = 900 as CurrentZoom.
                        Vector2 centerPos = squareStartPosition + squareSize * 0.5f;
                        float height = Mathf.Abs(squareSize.x) / desiredAspectRatio;

                        // The screen centre in pixels is converted to world space so it can be
                        // subtracted from the world-space box centre.
                        Vector2 screenCenter = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
                        Vector2 screenCenterPos = Camera.main.ScreenToWorldPoint(screenCenter);

                        Vector2 difference = centerPos - screenCenterPos;

                        app.panScript.gameObject.transform.position = (Vector2)app.panScript.gameObject.transform.position - difference;

                        app.panScript.CurrentZoom = height;

                        // The rubber band is hidden and zeroed once the view has moved.
                        app.panScript.zoomSelect.SetActive(false);
                        app.panScript.zoomSelect.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
                    }
                }
            }

            // A right click in Zoom mode sets CurrentZoom to 1000 and recentres the view, undoing
            // any zoom box.
            if (Input.GetMouseButtonDown(1))
            {
                app.panScript.CurrentZoom = 1000f;
                app.panScript.Center();
            }


        }

    }

    // Methods should remain public
    public void SelectTool()
    {
        // Restores the default cursor and the select icon, stops panning and highlights the select
        // button. Box selection, deletion, duplication and Deselect all call it as well.
        app.cursor.Default();
        SelectIcon.sprite = SelectSprite;
        // Clearing isPanning stops Update from calling SetMoving on the next frame.
        app.panScript.isPanning = false;
        currentMode = Mode.Select;
        SetActiveTool(selectModeBttn);
    }

    public void RotateTool()
    {
        app.cursor.Default();
        // Leaves isPanning and the select icon as they are; only the mode, prompt, help text and
        // button colours change.
        currentMode = Mode.Rotate;

        if (app.prompt != null)
        {
            app.prompt.SendPrompt("Rotate Tool \n Select an object to rotate.");
        }

        if(app.helpText != null)
        {
            app.helpText.AddHelpText(new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Select Target"));
        }
        SetActiveTool(rotateModeBttn);
    }

    public void SelectionMode()
    {
        currentMode = Mode.BoxSelect;
        // Switches the cursor to its add look for the drag.
        app.cursor.AddMode();

        if (app.prompt != null)
        {
            app.prompt.SendPrompt("SelectionBox Tool \n Drag an area to select multiple objects.");
        }

        if (app.helpText != null)
        {
            app.helpText.AddHelpText(new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "[Hold] Select Area"));
        }
        SetActiveTool(selectionModeBttn);
    }
    public void ZoomTool()
    {
        app.cursor.Zoom();
        // Panning is stopped so that dragging a zoom box does not also move the view.
        app.panScript.isPanning = false;
        currentMode = Mode.Zoom;
        if (app.prompt != null)
        {
            app.prompt.SendPrompt("Zoom Select \n Drag an area to focus on.");
        }

        if (app.helpText != null)
        {
            // Shows both mouse hints together: left-drag to zoom in, right click to reset.
            app.helpText.AddHelpText(new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "[Hold] Select Area"), new KeyValuePair<Sprite, string>(app.helpText.RightMouseButton, "[Reset Zoom]"));
        }
        SetActiveTool(zoomModeBttn);
    }

    void SetMoving()
    {
        // Only the select sprite is swapped, so calls on every frame while panning leave the move
        // sprite in place.
        if (SelectIcon.sprite == SelectSprite)
        {
            SelectIcon.sprite = moveSprite;
        }

    }

    private void GetAllObjectsWithinBounds(Vector2 SelectMin, Vector2 SelectMax)
    {
        if (app.penCanvas != null)
        {
            // After a box selection, a left click on the pen canvas runs Deselect (subscribed once).
            app.penCanvas.OnPenCanvasLeftClickEvent -= Deselect;
            app.penCanvas.OnPenCanvasLeftClickEvent += Deselect;
        }

        // The earlier selection is cleared first, so each box replaces the selection rather than
        // adding to it. squareSize is non-zero here, so Deselect does not switch tools.
        Deselect();

        if (app.drainageTool != null)
        {
            // Ordering the corners makes the test independent of drag direction: a start of (5,8)
            // and an end of (2,3) give min (2,3) and max (5,8). Each tool block below repeats this
            // step.
            Vector2 min = new Vector2(
                Mathf.Min(SelectMin.x, SelectMax.x),
                Mathf.Min(SelectMin.y, SelectMax.y)
            );

            Vector2 max = new Vector2(
                Mathf.Max(SelectMin.x, SelectMax.x),
                Mathf.Max(SelectMin.y, SelectMax.y)
            );

            // GetComponentsInChildren finds chambers at any depth under dotparent, unlike the
            // one-level child loops used for the other groups.
            ChamberProperties[] chambers = app.drainageTool.dotparent.GetComponentsInChildren<ChamberProperties>();

            foreach (ChamberProperties chamber in chambers)
            {
                // Chambers are skipped when they or the dot parent are inactive, so hidden layers
                // cannot be box-selected.
                if (!chamber.gameObject.activeSelf || !app.drainageTool.dotparent.gameObject.activeSelf) continue;
                Vector3 pos = chamber.transform.position;

                // A chamber counts when its pivot lies inside the box, edges included; its size is
                // ignored.
                if (pos.x >= min.x && pos.x <= max.x &&
                    pos.y >= min.y && pos.y <= max.y)
                {

                    // Aco chambers show their parent's AcoScript transform box instead of a drain
                    // highlight, and Deselect undoes each by the same path.
                    if (chamber.gameObject.tag == "Aco")
                    {
                        chamber.transform.parent.gameObject.GetComponent<AcoScript>().transformBox.SetActive(true);
                    }
                    else
                    {
                        chamber.SetDrainHighlight(true);
                    }

                    if (!Selected.Contains(chamber.gameObject)) {
                        Selected.Add(chamber.gameObject);
                    }
                }
            }
            // Direct children of DefectParent are added on position alone, with no active check
            // and no highlight.
            foreach (Transform child in app.drainageTool.DefectParent.transform)
            {
                Vector3 pos = child.transform.position;
                if (pos.x >= min.x && pos.x <= max.x &&
                                pos.y >= min.y && pos.y <= max.y &&
                                !Selected.Contains(child.gameObject))
                {
                    Selected.Add(child.gameObject);
                }
            }
        }

        if (app.shapeTool != null)
        {
            Vector2 min = new Vector2(
                Mathf.Min(SelectMin.x, SelectMax.x),
                Mathf.Min(SelectMin.y, SelectMax.y)
            );

            Vector2 max = new Vector2(
                Mathf.Max(SelectMin.x, SelectMax.x),
                Mathf.Max(SelectMin.y, SelectMax.y)
            );

            foreach(Transform child in app.shapeTool.SquareParent.transform)
            {
                // Each shape group is skipped entirely while its parent is inactive.
                if (app.shapeTool.SquareParent.gameObject.activeSelf == false) continue;
                Vector3 pos = child.transform.position;
                if (pos.x >= min.x && pos.x <= max.x &&
                                pos.y >= min.y && pos.y <= max.y)
                {
                    // The null-conditional access lets a shape without a transform box still be
                    // selected.
                    child.gameObject.GetComponent<ShapeScript>().TransformBox?.gameObject?.SetActive(true);
                    if (!Selected.Contains(child.gameObject))
                    {
                        Selected.Add(child.gameObject);
                    }
                }
            }

            foreach (Transform child in app.shapeTool.CircleParent.transform)
            {
                if (app.shapeTool.CircleParent.gameObject.activeSelf == false) continue;
                Vector3 pos = child.transform.position;
                if (pos.x >= min.x && pos.x <= max.x &&
                                pos.y >= min.y && pos.y <= max.y)
                {
                    child.gameObject.GetComponent<ShapeScript>().TransformBox?.gameObject?.SetActive(true);
                    if (!Selected.Contains(child.gameObject))
                    {
                        Selected.Add(child.gameObject);
                    }
                }
            }

            foreach (Transform child in app.shapeTool.LineParent.transform)
            {
                if (app.shapeTool.LineParent.gameObject.activeSelf == false) continue;

                LineDrawController lr = child.gameObject.GetComponent<LineDrawController>();
                bool hasPoint = false;

                // A line is selected when any one of its points falls inside the box, and only
                // those points are marked through LinePointScript.Select.
                foreach (var pointobj in lr.Points)
                {
                    Vector3 pos = pointobj.transform.position;
                    if (pos.x >= min.x && pos.x <= max.x &&
                        pos.y >= min.y && pos.y <= max.y)
                    {
                        pointobj.gameObject.GetComponent<LinePointScript>().Select(false, false);
                        if (hasPoint == false)
                        {
                            hasPoint = true;
                        }
                        
                    }
                }

                if (!Selected.Contains(child.gameObject) && hasPoint)
                {
                    Selected.Add(child.gameObject);
                }


            }

            foreach(Transform child in app.shapeTool.TextParent.transform)
            {

                if (app.shapeTool.TextParent.gameObject.activeSelf == false) continue;

                Vector3 pos = child.transform.position;
                if (pos.x >= min.x && pos.x <= max.x &&
                                pos.y >= min.y && pos.y <= max.y)
                {

                    child.GetComponent<TextBoxScript>().transfromScript.gameObject.SetActive(true);

                    if (!Selected.Contains(child.gameObject))
                    {
                        Selected.Add(child.gameObject);
                    }

                    
                }
            }
        }



        if (app.dimTool != null)
        {
            Vector2 min = new Vector2(
               Mathf.Min(SelectMin.x, SelectMax.x),
               Mathf.Min(SelectMin.y, SelectMax.y)
            );

            Vector2 max = new Vector2(
                Mathf.Max(SelectMin.x, SelectMax.x),
                Mathf.Max(SelectMin.y, SelectMax.y)
            );

            // Children of DimensionParent are groups; a group is added whole as soon as any of its
            // own children lies inside the box.
            foreach (Transform roomChild in app.dimTool.DimensionParent.transform)
            {
                foreach (Transform child in roomChild.transform)
                {
                    Vector3 pos = child.transform.position;

                    if (pos.x >= min.x && pos.x <= max.x &&
                    pos.y >= min.y && pos.y <= max.y &&
                    !Selected.Contains(roomChild.gameObject))
                    {
                        Selected.Add(roomChild.gameObject);
                    }
                }
            }
        }


        if (app.assetTool != null)
        {
            Vector2 min = new Vector2(
               Mathf.Min(SelectMin.x, SelectMax.x),
               Mathf.Min(SelectMin.y, SelectMax.y)
            );

            Vector2 max = new Vector2(
                Mathf.Max(SelectMin.x, SelectMax.x),
                Mathf.Max(SelectMin.y, SelectMax.y)
            );

            // Foliage assets use ShapeScript's transform box as their highlight; no active check
            // applies here.
            foreach (Transform child in app.assetTool.foliageParent.transform)
            {
                Vector3 pos = child.transform.position;

                if (pos.x >= min.x && pos.x <= max.x &&
                pos.y >= min.y && pos.y <= max.y)
                {
                    child.gameObject.GetComponent<ShapeScript>().TransformBox?.gameObject?.SetActive(true);
                    if (!Selected.Contains(child.gameObject))
                    {
                        Selected.Add(child.gameObject);
                    }
                }
            }
        }



        // The count prompt appears only when something was caught, but the help text is shown
        // either way.
        if (app.prompt != null && Selected.Count > 0)
        {
            app.prompt.SendPrompt("[" + Selected.Count + "] Selected", true);
        }

        // Advertises the deselect click subscribed at the top of this method and the Delete key
        // handled in Update.
        if (app.helpText != null)
            app.helpText.AddHelpText(new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "[Deselect All]"), new KeyValuePair<Sprite, string>(app.helpText.DeleteKey, "[Delete All]"));
    }

    public void Deselect()
    {
        // Undoes each entry's tag-specific highlight and empties the list. Objects whose tag
        // matches none of the cases are removed with no visual change.
        if (Selected.Count > 0)
        {
            // Captured before the loop because the loop empties the list.
            int deselectedCount = Selected.Count;
            int i = 0;

            // Each entry, live or destroyed, is removed in place, so the next one shifts into slot i.
            while (i < Selected.Count)
            {
                GameObject obj = Selected[i];
                // Unity's null check is also true for destroyed objects, so those are dropped
                // without touching their components.
                if (obj != null)
                {
                    if(obj.gameObject.tag == "Chamber")
                    {
                        obj.GetComponent<ChamberProperties>().SetDrainHighlight(false);
                    }
                    else if(obj.gameObject.tag == "Aco")
                    {
                        // Aco entries are the chamber objects, so their transform box is reached
                        // through the parent, the same path box selection used.
                        obj.transform.parent.gameObject.GetComponent<AcoScript>().transformBox.SetActive(false);
                    }
                    else if (obj.gameObject.tag == "Shape" || obj.gameObject.tag == "Asset")
                    {
                        obj.GetComponent<ShapeScript>().TransformBox?.gameObject?.SetActive(false);
                    }
                    else if (obj.gameObject.tag == "LineShape")
                    {
                        LineDrawController lr = obj.GetComponent<LineDrawController>();
                        lr.SetAllButtons(false);
                        lr.SetAllPoints(false);  
                    }
                    else if (obj.gameObject.tag == "TextBox")
                    {
                        obj.GetComponent<TextBoxScript>().transfromScript.gameObject.SetActive(false);
                    }

                    Selected.RemoveAt(i);
                }
                else
                {
                    Selected.RemoveAt(i);
                }


            }

            if (app.prompt != null)
                app.prompt.SendPrompt("[" + deselectedCount + "] Deselected", true);

            // Switches to the Select tool only while the last recorded drag vector is exactly
            // zero, for example before any drag has happened.
            if (squareSize.x == 0 && squareSize.y == 0)
            {
                SelectTool();
            }


        }


    }

    public void DeleteSelected()
    {
        // A null or empty list returns before isDeleting is set or any prompt is sent.
        if (Selected == null || Selected.Count == 0)
            return;

        isDeleting = true;

        // Deleting from a snapshot lets the delete routines change Selected without disturbing
        // this loop.
        GameObject[] objectsToRemove = Selected.ToArray();

        foreach (GameObject obj in objectsToRemove)
        {
            if (obj == null)
                continue;

            if (obj.CompareTag("Chamber"))
            {
                obj.GetComponent<ChamberProperties>()?.DeleteChamber(true);
            }
            else if (obj.CompareTag("Aco"))
            {
                // Aco entries delete their chamber and then destroy the parent that holds the
                // AcoScript.
                obj.GetComponent<ChamberProperties>()?.DeleteChamber(true);

                if (obj.transform.parent != null)
                {
                    GameObject.Destroy(obj.transform.parent.gameObject);
                }
            }
            else if (obj.CompareTag("Shape"))
            {
                obj.GetComponent<ShapeScript>()?.HandleDelete(true);
            }
            else if (obj.CompareTag("LineShape"))
            {
                LineDrawController lineController = obj.GetComponent<LineDrawController>();
                if (lineController != null)
                {
                    lineController.handleDelete();
                }
            }
            else if (obj.CompareTag("TextBox"))
            {
                obj.GetComponent<TextBoxScript>()?.DeleteTextBox();
            }
            else if(obj.CompareTag("Road"))
            {
                obj.GetComponent<RoadScript>()?.DeleteRoad();
            }
            else
            {
                // Objects with a tag that has no dedicated delete routine are destroyed directly.
                GameObject.Destroy(obj);
            }
        }

        Selected.Clear();

        isDeleting = false;

        // The rubber band is zeroed and hidden because nothing is left for it to surround.
        app.panScript.zoomSelect.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
        app.panScript.zoomSelect.SetActive(false);

        // The reported count is the snapshot length, so null entries skipped above are still
        // counted.
        app.prompt.SendPrompt($"Deleted [{objectsToRemove.Length}]", true);
        SelectTool();
    }
    public void DuplicateSelected()
    {
        if (Selected == null || Selected.Count == 0)
            return;

        GameObject[] objectsToDuplicate = Selected.ToArray();

        // Each non-null entry is passed to objectSelectManager for copying.
        foreach (GameObject obj in objectsToDuplicate)
        {
            if (obj == null)
                continue;

            app.objectSelectManager.DuplicateObject(obj);
        }

        // Selected is cleared directly rather than through Deselect, so no per-tag highlight is
        // undone before the final menuManager call.
        Selected.Clear();

        app.panScript.zoomSelect.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
        app.panScript.zoomSelect.SetActive(false);

        // As with deletion, the count is the snapshot length and includes skipped nulls.
        app.prompt.SendPrompt($"Duplicated [{objectsToDuplicate.Length}]", true);
        SelectTool();

        app.menuManager.DeselectAllObjects();
    }
    public void SetActiveTool(Button active)
    {
        // A null button returns early and leaves every button's colours as they were.
        if (active == null) return;

        Color sel = isDarkTheme ? Dark_Selected : Light_Selected;
        Color inact = isDarkTheme ? Dark_Inactive : Light_Inactive;

        // When active is one of the four buttons, exactly that button gets the selected colour;
        // any other button leaves all four inactive.
        ApplyButtonColors(selectModeBttn, (active == selectModeBttn) ? sel : inact);
        ApplyButtonColors(rotateModeBttn, (active == rotateModeBttn) ? sel : inact);
        ApplyButtonColors(selectionModeBttn, (active == selectionModeBttn) ? sel : inact);
        ApplyButtonColors(zoomModeBttn, (active == zoomModeBttn) ? sel : inact);
    }

    /// <summary>
    /// Switches the tool buttons between dark and light colours.
    /// </summary>
    public void SetTheme(bool dark)
    {
        isDarkTheme = dark;

        // Re-colourise whichever tool is currently active.
        switch (currentMode)
        {
            case Mode.Select: SetActiveTool(selectModeBttn); break;
            case Mode.Rotate: SetActiveTool(rotateModeBttn); break;
            case Mode.BoxSelect: SetActiveTool(selectionModeBttn); break;
            case Mode.Zoom: SetActiveTool(zoomModeBttn); break;
            // editConnections and None fall through here and highlight the select button, though
            // currentMode itself is not changed.
            default: SetActiveTool(selectModeBttn); break;
        }
    }

    private void ApplyButtonColors(Button btn, Color baseCol)
    {
        if (btn == null) return;
        // ColorBlock is a struct, so it is edited as a copy and must be assigned back for the
        // change to take effect.
        ColorBlock cb = btn.colors;
        cb.normalColor = baseCol;
        // Example: Light_Inactive at 0.85 gives 0.9775 on hover and 0.7225 when pressed. Black
        // stays black in both, while white clamps to 1 on hover and drops to 0.85 when pressed.
        cb.highlightedColor = Shade(baseCol, 1.15f);
        cb.pressedColor = Shade(baseCol, 0.85f);
        cb.selectedColor = baseCol;
        // The disabled state keeps the colour but at 40% alpha.
        cb.disabledColor = new Color(baseCol.r, baseCol.g, baseCol.b, 0.4f);
        btn.colors = cb;
    }
    private static Color Shade(Color c, float factor)
    {
        // Each RGB channel is multiplied by the factor and clamped to the 0 to 1 range, while
        // alpha is kept unchanged.
        return new Color(
            Mathf.Clamp01(c.r * factor),
            Mathf.Clamp01(c.g * factor),
            Mathf.Clamp01(c.b * factor),
            c.a
        );
    }

    /// <summary>
    /// Makes obj the only selected object. Null, a repeat of a lone selected object, and calls
    /// during deletion are ignored.
    /// </summary>
    public void SetSingleSelection(GameObject obj)
    {
        // The checks run in order: deletion first, then a repeat of a lone selection, then null.
        if (isDeleting)
        {
            return;
        }
        // If the selection currently contains exactly 1 item and it's the same as obj, do nothing.
        if (Selected.Count == 1 && Selected[0] == obj)
        {
            return;
        }

        if (obj == null)
        {
            return;
        }

        // Otherwise select obj
        Selected.Clear();
        // Clearing drops any other entries without resetting their highlights, unlike Deselect.
        Selected.Add(obj);
    }


    private void FinalizeSelectionBox()
    {
        // Without the pan controller or its rectangle, nothing changes, not even the mode.
        if (app.panScript == null || app.panScript.zoomSelect == null) { return; }
        app.cursor.Default();
        // Box selection always ends in the Select tool, whatever it caught.
        SelectTool();
        RectTransform selectRect = app.panScript.zoomSelect.GetComponent<RectTransform>();

        if (Selected == null || Selected.Count == 0)
        {
            selectRect.sizeDelta = Vector2.zero;
            app.panScript.zoomSelect.SetActive(false);
            return;
        }

        // hasBounds seeds min and max from the first point found, so a zero starting corner never
        // gets into the bounds.
        bool hasBounds = false;
        Vector2 min = Vector2.zero;
        Vector2 max = Vector2.zero;

        foreach (var go in Selected)
        {
            if (go == null) continue;

            // Lines are measured by their point positions and other objects by the four world
            // corners of their RectTransform; objects with neither are left out.
            if (go.CompareTag("LineShape"))
            {
                LineDrawController lr = go.GetComponent<LineDrawController>();
                if (lr == null || lr.Points == null) continue;

                foreach (GameObject pointObj in lr.Points)
                {
                    if (pointObj == null) continue;

                    Vector3 p = pointObj.transform.position;
                    Vector2 worldPoint = new Vector2(p.x, p.y);

                    if (!hasBounds)
                    {
                        min = worldPoint;
                        max = worldPoint;
                        hasBounds = true;
                    }
                    else
                    {
                        min = Vector2.Min(min, worldPoint);
                        max = Vector2.Max(max, worldPoint);
                    }
                }
            }
            else
            {
                RectTransform rect = go.GetComponent<RectTransform>();
                if (rect == null) continue;

                Vector3[] worldCorners = new Vector3[4];
                rect.GetWorldCorners(worldCorners);

                for (int i = 0; i < 4; i++)
                {
                    Vector2 worldPoint = new Vector2(worldCorners[i].x, worldCorners[i].y);

                    if (!hasBounds)
                    {
                        min = worldPoint;
                        max = worldPoint;
                        hasBounds = true;
                    }
                    else
                    {
                        min = Vector2.Min(min, worldPoint);
                        max = Vector2.Max(max, worldPoint);
                    }
                }
            }
        }

        if (!hasBounds)
        {
            selectRect.sizeDelta = Vector2.zero;
            app.panScript.zoomSelect.SetActive(false);
            return;
        }

        // Example: corners spanning (100,50) to (300,200) with a padding of 25 become (75,25) to
        // (325,225), giving a centre of (200,125) and a size of (250,200).
        min -= Vector2.one * selectionPadding;
        max += Vector2.one * selectionPadding;

        Vector2 centerWorld = (min + max) * 0.5f;
        Vector2 sizeWorld = max - min;

        app.panScript.zoomSelect.SetActive(true);
        selectRect.position = centerWorld;
        selectRect.sizeDelta = sizeWorld;

        // The same local z reset as in Update keeps the fitted rectangle flat in its parent's
        // plane.
        var pos = selectRect.localPosition;
        pos.z = 0f;
        selectRect.localPosition = pos;
    }



}
