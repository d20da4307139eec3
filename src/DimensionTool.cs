using UnityEngine;

/// <summary>
/// The measuring tool of a workspace: the first click on a chamber or point starts a dimension, the
/// second end snaps to the hovered chamber, and the finished dimension group goes under
/// DimensionParent.
/// </summary>
public class DimensionTool : MonoBehaviour
{
    /// <summary>The tool is active (switched by the Toolbar one frame after it is chosen).</summary>
    public bool isDimensionTool;
    /// <summary>Parent of the dimension groups.</summary>
    public Transform DimensionParent;

    /// <summary>The dimension group copied for each new dimension.</summary>
    public GameObject DimensionPrefab;

    private GameObject firstTarget;
    private bool secondBracketSnapped;
    private Vector3 secondBracketSnapPosition;
    private DimensionScript current;
    private Vector3 currentStart;
    private UIServiceHub app;

    private void Awake()
    {
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    /// <summary>
    /// While the tool is on: Enter or Escape turns it off, a click on the canvas starts or finishes
    /// a dimension at the snapped mouse, and a started dimension's second end follows the mouse or
    /// the hovered chamber.
    /// </summary>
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

    /// <summary>Forgets a started, unfinished dimension and any snap of its second end.</summary>
    public void ResetDimensionToolState()
    {
        if (current != null) Destroy(current.gameObject);
        current = null;
        firstTarget = null;
        ClearSecondBracketSnap();
    }

    /// <summary>Holds the second end of the dimension at worldPos (the hovered chamber's centre).</summary>
    public void SnapSecondBracket(Vector3 worldPos)
    {
        secondBracketSnapped = true;
        secondBracketSnapPosition = worldPos;
    }

    /// <summary>Lets the second end follow the cursor again.</summary>
    public void ClearSecondBracketSnap()
    {
        secondBracketSnapped = false;
        secondBracketSnapPosition = Vector3.zero;
    }

    /// <summary>
    /// A click on target (a chamber, or an end of a dimension; tagged tag): the first click starts a
    /// dimension there, the second finishes it.
    /// </summary>
    public void AddDimension(GameObject target, string tag)
    {
        AddEnd(target, target.transform.position);
    }

    /// <summary>Starts a dimension at pos, or finishes the started one there (not on its own start).</summary>
    private void AddEnd(GameObject target, Vector3 pos)
    {
        if (current == null)
        {
            current = Instantiate(DimensionPrefab, DimensionParent).GetComponent<DimensionScript>();
            current.transform.position = pos;
            // The started dimension takes no pointer, so clicks under it reach the canvas.
            current.GetComponent<CanvasGroup>().blocksRaycasts = false;
            currentStart = pos;
            firstTarget = target;
            current.SetEnds(pos, pos);
            return;
        }

        if ((target != null && target == firstTarget) || Vector3.Distance(pos, currentStart) < 0.01f) return;

        DimensionScript done = current;
        current = null;
        done.SetEnds(currentStart, pos);
        done.GetComponent<CanvasGroup>().blocksRaycasts = true;
        done.prevData = done.SaveDimension();
        if (ActionManager.Instance != null)
            ActionManager.Instance.AddAction("[Dimension] Create", ActionManager.ActionType.Create, done.prevData, done.gameObject.tag);
        app.saveManager.hasUnsavedChanges = true;
        ResetDimensionToolState();
    }

    /// <summary>Shows the end points of every dimension while the tool is active.</summary>
    public void ShowAllPoints()
    {
        SetAllPoints(true);
    }

    /// <summary>Hides the end points of every dimension.</summary>
    public void HideAllPoints()
    {
        SetAllPoints(false);
    }

    private void SetAllPoints(bool visible)
    {
        foreach (DimensionScript dimension in DimensionParent.GetComponentsInChildren<DimensionScript>(true))
            dimension.SetPointsVisible(visible);
    }
}
