using System;
using UnityEngine;

/// <summary>
/// A point of a plot (tag "PlotPoint"); its parent holds the plot's LineGenerator. Carries the
/// curve flag the mesh generation reads, and deletes itself from the plot.
/// </summary>
public class PlotPointScript : MonoBehaviour
{
    public LineGenerator linegen;
    /// <summary>The plot outline bends through this point as a Bezier curve instead of a corner.</summary>
    public bool IsCurvePoint;

    private void Awake()
    {
        if (linegen == null && transform.parent != null)
            linegen = transform.parent.GetComponent<LineGenerator>();
    }

    /// <summary>Makes the point a curve point; the caller regenerates the mesh.</summary>
    public void SetBezierCurve()
    {
        IsCurvePoint = true;
    }

    /// <summary>Makes the point a plain corner again; the caller regenerates the mesh.</summary>
    public void RemoveBezierCurve()
    {
        IsCurvePoint = false;
    }

    /// <summary>False when the curve could not be kept on this point, so the editor closes.</summary>
    public bool setBezierCheck()
    {
        throw new NotImplementedException("PlotPointScript.setBezierCheck is issue 11.");
    }

    /// <summary>Removes the point from its plot (with undo) and regenerates the mesh.</summary>
    public void DeletePoint()
    {
        throw new NotImplementedException("PlotPointScript.DeletePoint is issue 11.");
    }
}
