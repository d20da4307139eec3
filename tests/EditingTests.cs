/*
 * Exercises editing through the live scene with simulated clicks, keys, typing and presses on
 * hierarchy paths, each test starting from a fresh three-chamber Foul run. Assertions read back
 * the chamber, pipe, label, picker and text editor components. Undo history is counted by
 * subscribing to actionManager.OnHistoryChanged, so each expected count covers only entries added
 * after that subscription. Frames are run after deletes and swaps because Unity destroys objects
 * only at the end of a frame. Destroyed components are checked with == null, which Unity overloads
 * to treat them as null, rather than with Assert.Null on the reference.
 */
using System.Linq;
using DrainPlan;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestScene;

/// <summary>
/// Editing what is drawn: chambers and pipes selected, dragged, deleted and edited in their
/// properties panels; pipe and chamber labels; the colour picker and the text editor.
/// A Foul run MH1 (800, 500) - MH2 (1000, 500) - MH3 (1000, 700) in screen pixels.
/// </summary>
public class EditingTests
{
    /// <summary>
    /// Hierarchy path prefixes for the chamber panel, the pipe panel and the colour picker;
    /// Device.Press takes a prefix plus a child path.
    /// </summary>
    const string Chambers = "Canvas/ChamberPropertiesManager/ChamberPropertiesUI/";
    const string Pipes = "Canvas/LinePropertiesManager/LineProperiesUI/";
    const string Picker = "Canvas/ColorSelector/";

    /// <summary>
    /// With these pixel positions, clicks at (1000, 500) and (1000, 700) land on MH2 and MH3.
    /// </summary>
    static UIServiceHub StartRun() => TestScene.StartRun((800, 500), (1000, 500), (1000, 700));

    /// <summary>
    /// GameObject.Find returns null for a missing object, so this helper is only used on chambers
    /// the test expects to exist.
    /// </summary>
    static ChamberProperties Chamber(string name) => GameObject.Find(name).GetComponent<ChamberProperties>();

    // ------------------------------------------------------------------ chamber

    [Fact]
    public void Chamber_ClickSelectsIntoThePanelBesideIt_CanvasOrReturnDeselects()
    {
        var hub = StartRun();
        var mh2 = Chamber("MH2");
        var panel = hub.chamberPropertiesManager;

        // A click on MH2's pixel position selects it and opens the panel on it.
        Click(1000, 500);
        Assert.True(mh2.isSelected);
        Assert.True(panel.ChamberPropertiesUI.activeSelf);
        Assert.Same(mh2, panel.CurrentChamber);
        Assert.True(Device.ScreenPoint(panel.ChamberPropertiesUI).x > 1100);   // to the right of the chamber
        Assert.Equal("MH2", panel.ReferenceField.placeholder.GetComponent<TMP_Text>().text);
        Assert.True(mh2.selectedBox.gameObject.activeSelf);
        Assert.Equal(mh2.ChamberSelectedColor, mh2.chamberButton.colors.normalColor);

        mh2.SaveChamberData();   // saved while selected, then again unselected: no highlight comes back
        // (1400, 900) is empty canvas well away from the run; clicking it is how these tests
        // deselect.
        Click(1400, 900);
        Assert.False(mh2.isSelected);
        Assert.False(panel.ChamberPropertiesUI.activeSelf);
        mh2.SaveChamberData();
        Assert.Equal(mh2.chamberColor, mh2.chamberButton.colors.normalColor);

        Click(1000, 500);
        Device.Press(Chambers + "ChamberColorButton");   // the highlight gives way to the colour: Return deselects
        Device.Key(KeyCode.Return);
        Assert.False(mh2.isSelected);
        Assert.False(panel.ChamberPropertiesUI.activeSelf);
        Assert.False(panel.colorSelector.gameObject.activeSelf);
        TestScene.NoErrors();
    }

    [Fact]
    public void Chamber_DeleteKeyDeletesOnlyTheSelectedOne_PanelDeleteToo()
    {
        var hub = StartRun();
        // The Aco is placed by the click at (700, 300) after three frames, and is then found by
        // type as the only AcoScript.
        Device.Press("Canvas/DrainsToolbar/DefaultDrainTab/Options/CreateLine/CreateLineToggle_D");
        Device.Press("Canvas/DrainsToolbar/DefaultDrainTab/DefaultFeatures/Aco");
        Engine.RunFrames(3);
        Click(700, 300);
        var aco = Object.FindFirstObjectByType<AcoScript>();

        Click(1000, 700);
        // The click lands 6 pixels right of the Aco's screen point, the same offset used below to
        // click an Aco's channel.
        Vector2 at = Device.ScreenPoint(aco.gameObject) + new Vector2(6, 0);
        Click(at.x, at.y);   // the Aco: the selection moves to it
        Device.Key(KeyCode.Delete);
        Engine.RunFrames(2);
        // Destroy takes effect at the end of a frame, hence the frames before this check.
        Assert.True(aco == null);
        // MH3, selected before the Aco, survives: Delete acts only on the current selection.
        Assert.NotNull(GameObject.Find("MH3"));

        Click(1000, 500);
        Device.Press(Chambers + "DeleteButton");
        Engine.RunFrames(2);
        Assert.Null(GameObject.Find("MH2"));
        // MH2 was an end of both pipes in the run, so deleting it leaves no lineController under
        // lineparent.
        Assert.Empty(hub.drainageTool.lineparent.GetComponentsInChildren<lineController>());
        Assert.False(hub.chamberPropertiesManager.ChamberPropertiesUI.activeSelf);
        hub.actionManager.Undo();   // the panel's delete is undone like the key's
        Assert.NotNull(GameObject.Find("MH2"));

        // MH3 is added as a third dot on MH1's line. Its code is kept so the restored pipe can be
        // found after MH1 is deleted and undone.
        var through = Chamber("MH1").line;   // a pipe through three chambers, as an opened drawing builds it
        through.AddDotToLine(Chamber("MH3"));
        string code = through.code;
        Click(800, 500);
        Device.Key(KeyCode.Delete);
        Engine.RunFrames(2);
        hub.actionManager.Undo();
        // Undo must restore the pipe whole, under the same code and with all three dots.
        Assert.Contains(hub.drainageTool.lineparent.GetComponentsInChildren<lineController>(), l => l.code == code && l.dots.Count == 3);
        TestScene.NoErrors();
    }

    [Fact]
    public void Chamber_RefAndILTypedInThePanelWithTabShowOnThePlanLabel_OneRowPerLine()
    {
        var hub = StartRun();
        var mh2 = Chamber("MH2");
        var label = mh2.textProperties;
        var rows = (RectTransform)label.transform;
        int recorded = 0;
        // From here on, each committed field adds one entry.
        hub.actionManager.OnHistoryChanged += () => recorded++;

        Click(1000, 500);
        Device.Wait(0.2f);   // the panel focuses its Ref field
        Assert.True(hub.chamberPropertiesManager.ReferenceField.isFocused);
        Device.Execute("type A1");
        // Tab moves focus from Ref to IL within the panel; the frames let the focus change settle.
        Device.Key(KeyCode.Tab);
        Engine.RunFrames(2);
        Assert.True(hub.chamberPropertiesManager.ILField.isFocused);
        Device.Execute("type 12.50");
        Device.Key(KeyCode.Return);
        // Return commits IL. Ref was committed when Tab left it, which gives two entries.
        Engine.RunFrames(3);

        Assert.Equal("A1", label.RefInputField.text);
        Assert.Equal("12.50", label.ILInputField.text);
        Assert.Equal(2, recorded);
        // The label shows one row per filled field, so with Ref and IL set its height is two Ref
        // rows.
        Assert.Equal(2 * ((RectTransform)label.RefInputField.transform).rect.height, rows.rect.height, 2);
        // The label also widens to fit the IL text.
        Assert.True(rows.rect.width > label.ILInputField.textComponent.preferredWidth);
        Assert.True(label.gameObject.activeInHierarchy);   // kept on the plan: it has text

        Click(1000, 700);   // on MH3's own label: Tab goes to the IL row
        var mh3 = Chamber("MH3").textProperties;
        Vector2 at = Device.ScreenPoint(mh3.RefInputField.gameObject);
        // The click goes straight onto MH3's Ref field on the plan, not into the panel.
        Click(at.x, at.y);
        Device.Execute("type B2");
        Device.Key(KeyCode.Tab);
        Engine.RunFrames(3);
        Assert.True(mh3.ILInputField.isFocused);
        Device.Execute("type 9");
        // Clicking empty canvas commits the IL, bringing the total to four entries.
        Click(1400, 900);
        Assert.Equal("B2", mh3.RefInputField.text);
        Assert.Equal("9", mh3.ILInputField.text);
        Assert.Equal(4, recorded);
        TestScene.NoErrors();
    }

    [Fact]
    public void Chamber_ColourPickedInThePanelShowsLiveAndStaysAfterDeselect()
    {
        var hub = StartRun();
        var mh2 = Chamber("MH2");
        var picker = hub.chamberPropertiesManager.colorSelector;
        Click(1000, 500);

        Device.Press(Chambers + "ChamberColorButton");
        Assert.True(picker.gameObject.activeSelf);
        // A fresh chamber's picker opens on black.
        Assert.Equal(Color.black, picker.selectedCol);
        Device.Press(Picker + "presetModeUI/presetColorsParent/Preset4");   // red
        Engine.RunFrames(2);
        // The pick applies at once to the chamber button and to the panel's swatch, before Done is
        // pressed.
        Assert.Equal(Color.red, mh2.chamberButton.colors.normalColor);
        Assert.Equal(Color.red, ((Image)hub.chamberPropertiesManager.ChamberColorButton.targetGraphic).color);
        Device.Press(Picker + "DoneButton");
        Assert.False(picker.gameObject.activeSelf);

        Click(1400, 900);
        // The pick is stored as chamberColor, so deselecting keeps it rather than a highlight
        // colour.
        Assert.Equal(Color.red, mh2.chamberColor);
        Assert.Equal(Color.red, mh2.chamberButton.colors.normalColor);
        TestScene.NoErrors();
    }

    [Fact]
    public void Chamber_EditStyleByCategoryAndVariant_ApplyRecordsOnce_CancelRestores()
    {
        var hub = StartRun();
        var mh2 = Chamber("MH2");
        var cpm = hub.chamberPropertiesManager;
        int recorded = 0;
        // Counting starts before the style panel opens, so previews would show up here if they
        // were recorded.
        hub.actionManager.OnHistoryChanged += () => recorded++;
        Click(1000, 500);

        Device.Press(Chambers + "StyleRow/editStyleBttn");
        Assert.True(cpm.stylePanel.activeSelf);
        // A default chamber opens its style panel under Manholes.
        Assert.Equal("Manholes", cpm.CategoryLabel.text);
        Device.Press(Chambers + "stylePanel/CategoryDropdown");
        // Category1 shows only the inspection chamber variants.
        Device.Press(Chambers + "stylePanel/CategoryDropdown/DropDown/Category1");
        Assert.True(cpm.InspectionChamberStyleOptions.activeSelf);
        Assert.False(cpm.ManholeStyleOptions.activeSelf);
        Device.Press(Chambers + "stylePanel/InspectionChamberStyleOptions/IC_Square");
        // IC_Square first gives the filled variant, with its sprite and the library's size for
        // that style.
        Assert.Equal(DrainStyle.IC_Square_Filled, mh2.drainStyle);
        Assert.Equal("IC_Square_Filled", mh2.ChamberImage.sprite.name);
        Assert.Equal(SceneBuilder.Library.GetStyle(DrainStyle.IC_Square_Filled).styleSizeMM, mh2.chamberSize);
        // The outline variant is drawn by shapeRenderer, with the sprite image hidden.
        Device.Press(Chambers + "stylePanel/InspectionChamberStyleOptions/IC_OutlineButton");
        Assert.Equal(DrainStyle.IC_Square_Outline, mh2.drainStyle);
        Assert.True(mh2.shapeRenderer.gameObject.activeSelf);
        Assert.False(mh2.ChamberImage.gameObject.activeSelf);
        // Previews add no entries; Apply records the session as a single entry and closes the
        // panel.
        Assert.Equal(0, recorded);
        Device.Press(Chambers + "stylePanel/ApplyStyleButton");
        Assert.False(cpm.stylePanel.activeSelf);
        Assert.Equal("IC Square Outline", cpm.styleTextPreview.text);
        Assert.Equal(1, recorded);

        Device.Press(Chambers + "ChamberColorButton");
        Device.Press(Picker + "presetModeUI/presetColorsParent/Preset4");
        Device.Press(Picker + "DoneButton");
        Device.Press(Chambers + "StyleRow/editStyleBttn");   // opening keeps the colour
        Assert.Equal(Color.red, mh2.chamberColor);
        // Reopening starts on the category of the current style.
        Assert.Equal("Inspection Chambers", cpm.CategoryLabel.text);
        string size = cpm.SizeField.text;
        Device.Press(Chambers + "stylePanel/InspectionChamberStyleOptions/IC_Rect");
        Assert.Equal(DrainStyle.IC_Rect_Outline, mh2.drainStyle);
        // IC_Rect changes the size text. Cancel then restores the style, size text and preview,
        // keeps the colour set outside the session, and records nothing.
        Assert.NotEqual(size, cpm.SizeField.text);
        Device.Press(Chambers + "stylePanel/CancelStyleButton");
        Assert.Equal(DrainStyle.IC_Square_Outline, mh2.drainStyle);
        Assert.Equal(size, cpm.SizeField.text);
        Assert.Equal("IC Square Outline", cpm.styleTextPreview.text);
        Assert.Equal(Color.red, mh2.chamberColor);
        Assert.Equal(1, recorded);
        // R is the right-hand scale handle of the chamber's selection box.
        Vector2 r = Device.ScreenPoint(mh2.selectedBox.GetComponent<TransformBoxHandler>().R.gameObject);
        Drag(r.x, r.y, r.x + 40, r.y);   // an edit after the cancel is recorded
        Assert.Equal(2, recorded);
        TestScene.NoErrors();
    }

    [Fact]
    public void Chamber_StyleIntoAndOutOfAnAcoSwapsTheNodeKeepingCodeRefAndPipes()
    {
        var hub = StartRun();
        var cpm = hub.chamberPropertiesManager;
        var mh2 = Chamber("MH2");
        string code = mh2.code;
        var pipes = mh2.LineControllers.ToArray();
        Click(1000, 500);
        // The Ref is set straight on the field so it can be checked on the replacement node.
        cpm.ReferenceField.text = "A1";

        Device.Press(Chambers + "StyleRow/editStyleBttn");
        int recorded = 0;
        hub.actionManager.OnHistoryChanged += () => recorded++;
        // Category 2 holds the features. Picking Aco replaces MH2's object outright instead of
        // restyling it.
        cpm.OnCategorySelected(2);
        Device.Press(Chambers + "stylePanel/FeaturesStyleOptions/Aco");
        Engine.RunFrames(2);
        // The replacement node becomes the panel's CurrentChamber, even though the panel closes.
        var point = cpm.CurrentChamber;
        Assert.True(mh2 == null);
        Assert.Equal("Aco", point.tag);
        Assert.NotNull(point.GetComponentInParent<AcoScript>());
        // The new node keeps MH2's code and Ref, and each pipe that ended at MH2 now has it among
        // its dots.
        Assert.Equal(code, point.code);
        Assert.Equal("A1", point.ReferenceInputField.text);
        Assert.All(pipes, p => Assert.Contains(point, p.dots));
        // The whole swap is a single history entry.
        Assert.Equal(1, recorded);
        Assert.False(cpm.ChamberPropertiesUI.activeSelf);   // closed with the old chamber

        Vector2 at = Device.ScreenPoint(point.transform.parent.gameObject) + new Vector2(6, 0);
        Click(at.x, at.y);   // the channel: its point's panel opens
        Assert.Same(point, cpm.CurrentChamber);
        Device.Press(Chambers + "StyleRow/editStyleBttn");
        Device.Press(Chambers + "stylePanel/CategoryDropdown");
        Device.Press(Chambers + "stylePanel/CategoryDropdown/DropDown/Category0");
        // A manhole style swaps the Aco node back into a plain chamber tagged Chamber. No
        // AcoScript remains, and the code and pipes are kept again.
        Device.Press(Chambers + "stylePanel/ManholeStyleOptions/MH_Circle");
        Engine.RunFrames(2);
        var back = cpm.CurrentChamber;
        Assert.True(point == null);
        Assert.Equal(DrainStyle.MH_Circle_Filled, back.drainStyle);
        Assert.Equal("Chamber", back.tag);
        Assert.Null(back.GetComponentInParent<AcoScript>());
        Assert.Empty(Object.FindObjectsByType<AcoScript>(FindObjectsSortMode.None));
        Assert.Equal(code, back.code);
        Assert.All(pipes, p => Assert.Contains(back, p.dots));
        Assert.Equal(2, recorded);

        Click(1000, 500);   // into an ACO once more, then the session is cancelled: a plain chamber again
        Device.Press(Chambers + "StyleRow/editStyleBttn");
        cpm.OnCategorySelected(2);
        Device.Press(Chambers + "stylePanel/FeaturesStyleOptions/Aco");
        Engine.RunFrames(2);
        // ExitEditStyle cancels the session, so the swap made inside it is reversed.
        cpm.ExitEditStyle();
        Engine.RunFrames(2);
        var plain = cpm.CurrentChamber;
        Assert.Equal(DrainStyle.MH_Circle_Filled, plain.drainStyle);
        Assert.Equal("Chamber", plain.tag);
        Assert.Empty(Object.FindObjectsByType<AcoScript>(FindObjectsSortMode.None));
        Assert.All(pipes, p => Assert.Contains(plain, p.dots));
        TestScene.NoErrors();
    }

    [Fact]
    public void Chamber_ExactSizeAndSewerTypeFromThePanel_AnEmptySizeKeepsThatSide()
    {
        var hub = StartRun();
        var cpm = hub.chamberPropertiesManager;
        var mh2 = Chamber("MH2");
        Click(1000, 500);

        Device.Press(Chambers + "sizeFieldInputBtn");
        Assert.True(cpm.sizeFieldPanel.activeSelf);
        // The length box opens on the current length of 1200 mm.
        Assert.Equal("1200mm", cpm.lengthInput.text);
        cpm.lengthInput.text = "1500";
        cpm.widthInput.text = "900";
        Device.Press(Chambers + "sizeFieldPanel/SetSizeButton");
        Assert.False(cpm.sizeFieldPanel.activeSelf);
        Assert.Equal(new Vector2(1500, 900), mh2.chamberSize);
        // The rect scaled to world space gives 14.4 units per metre: 1.5 × 14.4 = 21.6 and 0.9 ×
        // 14.4 = 12.96.
        TestWorld.Near(new Vector2(1.5f, 0.9f) * 14.4f, Vector2.Scale(((RectTransform)mh2.transform).rect.size, mh2.transform.lossyScale));
        // The length of 1500 shows in metres, while the width of 900 stays in millimetres.
        Assert.Equal("1.5 m × 900 mm", cpm.SizeField.text);

        Device.Press(Chambers + "sizeFieldInputBtn");
        // An empty width and a non-numeric length submitted with Return both leave the size as it
        // was.
        cpm.widthInput.text = "";
        cpm.lengthInput.text = "abc";
        Device.Key(KeyCode.Return);
        Assert.Equal(new Vector2(1500, 900), mh2.chamberSize);

        Device.Press(Chambers + "nextButton");
        // nextButton steps the sewer type forward, and the dropdown outline takes the Storm
        // preset's line colour.
        Assert.Equal(SewerType.Storm, mh2.sewerType);
        Assert.Contains("Storm", cpm.sewerTypeLabel.text);
        Assert.Equal(hub.drainToolbar.stormPreset.lineConfig.lineColor, cpm.sewerTypeDDOutline.effectColor);
        Device.Press(Chambers + "prevButton");
        // Two steps back from Storm land on Custom3.
        Device.Press(Chambers + "prevButton");
        Assert.Equal(SewerType.Custom3, mh2.sewerType);
        TestScene.NoErrors();
    }

    [Fact]
    public void Chamber_TransformBoxResizesAndRotatesIt_TheLabelStaysUpright()
    {
        var hub = StartRun();
        var mh2 = Chamber("MH2");
        int recorded = 0;
        hub.actionManager.OnHistoryChanged += () => recorded++;
        Click(1000, 500);
        var box = mh2.selectedBox.GetComponent<TransformBoxHandler>();
        Assert.True(box.scalePointsParent.gameObject.activeSelf);

        Vector2 r = Device.ScreenPoint(box.R.gameObject);
        Drag(r.x, r.y, r.x + 40, r.y);
        Assert.True(mh2.chamberSize.x > 1200 + 1000);   // grid steps of half a square
        Assert.Equal(1200, mh2.chamberSize.y);
        // Resizing keeps the pivot at the centre, and the drag adds one entry.
        Assert.Equal(new Vector2(0.5f, 0.5f), ((RectTransform)mh2.transform).pivot);
        Assert.Equal(1, recorded);

        // The top-right rotate handle is dragged to a point 30 and 40 pixels off the chamber's
        // centre.
        Vector2 corner = Device.ScreenPoint(box.rotTR.gameObject);
        Vector2 centre = Device.ScreenPoint(mh2.gameObject);
        Drag(corner.x, corner.y, centre.x - 30, centre.y + 40);
        float angle = mh2.transform.eulerAngles.z;
        // The angle falls on a 5-degree step; the bounds only check that the chamber turned.
        Assert.True(angle > 20 && angle < 120 && angle % 5 < 0.01f, angle.ToString());
        // The Ref text stays at 0 degrees in world space while the chamber turns.
        Assert.Equal(0f, mh2.ReferenceText.transform.eulerAngles.z, 2);
        TestWorld.Near(centre, Device.ScreenPoint(mh2.gameObject), 0.5f);   // turned in place
        Assert.Equal(2, recorded);
        Engine.RunFrames(10);
        Assert.All(mh2.LineControllers, l => Assert.True(l.arrowlinerenderer.gameObject.activeSelf));   // its pipes' arrows come back

        mh2.drainStyle = DrainStyle.SVP;   // a symbol keeps its size: no scale pads
        Click(1400, 900);
        Click(centre.x, centre.y);
        Assert.False(box.scalePointsParent.gameObject.activeSelf);
        TestScene.NoErrors();
    }

    /// <summary>A Storm run from (1000, 300) combined into MH2 with Shift: its joint is a hidden node inside MH2.</summary>
    static ChamberProperties CombineIntoMH2(UIServiceHub hub)
    {
        Device.Press("Canvas/DrainsToolbar/DefaultDrainTab/DefaultRuns/StormRun/StartButton");
        Engine.RunFrames(3);
        Click(1000, 300);
        Device.Execute("hold LeftShift");
        Click(1004, 496);
        Device.Execute("release LeftShift");
        // Return ends the Storm run after the Shift-click 4 pixels off MH2's centre.
        Device.Key(KeyCode.Return);
        Engine.RunFrames(5);
        // The joint is taken as the last ChamberProperties under dotparent, which relies on the
        // newest node being last in the hierarchy.
        return hub.drainageTool.dotparent.GetComponentsInChildren<ChamberProperties>().Last();
    }

    [Fact]
    public void Chamber_HoverHintsAndDragCarryItsNestedNodes()
    {
        var hub = StartRun();
        var mh2 = Chamber("MH2");
        var joint = CombineIntoMH2(hub);
        Assert.True(joint.isCombineNode);
        // The joint's offset from MH2 is kept to check that a drag of MH2 carries the joint with
        // it.
        Vector3 offset = joint.transform.position - mh2.transform.position;

        // Moving away first makes the move onto MH2 a fresh entry, so its hover flag and help
        // texts get set.
        Device.Move(700, 300);
        Device.Move(1000, 500);
        Engine.RunFrames(3);
        Assert.Equal(new[] { "Select / Move", "Properties" }, HelpTexts(hub));
        Assert.True(mh2.ChamberHovering);
        Device.Move(700, 300);
        Engine.RunFrames(2);
        Assert.False(mh2.ChamberHovering);

        Drag(1000, 500, 1000, 440);
        // The drag moved MH2, and the joint kept the same offset from it.
        Assert.True(mh2.transform.position.y < -36 - 40);
        TestWorld.Near(mh2.transform.position + offset, joint.transform.position);

        Click(800, 500);
        Device.Move(1000, 700);   // passing over another chamber
        Engine.RunFrames(3);
        Device.Press(Chambers + "AddBranchButton");
        Device.Wait(0.2f);
        // AddBranchButton starts from the panel's chamber, MH1, and not from MH3, which was
        // hovered last.
        Assert.Same(Chamber("MH1"), hub.drainageTool.previousNode);   // the panel's chamber
        TestScene.NoErrors();
    }

    [Fact]
    public void Chamber_ConnectionPointsAreListedDraggedInsideStartAPipeAndDelete()
    {
        var hub = StartRun();
        var cpm = hub.chamberPropertiesManager;
        var mh2 = Chamber("MH2");
        var joint = CombineIntoMH2(hub);
        Click(1000, 500);

        Device.Press(Chambers + "editConnectionsButton");
        Assert.Equal(SelectionManager.Mode.editConnections, hub.selectionManager.currentMode);
        Assert.True(cpm.connectionsPanel.activeSelf);
        // Entering connection editing zooms onto the chamber, far below the default zoom of 1000.
        Assert.True(hub.panScript.CurrentZoom < 100);   // zoomed onto the chamber
        var labels = cpm.connectionsPanel.GetComponentsInChildren<ConnectionLabel>();
        // One label lists the main connection and one lists each nested node.
        Assert.Equal(new[] { "Main", "Node1" }, labels.Select(l => l.nameText.text));

        Vector2 at = Device.ScreenPoint(joint.gameObject);
        Drag(at.x, at.y, at.x + 300, at.y);   // held inside the chamber
        Vector3 local = mh2.transform.InverseTransformPoint(joint.transform.position);
        // The drag went 300 pixels right, but the joint stops on the chamber's right edge in local
        // space.
        Assert.Equal(((RectTransform)mh2.transform).rect.xMax, local.x, 1);

        // The main connection's new-line button starts a branch from MH2; Escape then cancels it.
        Device.Press(Chambers + "connectionsPanel/mainConnectionParent/ConnectionLabel(Clone)/newLineButton");
        Assert.True(hub.drainageTool.Branch);
        Assert.Same(mh2, hub.drainageTool.previousNode);
        Device.Key(KeyCode.Escape);

        // Deleting first asks for confirmation naming the connection; only the confirm button
        // destroys the joint and its label.
        labels[1].deleteConnection();
        Assert.True(cpm.deleteConnectionCheckUI.activeSelf);
        Assert.Equal("Node1", cpm.connectionNameLabel.text);
        Device.Press(Chambers + "deleteConnectionCheckUI/DeleteConnectionButton");
        Engine.RunFrames(2);
        Assert.True(joint == null);
        Assert.True(labels[1] == null);

        Device.Press(Chambers + "connectionsPanel/DoneButton");
        Assert.Equal(SelectionManager.Mode.Select, hub.selectionManager.currentMode);
        // Done returns to Select mode and restores the zoom to 1000.
        Assert.Equal(1000f, hub.panScript.CurrentZoom);
        TestScene.NoErrors();
    }

    // ------------------------------------------------------------------ pipe

    static lineController Pipe(UIServiceHub hub) => hub.drainageTool.lineparent.GetComponentsInChildren<lineController>()[1];   // MH2 - MH3

    /// <summary>
    /// Texts of the non-null help entries, in order, each read from its child TMP_Text.
    /// </summary>
    static string[] HelpTexts(UIServiceHub hub) =>
        hub.helpText.HelpTexts.Where(h => h != null).Select(h => h.GetComponentInChildren<TMP_Text>().text).ToArray();

    [Fact]
    public void Pipe_HoverThenClickOpensItsPanel_TabWalksSizeMaterialLength_EachPartRecorded()
    {
        var hub = StartRun();
        var lpm = hub.linePropertiesManager;
        var pipe = Pipe(hub);
        var reference = pipe.AddOverlaysScript.reference;
        int recorded = 0;
        hub.actionManager.OnHistoryChanged += () => recorded++;

        // (1000, 620) lies on the MH2 - MH3 pipe, between its ends at y 500 and 700. Hovering
        // there flags an overlay hover and shows a Select hint.
        Device.Move(1000, 620);
        Engine.RunFrames(2);
        Assert.True(hub.drainageTool.isoverlayhover);
        Assert.Contains("Select", HelpTexts(hub));
        Device.Click(1000, 620);
        Engine.RunFrames(2);
        Assert.True(lpm.LineProperiesUI.activeSelf);
        Assert.Same(pipe, lpm.currentLC);
        Assert.Equal("13.00m", ((TMP_Text)lpm.LengthField.placeholder).text);   // MH2 - MH3 is 13 squares

        // The panel focuses the size field first; Tab then walks to material and then to length.
        Device.Execute("type 150");
        Device.Key(KeyCode.Tab);
        Device.Execute("type PVC");
        Device.Key(KeyCode.Tab);
        Assert.True(lpm.LengthField.isFocused);
        Device.Execute("type 13m");
        Device.Key(KeyCode.Return);
        Engine.RunFrames(2);
        // The reference joins the size plus a Ø sign, the material and the length.
        Assert.Equal("150\u00d8 PVC 13m", reference.PipeReference.text);
        Assert.Equal(3, recorded);   // size, material and length, each on leaving its field
        // Forcing a hard end edit after Return has nothing left to record.
        reference.OnInputFieldEndEdit(forceHardEdge: true);
        Assert.Equal(3, recorded);   // nothing pending
        // The reference field ends up wider than its text needs.
        Assert.True(((RectTransform)reference.PipeReference.transform).rect.width > reference.PipeReference.textComponent.GetPreferredValues(reference.PipeReference.text).x);

        Click(1400, 900);
        // Deselecting locks the reference against editing but leaves it shown on the plan.
        Assert.False(reference.PipeReference.interactable);
        Assert.True(reference.PipeReference.gameObject.activeSelf);
        TestScene.NoErrors();
    }

    [Fact]
    public void Pipe_PanelReversesRecoloursRetypesHidesArrowsAndDeletes()
    {
        var hub = StartRun();
        var lpm = hub.linePropertiesManager;
        var pipe = Pipe(hub);
        // Counts the LineRenderers under the arrow renderer, one for each arrow drawn.
        int Arrows() => pipe.arrowlinerenderer.GetComponentsInChildren<LineRenderer>().Length;
        Click(1000, 620);

        Device.Press(Pipes + "ReverseButton");
        Engine.RunFrames(20);
        Assert.Equal(Direction.Upstream, pipe.direction);
        // The panel's arrow preview turns 180 degrees to match the reversed direction.
        Assert.Equal(180f, lpm.arrowPreview.transform.eulerAngles.z, 1);

        // The toggle removes every arrow renderer, and a second press brings one back.
        Device.Press(Pipes + "ArrowToggleButton");
        Engine.RunFrames(2);
        Assert.Equal(0, Arrows());
        Device.Press(Pipes + "ArrowToggleButton");
        Engine.RunFrames(2);
        Assert.Equal(1, Arrows());

        Device.Press(Pipes + "LineColorButton");
        Device.Press(Picker + "presetModeUI/presetColorsParent/Preset9");   // blue
        Engine.RunFrames(2);
        // The blue reaches the line, the panel button and the arrows live, before Done is pressed.
        Assert.Equal(Color.blue, pipe.LineColor);
        Assert.Equal(Color.blue, lpm.LineColorButton.colors.normalColor);
        Assert.Equal(Color.blue, pipe.arrowlinerenderer.GetComponentInChildren<LineRenderer>().startColor);
        Device.Press(Picker + "DoneButton");

        Device.Press(Pipes + "LineTypeDropdown/LineTypeToggle");
        // Choosing Dashed sets the type and the preview sprite, and closes the list so its entry
        // is no longer found.
        Device.Press(Pipes + "LineTypeDropdown/LineTypeToggle/DropDown/LineTypeList/Viewport/Content/Dashed.Line");
        Engine.RunFrames(2);
        Assert.Equal(LineType.Dashed, pipe.lineType);
        Assert.Equal(hub.lineTypeScript.DashedSprite, hub.lineTypeScript.CurrentLinePreviewGraphic.sprite);
        Assert.False(GameObject.Find(Pipes + "LineTypeDropdown/LineTypeToggle/DropDown/LineTypeList/Viewport/Content/Dashed.Line"));

        Device.Press(Pipes + "DeleteButton");
        Engine.RunFrames(2);
        // Deleting closes the panel and leaves MH3's LineControllers holding only destroyed
        // entries.
        Assert.True(pipe == null);
        Assert.False(lpm.LineProperiesUI.activeSelf);
        Assert.DoesNotContain(Chamber("MH3").LineControllers, l => l != null);
        TestScene.NoErrors();
    }

    [Fact]
    public void Pipe_AdvancedOptionsSetThicknessCountAndArrows_EntriesOutOfRangeAreClamped()
    {
        var hub = StartRun();
        var lpm = hub.linePropertiesManager;
        var pipe = Pipe(hub);
        var arrows = pipe.arrowlinerenderer;
        const string More = Pipes + "advancedOptionsContainer/";
        Click(1000, 620);

        Device.Press(Pipes + "moreAdvancedOptionsToggle");
        Assert.True(lpm.advancedOptionsContainer.gameObject.activeSelf);
        // With the advanced options shown, the panel's height grows to 230.
        Assert.Equal(230, ((RectTransform)lpm.LineProperiesUI.transform).rect.height);

        Device.Press(More + "thicknessUpButton");
        // The thickness goes to the line renderer's width and shows with at most two decimals.
        Assert.Equal(pipe.lineThickness, pipe.lineRenderer.startWidth);
        Assert.Equal(pipe.lineThickness.ToString("0.##"), lpm.thicknessInput.text);
        lpm.thicknessInput.onEndEdit.Invoke("50");
        // An entry of 50 clamps to 10; non-numeric text leaves the value unchanged.
        Assert.Equal(10f, pipe.lineThickness);
        Assert.Equal("10", lpm.thicknessInput.text);
        lpm.thicknessInput.onEndEdit.Invoke("thick");
        Assert.Equal(10f, pipe.lineThickness);

        Device.Press(More + "lineCountUpButton");
        Engine.RunFrames(2);
        // A second line is drawn, and after the count change the arrow size reads thickness + 1.
        Assert.Equal(2, pipe.GetAllActiveLines().Count);
        Assert.Equal(pipe.lineThickness + 1, arrows.arrowSize);
        lpm.lineCountInput.onEndEdit.Invoke("9");
        // An entry of 9 clamps to 5, and after a frame the preview shows five bars.
        Assert.Equal(5, pipe.lineCount);
        Engine.RunFrame();
        Assert.Equal(5, hub.lineTypeScript.LinePreviewRoot.Cast<Transform>().Count(t => t.name.StartsWith("LinePreviewBar")));   // the preview's bars

        Device.Press(More + "arrowCycle_L");
        // One step of the left arrow cycle gives Double, together with its icon.
        Assert.Equal(ArrowType.Double, arrows.currentArrowType);
        Assert.Equal("doubleArrow", lpm.arrowStyleIcon.sprite.name);
        Device.Press(More + "arrowCountUpButton");
        Device.Press(More + "arrowCountUpButton");
        Engine.RunFrames(2);
        // Two presses from 1 give 3. An entry of 0 clamps to 1, 99 clamps to 25, and the down
        // button steps by 0.5 to 24.5.
        Assert.Equal(3, arrows.arrowCount);
        lpm.arrowCountInput.onEndEdit.Invoke("0");
        Assert.Equal(1, arrows.arrowCount);
        lpm.arrowSizeInput.onEndEdit.Invoke("99");
        Assert.Equal(25f, arrows.arrowSize);
        Device.Press(More + "arrowSizeDownButton");
        Assert.Equal(24.5f, arrows.arrowSize);
        TestScene.NoErrors();
    }

    [Fact]
    public void Pipe_ReferenceStyledInTheTextEditor_EachChangeRecordedOnce()
    {
        var hub = StartRun();
        var reference = Pipe(hub).AddOverlaysScript.reference;
        var text = reference.PipeReference.textComponent;
        const string Editor = "Canvas/TextEditor/editorPanel/";
        Click(1000, 620);
        Device.Execute("type 150");
        Assert.Equal(12f, text.fontSize);   // an empty reference took the global style
        int recorded = 0;
        hub.actionManager.OnHistoryChanged += () => recorded++;

        Device.Press(Pipes + "TextStyleButton");
        Assert.True(hub.textEditor.editorPanel.activeSelf);
        Assert.Equal(1, recorded);   // the size, on leaving its field
        Device.Press(Editor + "BoldButton");
        Assert.Equal(FontStyles.Bold, text.fontStyle);
        Device.Press(Editor + "HighlightButton");
        // Highlight shows the box at more than half opacity.
        Assert.True(reference.highlightBox.enabled && reference.highlightBox.color.a > 0.5f);
        Device.Press(Editor + "IncreaseSizeButton");
        // Increase steps the size by 2, from 12 to 14, and the field grows taller than the new
        // text needs.
        Assert.Equal(14f, text.fontSize);
        Engine.RunFrames(2);
        Assert.True(((RectTransform)reference.PipeReference.transform).rect.height > text.GetPreferredValues("150\u00d8").y);
        // Bold, highlight and size add one entry each on top of the size field's, making four.
        Assert.Equal(4, recorded);

        reference.recordReferenceStyleAction();   // nothing changed since
        Device.Press(Editor + "HighlightButton");
        // A second Highlight press hides the box by setting its alpha to zero.
        Assert.Equal(0f, reference.highlightBox.color.a);
        Device.Press(Editor + "TextColorButton");
        Device.Press(Picker + "presetModeUI/presetColorsParent/Preset4");
        Engine.RunFrames(2);
        Device.Press(Picker + "DoneButton");
        Assert.Equal(Color.red, text.color);
        // Highlight off and the new colour bring the count to six.
        Assert.Equal(6, recorded);
        TestScene.NoErrors();
    }

    // ------------------------------------------------------------------ labels

    [Fact]
    public void Label_AddedToAPipeSizesToItsTextKeepsItsLeaderSlidesAlongThePipeAndDeletes()
    {
        var hub = StartRun();
        var lpm = hub.linePropertiesManager;
        var pipe = Pipe(hub);
        int recorded = 0;
        hub.actionManager.OnHistoryChanged += () => recorded++;
        Click(1000, 620);

        Device.Press(Pipes + "AddLabelButton");
        // CurrentDefect is the label being placed; the panel hides while the label follows the
        // pointer.
        var label = lpm.CurrentDefect.GetComponent<DefectScript>();
        Assert.False(lpm.LineProperiesUI.activeSelf);
        Device.Move(1010, 650);   // beside the pipe: the label sits on it
        Engine.RunFrames(2);
        // Placed beside the pipe, the label's anchor sits on the pipe's x of 36.
        Assert.Equal(36f, label.transform.position.x, 2);
        Device.Click(1010, 650);
        Engine.RunFrames(2);
        // The click ends placement, adds the label to the pipe's defects and records one entry.
        Assert.False(lpm.defectactive);
        Assert.Contains(label, pipe.defects);
        Assert.Equal(1, recorded);
        var box = (RectTransform)label.Textbox.transform;
        float emptyWidth = box.rect.width;

        Vector2 at = Device.ScreenPoint(label.Textbox);
        Click(at.x, at.y);
        // Clicking the text box hands its field to the text editor.
        Assert.Same(label.InputField, hub.textEditor.currentInputField);
        Device.Execute("type Crack at 3m");
        Engine.RunFrames(2);
        Assert.True(box.rect.width > emptyWidth);
        // The box widens enough to fit the typed text.
        Assert.True(box.rect.width > label.InputField.textComponent.GetPreferredValues("Crack at 3m").x);
        Device.Press("Canvas/TextEditor/editorPanel/TextColorButton");   // the text editor opened with the label
        Device.Press(Picker + "presetModeUI/presetColorsParent/Preset4");
        Engine.RunFrames(2);
        Device.Press(Picker + "DoneButton");
        Assert.Equal(Color.red, label.InputField.textComponent.color);
        Click(1400, 900);
        Assert.Equal(3, recorded);   // the text, then the colour
        // LR is the leader line: point 0 sits at the anchor and point 1 at the box.
        TestWorld.Near(label.transform.position, label.LR.GetPosition(0));
        TestWorld.Near(label.Textbox.transform.position, label.LR.GetPosition(1));

        Vector2 anchorAt = Device.ScreenPoint(label.gameObject);
        Drag(anchorAt.x, anchorAt.y, anchorAt.x + 40, anchorAt.y + 40);   // the anchor keeps to the pipe
        Assert.Equal(36f, label.transform.position.x, 2);
        // The anchor kept x 36 and moved along the pipe, adding a fourth entry.
        Assert.True(label.transform.position.y > 130);
        Assert.Equal(4, recorded);
        Vector3 anchor = label.transform.position;
        Vector2 boxAt = Device.ScreenPoint(label.Textbox);
        Drag(boxAt.x, boxAt.y, boxAt.x + 40, boxAt.y);   // the box moves about its anchor
        // Dragging the box leaves the anchor in place, and the leader's end follows the box.
        Assert.Equal(anchor, label.transform.position);
        Assert.True(label.Textbox.transform.position.x > anchor.x + 30);
        TestWorld.Near(label.Textbox.transform.position, label.LR.GetPosition(1));

        // Delete acts on the label under the pointer. The box drag and the delete add an entry
        // each, which makes six.
        Device.Move(Device.ScreenPoint(label.gameObject).x, Device.ScreenPoint(label.gameObject).y);
        Device.Key(KeyCode.Delete);
        Assert.True(label == null);
        Assert.Equal(6, recorded);
        TestScene.NoErrors();
    }

    [Fact]
    public void Label_StyledAfterItsTextIsClearedUndoesToTheClearedText_OneOpenedWithoutItsPipeSavesThePipeItSitsOn()
    {
        var hub = StartRun();
        var pipe = Pipe(hub);
        Click(1000, 620);
        Device.Press(Pipes + "AddLabelButton");
        var label = hub.linePropertiesManager.CurrentDefect.GetComponent<DefectScript>();
        Device.Move(1010, 650);
        Engine.RunFrames(2);
        Device.Click(1010, 650);
        Engine.RunFrames(2);
        Vector2 at = Device.ScreenPoint(label.Textbox);
        Click(at.x, at.y);
        // "Crack" is typed and committed; the field is then reopened and all five characters are
        // erased before the size change.
        Device.Execute("type Crack");
        Click(1400, 900);
        Click(at.x, at.y);
        foreach (var line in new[] { "key End", "key Backspace", "key Backspace", "key Backspace", "key Backspace", "key Backspace" })
            Device.Execute(line);
        Device.Press("Canvas/TextEditor/editorPanel/IncreaseSizeButton");
        // Undoing the size change must not restore "Crack", because the cleared text was committed
        // before the style was applied.
        hub.actionManager.Undo();
        Engine.RunFrames(2);
        Assert.Equal("", Object.FindFirstObjectByType<DefectScript>().InputField.text);   // the cleared text is not brought back

        Vector3 mid = (pipe.lineRenderer.GetPosition(0) + pipe.lineRenderer.GetPosition(1)) / 2;
        // A label is built from saved data with an empty lineCode and placed at the pipe's
        // midpoint in DefectParent space.
        var info = new DataModels.LabelInfo { objTag = "LineLabel", code = "L1", text = "Root", position = hub.drainageTool.DefectParent.InverseTransformPoint(mid), boxColourHex = "#FFFF00", textColourHex = "#000000", lineCode = "" };
        var opened = SaveBuildManagerNamespace.SaveBuildManager.Instance.BuildDefect(JsonUtility.ToJson(info));
        Engine.RunFrames(2);
        // When saved, the label writes the code of the pipe it sits on.
        Assert.Equal(pipe.code, JsonUtility.FromJson<DataModels.LabelInfo>(SaveBuildManagerNamespace.SaveBuildManager.Instance.SaveDefectToJson(opened)).lineCode);
        TestScene.NoErrors();
    }

    [Fact]
    public void Label_OfAChamberDragsOnlyNearItAndRecordsTheMove()
    {
        var hub = StartRun();
        var mh2 = Chamber("MH2");
        var label = mh2.textProperties;
        int recorded = 0;
        hub.actionManager.OnHistoryChanged += () => recorded++;
        Click(1000, 500);
        // Setting Ref keeps the label shown after deselect; the count is then reset so only the
        // drags are counted.
        hub.chamberPropertiesManager.ReferenceField.text = "A1";
        Click(1400, 900);
        Assert.True(label.gameObject.activeInHierarchy);
        recorded = 0;

        Vector2 at = Device.ScreenPoint(label.gameObject);
        Drag(at.x, at.y, at.x + 30, at.y + 20);
        Vector3 moved = label.transform.position - mh2.transform.position;
        // A short drag moves the label to the right and keeps it within 100 units of the chamber.
        Assert.True(moved.x > 10 && moved.magnitude <= 100.01f, moved.ToString());
        Assert.Equal(1, recorded);

        at = Device.ScreenPoint(label.gameObject);
        Drag(at.x, at.y, at.x + 300, at.y);   // held within reach of the chamber
        // A long drag stops at exactly 100 units from the chamber.
        Assert.Equal(100f, (label.transform.position - mh2.transform.position).magnitude, 1);
        TestScene.NoErrors();
    }

    // ------------------------------------------------------------------ colour picker and text editor

    /// <summary>A point inside go's rect, at fractions of its width and height from the bottom-left.</summary>
    static Vector2 At(GameObject go, float fx, float fy)
    {
        // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, so c[0] and
        // c[2] span the rect; fx 0.5 and fy 0.5 give the centre.
        var c = new Vector3[4];
        ((RectTransform)go.transform).GetWorldCorners(c);
        return new Vector2(c[0].x + (c[2].x - c[0].x) * fx, c[0].y + (c[2].y - c[0].y) * fy);
    }

    [Fact]
    public void Picker_SquareHueOpacityHexAndCopyPasteSetTheColourLive_ABadHexChangesNothing()
    {
        var hub = StartRun();
        var mh2 = Chamber("MH2");
        var picker = hub.chamberPropertiesManager.colorSelector;
        Click(1000, 500);
        Device.Press(Chambers + "ChamberColorButton");
        Engine.RunFrames(2);
        // The Foul swatch already shows the Foul preset's colour on the first opening.
        Assert.Equal(hub.drainToolbar.foulPreset.lineConfig.lineColor, picker.FoulColor.color);   // already on the first opening

        Vector2 corner = At(picker.MainSelector.gameObject, 0.99f, 0.99f);   // full saturation and value at hue 0
        Device.Move(corner.x, corner.y);
        Device.Click(corner.x, corner.y);
        Engine.RunFrames(2);
        Assert.True(picker.selectedCol.r > 0.95f && picker.selectedCol.g < 0.05f && picker.selectedCol.b < 0.05f, picker.selectedCol.ToString());
        Assert.Equal(picker.selectedCol, mh2.chamberColor);
        // The picker names the picked colour.
        Assert.Equal("Light Red", picker.mainText.text);
        var square = (Texture2D)picker.MainSelector.texture;   // rows from the bottom: red under the cursor, black below
        Assert.True(square.GetPixel(253, 253).r > 0.95f && square.GetPixel(253, 2).r < 0.05f, square.GetPixel(253, 253).ToString());
        var strip = picker.sliderBackground.texture;

        // A hue of 1/3 gives green, and an opacity of 0.5 carries into the chamber's alpha.
        picker.HueSlider.value = 1f / 3f;
        picker.OpacitySlider.value = 0.5f;
        Engine.RunFrames(2);
        Assert.True(picker.selectedCol.g > 0.95f && picker.selectedCol.r < 0.05f, picker.selectedCol.ToString());
        Assert.True(square == null || square == picker.MainSelector.texture);   // the old texture is not left behind
        Assert.Equal(0.5f, mh2.chamberColor.a, 2);

        // Ctrl+A selects the field's text so the typed code replaces it.
        Device.Press(Picker + "hexInputField");
        Device.Execute("hold LeftControl");
        Device.Key(KeyCode.A);
        Device.Execute("release LeftControl");
        Device.Execute("type #0000FF");
        // A point near the picker's top, 70% across, is clicked to leave the field without hitting
        // a control.
        Vector2 title = At(picker.gameObject, 0.7f, 0.97f);
        Device.Click(title.x, title.y);   // leaving the field applies the code
        Device.Wait(0.2f);
        // The code sets RGB and keeps the alpha of 0.5.
        Assert.Equal(new Color(0, 0, 1, 0.5f), mh2.chamberColor);
        Assert.True(strip == null || strip == picker.sliderBackground.texture);
        Device.Press(Picker + "CopyHexButton");
        // Copy stores the six-digit code, without alpha.
        Assert.Equal("#0000FF", picker.storedHexCode);

        // An unparsable code leaves the selected colour as it was.
        picker.hexInputField.onEndEdit.Invoke("#nothex");
        Device.Wait(0.2f);
        Assert.Equal(new Color(0, 0, 1, 0.5f), picker.selectedCol);
        Device.Press(Picker + "presetModeUI/presetColorsParent/Preset4");
        Assert.Equal(Color.red, mh2.chamberColor);
        Device.Press(Picker + "PasteHexButton");
        Device.Wait(0.2f);
        // Paste applies the stored #0000FF, and the alpha is 1, as it was after the red preset.
        Assert.Equal(Color.blue, mh2.chamberColor);
        TestScene.NoErrors();
    }

    [Fact]
    public void Picker_UpToThreeCustomColoursAreKeptInPlayerPrefs_DeleteFreesASlot()
    {
        var hub = StartRun();
        var picker = hub.chamberPropertiesManager.colorSelector;
        const string Slots = Picker + "customModeUI/customColorsParent/";
        Click(1000, 500);
        Device.Press(Chambers + "ChamberColorButton");
        Engine.RunFrames(2);
        Device.Press(Picker + "customModeBttn");
        Assert.True(picker.customModeUI.activeSelf);
        // The custom area opens with a slot for the Foul preset.
        Assert.NotNull(GameObject.Find(Slots + "FoulPreset"));

        // Each preset is picked and then saved into the blank slot; after three saves the blank
        // slot is gone.
        foreach (var preset in new[] { "Preset4", "Preset7", "Preset9" })
        {
            Device.Press(Picker + "presetModeBttn");
            Device.Press(Picker + "presetModeUI/presetColorsParent/" + preset);
            Device.Press(Picker + "customModeBttn");
            Device.Press(Slots + "Blank_Color_Preset");
            Engine.RunFrames(2);
        }
        Assert.Null(GameObject.Find(Slots + "Blank_Color_Preset"));
        // PlayerPrefs holds the count and each colour's channels by slot; Custom2_g holds the
        // second saved colour's green.
        Assert.Equal(3, PlayerPrefs.GetInt("CustomColorCount"));
        Assert.Equal(Color.green.g, PlayerPrefs.GetFloat("Custom2_g"));

        Device.Press(Slots + "Custom1");
        // Picking a saved slot selects its colour and shows its options.
        Assert.Equal(Color.red, picker.selectedCol);
        Assert.True(picker.customOptions.activeSelf);
        Device.Press(Picker + "customModeUI/customOptions/DeletePresetButton");
        Engine.RunFrames(3);
        Assert.Equal(2, PlayerPrefs.GetInt("CustomColorCount"));
        // Deleting Custom1 moves the green from Custom2 into Custom1 and brings back a blank slot.
        Assert.Equal(Color.green.g, PlayerPrefs.GetFloat("Custom1_g"));   // renumbered
        Assert.NotNull(GameObject.Find(Slots + "Blank_Color_Preset"));
        TestScene.NoErrors();
    }

    [Fact]
    public void TextEditor_SizeStyleHighlightAndColourOfAChamberLabel_EachRecorded_ABadSizeIsRefused()
    {
        var hub = StartRun();
        var te = hub.textEditor;
        const string Editor = "Canvas/TextEditor/editorPanel/";
        var label = Chamber("MH2").textProperties;
        var text = label.RefInputField.textComponent;
        Click(1000, 500);
        Device.Wait(0.2f);   // the panel's Ref field opens the editor above the panel
        Assert.True(te.editorPanel.activeSelf);
        var size = GameObject.Find(Editor + "textSizeInput").GetComponent<TMP_InputField>();
        Assert.Same(label.RefInputField, te.currentInputField);
        // The size field shows the label's size in px.
        Assert.Equal("12px", size.text);
        Device.Execute("type A1");
        Engine.RunFrames(2);
        int recorded = 0;
        hub.actionManager.OnHistoryChanged += () => recorded++;
        float width = ((RectTransform)label.transform).rect.width;

        Device.Press(Editor + "IncreaseSizeButton");
        Assert.Equal("14px", size.text);
        Assert.Equal(140f, text.fontSize);   // chamber labels keep ten times the shown size
        Engine.RunFrames(2);
        Assert.True(((RectTransform)label.transform).rect.width > width);
        size.text = "900px";
        te.OnSizeTextInputDone();
        // An entry of 900 clamps to 600, stored as 6000. "big" is refused and the font size stays
        // 6000.
        Assert.Equal("600px", size.text);
        size.text = "big";
        te.OnSizeTextInputDone();
        Assert.Equal(6000f, text.fontSize);
        Assert.Equal(3, recorded);   // the Ref text on leaving its field, then the two sizes

        Device.Press(Editor + "BoldButton");
        Device.Press(Editor + "ItalicButton");
        Device.Press(Editor + "UnderlineButton");
        // The three styles combine as flags.
        Assert.Equal(FontStyles.Bold | FontStyles.Italic | FontStyles.Underline, text.fontStyle);
        Device.Press(Editor + "HighlightButton");
        Assert.True(label.Selected.activeSelf);
        // The three styles and the highlight add one entry each: 3 + 4 = 7.
        Assert.Equal(7, recorded);

        Device.Press(Editor + "TextColorButton");
        Device.Press(Picker + "presetModeUI/presetColorsParent/Preset4");
        Engine.RunFrames(2);
        Assert.Equal(Color.red, text.color);
        Device.Press(Picker + "DoneButton");
        Device.Press(Editor + "highlightColorPanel/HighlightColorButton");
        Device.Press(Picker + "presetModeUI/presetColorsParent/Preset8");
        Engine.RunFrames(2);
        // Preset8 makes the highlight cyan; the text colour and this colour make nine entries.
        Assert.Equal(Color.cyan, label.Selected.GetComponent<Image>().color);
        Device.Press(Picker + "DoneButton");
        Assert.Equal(9, recorded);
        TestScene.NoErrors();
    }

    [Fact]
    public void TextEditor_GlobalDefaultsStyleNewLabels()
    {
        var hub = StartRun();
        var global = hub.textEditor.globalSettings;
        // The global defaults are set before any label is opened.
        global.GlobalFontSize = "16px";
        global.GlobalIsBold = true;
        global.GlobalTextColor = Color.blue;
        int recorded = 0;
        hub.actionManager.OnHistoryChanged += () => recorded++;

        Click(1000, 500);
        Device.Wait(0.2f);
        var chamberText = Chamber("MH2").textProperties.RefInputField.textComponent;
        // Chamber labels keep ten times the global size: 16px becomes 160.
        Assert.Equal(160f, chamberText.fontSize);
        Assert.Equal(FontStyles.Bold, chamberText.fontStyle);
        Assert.Equal(Color.blue, chamberText.color);

        Click(1000, 620);
        var reference = Pipe(hub).AddOverlaysScript.reference.PipeReference.textComponent;
        // Pipe references and pipe labels take the global size as it is.
        Assert.Equal(16f, reference.fontSize);
        Assert.Equal(FontStyles.Bold, reference.fontStyle);
        Device.Press(Pipes + "AddLabelButton");
        Assert.Equal(16f, hub.linePropertiesManager.CurrentDefect.GetComponent<DefectScript>().InputField.textComponent.fontSize);
        // Applying the global defaults to new labels records nothing.
        Assert.Equal(0, recorded);

        global.GlobalFontSize = "big";
        // GetGlobalFontSize throws FormatException on a size that is not a number.
        Assert.Throws<System.FormatException>(() => global.GetGlobalFontSize());
        TestScene.NoErrors();
    }
}
