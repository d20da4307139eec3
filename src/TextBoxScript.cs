using System;
using TMPro;
using UnityEngine;

/// <summary>
/// A text box placed with the shape tool ("TextBox"): its editable field, its transform handles,
/// sizing to the text, and undo snapshots of its save data.
/// </summary>
public class TextBoxScript : MonoBehaviour
{
    public TMP_InputField TextBoxField;
    /// <summary>The box's transform handles, shown while it is selected.</summary>
    public TransformBoxHandler transfromScript;
    /// <summary>"Before" snapshot (saveTextBoxData) for the next RecordEditAction.</summary>
    public string prevStateData;

    private UIServiceHub app;

    private void Awake()
    {
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    /// <summary>The text box as JSON (used for undo snapshots and the drawing file).</summary>
    public string saveTextBoxData()
    {
        throw new NotImplementedException("TextBoxScript.saveTextBoxData is issue 10.");
    }

    /// <summary>
    /// Records an Edit from prevStateData to the current data; nothing without a snapshot or when
    /// nothing changed. The snapshot then moves forward to the current data.
    /// </summary>
    public void RecordEditAction(string label = null)
    {
        if (string.IsNullOrEmpty(prevStateData))
        {
            Debug.Log("[TextBoxScript] Skipped creating action - no previous data.");
            return;
        }

        string current = saveTextBoxData();
        if (current == prevStateData) return;

        if (ActionManager.Instance != null)
        {
            var payload = new ActionManager.EditPayload
            {
                oldData = prevStateData,
                newData = current
            };
            ActionManager.Instance.AddAction(
                string.IsNullOrEmpty(label) ? "[TextBox] Edit" : label,
                ActionManager.ActionType.Edit,
                JsonUtility.ToJson(payload),
                gameObject.tag);
        }
        prevStateData = current;
        MarkUnsaved();
    }

    /// <summary>Deletes the text box after recording a Delete action with its data.</summary>
    public void DeleteTextBox()
    {
        if (ActionManager.Instance != null)
        {
            ActionManager.Instance.AddAction("[TextBox] Delete TextBox", ActionManager.ActionType.Delete,
                saveTextBoxData(), gameObject.tag);
        }
        MarkUnsaved();
        Destroy(gameObject);
    }

    /// <summary>Keeps the font size the auto-sizing reached once auto-sizing is switched off after a resize.</summary>
    public void SetTextFontsize()
    {
        throw new NotImplementedException("TextBoxScript.SetTextFontsize is issue 10.");
    }

    /// <summary>Fits the box to its text.</summary>
    public void UpdateSize()
    {
        throw new NotImplementedException("TextBoxScript.UpdateSize is issue 10.");
    }

    /// <summary>Opens (or refreshes) the text editor on this box's field.</summary>
    public void SendToEditor()
    {
        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
        if (app == null || app.textEditor == null || TextBoxField == null) return;

        app.textEditor.SendInputField(TextBoxField, transform as RectTransform);
    }

    private void MarkUnsaved()
    {
        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
        if (app != null && app.saveManager != null)
            app.saveManager.hasUnsavedChanges = true;
    }
}
