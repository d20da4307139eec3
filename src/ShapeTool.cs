using UnityEngine;

// The Toolbar switches one tool flag on at a time and sets AllowDraw. A right click closes a line of
// three points as a loop; Enter finishes it. One shape, line or text box is selected at a time.
public class ShapeTool : MonoBehaviour
{
    [Header("Tool flags (one at a time)")]
    public bool SquareTool;
    public bool CircleTool;
    public bool LineTool;
    public bool TextBox;

    // No shape is drawn while this is false, whatever the tool flags say.
    [Header("Drawing")]
    public bool AllowDraw;
    public bool splineMode;
    public int curveSmoothness = 10;

    [Header("Prefabs")]
    public GameObject SquarePrefab;
    public GameObject CirclePrefab;
    public GameObject LinePrefab;
    public GameObject TextBoxPrefab;

    [Header("Parents of the created objects")]
    public Transform SquareParent;
    public Transform CircleParent;
    public Transform LineParent;
    public Transform TextParent;

    [Header("Line drawing")]
    public LineRenderer previewLine;
    public LineDrawController currentLine;

    private UIServiceHub app;
    private bool pressOnCanvas;
    private Vector3 pressPosition;

    // While true, other tools and handles ignore the mouse.
    public bool DrawMode => AllowDraw && (SquareTool || CircleTool || LineTool || TextBox);

    // Set in the frame a left click (press and release without travel) ended on the pen canvas.
    public bool CanvasClicked { get; private set; }

    private void Start()
    {
        // Taken once the workspace is bound to the hub (MenuManager binds it right after creating it).
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
        app.penCanvas.OnPenCanvasLeftClickEvent += OnCanvasClick;
    }

    private void OnDestroy()
    {
        if (app != null && app.penCanvas != null) app.penCanvas.OnPenCanvasLeftClickEvent -= OnCanvasClick;
    }

    private void Update()
    {
        CanvasClicked = false;
        if (app == null || app.shapeTool != this) return;

        if (Input.GetMouseButtonDown(0))
        {
            pressOnCanvas = app.penCanvas.ishovering;
            pressPosition = Input.mousePosition;
        }
        if (Input.GetMouseButtonUp(0) && pressOnCanvas)
        {
            pressOnCanvas = false;
            CanvasClicked = (Input.mousePosition - pressPosition).magnitude <= app.penCanvas.clickSlop;
        }

        if (!DrawMode)
        {
            // The toolbar switched the tool off in the middle of a line: the line is kept as drawn.
            if (currentLine != null) FinishLine();
            return;
        }

        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Escape))
        {
            ExitTool();
            return;
        }

        if (currentLine != null)
        {
            LineCurveManager.GeneratePreviewLine(currentLine.Points, true, app.cursor, previewLine, splineMode,
                curveSmoothness, false, LineDrawController.IsCurve);
            if (Input.GetMouseButtonDown(1))
            {
                currentLine.islooped = currentLine.Points.Count >= 3;
                FinishLine();
                return;
            }
        }

        if (!CanvasClicked) return;

        Vector3 at = app.gridManager.GetMouseWorldPos(false, true);
        if (SquareTool) CreateShape(SquarePrefab, SquareParent, at);
        else if (CircleTool) CreateShape(CirclePrefab, CircleParent, at);
        else if (LineTool) PlacePoint(at);
        else if (TextBox)
        {
            // A text box is placed once; the tool ends so the text editor can open on it.
            TextBoxScript box = CreateTextBox(at);
            ExitTool();
            box.Select();
        }
    }

    public void AddLabel()
    {
        Vector3 centre = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
        CreateTextBox(app.gridManager.SnapToGrid(centre, true)).Select();
    }

    public void ExitTool()
    {
        if (currentLine != null) FinishLine();
        SquareTool = CircleTool = LineTool = TextBox = false;
        app.interfaceManager.ExitEditMode();
    }

    // ====================== Creation ======================

    private ShapeScript CreateShape(GameObject prefab, Transform parent, Vector3 worldPosition)
    {
        GameObject go = Instantiate(prefab, parent);
        go.name = prefab.name;
        go.transform.position = worldPosition;

        ShapeScript shape = go.GetComponent<ShapeScript>();
        shape.code = shape.GenerateRandomCode("shape", 15);
        if (app.sortingManager != null) shape.ApplySorting(app.sortingManager.GetNextSortingOrder());

        if (ActionManager.Instance != null)
            ActionManager.Instance.AddAction("[Shape] Created", ActionManager.ActionType.Create, shape.SaveShapeData(), go.tag);
        MarkUnsaved();
        return shape;
    }

    private TextBoxScript CreateTextBox(Vector3 worldPosition)
    {
        GameObject go = Instantiate(TextBoxPrefab, TextParent);
        go.name = TextBoxPrefab.name;
        go.transform.position = worldPosition;

        TextBoxScript box = go.GetComponent<TextBoxScript>();
        box.code = "TextBox-" + System.Guid.NewGuid().ToString("N").Substring(0, 12);
        box.UpdateSize();

        if (ActionManager.Instance != null)
            ActionManager.Instance.AddAction("[TextBox] Created", ActionManager.ActionType.Create, box.saveTextBoxData(), go.tag);
        MarkUnsaved();
        return box;
    }

    private void PlacePoint(Vector3 worldPosition)
    {
        if (currentLine == null)
        {
            GameObject go = Instantiate(LinePrefab, LineParent);
            go.name = LinePrefab.name;
            go.transform.position = worldPosition;
            currentLine = go.GetComponent<LineDrawController>();
            currentLine.code = currentLine.GenerateRandomCode("LineShape", 12);
            currentLine.splineMode = splineMode;
            currentLine.curveSmoothness = curveSmoothness;
            if (app.sortingManager != null) currentLine.ApplySorting(app.sortingManager.GetNextSortingOrder());
        }
        else if (currentLine.Points[currentLine.Points.Count - 1].transform.position == worldPosition)
        {
            return;
        }

        // Spline points are curve points, so the line bends through them.
        LinePointScript point = currentLine.AddPoint(worldPosition, splineMode);
        currentLine.UpdateLRButtons(0f);
        app.tb.currentLinePoint = point.gameObject;
    }

    private void FinishLine()
    {
        LineDrawController line = currentLine;
        currentLine = null;
        previewLine.positionCount = 0;

        if (line.Points.Count < 2)
        {
            Destroy(line.gameObject);
            return;
        }

        line.UpdateLRButtons(0f);
        line.SetAllPoints(false);
        line.SetAllButtons(false);
        line.setupLineCreateAction();
    }

    // ====================== Selection ======================

    // Chambers, pipes and a box selection of several objects are deselected too.
    public void SelectObject(GameObject target)
    {
        if (app.selectionManager != null && app.selectionManager.Selected.Count > 1)
            app.selectionManager.Deselect();
        DeselectShapes(target);
        if (app.menuManager != null) app.menuManager.DeselectObjectsExcept(target);
        if (app.objectSelectManager != null) app.objectSelectManager.Selected = target;
    }

    public void DeselectShapes(GameObject keep)
    {
        Transform assets = app.assetTool != null ? app.assetTool.foliageParent : null;
        foreach (Transform parent in new[] { SquareParent, CircleParent, assets })
        {
            if (parent == null) continue;
            foreach (Transform child in parent)
            {
                ShapeScript shape = child.GetComponent<ShapeScript>();
                if (shape != null && child.gameObject != keep) shape.Deselect();
            }
        }
        foreach (Transform child in LineParent)
        {
            LineDrawController line = child.GetComponent<LineDrawController>();
            if (line != null && child.gameObject != keep && line != currentLine) line.Deselect();
        }
        foreach (Transform child in TextParent)
        {
            TextBoxScript box = child.GetComponent<TextBoxScript>();
            if (box != null && child.gameObject != keep) box.Deselect();
        }
    }

    private void OnCanvasClick()
    {
        if (this == null) return;
        DeselectShapes(null);
    }

    // ====================== Moving objects ======================

    // It takes the pointer from the pan. The offset is from the press point, so the travel before the
    // drag began counts too.
    public Vector3 BeginMove(GameObject obj, Vector2 pressScreen)
    {
        app.panScript.InteractingObj = obj;
        app.panScript.isObjectDragging = true;
        app.cursor.Move();
        Vector3 pressed = Camera.main.ScreenToWorldPoint(pressScreen);
        pressed.z = 0f;
        return obj.transform.position - pressed;
    }

    public Vector3 MovePosition(Vector3 offset)
    {
        Vector3 position = app.gridManager.GetMouseWorldPos(true, true) + offset;
        position.z = 0f;
        return app.gridManager.GridSnap ? app.gridManager.SnapToGrid(position, true) : position;
    }

    public void EndMove(GameObject obj)
    {
        if (app.panScript.InteractingObj == obj) app.panScript.InteractingObj = null;
        app.panScript.isObjectDragging = false;
        app.cursor.Default();
    }

    private void MarkUnsaved()
    {
        if (app.saveManager != null) app.saveManager.hasUnsavedChanges = true;
    }
}
