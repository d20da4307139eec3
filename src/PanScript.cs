/*
 * Pans the view by moving the drawing's root transform and zooms it by setting the camera's
 * orthographicSize. Each frame Update refreshes panelBounds, applies wheel zoom and steps the
 * press-to-pan state, and LateUpdate then clamps CurrentZoom and applies it again. A press is
 * recorded in pressButton and turns into a pan only after the pointer has moved panThreshold
 * pixels; releasing the button, or an object taking the pointer, ends it. Center, FocusDrawing,
 * TargetCanvas and FocusOn frame or centre areas by moving the root, and they fall back to the pen
 * canvas's rect when no area is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

// Sits on the drawing's root, which it moves to pan. CurrentZoom is the main camera's visible height
// in world units (bigger is further out, 1000 the default). No pan starts while an object owns the
// pointer (InteractingObj) or is dragged; only the bound workspace's pan script drives the camera.
public class PanScript : MonoBehaviour
{
    [SerializeField] private UIServiceHub app;

    [Header("Camera")]
    public Camera cam;

    [Header("Zoom")]
    public float CurrentZoom = 1000f;
    /// <summary>
    /// Every path that changes CurrentZoom clamps it to this range.
    /// </summary>
    public float minZoom = 25f;
    public float maxZoom = 5000f;
    public bool allowZoom = true;
    [Tooltip("Fraction of the zoom changed per wheel notch.")]
    public float zoomStep = 0.1f;

    [Header("Pan")]
    public bool isPanning;
    /// <summary>
    /// While true, no pan starts and a running pan ends.
    /// </summary>
    public bool isObjectDragging;
    /// <summary>
    /// Lets a left drag pan whatever tool is active.
    /// </summary>
    public bool AllowPanOverride;
    public GameObject InteractingObj;
    [Tooltip("Pixels the pointer must travel before a press becomes a pan.")]
    public float panThreshold = 4f;
    // E.g. to keep a target clear of an open panel.
    public Vector2 panelOffset;

    [Header("Areas")]
    public Rect panelBounds;
    public RectTransform canvasArea;
    public RectTransform drawingArea;
    public GameObject zoomSelect;

    /// <summary>
    /// -1 means no press is being tracked; 0 is the left button and 2 the middle one.
    /// </summary>
    private int pressButton = -1;
    private Vector3 pressScreenPos;
    private Vector3 lastScreenPos;

    private void Awake()
    {
        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    private void Start()
    {
        if (cam == null)
            cam = Camera.main;
        ApplyZoom();
    }

    private void Update()
    {
        if (!IsActiveWorkspace())
            return;

        UpdatePanelBounds();
        HandleZoom();
        HandlePan();
    }

    private void LateUpdate()
    {
        if (!IsActiveWorkspace())
            return;

        // Writing CurrentZoom directly still takes effect, because it is clamped and applied here
        // every frame.
        CurrentZoom = Mathf.Clamp(CurrentZoom, minZoom, maxZoom);
        ApplyZoom();
    }

    // ------------------------------------------------------------------ public

    public void SetZoom(float zoom)
    {
        CurrentZoom = Mathf.Clamp(zoom, minZoom, maxZoom);
        ApplyZoom();
    }

    public void Center()
    {
        // Uses canvasArea when it is set and otherwise the pen canvas's rect.
        var area = canvasArea != null ? canvasArea : PenCanvasRect();
        if (area == null)
        {
            Debug.LogWarning("[PanScript] No canvas area to centre on.");
            return;
        }

        MoveWorldPointToViewCentre(RectCentre(area));
    }

    public void FocusDrawing()
    {
        var area = drawingArea != null ? drawingArea : (canvasArea != null ? canvasArea : PenCanvasRect());
        if (area == null)
        {
            Debug.LogWarning("[PanScript] No drawing area to focus on.");
            return;
        }

        FitRect(area);
    }

    public void TargetCanvas()
    {
        var area = canvasArea != null ? canvasArea : PenCanvasRect();
        if (area == null)
        {
            Debug.LogWarning("[PanScript] No canvas area to target.");
            return;
        }

        FitRect(area);
    }

    public void FocusOn(GameObject target)
    {
        if (target == null)
            return;

        Vector3 point = target.transform.position;
        // A UI element is centred on the middle of its rect rather than on its pivot.
        var rect = target.GetComponent<RectTransform>();
        if (rect != null)
            point = RectCentre(rect);

        MoveWorldPointToViewCentre(point);
    }

    // ------------------------------------------------------------------ zoom

    private void HandleZoom()
    {
        float scroll = Input.mouseScrollDelta.y;
        // Wheel zoom works only while the pointer is over the pen canvas.
        if (!allowZoom || scroll == 0f || !PointerOverCanvas())
            return;

        Camera c = GetCamera();
        if (c == null)
            return;

        // Taken before ApplyZoom changes the camera size.
        Vector3 before = c.ScreenToWorldPoint(Input.mousePosition);

        // With zoomStep 0.1, one notch up gives factor 0.9 and 1000 becomes 900 (closer in); one
        // notch down gives 1/0.9 and 1000 becomes about 1111.
        float factor = Mathf.Pow(1f - Mathf.Clamp(zoomStep, 0.01f, 0.9f), scroll);
        CurrentZoom = Mathf.Clamp(CurrentZoom * factor, minZoom, maxZoom);
        ApplyZoom();

        // The drawing point under the cursor stays under the cursor.
        Vector3 after = c.ScreenToWorldPoint(Input.mousePosition);
        MoveDrawing(after - before);
    }

    private void ApplyZoom()
    {
        Camera c = GetCamera();
        if (c == null)
            return;

        // orthographicSize is half the visible height, so a zoom of 1000 gives a size of 500.
        c.orthographicSize = CurrentZoom * 0.5f;
    }

    // ------------------------------------------------------------------ pan

    private void HandlePan()
    {
        if (pressButton < 0)
        {
            // If both buttons go down in the same frame the middle button wins.
            int button = Input.GetMouseButtonDown(2) ? 2 : Input.GetMouseButtonDown(0) ? 0 : -1;
            // A middle press only needs the pointer over the canvas. A left press needs the canvas
            // itself to be the topmost hit, so pressing on a shape or panel does not start a pan.
            if (button >= 0 && (button == 2 ? PointerOverCanvas() : PressOnEmptyCanvas()) && InteractingObj == null && !isObjectDragging)
            {
                pressButton = button;
                pressScreenPos = Input.mousePosition;
                lastScreenPos = pressScreenPos;
            }
            // Nothing moves on the frame of the press itself.
            return;
        }

        if (!Input.GetMouseButton(pressButton))
        {
            EndPan();
            return;
        }

        // An object took the pointer after the press: it is dragged, not the drawing.
        if (InteractingObj != null || isObjectDragging)
        {
            EndPan();
            return;
        }

        Vector3 mouse = Input.mousePosition;

        if (!isPanning)
        {
            // With a threshold of 4, a pointer 3 pixels from the press still waits. PanAllowed is
            // checked on every frame until the pan starts, and a refused press stays tracked until
            // the button is released.
            if ((mouse - pressScreenPos).magnitude < panThreshold || !PanAllowed(pressButton))
                return;

            isPanning = true;
            if (app != null && app.cursor != null)
                app.cursor.Pan();
        }

        Camera c = GetCamera();
        if (c != null)
        {
            // The root moves by the pointer's world movement since the last frame, so the drawing
            // follows the pointer.
            Vector3 delta = c.ScreenToWorldPoint(mouse) - c.ScreenToWorldPoint(lastScreenPos);
            MoveDrawing(delta);
        }

        lastScreenPos = mouse;
    }

    private void EndPan()
    {
        // The cursor is reset only if the press actually became a pan.
        bool wasPanning = isPanning;
        pressButton = -1;
        isPanning = false;

        if (wasPanning && app != null && app.cursor != null)
            app.cursor.HideVisual();
    }

    private bool PanAllowed(int button)
    {
        // The middle button always pans.
        if (button == 2 || AllowPanOverride)
            return true;

        // A left drag pans only while nothing else uses it: the select tool with no drainage
        // placement running (box select and zoom modes draw a box instead).
        if (app == null)
            return true;

        if (app.drainageTool != null && app.drainageTool.placementType != DrainPlan.PlacementType.None)
            return false;

        if (app.selectionManager != null &&
            app.selectionManager.currentMode != SelectionManager.Mode.Select &&
            app.selectionManager.currentMode != SelectionManager.Mode.None)
            return false;

        return true;
    }

    // ------------------------------------------------------------------ helpers

    private bool IsActiveWorkspace()
    {
        // Looks the hub up again on every call while it is still null.
        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();

        // With a bound workspace only its pan script works; with none, any pan script does.
        return app == null || app.panScript == null || app.panScript == this;
    }

    private bool PointerOverCanvas()
    {
        var pen = app != null && app.penCanvas != null ? app.penCanvas : GetComponentInChildren<PenCanvas>();
        return pen != null && pen.ishovering;
    }

    private bool PressOnEmptyCanvas()
    {
        var pen = app != null && app.penCanvas != null ? app.penCanvas : GetComponentInChildren<PenCanvas>();
        if (pen == null || EventSystem.current == null)
            return false;

        var hits = new List<RaycastResult>();
        // RaycastAll sorts its results, so hits[0] is the topmost object under the pointer.
        EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = Input.mousePosition }, hits);
        return hits.Count > 0 && hits[0].gameObject == pen.gameObject;
    }

    private Camera GetCamera()
    {
        if (cam == null)
            cam = Camera.main;
        return cam;
    }

    private RectTransform PenCanvasRect()
    {
        var pen = app != null && app.penCanvas != null ? app.penCanvas : GetComponentInChildren<PenCanvas>();
        return pen != null ? pen.GetComponent<RectTransform>() : null;
    }

    private void UpdatePanelBounds()
    {
        var area = canvasArea != null ? canvasArea : PenCanvasRect();
        if (area == null)
            return;

        var corners = new Vector3[4];
        area.GetWorldCorners(corners);
        // The minimum of the two opposite corners and the absolute size keep the rect valid even
        // if those corners come out swapped.
        float xMin = Mathf.Min(corners[0].x, corners[2].x);
        float yMin = Mathf.Min(corners[0].y, corners[2].y);
        panelBounds = new Rect(xMin, yMin, Mathf.Abs(corners[2].x - corners[0].x), Mathf.Abs(corners[2].y - corners[0].y));
    }

    private static Vector3 RectCentre(RectTransform rect)
    {
        var corners = new Vector3[4];
        rect.GetWorldCorners(corners);
        // GetWorldCorners returns bottom-left at 0 and top-right at 2, so their midpoint is the
        // centre.
        return (corners[0] + corners[2]) * 0.5f;
    }

    private void FitRect(RectTransform rect)
    {
        Camera c = GetCamera();
        var corners = new Vector3[4];
        rect.GetWorldCorners(corners);
        // A 1600 by 600 area at 16:9 needs 1600/1.78 = 900 of height, which beats 600, so the zoom
        // is set to 945. Without a camera 16:9 is assumed and only the zoom value changes.
        float width = Mathf.Abs(corners[2].x - corners[0].x);
        float height = Mathf.Abs(corners[2].y - corners[0].y);
        float aspect = c != null && c.aspect > 0f ? c.aspect : 16f / 9f;

        // A small margin keeps the edges clear of the screen border.
        SetZoom(Mathf.Max(height, width / aspect) * 1.05f);
        MoveWorldPointToViewCentre((corners[0] + corners[2]) * 0.5f);
    }

    private void MoveWorldPointToViewCentre(Vector3 point)
    {
        Camera c = GetCamera();
        if (c == null)
            return;

        // The world point at the middle of the screen.
        Vector3 centre = c.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
        // The target ends at the centre minus panelOffset; with an offset of (100,0) the point
        // lands 100 units left of centre.
        Vector3 target = new Vector3(point.x + panelOffset.x, point.y + panelOffset.y, 0f);
        MoveDrawing(new Vector3(centre.x - target.x, centre.y - target.y, 0f));
    }

    private void MoveDrawing(Vector3 worldDelta)
    {
        // Depth is kept, so only x and y change.
        worldDelta.z = 0f;
        transform.position += worldDelta;
    }
}
