using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Rasterises the first page of a PDF into a texture for the reference backdrop.
/// </summary>
public static class PDFImporter
{
    /// <summary>
    /// Renders the first page of the PDF at path at dpi and hands the texture to onDone, or null on
    /// failure. showProgress shows the progress prompt while it works.
    /// </summary>
    public static IEnumerator ConvertPDFToTextureCoroutine(string path, int dpi, bool showProgress, Action<Texture2D> onDone)
    {
        throw new NotImplementedException("PDFImporter.ConvertPDFToTextureCoroutine is issue 12.");
    }
}
