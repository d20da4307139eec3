/*
 * Lets the user select, move, curve and delete one point of a line owned by a LineDrawController.
 * A left click clears the highlight on the line's other points, marks this one as the toolbar's
 * current line point and opens the style editor on it. A drag is accepted only when it starts,
 * then runs through the shape tool's BeginMove, MovePosition and EndMove, redrawing the line on
 * every step. Both moving and deleting store the line's state in prevLineShapeData before the
 * change and call RecordEditAction after it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LinePointScript : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public LineDrawController linedrawscript;
    public bool IsCurvePoint;

    [Header("Colours")]
    public Color normalColour = Color.white;
    public Color selectedColour = new Color(0.16f, 0.46f, 0.84f, 1f);

    private UIServiceHub app;
    private bool moving;

    private void Awake()
    {
        // Uses the global hub when it is ready and otherwise searches the scene; a point with no
        // line assigned takes the nearest LineDrawController above it in the hierarchy.
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
        if (linedrawscript == null) linedrawscript = GetComponentInParent<LineDrawController>();
    }

    // openEditor also opens the style editor on it; exclusive first clears the other selected points.
    public void Select(bool openEditor, bool exclusive)
    {
        if (exclusive && linedrawscript != null)
        {
            // Null entries in Points are skipped. Every other entry must carry a LinePointScript,
            // because GetComponent is used without a check.
            foreach (GameObject point in linedrawscript.Points)
            {
                if (point != null && point != gameObject) point.GetComponent<LinePointScript>().SetHighlight(false);
            }
        }
        // Selecting also shows the point if it was hidden.
        gameObject.SetActive(true);
        SetHighlight(true);
        app.tb.currentLinePoint = gameObject;
        if (openEditor && app.ShapeEditor != null) app.ShapeEditor.SendShape(gameObject);
    }

    public void SetHighlight(bool on)
    {
        // Needs an Image on the same object, which is what the colour is written to.
        GetComponent<Image>().color = on ? selectedColour : normalColour;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Right and middle clicks are ignored, as are clicks that end a drag and clicks made while
        // the shape tool is in draw mode.
        if (eventData.button != PointerEventData.InputButton.Left || eventData.dragging || app.shapeTool.DrawMode) return;
        if (linedrawscript != null) linedrawscript.Select(false);
        Select(true, true);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // The decision is latched here, so OnDrag and OnEndDrag do nothing for a drag that was
        // refused, even if draw mode changes while the drag is running.
        moving = linedrawscript != null && eventData.button == PointerEventData.InputButton.Left && !app.shapeTool.DrawMode;
        if (!moving) return;
        // The state before the move is kept so that RecordEditAction at the end of the drag has
        // it.
        linedrawscript.prevLineShapeData = linedrawscript.SaveLineShapeData();
        app.shapeTool.BeginMove(gameObject, eventData.pressPosition);
        if (app.ShapeEditor != null) app.ShapeEditor.HideShapeEditor();
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!moving) return;
        // MovePosition is called with a zero offset and its result is used as the point's new
        // position; the line is rebuilt after every drag event.
        transform.position = app.shapeTool.MovePosition(Vector3.zero);
        linedrawscript.RedrawLine();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!moving) return;
        // Cleared before EndMove, so a second end event for the same drag changes nothing.
        moving = false;
        app.shapeTool.EndMove(gameObject);
        linedrawscript.UpdateLRButtons(0f);
        linedrawscript.RecordEditAction("[Line] Move Point");
    }

    public void SetBezierCurve()
    {
        IsCurvePoint = true;
        if (linedrawscript != null) linedrawscript.UpdateLRButtons(0f);
    }

    public void RemoveBezierCurve()
    {
        IsCurvePoint = false;
        if (linedrawscript != null) linedrawscript.UpdateLRButtons(0f);
    }

    // A curve needs a point on each side: three points and, unless the line is looped, not an end.
    // Otherwise the point goes back to a corner with a prompt, and false closes the editor.
    public bool setBezierCheck()
    {
        // With no line the method returns false without clearing the curve flag and without
        // showing the prompt.
        if (linedrawscript == null) return false;
        var points = linedrawscript.Points;
        int index = points.IndexOf(gameObject);
        // With 4 points and no loop, index 0 or 3 fails and index 1 or 2 passes. In a looped line
        // of 3 points every index passes. Two points always fail, looped or not.
        if (points.Count >= 3 && (linedrawscript.islooped || (index > 0 && index < points.Count - 1))) return true;

        RemoveBezierCurve();
        app.prompt.SendPrompt("A curve needs a point on each side", true);
        return false;
    }

    // A line left with one point is deleted as a whole; one left with two points is no longer looped.
    public void DeletePoint()
    {
        LineDrawController line = linedrawscript;
        if (line == null)
        {
            Destroy(gameObject);
            return;
        }
        // On this path no state is saved and this method does not remove the point from Points.
        if (line.Points.Count <= 2)
        {
            line.handleDelete();
            return;
        }

        line.prevLineShapeData = line.SaveLineShapeData();
        // The point is taken out of the list first because Destroy only takes effect at the end of
        // the frame, and the button update that follows reads the list.
        line.Points.Remove(gameObject);
        Destroy(gameObject);
        // With 4 looped points, deleting one leaves 3 and the loop stays; with 3 looped points,
        // deleting one leaves 2 and the loop is dropped.
        if (line.Points.Count < 3) line.islooped = false;
        line.UpdateLRButtons(0f);
        line.RecordEditAction("[Line] Delete Point");
    }
}
