using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Slider that snaps to a step and mirrors its value in a child input field, showing maxValue minus
/// value when the direction is RightToLeft.
/// </summary>
public class CustomSlider : Slider
{
    [Header("Custom Slider Settings")]
    [SerializeField] private int decimalPlaces = 1;
    [SerializeField] private float interval = 0.1f;
    [SerializeField] private bool displayPercentage = false;

    private bool _isSnapping;

    protected override void Awake()
    {
        base.Awake();
        onValueChanged.AddListener(OnSliderValueChanged);

        var inputField = GetComponentInChildren<TMP_InputField>();
        if (inputField != null)
        {
            inputField.onEndEdit.AddListener(OnInputFieldEndEdit);
        }

        // Initial display
        float displayValue = (direction == Direction.RightToLeft) ? maxValue - value : value;
        UpdateText(displayValue);
    }

    private void OnSliderValueChanged(float sliderValue)
    {
        // Setting base.value inside the handler fires onValueChanged again; the flag stops that
        // loop.
        if (_isSnapping) return;

        float snappedValue = SnapValue(sliderValue);

        _isSnapping = true;
        base.value = snappedValue;
        _isSnapping = false;

        // Use the raw (internal) value for display, but adjust if inverted
        float displayValue = (direction == Direction.RightToLeft) ? maxValue - snappedValue : snappedValue;
        UpdateText(displayValue);
    }

    private float SnapValue(float input)
    {
        // Round to decimal precision and interval
        float rounded = Mathf.Round(input * Mathf.Pow(10, decimalPlaces)) / Mathf.Pow(10, decimalPlaces);
        // A zero interval divides by zero and yields NaN.
        return Mathf.Round(rounded / interval) * interval;
    }

    private void UpdateText(float displayValue)
    {
        // Looked up on every call, so an input field added or removed later is still found.
        var inputField = GetComponentInChildren<TMP_InputField>();
        if (inputField != null)
        {
            if (displayPercentage)
            {
                // Example: 0.35 shows as "35%".
                inputField.text = (displayValue * 100f).ToString("F0") + "%";
            }
            else
            {
                inputField.text = displayValue.ToString("F" + decimalPlaces);
            }
        }
    }

    public void OnInputFieldEndEdit(string rawText)
    {
        // Empty or unparsable text puts the current value back in the field instead of changing
        // the slider.
        if (string.IsNullOrWhiteSpace(rawText))
        {
            // Reset to old value
            float displayValue = (direction == Direction.RightToLeft) ? maxValue - value : value;
            UpdateText(displayValue);
            return;
        }

        // Parse as float, accounting for percentage
        if (!float.TryParse(rawText.Replace("%", "").Trim(), out float parsedValue))
        {
            float displayValue = (direction == Direction.RightToLeft) ? maxValue - value : value;
            UpdateText(displayValue);
            return;
        }

        if (displayPercentage)
            parsedValue /= 100f;

        // Adjust for inverted direction if necessary
        float internalValue = (direction == Direction.RightToLeft) ? maxValue - parsedValue : parsedValue;

        // Snap to nearest valid increment
        float snappedValue = SnapValue(internalValue);

        // Set slider value (a change triggers onValueChanged, which updates text to display
        // format); a value that clamps or snaps to the current one fires nothing, so the text is
        // put in display format here too.
        value = snappedValue;
        UpdateText((direction == Direction.RightToLeft) ? maxValue - value : value);
    }

    /// <summary>
    /// useInvertedValue is supplied by the caller; the slider's own direction is not checked here.
    /// </summary>
    public void SetValueAndUpdateText(float newValue, bool useInvertedValue = false)
    {
        // Make sure the new value is snapped to increments
        float snappedValue = SnapValue(newValue);
        
        // Set the value without triggering events yet
        SetValueWithoutNotify(snappedValue);
        
        // Update the text based on the current value, accounting for inverted direction
        float displayValue = useInvertedValue ? maxValue - snappedValue : snappedValue;
        UpdateText(displayValue);
    }
    
    public void SetSliderWithoutNotify(CustomSlider slider){
        SetValueAndUpdateText(slider.value);
    }

    public override void OnDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        base.OnDrag(eventData);
        float snapped = SnapValue(value);
        if (!Mathf.Approximately(value, snapped))
        {
            SetValueWithoutNotify(snapped);
            float displayValue = (direction == Direction.RightToLeft) ? maxValue - snapped : snapped;
            UpdateText(displayValue);
        }
    }

    public override void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        float snapped = SnapValue(value);
        if (!Mathf.Approximately(value, snapped))
        {
            SetValueWithoutNotify(snapped);
            float displayValue = (direction == Direction.RightToLeft) ? maxValue - snapped : snapped;
            UpdateText(displayValue);
        }
    }
}
