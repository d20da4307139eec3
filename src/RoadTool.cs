using System;
using UnityEngine;

/// <summary>
/// Places road pieces. Each entry point starts the placement of one piece shape in a surface style;
/// the style is the int value of Toolbar.RoadStyle (0 Default, 1 Brick, 2 Tarmac).
/// </summary>
public class RoadTool : MonoBehaviour
{
    public enum RoadShape
    {
        Straight,
        T_Junction,
        Bend_90,
        Bend_45,
        Cross_Intersection
    }

    [SerializeField] private RoadShape currentShape;
    [SerializeField] private Toolbar.RoadStyle currentStyle;

    public void StraightRoad(int style)
    {
        StartRoad(RoadShape.Straight, style);
    }

    public void T_Junction(int style)
    {
        StartRoad(RoadShape.T_Junction, style);
    }

    public void Bend_90(int style)
    {
        StartRoad(RoadShape.Bend_90, style);
    }

    public void Bend_45(int style)
    {
        StartRoad(RoadShape.Bend_45, style);
    }

    public void Cross_Intersection(int style)
    {
        StartRoad(RoadShape.Cross_Intersection, style);
    }

    /// <summary>An unknown style value is refused with a warning and starts nothing.</summary>
    private void StartRoad(RoadShape shape, int style)
    {
        if (!Enum.IsDefined(typeof(Toolbar.RoadStyle), style))
        {
            Debug.LogWarning($"[RoadTool] Unknown road style {style}; no road started.");
            return;
        }

        currentShape = shape;
        currentStyle = (Toolbar.RoadStyle)style;
        BeginPlacement();
    }

    /// <summary>Puts a piece of currentShape in currentStyle on the cursor, to be rotated and placed by click.</summary>
    private void BeginPlacement()
    {
        throw new NotImplementedException("RoadTool placement (" + currentShape + ", " + currentStyle + ") is issue 11.");
    }
}
