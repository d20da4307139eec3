using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ExportModeManager : MonoBehaviour
{
    [SerializeField] private UIServiceHub app;

    // Switched off while the legend is laid out for a capture.
    public GridLayoutGroup legendGLG;
    // False while the pointer is on (or dragging) a legend key, so export-mode input ignores it.
    public bool isHovering = true;

    // Width to height; the capture and the PDF take it.
    [Header("Sheet")]
    public Vector2 aspectRatio = new Vector2(420, 297);
    public RectTransform exportContainer;
    // The area the capture renders.
    public RectTransform sheetFrame;
    public RectTransform navigation;
    [SerializeField] private float navigationGap = 2f;

    // The overlay's children while they sit on the capture canvas (TransferOverlay).
    private readonly List<Transform> transferred = new List<Transform>();

    private void Awake()
    {
        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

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

    public void RefreshOverlayLayout()
    {
        InitExportModeNavigation();
        app.titleBlockScript.Repositionblocks();
        app.legendScript.ScheduleLegendLayout();
    }

    public void ExportPDF()
    {
        // Keys keep their places while the capture canvas is reshaped; PDFExporter turns it back on.
        legendGLG.enabled = false;
        app.PDFExporterScript.BeginPDFExport(aspectRatio);
    }

    public void TransferOverlay()
    {
        Transform canvas = app.menuManager.DrawingOverlay.transform;
        foreach (Transform child in exportContainer)
            transferred.Add(child);
        foreach (Transform child in transferred)
            child.SetParent(canvas, false);
    }

    public void RestoreOverlay()
    {
        foreach (Transform child in transferred)
            child.SetParent(exportContainer, false);
        transferred.Clear();
    }
}
