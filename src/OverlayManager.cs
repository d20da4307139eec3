using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The reference backdrop of the drawing: a custom image or PDF page, or a geographic map. Holds
/// which kind is shown, the PDF it came from (for re-grabbing at another quality), the flip state,
/// and the scale slider of the overlay viewer.
/// </summary>
public class OverlayManager : MonoBehaviour
{
    /// <summary>A custom reference image (or PDF page) is the backdrop.</summary>
    [Header("Backdrop state")]
    public bool isCustomMap;
    /// <summary>The geographic map is the backdrop.</summary>
    public bool IsGeoMap;
    /// <summary>A backdrop overlay is shown.</summary>
    public bool isOverlay;
    public bool isFlippedHorizontally;
    public bool isFlippedVertically;

    /// <summary>Scale of the overlay image: below 1 scales it down, from 1 up crops into it.</summary>
    [Header("Viewer")]
    public CustomSlider ImageScaleSlider;

    /// <summary>The panel with the scale slider and the flip, reset and remove buttons.</summary>
    [SerializeField] private GameObject overlayViewer;
    [SerializeField] private UIServiceHub app;

    [SerializeField] private string currentPdfPath = string.Empty;
    [SerializeField] private bool bakedEnhancedImage;

    /// <summary>
    /// Records the PDF the backdrop was rasterised from, so it can be grabbed again at another
    /// quality; an empty path means the backdrop is an image file.
    /// </summary>
    public void SetCurrentPdfPath(string path)
    {
        currentPdfPath = path ?? string.Empty;
    }

    /// <summary>
    /// True when the backdrop is a baked, enhanced image: it always shows its whole texture, so
    /// crops are ignored.
    /// </summary>
    public bool IsBakedEnhancedImage()
    {
        return bakedEnhancedImage;
    }

    /// <summary>
    /// Fits the image inside its parent rect, centred, keeping the texture's aspect ratio. Nothing
    /// happens without a texture or a parent RectTransform.
    /// </summary>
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

    /// <summary>Forgets the quality and progress of a previous PDF re-grab before a new backdrop is installed.</summary>
    public void ResetPdfRegrabState()
    {
        bakedEnhancedImage = false;
    }

    /// <summary>
    /// Shows texture in the drawing's overlay image and opens the overlay viewer (the panel that
    /// scales, crops and flips the backdrop).
    /// </summary>
    public void SetOverlayViewer(Texture2D texture)
    {
        RawImage image = app.drawingManager.overlayImage;
        image.texture = texture;
        image.gameObject.SetActive(true);
        overlayViewer.SetActive(true);
    }

    /// <summary>Sets up the backdrop overlay after a new image: fit, scale slider, flips cleared.</summary>
    public void InitialiseOverlay()
    {
        isFlippedHorizontally = false;
        isFlippedVertically = false;
        ResetImage();
    }

    /// <summary>Removes the custom reference image and its viewer.</summary>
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

    /// <summary>
    /// Puts the overlay (also a broken one: degenerate rect or scale) back to its default fit, full
    /// texture and scale 1; the flips are kept.
    /// </summary>
    public void ResetImage()
    {
        if (app.drawingManager == null) return;
        RawImage image = app.drawingManager.overlayImage;
        image.uvRect = new Rect(0f, 0f, 1f, 1f);
        FitCenteredAspect(image);
        ImageScaleSlider.SetValueAndUpdateText(1f);
        ApplyImageScale();
    }

    /// <summary>Mirrors the overlay left-right (horizontal true) or upside down (the viewer's flip buttons).</summary>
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

    /// <summary>
    /// Applies the slider to the overlay: below 1 it scales the image down; from 1 up it crops into
    /// it around the crop's centre, from the whole texture at 1 to a side of 0.2 at the maximum
    /// (DrawingManager.ComputeSliderValueFromImage reads it back). The flips set the scale's signs.
    /// </summary>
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
