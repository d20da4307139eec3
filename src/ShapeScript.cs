using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A square, circle or placed asset ("Shape" / "Asset" objects): its fill (Infil) and outline
/// colours, outline on or off, position lock, draw order, and undo snapshots of its save data.
/// The outline is the optional outline object, or else the UI Outline effect on the fill.
/// </summary>
public class ShapeScript : MonoBehaviour
{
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

    private void Awake()
    {
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    /// <summary>prefix, a dash and length random letters or digits, e.g. "shape-aB3...".</summary>
    public string GenerateRandomCode(string prefix, int length)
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
        MarkUnsaved();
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
        MarkUnsaved();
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

    public float GetOutlineThickness()
    {
        throw new NotImplementedException("ShapeScript.GetOutlineThickness is issue 10.");
    }

    public void SetOutlineThickness(float thickness)
    {
        throw new NotImplementedException("ShapeScript.SetOutlineThickness is issue 10.");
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

    // ====================== Custom shape points (transform box pads) ======================

    public void SelectPoint(GameObject point)
    {
        throw new NotImplementedException("ShapeScript.SelectPoint is issue 10.");
    }

    public void pointHover(GameObject point)
    {
        throw new NotImplementedException("ShapeScript.pointHover is issue 10.");
    }

    public void pointHoverExit()
    {
        throw new NotImplementedException("ShapeScript.pointHoverExit is issue 10.");
    }

    // ====================== Save data and undo ======================

    /// <summary>The shape as JSON (used for undo snapshots and the drawing file).</summary>
    public string SaveShapeData()
    {
        throw new NotImplementedException("ShapeScript.SaveShapeData is issue 10.");
    }

    /// <summary>
    /// Records an Edit from prevShapeData to the current data; nothing without a snapshot or when
    /// nothing changed. The snapshot then moves forward to the current data.
    /// </summary>
    public void RecordShapeEditAction(string label = null)
    {
        if (string.IsNullOrEmpty(prevShapeData))
        {
            Debug.Log("[ShapeScript] Skipped creating action - no previous data.");
            return;
        }

        string current = SaveShapeData();
        if (current == prevShapeData) return;

        if (ActionManager.Instance != null)
        {
            var payload = new ActionManager.EditPayload
            {
                oldData = prevShapeData,
                newData = current
            };
            ActionManager.Instance.AddAction(
                string.IsNullOrEmpty(label) ? "[Shape] Edit" : label,
                ActionManager.ActionType.Edit,
                JsonUtility.ToJson(payload),
                gameObject.tag);
        }
        prevShapeData = current;
        MarkUnsaved();
    }

    /// <summary>Deletes the shape; recordAction pushes a Delete action with its data first.</summary>
    public void HandleDelete(bool recordAction)
    {
        if (recordAction && ActionManager.Instance != null)
        {
            ActionManager.Instance.AddAction("[Shape] Delete Shape", ActionManager.ActionType.Delete,
                SaveShapeData(), gameObject.tag);
        }
        MarkUnsaved();
        Destroy(gameObject);
    }

    private void MarkUnsaved()
    {
        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
        if (app != null && app.saveManager != null)
            app.saveManager.hasUnsavedChanges = true;
    }
}
