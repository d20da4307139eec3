using System;
using UnityEngine;

/// <summary>
/// The flow arrows of one pipe. It sits on a child of the line prefab and draws arrowCount arrows
/// of arrowSize and currentArrowType along the pipe, pointing by arrowDirection (one way, both
/// ways, or none); isCreate says whether the arrows are shown at all.
/// </summary>
public class ArrowLineRenderer : MonoBehaviour
{
    [Header("Arrows")]
    public bool isCreate = true;
    public DrainPlan.ArrowType currentArrowType = DrainPlan.ArrowType.Default;
    public DrainPlan.Direction arrowDirection = DrainPlan.Direction.Downstream;
    [Range(0, 10)] public int arrowCount = 1;
    public float arrowSize = 7.5f;

    public void SetArrowType(DrainPlan.ArrowType type)
    {
        currentArrowType = type;
        RegenerateArrows();
    }

    /// <summary>Sets the number of arrows, 0 to 10.</summary>
    public void SetArrowCount(int count)
    {
        arrowCount = Mathf.Clamp(count, 0, 10);
        RegenerateArrows();
    }

    public void SetArrowSize(float size)
    {
        if (float.IsNaN(size) || size <= 0f)
            throw new ArgumentOutOfRangeException(nameof(size), size, "Arrow size must be a positive number.");

        arrowSize = size;
        RegenerateArrows();
    }

    /// <summary>Rebuilds the arrow geometry after a type, count or size change.</summary>
    public void RegenerateArrows()
    {
        throw new NotImplementedException("ArrowLineRenderer.RegenerateArrows: flow-arrow geometry (issue 6).");
    }

    /// <summary>Moves the arrows onto the pipe's current shape.</summary>
    public void UpdateArrows()
    {
        throw new NotImplementedException("ArrowLineRenderer.UpdateArrows: flow-arrow placement (issue 6).");
    }

    /// <summary>Removes the drawn arrows.</summary>
    public void ClearArrows()
    {
        throw new NotImplementedException("ArrowLineRenderer.ClearArrows: flow-arrow geometry (issue 6).");
    }

    /// <summary>Re-reads which of the pipe's line renderers the arrows follow (after the parallel pipes change).</summary>
    public void RefreshLineReference()
    {
        throw new NotImplementedException("ArrowLineRenderer.RefreshLineReference: flow-arrow placement (issue 6).");
    }
}
