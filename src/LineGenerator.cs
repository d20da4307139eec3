using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// A plot ("Plot" objects): a closed polygon through its point objects (each with a
/// PlotPointScript), drawn as a filled mesh (child MeshRenderer) with an outline LineRenderer (LR)
/// in a default, dashed or dotted style. Keeps its draw order and undo snapshots of its save data.
/// </summary>
public class LineGenerator : MonoBehaviour
{
    private static readonly System.Random codeRandom = new System.Random();

    [Header("Identity")]
    public string code;
    [SerializeField] private int m_SortingOrder;

    /// <summary>The point objects in drawing order.</summary>
    [Header("Geometry")]
    public List<GameObject> Points = new List<GameObject>();
    /// <summary>The next click on the pen canvas adds a point to this plot.</summary>
    public bool addMode;

    /// <summary>The fill mesh's material.</summary>
    [Header("Fill")]
    public Material CurrentMaterial;
    /// <summary>Keeps a user-set fill colour when the mesh is regenerated.</summary>
    public bool KeepMeshColour;

    [Header("Outline")]
    public LineRenderer LR;
    public Material DefaultLine;
    public Material DashedLine;
    public Material DottedLine;
    public bool isDefaultOutline = true;
    public bool isDashedOutline;
    public bool isDottedOutline;

    /// <summary>"Before" snapshot (SavePlotData) for the next RecordEditAction.</summary>
    [Header("Undo")]
    public string prevPlotData;

    private UIServiceHub app;
    private Coroutine delayedMeshRoutine;

    /// <summary>
    /// Draw order among shapes, lines and plots. Setting it applies it to the fill and the outline
    /// at once (the sorting manager only sets this value).
    /// </summary>
    public int sortingOrder
    {
        get => m_SortingOrder;
        set
        {
            m_SortingOrder = value;
            ApplySortingOrder();
        }
    }

    private void Awake()
    {
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
        if (LR == null) LR = GetComponent<LineRenderer>();
    }

    private void ApplySortingOrder()
    {
        MeshRenderer fill = GetComponentInChildren<MeshRenderer>(true);
        if (fill != null) fill.sortingOrder = m_SortingOrder;
        // The outline sits just above the fill of the same plot.
        if (LR != null) LR.sortingOrder = m_SortingOrder + 1;
    }

    /// <summary>prefix, a dash and length random letters or digits, e.g. "Plot-aB3...".</summary>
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

    // ====================== Mesh ======================

    /// <summary>Rebuilds the fill mesh and the outline through the points now.</summary>
    public void GenerateMesh()
    {
        throw new NotImplementedException("LineGenerator.GenerateMesh is issue 11.");
    }

    /// <summary>Rebuilds the mesh on the next frame, once moved or deleted points have settled; repeated calls in one frame rebuild once.</summary>
    public void GenerateMeshWithDelay()
    {
        if (!isActiveAndEnabled)
        {
            GenerateMesh();
            return;
        }
        if (delayedMeshRoutine != null) return;
        delayedMeshRoutine = StartCoroutine(GenerateMeshNextFrame());
    }

    private IEnumerator GenerateMeshNextFrame()
    {
        yield return null;
        delayedMeshRoutine = null;
        GenerateMesh();
    }

    // ====================== Outline style ======================

    public void SetDefaultOutline()
    {
        SetOutline(DefaultLine, true, false, false);
    }

    public void SetDashedOutline()
    {
        SetOutline(DashedLine, false, true, false);
    }

    public void SetDottedOutline()
    {
        SetOutline(DottedLine, false, false, true);
    }

    private void SetOutline(Material material, bool isDefault, bool isDashed, bool isDotted)
    {
        isDefaultOutline = isDefault;
        isDashedOutline = isDashed;
        isDottedOutline = isDotted;

        if (LR != null)
        {
            Color start = LR.startColor;
            Color end = LR.endColor;
            LR.enabled = true;
            if (material != null) LR.material = material;
            LR.startColor = start;
            LR.endColor = end;
        }
        MarkUnsaved();
    }

    // ====================== Save data and undo ======================

    /// <summary>The plot as JSON (used for undo snapshots and the drawing file).</summary>
    public string SavePlotData()
    {
        throw new NotImplementedException("LineGenerator.SavePlotData is issue 11.");
    }

    /// <summary>
    /// Records an Edit from prevPlotData to the current data; nothing without a snapshot or when
    /// nothing changed. The snapshot then moves forward to the current data.
    /// </summary>
    public void RecordEditAction()
    {
        if (string.IsNullOrEmpty(prevPlotData))
        {
            Debug.Log("[LineGenerator] Skipped creating action - no previous data.");
            return;
        }

        string current = SavePlotData();
        if (current == prevPlotData) return;

        if (ActionManager.Instance != null)
        {
            var payload = new ActionManager.EditPayload
            {
                oldData = prevPlotData,
                newData = current
            };
            ActionManager.Instance.AddAction("[Plot] Edit", ActionManager.ActionType.Edit,
                JsonUtility.ToJson(payload), gameObject.tag);
        }
        prevPlotData = current;
        MarkUnsaved();
    }

    private void MarkUnsaved()
    {
        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
        if (app != null && app.saveManager != null)
            app.saveManager.hasUnsavedChanges = true;
    }
}
