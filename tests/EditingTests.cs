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
        Device.Key(KeyCode.Return);
        Assert.False(mh2.isSelected);
        Assert.False(panel.ChamberPropertiesUI.activeSelf);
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
}
