using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Export mode: the print sheet with the drawing, legend and title block, its navigation, and the
/// hand-over of the overlay to the PDF exporter's capture canvas.
/// </summary>
public class ExportModeManager : MonoBehaviour
{
    [SerializeField] private UIServiceHub app;

    /// <summary>The legend's grid layout; switched off while the legend is laid out for a capture.</summary>
    public GridLayoutGroup legendGLG;
    /// <summary>
    /// False while the pointer is on (or dragging) a legend key, so export-mode input ignores it;
    /// true otherwise.
    /// </summary>
    public bool isHovering = true;

    /// <summary>The sheet's width to height (A3 landscape by default); the capture and PDF take it.</summary>
    [Header("Sheet")]
    public Vector2 aspectRatio = new Vector2(420, 297);
    /// <summary>The sheet on the drawing overlay canvas, holding the legend and title block.</summary>
    public RectTransform exportContainer;
    /// <summary>The paper frame on screen over the drawing: the area the capture renders.</summary>
    public RectTransform sheetFrame;
    /// <summary>The export buttons, kept under the sheet.</summary>
    public RectTransform navigation;
    [SerializeField] private float navigationGap = 2f;

    // The overlay's children while they sit on the capture canvas (TransferOverlay).
    private readonly List<Transform> transferred = new List<Transform>();

    private void Awake()
    {
        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    /// <summary>
    /// Rebuilds the export navigation after a layout change: the frame is laid over the sheet
    /// where the overlay canvas shows it, the buttons under it.
    /// </summary>
    public void InitExportModeNavigation()
    {
        // The overlay canvas is screen space, so the sheet's world corners are screen pixels.
        var corners = new Vector3[4];
        exportContainer.GetWorldCorners(corners);
        var parent = (RectTransform)sheetFrame.parent;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, corners[0], null, out Vector2 min);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, corners[2], null, out Vector2 max);

        sheetFrame.anchorMin = sheetFrame.anchorMax = sheetFrame.pivot = new Vector2(0.5f, 0.5f);
        sheetFrame.anchoredPosition = (min + max) / 2f - parent.rect.center;
        sheetFrame.sizeDelta = max - min;

        navigation.anchorMin = navigation.anchorMax = new Vector2(0.5f, 0.5f);
        navigation.pivot = new Vector2(0.5f, 1f);
        navigation.anchoredPosition = new Vector2(sheetFrame.anchoredPosition.x, min.y - parent.rect.center.y - navigationGap);
    }

    /// <summary>Lays the export overlay (legend, title block) out again on the sheet.</summary>
    public void RefreshOverlayLayout()
    {
        InitExportModeNavigation();
        app.titleBlockScript.Repositionblocks();
        app.legendScript.ScheduleLegendLayout();
    }

    /// <summary>Export navigation's button: captures the sheet into a PDF at the sheet's aspect.</summary>
    public void ExportPDF()
    {
        // Keys keep their places while the capture canvas is reshaped; PDFExporter turns it back on.
        legendGLG.enabled = false;
        app.PDFExporterScript.BeginPDFExport(aspectRatio);
    }

    /// <summary>Reparents the export overlay's children into MenuManager.DrawingOverlay so they fill the capture camera.</summary>
    public void TransferOverlay()
    {
        Transform canvas = app.menuManager.DrawingOverlay.transform;
        foreach (Transform child in exportContainer)
            transferred.Add(child);
        foreach (Transform child in transferred)
            child.SetParent(canvas, false);
    }

    /// <summary>Puts the children TransferOverlay moved back on the sheet, in their order.</summary>
    public void RestoreOverlay()
    {
        foreach (Transform child in transferred)
            child.SetParent(exportContainer, false);
        transferred.Clear();
    }
}
