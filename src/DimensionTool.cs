/*
 * Runs the dimension tool as a two-click state machine. The first click creates a dimension whose
 * far end follows the mouse, or a snapped position, every frame. The second click finishes it,
 * records a Create action and resets the state. Clicks arrive either from the canvas in Update or
 * from existing end markers through AddDimension. Enter, keypad Enter or Escape hand control back
 * to the toolbar's DimensionTool.
 */
using UnityEngine;

public class DimensionTool : MonoBehaviour
{
    // Set by the Toolbar one frame after the tool is chosen.
    public bool isDimensionTool;
    public Transform DimensionParent;

    public GameObject DimensionPrefab;

    private GameObject firstTarget;
    private bool secondBracketSnapped;
    private Vector3 secondBracketSnapPosition;
    /// <summary>
    /// The dimension being drawn; null between dimensions.
    /// </summary>
    private DimensionScript current;
    private Vector3 currentStart;
    private UIServiceHub app;

    private void Awake()
    {
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    private void Update()
    {
        if (!isDimensionTool) return;

        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Escape))
        {
            app.tb.DimensionTool();
            return;
        }

        Vector3 mouse = app.gridManager.GetMouseWorldPos(false);
        if (current != null)
            current.SetEnds(currentStart, secondBracketSnapped ? secondBracketSnapPosition : mouse);

        // A chamber under the pointer (on the canvas) takes the click itself (AddDimension).
        if (Input.GetMouseButtonDown(0) && app.penCanvas.ishovering && !app.drainageTool.NodeHovering)
            AddEnd(null, mouse);
    }

    public void ResetDimensionToolState()
    {
        // Destroys a dimension still being drawn, so leaving the tool drops an unfinished one.
        if (current != null) Destroy(current.gameObject);
        current = null;
        firstTarget = null;
        ClearSecondBracketSnap();
    }

    public void SnapSecondBracket(Vector3 worldPos)
    {
        secondBracketSnapped = true;
        secondBracketSnapPosition = worldPos;
    }

    public void ClearSecondBracketSnap()
    {
        secondBracketSnapped = false;
        secondBracketSnapPosition = Vector3.zero;
    }

    public void AddDimension(GameObject target, string tag)
    {
        AddEnd(target, target.transform.position);
    }

    private void AddEnd(GameObject target, Vector3 pos)
    {
        if (current == null)
        {
            current = Instantiate(DimensionPrefab, DimensionParent).GetComponent<DimensionScript>();
            current.transform.position = pos;
            // The started dimension takes no pointer, so clicks under it reach the canvas.
            current.GetComponent<CanvasGroup>().blocksRaycasts = false;
            // First end: both ends start at the same point until the mouse moves.
            currentStart = pos;
            firstTarget = target;
            current.SetEnds(pos, pos);
            return;
        }

        // A second click on the same target as the first, or within 0.01 of the start, is ignored,
        // which keeps zero-length dimensions out.
        if ((target != null && target == firstTarget) || Vector3.Distance(pos, currentStart) < 0.01f) return;

        DimensionScript done = current;
        // Cleared before ResetDimensionToolState, which would otherwise destroy the finished
        // dimension.
        current = null;
        done.SetEnds(currentStart, pos);
        done.GetComponent<CanvasGroup>().blocksRaycasts = true;
        // Baseline snapshot for later edits of this dimension.
        done.prevData = done.SaveDimension();
        if (ActionManager.Instance != null)
            ActionManager.Instance.AddAction("[Dimension] Create", ActionManager.ActionType.Create, done.prevData, done.gameObject.tag);
        app.saveManager.hasUnsavedChanges = true;
        ResetDimensionToolState();
    }

    public void ShowAllPoints()
    {
        SetAllPoints(true);
    }

    public void HideAllPoints()
    {
        SetAllPoints(false);
    }

    private void SetAllPoints(bool visible)
    {
        // Inactive dimensions are included.
        foreach (DimensionScript dimension in DimensionParent.GetComponentsInChildren<DimensionScript>(true))
            dimension.SetPointsVisible(visible);
    }
}
