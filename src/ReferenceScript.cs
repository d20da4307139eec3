using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The reference label of a pipe: its text (PipeReference) is built from the pipe's size (stored
/// without the Ø sign), material and length, edited from the line properties panel and styled like
/// the other labels.
/// </summary>
public class ReferenceScript : MonoBehaviour
{
    [Header("Reference Text")]
    public TMP_InputField PipeReference;
    public Image highlightBox;

    [Header("Reference Parts")]
    public string Size;
    public string Material;
    public string Length;

    // Values before the current edit, taken once per edit by SnapshotPrevValuesOnce.
    [HideInInspector] public string prevSize;
    [HideInInspector] public string prevMaterial;
    [HideInInspector] public string prevLength;
    [HideInInspector] public string prevReferenceText;
    [HideInInspector] public bool hasPrevSnapshot;

    [Header("Layout")]
    public float padding = 4f;

    // The text style as last recorded or given by the global defaults: a style edit is told apart from it.
    FontStyles prevFontStyles;
    float prevFontSize;
    Color prevFontColor;
    Color prevHighlightColor;
    bool prevHighlightEnabled;

    void Start()
    {
        KeepStyle();
    }

    /// <summary>The highlight shows while its image is on and not cleared to alpha 0 (the text editor's "off").</summary>
    bool Highlighted => highlightBox != null && highlightBox.enabled && highlightBox.color.a > 0.01f;

    public void KeepStyle()
    {
        TMP_Text text = PipeReference.textComponent;
        prevFontStyles = text.fontStyle;
        prevFontSize = text.fontSize;
        prevFontColor = text.color;
        prevHighlightColor = highlightBox != null ? highlightBox.color : Color.clear;
        prevHighlightEnabled = Highlighted;
    }

    /// <summary>Gives the label the global text style: size, colour, bold/italic/underline and highlight.</summary>
    public void ApplyGlobalTextStyle(GlobalTextSettings settings)
    {
        if (settings == null)
            throw new ArgumentNullException(nameof(settings));
        if (PipeReference == null || PipeReference.textComponent == null)
            throw new InvalidOperationException("[ReferenceScript] PipeReference has no text component.");

        TMP_Text text = PipeReference.textComponent;
        text.fontSize = settings.GetGlobalFontSize();
        text.color = settings.GlobalTextColor;

        FontStyles style = FontStyles.Normal;
        if (settings.GlobalIsBold) style |= FontStyles.Bold;
        if (settings.GlobalIsItalic) style |= FontStyles.Italic;
        if (settings.GlobalIsUnderline) style |= FontStyles.Underline;
        text.fontStyle = style;

        if (highlightBox != null)
        {
            // As the text editor shows it: on in its colour, off cleared to alpha 0.
            Color highlight = settings.GlobalHighlightColor;
            if (!settings.GlobalIsHighlight) highlight.a = 0f;
            highlightBox.enabled = true;
            highlightBox.color = highlight;
        }
        KeepStyle();
    }

    /// <summary>
    /// Keeps the values from before an edit. Only the first call of an edit counts; each commit
    /// moves the snapshot on to the committed values, and deselecting the pipe clears it.
    /// </summary>
    public void SnapshotPrevValuesOnce()
    {
        if (hasPrevSnapshot)
            return;

        prevSize = Size;
        prevMaterial = Material;
        prevLength = Length;
        prevReferenceText = PipeReference != null ? PipeReference.text : null;
        hasPrevSnapshot = true;
    }

    /// <summary>
    /// Rebuilds the label text from size (shown with Ø), material and length, leaving out the
    /// empty parts, and shows the label only when it has text. forceHardEdge fits the label to its
    /// text at once; otherwise the fit waits for the end of the frame, once the text is laid out.
    /// </summary>
    public void UpdateReferences(bool forceHardEdge)
    {
        var parts = new System.Collections.Generic.List<string>();
        if (!string.IsNullOrEmpty(Size)) parts.Add(Size + "\u00d8");
        if (!string.IsNullOrEmpty(Material)) parts.Add(Material);
        if (!string.IsNullOrEmpty(Length)) parts.Add(Length);

        PipeReference.SetTextWithoutNotify(string.Join(" ", parts));
        PipeReference.gameObject.SetActive(parts.Count > 0);

        if (forceHardEdge || !gameObject.activeInHierarchy)
            UpdateOverlay();
        else
            StartCoroutine(UpdateOverlayAtEndOfFrame());
    }

    System.Collections.IEnumerator UpdateOverlayAtEndOfFrame()
    {
        yield return new WaitForEndOfFrame();
        UpdateOverlay();
    }

    /// <summary>
    /// Commits an edit of the label: the text is rebuilt and every part that changed since the
    /// snapshot is recorded for undo as an "Edit Pipe Reference" action (the pipe's code, the part's
    /// name as fieldType, its text before and after). The snapshot then moves on to the committed
    /// values, so the next field edited in the panel is recorded apart.
    /// </summary>
    public void OnInputFieldEndEdit(bool forceHardEdge)
    {
        UpdateReferences(forceHardEdge);
        if (!hasPrevSnapshot)
            return;

        hasPrevSnapshot = false;
        var line = GetComponentInParent<lineController>();
        RecordPart(line, "Size", prevSize, Size);
        RecordPart(line, "Material", prevMaterial, Material);
        RecordPart(line, "Length", prevLength, Length);
        if (line != null && (prevSize != Size || prevMaterial != Material || prevLength != Length))
            FindFirstObjectByType<UIServiceHub>().saveManager.hasUnsavedChanges = true;
        SnapshotPrevValuesOnce();
    }

    static void RecordPart(lineController line, string part, string before, string after)
    {
        if ((before ?? "") == (after ?? "") || line == null)
            return;

        var payload = new ActionManager.TextPayload { objectCode = line.code, prevText = before, newText = after, fieldType = part };
        ActionManager.Instance.AddAction("Edit Pipe Reference", ActionManager.ActionType.Reference, JsonUtility.ToJson(payload), "LineReference");
    }

    /// <summary>Commits a pending edit before the pipe is deleted, so it can be undone.</summary>
    public void CommitReferenceBeforeDelete()
    {
        if (hasPrevSnapshot)
            OnInputFieldEndEdit(true);
    }

    /// <summary>
    /// Ends the label's editing when its pipe is deselected: the text can no longer be typed in,
    /// and the label stays on the plan only if it has text.
    /// </summary>
    public void ToggleReference()
    {
        if (PipeReference.isFocused)
            PipeReference.DeactivateInputField();
        hasPrevSnapshot = false;
        PipeReference.interactable = false;
        PipeReference.gameObject.SetActive(!string.IsNullOrEmpty(PipeReference.text));
    }

    /// <summary>Fits the label's box to its text, with the padding of the other labels around it.</summary>
    public void UpdateOverlay()
    {
        Vector2 preferred = PipeReference.textComponent.GetPreferredValues(PipeReference.text);
        ((RectTransform)PipeReference.transform).sizeDelta = preferred + new Vector2(padding, padding * 0.5f);
    }

    /// <summary>
    /// Records a text style change of the label for undo, as "[Pipe Reference] Text Style Change"
    /// with the pipe's code and the style before and after (font style, size, colour, highlight);
    /// nothing when the style is as last kept. The new style is kept for the next change.
    /// </summary>
    public void recordReferenceStyleAction()
    {
        TMP_Text text = PipeReference.textComponent;
        var payload = new ActionManager.TextStylePayload
        {
            objectCode = GetComponentInParent<lineController>().code,
            fieldType = "Reference",
            prevFontStyles = prevFontStyles,
            newFontStyles = text.fontStyle,
            prevFontSize = prevFontSize,
            newFontSize = text.fontSize,
            prevFontColor = prevFontColor,
            newFontColor = text.color,
            prevHighlightColor = prevHighlightColor,
            newHighlightColor = highlightBox != null ? highlightBox.color : Color.clear,
            prevHighlightEnabled = prevHighlightEnabled,
            newHighlightEnabled = Highlighted,
        };
        if (payload.prevFontStyles == payload.newFontStyles && payload.prevFontSize == payload.newFontSize &&
            payload.prevFontColor == payload.newFontColor && payload.prevHighlightEnabled == payload.newHighlightEnabled &&
            (!payload.newHighlightEnabled || payload.prevHighlightColor == payload.newHighlightColor))
            return;

        ActionManager.Instance.AddAction("[Pipe Reference] Text Style Change", ActionManager.ActionType.Edit, JsonUtility.ToJson(payload), "LineReference");
        KeepStyle();
        FindFirstObjectByType<UIServiceHub>().saveManager.hasUnsavedChanges = true;
    }
}
