using System;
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
        throw new NotImplementedException("OverlayManager.ResetPdfRegrabState is issue 12.");
    }

    /// <summary>Shows texture in the overlay viewer (the panel that scales, crops and flips the backdrop).</summary>
    public void SetOverlayViewer(Texture2D texture)
    {
        throw new NotImplementedException("OverlayManager.SetOverlayViewer is issue 12.");
    }

    /// <summary>Sets up the backdrop overlay after a new image: fit, scale slider, flips cleared.</summary>
    public void InitialiseOverlay()
    {
        throw new NotImplementedException("OverlayManager.InitialiseOverlay is issue 12.");
    }

    /// <summary>Removes the custom reference image and its viewer.</summary>
    public void RemoveReferenceImage()
    {
        throw new NotImplementedException("OverlayManager.RemoveReferenceImage is issue 12.");
    }

    /// <summary>Puts a broken overlay (degenerate rect or scale) back to its default fit and scale.</summary>
    public void ResetImage()
    {
        throw new NotImplementedException("OverlayManager.ResetImage is issue 12.");
    }
}
