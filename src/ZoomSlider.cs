/*
 * Keeps a slider and a percentage label in step with the pan script's zoom. Update maps the zoom
 * to the slider on a log scale without firing the slider's event, and shows referenceZoom over
 * zoom as a percent. Moving the slider maps back and calls SetZoom.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The slider runs from maxZoom (value 0) to minZoom (value 1) on a logarithmic scale; 100% is the
// reference zoom.
public class ZoomSlider : MonoBehaviour
{
    [SerializeField] private UIServiceHub app;

    public Slider Zoomslider;
    public TMP_Text PercentageText;

    [Header("Percentage")]
    public float referenceZoom = 1000f;

    private void Awake()
    {
        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    private void OnEnable()
    {
        if (Zoomslider != null)
        {
            Zoomslider.minValue = 0f;
            Zoomslider.maxValue = 1f;
            Zoomslider.onValueChanged.AddListener(OnSliderChanged);
        }
    }

    private void OnDisable()
    {
        if (Zoomslider != null)
            Zoomslider.onValueChanged.RemoveListener(OnSliderChanged);
    }

    private void Update()
    {
        var pan = FindPan();
        if (pan == null)
            return;

        if (Zoomslider != null)
            Zoomslider.SetValueWithoutNotify(ZoomToSlider(pan, pan.CurrentZoom));

        if (PercentageText != null)
            PercentageText.text = $"{Mathf.RoundToInt(referenceZoom / Mathf.Max(pan.CurrentZoom, 0.0001f) * 100f)}%";
    }

    private void OnSliderChanged(float value)
    {
        var pan = FindPan();
        if (pan == null || !pan.allowZoom)
            return;

        pan.SetZoom(SliderToZoom(pan, value));
    }

    private static float ZoomToSlider(PanScript pan, float zoom)
    {
        float lo = Mathf.Log(Mathf.Max(pan.minZoom, 0.0001f));
        float hi = Mathf.Log(Mathf.Max(pan.maxZoom, pan.minZoom + 0.0001f));
        // InverseLerp runs from hi to lo, so maxZoom gives 0 and minZoom gives 1. Zooms outside
        // that range are clamped to the ends.
        return Mathf.InverseLerp(hi, lo, Mathf.Log(Mathf.Max(zoom, 0.0001f)));
    }

    private static float SliderToZoom(PanScript pan, float value)
    {
        float lo = Mathf.Log(Mathf.Max(pan.minZoom, 0.0001f));
        float hi = Mathf.Log(Mathf.Max(pan.maxZoom, pan.minZoom + 0.0001f));
        // This is the inverse of ZoomToSlider: with minZoom 10 and maxZoom 1000, a value of 0.5
        // gives exp((ln 1000 + ln 10) / 2) = 100.
        return Mathf.Exp(Mathf.Lerp(hi, lo, value));
    }

    private PanScript FindPan()
    {
        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();

        if (app != null && app.panScript != null)
            return app.panScript;

        return FindFirstObjectByType<PanScript>();
    }
}
