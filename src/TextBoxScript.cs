using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A text box placed with the shape tool ("TextBox"): its editable field, its transform handles,
/// sizing to the text, and undo snapshots of its save data. The box itself takes the pointer: a
/// click selects it and opens its field for typing and the text editor, a drag moves it. A text
/// change is recorded when the field ends editing.
/// </summary>
public class TextBoxScript : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>The text box as saved in the drawing file and in undo snapshots; position is local.</summary>
    [Serializable]
    public class TextBoxData
    {
        public string code;
        public string objTag;
        public string text;
        public Vector3 position;
        public Vector2 size;
        public float rotation;
        public float fontSize;
        public FontStyles fontStyle;
        public Color textColour;
        public Color highlightColour;
    }

    public string code;
    public TMP_InputField TextBoxField;
    /// <summary>The box's transform handles, shown while it is selected.</summary>
    public TransformBoxHandler transfromScript;
    /// <summary>"Before" snapshot (saveTextBoxData) for the next RecordEditAction.</summary>
    public string prevStateData;
    /// <summary>Space between the text and the box's edge, on each side.</summary>
    public Vector2 padding = new Vector2(6f, 4f);
    public float minWidth = 40f;

    private UIServiceHub app;
    private bool moving;
    private Vector3 grabOffset;

    private void Awake()
    {
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
        TextBoxField.onValueChanged.AddListener(text => UpdateSize());
        TextBoxField.onSelect.AddListener(text => prevStateData = saveTextBoxData());
        TextBoxField.onEndEdit.AddListener(text => RecordEditAction("[TextBox] Edit Text"));
    }

    /// <summary>The text box as JSON (used for undo snapshots and the drawing file).</summary>
    public string saveTextBoxData()
    {
        var rect = (RectTransform)transform;
        TMP_Text text = TextBoxField.textComponent;
        return JsonUtility.ToJson(new TextBoxData
        {
            code = code,
            objTag = gameObject.tag,
            text = TextBoxField.text,
            position = rect.localPosition,
            size = rect.sizeDelta,
            rotation = rect.localEulerAngles.z,
            fontSize = text.fontSize,
            fontStyle = text.fontStyle,
            textColour = text.color,
            highlightColour = TextBoxField.GetComponent<Image>().color
        });
    }

    // ====================== Selection and moving ======================

    /// <summary>
    /// Makes this the selected object: its transform box shows, its field takes the typing and the
    /// text editor opens on it.
    /// </summary>
    public void Select()
    {
        app.shapeTool.SelectObject(gameObject);
        transfromScript.gameObject.SetActive(true);
        TextBoxField.ActivateInputField();
        SendToEditor();
    }

    /// <summary>Hides the transform box, and the text editor when it edits this box; clears the selection if it is this.</summary>
    public void Deselect()
    {
        if (this == null) return;
        transfromScript.gameObject.SetActive(false);
        if (app.objectSelectManager != null && app.objectSelectManager.Selected == gameObject) app.objectSelectManager.Selected = null;
        if (app.textEditor != null && app.textEditor.currentInputField == TextBoxField) app.textEditor.CloseEditor();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left || eventData.dragging || app.shapeTool.DrawMode) return;
        Select();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        moving = eventData.button == PointerEventData.InputButton.Left && !app.shapeTool.DrawMode;
        if (!moving) return;
        prevStateData = saveTextBoxData();
        grabOffset = app.shapeTool.BeginMove(gameObject, eventData.pressPosition);
        if (app.textEditor != null) app.textEditor.CloseEditor();
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (moving) transform.position = app.shapeTool.MovePosition(grabOffset);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!moving) return;
        moving = false;
        app.shapeTool.EndMove(gameObject);
        RecordEditAction("[TextBox] Move");
    }

    /// <summary>
    /// Records an Edit from prevStateData to the current data; nothing without a snapshot or when
    /// nothing changed. The snapshot then moves forward to the current data.
    /// </summary>
    public void RecordEditAction(string label = null)
    {
        prevStateData = ActionManager.RecordEdit(prevStateData, saveTextBoxData(),
            string.IsNullOrEmpty(label) ? "[TextBox] Edit" : label, gameObject.tag);
    }

    /// <summary>Deletes the text box after recording a Delete action with its data.</summary>
    public void DeleteTextBox()
    {
        if (ActionManager.Instance != null)
        {
            ActionManager.Instance.AddAction("[TextBox] Delete TextBox", ActionManager.ActionType.Delete,
                saveTextBoxData(), gameObject.tag);
        }
        ActionManager.MarkUnsaved();
        Destroy(gameObject);
    }

    /// <summary>
    /// Keeps the font size the auto-sizing reached once auto-sizing is switched off after a resize,
    /// rounded to a whole size.
    /// </summary>
    public void SetTextFontsize()
    {
        TMP_Text text = TextBoxField.textComponent;
        text.fontSize = Mathf.Max(1f, Mathf.Round(text.fontSize));
    }

    /// <summary>Fits the box to its text (the placeholder's while it is empty) plus the padding.</summary>
    public void UpdateSize()
    {
        TMP_Text text = TextBoxField.textComponent;
        string shown = string.IsNullOrEmpty(TextBoxField.text) && TextBoxField.placeholder is TMP_Text placeholder ? placeholder.text : TextBoxField.text;
        Vector2 size = text.GetPreferredValues(shown) + padding * 2f;
        ((RectTransform)transform).sizeDelta = new Vector2(Mathf.Max(size.x, minWidth), size.y);
    }

    /// <summary>Opens (or refreshes) the text editor on this box's field.</summary>
    public void SendToEditor()
    {
        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
        if (app == null || app.textEditor == null || TextBoxField == null) return;

        app.textEditor.SendInputField(TextBoxField, transform as RectTransform);
    }
}
