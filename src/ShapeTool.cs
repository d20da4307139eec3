using System;
using UnityEngine;

/// <summary>
/// The shape drawing tool of a workspace: squares, circles, free lines (straight or spline) and
/// text boxes. The Toolbar switches one tool flag on at a time and sets AllowDraw; while DrawMode
/// holds, clicks on the pen canvas create that shape under its parent.
/// </summary>
public class ShapeTool : MonoBehaviour
{
    [Header("Tool flags (one at a time)")]
    public bool SquareTool;
    public bool CircleTool;
    public bool LineTool;
    public bool TextBox;

    /// <summary>Master switch: no shape is drawn while this is false, whatever the tool flags say.</summary>
    [Header("Drawing")]
    public bool AllowDraw;
    /// <summary>New free lines are drawn as Catmull-Rom splines instead of straight segments.</summary>
    public bool splineMode;

    [Header("Parents of the created objects")]
    public Transform SquareParent;
    public Transform CircleParent;
    public Transform LineParent;
    public Transform TextParent;

    /// <summary>True while a shape tool is armed, so other tools and handles ignore the mouse.</summary>
    public bool DrawMode => AllowDraw && (SquareTool || CircleTool || LineTool || TextBox);

    /// <summary>Adds a text label to the drawing at the view centre and selects it for editing.</summary>
    public void AddLabel()
    {
        throw new NotImplementedException("ShapeTool.AddLabel is issue 10.");
    }
}
