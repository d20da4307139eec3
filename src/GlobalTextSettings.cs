using System.Globalization;
using UnityEngine;

/// <summary>
/// The text style new labels start with: font size (as shown in the text editor, e.g. "12px"),
/// colour, bold/italic/underline and the highlight box behind the text.
/// </summary>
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

    /// <summary>
    /// GlobalFontSize as a number, without its "px" unit. Throws if the setting is not a number.
    /// </summary>
    public float GetGlobalFontSize()
    {
        string raw = (GlobalFontSize ?? "").Replace("px", "").Trim();
        if (!float.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out float size))
            throw new System.FormatException($"[GlobalTextSettings] Font size '{GlobalFontSize}' is not a number.");
        return size;
    }
}
