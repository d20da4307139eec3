/*
 * Exercises saving and opening drawings through the File menu and the save manager, answering each
 * file dialog in advance through StandaloneFileBrowser.Input. Most tests draw the same Foul run
 * with a labelled pipe using DrawRunWithLabel, snapshot the drawing's Dots, Lines and Labels from
 * Engine.Dump with Drawing, then save, clear, reopen and compare the snapshots. Other tests cover
 * the recent drawings list and its JSON file, backups in the AutoSaveBackUp folder under
 * Application.persistentDataPath, the unsaved-changes prompt, and the messages shown when a file
 * cannot be read or written.
 */
using System.IO;
using System.Linq;
using SFB;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Save, Save As and Open from the File menu, the .drainage file, the recent drawings and autosave
/// lists, the timed backup and the unsaved-changes check. Screen (960, 540) is world (0, 0).
/// </summary>
public class SaveTests
{
    /// <summary>
    /// The File button on the top bar; its menu items sit under File_ + "/DropDown/".
    /// </summary>
    const string File_ = "Canvas/UserInterface/TopBar/FileMenuContainer/File";
    const string Recent = "Canvas/FileMenu/RecentDrawingsPanel";
    const string Autosaves = "Canvas/FileMenu/AutosaveMenu";
    const float Sq = 14.4f;

    // ------------------------------------------------------------------ helpers
    static void Menu(string item)
    {
        Device.Press(File_);
        Device.Press(File_ + "/DropDown/" + item);
        Engine.RunFrames(3);
    }

    /// <summary>The path the next file dialog answers with ("" cancels).</summary>
    static void Answer(string path) => StandaloneFileBrowser.Input = new StringReader(path + "\n");

    /// <summary>
    /// Moves the cursor before clicking so hover is set on the target, then gives the tool 20
    /// frames to settle.
    /// </summary>
    static void Click(float x, float y, int button = 0)
    {
        Device.Move(x, y);
        Device.Click(x, y, button);
        Engine.RunFrames(20);
    }

    /// <summary>A Foul run MH1 - MH2 (screen (800, 500) to (1000, 500)), its pipe sized 150 and labelled "Drain A".</summary>
    static void DrawRunWithLabel()
    {
        Device.Press("Canvas/DrainsToolbar/DefaultDrainTab/DefaultRuns/FoulRun/StartButton");
        Engine.RunFrames(3);
        Click(800, 500);
        Click(1000, 500);
        // Return ends the run after its two chambers.
        Device.Key(KeyCode.Return);
        Click(900, 500);                       // selects the pipe: its size field takes the typing
        // The typed 150 becomes the pipe's size, shown later as "150Ø" on its reference.
        Device.Execute("type 150");
        Device.Press("Canvas/LinePropertiesManager/LineProperiesUI/AddLabelButton");
        Click(880, 500);                       // places the label on the pipe
        Click(880, 533);                       // its text box, 30 units above
        Device.Execute("type Drain A");
        // Clicking empty space leaves the label and the pipe.
        Click(1400, 900);
        Engine.RunFrames(60);                  // the pipe left eases back from its selected tint
    }

    /// <summary>Everything the dump shows of the drawing's chambers, pipes and labels, without the drawing's own name or whether a label's fields take clicks.</summary>
    static string[] Drawing(UIServiceHub hub)
    {
        var dump = new StringWriter();
        Engine.Dump(dump);
        // Every line the dump gives for the drawing starts with this root, which includes the
        // drawing's name.
        string root = "Drawings/" + hub.drawingManager.Drawing.name + "/PenCanvas/";
        // Keeps only the Dots, Lines and Labels lines and strips the root, so snapshots from
        // drawings with different names can be compared equal.
        return dump.ToString().Split('\n').Where(l => l.StartsWith(root + "Dots") || l.StartsWith(root + "Lines") || l.StartsWith(root + "Labels"))
            .Select(l => l.Substring(root.Length).Replace(" tint=#C8C8C880 | InputField interactable=false", "")).ToArray();   // a label's fields shut once it is left
    }

    /// <summary>
    /// Text of the TMP_Text on the object at the given scene path.
    /// </summary>
    static string Text(string path) => GameObject.Find(path).GetComponent<TMP_Text>().text;

    // ------------------------------------------------------------------ jobs
    [Fact]
    public void Save_FromTheFileMenuAndReopenFromTheRecentList()
    {
        var hub = TestScene.Start();
        DrawRunWithLabel();
        Click(1000, 500);                      // MH2's panel: Ref and IL on its label
        // Tab moves from the Ref field to the IL field, so MH2 gets Ref A1 and IL 12.50.
        Device.Execute("type A1");
        Device.Key(KeyCode.Tab);
        Device.Execute("type 12.50");
        Device.Key(KeyCode.Return);
        Click(1400, 900);
        var drawn = Drawing(hub);
        // The snapshot must already show MH2's reference text and the pipe label, so the round
        // trip below compares a drawing that has them.
        Assert.Contains(drawn, l => l.StartsWith("Dots/MH2/ReferenceText ") && l.Contains("size=(325,288)"));
        Assert.Contains(drawn, l => l.Contains("TMP text=\"Drain A\""));
        Assert.Contains(drawn, l => l.StartsWith("Dots/MH2 "));

        string path = Path.Combine(TestWorld.TempDir(), "plan.drainage");
        Answer(path.Replace(".drainage", ""));          // the dialog adds the extension
        Menu("SaveDrawing");
        // A successful save sets the file name, path and title, clears the unsaved flag, shows the
        // saved prompt, and adds a Recent_plan entry.
        Assert.True(File.Exists(path));
        Assert.Equal("plan", hub.drawingManager.FileName);
        Assert.Equal(path, hub.drawingManager.FilePath);
        Assert.Equal("plan", hub.menuManager.Drawingnametext.text);
        Assert.False(hub.saveManager.hasUnsavedChanges);
        Assert.Equal("'plan' Saved Successfully", Text("Canvas/DrawingSavedPrompt/Prompt/Text"));
        Assert.Equal("plan", Text(Recent + "/Content/Recent_plan/Text"));

        Menu("NewDrawing");
        // A new drawing has no chambers.
        Assert.Empty(hub.saveManager.DotParent.Cast<Transform>());
        Menu("RecentDrawings");
        Device.Press(Recent + "/Content/Recent_plan");
        Engine.RunFrames(30);

        // The reopened drawing dumps exactly as it did before saving.
        Assert.Equal(drawn, Drawing(hub));
        Assert.Equal("plan", hub.drawingManager.Drawing.name);
        Assert.Equal(path, hub.drawingManager.FilePath);
        Assert.False(hub.saveManager.hasUnsavedChanges);
        // Opening a file leaves the unsaved flag clear and no undo history.
        Assert.False(hub.actionManager.CanUndo);
        var mh2 = GameObject.Find("MH2").GetComponent<ChamberProperties>();
        var pipe = hub.saveManager.LineParent.GetComponentInChildren<lineController>();
        // Loading rebuilds the links: MH2's line is the same object as the loaded pipe.
        Assert.Same(pipe, mh2.line);
        Assert.Equal(new[] { "MH1", "MH2" }, pipe.dots.Select(d => d.name));
        // The stored size returns with the Ø sign (U+00D8) appended.
        Assert.Equal("150\u00d8", pipe.AddOverlaysScript.reference.PipeReference.text);

        // a run drawn after opening gets a container of its own
        Device.Press(Recent + "/CloseButton");
        Device.Press("Canvas/DrainsToolbar/DefaultDrainTab/DefaultRuns/FoulRun/StartButton");
        Engine.RunFrames(3);
        Click(800, 300);
        Click(1000, 300);
        Device.Key(KeyCode.Return);
        // Run containers keep numbering after the loaded one, so the new run gets Run_Foul_002.
        Assert.Equal(new[] { "Run_Foul_001", "Run_Foul_002" }, hub.saveManager.LineParent.Cast<Transform>().Select(t => t.name));
        TestScene.NoErrors();
    }

    [Fact]
    public void Autosave_BackUpNowListsTheBackupAndItReopens()
    {
        var hub = TestScene.Start();
        DrawRunWithLabel();
        var drawn = Drawing(hub);
        Menu("AutoSaves");
        // With no backups yet, the menu shows only its message.
        Assert.Equal("No Autosave files found...", Text(Autosaves + "/DisplayText"));
        Device.Press(Autosaves + "/BackupNowButton");
        // Backing up removes the message. Unity's GameObject converts to false when Find returns
        // null.
        Assert.False(GameObject.Find(Autosaves + "/DisplayText"));
        var item = GameObject.Find(Autosaves + "/Content").transform.GetChild(0);
        // The list item gives the drawing name in bold, Untitled here, followed by a smaller
        // second line.
        Assert.StartsWith("<b>Untitled</b>\n<size=70%>", item.GetComponentInChildren<TMP_Text>().text);

        Menu("NewDrawing");
        Menu("AutoSaves");
        Device.Press(Autosaves + "/Content/AutoSaveItem(Clone)");
        Engine.RunFrames(30);
        // Opening a backup closes the autosave menu.
        Assert.False(GameObject.Find(Autosaves));
        Assert.Equal(drawn, Drawing(hub));
        // A backup reopens under its drawing's name, Untitled, not under the backup file's name.
        Assert.Equal("Untitled", hub.drawingManager.FileName);
        Assert.Empty(GameObject.Find(Recent + "/Content").transform.Cast<Transform>());   // backups stay off the recent list
        TestScene.NoErrors();
    }

    [Fact]
    public void OpenAndNewDrawing_BackUpTheUnsavedDrawingFirst_CancelOpensNothing()
    {
        var hub = TestScene.Start();
        DrawRunWithLabel();
        string path = Path.Combine(TestWorld.TempDir(), "first.drainage");
        hub.saveManager.SaveDrawingAlgorithm("first", path, false, false);
        // A Storm chamber added after the save makes the drawing unsaved again.
        Device.Press("Canvas/DrainsToolbar/DefaultDrainTab/DefaultRuns/StormRun/StartButton");
        Click(800, 300);
        Device.Key(KeyCode.Return);
        Assert.True(hub.saveManager.hasUnsavedChanges);
        var before = hub.drawingManager;

        Answer("");
        Menu("OpenDrawing");
        // A cancelled open keeps the very same drawingManager instance.
        Assert.Same(before, hub.drawingManager);

        Answer(path);
        Menu("OpenDrawing");
        string backups = Path.Combine(Application.persistentDataPath, "AutoSaveBackUp");
        // Before opening, the unsaved Untitled drawing is backed up once as
        // AutoSave_Untitled_*.drainage. Then "first" loads with its two chambers.
        Assert.Single(Directory.GetFiles(backups, "AutoSave_Untitled_*.drainage"));
        Assert.Equal("first", hub.drawingManager.FileName);
        Assert.Equal(2, hub.saveManager.DotParent.childCount);

        Device.Press("Canvas/DrainsToolbar/DefaultDrainTab/DefaultRuns/StormRun/StartButton");
        Click(800, 300);
        Device.Key(KeyCode.Return);
        Menu("NewDrawing");
        // New Drawing also backs up the changed drawing first, this time under the name first.
        Assert.Single(Directory.GetFiles(backups, "AutoSave_first_*.drainage"));
        Assert.Equal("Untitled", hub.drawingManager.FileName);
        TestScene.NoErrors();
    }

    [Fact]
    public void SaveAs_AsksForAPathEvenWhenTheDrawingHasOne_SaveDoesNot()
    {
        var hub = TestScene.Start();
        DrawRunWithLabel();
        string dir = TestWorld.TempDir();
        Answer("");
        Menu("SaveDrawing");                        // cancelled: nothing saved
        Assert.True(hub.saveManager.hasUnsavedChanges);
        // A cancelled save leaves the changes unsaved and records no save time.
        Assert.False(hub.saveManager.TryGetTimeSinceLastSave(out _));

        Answer(Path.Combine(dir, "a.drainage"));
        Menu("SaveDrawing");
        Answer(Path.Combine(dir, "b.drainage"));
        Menu("SaveDrawingAs");
        Assert.Equal("b", hub.drawingManager.FileName);
        // Save As asked again even though the drawing had a path, and the save time was just set.
        Assert.True(hub.saveManager.TryGetTimeSinceLastSave(out var since) && since.TotalSeconds < 5);

        string c = Path.Combine(dir, "c.drainage");
        Answer(c);
        Menu("SaveDrawing");                        // not asked: b is written again
        // Save did not read the dialog, so the answer c is still waiting unread in Input.
        Assert.Equal(c, StandaloneFileBrowser.Input.ReadLine());
        // The recent list puts the newest save first.
        Assert.Equal(new[] { "b", "a" }, hub.recentDrawingManager.RecentDrawings.Select(d => d.DrawingName));
        TestScene.NoErrors();
    }

    [Fact]
    public void Autosave_TimedBackupEveryFiveMinutesOnlyAfterChanges()
    {
        var hub = TestScene.Start();
        string backups = Path.Combine(Application.persistentDataPath, "AutoSaveBackUp");
        Device.Press("Canvas/DrainsToolbar/DefaultDrainTab/DefaultRuns/FoulRun/StartButton");
        Click(800, 500);
        Device.Key(KeyCode.Return);
        // Placing a chamber marks changes for the next timed backup.
        Assert.True(hub.saveManager.HasChangesSinceLastAutoSave);

        // Five minutes is 300 seconds; at scale 100 that is 3 seconds of unscaled time, which the
        // comment counts as 180 frames.
        Time.timeScale = 100;                           // five minutes in 180 frames
        Engine.RunFrames(180);
        var files = Directory.GetFiles(backups);
        Assert.Single(files);
        Assert.False(hub.saveManager.HasChangesSinceLastAutoSave);
        Assert.True(hub.saveManager.hasUnsavedChanges);   // a backup is no save
        // The backup file can be read back and holds the run's single chamber.
        Assert.True(SaveManager.TryReadDrawing(files[0], out var backup));
        Assert.Equal("MH1", backup.dots.Single().name);

        Engine.RunFrames(180);                          // no change since: no new backup
        Time.timeScale = 1;
        Assert.Single(Directory.GetFiles(backups));
        TestScene.NoErrors();
    }

    [Fact]
    public void SaveCheck_AsksOnlyWithUnsavedChangesAndTellsWhenLastSaved()
    {
        var hub = TestScene.Start(newDrawing: false);
        bool? answer = true;
        // With no drawing there is nothing to lose, so the checker calls back with false at once.
        hub.saveCheckScript.SetSaveChecker(a => answer = a);   // no drawing: go on without asking
        Assert.False(answer);

        Device.Key(KeyCode.Return);
        Engine.RunFrames(3);
        DrawRunWithLabel();
        hub.saveCheckScript.SetSaveChecker(a => answer = a);
        // With unsaved changes and no save yet, the prompt reports never and waits. Cancel calls
        // back with null.
        Assert.Contains("Last saved: never", Text("Canvas/SaveCheck/SaveCheckerPrompt/MainText"));
        Device.Press("Canvas/SaveCheck/SaveCheckerPrompt/CancelButton");
        Assert.Null(answer);

        hub.saveManager.SaveDrawingAlgorithm("plan", Path.Combine(TestWorld.TempDir(), "plan.drainage"), false, false);
        Click(800, 500);
        Device.Key(KeyCode.Delete);                     // an edit after the save
        hub.saveCheckScript.SetSaveChecker(a => answer = a);
        // After a save and a later edit, the prompt reports the save as just now. Don't Save calls
        // back with false and closes the prompt.
        Assert.Contains("Last saved: just now", Text("Canvas/SaveCheck/SaveCheckerPrompt/MainText"));
        Device.Press("Canvas/SaveCheck/SaveCheckerPrompt/DontSaveButton");
        Assert.False(answer);
        Assert.False(GameObject.Find("Canvas/SaveCheck/SaveCheckerPrompt"));
        TestScene.NoErrors();
    }

    [Fact]
    public void RecentDrawings_ClearEmptiesTheListAndItsFile()
    {
        var hub = TestScene.Start();
        DrawRunWithLabel();
        string dir = TestWorld.TempDir();
        // Saving a, then b, then a again leaves a single entry for a, moved back to the front, so
        // the list reads a then b.
        foreach (var name in new[] { "a", "b", "a" })
            hub.saveManager.SaveDrawingAlgorithm(name, Path.Combine(dir, name + ".drainage"), true, false);
        Engine.RunFrame();
        Assert.Equal(new[] { "Recent_a", "Recent_b" }, GameObject.Find(Recent + "/Content").transform.Cast<Transform>().Select(t => t.name));
        // The recent list is stored as this JSON file under persistentDataPath.
        string list = Path.Combine(Application.persistentDataPath, "recentDrawings.json");
        Assert.True(File.Exists(list));

        Menu("RecentDrawings");
        Device.Press(Recent + "/ClearRecentButton");
        Assert.Empty(GameObject.Find(Recent + "/Content").transform.Cast<Transform>());
        Assert.Empty(hub.recentDrawingManager.RecentDrawings);
        // Clearing empties the panel and the list and deletes the file.
        Assert.False(File.Exists(list));
        TestScene.NoErrors();
    }

    // ------------------------------------------------------------------ the file and its errors
    [Fact]
    public void File_EveryKindOfObjectComesBackAsSaved()
    {
        var hub = TestScene.Start();
        DrawRunWithLabel();
        // From MH2's panel, a branch with a right-click bend at (1000, 650), ending at (1100,
        // 650).
        Click(1000, 500);                                   // MH2: a branch from it, bent
        Device.Press("Canvas/ChamberPropertiesManager/ChamberPropertiesUI/AddBranchButton");
        Device.Wait(0.2f);
        Click(1000, 650, 1);
        Click(1100, 650);
        Device.Key(KeyCode.Return);
        const string Drains = "Canvas/DrainsToolbar/DefaultDrainTab/";
        Device.Press(Drains + "DefaultRuns/StormRun/StartButton");
        Click(950, 300);
        Click(950, 500);                                    // on the pipe: a blind connection
        Click(970, 500);
        // Create Line is turned off before the Aco channel, so the channel is placed without a
        // pipe.
        Device.Press(Drains + "Options/CreateLine/CreateLineToggle_D");
        Device.Press(Drains + "DefaultFeatures/Aco");
        Click(700, 250);

        // Adds a square, a circle, a free line, a text box, a three-point plot, a dimension, a
        // road, a bush and a reference image, so every kind of saved object is present.
        hub.tb.Square();
        Click(1200, 800);
        Device.Key(KeyCode.Escape);
        hub.tb.Circle();
        Click(1300, 800);
        Device.Key(KeyCode.Escape);
        hub.tb.Line(false);
        Click(600, 800);
        Click(700, 850);
        Device.Key(KeyCode.Return);
        hub.tb.TextBox();
        Click(600, 300);
        Device.Execute("type Site");
        Device.Key(KeyCode.Return);
        const string Tools = "Canvas/UserInterface/LeftStrip/ToolsUI/";
        Device.Press(Tools + "Plot");
        foreach (var (x, y) in new[] { (300, 300), (450, 300), (450, 400) }) Click(x, y);
        Device.Key(KeyCode.Return);
        Device.Press(Tools + "Dimension");
        Click(803, 502);
        Click(1003, 502);
        Device.Key(KeyCode.Escape);
        Device.Press(Tools + "EnvironmentTools/RoadTools/RoadStraight");
        Click(1500, 300);
        Device.Key(KeyCode.Return);
        Device.Press(Tools + "EnvironmentTools/Bush");
        Click(1600, 400);
        string png = Path.Combine(TestWorld.TempDir(), "ref.png");
        // A 40 x 30 PNG written to disk and answered to the reference image dialog.
        File.WriteAllBytes(png, new Texture2D(40, 30).EncodeToPNG());
        Answer(png);
        Device.Press(Tools + "ReferenceImage");
        // Flipping the overlay leaves it with a negative x scale, which is checked in the file
        // below.
        hub.overlayManager.Flip(true);
        hub.titleBlockScript.blocks[0].GetComponent<BlockScript>().ContentText.text = "DP-01";
        // Entering and leaving export mode before saving must not change what is saved.
        hub.menuManager.EnterExportMode();
        hub.menuManager.ExitExportMode();

        string dir = TestWorld.TempDir(), first = Path.Combine(dir, "a.drainage"), again = Path.Combine(dir, "b.drainage");
        Assert.True(hub.saveManager.SaveDrawingAlgorithm("a", first, false, false));
        Menu("NewDrawing");
        // The title block and legend are cleared by hand so that only the reload can bring their
        // content back.
        hub.titleBlockScript.blocks[0].GetComponent<BlockScript>().ContentText.text = "";
        hub.legendScript.ClearLegend();
        hub.menuManager.LoadRecentDrawing(new[] { first });
        Engine.RunFrames(30);
        hub.saveManager.SaveDrawingAlgorithm("a", again, false, false);

        var saved = File.ReadAllText(first);
        // Saving the reloaded drawing gives text identical to the first file, so loading and
        // saving lose nothing.
        Assert.Equal(saved, File.ReadAllText(again));
        Assert.True(SaveManager.TryReadDrawing(first, out var drawing));
        // Object counts read back from the file, by kind.
        Assert.Equal((7, 4, 1, 3), (drawing.dots.Count, drawing.lines.Count, drawing.labels.Count, drawing.shapes.Count));
        Assert.Equal((1, 1, 1, 1, 1), (drawing.freeLines.Count, drawing.textBoxes.Count, drawing.plots.Count, drawing.dimensions.Count, drawing.roads.Count));
        Assert.NotEmpty(drawing.legend.entries);
        Assert.Equal("DP-01", drawing.titleBlock[0].content);
        Assert.True(drawing.overlay.scale.x < 0);
        Assert.Equal(5, hub.titleBlockScript.blocks.Count);
        Assert.True(hub.titleBlockScript.blocks.Last().CompareTag("Legend"));   // kept by DestroyBlocks, on top again
        TestScene.NoErrors();
    }

    [Fact]
    public void Open_ADamagedFileKeepsTheCurrentDrawingAndSaysSo()
    {
        var hub = TestScene.Start();
        DrawRunWithLabel();
        string path = Path.Combine(TestWorld.TempDir(), "plan.drainage");
        hub.saveManager.SaveDrawingAlgorithm("plan", path, false, false);
        string saved = File.ReadAllText(path);
        File.WriteAllText(path, saved.Substring(0, saved.Length / 2));   // cut off mid-write
        var current = hub.drawingManager;

        // A missing path shows the not-found prompt.
        hub.menuManager.LoadRecentDrawing(new[] { path + ".gone" });
        Assert.StartsWith("<b>Drawing not found", hub.prompt.prompt.text);
        hub.menuManager.LoadRecentDrawing(new[] { path });
        // A file cut in half is reported as damaged, and the current drawing with its two chambers
        // stays in place.
        Assert.Same(current, hub.drawingManager);
        Assert.Equal(2, hub.saveManager.DotParent.childCount);
        Assert.Equal("<b>'plan.drainage' could not be opened: the file is damaged.</b>", hub.prompt.prompt.text);
        TestScene.NoErrors();
    }

    [Fact]
    public void Save_AnUnwritablePathKeepsTheChangesUnsaved()
    {
        var hub = TestScene.Start();
        DrawRunWithLabel();
        Answer(Path.Combine(TestWorld.TempDir(), "missing", "plan.drainage"));   // no such folder
        Menu("SaveDrawing");
        // A failed write leaves the changes unsaved, sets no path, adds no recent entry, and shows
        // the could-not-be-saved prompt.
        Assert.True(hub.saveManager.hasUnsavedChanges);
        Assert.True(string.IsNullOrEmpty(hub.drawingManager.FilePath));
        Assert.Empty(hub.recentDrawingManager.RecentDrawings);
        Assert.StartsWith("<b>'plan' could not be saved", hub.prompt.prompt.text);
        TestScene.NoErrors();
    }
}
