/*
 * Drives an editable text element on the canvas, using the shape tool's selection and move flow.
 * prevStateData takes a snapshot when the field is selected or a drag begins, and RecordEditAction
 * turns it into an undo entry when editing or dragging ends. The box resizes to fit its text on
 * every change.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// A text change is recorded when the field ends editing.
public class TextBoxScript : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    // Saved in the drawing file and in undo snapshots; position is local.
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
    public TransformBoxHandler transfromScript;
    // The "before" snapshot (saveTextBoxData) for the next RecordEditAction.
    public string prevStateData;
    /// <summary>
    /// Added on each side, so text measuring 100×20 gives a box of 112×28.
    /// </summary>
    public Vector2 padding = new Vector2(6f, 4f);
    /// <summary>
    /// The lower limit for the width after padding; height has no limit.
    /// </summary>
    public float minWidth = 40f;

    private UIServiceHub app;
    private bool moving;
    private Vector3 grabOffset;

    private void Awake()
    {
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
        // Subscribed in Awake, so TextBoxField must be assigned before the object wakes.
        TextBoxField.onValueChanged.AddListener(text => UpdateSize());
        // Selecting the field stores the "before" state that onEndEdit compares against.
        TextBoxField.onSelect.AddListener(text => prevStateData = saveTextBoxData());
        TextBoxField.onEndEdit.AddListener(text => RecordEditAction("[TextBox] Edit Text"));
    }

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

    public void Select()
    {
        app.shapeTool.SelectObject(gameObject);
        // Unlike ShapeScript, this assumes transfromScript is assigned.
        transfromScript.gameObject.SetActive(true);
        TextBoxField.ActivateInputField();
        SendToEditor();
    }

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
        // Text boxes have no lock, so any left drag outside draw mode moves them.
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

    // Nothing without a snapshot or a change; the snapshot then moves on to the current data.
    public void RecordEditAction(string label = null)
    {
        prevStateData = ActionManager.RecordEdit(prevStateData, saveTextBoxData(),
            string.IsNullOrEmpty(label) ? "[TextBox] Edit" : label, gameObject.tag);
    }

    public void DeleteTextBox()
    {
        // Records a delete action whenever an ActionManager exists; unlike HandleDelete on shapes,
        // there is no opt-out.
        if (ActionManager.Instance != null)
        {
            ActionManager.Instance.AddAction("[TextBox] Delete TextBox", ActionManager.ActionType.Delete,
                saveTextBoxData(), gameObject.tag);
        }
        ActionManager.MarkUnsaved();
        Destroy(gameObject);
    }

    // After a resize, keeps the font size auto-sizing reached (rounded) once auto-sizing is off.
    public void SetTextFontsize()
    {
        TMP_Text text = TextBoxField.textComponent;
        // 13.6 becomes 14, and anything that rounds below 1 becomes 1.
        text.fontSize = Mathf.Max(1f, Mathf.Round(text.fontSize));
    }

    // The placeholder's text counts while the box is empty.
    public void UpdateSize()
    {
        TMP_Text text = TextBoxField.textComponent;
        string shown = string.IsNullOrEmpty(TextBoxField.text) && TextBoxField.placeholder is TMP_Text placeholder ? placeholder.text : TextBoxField.text;
        // Measured with the text component's current font settings, then clamped to minWidth.
        Vector2 size = text.GetPreferredValues(shown) + padding * 2f;
        ((RectTransform)transform).sizeDelta = new Vector2(Mathf.Max(size.x, minWidth), size.y);
    }

    public void SendToEditor()
    {
        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
        // Returns quietly when there is no hub, no text editor or no field.
        if (app == null || app.textEditor == null || TextBoxField == null) return;

        app.textEditor.SendInputField(TextBoxField, transform as RectTransform);
    }
}
