/*
 * Drives the drawing tool through simulated input (Device presses, clicks and moves, each followed
 * by Engine frames) and checks the chambers, pipes, arrows and overlays it builds in the scene.
 * Each test starts with StartDrawing, which resets the scene and picks the Select tool. StartRun
 * then presses a run preset's start button, and TestScene's Place and EndRun add chambers and
 * finish the run. Chamber and Pipes read the results back from the tool's dotparent and
 * lineparent, and each test ends by asserting that no errors were logged.
 */
using System.Linq;
using DrainPlan;
using SaveBuildManagerNamespace;
using UnityEngine;
using Xunit;
using static TestScene;

/// <summary>
/// Drainage runs: chambers and pipes placed from the presets and features, bends, branches, blind
/// connections, combine mode, Aco channels, and the arrows, overlays and references of each pipe.
/// Screen (960, 540) is world (0, 0); 1 pixel is 1000 / 1080 world units.
/// </summary>
public class RunsTests
{
    /// <summary>
    /// Path prefix of the default drain tab; the run presets, features and options are all found
    /// below it.
    /// </summary>
    const string Tab = "Canvas/DrainsToolbar/DefaultDrainTab/";

    /// <summary>
    /// Gives a fresh scene with the Select tool active and returns its hub. Two frames run after
    /// the press, before the test sends its first placement input.
    /// </summary>
    static UIServiceHub StartDrawing()
    {
        Device.Move(1900, 1000);   // leaves what the last scene hovered while it still has its camera
        var hub = TestScene.Start();
        Device.Press("Canvas/UserInterface/LeftStrip/ToolsUI/Select");
        Engine.RunFrames(2);
        return hub;
    }

    /// <summary>
    /// Presses the StartButton of the named preset under DefaultRuns, so "FoulRun" presses Tab +
    /// "DefaultRuns/FoulRun/StartButton". Three frames then run before any chamber is placed.
    /// </summary>
    static void StartRun(string preset)
    {
        Device.Press(Tab + "DefaultRuns/" + preset + "/StartButton");
        Engine.RunFrames(3);
    }

    /// <summary>
    /// Looks a chamber up by its scene name, such as "MH1". GameObject.Find returns null for an
    /// unknown name, so a missing chamber throws here instead of yielding null.
    /// </summary>
    static ChamberProperties Chamber(string name) => GameObject.Find(name).GetComponent<ChamberProperties>();

    /// <summary>
    /// Collects every pipe under lineparent, including those nested in run containers such as
    /// Run_Foul_001, in hierarchy order. The tests index this array on the assumption that it
    /// follows placement order.
    /// </summary>
    static lineController[] Pipes(UIServiceHub hub) => hub.drainageTool.lineparent.GetComponentsInChildren<lineController>();

    /// <summary>A Foul run MH1 - MH2, ended; the chambers sit at screen (800, 500) and (1000, 500).</summary>
    static void FoulPipe()
    {
        StartRun("FoulRun");
        Place(800, 500);
        Place(1000, 500);
        EndRun();
    }

    [Fact]
    public void Run_FoulRunWithABendPlacesNamedChambersJoinedByPipes()
    {
        var hub = StartDrawing();
        var tool = hub.drainageTool;
        StartRun("FoulRun");
        Place(800, 500);
        Place(900, 500);
        Place(900, 600, 1);   // right click: a bend
        Place(1000, 600);
        // The run is still open, so moving the cursor lets the ghost chamber and ghost line
        // preview the next placement.
        Device.Move(1100, 650);
        Engine.RunFrames(2);

        // While a run is open, the run data bar names the active preset.
        Assert.Contains("Foul", GameObject.Find("Canvas/UserInterface/EditModeUI/RunDataBar/RunDataText").GetComponent<TMPro.TMP_Text>().text);
        Assert.True(hub.drainagePreviewHandler.ghostInstance.activeSelf && hub.drainagePreviewHandler.ghostLine.enabled);
        EndRun();

        // Ending the run returns the tool to no placement.
        Assert.Equal(PlacementType.None, tool.placementType);
        var names = tool.dotparent.GetComponentsInChildren<ChamberProperties>().Select(c => c.name).ToArray();
        // Manholes are numbered across the run as MH1, MH2, MH3, while the right-click bend gets
        // its own count as Node1.
        Assert.Equal(new[] { "MH1", "MH2", "Node1", "MH3" }, names);

        // Expected world width of a chamber: the style size in millimetres is divided by 1000 and
        // multiplied by 14.4, so a 1000 mm style would span 14.4 world units.
        var size = SceneBuilder.Library.GetStyle(DrainStyle.MH_Square_Filled).styleSizeMM.x / 1000f * 14.4f;
        var corners = new Vector3[4];
        ((RectTransform)Chamber("MH1").transform).GetWorldCorners(corners);
        // GetWorldCorners fills the corners as bottom-left, top-left, top-right, bottom-right, so
        // corners[2].x minus corners[0].x is the width; it is compared to two decimal places.
        Assert.Equal(size, corners[2].x - corners[0].x, 2);

        var pipes = Pipes(hub);
        // Four chambers give three pipes, all in one run container, and each pipe joins two
        // consecutive chambers.
        Assert.Equal(3, pipes.Length);
        Assert.All(pipes, p => Assert.Equal("Run_Foul_001", p.transform.parent.name));
        Assert.Equal(new[] { "MH1", "MH2" }, pipes[0].dots.Select(d => d.name));
        Assert.Equal(new[] { "MH2", "Node1" }, pipes[1].dots.Select(d => d.name));
        Assert.Equal(new[] { "Node1", "MH3" }, pipes[2].dots.Select(d => d.name));
        // Colours are compared as Color32 bytes, so float rounding in the line colour cannot fail
        // the check.
        var foul = (Color32)hub.drainToolbar.foulPreset.lineConfig.lineColor;
        foreach (var p in pipes)
        {
            Assert.Equal(foul, (Color32)p.lineRenderer.startColor);
            Assert.Single(p.arrowlinerenderer.GetComponentsInChildren<LineRenderer>());
            var overlay = Assert.Single(p.AddOverlaysScript.GetComponentsInChildren<OverlayLine>());
            Assert.Same(p.AddOverlaysScript.reference.gameObject, overlay.BindedRef);
            // Each pipe is also registered on its first chamber, which is how a chamber finds the
            // pipes leaving it.
            Assert.Contains(p, p.dots[0].LineControllers);
        }
        TestScene.NoErrors();
    }

    [Fact]
    public void Run_EachPresetStartsWithItsStyleSizeFromTheLibrary()
    {
        var hub = StartDrawing();
        var tb = hub.drainToolbar;
        // The three built-in options are found by path and the custom ones under
        // defaultCustomPresetsParent. The presets array is built in the same order, so presets[i]
        // belongs to the i-th option.
        var options = new[] { "FoulRun", "StormRun", "CombinedRun" }
            .Select(n => GameObject.Find(Tab + "DefaultRuns/" + n).GetComponent<RunPresetOption>())
            .Concat(tb.defaultCustomPresetsParent.GetComponentsInChildren<RunPresetOption>());
        var presets = new[] { tb.foulPreset, tb.stormPreset, tb.combinedPreset }.Concat(tb.customPresets).ToArray();
        int i = 0;
        foreach (var option in options)
        {
            Vector2 p = Device.ScreenPoint(option.startButton.gameObject);
            Device.Click(p.x, p.y);
            Engine.RunFrames(2);
            Assert.Same(presets[i++], hub.drainageTool.activePreset);
            var style = SceneBuilder.Library.GetStyle(hub.drainageTool.activePreset.selectedStyle);
            // Starting a run sets the tool's node size to the styleSizeMM of the preset's selected
            // style in the library.
            Assert.Equal(style.styleSizeMM, hub.drainageTool.currentNodeSize);
            // Escape leaves this run before the next option is tried.
            Device.Key(KeyCode.Escape);
        }
        // Six options were pressed: three built-in ones and three under
        // defaultCustomPresetsParent. This check also proves the loop ran at all.
        Assert.Equal(6, i);
        TestScene.NoErrors();
    }

    [Fact]
    public void Run_BranchStartsFromTheHoveredChamberByTheQuickPromptAndFromThePanel()
    {
        var hub = StartDrawing();
        var tool = hub.drainageTool;
        FoulPipe();
        var mh1 = Chamber("MH1");
        var mh2 = Chamber("MH2");

        // Moving away first makes the move onto MH2 a fresh entry, so the hover prompt appears.
        Device.Move(700, 300);
        Device.Move(1000, 500);   // hovering MH2 shows the quick prompt beside it
        Engine.RunFrames(3);
        Device.Press("Canvas/QuickPrompts/AddBranchPrompt/AddBranchButton");
        // Branch mode starts from the hovered chamber, which the tool holds as previousNode.
        Assert.True(tool.Branch);
        Assert.Same(mh2, tool.previousNode);
        Place(1000, 400);
        EndRun();

        // The branch pipe is the last one placed. It joins MH2 to the new MH3, is marked upstream,
        // and sits in a second run container, Run_Foul_002.
        var branch = Pipes(hub).Last();
        Assert.True(branch.isbranched);
        Assert.Same(mh2, branch.dots[0]);
        Assert.Equal("MH3", branch.dots[1].name);
        Assert.Equal(Direction.Upstream, branch.direction);
        Assert.Equal("Run_Foul_002", branch.transform.parent.name);

        Device.Move(800, 500);
        Engine.RunFrames(3);
        // A second route to branching: selecting MH1 opens its properties panel, whose
        // AddBranchButton starts the branch from MH1.
        Device.Click(800, 500);   // select MH1: its panel opens
        Engine.RunFrames(2);
        Device.Press("Canvas/ChamberPropertiesManager/ChamberPropertiesUI/AddBranchButton");
        Device.Wait(0.2f);
        Assert.True(tool.Branch);
        Assert.Same(mh1, tool.previousNode);
        TestScene.NoErrors();
    }

    [Fact]
    public void Run_BlindConnectionJoinsTheMiddleOfAPipe_RightClickCancels()
    {
        var hub = StartDrawing();
        var tool = hub.drainageTool;
        FoulPipe();
        var pipe = Pipes(hub).Single();

        // A Storm run begins above the Foul pipe, and the next click lands on that pipe.
        StartRun("StormRun");
        Place(850, 300);
        Device.Move(850, 500);
        Device.Click(850, 500);   // on the pipe: a blind point previews on it
        Engine.RunFrames(2);
        Assert.Equal(PlacementType.Blind, tool.placementType);
        Assert.Same(pipe, tool.CoreLine);
        // A right click cancels the blind point. It also ends the whole run, so the pipe keeps its
        // two chambers.
        Device.Click(850, 500, 1);
        Engine.RunFrames(2);
        Assert.Equal(PlacementType.None, tool.placementType);
        Assert.Null(tool.FocusedOverlay);
        Assert.Null(tool.previousNode);   // the run ends: the next one starts afresh
        // The cancelled preview left nothing inserted into the pipe.
        Assert.Equal(2, pipe.dots.Count);

        StartRun("StormRun");
        Place(900, 300);
        var from = tool.previousNode;
        Device.Move(900, 500);
        Device.Click(900, 500);
        Engine.RunFrames(2);
        Device.Move(920, 500);
        // Twenty frames let the blind point and its pipe finish building before the checks.
        Device.Click(920, 500);   // confirms at the previewed point
        Engine.RunFrames(20);

        Assert.Equal(PlacementType.None, tool.placementType);
        // The blind point is inserted between the pipe's two chambers as dots[1] and is named "BP
        // 1".
        Assert.Equal(3, pipe.dots.Count);
        var blind = pipe.dots[1];
        Assert.True(blind.ChamberBlind);
        Assert.Equal("BP 1", blind.name);
        Assert.Equal(-36f, blind.transform.position.y, 2);
        // The pipe now carries two overlay lines where it had one before.
        Assert.Equal(2, pipe.AddOverlaysScript.GetComponentsInChildren<OverlayLine>().Length);
        var blindLine = Pipes(hub).Single(p => p.blindline);
        // A separate blind line joins the Storm run's last chamber to the blind point, and both
        // pipes are listed on that point.
        Assert.Equal(new[] { from, blind }, blindLine.dots);
        Assert.Contains(pipe, blind.LineControllers);
        Assert.Contains(blindLine, blind.LineControllers);

        // Blind points out of corridor order are sorted in their own places: a regular chamber between them stays.
        var far = tool.CreateNode(pipe.dots[2].transform.position - Vector3.right * 20, new DrainConfig { styleSizeMM = new Vector2(400, 400) }, isBlind: true);
        var sorted = new[] { pipe.dots[0], blind, from, far, pipe.dots[2] };
        // After this insert the dots read [MH1, far, from, blind, MH2]. After one frame the blind
        // points in slots 1 and 3 swap into corridor order, giving [MH1, blind, from, far, MH2],
        // while the regular chamber from keeps slot 2.
        pipe.dots.InsertRange(1, new[] { far, from });
        Engine.RunFrame();
        Assert.Equal(sorted, pipe.dots);
        TestScene.NoErrors();
    }

    [Fact]
    public void Run_ShiftOverAChamberCombinesIntoIt()
    {
        var hub = StartDrawing();
        var tool = hub.drainageTool;
        FoulPipe();
        var mh2 = Chamber("MH2");

        StartRun("StormRun");
        Place(1000, 300);
        Device.Execute("hold LeftShift");
        // This point is inside MH2's rectangle but off its centre, so the check below can tell a
        // snap from the cursor position.
        Device.Move(1003, 497);
        Engine.RunFrames(2);
        // Holding Shift over a chamber switches placement to Combine.
        Assert.Equal(PlacementType.Combine, tool.placementType);
        Device.Click(1003, 497);
        Engine.RunFrames(20);

        var joint = tool.previousNode;
        // The placed joint is a combine node with no drawing style of its own.
        Assert.True(joint.isCombineNode);
        Assert.Equal(DrainStyle.None, joint.drainStyle);
        var rect = (RectTransform)mh2.transform;
        // Containment is tested in MH2's local space, because its rect is expressed in local
        // coordinates.
        Assert.True(rect.rect.Contains(rect.InverseTransformPoint(joint.transform.position)));
        Assert.NotEqual(mh2.transform.position, joint.transform.position);   // where the cursor was, not snapped
        // Both the new pipe and MH2's existing pipe end up with arrow size 4.5.
        Assert.Equal(4.5f, tool.CurrentLine.arrowlinerenderer.arrowSize);
        Assert.Equal(4.5f, mh2.line.arrowlinerenderer.arrowSize);

        // Releasing Shift returns the tool to ordinary chamber placement.
        Device.Execute("release LeftShift");
        Engine.RunFrames(2);
        Assert.Equal(PlacementType.Chamber, tool.placementType);
        TestScene.NoErrors();
    }

    [Fact]
    public void Run_AFeatureWithContinuePlacingStartsAgainAfterEnter()
    {
        var hub = StartDrawing();
        var tool = hub.drainageTool;
        // Continue placing keeps the feature active after a run ends.
        Device.Press(Tab + "Options/ContinuePlace/ContinuePlaceToggle_D");
        Device.Press(Tab + "DefaultFeatures/Gully");
        Engine.RunFrames(3);
        Place(700, 700);
        Assert.Equal(PlacementType.Line, tool.placementType);   // create line: a pipe follows the gully
        // The pipe that follows the gully ends at a plain node, named Node1.
        Place(760, 700);
        EndRun();

        // With continue placing on, Enter goes back to placing the gully feature instead of ending
        // placement.
        Assert.Equal(PlacementType.Feature, tool.placementType);
        Assert.Equal(DrainStyle.Gully, tool.currentDrainStyle);
        var gully = Chamber("G1");
        // A gully belongs to the Storm sewer type.
        Assert.Equal(SewerType.Storm, gully.sewerType);
        Assert.Equal(new[] { "G1", "Node1" }, Pipes(hub).Single().dots.Select(d => d.name));
        // The next feature placed is numbered G2.
        Place(700, 800);
        Assert.NotNull(GameObject.Find("G2"));
        TestScene.NoErrors();
    }

    [Fact]
    public void Run_AcoChannelIsPlacedDraggedAndDeleted_AlsoByTheFeaturePlacer()
    {
        var hub = StartDrawing();
        // Turns Create Line off, so placing the channel ends placement instead of starting a pipe,
        // as the None check below shows.
        Device.Press(Tab + "Options/CreateLine/CreateLineToggle_D");
        Device.Press(Tab + "DefaultFeatures/Aco");
        Engine.RunFrames(3);
        Place(700, 300);

        var aco = Object.FindFirstObjectByType<AcoScript>();
        Assert.True(aco.Point.gameObject.activeSelf);
        Assert.Equal("ACO1", aco.Point.name);
        Assert.Equal(PlacementType.None, hub.drainageTool.placementType);
        var cfg = SceneBuilder.Library.GetStyle(DrainStyle.Aco);
        // The channel is sized from the Aco style the same way chambers are: millimetres divided
        // by 1000, times 14.4.
        Assert.Equal(cfg.styleSizeMM / 1000f * 14.4f, ((RectTransform)aco.transform).sizeDelta);

        var start = aco.transform.position;
        Vector2 grip = Device.ScreenPoint(aco.gameObject) + new Vector2(6, 0);   // the channel beside its point
        Device.Move(grip.x, grip.y);
        // The drag moves in two steps while the button is held, and the channel must end up away
        // from its start.
        Device.Execute("down left");
        Device.Move(grip.x + 20, grip.y + 10);
        Device.Move(grip.x + 40, grip.y + 20);
        Device.Execute("up left");
        Assert.NotEqual(start, aco.transform.position);

        // A click on empty space clears any selection before the channel is clicked again to
        // select it.
        Device.Click(1400, 800);
        Vector2 at = Device.ScreenPoint(aco.gameObject) + new Vector2(6, 0);
        Device.Click(at.x, at.y);
        Assert.True(aco.selected);
        Device.Key(KeyCode.Delete);
        // After Delete the object is destroyed. Unity's overloaded == treats a destroyed object as
        // null, which xUnit's Assert.Null would not, so == is used here.
        Assert.True(aco == null);

        // The feature placer route: SelectAco, then a click places a channel named "Aco".
        hub.drainageFeature.SelectAco();
        Device.Wait(0.3f);
        Device.Move(900, 700);
        Device.Click(900, 700);
        var placed = GameObject.Find("Aco");
        Assert.True(placed.GetComponent<AcoScript>().Point.gameObject.activeSelf);
        Assert.True(hub.gridManager.SnapToSquare);   // the next ghost still snaps to squares
        // Return ends the feature placer.
        Device.Key(KeyCode.Return);
        Assert.False(hub.drainageFeature.isPlacingObject);
        TestScene.NoErrors();
    }

    [Fact]
    public void Preview_AQuickSecondFlashRestoresTheChamberAndAHiddenGhostLeavesNoRouteOrLanes()
    {
        var hub = StartDrawing();
        var preview = hub.drainagePreviewHandler;
        var ghost = (RectTransform)preview.ghostInstance.transform;
        Device.Press(Tab + "CreateNewPreset/StartButton");
        Engine.RunFrames(3);
        Device.Press("Canvas/RunPresetEditorPanel/SaveButton");   // a preset with no chamber style
        // The saved preset appears as the fourth child, index 3, under defaultCustomPresetsParent.
        Vector2 start = Device.ScreenPoint(hub.drainToolbar.defaultCustomPresetsParent.GetChild(3).GetComponent<RunPresetOption>().startButton.gameObject);
        Device.Click(start.x, start.y);
        Place(800, 500);
        Device.Move(900, 500);
        Engine.RunFrames(2);
        // The ghost's size before the two right clicks, for comparison once they have passed.
        var size = ghost.sizeDelta;
        Device.Click(900, 500, 1);
        Engine.RunFrames(2);
        Device.Click(900, 500, 1);
        Device.Wait(0.3f);
        // After two quick right clicks and 0.3 seconds, the ghost's sizeDelta must be back to the
        // value recorded before them.
        Assert.Equal(size, ghost.sizeDelta);
        EndRun();

        // A Storm pipe at screen y 700, for the Foul ghost to pass over later.
        StartRun("StormRun");
        Place(800, 700);
        Place(1000, 700);
        EndRun();
        // Edits the Foul preset, stepping its pipe option with Next and saving, before the Foul
        // run below is started.
        Device.Press(Tab + "DefaultRuns/FoulRun/EditButton");
        Engine.RunFrames(2);
        Device.Press("Canvas/RunPresetEditorPanel/Pipes/Next");
        Device.Press("Canvas/RunPresetEditorPanel/SaveButton");
        StartRun("FoulRun");
        Place(900, 300);
        Device.Key(KeyCode.C);   // a HydroBrake: the line enters the ghost through its port
        Device.Move(900, 450);
        Engine.RunFrames(2);
        // The preview's lanes are its LineRenderers whose names begin with GhostParallel; two are
        // enabled while the ghost is shown.
        var lanes = preview.GetComponentsInChildren<LineRenderer>().Where(l => l.name.StartsWith("GhostParallel")).ToArray();
        Assert.Equal(2, lanes.Count(l => l.enabled));
        Device.Move(900, 700);   // over the Storm pipe the ghost hides: the line ends at the cursor
        Engine.RunFrames(2);
        Assert.Equal(2, preview.ghostLine.positionCount);
        // With the ghost hidden, the ghost line has only two points and ends at the world cursor.
        TestWorld.Near(hub.cursor.worldCursor.transform.position, preview.ghostLine.GetPosition(1));
        Device.Click(900, 700);   // a blind connection previews one line
        Engine.RunFrames(2);
        // Once the blind preview starts, no lane stays enabled.
        Assert.DoesNotContain(lanes, l => l.enabled);
        EndRun();

        Device.Press(Tab + "Options/CreateLine/CreateLineToggle_D");   // no line: a right click ends the run
        StartRun("FoulRun");
        Device.Move(1300, 300);
        Engine.RunFrames(2);
        Device.Click(1300, 300, 1);
        Device.Wait(0.3f);   // the flash started by the right click does not outlive the run
        // The right click ended the run, and after 0.3 seconds the tool is still out of placement.
        Assert.Equal(PlacementType.None, hub.drainageTool.placementType);
        TestScene.NoErrors();
    }

    [Fact]
    public void Arrows_FollowCountDirectionTypeAndVisibility()
    {
        var hub = StartDrawing();
        FoulPipe();
        var pipe = Pipes(hub).Single();
        var arrows = pipe.arrowlinerenderer;
        // a and b are the pipe's two ends, from its LineRenderer.
        Vector3 a = pipe.lineRenderer.GetPosition(0), b = pipe.lineRenderer.GetPosition(1);
        LineRenderer[] Drawn() => arrows.GetComponentsInChildren<LineRenderer>();

        pipe.SetArrowCount(3);
        Engine.RunFrame();
        var drawn = Drawn();
        Assert.Equal(3, drawn.Length);
        for (int i = 0; i < 3; i++)   // chevrons centred at 1/4, 1/2 and 3/4, tips downstream
        {
            // For i = 0, the chevron is centred at Lerp(a, b, 0.25). Its middle point, the tip,
            // lies half an arrowSize further along a to b, that is, downstream.
            TestWorld.Near(Vector3.Lerp(a, b, (i + 1) / 4f) + (b - a).normalized * arrows.arrowSize / 2, drawn[i].GetPosition(1));
            // Three points make an open chevron.
            Assert.Equal(3, drawn[i].positionCount);
        }

        pipe.SetLineDirection(Direction.Upstream);
        arrows.UpdateArrows();
        // Upstream flips the tip, which now lies half an arrowSize back toward a from the quarter
        // point.
        TestWorld.Near(Vector3.Lerp(a, b, 0.25f) - (b - a).normalized * arrows.arrowSize / 2, Drawn()[0].GetPosition(1));

        pipe.SetLineDirection(Direction.Both);
        pipe.SetArrowType(ArrowType.Solid);
        Engine.RunFrame();
        // Both directions with three arrows give six solid arrows. Each has its first point
        // repeated as its fourth, closing the triangle.
        Assert.Equal(6, Drawn().Length);
        Assert.All(Drawn(), d => Assert.Equal(d.GetPosition(0), d.GetPosition(3)));   // closed triangles

        pipe.SetLineDirection(Direction.None);
        arrows.UpdateArrows();
        Engine.RunFrame();
        // Direction None draws no arrows.
        Assert.Empty(Drawn());

        pipe.SetLineDirection(Direction.Downstream);
        arrows.isCreate = false;
        arrows.UpdateArrows();
        Engine.RunFrame();
        // With isCreate false, even a downstream pipe draws no arrows.
        Assert.Empty(Drawn());
        TestScene.NoErrors();
    }
}
