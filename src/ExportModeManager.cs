using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Export mode: the print sheet with the drawing, legend and title block, its navigation, and the
/// hand-over of the overlay to the PDF exporter's capture canvas.
/// </summary>
public class ExportModeManager : MonoBehaviour
{
    /// <summary>The legend's grid layout; switched off while the legend is laid out for a capture.</summary>
    public GridLayoutGroup legendGLG;
    /// <summary>
    /// False while the pointer is on (or dragging) a legend key, so export-mode input ignores it;
    /// true otherwise.
    /// </summary>
    public bool isHovering = true;

    /// <summary>Rebuilds the export navigation after a layout change.</summary>
    public void InitExportModeNavigation()
    {
        throw new NotImplementedException("ExportModeManager.InitExportModeNavigation is issue 13.");
    }

    /// <summary>Lays the export overlay (legend, title block) out again on the sheet.</summary>
    public void RefreshOverlayLayout()
    {
        throw new NotImplementedException("ExportModeManager.RefreshOverlayLayout is issue 13.");
    }

    /// <summary>Reparents the export overlay's children into MenuManager.DrawingOverlay so they fill the capture camera.</summary>
    public void TransferOverlay()
    {
        throw new NotImplementedException("ExportModeManager.TransferOverlay is issue 13.");
    }
}
