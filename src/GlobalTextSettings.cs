using System.Globalization;
using UnityEngine;

// The text style new labels start with; GlobalFontSize is written as in the text editor, e.g. "12px".
public class GlobalTextSettings : MonoBehaviour
{
    [Header("Global Text Style")]
    public string GlobalFontSize = "12px";
    public Color GlobalTextColor = Color.black;
    public bool GlobalIsBold;
    public bool GlobalIsItalic;
    public bool GlobalIsUnderline;

    [Header("Highlight")]
    public bool GlobalIsHighlight;
    public Color GlobalHighlightColor = Color.yellow;

    // Throws if the setting is not a number.
    public float GetGlobalFontSize()
    {
        string raw = (GlobalFontSize ?? "").Replace("px", "").Trim();
        if (!float.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out float size))
            throw new System.FormatException($"[GlobalTextSettings] Font size '{GlobalFontSize}' is not a number.");
        return size;
    }
}
