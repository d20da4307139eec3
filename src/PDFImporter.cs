/*
 * Renders page 0 (the first page) of a PDF at the given dpi to PNG bytes on a worker task, then
 * decodes them into a Texture2D on the main thread and passes it, or null, to onDone. The
 * coroutine waits a frame at a time so the program keeps running, and can drive the progress
 * prompt.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using PDFtoImage;
using SkiaSharp;
using UnityEngine;

public static class PDFImporter
{
    // onDone gets null on failure; with showProgress the prompt then stays up for the caller to hide.
    public static IEnumerator ConvertPDFToTextureCoroutine(string path, int dpi, bool showProgress, Action<Texture2D> onDone)
    {
        if (showProgress) ProgressPrompt.SafeShow("Importing PDF", 0.1f, "Rendering the first page...");

        // The page is rendered and encoded off the main thread; frames go on meanwhile.
        Task<byte[]> render = Task.Run(() =>
        {
#pragma warning disable CA1416 // the package renders on the desktop platforms this program runs on
            using (SKBitmap page = Conversion.ToImage(File.ReadAllBytes(path), 0, null, new RenderOptions(Dpi: dpi)))
#pragma warning restore CA1416
            using (SKData png = page.Encode(SKEncodedImageFormat.Png, 100))
                return png.ToArray();
        });
        // Waiting here keeps the texture work on the main thread, where Unity's texture API must
        // run.
        while (!render.IsCompleted)
            yield return null;

        Texture2D texture = null;
        if (render.IsFaulted)
        {
            // GetBaseException unwraps the AggregateException that a faulted task holds.
            Debug.LogWarning($"[PDFImporter] Could not render {path}: {render.Exception.GetBaseException().Message}");
        }
        else
        {
            if (showProgress) ProgressPrompt.SafeUpdate(0.9f, "Loading the page...");
            // This lets a frame draw the updated prompt before decoding.
            yield return null;
            // LoadImage replaces the 2x2 size with the PNG's own size.
            texture = new Texture2D(2, 2) { name = Path.GetFileName(path) };
            texture.LoadImage(render.Result);
        }

        if (showProgress)
        {
            if (texture != null) ProgressPrompt.SafeHide();
            else ProgressPrompt.SafeUpdate(0f, "Failed to convert the PDF.");
        }
        onDone(texture);
    }
}
