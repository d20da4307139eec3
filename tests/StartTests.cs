/*
 * Checks the start screen and the drawing lifecycle. Return on the start screen makes an Untitled
 * drawing whose tools live under it and are published through the hub and GlobalRefs, and a new
 * drawing destroys and replaces that workspace. A drawing loaded from the recent list survives
 * Return, the interface swaps tab layouts with the window width, and prompt messages queue behind
 * or replace one another over frame counts.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void Start_ReturnMakesOneUntitledDrawingBoundToTheHubAndANewDrawingReplacesIt()
    {
        // Started with no drawing, so the hub has no context and no Untitled object exists until
        // Return.
        var hub = TestScene.Start(newDrawing: false);
        Assert.False(hub.HasContext);
        Assert.Null(GameObject.Find("Drawings/Untitled"));

        Device.Key(KeyCode.Return);
        Engine.RunFrames(3);

        var drawing = GameObject.Find("Drawings/Untitled");
        Assert.NotNull(drawing);
        Assert.True(hub.HasContext);
        Assert.True(GlobalRefs.IsReady);
        Assert.Same(hub.drainageTool, GlobalRefs.DrainageTool);
        // Each tool must sit under the drawing's object, so destroying that drawing takes all of
        // them with it.
        foreach (Component tool in new Component[] { hub.drainageTool, hub.panScript, hub.gridManager, hub.penCanvas, hub.cursor, hub.saveManager, hub.actionManager, hub.chambersManager })
            Assert.True(tool.transform.IsChildOf(drawing.transform), tool.GetType().Name);
        Assert.Equal("Untitled", hub.drawingManager.FileName);
        Assert.True(hub.drawingManager.isDefault);
        Assert.Equal("Untitled", hub.menuManager.Drawingnametext.text);

        var first = hub.drainageTool;
        Device.Key(KeyCode.Return);   // the start screen is off once a drawing is open
        Assert.Same(first, hub.drainageTool);
        hub.menuManager.CreateDrawing();
        Engine.RunFrames(2);
        // Unity's == reports the destroyed tool as null, and only one WorkspaceContext remains
        // afterwards.
        Assert.True(first == null);  // the old workspace is gone
        Assert.NotSame(first, hub.drainageTool);
        Assert.Single(GameObject.Find("Drawings").GetComponentsInChildren<WorkspaceContext>());
        Assert.Same(hub.drainageTool, GlobalRefs.DrainageTool);
        TestScene.NoErrors();
    }

    [Fact]
    public void Start_ADrawingOpenedFromTheStartScreenStaysAtReturn()
    {
        var hub = TestScene.Start();
        string path = Path.Combine(TestWorld.TempDir(), "plan.drainage");
        // Saves the open drawing to a fresh temp file, then restarts without a drawing and loads
        // that file from the recent list.
        hub.saveManager.SaveDrawingAlgorithm("plan", path, false, false);

        hub = TestScene.Start(newDrawing: false);
        hub.menuManager.LoadRecentDrawing(new[] { path });
        Engine.RunFrames(3);
        // Return after loading keeps the loaded drawing instead of making an Untitled one.
        Device.Key(KeyCode.Return);
        Engine.RunFrames(3);
        Assert.NotNull(GameObject.Find("Drawings/plan"));
        Assert.Null(GameObject.Find("Drawings/Untitled"));
        TestScene.NoErrors();
    }

    [Fact]
    public void Start_ANarrowWindowSwitchesToTheCompactLayout()
    {
        var hub = TestScene.Start();
        var im = hub.interfaceManager;
        Assert.True(im.defaultTabs.activeSelf);

        // At 1000 by 1000 the compact tabs replace the default ones, and going back to 1920 by
        // 1080 restores the default tabs.
        Device.Execute("size 1000 1000");
        Engine.RunFrames(2);
        Assert.True(im.compactTabs.activeSelf);
        Assert.False(im.defaultTabs.activeSelf);

        Device.Execute("size 1920 1080");
        Engine.RunFrames(2);
        Assert.True(im.defaultTabs.activeSelf);
        TestScene.NoErrors();
    }

    [Fact]
    public void Prompt_EachMessageShowsItsFullTimeInOrder()
    {
        var prompt = TestScene.Start(newDrawing: false).prompt;
        // Gives null whenever the prompt panel is hidden, so a shown message and no message can be
        // told apart.
        string Shown() => prompt.MessagePrompt.activeSelf ? prompt.prompt.text : null;
        prompt.SendPrompt("first", true);
        prompt.SendPrompt("second");     // queued behind the replacing one
        // The replacing message is still shown after 120 frames and has given way to the queued
        // one by 150.
        Engine.RunFrames(120);
        Assert.Equal("<b>first</b>", Shown());
        Engine.RunFrames(30);
        Assert.Equal("<b>second</b>", Shown());
        prompt.SendPrompt("third", true);  // replaces it, for its own full time
        Engine.RunFrames(120);
        Assert.Equal("<b>third</b>", Shown());
        Engine.RunFrames(30);
        // The replacing third message did not bring the second back after it; the panel is hidden.
        Assert.Null(Shown());
        // The fourth, sent while idle, is replaced by the fifth 60 frames later, and the fifth
        // then lasts its own full time.
        prompt.SendPrompt("fourth");       // queued while idle, replaced before it hides
        Engine.RunFrames(60);
        prompt.SendPrompt("fifth", true);
        Engine.RunFrames(120);
        Assert.Equal("<b>fifth</b>", Shown());
        TestScene.NoErrors();
    }
}
