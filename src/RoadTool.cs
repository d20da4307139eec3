/*
 * Places road pieces. A toolbar call to one of the shape methods, with a style value, starts a
 * preview piece that follows the world cursor and turns with Q and E. A left click over the pen
 * canvas commits the piece with a new code and records a create action. It then starts another
 * piece of the same shape and style at the same angle, so pieces can be laid in a row. Enter or
 * Escape destroys the unplaced preview and leaves edit mode.
 */
using System;
using UnityEngine;

// A style argument is the int value of Toolbar.RoadStyle (0 Default, 1 Brick, 2 Tarmac).
public class RoadTool : MonoBehaviour
{
    public enum RoadShape
    {
        Straight,
        T_Junction,
        Bend_90,
        Bend_45,
        Cross_Intersection
    }

    [SerializeField] private RoadShape currentShape;
    [SerializeField] private Toolbar.RoadStyle currentStyle;

    [Header("Prefabs")]
    public GameObject RoadPrefab;
    // One sprite per style and shape, at index style * 5 + shape.
    public Sprite[] RoadSprites;
    public Transform RoadParent;
    /// <summary>
    /// Degrees per key press: Q adds this around z and E subtracts it.
    /// </summary>
    public float rotationStep = 45f;

    /// <summary>
    /// The preview piece; null when no placement is running, which makes Update do nothing.
    /// </summary>
    private RoadScript road;
    private UIServiceHub app;

    private void Awake()
    {
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    public void StraightRoad(int style)
    {
        StartRoad(RoadShape.Straight, style);
    }

    public void T_Junction(int style)
    {
        StartRoad(RoadShape.T_Junction, style);
    }

    public void Bend_90(int style)
    {
        StartRoad(RoadShape.Bend_90, style);
    }

    public void Bend_45(int style)
    {
        StartRoad(RoadShape.Bend_45, style);
    }

    public void Cross_Intersection(int style)
    {
        StartRoad(RoadShape.Cross_Intersection, style);
    }

    private void StartRoad(RoadShape shape, int style)
    {
        // An int that no RoadStyle member has is rejected here rather than cast, so it never
        // reaches the sprite index.
        if (!Enum.IsDefined(typeof(Toolbar.RoadStyle), style))
        {
            Debug.LogWarning($"[RoadTool] Unknown road style {style}; no road started.");
            return;
        }

        currentShape = shape;
        currentStyle = (Toolbar.RoadStyle)style;
        BeginPlacement(0f);
    }

    private void BeginPlacement(float angle)
    {
        // Starting another shape while a preview is open replaces that preview.
        if (road != null) Destroy(road.gameObject);
        road = Instantiate(RoadPrefab, RoadParent).GetComponent<RoadScript>();
        // E.g. style value 1 with Bend_90 (2) uses sprite 1 * 5 + 2 = 7.
        road.SetPiece(currentShape, currentStyle, RoadSprites[(int)currentStyle * 5 + (int)currentShape]);
        road.transform.SetPositionAndRotation(app.cursor.worldCursor.position, Quaternion.Euler(0f, 0f, angle));
        // The piece takes no pointer while it follows the cursor, so the click reaches the canvas.
        road.GetComponent<CanvasGroup>().blocksRaycasts = false;
    }

    private void Update()
    {
        if (road == null) return;

        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Escape))
        {
            Destroy(road.gameObject);
            road = null;
            app.interfaceManager.ExitEditMode();
            return;
        }

        road.transform.position = app.cursor.worldCursor.position;
        if (Input.GetKeyDown(KeyCode.Q)) road.transform.Rotate(0f, 0f, rotationStep);
        if (Input.GetKeyDown(KeyCode.E)) road.transform.Rotate(0f, 0f, -rotationStep);

        if (Input.GetMouseButtonDown(0) && app.penCanvas.ishovering)
        {
            RoadScript placed = road;
            // road is cleared before BeginPlacement, so the placed piece is not destroyed as a
            // leftover preview.
            road = null;
            placed.GetComponent<CanvasGroup>().blocksRaycasts = true;
            // "N" gives 32 hex digits without hyphens; the first 12 make the code.
            placed.code = "Road-" + Guid.NewGuid().ToString("N").Substring(0, 12);
            placed.prevRoadState = placed.saveRoadData();
            if (ActionManager.Instance != null)
                ActionManager.Instance.AddAction("[Road] Create", ActionManager.ActionType.Create, placed.prevRoadState, placed.gameObject.tag);
            app.saveManager.hasUnsavedChanges = true;
            app.helpText.HighlightPrompt(app.helpText.LeftMouseButton, true);
            // The next preview keeps the placed piece's angle.
            BeginPlacement(placed.transform.eulerAngles.z);
        }
    }
}
