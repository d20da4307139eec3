/*
 * Drives a canvas shape element (square, circle or foliage): it handles selection, dragging with
 * undo, fill and stroke styling, draw order, and serialization to ShapeData JSON. The stroke is
 * either a separate outline object or an Outline effect on Infil; every stroke accessor checks the
 * object first and falls back to the effect. Edits go through the prevShapeData snapshot: a drag
 * takes the snapshot in OnBeginDrag and RecordShapeEditAction turns it into an undo entry in
 * OnEndDrag. The style setters and deletion mark the drawing unsaved through ActionManager.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShapeScript : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    // Saved in the drawing file and in undo snapshots; position is local.
    [Serializable]
    public class ShapeData
    {
        public string code;
        public string objTag;
        public string shapeName;
        public Vector3 position;
        public Vector2 size;
        public float rotation;
        public Color infilColour;
        public Color outlineColour;
        public bool outlineVisible;
        public float outlineThickness;
        public bool isLocked;
        public int sortingOrder;
    }

    /// <summary>
    /// Shared by every shape; it is locked in RandomCode because System.Random is not thread-safe.
    /// </summary>
    private static readonly System.Random codeRandom = new System.Random();

    [Header("Identity")]
    public string code;
    public int sortingOrder;

    [Header("Parts")]
    public TransformBoxHandler TransformBox;
    // Null for shapes whose stroke is the Outline effect on Infil.
    public GameObject outline;
    public GameObject Infil;

    [Header("State")]
    public bool isLocked;
    // The "before" snapshot (SaveShapeData) for the next RecordShapeEditAction.
    public string prevShapeData;

    private UIServiceHub app;
    private bool moving;
    private Vector3 grabOffset;

    private void Awake()
    {
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    public string GenerateRandomCode(string prefix, int length) => RandomCode(prefix, length);

    /// <summary>
    /// RandomCode("SQ", 4) returns "SQ-" followed by four characters drawn from 62 letters and
    /// digits; nothing checks that the code is unique.
    /// </summary>
    public static string RandomCode(string prefix, int length)
    {
        const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        var builder = new StringBuilder(length);
        lock (codeRandom)
        {
            for (int i = 0; i < length; i++)
                builder.Append(chars[codeRandom.Next(chars.Length)]);
        }
        return $"{prefix}-{builder}";
    }

    // Through an overriding Canvas on the shape, with its own raycaster so the shape stays clickable.
    public void ApplySorting(int order)
    {
        sortingOrder = order;

        // The Canvas is added only once; a GraphicRaycaster is added with it only when the Canvas
        // is new and none is present.
        Canvas canvas = GetComponent<Canvas>();
        if (canvas == null)
        {
            canvas = gameObject.AddComponent<Canvas>();
            if (GetComponent<GraphicRaycaster>() == null)
                gameObject.AddComponent<GraphicRaycaster>();
        }
        canvas.overrideSorting = true;
        canvas.sortingOrder = order;
    }

    // ====================== Colours and outline ======================

    public Color GetOutLineColor()
    {
        // The outline object's colour wins, then the Infil effect's colour; black is returned when
        // there is neither.
        if (outline != null)
        {
            Graphic graphic = outline.GetComponent<Graphic>();
            if (graphic != null) return graphic.color;
        }
        Outline effect = GetInfilOutline();
        return effect != null ? effect.effectColor : Color.black;
    }

    public void SetOutLineColour(Color colour)
    {
        if (outline != null)
        {
            Graphic graphic = outline.GetComponent<Graphic>();
            if (graphic != null) graphic.color = colour;
        }
        else
        {
            Outline effect = GetInfilOutline();
            if (effect != null) effect.effectColor = colour;
        }
        ActionManager.MarkUnsaved();
    }

    public Color GetInfilColour()
    {
        Graphic graphic = Infil != null ? Infil.GetComponent<Graphic>() : null;
        // Transparent when there is no Infil or it has no Graphic.
        return graphic != null ? graphic.color : Color.clear;
    }

    public void SetInfilColor(Color colour)
    {
        Graphic graphic = Infil != null ? Infil.GetComponent<Graphic>() : null;
        if (graphic != null) graphic.color = colour;
        ActionManager.MarkUnsaved();
    }

    public bool IsOutLine()
    {
        // With no outline object, the stroke counts as visible only while the Infil Outline effect
        // is enabled.
        if (outline != null) return outline.activeSelf;
        Outline effect = GetInfilOutline();
        return effect != null && effect.enabled;
    }

    public void SetOutLine(bool visible)
    {
        // Only the outline object is toggled; effect-based shapes are unchanged, and this setter
        // does not mark the drawing unsaved.
        if (outline != null) outline.SetActive(visible);
    }

    // How far the outline object reaches past the fill on each side, or the Outline effect's distance.
    public float GetOutlineThickness()
    {
        // SetOutlineThickness makes the offsets symmetric, so reading one axis is enough: a
        // thickness of 3 sets offsetMin (-3,-3) and offsetMax (3,3), and reads back as 3.
        if (outline != null) return ((RectTransform)outline.transform).offsetMax.x;
        Outline effect = GetInfilOutline();
        return effect != null ? effect.effectDistance.x : 0f;
    }

    public void SetOutlineThickness(float thickness)
    {
        if (outline != null)
        {
            var rect = (RectTransform)outline.transform;
            rect.offsetMin = new Vector2(-thickness, -thickness);
            rect.offsetMax = new Vector2(thickness, thickness);
        }
        else
        {
            Outline effect = GetInfilOutline();
            // The effect is offset by (t, -t), so a thickness of 2 shifts the stroke 2 right and 2
            // down.
            if (effect != null) effect.effectDistance = new Vector2(thickness, -thickness);
        }
        ActionManager.MarkUnsaved();
    }

    private Outline GetInfilOutline()
    {
        return Infil != null ? Infil.GetComponent<Outline>() : null;
    }

    // ====================== Lock ======================

    public void LockShape()
    {
        // In the code here, the lock only stops dragging in OnBeginDrag; clicks still select.
        isLocked = true;
    }

    public void UnlockShape()
    {
        isLocked = false;
    }

    // ====================== Selection and moving ======================

    public void Select()
    {
        app.shapeTool.SelectObject(gameObject);
        // Both the transform box and the editor are optional.
        if (TransformBox != null) TransformBox.gameObject.SetActive(true);
        if (app.ShapeEditor != null) app.ShapeEditor.SendShape(gameObject);
    }

    public void Deselect()
    {
        // Unity's == makes a destroyed component equal null, so a call after Destroy returns here.
        if (this == null) return;
        if (TransformBox != null) TransformBox.gameObject.SetActive(false);
        // Clears the selection and closes the editor only while they still point at this shape.
        if (app.objectSelectManager != null && app.objectSelectManager.Selected == gameObject) app.objectSelectManager.Selected = null;
        if (app.ShapeEditor != null && app.ShapeEditor.CurrentShape == gameObject) app.ShapeEditor.HideShapeEditor();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Only a left click that did not end a drag selects, and never while the shape tool is in
        // draw mode.
        if (eventData.button != PointerEventData.InputButton.Left || eventData.dragging) return;
        if (app.shapeTool != null && app.shapeTool.DrawMode) return;
        Select();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Decided once at drag start; OnDrag and OnEndDrag do nothing unless it is set.
        moving = eventData.button == PointerEventData.InputButton.Left && !isLocked && !app.shapeTool.DrawMode;
        if (!moving) return;
        // Taken before the move starts, so it becomes the undo entry's "before" state.
        prevShapeData = SaveShapeData();
        grabOffset = app.shapeTool.BeginMove(gameObject, eventData.pressPosition);
        if (app.ShapeEditor != null) app.ShapeEditor.HideShapeEditor();
    }

    public void OnDrag(PointerEventData eventData)
    {
        // The world position comes from shapeTool, using the offset that BeginMove returned.
        if (moving) transform.position = app.shapeTool.MovePosition(grabOffset);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!moving) return;
        moving = false;
        app.shapeTool.EndMove(gameObject);
        RecordShapeEditAction("[Shape] Move");
    }

    // ====================== Transform box pads ======================

    public void SelectPoint(GameObject point)
    {
        // The pad passed in is ignored; any pad just selects the shape.
        Select();
    }

    public void pointHover(GameObject point)
    {
        // A sizeDelta of 144×72 with a square size of 14.4 shows "10m x 5m"; 14.4 is used when
        // there is no grid manager.
        Vector2 size = ((RectTransform)transform).sizeDelta;
        float square = app.gridManager != null ? app.gridManager.SquareSize : 14.4f;
        app.prompt.SendPrompt($"{size.x / square:0.##}m x {size.y / square:0.##}m", true);
    }

    public void pointHoverExit()
    {
        app.prompt.ClearPrompt();
    }

    // ====================== Save data and undo ======================

    public string SaveShapeData()
    {
        // Captures only local position, sizeDelta and z rotation, plus style, lock and draw order.
        var rect = (RectTransform)transform;
        return JsonUtility.ToJson(new ShapeData
        {
            code = code,
            objTag = gameObject.tag,
            shapeName = gameObject.name,
            position = rect.localPosition,
            size = rect.sizeDelta,
            rotation = rect.localEulerAngles.z,
            infilColour = GetInfilColour(),
            outlineColour = GetOutLineColor(),
            outlineVisible = IsOutLine(),
            outlineThickness = GetOutlineThickness(),
            isLocked = isLocked,
            sortingOrder = sortingOrder
        });
    }

    // Nothing without a snapshot or a change; the snapshot then moves on to the current data.
    public void RecordShapeEditAction(string label = null)
    {
        prevShapeData = ActionManager.RecordEdit(prevShapeData, SaveShapeData(),
            string.IsNullOrEmpty(label) ? "[Shape] Edit" : label, gameObject.tag);
    }

    public void HandleDelete(bool recordAction)
    {
        // With recordAction false or no ActionManager, the shape is deleted with no undo entry,
        // but the drawing is still marked unsaved.
        if (recordAction && ActionManager.Instance != null)
        {
            ActionManager.Instance.AddAction("[Shape] Delete Shape", ActionManager.ActionType.Delete,
                SaveShapeData(), gameObject.tag);
        }
        ActionManager.MarkUnsaved();
        Destroy(gameObject);
    }
}
