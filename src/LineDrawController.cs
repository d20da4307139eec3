using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// A free line drawn with the shape tool ("LineShape"): its point objects (each with a
/// LinePointScript), the LineRenderer through them, colour, width, line type, loop, draw order and
/// undo snapshots of its save data.
/// </summary>
public class LineDrawController : MonoBehaviour
{
    private static readonly System.Random codeRandom = new System.Random();

    [Header("Identity")]
    public string code;
    public int sortingOrder;

    /// <summary>The point objects in drawing order.</summary>
    [Header("Geometry")]
    public List<GameObject> Points = new List<GameObject>();
    public LineRenderer lr;
    public bool islooped;
    /// <summary>The next click on the pen canvas adds a point to this line.</summary>
    public bool addMode;
    /// <summary>The per-segment edit buttons, made by RebuildLineButtons.</summary>
    [SerializeField] private List<GameObject> lineButtons = new List<GameObject>();

    [Header("Style")]
    public Color currentColor = Color.black;
    public Material DefaultLine;
    public Material DashedLine;
    public Material DottedLine;
    [SerializeField] private string currentLineType = "Default";

    /// <summary>"Before" snapshot (SaveLineShapeData) for the next RecordEditAction.</summary>
    [Header("Undo")]
    public string prevLineShapeData;

    private UIServiceHub app;

    private void Awake()
    {
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
        if (lr == null) lr = GetComponent<LineRenderer>();
    }

    /// <summary>prefix, a dash and length random letters or digits, e.g. "LineShape-aB3...".</summary>
    public string GenerateRandomCode(string prefix, int length)
    {
        const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        var builder = new StringBuilder(length);
        lock (codeRandom)
        {
            for (int i = 0; i < length; i++)
                builder.Append(chars[codeRandom.Next(chars.Length)]);
        }
        return $"{prefix}-{builder}";
    }

    /// <summary>Stores the draw order and applies it to the renderer.</summary>
    public void ApplySorting(int order)
    {
        sortingOrder = order;
        if (lr != null) lr.sortingOrder = order;
    }

    // ====================== Style ======================

    /// <summary>Sets the line colour from "#RRGGBB" or "#RRGGBBAA"; an unparsable string is ignored with a warning.</summary>
    public void SetColFromHex(string hex)
    {
        if (!ColorUtility.TryParseHtmlString(hex, out Color colour))
        {
            Debug.LogWarning($"[LineDrawController] Invalid colour '{hex}'.");
            return;
        }
        currentColor = colour;
        ApplyColour();
    }

    /// <summary>Sets the alpha of the line colour (0..1).</summary>
    public void SetOpacity(float opacity)
    {
        currentColor.a = Mathf.Clamp01(opacity);
        ApplyColour();
    }

    private void ApplyColour()
    {
        if (lr != null)
        {
            lr.startColor = currentColor;
            lr.endColor = currentColor;
        }
        MarkUnsaved();
    }

    public void SetOutlineThickness(float thickness)
    {
        if (lr != null)
        {
            lr.startWidth = thickness;
            lr.endWidth = thickness;
        }
        MarkUnsaved();
    }

    /// <summary>"Default", "Dashed" or "Dotted".</summary>
    public string GetLineType()
    {
        return currentLineType;
    }

    /// <summary>Switches to the "Default", "Dashed" or "Dotted" material; any other name is ignored with a warning.</summary>
    public void SetLineType(string lineType)
    {
        Material material;
        switch (lineType)
        {
            case "Default": material = DefaultLine; break;
            case "Dashed": material = DashedLine; break;
            case "Dotted": material = DottedLine; break;
            default:
                Debug.LogWarning($"[LineDrawController] Unknown line type '{lineType}'.");
                return;
        }

        currentLineType = lineType;
        if (lr != null)
        {
            lr.enabled = true;
            if (material != null) lr.material = material;
            lr.startColor = currentColor;
            lr.endColor = currentColor;
        }
        MarkUnsaved();
    }

    // ====================== Points and buttons ======================

    /// <summary>Shows or hides every point object.</summary>
    public void SetAllPoints(bool visible)
    {
        foreach (GameObject point in Points)
        {
            if (point != null) point.SetActive(visible);
        }
    }

    /// <summary>Shows or hides the per-segment edit buttons.</summary>
    public void SetAllButtons(bool visible)
    {
        foreach (GameObject button in lineButtons)
        {
            if (button != null) button.SetActive(visible);
        }
    }

    /// <summary>Recreates the per-point and per-segment buttons (after cloning or loading).</summary>
    public void RebuildLineButtons()
    {
        throw new NotImplementedException("LineDrawController.RebuildLineButtons is issue 10.");
    }

    public void setFirstButtonSelected()
    {
        throw new NotImplementedException("LineDrawController.setFirstButtonSelected is issue 10.");
    }

    /// <summary>Redraws the renderer through the points (curves and loop included) and the buttons after delay seconds.</summary>
    public void UpdateLRButtons(float delay)
    {
        throw new NotImplementedException("LineDrawController.UpdateLRButtons is issue 10.");
    }

    // ====================== Save data and undo ======================

    /// <summary>The line as JSON (used for undo snapshots and the drawing file).</summary>
    public string SaveLineShapeData()
    {
        throw new NotImplementedException("LineDrawController.SaveLineShapeData is issue 10.");
    }

    /// <summary>Records a Create action with the line's current data.</summary>
    public void setupLineCreateAction()
    {
        if (ActionManager.Instance == null) return;
        ActionManager.Instance.AddAction("[Line] Created", ActionManager.ActionType.Create,
            SaveLineShapeData(), gameObject.tag);
        MarkUnsaved();
    }

    /// <summary>
    /// Records an Edit from prevLineShapeData to the current data; nothing without a snapshot or
    /// when nothing changed. The snapshot then moves forward to the current data.
    /// </summary>
    public void RecordEditAction(string label = null)
    {
        if (string.IsNullOrEmpty(prevLineShapeData))
        {
            Debug.Log("[LineDrawController] Skipped creating action - no previous data.");
            return;
        }

        string current = SaveLineShapeData();
        if (current == prevLineShapeData) return;

        if (ActionManager.Instance != null)
        {
            var payload = new ActionManager.EditPayload
            {
                oldData = prevLineShapeData,
                newData = current
            };
            ActionManager.Instance.AddAction(
                string.IsNullOrEmpty(label) ? "[Line] Edit" : label,
                ActionManager.ActionType.Edit,
                JsonUtility.ToJson(payload),
                gameObject.tag);
        }
        prevLineShapeData = current;
        MarkUnsaved();
    }

    /// <summary>Deletes the line after recording a Delete action with its data.</summary>
    public void handleDelete()
    {
        if (ActionManager.Instance != null)
        {
            ActionManager.Instance.AddAction("[Line] Delete Line", ActionManager.ActionType.Delete,
                SaveLineShapeData(), gameObject.tag);
        }
        MarkUnsaved();
        Destroy(gameObject);
    }

    private void MarkUnsaved()
    {
        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
        if (app != null && app.saveManager != null)
            app.saveManager.hasUnsavedChanges = true;
    }
}
