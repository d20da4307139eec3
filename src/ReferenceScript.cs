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
            highlightBox.enabled = settings.GlobalIsHighlight;
            highlightBox.color = settings.GlobalHighlightColor;
        }
    }

    /// <summary>
    /// Keeps the values from before an edit. Only the first call of an edit counts; the commit of
    /// the edit clears the snapshot.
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

    /// <summary>Rebuilds the label text from size, material and length.</summary>
    public void UpdateReferences(bool forceHardEdge)
    {
        throw new NotImplementedException("ReferenceScript.UpdateReferences: pipe reference text (issue 6).");
    }

    /// <summary>Commits an edit of the label text (and records it for undo).</summary>
    public void OnInputFieldEndEdit(bool forceHardEdge)
    {
        throw new NotImplementedException("ReferenceScript.OnInputFieldEndEdit: committing a reference edit (issues 6 and 7).");
    }

    /// <summary>Commits a pending edit before the pipe is deleted, so it can be undone.</summary>
    public void CommitReferenceBeforeDelete()
    {
        throw new NotImplementedException("ReferenceScript.CommitReferenceBeforeDelete: committing a reference edit (issues 6 and 7).");
    }

    /// <summary>Switches the label's editing state when its pipe is deselected.</summary>
    public void ToggleReference()
    {
        throw new NotImplementedException("ReferenceScript.ToggleReference: reference label state (issue 6).");
    }

    /// <summary>Fits the label's overlay to its text after a style change.</summary>
    public void UpdateOverlay()
    {
        throw new NotImplementedException("ReferenceScript.UpdateOverlay: reference label layout (issue 7).");
    }

    /// <summary>Records a text style change of the label for undo.</summary>
    public void recordReferenceStyleAction()
    {
        throw new NotImplementedException("ReferenceScript.recordReferenceStyleAction: undo of label styles (issue 7).");
    }
}
