/*
 * Keeps one selected scene object in step with the selection manager on the UIServiceHub, and
 * duplicates that object on Ctrl+D or on request. Duplication clones the object beside its source
 * and moves it according to its tag. The clone then gets fresh identifying codes, becomes the
 * selection, and is recorded as a create action with the ActionManager. The hub is looked up in
 * Start, so the Selected setter and DuplicateObject need Start to have run first.
 */
using UnityEngine;
using UnityEngine.UI;
using SaveBuildManagerNamespace;

public class ObjectSelectManager : MonoBehaviour
{
    /// <summary>
    /// Backing field for Selected. Writing it directly skips the selection manager update that the
    /// setter performs.
    /// </summary>
    [SerializeField] private GameObject selected;

    [Header("selection box Prefab")]
    public GameObject selectionBoxPrefab;
    /// <summary>
    /// Setting the same object again does nothing. A non-null value becomes the manager's only
    /// selection, and null clears the manager's list.
    /// </summary>
    public GameObject Selected
    {
        get => selected;
        set
        {
            if (selected == value) return;

            selected = value;

            if (value != null)
            {
                app.selectionManager.SetSingleSelection(value);
            }
            else
            {
                app.selectionManager.Selected.Clear();
            }
        }
    }

    private UIServiceHub app;

    void Start()
    {
        app = FindFirstObjectByType<UIServiceHub>();
    }

    public void SetTarget(GameObject target)
    {
        if (target != null)
        {
            Selected = target;
        }
    }

    void Update()
    {
        // if selected is hidden we deselect
        if (Selected != null && !Selected.activeInHierarchy)
        {
            // Clears only the local field, so the selection manager's list is left as it was.
            selected = null;
        }

        // Holding either Control key and pressing D this frame duplicates the current selection.
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            if (Input.GetKeyDown(KeyCode.D))
            {
                DuplicateObject();
            }
        }
    }

    /// <summary>
    /// A passed object replaces the selection field directly, without notifying the selection
    /// manager, and is then cloned.
    /// </summary>
    public void DuplicateObject(GameObject passObject = null)
    {
        if (passObject != null)
        {
            selected = passObject;
        }
        if (Selected != null)
        {
            // A line segment is not cloned on its own. Its grandparent object is selected through
            // the setter and cloned instead.
            if (Selected.CompareTag("LineSegment"))
            {
                Selected = Selected.transform.parent.transform.parent.gameObject;
            }

            // The clone gets the source's parent and world position. Instantiate is given identity,
            // so rotation is copied afterwards.
            GameObject duplicate = Instantiate(Selected, Selected.transform.position, Quaternion.identity, Selected.transform.parent);
            duplicate.name = Selected.name;
            duplicate.transform.rotation = Selected.transform.rotation; // for drainage icon rotation
            duplicate.SetActive(true);
            app.prompt.SendPrompt($"Duplicated [{Selected.name}]", true, true);

            // Must run while Selected is still the source, because placement by tag reads the
            // source position.
            TransformDuplicate(duplicate);

            // Default clears any grid cursor and transient cursor visual once the duplicate is
            // placed.
            app.cursor.Default();
            GameObject source = Selected;
            // The clone becomes the selection through the setter, so the selection manager follows
            // it.
            Selected = duplicate;

            if (duplicate.CompareTag("Plot"))
            {
                LineGenerator sourceGenerator = source.GetComponent<LineGenerator>();
                LineGenerator duplicateGenerator = duplicate.GetComponent<LineGenerator>();

                if (sourceGenerator != null && duplicateGenerator != null && sourceGenerator.CurrentMaterial != null)
                {
                    // A sorting order one above the source draws the clone over it. new Material
                    // makes a separate copy, so later colour changes to one do not reach the
                    // other.
                    duplicateGenerator.sortingOrder = sourceGenerator.sortingOrder + 1;
                    duplicateGenerator.CurrentMaterial = new Material(sourceGenerator.CurrentMaterial);
                    duplicateGenerator.KeepMeshColour = true;
                    duplicateGenerator.GenerateMesh();
                }
            }
            if (duplicate.CompareTag("Chamber"))
            {
                ChamberProperties cp = duplicate.GetComponent<ChamberProperties>();
                if (cp != null)
                {
                    // A cloned chamber starts with no line links and a new code, and recordAction
                    // then replaces that code once more.
                    cp.line = null;
                    cp.LineControllers.Clear();
                    cp.linecode = "";
                    cp.code = cp.GenerateRandomString();
                }
            }
            if (duplicate.CompareTag("Aco"))
            {
                // Aco objects keep these links on their Point, which is reset the same way.
                AcoScript acoScript = duplicate.GetComponent<AcoScript>();
                if (acoScript != null && acoScript.Point != null)
                {
                    acoScript.Point.line = null;
                    acoScript.Point.LineControllers.Clear();
                    acoScript.Point.linecode = "";
                    acoScript.Point.code = acoScript.Point.GenerateRandomString();
                }
            }
            recordAction(duplicate);
        }
    }

    /// <summary>
    /// Places the clone by tag. Grid objects step diagonally, text boxes step one size toward the
    /// mouse, and line shapes jump to the world cursor with all their points snapped. Other tags
    /// keep the source position given by Instantiate.
    /// </summary>
    private void TransformDuplicate(GameObject duplicate)
    {
        if (duplicate.CompareTag("Shape") || duplicate.CompareTag("Asset") || duplicate.CompareTag("Road") || duplicate.CompareTag("Plot") || duplicate.CompareTag("Chamber"))
        {
            RectTransform cloneRect = duplicate.GetComponent<RectTransform>();
            cloneRect.pivot = new Vector2(0.5f, 0.5f);

            // The offset is two grid squares right and two down from the snapped source. With
            // SquareSize 10 and the source snapped to (50, 50), the clone lands at (70, 30) and is
            // then snapped again.
            Vector3 basePosition = app.gridManager.SnapToGrid(Selected.transform.position, true);
            float iconOffset = app.gridManager.SquareSize * 2f;
            Vector3 offset = basePosition + new Vector3(iconOffset, -iconOffset, 0f);
            duplicate.transform.position = app.gridManager.SnapToGrid(offset, true);
        }
        else if (duplicate.CompareTag("TextBox"))
        {
            // The clone moves one box width or height toward the world cursor, along whichever
            // axis is farther from it. A 200x50 box with the cursor 300 right and 20 up moves 200
            // right. Equal distances pick the vertical axis.
            Vector2 cloneTransform = duplicate.GetComponent<RectTransform>().sizeDelta;
            Vector3 mousePosition = app.cursor.worldCursor.transform.position;
            Vector3 translatePosition = duplicate.transform.position;
            translatePosition.z = 0f;

            // append axis length to text box per mouse direction
            if (Mathf.Abs(mousePosition.x - duplicate.transform.position.x) > Mathf.Abs(mousePosition.y - duplicate.transform.position.y))
            {
                if (mousePosition.x > duplicate.transform.position.x)
                {
                    translatePosition.x = translatePosition.x + cloneTransform.x;
                }
                else
                {
                    translatePosition.x = translatePosition.x - cloneTransform.x;
                }
            }
            else
            {
                if (mousePosition.y > duplicate.transform.position.y)
                {
                    translatePosition.y = translatePosition.y + cloneTransform.y;
                }
                else
                {
                    translatePosition.y = translatePosition.y - cloneTransform.y;
                }
            }
            duplicate.transform.position = translatePosition;
        }
        else if (duplicate.CompareTag("LineShape"))
        {
            LineDrawController lineController = duplicate.GetComponent<LineDrawController>();

            // Without points or a grid manager, the clone keeps the source position and also the
            // source's code.
            if (lineController == null || lineController.Points == null || lineController.Points.Count == 0)
            {
                return;
            }

            if (app == null || app.gridManager == null)
            {
                return;
            }

            // Takes the world cursor's local position, then snaps the resulting world position to
            // the grid.
            duplicate.transform.localPosition = app.cursor.worldCursor.transform.localPosition;
            Vector3 snappedPosition = app.gridManager.SnapToGrid(duplicate.transform.position, true);
            duplicate.transform.position = snappedPosition;

            // Each point is snapped on its own after the parent has moved, and missing points are
            // skipped.
            for (int i = 0; i < lineController.Points.Count; i++)
            {
                GameObject pointObject = lineController.Points[i];
                if (pointObject == null)
                {
                    continue;
                }

                Vector3 snappedPoint = app.gridManager.SnapToGrid(pointObject.transform.position, true);
                pointObject.transform.position = snappedPoint;
            }

            // A new 12-character code sets the clone apart from its source before the line's
            // buttons and setup are redone.
            lineController.code = lineController.GenerateRandomCode("LineShape", 12);
            lineController.RebuildLineButtons();
            lineController.setupLineCreateAction();
            lineController.setFirstButtonSelected();
        }
    }

    private void AdjustForPivotChange(float anchorX, float anchorY, RectTransform rect)
    {
        Vector2 pivotDelta = new Vector2(0.5f - anchorX, 0.5f - anchorY);
        Vector3 compensation = new Vector3(
            pivotDelta.x * rect.rect.width * rect.localScale.x,
            pivotDelta.y * rect.rect.height * rect.localScale.y,
            0f
        );

        compensation = Quaternion.Euler(0, 0, transform.eulerAngles.z) * compensation;

        rect.position += compensation;
    }

    /// <summary>
    /// Gives Shape, Plot and Chamber clones a new code and records a create action for them. Clones
    /// with any other tag record nothing here.
    /// </summary>
    private void recordAction(GameObject duplicate)
    {
        if (duplicate != null)
        {
            switch (duplicate.tag)
            {
                case "Shape":
                    ShapeScript shapeScript = duplicate.GetComponent<ShapeScript>();
                    if (shapeScript != null)
                    {
                        shapeScript.code = shapeScript.GenerateRandomCode("shape", 15);
                        // The sorting order is applied to the shape and stored on the script, but
                        // only when a SortingManager exists.
                        var sortingManager = FindFirstObjectByType<SortingManager>();
                        if (sortingManager != null)
                        {
                            int nextSortingOrder = sortingManager.GetNextSortingOrder();
                            shapeScript.ApplySorting(nextSortingOrder);
                            shapeScript.sortingOrder = nextSortingOrder;
                        }
                    }

                    // For shapes, the action is recorded only when an ActionManager instance
                    // exists.
                    if (ActionManager.Instance != null)
                    {
                        if (shapeScript != null)
                        {
                            ActionManager.Instance.AddAction(
                                "[Shape] Duplicate Created",
                                ActionManager.ActionType.Create,
                                shapeScript.SaveShapeData(),
                                "Shape"
                            );
                        }
                    }
                    break;
                case "Plot":
                    LineGenerator targetGenerator = duplicate.GetComponent<LineGenerator>();
                    if (targetGenerator != null)
                    {
                        targetGenerator.code = targetGenerator.GenerateRandomCode("Plot", 12);

                        ActionManager.Instance.AddAction("[Plot] Duplicate Created", ActionManager.ActionType.Create, targetGenerator.SavePlotData(), "Plot");
                    }
                    break;
                case "Chamber":
                    ChamberProperties chamber = duplicate.GetComponent<ChamberProperties>();
                    if (chamber != null)
                    {
                        chamber.code = chamber.GenerateRandomString();
                        // Chamber data is wrapped in a DotWithLinePayload that holds only the dot
                        // JSON, and the payload itself is serialised again as the action data.
                        var process = new ActionManager.DotWithLinePayload
                        {
                            dotJson = SaveBuildManager.Instance.SaveDotToJson(duplicate, false)
                        };
                        ActionManager.Instance.AddAction(
                            "Duplicated Node",
                            ActionManager.ActionType.Create,
                            JsonUtility.ToJson(process),
                            duplicate.tag
                        );
                    }
                    break;
            }
        }
    }
}
