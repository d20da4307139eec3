/*
 * Drives a fresh scene through simulated pointer input and view buttons, then checks the pan
 * script's zoom, the main camera and the drawing's transform. The max-zoom check shows the
 * orthographic size is half the zoom.
 */
using UnityEngine;
using Xunit;

public class CanvasTests
{
    /// <summary>
    /// Hierarchy path prefix of the view buttons, to which each test appends a button name for
    /// Device.Press.
    /// </summary>
    const string View = "Canvas/UserInterface/ActionBar/ViewControls/";

    [Fact]
    public void Canvas_WheelZoomsAboutThePointerAndDraggingEmptyCanvasPansTheDrawing()
    {
        var hub = TestScene.Start();
        var drawing = hub.panScript.transform;
        Device.Move(1200, 700);
        // The point under the pointer in drawing space; zooming about the pointer must keep it
        // within 0.01 of where it was.
        Vector3 under = drawing.InverseTransformPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition));

        Device.Execute("scroll 2");
        Assert.Equal(405f, Camera.main.orthographicSize, 2);
        Vector3 after = drawing.InverseTransformPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition));
        Assert.True(Vector3.Distance(under, after) < 0.01f);

        Vector3 before = drawing.position;
        Device.Execute("down left");
        Device.Move(1300, 600);
        Device.Execute("up left");
        // The drag moves +100, -100 pixels. At size 405 the 1080-pixel view spans 810 units, so
        // 0.75 units per pixel gives the 75, -75 shift.
        TestWorld.Near(before + new Vector3(75, -75, 0), drawing.position);
        Assert.False(hub.panScript.isPanning);

        Device.Press(View + "CenterCam");
        TestWorld.Near(Vector3.zero, drawing.position);
        TestScene.NoErrors();
    }

    [Fact]
    public void Canvas_ZoomStaysWithinItsLimitsAndTheButtonsStepIt()
    {
        var hub = TestScene.Start();
        var pan = hub.panScript;
        Device.Press(View + "ZoomIn");
        // Each button press steps the zoom by exactly 1 from its starting 1000.
        Assert.Equal(999f, pan.CurrentZoom);
        Device.Press(View + "ZoomOut");
        Device.Press(View + "ZoomOut");
        Assert.Equal(1001f, pan.CurrentZoom);

        Device.Move(960, 540);
        Device.Execute("scroll 80");
        // Scrolling far either way stops at the limit, and SetZoom clamps a negative value the
        // same way.
        Assert.Equal(pan.minZoom, pan.CurrentZoom);
        Device.Execute("scroll -200");
        Assert.Equal(pan.maxZoom, pan.CurrentZoom);
        Assert.Equal(pan.maxZoom / 2, Camera.main.orthographicSize);
        pan.SetZoom(-5);
        Assert.Equal(pan.minZoom, pan.CurrentZoom);
    }

    [Fact]
    public void Grid_SnapsToGridLinesOrToSquareMiddlesRelativeToThePannedDrawing()
    {
        var hub = TestScene.Start();
        var grid = hub.gridManager;
        // Default mode snaps each axis to a multiple of 7.2 and drops z: 12 becomes 14.4 and -5
        // becomes -7.2.
        TestWorld.Near(new Vector3(14.4f, -7.2f, 0), grid.SnapToGrid(new Vector3(12f, -5f, 3f), true));
        TestWorld.Near(new Vector3(14.4f, 0f, 0), grid.SnapToGrid(new Vector3(12f, -5f, 0), false));
        grid.SnapToSquareMode();
        // Square mode snaps to square middles at 3.6 plus multiples of 7.2: 12 becomes 10.8 and -5
        // becomes -3.6.
        TestWorld.Near(new Vector3(10.8f, -3.6f, 0), grid.SnapToGrid(new Vector3(12f, -5f, 0), true));
        grid.DefaultSnapMode();

        hub.panScript.transform.position = new Vector3(3, 0, 0);
        // Snapping works in drawing space: 15 - 3 = 12 snaps to 14.4, and adding back 3 gives
        // 17.4.
        TestWorld.Near(new Vector3(17.4f, -7.2f, 0), grid.SnapToGrid(new Vector3(15f, -5f, 0), true));

        // a tool's cursor follows the mouse on the snapped point
        Device.Press("Canvas/UserInterface/LeftStrip/ToolsUI/Square");
        Device.Move(1003, 517);
        TestWorld.Near(grid.GetMouseWorldPos(false), hub.cursor.worldCursor.position);
        Assert.True(hub.cursor.worldCursor.gameObject.activeSelf);

        Device.Press(View + "GridToggle");
        Assert.False(grid.gridVisual.activeSelf);
        TestScene.NoErrors();
    }

    [Fact]
    public void ZoomTool_ABoxZoomsToItAndARightClickResets()
    {
        var hub = TestScene.Start();
        Device.Press("Canvas/UserInterface/ActionBar/Selection/SelectionPanel/ZoomMode");
        Device.Move(700, 400);
        Device.Execute("down left");
        Device.Move(800, 450);
        Device.Move(860, 500);
        Device.Execute("up left");
        // The box is 160 pixels wide. At zoom 1000 each pixel is 1000/1080 units, so its width is
        // 148.1 units; dividing by the 16:9 aspect gives a zoom of about 83.3.
        Assert.Equal(160 * (1000f / 1080f) / (16f / 9f), hub.panScript.CurrentZoom, 1);
        Assert.False(hub.panScript.zoomSelect.activeSelf);

        Device.Click(900, 500, 1);
        Assert.Equal(1000f, hub.panScript.CurrentZoom);
        TestWorld.Near(Vector3.zero, hub.panScript.transform.position);
        TestScene.NoErrors();
    }
}
