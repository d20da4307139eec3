/*
 * Drives the plot, dimension, asset and road tools end to end through the toolbar paths, clicks in
 * grid squares and key presses. Plot, dimension and road tests each start a fresh scene. Clicks
 * are given in world units and converted to screen points with the main camera. Results are read
 * back from the tools' parent transforms, the created components and the action manager's private
 * history of labels, which each test checks in order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Plots, dimensions, assets and roads: their tools from the toolbar and the objects they place.</summary>
public class PlotsTests
{
    const string Tools = "Canvas/UserInterface/LeftStrip/ToolsUI/";
    const string Roads = Tools + "EnvironmentTools/RoadTools/";
    /// <summary>
    /// World units per grid square; positions are written as multiples of it, and the dimension
    /// tests divide distances by it to get metres.
    /// </summary>
    const float Sq = 14.4f;

    static Vector2 Screen(Vector3 world) => RectTransformUtility.WorldToScreenPoint(Camera.main, world);
    /// <summary>
    /// Converts a world point to screen space first, so callers can work in grid coordinates;
    /// button 1 is the right click.
    /// </summary>
    static void Click(float x, float y, int button = 0) { var p = Screen(new Vector3(x, y)); Device.Click(p.x, p.y, button); }

    static void Drag(Vector3 from, Vector3 to)
    {
        Vector2 a = Screen(from), b = Screen(to);
        Device.Move(a.x, a.y);
        Device.Execute("down left");
        // The move is split into four equal steps between press and release, so the drag code sees
        // intermediate positions rather than a single jump.
        for (int i = 1; i <= 4; i++) Device.Move(a.x + (b.x - a.x) * i / 4, a.y + (b.y - a.y) * i / 4);
        Device.Execute("up left");
    }

    /// <summary>
    /// Reads the action manager's private history by reflection and returns each entry's label,
    /// oldest first.
    /// </summary>
    static List<string> Actions(UIServiceHub hub) =>
        ((IEnumerable)Kit.Get(hub.actionManager, "history")).Cast<object>().Select(e => (string)Kit.Get(e, "label")).ToList();

    /// <summary>
    /// Returns the newest LineGenerator, or null when Return finished nothing, for example with too
    /// few points.
    /// </summary>
    static LineGenerator DrawPlot(UIServiceHub hub, params Vector2[] squares)
    {
        Device.Execute("press " + Tools + "Plot");
        foreach (var p in squares) Click(p.x * Sq, p.y * Sq);
        Device.Key(KeyCode.Return);
        return hub.plotTool.PlotParent.GetComponentsInChildren<LineGenerator>().LastOrDefault();
    }

    /// <summary>
    /// Signed area from the 2D cross product: positive for counter-clockwise corners and negative
    /// for clockwise.
    /// </summary>
    static float Area(Vector3 a, Vector3 b, Vector3 c) => ((b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x)) / 2f;

    [Fact]
    public void Plot_ClicksAndEnterCloseAConcavePolygonFilledInsideItsOutline()
    {
        var hub = TestScene.Start();
        Device.Execute("press " + Tools + "Plot");
        Assert.True(hub.interfaceManager.IsEditing);
        // An L: six corners, one extra point taken back with a right click.
        foreach (var p in new[] { new Vector2(0, 0), new Vector2(6, 0), new Vector2(6, 2), new Vector2(2, 2), new Vector2(2, 6), new Vector2(0, 6), new Vector2(-3, 9) })
            Click(p.x * Sq, p.y * Sq);
        // The right click on the last point removes it, leaving the six corners of the L.
        Click(-3 * Sq, 9 * Sq, 1);
        Device.Key(KeyCode.Return);

        var plot = hub.plotTool.PlotParent.GetComponentInChildren<LineGenerator>();
        Assert.False(hub.plotTool.PlotCreate);
        Assert.False(hub.interfaceManager.IsEditing);
        // The point at index 2 is corner (6,2), which shows that the order of the clicks is kept.
        Assert.Equal(6, plot.Points.Count);
        Assert.True(plot.LR.loop);
        Assert.Equal(new Vector3(6 * Sq, 2 * Sq), plot.transform.TransformPoint(plot.LR.GetPosition(2)));

        Mesh mesh = plot.GetComponentInChildren<MeshFilter>().sharedMesh;
        Vector3[] v = mesh.vertices;
        int[] t = mesh.triangles;
        // A simple polygon with six corners triangulates into 6 − 2 = 4 triangles.
        Assert.Equal(4 * 3, t.Length);
        float total = 0;
        for (int i = 0; i < t.Length; i += 3)
        {
            float area = Area(v[t[i]], v[t[i + 1]], v[t[i + 2]]);
            Assert.True(area < 0, "triangles wind clockwise");
            total -= area;
        }
        // The L is a 6×2 bar plus a 2×4 arm, so 12 + 8 = 20 squares, which the triangle areas must
        // add up to.
        Assert.Equal(20 * Sq * Sq, total, 1);
        Assert.True(plot.Contains(new Vector3(1 * Sq, 5 * Sq)));
        // The point (4,4) lies inside the polygon's bounds but in the cut-out corner, so the
        // containment test must follow the real outline.
        Assert.False(plot.Contains(new Vector3(4 * Sq, 4 * Sq)));   // the L's notch
        Assert.Equal("[Plot] Create", Actions(hub).Last());
        Assert.Contains("\"points\"", plot.SavePlotData());
        TestScene.NoErrors();
    }

    [Fact]
    public void Plot_OfTwoPointsIsDropped()
    {
        var hub = TestScene.Start();
        // The plot is not kept and records no action.
        Assert.Null(DrawPlot(hub, new Vector2(0, 0), new Vector2(4, 0)));
        Engine.RunFrame();
        Assert.Equal(0, hub.plotTool.PlotParent.childCount);
        Assert.Empty(Actions(hub));
        TestScene.NoErrors();
    }

    [Fact]
    public void Plot_ClickSelectsItADragMovesItOnTheGridUnlessLocked()
    {
        var hub = TestScene.Start();
        var plot = DrawPlot(hub, new Vector2(0, 0), new Vector2(4, 0), new Vector2(4, 4), new Vector2(0, 4));
        Assert.False(plot.Points[0].activeSelf);

        // The drag starts at the square's centre; its 3.1-square move snaps to 3 whole squares, so
        // the plot lands at (3·Sq, 0).
        Drag(new Vector3(2 * Sq, 2 * Sq), new Vector3(5.1f * Sq, 2 * Sq));
        Assert.Same(plot.gameObject, hub.ShapeEditor.CurrentShape);
        Assert.True(plot.Points[0].activeSelf);
        Assert.Equal(new Vector3(3 * Sq, 0), plot.transform.position);
        Assert.Equal("[Plot] Edit", Actions(hub).Last());

        hub.plotManager.LockPlot();
        Assert.True(plot.GetComponent<MeshClickHandler>().islocked);
        Drag(new Vector3(5 * Sq, 2 * Sq), new Vector3(9 * Sq, 2 * Sq));
        // localPosition is compared because, with the plot locked, the drag moves the parent
        // instead.
        Assert.Equal(new Vector3(3 * Sq, 0), plot.transform.localPosition);   // the drag pans the drawing instead

        // The click point is taken in the plot parent's space so that it still lands on empty
        // ground after the pan.
        Vector3 outside = hub.plotTool.PlotParent.TransformPoint(new Vector3(-20 * Sq, 0));
        Click(outside.x, outside.y);
        Assert.False(plot.Points[0].activeSelf);
        Assert.Null(hub.objectSelectManager.Selected);
        TestScene.NoErrors();
    }

    [Fact]
    public void PlotPoint_AddedOnTheNearestEdgeCurvedAndDeletedDownToThreeThenThePlotGoes()
    {
        var hub = TestScene.Start();
        var plot = DrawPlot(hub, new Vector2(0, 0), new Vector2(4, 0), new Vector2(4, 4));

        plot.addMode = true;
        plot.GetComponent<MeshClickHandler>().MeshClick();
        // The new point goes into the edge nearest the click, so the bottom edge from (0,0) to
        // (4,0) gets it at index 1.
        Click(2 * Sq, -1 * Sq);   // below the bottom edge: it goes between the first two points
        Assert.Equal(4, plot.Points.Count);
        Assert.Equal(new Vector3(2 * Sq, -1 * Sq), plot.Points[1].transform.position);

        var point = plot.Points[1].GetComponent<PlotPointScript>();
        point.SetBezierCurve();
        Assert.True(point.setBezierCheck());
        plot.GenerateMesh();
        // The bent corner adds extra line positions beyond the four control points.
        Assert.True(plot.LR.positionCount > 4);

        point.DeletePoint();
        Assert.Equal(3, plot.Points.Count);
        plot.Points[0].GetComponent<PlotPointScript>().DeletePoint();
        Engine.RunFrame();
        // Deleting from three points removes the whole plot; Unity's overloaded == reports the
        // destroyed object as null.
        Assert.True(plot == null);
        // Skip(1) drops the Create; each point change is recorded as an Edit and the removal as
        // Delete Plot.
        Assert.Equal(new[] { "[Plot] Edit", "[Plot] Edit", "[Plot] Delete Plot" }, Actions(hub).Skip(1));
        TestScene.NoErrors();
    }

    [Fact]
    public void Dimension_BetweenTwoChambersShowsTheirDistanceInMetres()
    {
        var hub = TestScene.Start();
        Device.Execute("press Canvas/DrainsToolbar/DefaultDrainTab/DefaultRuns/FoulRun/StartButton");
        Engine.RunFrames(15);
        Click(-20 * Sq, -10 * Sq);
        Click(-7.5f * Sq, -10 * Sq);
        Device.Key(KeyCode.Return);
        Engine.RunFrames(15);
        var chambers = hub.drainageTool.dotparent.GetComponentsInChildren<ChamberProperties>();
        Assert.Equal(2, chambers.Length);

        Device.Execute("press " + Tools + "Dimension");
        Engine.RunFrame();
        Assert.True(hub.dimTool.isDimensionTool);
        // Each click is 3 and 2 units off a chamber's centre, yet the dimension ends must land
        // exactly on the centres.
        foreach (var c in chambers) Click(c.transform.position.x + 3, c.transform.position.y + 2);   // off centre: the end is the chamber's centre

        var dim = hub.dimTool.DimensionParent.GetComponentInChildren<DimensionScript>();
        Assert.Equal(chambers[0].transform.position, dim.StartPoint.position);
        Assert.Equal(chambers[1].transform.position, dim.EndPoint.position);
        float metres = Vector3.Distance(chambers[0].transform.position, chambers[1].transform.position) / Sq;
        // Metres are formatted with two decimals in the invariant culture, then m.
        Assert.Equal(metres.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "m", dim.Text.GetComponent<TMPro.TMP_InputField>().text);
        Assert.Null(hub.objectSelectManager.Selected);
        Assert.Equal("[Dimension] Create", Actions(hub).Last());

        Device.Key(KeyCode.Escape);
        Assert.False(hub.dimTool.isDimensionTool);
        Assert.False(hub.interfaceManager.IsEditing);
        Assert.False(dim.StartPoint.gameObject.activeSelf);
        TestScene.NoErrors();
    }

    [Fact]
    public void Dimension_CanvasClicksAndEndPointsMeasureSnappedPointsAndEnterDropsAStartedOne()
    {
        var hub = TestScene.Start();
        hub.tb.DimensionTool();
        Engine.RunFrame();
        Click(0.3f * Sq, 0.2f * Sq);
        // Both clicks snap to the same half-square middle, (3.6, 3.6), so no zero-length dimension
        // is made.
        Click(0.2f * Sq, 0.2f * Sq);     // the same snapped point again finishes nothing
        Click(5.4f * Sq, 0.3f * Sq);
        var first = hub.dimTool.DimensionParent.GetComponentInChildren<DimensionScript>();
        // 5.4 squares snaps to x = 75.6; 75.6 − 3.6 = 72 units, which is 5 squares, so 5.00 m,
        // laid flat at 0°.
        Assert.Equal("5.00m", first.Text.GetComponent<TMPro.TMP_InputField>().text);
        Assert.Equal(0f, first.Text.transform.eulerAngles.z, 2);

        Vector2 end = Device.ScreenPoint(first.EndPoint.gameObject);
        Device.Click(end.x, end.y);      // an end of a dimension starts the next one
        Click(5.3f * Sq, 3.3f * Sq);     // snapped to the middle of its half square, like the first end
        var dims = hub.dimTool.DimensionParent.GetComponentsInChildren<DimensionScript>();
        Assert.Equal(2, dims.Length);
        Assert.Equal(first.EndPoint.position, dims[1].StartPoint.position);
        // 3.3 squares snaps to y = 46.8; 46.8 − 3.6 = 43.2 units, which is 3 squares, so 3.00 m
        // and the label is turned 90°.
        Assert.Equal("3.00m", dims[1].Text.GetComponent<TMPro.TMP_InputField>().text);
        Assert.Equal(90f, dims[1].Text.transform.eulerAngles.z, 2);

        // This starts a third dimension with only one end; Return throws it away instead of
        // keeping it.
        Click(0, 5.5f * Sq);
        Device.Key(KeyCode.Return);
        Engine.RunFrame();
        Assert.Equal(2, hub.dimTool.DimensionParent.GetComponentsInChildren<DimensionScript>().Length);
        Assert.False(hub.interfaceManager.IsEditing);
        TestScene.NoErrors();
    }

    [Fact]
    public void Assets_BushAndTreeArePlacedByAClickAndListedByTheLegend()
    {
        var hub = TestScene.Start();
        Device.Execute("press " + Tools + "EnvironmentTools/Bush");
        Assert.True(hub.assetTool.isInCreateMode);
        Click(-10 * Sq, 10 * Sq);
        Device.Execute("press " + Tools + "EnvironmentTools/Tree");
        Click(-6 * Sq, 10 * Sq);

        // Placing an asset leaves create mode, so each asset needs its own toolbar press.
        Assert.False(hub.assetTool.isInCreateMode);
        Assert.False(hub.interfaceManager.IsEditing);
        var placed = hub.assetTool.foliageParent.Cast<Transform>().ToList();
        // Children of foliageParent keep the order in which they were placed.
        Assert.Equal(new[] { "Bush", "Tree" }, placed.Select(a => a.GetComponent<Image>().sprite.name));
        Assert.Equal(new Vector3(-6 * Sq, 10 * Sq), placed[1].position);
        Assert.True(placed[1].GetComponent<CanvasGroup>().blocksRaycasts);
        Assert.Equal(new[] { "[Asset] Create", "[Asset] Create" }, Actions(hub));

        var legend = Object.FindFirstObjectByType<LegendScript>(FindObjectsInactive.Include);
        legend.ConfigureLegend(true);
        Assert.Contains("Bush", legend.Assets);
        Assert.Contains("Tree", legend.Assets);
        TestScene.NoErrors();
    }

    [Fact]
    public void Roads_EachShapeIsPlacedInTheChosenStyleAndTurnedByQ()
    {
        var hub = TestScene.Start();
        string[] shapes = { "Straight", "T_Junction", "Bend_90", "Bend_45", "Cross_Road" };
        for (int i = 0; i < shapes.Length; i++)
        {
            // Styles cycle Def, Brick, Tar with i % 3, which matches the order of the style enum
            // cast below.
            Device.Execute("press " + Roads + "RoadStyle" + new[] { "Def", "Brick", "Tar" }[i % 3]);
            Device.Execute("press " + Roads + "Road" + shapes[i]);
            Engine.RunFrame();
            Assert.True(hub.interfaceManager.IsEditing);
            // Q turns only the third road, the Bend_90, before it is placed.
            if (i == 2) Device.Key(KeyCode.Q);
            Click(i * 8 * Sq, -12 * Sq);
            Device.Key(KeyCode.Return);
        }

        var roads = hub.roadTool.RoadParent.GetComponentsInChildren<RoadScript>();
        Assert.Equal(5, roads.Length);
        for (int i = 0; i < 5; i++)
        {
            // The shapes array is in the enum's order, so the i-th road created has shape i.
            Assert.Equal((RoadTool.RoadShape)i, roads[i].shape);
            Assert.Equal((Toolbar.RoadStyle)(i % 3), roads[i].style);
            Assert.Equal($"Road_{(RoadTool.RoadShape)i}_{(Toolbar.RoadStyle)(i % 3)}", roads[i].GetComponent<Image>().sprite.name);
            Assert.Equal(new Vector3(i * 8 * Sq, -12 * Sq), roads[i].transform.position);
        }
        Assert.Equal(45f, roads[2].transform.eulerAngles.z, 2);
        Assert.Contains("\"shape\":2", roads[2].saveRoadData());
        Assert.False(hub.interfaceManager.IsEditing);
        Assert.Equal(5, Actions(hub).Count(a => a == "[Road] Create"));
        TestScene.NoErrors();
    }

    [Fact]
    public void Road_ClickSelectsItADragMovesItThePadsResizeAndDeleteRemovesOnlyIt()
    {
        var hub = TestScene.Start();
        hub.tb.SetRoadType("Straight");
        Engine.RunFrame();
        Click(0, 0);
        Click(12 * Sq, 0);
        Device.Key(KeyCode.Return);
        var roads = hub.roadTool.RoadParent.GetComponentsInChildren<RoadScript>();

        // The 3.1 by 1 square drag snaps to (3, 1).
        Drag(new Vector3(0.5f * Sq, 0), new Vector3(3.6f * Sq, 1 * Sq));
        Assert.Equal(new Vector3(3 * Sq, 1 * Sq), roads[0].transform.position);
        Click(3 * Sq, 1 * Sq);
        Assert.True(roads[0].TransformBox.gameObject.activeSelf);

        var pad = roads[0].TransformBox.TR;
        Vector3 corner = pad.TransformPoint(pad.rect.center);
        Drag(corner, corner + new Vector3(3 * Sq, 3 * Sq));
        Vector2 size = ((RectTransform)roads[0].transform).sizeDelta;
        // 86.4 is six squares; the size must exceed it and be a multiple of half a square, 7.2.
        Assert.True(size.x > 86.4f && size.y > 86.4f, size.ToString());
        Assert.Equal(0f, size.x % (Sq / 2), 2);   // grown in half-square steps

        // Clicking the other road deselects the first, so Delete removes only the road under the
        // last click.
        Click(12 * Sq, 0);
        Assert.False(roads[0].TransformBox.gameObject.activeSelf);
        Device.Key(KeyCode.Delete);
        Assert.True(roads[1] == null);
        Assert.True(roads[0] != null);
        // Skip(2) passes over the two Create entries.
        Assert.Equal(new[] { "[Road] Move", "[Road] Resize", "[Road] Delete Road" }, Actions(hub).Skip(2));
        TestScene.NoErrors();
    }
}
