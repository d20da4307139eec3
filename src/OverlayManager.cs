using UnityEngine;
using UnityEngine.UI;

public class OverlayManager : MonoBehaviour
{
    // A custom reference image (or PDF page) is the backdrop.
    [Header("Backdrop state")]
    public bool isCustomMap;
    public bool IsGeoMap;
    public bool isOverlay;
    public bool isFlippedHorizontally;
    public bool isFlippedVertically;

    [Header("Viewer")]
    public CustomSlider ImageScaleSlider;

    [SerializeField] private GameObject overlayViewer;
    [SerializeField] private UIServiceHub app;

    [SerializeField] private string currentPdfPath = string.Empty;
    [SerializeField] private bool bakedEnhancedImage;

    // Kept for grabbing the PDF again at another quality; empty when the backdrop is an image file.
    public void SetCurrentPdfPath(string path)
    {
        currentPdfPath = path ?? string.Empty;
    }

    // A baked, enhanced image always shows its whole texture, so crops are ignored.
    public bool IsBakedEnhancedImage()
    {
        return bakedEnhancedImage;
    }

    public void FitCenteredAspect(RawImage image)
    {
        if (image == null || image.texture == null) return;

        RectTransform rt = image.rectTransform;
        RectTransform parent = rt.parent as RectTransform;
        if (parent == null) return;

        float parentWidth = parent.rect.width;
        float parentHeight = parent.rect.height;
        if (parentWidth <= 0f || parentHeight <= 0f || image.texture.height <= 0) return;

        float aspect = (float)image.texture.width / image.texture.height;
        float width = parentWidth;
        float height = parentWidth / aspect;
        if (height > parentHeight)
        {
            height = parentHeight;
            width = parentHeight * aspect;
        }

        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = Vector2.zero;
        rt.sizeDelta = new Vector2(width, height);
    }

    public void ResetPdfRegrabState()
    {
        bakedEnhancedImage = false;
    }

    public void SetOverlayViewer(Texture2D texture)
    {
        RawImage image = app.drawingManager.overlayImage;
        image.texture = texture;
        image.gameObject.SetActive(true);
        overlayViewer.SetActive(true);
    }

    public void InitialiseOverlay()
    {
        isFlippedHorizontally = false;
        isFlippedVertically = false;
        ResetImage();
    }

    public void RemoveReferenceImage()
    {
        RawImage image = app.drawingManager.overlayImage;
        if (image.texture != null) Destroy(image.texture);
        image.texture = null;
        image.gameObject.SetActive(false);
        app.gridManager.AddOverlayToBG(null);
        overlayViewer.SetActive(false);

        isOverlay = false;
        isCustomMap = false;
        isFlippedHorizontally = false;
        isFlippedVertically = false;
        SetCurrentPdfPath(string.Empty);
        ResetPdfRegrabState();
        if (app.saveManager != null) app.saveManager.hasUnsavedChanges = true;
    }

    // Also mends a broken overlay (degenerate rect or scale); the flips are kept.
    public void ResetImage()
    {
        if (app.drawingManager == null) return;
        RawImage image = app.drawingManager.overlayImage;
        image.uvRect = new Rect(0f, 0f, 1f, 1f);
        FitCenteredAspect(image);
        ImageScaleSlider.SetValueAndUpdateText(1f);
        ApplyImageScale();
    }

    public void Flip(bool horizontal)
    {
        if (horizontal) isFlippedHorizontally = !isFlippedHorizontally;
        else isFlippedVertically = !isFlippedVertically;
        ApplyImageScale();
    }

    private void Start()
    {
        ImageScaleSlider.onValueChanged.AddListener(_ => ApplyImageScale());
    }

    // From 1 up the slider crops around the crop's centre, from the whole texture at 1 to a side of 0.2
    // at the maximum (DrawingManager.ComputeSliderValueFromImage reads it back). The flips set the signs.
    private void ApplyImageScale()
    {
        if (app.drawingManager == null || app.drawingManager.overlayImage.texture == null) return;
        RawImage image = app.drawingManager.overlayImage;
        // The slider's own listener snaps the value after this one was called with the raw value.
        float value = ImageScaleSlider.value;
        float scale = Mathf.Min(value, 1f);
        image.rectTransform.localScale = new Vector3(isFlippedHorizontally ? -scale : scale, isFlippedVertically ? -scale : scale, 1f);

        float half = (1f - 0.8f * Mathf.InverseLerp(1f, ImageScaleSlider.maxValue, value)) / 2f;
        Vector2 centre = image.uvRect.center;
        centre = new Vector2(Mathf.Clamp(centre.x, half, 1f - half), Mathf.Clamp(centre.y, half, 1f - half));
        image.uvRect = new Rect(centre.x - half, centre.y - half, 2f * half, 2f * half);
    }
}
