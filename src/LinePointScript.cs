using System;
using UnityEngine;

/// <summary>
/// A point of a free line (tag "LineShapePoint"): selection, curve flag and deletion. Its owner
/// line is linedrawscript.
/// </summary>
public class LinePointScript : MonoBehaviour
{
    public LineDrawController linedrawscript;
    /// <summary>The line bends through this point as a Bezier curve instead of a corner.</summary>
    public bool IsCurvePoint;

    private void Awake()
    {
        if (linedrawscript == null) linedrawscript = GetComponentInParent<LineDrawController>();
    }

    /// <summary>
    /// Selects this point. openEditor also opens the style editor on it; exclusive first clears
    /// the other selected points. A box selection passes false for both.
    /// </summary>
    public void Select(bool openEditor, bool exclusive)
    {
        throw new NotImplementedException("LinePointScript.Select is issue 10.");
    }

    /// <summary>Makes the point a curve point and redraws the line.</summary>
    public void SetBezierCurve()
    {
        IsCurvePoint = true;
        if (linedrawscript != null) linedrawscript.UpdateLRButtons(0f);
    }

    /// <summary>Makes the point a plain corner again and redraws the line.</summary>
    public void RemoveBezierCurve()
    {
        IsCurvePoint = false;
        if (linedrawscript != null) linedrawscript.UpdateLRButtons(0f);
    }

    /// <summary>False when the curve could not be kept on this point, so the editor closes.</summary>
    public bool setBezierCheck()
    {
        throw new NotImplementedException("LinePointScript.setBezierCheck is issue 10.");
    }

    /// <summary>Removes the point from its line (with undo) and redraws the line.</summary>
    public void DeletePoint()
    {
        throw new NotImplementedException("LinePointScript.DeletePoint is issue 10.");
    }
}
