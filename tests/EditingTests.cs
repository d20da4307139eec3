using System.Linq;
using DrainPlan;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Editing what is drawn: chambers and pipes selected, dragged, deleted and edited in their
/// properties panels; pipe and chamber labels; the colour picker and the text editor.
/// A Foul run MH1 (800, 500) - MH2 (1000, 500) - MH3 (1000, 700) in screen pixels.
/// </summary>
public class EditingTests
{
    const string Chambers = "Canvas/ChamberPropertiesManager/ChamberPropertiesUI/";
    const string Pipes = "Canvas/LinePropertiesManager/LineProperiesUI/";
    const string Picker = "Canvas/ColorSelector/";

    static UIServiceHub StartRun()
    {
        Device.Move(1900, 1000);
        var hub = TestScene.Start();
        Device.Press("Canvas/UserInterface/LeftStrip/ToolsUI/Select");
        Device.Press("Canvas/DrainsToolbar/DefaultDrainTab/DefaultRuns/FoulRun/StartButton");
        Engine.RunFrames(3);
        foreach (var (x, y) in new[] { (800, 500), (1000, 500), (1000, 700) })
        {
            Device.Move(x, y);
            Device.Click(x, y);
            Engine.RunFrames(20);
        }
        Device.Key(KeyCode.Return);
        Engine.RunFrames(5);
        return hub;
    }

    static ChamberProperties Chamber(string name) => GameObject.Find(name).GetComponent<ChamberProperties>();

    static void Click(float x, float y)
    {
        Device.Move(x, y);
        Engine.RunFrames(2);
        Device.Click(x, y);
        Engine.RunFrames(10);
    }

    static void Drag(float x, float y, float toX, float toY)
    {
        Device.Move(x, y);
        Engine.RunFrames(2);
        Device.Execute("down left");
        for (int i = 1; i <= 4; i++) Device.Move(x + (toX - x) * i / 4, y + (toY - y) * i / 4);
        Engine.RunFrames(2);
        Device.Execute("up left");
        Engine.RunFrames(20);
    }

    // ------------------------------------------------------------------ chamber

    [Fact]
    public void Chamber_ClickSelectsIntoThePanelBesideIt_CanvasOrReturnDeselects()
    {
        var hub = StartRun();
        var mh2 = Chamber("MH2");
        var panel = hub.chamberPropertiesManager;

        Click(1000, 500);
        Assert.True(mh2.isSelected);
        Assert.True(panel.ChamberPropertiesUI.activeSelf);
        Assert.Same(mh2, panel.CurrentChamber);
        Assert.True(Device.ScreenPoint(panel.ChamberPropertiesUI).x > 1100);   // to the right of the chamber
        Assert.Equal("MH2", panel.ReferenceField.placeholder.GetComponent<TMP_Text>().text);
        Assert.True(mh2.selectedBox.gameObject.activeSelf);
        Assert.Equal(mh2.ChamberSelectedColor, mh2.chamberButton.colors.normalColor);

        Click(1400, 900);
        Assert.False(mh2.isSelected);
        Assert.False(panel.ChamberPropertiesUI.activeSelf);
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
        Device.Press("Canvas/DrainsToolbar/DefaultDrainTab/Options/CreateLine/CreateLineToggle_D");
        Device.Press("Canvas/DrainsToolbar/DefaultDrainTab/DefaultFeatures/Aco");
        Engine.RunFrames(3);
        Click(700, 300);
        var aco = Object.FindFirstObjectByType<AcoScript>();

        Click(1000, 700);
        Vector2 at = Device.ScreenPoint(aco.gameObject) + new Vector2(6, 0);
        Click(at.x, at.y);   // the Aco: the selection moves to it
        Device.Key(KeyCode.Delete);
        Engine.RunFrames(2);
        Assert.True(aco == null);
        Assert.NotNull(GameObject.Find("MH3"));

        Click(1000, 500);
        Device.Press(Chambers + "DeleteButton");
        Engine.RunFrames(2);
        Assert.Null(GameObject.Find("MH2"));
        Assert.Empty(hub.drainageTool.lineparent.GetComponentsInChildren<lineController>());
        Assert.False(hub.chamberPropertiesManager.ChamberPropertiesUI.activeSelf);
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
        hub.actionManager.OnHistoryChanged += () => recorded++;

        Click(1000, 500);
        Device.Wait(0.2f);   // the panel focuses its Ref field
        Assert.True(hub.chamberPropertiesManager.ReferenceField.isFocused);
        Device.Execute("type A1");
        Device.Key(KeyCode.Tab);
        Engine.RunFrames(2);
        Assert.True(hub.chamberPropertiesManager.ILField.isFocused);
        Device.Execute("type 12.50");
        Device.Key(KeyCode.Return);
        Engine.RunFrames(3);

        Assert.Equal("A1", label.RefInputField.text);
        Assert.Equal("12.50", label.ILInputField.text);
        Assert.Equal(2, recorded);
        Assert.Equal(2 * ((RectTransform)label.RefInputField.transform).rect.height, rows.rect.height, 2);
        Assert.True(rows.rect.width > label.ILInputField.textComponent.preferredWidth);
        Assert.True(label.gameObject.activeInHierarchy);   // kept on the plan: it has text

        Click(1000, 700);   // on MH3's own label: Tab goes to the IL row
        var mh3 = Chamber("MH3").textProperties;
        Vector2 at = Device.ScreenPoint(mh3.RefInputField.gameObject);
        Click(at.x, at.y);
        Device.Execute("type B2");
        Device.Key(KeyCode.Tab);
        Engine.RunFrames(3);
        Assert.True(mh3.ILInputField.isFocused);
        Device.Execute("type 9");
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
        Assert.Equal(Color.black, picker.selectedCol);
        Device.Press(Picker + "presetModeUI/presetColorsParent/Preset4");   // red
        Engine.RunFrames(2);
        Assert.Equal(Color.red, mh2.chamberButton.colors.normalColor);
        Assert.Equal(Color.red, ((Image)hub.chamberPropertiesManager.ChamberColorButton.targetGraphic).color);
        Device.Press(Picker + "DoneButton");
        Assert.False(picker.gameObject.activeSelf);

        Click(1400, 900);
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
        hub.actionManager.OnHistoryChanged += () => recorded++;
        Click(1000, 500);

        Device.Press(Chambers + "StyleRow/editStyleBttn");
        Assert.True(cpm.stylePanel.activeSelf);
        Assert.Equal("Manholes", cpm.CategoryLabel.text);
        Device.Press(Chambers + "stylePanel/CategoryDropdown");
        Device.Press(Chambers + "stylePanel/CategoryDropdown/DropDown/Category1");
        Assert.True(cpm.InspectionChamberStyleOptions.activeSelf);
        Assert.False(cpm.ManholeStyleOptions.activeSelf);
        Device.Press(Chambers + "stylePanel/InspectionChamberStyleOptions/IC_Square");
        Assert.Equal(DrainStyle.IC_Square_Filled, mh2.drainStyle);
        Assert.Equal("IC_Square_Filled", mh2.ChamberImage.sprite.name);
        Assert.Equal(SceneBuilder.Library.GetStyle(DrainStyle.IC_Square_Filled).styleSizeMM, mh2.chamberSize);
        Device.Press(Chambers + "stylePanel/InspectionChamberStyleOptions/IC_OutlineButton");
        Assert.Equal(DrainStyle.IC_Square_Outline, mh2.drainStyle);
        Assert.True(mh2.shapeRenderer.gameObject.activeSelf);
        Assert.False(mh2.ChamberImage.gameObject.activeSelf);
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
        Assert.Equal("Inspection Chambers", cpm.CategoryLabel.text);
        Device.Press(Chambers + "stylePanel/InspectionChamberStyleOptions/IC_Rect");
        Assert.Equal(DrainStyle.IC_Rect_Outline, mh2.drainStyle);
        Device.Press(Chambers + "stylePanel/CancelStyleButton");
        Assert.Equal(DrainStyle.IC_Square_Outline, mh2.drainStyle);
        Assert.Equal("IC Square Outline", cpm.styleTextPreview.text);
        Assert.Equal(Color.red, mh2.chamberColor);
        Assert.Equal(1, recorded);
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
        int recorded = 0;
        hub.actionManager.OnHistoryChanged += () => recorded++;
        Click(1000, 500);
        cpm.ReferenceField.text = "A1";

        Device.Press(Chambers + "StyleRow/editStyleBttn");
        cpm.OnCategorySelected(2);
        Device.Press(Chambers + "stylePanel/FeaturesStyleOptions/Aco");
        Engine.RunFrames(2);
        var point = cpm.CurrentChamber;
        Assert.True(mh2 == null);
        Assert.Equal("Aco", point.tag);
        Assert.NotNull(point.GetComponentInParent<AcoScript>());
        Assert.Equal(code, point.code);
        Assert.Equal("A1", point.ReferenceInputField.text);
        Assert.All(pipes, p => Assert.Contains(point, p.dots));
        Assert.Equal(1, recorded);

        Device.Press(Chambers + "stylePanel/CategoryDropdown");
        Device.Press(Chambers + "stylePanel/CategoryDropdown/DropDown/Category0");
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
        Assert.Equal("1200mm", cpm.lengthInput.text);
        cpm.lengthInput.text = "1500";
        cpm.widthInput.text = "900";
        Device.Press(Chambers + "sizeFieldPanel/SetSizeButton");
        Assert.False(cpm.sizeFieldPanel.activeSelf);
        Assert.Equal(new Vector2(1500, 900), mh2.chamberSize);
        TestWorld.Near(new Vector2(1.5f, 0.9f) * 14.4f, Vector2.Scale(((RectTransform)mh2.transform).rect.size, mh2.transform.lossyScale));
        Assert.Equal("1.5 m × 900 mm", cpm.SizeField.text);

        Device.Press(Chambers + "sizeFieldInputBtn");
        cpm.widthInput.text = "";
        cpm.lengthInput.text = "abc";
        Device.Key(KeyCode.Return);
        Assert.Equal(new Vector2(1500, 900), mh2.chamberSize);

        Device.Press(Chambers + "nextButton");
        Assert.Equal(SewerType.Storm, mh2.sewerType);
        Assert.Contains("Storm", cpm.sewerTypeLabel.text);
        Assert.Equal(hub.drainToolbar.stormPreset.lineConfig.lineColor, cpm.sewerTypeDDOutline.effectColor);
        Device.Press(Chambers + "prevButton");
        Device.Press(Chambers + "prevButton");
        Assert.Equal(SewerType.Custom3, mh2.sewerType);
        TestScene.NoErrors();
    }
}
