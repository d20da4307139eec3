/*
 * Renders the sheet's drawing above screen resolution by cutting its world area into tiles. Each
 * tile is drawn by a hidden copy of the main camera into a temporary render texture, then read
 * into one large texture. The frame's on-screen width fixes the world width and ultraWidth fixes
 * the pixel width, so every tile keeps the same world units per pixel. CaptureUltra runs as a
 * coroutine, one frame per tile.
 */
using System;
using System.Collections;
using UnityEngine;

public class TileCaptureSystem : MonoBehaviour
{
    [SerializeField] private UIServiceHub app;

    [Tooltip("Width in pixels of the ultra capture; the height follows the sheet's aspect.")]
    public int ultraWidth = 8192;
    [Tooltip("Largest tile rendered at once, in pixels.")]
    public int tileSize = 2048;

    private void Awake()
    {
        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    // The caller destroys the texture; onComplete is not called on failure.
    public IEnumerator CaptureUltra(Action<float> onProgress, Action<Texture2D, int, int> onComplete)
    {
        Camera main = Camera.main;
        if (main == null)
        {
            Debug.LogError("[TileCapture] No main camera to capture.");
            yield break;
        }
        ExportModeManager sheet = app.exportManager;

        // The sheet's frame on screen (an overlay canvas: world corners are screen pixels) gives the
        // drawing's world area; its height follows the sheet's aspect.
        var corners = new Vector3[4];
        sheet.sheetFrame.GetWorldCorners(corners);
        Vector3 worldMin = main.ScreenToWorldPoint(corners[0]);
        Vector3 worldMax = main.ScreenToWorldPoint(corners[2]);
        float aspect = sheet.aspectRatio.y / sheet.aspectRatio.x;
        float worldW = worldMax.x - worldMin.x;
        float worldH = worldW * aspect;
        Vector2 centre = (worldMin + worldMax) / 2f;

        int width = ultraWidth;
        // Example: an aspectRatio of (297, 210) gives aspect 0.707 and a height of 5792 for the
        // default width of 8192. With 2048-pixel tiles that is 4 columns and 3 rows, 12 tiles in
        // all.
        int height = Mathf.RoundToInt(width * aspect);
        int cols = Mathf.CeilToInt((float)width / tileSize);
        int rows = Mathf.CeilToInt((float)height / tileSize);
        float unitsPerPixel = worldW / width;

        var camObj = new GameObject("TileCaptureCam");
        Camera cam = camObj.AddComponent<Camera>();
        cam.CopyFrom(main);
        cam.enabled = false;

        var result = new Texture2D(width, height, TextureFormat.RGB24, false);
        for (int ty = 0; ty < rows; ty++)
        {
            for (int tx = 0; tx < cols; tx++)
            {
                int x0 = tx * tileSize, y0 = ty * tileSize;
                // Edge tiles are cut to what is left: in the example the top row starts at y0 =
                // 4096 and is 5792 - 4096 = 1696 pixels high.
                int w = Mathf.Min(tileSize, width - x0), h = Mathf.Min(tileSize, height - y0);

                // Each tile's camera sees exactly its own part of the sheet, one tile pixel a texel.
                var rt = RenderTexture.GetTemporary(w, h, 24, RenderTextureFormat.ARGB32);
                cam.targetTexture = rt;
                // An orthographic size is half the view height in world units, so h pixels times
                // unitsPerPixel frames exactly the tile's height, and the aspect w/h gives its
                // width.
                cam.orthographicSize = h * unitsPerPixel / 2f;
                cam.aspect = (float)w / h;
                cam.transform.position = new Vector3(
                    centre.x - worldW / 2f + (x0 + w / 2f) * unitsPerPixel,
                    centre.y - worldH / 2f + (y0 + h / 2f) * unitsPerPixel,
                    main.transform.position.z);
                cam.Render();

                RenderTexture.active = rt;
                // ReadPixels copies from the active render texture into texture coordinates whose
                // origin is bottom-left, so y0 = 0 is the bottom row of tiles.
                result.ReadPixels(new Rect(0, 0, w, h), x0, y0);
                RenderTexture.active = null;
                cam.targetTexture = null;
                RenderTexture.ReleaseTemporary(rt);

                onProgress?.Invoke((float)(ty * cols + tx + 1) / (rows * cols));
                yield return null;
            }
        }

        result.Apply();
        Destroy(camObj);
        onComplete?.Invoke(result, width, height);
    }
}
