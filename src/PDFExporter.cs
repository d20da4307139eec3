/*
 * Exports the current view as a single-page PDF. BeginPDFExport starts a coroutine that first gets
 * a large texture from TileCaptureSystem. It then renders the drawing overlay canvas through a
 * temporary UI-only camera and alpha-blends that onto the capture. The result is encoded to a JPEG
 * in persistent data, and a native SFB dialog asks where to save. A minimal PDF is then written by
 * hand, embedding the JPEG bytes unchanged as its only image. Progress goes through the static
 * ProgressPrompt, and onComplete receives the saved path on success or null otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using System.IO;
using System;
using Debug = UnityEngine.Debug;

public class PDFExporter : MonoBehaviour
{
    /// <summary>
    /// Hub that supplies exportManager, menuManager and prompt; the export code reads its members
    /// directly, so it must be assigned.
    /// </summary>
    [SerializeField] private UIServiceHub app;

    [Header("UI Progress References")]
    public GameObject progressPrompt;
    public TextMeshProUGUI progressText;

    [Header("Optional Canvas/Object")]
    public GameObject targetObject;

    //high resolution pdf

    public void Start()
    {
        // Keeps the prompt object hidden until an export runs; a missing reference is tolerated.
        if (progressPrompt != null)
        {
            progressPrompt.SetActive(false);
        }
    }

    /// <summary>
    /// aspectRatio is forwarded to CreatePDF, and onComplete is invoked with the PDF path on
    /// success or null on failure or cancel.
    /// </summary>
    public void BeginPDFExport(Vector2 aspectRatio, System.Action<string> onComplete = null)
    {
        StartCoroutine(GenerateHighQualityPDF(aspectRatio, onComplete));
    }
    private IEnumerator GenerateHighQualityPDF(Vector2 aspectRatio, System.Action<string> onComplete)
    {
        ProgressPrompt.SafeShow("Preparing High Quality Export", 0f, "Detecting hardware...");
        // One frame lets the prompt draw before the heavy capture starts.
        yield return null;

        // Every early exit hides the prompt, leaves export mode and reports null to onComplete, so
        // callers always get exactly one callback.
        var tileCapture = FindFirstObjectByType<TileCaptureSystem>();
        if (tileCapture == null)
        {
            Debug.LogError("[HQ Export] TileCaptureSystem not found.");
            ProgressPrompt.SafeHide();
            if (app.exportManager.legendGLG != null) app.exportManager.legendGLG.enabled = true;
            if (app.menuManager != null) app.menuManager.ExitExportMode();
            onComplete?.Invoke(null);
            yield break;
        }

        Texture2D finalTexture = null;
        int capturedWidth = 0;
        int capturedHeight = 0;

        ProgressPrompt.SafeUpdate(0.15f, "Capturing tiles...");
        // Capture progress 0..1 is mapped onto the 0.15–0.7 band of the bar, so progress 0.5 shows
        // 0.425 with "Capturing... 50%". The completion callback stores the texture and its size
        // in locals, which are read once the nested coroutine has finished.
        yield return StartCoroutine(tileCapture.CaptureUltra(
            progress =>
            {
                ProgressPrompt.SafeUpdate(
                    Mathf.Lerp(0.15f, 0.7f, progress),
                    $"Capturing... {Mathf.RoundToInt(progress * 100)}%"
                );
            },
            (tex, w, h) =>
            {
                finalTexture = tex;
                capturedWidth = w;
                capturedHeight = h;
            }
        ));

        if (finalTexture == null)
        {
            Debug.LogError("[HQ Export] Texture capture failed.");
            ProgressPrompt.SafeHide();
            if (app.exportManager.legendGLG != null) app.exportManager.legendGLG.enabled = true;
            if (app.menuManager != null) app.menuManager.ExitExportMode();
            onComplete?.Invoke(null);
            yield break;
        }

        // Recapture UI overlay from canvas at export image resolution.
        yield return StartCoroutine(ApplyOverlayFromCanvas(finalTexture, capturedWidth, capturedHeight));

        ProgressPrompt.SafeUpdate(0.75f, "Encoding image...");
        yield return null;

        string tempImagePath = Path.Combine(Application.persistentDataPath, "exportHQ.jpg");

        // Dynamic quality: trade JPEG compression for file size at large resolutions.
        int jpegQuality;
        // Only the width picks the quality: 16384 wide gives 85, 10000 gives 90, and 4096 gives
        // 100.
        if (capturedWidth >= 12288)
            jpegQuality = 85;
        else if (capturedWidth >= 8192)
            jpegQuality = 90;
        else
            jpegQuality = 100;

        Debug.Log($"[PDFExporter] JPEG quality: {jpegQuality} for {capturedWidth}x{capturedHeight}");

        // The texture is destroyed right after encoding because later steps only need the JPEG on
        // disk, which CreatePDF reads back.
        byte[] bytes = finalTexture.EncodeToJPG(jpegQuality);
        File.WriteAllBytes(tempImagePath, bytes);
        Destroy(finalTexture);

        // ── Native Windows save dialog ─────────────────────────────────────
        ProgressPrompt.SafeUpdate(0.85f, "Preparing save dialog...");
        yield return null; // let TMP flush before native dialog steals focus

        string filePath = GetPDFSavePath();
        // A null or empty path is treated as the user cancelling the dialog. The temp JPEG keeps
        // its fixed name and is overwritten by the next export.
        if (string.IsNullOrEmpty(filePath))
        {
            ProgressPrompt.SafeHide();
            if (app.exportManager.legendGLG != null) app.exportManager.legendGLG.enabled = true;
            if (app.menuManager != null) app.menuManager.ExitExportMode();
            onComplete?.Invoke(null);
            yield break;
        }

        // ── Generate PDF ───────────────────────────────────────────
        ProgressPrompt.SafeUpdate(0.9f, "Generating PDF...");
        yield return null;

        bool success = CreatePDF(tempImagePath, filePath, capturedWidth, capturedHeight, aspectRatio);
        // On success the 0.5 s wait keeps "Export complete" visible before the prompt hides.
        if (success)
        {
            ProgressPrompt.SafeUpdate(1f, "Export complete");
            yield return new WaitForSeconds(0.5f);
        }

        ProgressPrompt.SafeHide();
        onComplete?.Invoke(success ? filePath : null);
    }

    /// <summary>
    /// Renders the overlay canvas into an offscreen texture at up to 4096 px on its longer side,
    /// then blends it into finalTexture. For example, 12288x6912 scales by 1/3 to 4096x2304.
    /// </summary>
    private IEnumerator ApplyOverlayFromCanvas(Texture2D finalTexture, int capturedWidth, int capturedHeight)
    {
        if (finalTexture == null) yield break;
        yield return null; // let compositor flush

        int overlayWidth = capturedWidth;
        int overlayHeight = capturedHeight;
        const int MaxGPUTexture = 4096;
        if (overlayWidth > MaxGPUTexture || overlayHeight > MaxGPUTexture)
        {
            float scale = (float)MaxGPUTexture / Mathf.Max(overlayWidth, overlayHeight);
            overlayWidth = Mathf.RoundToInt(overlayWidth * scale);
            overlayHeight = Mathf.RoundToInt(overlayHeight * scale);
        }

        GameObject camObj = new GameObject("TempOverlayCam");
        Camera overlayCam = camObj.AddComponent<Camera>();
        // A transparent clear colour and a UI-only culling mask make alpha zero wherever no
        // overlay element draws, which the compositing step relies on.
        overlayCam.clearFlags = CameraClearFlags.SolidColor;
        overlayCam.backgroundColor = new Color(0, 0, 0, 0);
        overlayCam.orthographic = true;
        overlayCam.cullingMask = LayerMask.GetMask("UI");

        // 24-bit depth buffer with 2x MSAA for smoother UI edges.
        RenderTexture rt = new RenderTexture(overlayWidth, overlayHeight, 24, RenderTextureFormat.ARGB32);
        rt.antiAliasing = 2;
        overlayCam.targetTexture = rt;

        var overlayCanvas = app.menuManager.DrawingOverlay.GetComponent<Canvas>();
        // Render mode, camera and scaler values are saved here so they can be restored after the
        // capture.
        RenderMode previousMode = overlayCanvas.renderMode;
        Camera previousCamera = overlayCanvas.worldCamera;
        UnityEngine.UI.CanvasScaler scaler = overlayCanvas.GetComponent<UnityEngine.UI.CanvasScaler>();
        Vector2 originalReferenceResolution = Vector2.zero;
        float originalMatchValue = 0f;

        // The overlay stays inactive while its render mode, camera and children change, and is
        // reactivated only after reparenting.
        app.menuManager.DrawingOverlay.SetActive(false);

        // Camera mode positions children forward so they appear in camera's view;
        // it does NOT transform child anchors. TransferOverlay only reparents.
        overlayCanvas.renderMode = RenderMode.ScreenSpaceCamera;
        overlayCanvas.worldCamera = overlayCam;

        // Reparent children so they fill the overlay camera.
        app.exportManager.TransferOverlay();
        app.exportManager.gameObject.SetActive(false);

        app.menuManager.DrawingOverlay.SetActive(true);

        if (scaler != null)
        {
            originalReferenceResolution = scaler.referenceResolution;
            originalMatchValue = scaler.matchWidthOrHeight;

            // Keeps the reference height and widens the reference width to the export aspect, with
            // match 0 scaling by width. For example, 1920x1080 with an 8000x4000 export becomes
            // 2160x1080.
            float exportAspect = (float)capturedWidth / capturedHeight;
            scaler.referenceResolution = new Vector2(
                Mathf.RoundToInt(originalReferenceResolution.y * exportAspect),
                originalReferenceResolution.y
            );
            scaler.matchWidthOrHeight = 0f;
        }

        // Force a layout rebuild after reparenting children.
        Canvas.ForceUpdateCanvases();
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(overlayCanvas.GetComponent<RectTransform>());

        var legend = overlayCanvas.GetComponentInChildren<LegendScript>(true);
        if (legend != null)
        {
            legend.ScheduleLegendLayout();
        }

        yield return null; // let first-pass geometry settle
        yield return null; // allow layout-dependent children to place
        yield return new WaitForEndOfFrame();

        // Renders once on demand, then ReadPixels copies from the active render texture into a
        // CPU-side texture.
        overlayCam.Render();
        RenderTexture.active = rt;
        Texture2D overlayTex = new Texture2D(overlayWidth, overlayHeight, TextureFormat.RGBA32, false);
        overlayTex.ReadPixels(new Rect(0, 0, overlayWidth, overlayHeight), 0, 0);
        overlayTex.Apply();
        RenderTexture.active = null;
        overlayCam.targetTexture = null;
        rt.Release();
        Destroy(rt);

        // Scaler, render mode and camera are restored, and the overlay is left inactive before the
        // temp camera is destroyed.
        if (scaler != null)
        {
            scaler.referenceResolution = originalReferenceResolution;
            scaler.matchWidthOrHeight = originalMatchValue;
        }

        overlayCanvas.renderMode = previousMode;
        overlayCanvas.worldCamera = previousCamera;
        app.menuManager.DrawingOverlay.SetActive(false);
        Destroy(camObj);
        yield return null; // let Unity restore UI layout before next export

        CompositeOverlayScaled(finalTexture, overlayTex);
        Destroy(overlayTex);
        yield return null;
    }

    /// <summary>
    /// Nearest-neighbour scales the overlay up to the base size while blending. Both pixel arrays
    /// are row-major, so index = y * width + x in each.
    /// </summary>
    private void CompositeOverlayScaled(Texture2D baseTex, Texture2D overlayTex)
    {
        int w = baseTex.width;
        int h = baseTex.height;
        int ow = overlayTex.width;
        int oh = overlayTex.height;

        Color32[] basePixels = baseTex.GetPixels32();
        Color32[] overlayPixels = overlayTex.GetPixels32();

        for (int y = 0; y < h; y++)
        {
            float t = (float)y / h;
            for (int x = 0; x < w; x++)
            {
                float s = (float)x / w;
                // Clamping covers rounding up past the last column. With base 12288 and overlay
                // 4096, x=3000 maps to 1000, while x=12287 rounds to 4096 and is clamped to 4095.
                int ox = Mathf.Clamp(Mathf.RoundToInt(s * ow), 0, ow - 1);

                int oy = Mathf.Clamp(Mathf.RoundToInt(t * oh), 0, oh - 1);
                int oi = oy * ow + ox;
                byte oa = overlayPixels[oi].a;
                // Fully transparent overlay pixels leave the base untouched.
                if (oa == 0) continue;

                int bi = y * w + x;
                // Straight alpha blend with the base alpha unchanged and casts truncating. Overlay
                // r 200 at a 128 over base r 100 gives about 150.2, stored as 150.
                float oaF = oa / 255f;
                basePixels[bi].r = (byte)(overlayPixels[oi].r * oaF + basePixels[bi].r * (1f - oaF));
                basePixels[bi].g = (byte)(overlayPixels[oi].g * oaF + basePixels[bi].g * (1f - oaF));
                basePixels[bi].b = (byte)(overlayPixels[oi].b * oaF + basePixels[bi].b * (1f - oaF));
            }
        }

        // Writes the blended pixels back and uploads them to the GPU.
        baseTex.SetPixels32(basePixels);
        baseTex.Apply();
    }

    // ── Native Windows save dialog (SFB) + image-size PDF ─────────────────

    private string GetPDFSavePath()
    {
        var extensions = new[]
        {
            new SFB.ExtensionFilter("PDF Files", "pdf")
        };

        // The default file name comes from the drawing name, with an empty start directory. The
        // caller reads an empty result as a cancel.
        string safeName = GetSafeDrawingName();
        return SFB.StandaloneFileBrowser.SaveFilePanel(
            "Save High Quality PDF",
            "",
            safeName + ".pdf",
            extensions
        );
    }

    /// <summary>
    /// Writes a five-object PDF (catalog, pages, page, image, content). It returns false on any
    /// exception, after restoring export UI state in both branches.
    /// </summary>
    private bool CreatePDF(string imagePath, string pdfPath, int imgWidth, int imgHeight, Vector2 aspectRatio)
    {
        try
        {
            byte[] imgBytes = File.ReadAllBytes(imagePath);
            int imgBytesLen = imgBytes.Length;

            // ── Page dimensions: longest side 842 pt, matching the image aspect ──
            float imgAspect = (float)imgWidth / imgHeight;
            int pageWidth, pageHeight;
            if (imgAspect >= 1f)
            {
                pageWidth = 842;
                pageHeight = Mathf.RoundToInt(842f / imgAspect);
            }
            else
            {
                pageHeight = 842;
                pageWidth = Mathf.RoundToInt(842f * imgAspect);
            }

            // Because the page already matches the aspect, the fit scale is nearly equal on both
            // axes, and offsets are 0 or off by rounding only. For 8000x4000 both scales are
            // 0.10525, drawing 842x421 at 0,0.
            float scaleToFitWidth = (float)pageWidth / imgWidth;
            float scaleToFitHeight = (float)pageHeight / imgHeight;
            float scaleToFit = Mathf.Min(scaleToFitWidth, scaleToFitHeight);
            int drawWidth = Mathf.RoundToInt(imgWidth * scaleToFit);
            int drawHeight = Mathf.RoundToInt(imgHeight * scaleToFit);
            int offsetX = (pageWidth - drawWidth) / 2;
            int offsetY = (pageHeight - drawHeight) / 2;

            using (FileStream fs = new FileStream(pdfPath, FileMode.Create, FileAccess.Write))
            using (BinaryWriter writer = new BinaryWriter(fs, System.Text.Encoding.ASCII))
            {
                // Every header line goes through this ASCII writer on the same stream, so
                // fs.Position gives the exact byte offsets the xref table needs.
                void WriteLine(string line) => writer.Write(System.Text.Encoding.ASCII.GetBytes(line + "\n"));

                // Entry i holds the byte position of object i+1, captured just before that
                // object's header is written.
                List<long> offsets = new List<long>();
                WriteLine("%PDF-1.4");

                offsets.Add(fs.Position);
                WriteLine("1 0 obj");
                WriteLine("<< /Type /Catalog /Pages 2 0 R >>");
                WriteLine("endobj");

                offsets.Add(fs.Position);
                WriteLine("2 0 obj");
                WriteLine("<< /Type /Pages /Kids [3 0 R] /Count 1 >>");
                WriteLine("endobj");

                offsets.Add(fs.Position);
                WriteLine("3 0 obj");
                WriteLine("<< /Type /Page /Parent 2 0 R /Resources << /XObject << /Im1 4 0 R >> >>");
                WriteLine($"/MediaBox [0 0 {pageWidth} {pageHeight}] /Contents 5 0 R >>");
                WriteLine("endobj");

                offsets.Add(fs.Position);
                WriteLine("4 0 obj");
                WriteLine($"<< /Type /XObject /Subtype /Image /Width {imgWidth} /Height {imgHeight} /ColorSpace /DeviceRGB");
                WriteLine($"/BitsPerComponent 8 /Filter /DCTDecode /Length {imgBytesLen} >>");
                WriteLine("stream");
                // Raw JPEG bytes form the stream; /Length must equal their count, and DCTDecode
                // lets viewers decode them as JPEG directly.
                writer.Write(imgBytes, 0, imgBytes.Length);
                WriteLine("\nendstream");
                WriteLine("endobj");

                offsets.Add(fs.Position);
                // q/Q save and restore graphics state, and cm maps the image's unit square to
                // drawWidth x drawHeight at the centring offset.
                string content = $"q {drawWidth} 0 0 {drawHeight} {offsetX} {offsetY} cm /Im1 Do Q";
                byte[] contentBytes = System.Text.Encoding.ASCII.GetBytes(content);
                WriteLine("5 0 obj");
                WriteLine($"<< /Length {contentBytes.Length} >>");
                WriteLine("stream");
                writer.Write(contentBytes, 0, contentBytes.Length);
                WriteLine("\nendstream");
                WriteLine("endobj");

                // The xref starts with the free entry for object 0, then one 10-digit offset per
                // object; the trailing space plus LF keeps each entry 20 bytes. With five objects,
                // both the subsection count and /Size are 6.
                long xrefPos = fs.Position;
                WriteLine("xref");
                WriteLine($"0 {offsets.Count + 1}");
                WriteLine("0000000000 65535 f ");
                foreach (long offset in offsets)
                    WriteLine(offset.ToString("D10") + " 00000 n ");

                WriteLine("trailer");
                WriteLine($"<< /Size {offsets.Count + 1} /Root 1 0 R >>");
                WriteLine("startxref");
                WriteLine(xrefPos.ToString());
                WriteLine("%%EOF");
            }

            // Runs after the streams close: records the saved name, deletes the temp JPEG, shows
            // the success prompt and leaves export mode.
            app.menuManager.ExportName = Path.GetFileName(pdfPath);
            if (File.Exists(imagePath)) File.Delete(imagePath);
            app.prompt.SendPrompt($"'{app.menuManager.ExportName}' saved successfully!", true, true);

            app.exportManager.legendGLG.enabled = true;
            app.menuManager.ExitExportMode();

            Debug.Log($"PDF generated: {pdfPath}");
            return true;
        }
        catch (Exception e)
        {
            app.exportManager.legendGLG.enabled = true;
            app.menuManager.ExitExportMode();
            Debug.LogWarning($"PDF generation failed: {e.Message}");
            if (app.prompt != null)
            {
                if (e.Message.Contains("Sharing violation"))
                    app.prompt.SendPrompt("Failed to save PDF: The file is currently open. Please close it and try again.", false, true);
                else
                    app.prompt.SendPrompt("PDF generation failed. Please try again.", false, true);
            }
            return false;
        }
    }

    /// <summary>
    /// Null-conditional access turns a missing menu manager or text into "Untitled". Invalid
    /// filename characters are stripped, then the name is trimmed, so "Plan: A/B " becomes "Plan
    /// AB". A name made only of invalid characters ends up empty.
    /// </summary>
    private string GetSafeDrawingName()
    {
        string name = app.menuManager?.Drawingnametext?.text;
        if (string.IsNullOrWhiteSpace(name)) name = "Untitled";
        foreach (char c in Path.GetInvalidFileNameChars())
            name = name.Replace(c.ToString(), "");
        return name.Trim();
    }
    
}
