using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The pipe's size is stored without the Ø sign; the label text adds it.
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

    // Its image on and not cleared to alpha 0 (the text editor's "off").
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

    // Only the first call of an edit counts; each commit moves the snapshot on, and deselecting the pipe clears it.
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

    // The label shows only when it has text. forceHardEdge fits it at once; otherwise the fit waits for
    // the end of the frame, once the text is laid out.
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

    // Each part changed since the snapshot is recorded apart as "Edit Pipe Reference" (fieldType: the
    // part's name); the snapshot then moves on, so the next field edited in the panel is recorded apart.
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

    public void CommitReferenceBeforeDelete()
    {
        if (hasPrevSnapshot)
            OnInputFieldEndEdit(true);
    }

    // On deselect: the text can no longer be typed in, and the label stays on the plan only if it has text.
    public void ToggleReference()
    {
        if (PipeReference.isFocused)
            PipeReference.DeactivateInputField();
        hasPrevSnapshot = false;
        PipeReference.interactable = false;
        PipeReference.gameObject.SetActive(!string.IsNullOrEmpty(PipeReference.text));
    }

    public void UpdateOverlay()
    {
        Vector2 preferred = PipeReference.textComponent.GetPreferredValues(PipeReference.text);
        ((RectTransform)PipeReference.transform).sizeDelta = preferred + new Vector2(padding, padding * 0.5f);
    }

    // Nothing when the style is as last kept; the new style is kept for the next change.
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
