using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the drawing's name, grid size and overlay image state, and pushes image changes back into
/// the overlay scale slider.
/// </summary>
public class DrawingManager : MonoBehaviour
{
    [Header("General")]
    public string FileName;
    public string FilePath;
    public bool isDefault = false; // True when the drawing is the default "Untitled" one
    [Header("Grid")]
    public float GridSize;
    [Header("Drawing")]
    public GameObject Drawing;
    public RawImage overlayImage;

    private GridManager grid;
    private ZoomSlider zoomSlider;
    private OverlayManager overlayManager;
    private Toolbar toolbar;
    private DrainsToolbar drainsToolbar;

    public void Start()
    {
        zoomSlider = FindFirstObjectByType<ZoomSlider>();
        overlayManager = FindFirstObjectByType<OverlayManager>();
        toolbar = FindFirstObjectByType<Toolbar>();
        drainsToolbar = FindFirstObjectByType<DrainsToolbar>();
        if (zoomSlider != null) zoomSlider.enabled = true; // ZoomSlider must be enabled in order for the Grid to Update Correctly!
    }


    public void GetDrawingInfo()
    {
        grid = FindFirstObjectByType<GridManager>();
        FileName = Drawing.gameObject.name;
        // GridSize mirrors the grid's vertical square count, so it stays stale until
        // GetDrawingInfo runs again.
        GridSize = grid.SquaresY;
        // Only a drawing named exactly "Untitled" counts as the default; any other name clears the
        // flag.
        if(FileName == "Untitled")
        {
            isDefault = true;
        } else { isDefault = false; }
    }
    public Vector3 GetImageScale() { return overlayImage.gameObject.transform.localScale; }
    public Vector3 GetImageRotation() { return overlayImage.gameObject.transform.eulerAngles; }
    public void SetImageRotation(Vector3 newRotation) { overlayImage.gameObject.transform.eulerAngles = newRotation; }

    public void SetImageProperties(Vector3 Scale)
    {
        overlayImage.gameObject.SetActive(true);
        overlayImage.rectTransform.localScale = Scale;

        // Detect mirroring based on negative scales
        bool isFlippedHorizontally = Scale.x < 0;
        bool isFlippedVertically = Scale.y < 0;

        if (overlayManager == null)
            overlayManager = FindFirstObjectByType<OverlayManager>();

        // Compute full slider value from actual image state
        float sliderValue = ComputeSliderValueFromImage(overlayImage);
        // This call runs before the null check below, so it throws if no OverlayManager exists in
        // the scene.
        overlayManager.ImageScaleSlider.SetValueAndUpdateText(sliderValue, false);
        if (overlayManager != null)
        {
            overlayManager.isFlippedHorizontally = isFlippedHorizontally;
            overlayManager.isFlippedVertically = isFlippedVertically;

            // Sanity zoom-back check for broken image settings
            RectTransform rt = overlayImage.GetComponent<RectTransform>();

            // A rect under one unit or a scale at or below 0.01 counts as unusable and resets the
            // image; a mirrored image (negative scale) is judged by its size.
            if (rt.rect.width < 1f || rt.rect.height < 1f || Mathf.Abs(rt.localScale.x) <= 0.01f || Mathf.Abs(rt.localScale.y) <= 0.01f)
            {
                Debug.Log("[Overlay] Detected broken image rect or scale after layout — forcing reset.");
                overlayManager.ResetImage();
            }
        } else { Debug.Log("Unable to find overlay settings..."); }

    }
    public Vector2 GetUV_XY() { if (overlayManager == null) overlayManager = FindFirstObjectByType<OverlayManager>(); Rect uv = overlayImage.uvRect; return new Vector2(uv.x, uv.y); }
    public Vector2 GetUV_WH() { if (overlayManager == null) overlayManager = FindFirstObjectByType<OverlayManager>(); Rect uv = overlayImage.uvRect; return new Vector2(uv.width, uv.height); }
    public void SetUV(Vector2 XY, Vector2 WH)
    {
        if (overlayImage == null)
        {
            Debug.LogError("RawImage component is not initialized.");
            return;
        }

        if (WH.x <= 0 || WH.y <= 0)
        {
            Debug.LogWarning("Width and height must be greater than zero.");
            return;
        }

        if (overlayManager == null)
            overlayManager = FindFirstObjectByType<OverlayManager>();

        // Each UV value is clamped to 0..1, so a crop can never sample outside the texture.
        float x = Mathf.Clamp01(XY.x);
        float y = Mathf.Clamp01(XY.y);
        float w = Mathf.Clamp01(WH.x);
        float h = Mathf.Clamp01(WH.y);

        // A baked enhanced image always shows its full texture, so the requested crop is ignored.
        if (overlayManager != null && overlayManager.IsBakedEnhancedImage())
        {
            overlayImage.uvRect = new Rect(0f, 0f, 1f, 1f);
        }
        else
        {
            overlayImage.uvRect = new Rect(x, y, w, h);
        }

        // The slider is recomputed after the uvRect changes because in crop mode its value comes
        // from the UV size.
        float sliderValue = ComputeSliderValueFromImage(overlayImage);
        if (overlayManager != null)
            overlayManager.ImageScaleSlider.SetValueAndUpdateText(sliderValue, false);
    }

    /// <summary>
    /// Returns offsets as left, top, right, bottom, with right and bottom negated so that inward
    /// insets come out positive.
    /// </summary>
    public Vector4 GetBgRectSize() { RectTransform rt = overlayImage.gameObject.GetComponent<RectTransform>(); float left = rt.offsetMin.x; float top = rt.offsetMax.y; float right = -rt.offsetMax.x; float bottom = -rt.offsetMin.y;return new Vector4(left, top, right, bottom); }
    public void SetBgRectSize(Vector4 values)
    {
        RectTransform rt = overlayImage.rectTransform;
        RectTransform parentRect = rt.parent as RectTransform;
        if (parentRect == null) return;

        float parentWidth = parentRect.rect.width;
        float parentHeight = parentRect.rect.height;

        // If all values are 0 (i.e., defaults), call FitCenteredAspect, Forces Default Fit when no rect has been changed.
        bool allZero = Mathf.Approximately(values.x, 0f) &&
                       Mathf.Approximately(values.y, 0f) &&
                       Mathf.Approximately(values.z, 0f) &&
                       Mathf.Approximately(values.w, 0f);

        // Four zero offsets mean the rect was never changed, so the image is refitted to its
        // aspect ratio instead.
        if (allZero)
        {
            FindFirstObjectByType<OverlayManager>()?.FitCenteredAspect(overlayImage);
            return;
        } else
        // If top and bottom offsets are zero → horizontal stretch mode
        if (Mathf.Approximately(values.y, 0f) && Mathf.Approximately(values.w, 0f) && (values.x > 0 || values.z > 0))
        {
            float left = values.x;
            float right = values.z;

            // Compute horizontal width
            float widthX = parentWidth - left - right;
            float heightY = parentHeight;

            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(widthX, heightY);
            rt.anchoredPosition = new Vector2((left - right) / 2f, 0f);
            return;
        }

        // === CENTERED ANCHOR ===
        if (rt.anchorMin == new Vector2(0.5f, 0.5f) && rt.anchorMax == new Vector2(0.5f, 0.5f))
        {
            float left = values.x;
            float top = values.y;
            float right = values.z;
            float bottom = values.w;

            // Calculate width and height based on absolute values
            float width = Mathf.Abs(left) + Mathf.Abs(right);
            float height = Mathf.Abs(top) + Mathf.Abs(bottom);

            rt.sizeDelta = new Vector2(width, height);

            // Calculate position offset based on the sign of left/right and top/bottom
            float posX = (left - right) / 2f;
            float posY = (top - bottom) / 2f;

            rt.anchoredPosition = new Vector2(posX, posY);

            return;
        }

        // === FULL ANCHOR ===
        else if (Mathf.Approximately(rt.anchorMin.x, 0f) && Mathf.Approximately(rt.anchorMin.y, 0f) &&
                 Mathf.Approximately(rt.anchorMax.x, 1f) && Mathf.Approximately(rt.anchorMax.y, 1f))
        {
            // Offsets are negated back to match the conventions GetBgRectSize uses.
            rt.offsetMin = new Vector2(values.x, -values.w);   // left, -bottom
            rt.offsetMax = new Vector2(-values.z, values.y);   // -right, top
            return;
        }

        // === UNKNOWN CASE ===
        Debug.LogWarning("[SetBgRectSize] Unknown anchor setup, skipping.");
    }


    /// <summary>
    /// Maps the image state onto the scale slider. A scale below 1 is used directly, and at 1 or
    /// above the crop size decides the value.
    /// </summary>
    private float ComputeSliderValueFromImage(RawImage rawImage)
    {
        CustomSlider slider = FindFirstObjectByType<OverlayManager>().ImageScaleSlider;
        float min = slider.minValue;
        float max = slider.maxValue;

        // Determine current scale level
        Vector3 currentImageScale = rawImage.rectTransform.localScale;
        float scale = Mathf.Abs(currentImageScale.x); // assumes uniform scaling

        // Case 1: Scale-based zoom (factor < 1)
        if (scale < 1f)
        {
            // For example, a scale of 0.63 rounds to 0.65.
            scale = Mathf.Clamp(scale, min, 1f);
            // Round scale to nearest 0.05
            float rounded = Mathf.Round(scale / 0.05f) * 0.05f;

            // Round to 2 decimal places
            float truncatedScale = Mathf.Round(rounded * 100f) / 100f;

            return truncatedScale;
        }

        // Case 2: UV-based zoom (crop mode, scale >= 1)
        float width = rawImage.uvRect.width;
        float height = rawImage.uvRect.height;
        // The larger UV side is used, so cropping only one axis counts as less zoom.
        float maxUV = Mathf.Max(width, height);

        // Normalize the crop amount to 0–1
        float norm = (1f - maxUV) / (0.8f);
        norm = Mathf.Clamp01(norm);
        // Lerp between 1 and max
        float lerped = Mathf.Lerp(1f, max, norm);

        // Round to nearest 0.05
        float stepped = Mathf.Round(lerped / 0.05f) * 0.05f;

        // Clamp within valid slider range
        float clamped = Mathf.Clamp(stepped, 1f, max);

        // Round to 2 decimal places
        float truncated = Mathf.Round(clamped * 100f) / 100f;

        return truncated;
    }


}
