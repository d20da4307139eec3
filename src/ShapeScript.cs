using System;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A square, circle or placed asset ("Shape" / "Asset" objects): its fill (Infil) and outline
/// colours, outline on or off, position lock, draw order, and undo snapshots of its save data.
/// The outline is the optional outline object, or else the UI Outline effect on the fill.
/// A click selects it (transform box and style editor); a drag moves it unless it is locked.
/// </summary>
public class ShapeScript : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>The shape as saved in the drawing file and in undo snapshots; position is local.</summary>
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

    private static readonly System.Random codeRandom = new System.Random();

    [Header("Identity")]
    public string code;
    public int sortingOrder;

    /// <summary>
    /// The shape's transform handles, shown while it is selected.
    /// </summary>
    [Header("Parts")]
    public TransformBoxHandler TransformBox;
    /// <summary>Separate outline object; null for shapes whose stroke is the Outline effect on Infil.</summary>
    public GameObject outline;
    /// <summary>The fill graphic.</summary>
    public GameObject Infil;

    [Header("State")]
    public bool isLocked;
    /// <summary>"Before" snapshot (SaveShapeData) for the next RecordShapeEditAction.</summary>
    public string prevShapeData;

    private UIServiceHub app;
    private bool moving;
    private Vector3 grabOffset;

    private void Awake()
    {
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    /// <summary>prefix, a dash and length random letters or digits, e.g. "shape-aB3...".</summary>
    public string GenerateRandomCode(string prefix, int length) => RandomCode(prefix, length);

    /// <summary>The code maker shared by shapes, free lines and plots.</summary>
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

    /// <summary>
    /// Draws the shape at this order among all shapes, lines and plots, through an overriding
    /// Canvas on the shape (with its own raycaster so the shape stays clickable).
    /// </summary>
    public void ApplySorting(int order)
    {
        sortingOrder = order;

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
        return graphic != null ? graphic.color : Color.clear;
    }

    public void SetInfilColor(Color colour)
    {
        Graphic graphic = Infil != null ? Infil.GetComponent<Graphic>() : null;
        if (graphic != null) graphic.color = colour;
        ActionManager.MarkUnsaved();
    }

    /// <summary>True when the outline is shown.</summary>
    public bool IsOutLine()
    {
        if (outline != null) return outline.activeSelf;
        Outline effect = GetInfilOutline();
        return effect != null && effect.enabled;
    }

    /// <summary>Shows or hides the separate outline object.</summary>
    public void SetOutLine(bool visible)
    {
        if (outline != null) outline.SetActive(visible);
    }

    /// <summary>
    /// The stroke width: how far the outline object reaches past the fill on each side, or the
    /// distance of the Outline effect.
    /// </summary>
    public float GetOutlineThickness()
    {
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
        isLocked = true;
    }

    public void UnlockShape()
    {
        isLocked = false;
    }

    // ====================== Selection and moving ======================

    /// <summary>Makes this the selected object: its transform box shows and the style editor opens on it.</summary>
    public void Select()
    {
        app.shapeTool.SelectObject(gameObject);
        if (TransformBox != null) TransformBox.gameObject.SetActive(true);
        if (app.ShapeEditor != null) app.ShapeEditor.SendShape(gameObject);
    }

    /// <summary>Hides the transform box, and the style editor when it shows this shape; clears the selection if it is this.</summary>
    public void Deselect()
    {
        if (this == null) return;
        if (TransformBox != null) TransformBox.gameObject.SetActive(false);
        if (app.objectSelectManager != null && app.objectSelectManager.Selected == gameObject) app.objectSelectManager.Selected = null;
        if (app.ShapeEditor != null && app.ShapeEditor.CurrentShape == gameObject) app.ShapeEditor.HideShapeEditor();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left || eventData.dragging) return;
        if (app.shapeTool != null && app.shapeTool.DrawMode) return;
        Select();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        moving = eventData.button == PointerEventData.InputButton.Left && !isLocked && !app.shapeTool.DrawMode;
        if (!moving) return;
        prevShapeData = SaveShapeData();
        grabOffset = app.shapeTool.BeginMove(gameObject, eventData.pressPosition);
        if (app.ShapeEditor != null) app.ShapeEditor.HideShapeEditor();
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
        RecordShapeEditAction("[Shape] Move");
    }

    // ====================== Transform box pads ======================

    /// <summary>A click on a scale pad keeps the shape selected.</summary>
    public void SelectPoint(GameObject point)
    {
        Select();
    }

    /// <summary>Shows the shape's size in metres while the pointer is on a scale pad.</summary>
    public void pointHover(GameObject point)
    {
        Vector2 size = ((RectTransform)transform).sizeDelta;
        float square = app.gridManager != null ? app.gridManager.SquareSize : 14.4f;
        app.prompt.SendPrompt($"{size.x / square:0.##}m x {size.y / square:0.##}m", true);
    }

    public void pointHoverExit()
    {
        app.prompt.ClearPrompt();
    }

    // ====================== Save data and undo ======================

    /// <summary>The shape as JSON (used for undo snapshots and the drawing file).</summary>
    public string SaveShapeData()
    {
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

    /// <summary>
    /// Records an Edit from prevShapeData to the current data; nothing without a snapshot or when
    /// nothing changed. The snapshot then moves forward to the current data.
    /// </summary>
    public void RecordShapeEditAction(string label = null)
    {
        prevShapeData = ActionManager.RecordEdit(prevShapeData, SaveShapeData(),
            string.IsNullOrEmpty(label) ? "[Shape] Edit" : label, gameObject.tag);
    }

    /// <summary>Deletes the shape; recordAction pushes a Delete action with its data first.</summary>
    public void HandleDelete(bool recordAction)
    {
        if (recordAction && ActionManager.Instance != null)
        {
            ActionManager.Instance.AddAction("[Shape] Delete Shape", ActionManager.ActionType.Delete,
                SaveShapeData(), gameObject.tag);
        }
        ActionManager.MarkUnsaved();
        Destroy(gameObject);
    }
}
