/*
 * Drives the shape, line and text-box tools through simulated input on a scene from
 * TestScene.Start, then checks the tool parents, the two selection managers and the shape editor.
 * The helpers turn world points into screen points and replay clicks, drags and keys through
 * Device. They also read the action labels out of the action manager's history, so each test can
 * assert exactly which undoable entries a gesture produced. Objects made by a helper are fetched
 * as the newest child of their tool parent, so the helpers rely on creation appending the object
 * last. Every test ends with TestScene.NoErrors.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Shapes, free lines and text boxes: the shape tools, selection, transform box, style editor and arrange.</summary>
public class ShapesTests
{
    // ------------------------------------------------------------------ helpers
    static Vector2 Screen(Vector3 world) => RectTransformUtility.WorldToScreenPoint(Camera.main, world);
    /// <summary>
    /// Converts the world point through the main camera before clicking, so tests can aim at shape
    /// positions; button 1 gives a right-click.
    /// </summary>
    static void Click(Vector3 world, int button = 0) { var p = Screen(world); Device.Click(p.x, p.y, button); }

    /// <summary>
    /// Presses at from, moves there in four equal steps and releases at to, so the drag arrives as
    /// several moves rather than one jump; from x 100 to x 200 the moves land at 125, 150, 175 and
    /// 200.
    /// </summary>
    static void Drag(Vector2 from, Vector2 to)
    {
        Device.Move(from.x, from.y);
        Device.Execute("down left");
        for (int i = 1; i <= 4; i++) Device.Move(from.x + (to.x - from.x) * i / 4, from.y + (to.y - from.y) * i / 4);
        Device.Execute("up left");
    }

    static void DragWorld(Vector3 from, Vector3 to) => Drag(Screen(from), Screen(to));
    /// <summary>
    /// Starts at the pad's own screen point and scales the offset by 1.08, so an offset of 28.8
    /// becomes about 31.1 screen units.
    /// </summary>
    static void DragPad(Transform pad, Vector3 by) => Drag(Device.ScreenPoint(pad.gameObject), Device.ScreenPoint(pad.gameObject) + (Vector2)(by * 1.08f));

    /// <summary>
    /// Reads the action manager's history member through Kit.Get and maps each entry to its label
    /// in the order the history enumerates them; the tests read the newest entry as the last one.
    /// </summary>
    static List<string> Actions(UIServiceHub hub) =>
        ((IEnumerable)Kit.Get(hub.actionManager, "history")).Cast<object>().Select(e => (string)Kit.Get(e, "label")).ToList();

    /// <summary>
    /// Passes when the two points are within 0.01 of each other, which tolerates float error that
    /// exact equality would reject.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"{expected} != {actual}");

    /// <summary>
    /// Takes the parent's last child; this throws when the parent has no children and gives null
    /// when that child has no T.
    /// </summary>
    static T Last<T>(Transform parent) where T : Component => parent.GetChild(parent.childCount - 1).GetComponent<T>();

    /// <summary>
    /// Arms the square tool, places one square with the click and presses Escape so the tool is
    /// left before the caller goes on; the newest square under SquareParent is returned.
    /// </summary>
    static ShapeScript MakeSquare(UIServiceHub hub, Vector3 at)
    {
        hub.tb.Square();
        Click(at);
        Device.Key(KeyCode.Escape);
        return Last<ShapeScript>(hub.shapeTool.SquareParent);
    }

    /// <summary>
    /// Clicks each point in order with the tool opened by Line(false) and ends the line with
    /// Return; the lone-point test shows that one point makes no line.
    /// </summary>
    static LineDrawController MakeLine(UIServiceHub hub, params Vector3[] points)
    {
        hub.tb.Line(false);
        foreach (var p in points) Click(p);
        Device.Key(KeyCode.Return);
        return Last<LineDrawController>(hub.shapeTool.LineParent);
    }

    /// <summary>
    /// Places a text box, runs two frames, types the text and confirms with Return, which records a
    /// Created and an Edit Text entry.
    /// </summary>
    static TextBoxScript MakeTextBox(UIServiceHub hub, Vector3 at, string text)
    {
        hub.tb.TextBox();
        Click(at);
        Engine.RunFrames(2);
        Device.Execute("type " + text);
        Device.Key(KeyCode.Return);
        return Last<TextBoxScript>(hub.shapeTool.TextParent);
    }

    // ------------------------------------------------------------------ jobs
    [Fact]
    public void ShapeTool_EachClickPlacesASquareOrCircleOnTheGridUntilEscape()
    {
        var hub = TestScene.Start();
        hub.tb.Square();
        Click(new Vector3(-100, 50));
        Click(new Vector3(100, 50));
        Device.Key(KeyCode.Escape);
        // The tool was left with Escape, so this click must place nothing; the count of two
        // squares below confirms it.
        Click(new Vector3(0, -150));
        hub.tb.Circle();
        Click(new Vector3(0, -150));
        Device.Key(KeyCode.Escape);

        var squares = hub.shapeTool.SquareParent.GetComponentsInChildren<ShapeScript>();
        Assert.Equal(2, squares.Length);
        // The first square sits on the grid-snapped click point, not on the raw one.
        Assert.Equal(hub.gridManager.SnapToGrid(new Vector3(-100, 50), true), squares[0].transform.position);
        Assert.StartsWith("shape-", squares[0].code);
        // Each shape gets its own code with the shape- prefix.
        Assert.NotEqual(squares[0].code, squares[1].code);
        // A later square gets a higher sorting order than an earlier one.
        Assert.True(squares[1].sortingOrder > squares[0].sortingOrder);
        Assert.Single(hub.shapeTool.CircleParent.GetComponentsInChildren<ShapeScript>());
        Assert.False(hub.shapeTool.DrawMode);
        // Only creations are recorded, one per placed shape; the click with no tool armed added no
        // entry.
        Assert.Equal(new[] { "[Shape] Created", "[Shape] Created", "[Shape] Created" }, Actions(hub));
        TestScene.NoErrors();
    }

    [Fact]
    public void LineTool_SplinePointsCloseAsALoopOnRightClickAndEnterLeavesTheTool()
    {
        var hub = TestScene.Start();
        hub.tb.Line(true);
        foreach (var p in new[] { new Vector3(-100, 0), new Vector3(0, 0), new Vector3(0, -100), new Vector3(-100, -100) }) Click(p);
        // While drawing, the preview line already spans the placed points.
        Assert.True(hub.shapeTool.previewLine.positionCount >= 2);
        // The right-click at (-50, -50) closes the loop without adding a fifth point, as the count
        // of four below shows.
        Click(new Vector3(-50, -50), 1);

        var line = Last<LineDrawController>(hub.shapeTool.LineParent);
        Assert.Null(hub.shapeTool.currentLine);
        Assert.True(line.islooped);
        Assert.Equal(4, line.Points.Count);
        Assert.All(line.Points, p => Assert.True(p.GetComponent<LinePointScript>().IsCurvePoint));
        // Curve points are sampled into many renderer positions, so four points give more than 20.
        Assert.True(line.lr.positionCount > 20);
        // Closing a line leaves the tool armed for the next one with its preview cleared; only the
        // Return below leaves drawing mode.
        Assert.True(hub.shapeTool.LineTool);
        Assert.Equal(0, hub.shapeTool.previewLine.positionCount);

        Device.Key(KeyCode.Return);
        Assert.False(hub.shapeTool.DrawMode);
        // The whole line, whatever its point count, is a single Created entry.
        Assert.Equal(new[] { "[Line] Created" }, Actions(hub));
        TestScene.NoErrors();
    }

    [Fact]
    public void TextBoxTool_PlacesOneBoxOpenForTypingWithTheTextEditor()
    {
        var hub = TestScene.Start();
        var box = MakeTextBox(hub, new Vector3(200, 100), "Hello");

        Assert.Equal("Hello", box.TextBoxField.text);
        Assert.False(hub.shapeTool.DrawMode);
        Assert.True(box.transfromScript.gameObject.activeSelf);
        Assert.True(hub.textEditor.editorPanel.activeSelf);
        Assert.Same(box.TextBoxField, hub.textEditor.currentInputField);
        var size = ((RectTransform)box.transform).sizeDelta;
        // The box width is the preferred width of the typed text plus the padding on both sides,
        // compared to two decimals.
        Assert.Equal(box.TextBoxField.textComponent.GetPreferredValues("Hello").x + 2 * box.padding.x, size.x, 2);
        // Placing and typing are recorded as two entries, with creation first.
        Assert.Equal(new[] { "[TextBox] Created", "[TextBox] Edit Text" }, Actions(hub));
        TestScene.NoErrors();
    }

    [Fact]
    public void Label_AddsASelectedTextBoxAtTheViewCentre()
    {
        var hub = TestScene.Start();
        hub.tb.Label();
        Engine.RunFrames(2);
        // No Return is pressed here; the typed text is already in the field.
        Device.Execute("type Note");

        var box = Last<TextBoxScript>(hub.shapeTool.TextParent);
        // The label is placed at the world origin rather than at a clicked point, and it becomes
        // the selected object.
        Assert.Equal(Vector3.zero, box.transform.position);
        Assert.Equal("Note", box.TextBoxField.text);
        Assert.Same(box.gameObject, hub.objectSelectManager.Selected);
        TestScene.NoErrors();
    }

    [Fact]
    public void StyleEditor_StylesLocksAndDeletesASelectedSquare()
    {
        var hub = TestScene.Start();
        var square = MakeSquare(hub, new Vector3(-200, 100));
        // Clicking the placed square selects it and opens the editor's properties panel with the
        // shape preset.
        Click(square.transform.position);
        var se = hub.ShapeEditor;
        Assert.True(se.PropertiesEditor.activeSelf);
        Assert.True(hub.styleEditor.ShapePreset.activeSelf);
        Assert.Equal("Edit Shape", se.Tab_Text.text);

        // Opens the infill colour picker through its button first, so the picked colour applies to
        // the infill.
        Device.Press("Canvas/ShapeEditor/PropertiesEditor/ShapePreset/Style_Content/shapeStylesTab/InfilColourField/InfilColourButton");
        // The colour is set, two frames run, SelectColor confirms it, and ten more frames run
        // before it is read back.
        se.ColourPicker.SetColor(Color.red);
        Engine.RunFrames(2);
        se.ColourPicker.SelectColor();
        Engine.RunFrames(10);
        se.SetOutLineThickness(3f);
        se.SetNoLine();
        se.ToggleLockPosition();

        Assert.Equal(Color.red, square.GetInfilColour());
        Assert.Equal(3f, square.GetOutlineThickness());
        Assert.False(square.IsOutLine());
        Assert.True(square.isLocked);
        // These changes produce exactly three entries labelled Edit; the test counts them and does
        // not check their order.
        Assert.Equal(3, Actions(hub).Count(a => a == "[Shape] Edit"));

        // Keeps the saved data from before the deletion to compare it with the delete entry.
        string data = square.SaveShapeData();
        se.DeleteShape();
        Engine.RunFrames(2);
        // Unity's overloaded == reports a destroyed component as null while the C# reference is
        // still set, so Assert.Null would not detect the deletion.
        Assert.True(square == null);
        Assert.False(se.PropertiesEditor.activeSelf);
        Assert.Equal("[Shape] Delete Shape", Actions(hub).Last());
        // The newest history entry's json member holds the same saved data, so the delete entry
        // carries what is needed to rebuild the square.
        Assert.Equal(data, (string)Kit.Get(((IList)Kit.Get(hub.actionManager, "history"))[Actions(hub).Count - 1], "json"));

        // No line on a line hides it as an undoable edit.
        var line = MakeLine(hub, new Vector3(0, -100), new Vector3(100, -100));
        // A click in the middle of the segment selects the line, so the editor's SetNoLine acts on
        // it.
        Click(new Vector3(50, -100));
        se.SetNoLine();
        Assert.False(line.lr.enabled);
        Assert.Equal("[Line] Edit", Actions(hub).Last());
        hub.actionManager.Undo();
        Engine.RunFrames(2);
        // After the undo and two frames, the line is read again from LineParent instead of through
        // the earlier reference.
        Assert.True(Last<LineDrawController>(hub.shapeTool.LineParent).lr.enabled);
        TestScene.NoErrors();
    }

    [Fact]
    public void Drag_MovesAShapeOnTheGridButNotOnceLocked()
    {
        var hub = TestScene.Start();
        var square = MakeSquare(hub, new Vector3(-200, 100));
        DragWorld(square.transform.position, square.transform.position + new Vector3(30, -30));
        // The drop point is passed through SnapToGrid before comparing, so the test asserts the
        // snapped position, not the raw offset.
        Assert.Equal(hub.gridManager.SnapToGrid(new Vector3(-172.8f, 72f), true), square.transform.position);
        Assert.Equal("[Shape] Move", Actions(hub).Last());
        // The pan script holds no object once the drag ends.
        Assert.Null(hub.panScript.InteractingObj);

        // Once the shape is locked, the same kind of drag leaves its position unchanged and
        // records no second Move; Assert.Single checks this over the whole history.
        square.LockShape();
        var before = square.transform.position;
        DragWorld(before, before + new Vector3(30, 30));
        Assert.Equal(before, square.transform.position);
        Assert.Single(Actions(hub), "[Shape] Move");
        TestScene.NoErrors();
    }

    [Fact]
    public void TransformBox_ScalesAndRotatesASquareAndATextBox()
    {
        var hub = TestScene.Start();
        var square = MakeSquare(hub, new Vector3(-200, 100));
        Click(square.transform.position);
        var box = square.TransformBox;
        // Drags the bottom-right pad outward; the square must grow beyond 57.6 and stay square.
        DragPad(box.BR, new Vector3(28.8f, -28.8f));
        var size = ((RectTransform)square.transform).sizeDelta;
        Assert.True(size.x > 57.6f && size.x == size.y);
        // Adding 0.01 before the modulo turns a size just under a multiple of 7.2 into a remainder
        // near zero. For example, 64.79 becomes 64.8 with remainder about 0, while the unshifted
        // remainder would be 7.19; both 0 and 0.01 round to 0.0 at one decimal.
        Assert.Equal(0f, Mathf.Repeat(size.x + 0.01f, 7.2f), 1);
        // Resizing keeps the pivot at the centre.
        Assert.Equal(new Vector2(0.5f, 0.5f), ((RectTransform)square.transform).pivot);
        Assert.Equal("[Shape] Resize", Actions(hub).Last());

        var centre = square.transform.position;
        // Takes the rotation handle's centre in world space and swings it 90 degrees about the
        // square's centre to make the drag target.
        var from = box.rotTR.TransformPoint(box.rotTR.rect.center);
        var to = centre + Quaternion.Euler(0, 0, 90) * (from - centre);
        DragWorld(from, to);
        float angle = square.transform.eulerAngles.z;
        // The turn must be positive, under 180 degrees and in steps of 5, checked with the same
        // 0.01 shift: 89.99 becomes 90, remainder 0.
        Assert.True(angle > 1f && angle < 180f);
        Assert.Equal(0f, Mathf.Repeat(angle + 0.01f, 5f), 1);

        var text = MakeTextBox(hub, new Vector3(200, 100), "Hi");
        // Dragging a text box's pad raises its font size above 14 and turns auto-sizing off,
        // recorded as a TextBox Resize.
        DragPad(text.transfromScript.BR, new Vector3(21.6f, -21.6f));
        Assert.True(text.TextBoxField.textComponent.fontSize > 14f);
        Assert.False(text.TextBoxField.textComponent.enableAutoSizing);
        Assert.Equal("[TextBox] Resize", Actions(hub).Last());
        var tr = text.transfromScript.rotTR;
        var start = tr.TransformPoint(tr.rect.center);
        // The same 90-degree swing of the rotation handle, this time about the text box's
        // position.
        DragWorld(start, text.transform.position + Quaternion.Euler(0, 0, 90) * (start - text.transform.position));
        Assert.Equal("[TextBox] Rotate", Actions(hub).Last());
        TestScene.NoErrors();
    }

    [Fact]
    public void CtrlD_DuplicatesTheSelectedShapeAndLine()
    {
        var hub = TestScene.Start();
        var square = MakeSquare(hub, new Vector3(-200, 100));
        Click(square.transform.position);
        Device.Execute("hold LeftControl");
        // Ctrl is held across the D press, so the key combination duplicates the selected square.
        Device.Key(KeyCode.D);
        var copy = Last<ShapeScript>(hub.shapeTool.SquareParent);
        Assert.NotSame(square, copy);
        Assert.NotEqual(square.code, copy.code);
        // The copy is offset by (28.8, -28.8) from the original and gets a fresh code.
        Assert.Equal(square.transform.position + new Vector3(28.8f, -28.8f), copy.transform.position);
        Assert.Equal("[Shape] Duplicate Created", Actions(hub).Last());

        // Ctrl is released before the line is drawn, so the following clicks and Return are not
        // combined with it.
        Device.Execute("release LeftControl");
        var line = MakeLine(hub, new Vector3(0, -100), new Vector3(100, -100));
        Click(new Vector3(50, -100));
        Device.Execute("hold LeftControl");
        Device.Key(KeyCode.D);
        Device.Execute("release LeftControl");
        var lineCopy = Last<LineDrawController>(hub.shapeTool.LineParent);
        Assert.NotEqual(line.code, lineCopy.code);
        // The copied line has the same two points, each parented under the copy and active, and
        // the copy becomes the selection.
        Assert.Equal(2, lineCopy.Points.Count);
        Assert.All(lineCopy.Points, p => Assert.True(p.transform.IsChildOf(lineCopy.transform) && p.activeSelf));
        Assert.Same(lineCopy.gameObject, hub.objectSelectManager.Selected);
        // A line copy is recorded with the plain Created label, unlike a shape's Duplicate
        // Created.
        Assert.Equal("[Line] Created", Actions(hub).Last());

        // An Aco's point is copied where it is (it is not moved afterwards).
        Device.Press("Canvas/DrainsToolbar/DefaultDrainTab/DefaultFeatures/Aco");
        // With the Aco tool pressed from the toolbar, places an Aco at screen (700, 300) and
        // leaves the tool with Escape.
        Device.Click(700, 300);
        Device.Key(KeyCode.Escape);
        var aco = Object.FindFirstObjectByType<AcoScript>();
        // Clicks 6 screen units to the right of the Aco's own screen point to select it.
        var at = Device.ScreenPoint(aco.gameObject) + new Vector2(6, 0);
        Device.Click(at.x, at.y);
        Device.Execute("hold LeftControl");
        Device.Key(KeyCode.D);
        Device.Execute("release LeftControl");
        // After duplication, the Aco's Point and the last child under the Aco must be at the same
        // place.
        Near(aco.Point.transform.position, aco.transform.GetChild(aco.transform.childCount - 1).position);
        TestScene.NoErrors();
    }

    [Fact]
    public void Arrange_SendingToBackOrFrontDecidesWhichOverlappingShapeTakesTheClick()
    {
        var hub = TestScene.Start();
        var bottom = MakeSquare(hub, new Vector3(-200, 100));
        Click(bottom.transform.position);
        // The duplicate is made through the select manager and lands after the original under
        // SquareParent.
        hub.objectSelectManager.DuplicateObject();
        var top = Last<ShapeScript>(hub.shapeTool.SquareParent);
        // Half of the duplicate's (28.8, -28.8) offset from the original gives a point that both
        // squares cover.
        var overlap = bottom.transform.position + new Vector3(14.4f, -14.4f);

        // Before any arranging, a click at the overlap goes to the duplicate.
        Click(overlap);
        Assert.Same(top.gameObject, hub.ShapeEditor.CurrentShape);
        // After SetArrange(3), the same click selects the original and the duplicate's transform
        // box is hidden, so 3 puts the selected shape behind.
        hub.ShapeEditor.SetArrange(3);
        Click(overlap);
        Assert.Same(bottom.gameObject, hub.ShapeEditor.CurrentShape);
        Assert.False(top.TransformBox.gameObject.activeSelf);

        // Selects the duplicate by a point (20, -20) from its own centre, away from the original,
        // before SetArrange(0) brings it back in front.
        Click(top.transform.position + new Vector3(20, -20));
        hub.ShapeEditor.SetArrange(0);
        Click(overlap);
        Assert.Same(top.gameObject, hub.ShapeEditor.CurrentShape);
        TestScene.NoErrors();
    }

    [Fact]
    public void BoxSelect_TakesTheShapesLinesAndTextBoxesInsideAndDeleteRemovesThem()
    {
        var hub = TestScene.Start();
        var square = MakeSquare(hub, new Vector3(-200, 100));
        hub.tb.Circle();
        Click(new Vector3(200, 100));
        Device.Key(KeyCode.Escape);
        var line = MakeLine(hub, new Vector3(-200, -100), new Vector3(-100, -100), new Vector3(-100, 100));
        var text = MakeTextBox(hub, new Vector3(-150, 0), "Note");
        // A click at (300, -300) ends the text editing and clears the selection before selection
        // mode starts.
        Click(new Vector3(300, -300));

        hub.selectionManager.SelectionMode();
        // The box from (-260, 160) to (0, -80) holds the square at (-200, 100), the text box at
        // (-150, 0) and the line's point at (-100, 100), but not the circle at (200, 100).
        DragWorld(new Vector3(-260, 160), new Vector3(0, -80));
        var selected = hub.selectionManager.Selected;
        // The selected objects are listed in creation order.
        Assert.Equal(new[] { square.gameObject, line.gameObject, text.gameObject }, selected);
        Assert.True(square.TransformBox.gameObject.activeSelf);
        // Only the line points inside the box are shown: point 2 at (-100, 100) is inside, while
        // point 0 at (-200, -100) lies below y -80.
        Assert.True(line.Points[2].activeSelf && !line.Points[0].activeSelf);

        Device.Key(KeyCode.Delete);
        // One Delete destroys all three selected objects and records one entry each in selection
        // order; the circle outside the box survives.
        Assert.True(square == null && line == null && text == null);
        Assert.Single(hub.shapeTool.CircleParent.GetComponentsInChildren<ShapeScript>());
        Assert.Equal(new[] { "[Shape] Delete Shape", "[Line] Delete Line", "[TextBox] Delete TextBox" }, Actions(hub).Skip(Actions(hub).Count - 3));
        TestScene.NoErrors();
    }

    [Fact]
    public void BoxSelect_DuplicateCopiesEachSelectedObjectAndClearsTheSelection()
    {
        var hub = TestScene.Start();
        var square = MakeSquare(hub, new Vector3(-200, 100));
        var line = MakeLine(hub, new Vector3(-200, -100), new Vector3(-100, -100));
        hub.selectionManager.SelectionMode();
        // This box reaches both the square and the whole two-point line.
        DragWorld(new Vector3(-260, 160), new Vector3(-50, -160));
        Assert.Equal(2, hub.selectionManager.Selected.Count);

        // Each selected object is copied once and the selection is then emptied; the entries
        // follow selection order.
        hub.selectionManager.DuplicateSelected();
        Engine.RunFrames(2);
        Assert.Equal(2, hub.shapeTool.SquareParent.childCount);
        Assert.Equal(2, hub.shapeTool.LineParent.childCount);
        Assert.Empty(hub.selectionManager.Selected);
        Assert.Equal(new[] { "[Shape] Duplicate Created", "[Line] Created" }, Actions(hub).Skip(Actions(hub).Count - 2));
        TestScene.NoErrors();
    }

    // ------------------------------------------------------------------ rules
    [Fact]
    public void Selection_OneObjectAtATimeAnEmptyClickClearsItAndAnArmedToolSelectsNothing()
    {
        var hub = TestScene.Start();
        var a = MakeSquare(hub, new Vector3(-200, 100));
        var b = MakeSquare(hub, new Vector3(-200, -100));
        var line = MakeLine(hub, new Vector3(200, -250), new Vector3(300, -250));
        Click(a.transform.position);
        Click(b.transform.position);
        // (250, -250) is the midpoint of the line's segment, so this click selects the line and
        // drops the squares' transform boxes.
        Click(new Vector3(250, -250));
        Assert.False(a.TransformBox.gameObject.activeSelf || b.TransformBox.gameObject.activeSelf);
        Assert.Equal(new[] { line.gameObject }, hub.selectionManager.Selected);
        Assert.Equal("Edit Line", hub.ShapeEditor.Tab_Text.text);

        // A click on empty ground clears both selection managers, hides the line's points and
        // closes the editor.
        Click(new Vector3(300, -300));
        Assert.Null(hub.objectSelectManager.Selected);
        Assert.Empty(hub.selectionManager.Selected);
        Assert.False(line.Points[0].activeSelf);
        Assert.False(hub.ShapeEditor.PropertiesEditor.activeSelf);

        hub.tb.Square();
        // With the square tool armed, a click on an existing square neither selects it nor adds a
        // third square.
        Click(a.transform.position);
        Assert.False(a.TransformBox.gameObject.activeSelf);
        Assert.Equal(2, hub.shapeTool.SquareParent.childCount);
        TestScene.NoErrors();
    }

    [Fact]
    public void LineTool_ALoneFirstPointIsDroppedAndTwoPointsDoNotLoop()
    {
        var hub = TestScene.Start();
        hub.tb.Line(false);
        // One point confirmed with Return makes no line at all.
        Click(new Vector3(0, 0));
        Device.Key(KeyCode.Return);
        Assert.Equal(0, hub.shapeTool.LineParent.childCount);

        hub.tb.Line(false);
        Click(new Vector3(0, 0));
        // The repeated click on the same spot is dropped, which leaves two points.
        Click(new Vector3(0, 0));
        Click(new Vector3(100, 0));
        // The right-click asks for a loop, but a two-point line stays open.
        Click(new Vector3(50, 50), 1);
        var line = Last<LineDrawController>(hub.shapeTool.LineParent);
        Assert.Equal(2, line.Points.Count);
        Assert.False(line.islooped);
        // The dropped lone-point attempt left no entry, so only this line's creation is recorded.
        Assert.Single(Actions(hub));
        TestScene.NoErrors();
    }

    [Fact]
    public void LinePoint_ACurveNeedsANeighbourOnEachSideAndDeletingDownToOnePointDeletesTheLine()
    {
        var hub = TestScene.Start();
        var line = MakeLine(hub, new Vector3(0, 0), new Vector3(100, 0), new Vector3(100, -100));
        var end = line.Points[0].GetComponent<LinePointScript>();
        var middle = line.Points[1].GetComponent<LinePointScript>();
        // Keeps the straight renderer count to show below that a curve point adds positions.
        int straight = line.lr.positionCount;

        // An end point of an open line has only one neighbour, so its curve request is refused.
        end.SetBezierCurve();
        Assert.False(end.setBezierCheck());
        Assert.False(end.IsCurvePoint);
        middle.SetBezierCurve();
        Assert.True(middle.setBezierCheck());
        Assert.True(line.lr.positionCount > straight);
        // Marking the line looped gives the end point a neighbour on each side, so the same
        // request is now accepted.
        line.islooped = true;
        end.SetBezierCurve();
        Assert.True(end.setBezierCheck());

        // Removing a point from the looped three-point line leaves two points, and a two-point
        // line cannot stay looped.
        line.Points[2].GetComponent<LinePointScript>().DeletePoint();
        Assert.Equal(2, line.Points.Count);
        Assert.False(line.islooped);
        Assert.Equal("[Line] Delete Point", Actions(hub).Last());
        // Deleting down to one point deletes the whole line, recorded as Delete Line instead of
        // Delete Point; a frame runs before the destroyed-object check.
        middle.DeletePoint();
        Engine.RunFrames(1);
        Assert.True(line == null);
        Assert.Equal("[Line] Delete Line", Actions(hub).Last());
        TestScene.NoErrors();
    }

    [Fact]
    public void Line_ALoopedBezierJoinsItsEndCurveRunsInOneCurveBetweenTheirCornerNeighbours()
    {
        var hub = TestScene.Start();
        hub.tb.Line(false);
        foreach (var p in new[] { new Vector3(-100, 50), new Vector3(0, 50), new Vector3(100, -50), new Vector3(0, -150), new Vector3(-100, -100) }) Click(p);
        Click(new Vector3(-50, -50), 1);
        var line = Last<LineDrawController>(hub.shapeTool.LineParent);
        foreach (int i in new[] { 0, 3, 4 }) line.Points[i].GetComponent<LinePointScript>().SetBezierCurve();

        // Corner 1, two points on to corner 2, then one curve from corner 2 round through 3, 4 and 0 to corner 1.
        var at = line.Points.Select(p => new Vector3(p.transform.position.x, p.transform.position.y)).ToList();
        // The point list was rebuilt with z dropped, and the closing curve comes from the same
        // LineCurveManager call with 20 segments, so the renderer must hold four leading positions
        // followed by exactly these points.
        var closing = LineCurveManager.GenerateSmoothBezierCurve(new List<Vector3> { at[2], at[3], at[4], at[0], at[1] }, 20);
        Assert.Equal(4 + closing.Count, line.lr.positionCount);
        // Renderer positions are local, so each one is moved to world space before comparing.
        for (int i = 0; i < closing.Count; i++) Near(closing[i], line.transform.TransformPoint(line.lr.GetPosition(4 + i)));

        // A loop of one curve point is that point.
        Assert.Single(LineCurveManager.ProcessCurveLogic(new List<GameObject> { new GameObject("P") }, true, false, 10, p => true));
        TestScene.NoErrors();
    }

    [Fact]
    public void Line_SegmentClickSelectsDragsMoveTheLineOrAPointAndAddModeAppendsUntilEnter()
    {
        var hub = TestScene.Start();
        var line = MakeLine(hub, new Vector3(0, 0), new Vector3(100, 0));
        // Dragging from the segment's midpoint moves the whole line, so point 0 goes from (0, 0)
        // to (0, -28.8).
        DragWorld(new Vector3(50, 0), new Vector3(50, -28.8f));
        Near(new Vector3(0, -28.8f), line.Points[0].transform.position);
        Assert.Equal("[Line] Move", Actions(hub).Last());

        // Once the line is selected, dragging an endpoint moves only that point; it ends at
        // (100.8, 28.8) rather than at the drop point, and the renderer's last position follows
        // it.
        Click(new Vector3(50, -28.8f));
        DragWorld(line.Points[1].transform.position, new Vector3(100, 28.8f));
        Near(new Vector3(100.8f, 28.8f), line.Points[1].transform.position);
        Near(new Vector3(100.8f, 28.8f), line.transform.TransformPoint(line.lr.GetPosition(line.lr.positionCount - 1)));
        Assert.Equal("[Line] Move Point", Actions(hub).Last());

        // The segment now runs from (0, -28.8) to (100.8, 28.8), so its midpoint near (50.4, 0) is
        // hit by this click, which selects the line before AddPoint.
        Click(new Vector3(50, 0));
        hub.ShapeEditor.AddPoint();
        Click(new Vector3(200, 0));
        Click(new Vector3(200, -100));
        // Return ends add mode, so the later click at (300, -100) adds nothing: 2 + 2 gives 4
        // points and two Add Point entries.
        Device.Key(KeyCode.Return);
        Click(new Vector3(300, -100));
        Assert.Equal(4, line.Points.Count);
        Assert.False(line.addMode);
        Assert.Equal(2, Actions(hub).Count(a => a == "[Line] Add Point"));
        TestScene.NoErrors();
    }
}
