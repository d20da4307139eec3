using System;
using UnityEngine;

/// <summary>
/// The measuring tool of a workspace: the first click on a chamber or point starts a dimension, the
/// second end snaps to the hovered chamber, and the finished dimension group goes under
/// DimensionParent.
/// </summary>
public class DimensionTool : MonoBehaviour
{
    /// <summary>The tool is active (switched by the Toolbar one frame after it is chosen).</summary>
    public bool isDimensionTool;
    /// <summary>Parent of the dimension groups.</summary>
    public Transform DimensionParent;

    private GameObject firstTarget;
    private string firstTargetTag;
    private bool secondBracketSnapped;
    private Vector3 secondBracketSnapPosition;

    /// <summary>Forgets a started, unfinished dimension and any snap of its second end.</summary>
    public void ResetDimensionToolState()
    {
        firstTarget = null;
        firstTargetTag = null;
        ClearSecondBracketSnap();
    }

    /// <summary>Holds the second end of the dimension at worldPos (the hovered chamber's centre).</summary>
    public void SnapSecondBracket(Vector3 worldPos)
    {
        secondBracketSnapped = true;
        secondBracketSnapPosition = worldPos;
    }

    /// <summary>Lets the second end follow the cursor again.</summary>
    public void ClearSecondBracketSnap()
    {
        secondBracketSnapped = false;
        secondBracketSnapPosition = Vector3.zero;
    }

    /// <summary>
    /// A click on target (a chamber, tagged tag): the first click starts a dimension there, the
    /// second finishes it.
    /// </summary>
    public void AddDimension(GameObject target, string tag)
    {
        throw new NotImplementedException("DimensionTool.AddDimension is issue 11.");
    }

    /// <summary>Shows the end points of every dimension while the tool is active.</summary>
    public void ShowAllPoints()
    {
        throw new NotImplementedException("DimensionTool.ShowAllPoints is issue 11.");
    }

    /// <summary>Hides the end points of every dimension.</summary>
    public void HideAllPoints()
    {
        throw new NotImplementedException("DimensionTool.HideAllPoints is issue 11.");
    }
}
