/*
 * Exercises the action manager's undo and redo against drainage runs and shapes. Drawing snapshots
 * the dumped lines under the Untitled pen canvas in sorted order, so a whole drawing can be
 * compared step by step; the other helpers find chambers by name, list pipes under the line parent
 * and read whether buttons are interactable. The tests check that each replay restores the exact
 * state, codes, parents and links, that the buttons follow the history, and that a failed replay
 * keeps the history intact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestScene;

/// <summary>
/// Undo and redo: the buttons follow the history, and each recorded action is replayed back and
/// forward. A Foul run is placed at screen (800, 500), (1000, 500), (1000, 700), (1200, 700).
/// </summary>
public class UndoTests
{
    const string UndoButton = "Canvas/UndoRedo/UndoButton";
    const string RedoButton = "Canvas/UndoRedo/RedoButton";

    /// <summary>
    /// Runs 20 frames after the press, so the replayed action and the button states have settled
    /// before assertions.
    /// </summary>
    static void Press(string path)
    {
        Device.Press(path);
        Engine.RunFrames(20);
    }

    /// <summary>
    /// Gives null when no object has that name, so tests can also check that a chamber is absent.
    /// </summary>
    static ChamberProperties Chamber(string name) => GameObject.Find(name)?.GetComponent<ChamberProperties>();

    static lineController[] Pipes(UIServiceHub hub) => hub.drainageTool.lineparent.GetComponentsInChildren<lineController>();

    static bool Interactable(string path) => GameObject.Find(path).GetComponent<Button>().interactable;

    /// <summary>The drawn chambers, pipes and labels as dumped, in path order.</summary>
    static string Drawing()
    {
        // The pointer is parked at (1700, 150) and 20 frames run before every dump, so each
        // snapshot is taken under the same conditions.
        Device.Move(1700, 150);
        Engine.RunFrames(20);
        var drawn = Engine.Dump().Split('\n').Where(l => l.StartsWith("Drawings/Untitled/PenCanvas/"));
        // Ordinal sorting makes the snapshot independent of creation order, so a restored object
        // at a new hierarchy index still matches.
        return string.Join("\n", drawn.OrderBy(l => l, StringComparer.Ordinal));
    }

    // ------------------------------------------------------------------ jobs

    [Fact]
    public void UndoRedo_ARunMovedCutAndEditedStepsBackToEmptyAndForward_TheDrawingMatchesEachStep()
    {
        var hub = StartDrawing();
        // steps[0] is the empty drawing, and each of the eight following actions adds one
        // snapshot, giving indices 0 to 8.
        var steps = new List<string> { Drawing() };
        Assert.False(Interactable(UndoButton));
        Assert.False(Interactable(RedoButton));

        foreach (var (x, y) in new[] { (800, 500), (1000, 500), (1000, 700), (1200, 700) })
        {
            Place(x, y);
            // The fourth placement ends the run before its snapshot is taken.
            if (x == 1200) EndRun();
            steps.Add(Drawing());
        }
        Drag(1000, 500, 1000, 400);
        Click(1400, 900);
        steps.Add(Drawing());
        Click(1000, 700);
        Device.Key(KeyCode.Delete);   // MH3 with its two pipes
        steps.Add(Drawing());
        Click(1000, 400);
        Device.Wait(0.2f);   // the panel focuses its Ref field
        Device.Execute("type A1");
        Device.Key(KeyCode.Return);
        Click(1400, 900);
        steps.Add(Drawing());
        Click(900, 450);   // the pipe MH1 - MH2, the run's last
        Device.Key(KeyCode.Delete);
        Click(1400, 900);
        steps.Add(Drawing());
        // All nine snapshots differ, so a replay that skips or repeats a step cannot match by
        // chance.
        Assert.Equal(9, steps.Distinct().Count());
        Assert.True(Interactable(UndoButton));
        Assert.False(Interactable(RedoButton));

        // Walks back from the last state: after undoing to step k the drawing must equal steps[k],
        // with Undo enabled only while k is above 0.
        for (int k = 7; k >= 0; k--)
        {
            Press(UndoButton);
            Assert.Equal(steps[k], Drawing());
            Assert.Equal(k > 0, Interactable(UndoButton));
            Assert.True(Interactable(RedoButton));
        }
        Assert.False(hub.undoRedoButtonScript.undoButton_1.interactable);   // the File menu's too
        Assert.True(hub.undoRedoButtonScript.redoButton_1.interactable);
        // Redo walks forward through steps 1 to 8, and the Redo button turns off only after the
        // last one.
        for (int k = 1; k <= 8; k++)
        {
            Press(RedoButton);
            Assert.Equal(steps[k], Drawing());
            Assert.True(Interactable(UndoButton));
            Assert.Equal(k < 8, Interactable(RedoButton));
        }
        TestScene.NoErrors();
    }

    [Fact]
    public void UndoCreate_TakesTheChamberWithItsPipeAndRun_RedoBringsThemBackUnderTheirCodes()
    {
        // Two points give MH1, MH2 and one pipe in Run_Foul_001.
        var hub = StartRun((800, 500), (1000, 500));
        var actions = hub.actionManager;
        var mh1 = Chamber("MH1");
        string code = Chamber("MH2").code;
        var pipe = Pipes(hub).Single();
        string pipeCode = pipe.code;
        Color colour = pipe.LineColor;

        // Undoing the second chamber's creation removes it, its pipe and the emptied run, and
        // unlinks the pipe from MH1.
        actions.Undo();
        Engine.RunFrames(20);
        Assert.Null(GameObject.Find("MH2"));
        Assert.Empty(Pipes(hub));
        Assert.Equal(0, hub.drainageTool.lineparent.childCount);
        Assert.Empty(mh1.LineControllers);

        actions.Redo();
        Engine.RunFrames(20);
        var mh2 = Chamber("MH2");
        // Redo must bring back the same codes, run name, colour, chamber order and links, and end
        // the pipe's renderer at MH2.
        Assert.Equal(code, mh2.code);
        pipe = Pipes(hub).Single();
        Assert.Equal(pipeCode, pipe.code);
        Assert.Equal("Run_Foul_001", pipe.transform.parent.name);
        Assert.Equal(colour, pipe.LineColor);
        Assert.Equal(new[] { mh1, mh2 }, pipe.dots);
        Assert.Same(pipe, mh1.line);
        Assert.Same(pipe, mh2.line);
        Assert.Equal(mh2.transform.position, pipe.lineRenderer.GetPosition(pipe.lineRenderer.positionCount - 1));
        Assert.True(actions.CanUndo);
        Assert.False(actions.CanRedo);   // the replays recorded nothing
        TestScene.NoErrors();
    }

    [Fact]
    public void UndoRunAwareDelete_RestoresTheChamberBothPipesAndTheirRun_RedoDeletesThemAgain()
    {
        var hub = StartRun((800, 500), (1000, 500), (1000, 700));
        var actions = hub.actionManager;
        var run = hub.drainageTool.lineparent.Find("Run_Foul_001");
        // Keeps the run's local position to check that it comes back exactly where it was.
        Vector3 runAt = run.localPosition;
        string[] codes = Pipes(hub).Select(p => p.code).ToArray();
        Click(1000, 500);
        Device.Key(KeyCode.Delete);
        Engine.RunFrames(2);
        Assert.Null(GameObject.Find("MH2"));
        Assert.Equal(0, hub.drainageTool.lineparent.childCount);

        for (int round = 0; round < 2; round++)   // the second undo restores what the redo took
        {
            actions.Undo();
            Engine.RunFrames(20);
            var mh2 = Chamber("MH2");
            var pipes = Pipes(hub);
            // Both pipes come back with their codes in order, each between its original chambers,
            // and MH2 lists both of them.
            Assert.Equal(codes, pipes.Select(p => p.code));
            Assert.Equal(runAt, hub.drainageTool.lineparent.Find("Run_Foul_001").localPosition);
            Assert.Equal(new[] { "MH1", "MH2" }, pipes[0].dots.Select(d => d.name));
            Assert.Equal(new[] { "MH2", "MH3" }, pipes[1].dots.Select(d => d.name));
            Assert.Equal(pipes, mh2.LineControllers);
            Assert.Same(pipes[0], Chamber("MH1").line);
            Assert.Same(pipes[1], Chamber("MH3").line);

            actions.Redo();
            Engine.RunFrames(2);
            Assert.Null(GameObject.Find("MH2"));
            Assert.Empty(Pipes(hub));
        }
        Assert.False(actions.CanRedo);
        TestScene.NoErrors();
    }

    [Fact]
    public void UndoMove_PutsTheChamberBackAndItsPipesFollow_RedoMovesItAgain()
    {
        var hub = StartRun((800, 500), (1000, 500), (1000, 700));
        var mh2 = Chamber("MH2");
        Vector3 before = mh2.transform.localPosition;
        Drag(1000, 500, 1000, 400);
        Vector3 after = mh2.transform.localPosition;
        Assert.NotEqual(before, after);
        var pipes = Pipes(hub);

        Press(UndoButton);
        Assert.Equal(before, mh2.transform.localPosition);
        // Both pipe ends at MH2, the end of the first pipe and the start of the second, follow the
        // chamber back.
        Assert.Equal(mh2.transform.position, pipes[0].lineRenderer.GetPosition(1));
        Assert.Equal(mh2.transform.position, pipes[1].lineRenderer.GetPosition(0));

        Press(RedoButton);
        Assert.Equal(after, mh2.transform.localPosition);
        Assert.Equal(mh2.transform.position, pipes[0].lineRenderer.GetPosition(1));
        TestScene.NoErrors();
    }

    [Fact]
    public void UndoStyleEdit_SwapsTheAcoBackForTheChamberOnItsPipes_RedoSwapsAgain()
    {
        var hub = StartRun((800, 500), (1000, 500), (1000, 700));
        var cpm = hub.chamberPropertiesManager;
        string code = Chamber("MH2").code;
        string[] pipes = Pipes(hub).Select(p => p.code).ToArray();
        Click(1000, 500);
        Device.Press("Canvas/ChamberPropertiesManager/ChamberPropertiesUI/StyleRow/editStyleBttn");
        // Choosing category 2 and then the Aco option restyles MH2 before the click at (1400,
        // 900).
        cpm.OnCategorySelected(2);
        Device.Press("Canvas/ChamberPropertiesManager/ChamberPropertiesUI/stylePanel/FeaturesStyleOptions/Aco");
        Engine.RunFrames(2);
        Click(1400, 900);

        foreach (bool undo in new[] { true, false })
        {
            if (undo) hub.actionManager.Undo(); else hub.actionManager.Redo();
            Engine.RunFrames(20);
            // The chamber is looked up by code after each replay instead of keeping a reference
            // across the swap; its tag and the Aco count show which form is present.
            var chamber = hub.actionManager.FindChamberByCode(code);
            Assert.Equal(undo ? "Chamber" : "Aco", chamber.tag);
            Assert.Equal(undo ? 0 : 1, UnityEngine.Object.FindObjectsByType<AcoScript>(FindObjectsSortMode.None).Length);
            Assert.Equal(pipes, Pipes(hub).Select(p => p.code));
            // Both pipes keep their codes and still include the swapped object among their dots.
            Assert.All(Pipes(hub), p => Assert.Contains(chamber, p.dots));
            Assert.Equal(2, chamber.LineControllers.Count);
        }
        TestScene.NoErrors();
    }

    [Fact]
    public void UndoShape_DeleteMoveAndCreateStepBackByCode_RedoStepsForward()
    {
        var hub = TestScene.Start();
        hub.tb.Square();
        // Places a square at screen (760, 640), drags it to (800, 600) and deletes it, which
        // records create, move and delete entries.
        Device.Click(760, 640);
        Device.Key(KeyCode.Escape);
        var square = hub.shapeTool.SquareParent.GetComponentInChildren<ShapeScript>();
        string code = square.code;
        Vector3 placed = square.transform.localPosition;
        Drag(760, 640, 800, 600);
        Vector3 moved = square.transform.localPosition;
        Click(800, 600);
        hub.ShapeEditor.DeleteShape();
        Engine.RunFrames(2);

        var actions = hub.actionManager;
        // Each undo steps back one entry: the delete restores the square under its code at the
        // moved position, the move returns it to where it was placed, and the create removes it.
        actions.Undo();
        Engine.RunFrames(2);
        square = hub.shapeTool.SquareParent.GetComponentInChildren<ShapeScript>();
        Assert.Equal(code, square.code);
        Assert.Equal(moved, square.transform.localPosition);
        actions.Undo();
        Engine.RunFrames(2);
        square = hub.shapeTool.SquareParent.GetComponentInChildren<ShapeScript>();
        Assert.Equal(placed, square.transform.localPosition);
        actions.Undo();
        Engine.RunFrames(2);
        Assert.Null(hub.shapeTool.SquareParent.GetComponentInChildren<ShapeScript>());

        // Two redos with no frames between them replay the create and the move; the third redo
        // deletes the square again.
        actions.Redo();
        actions.Redo();
        Engine.RunFrames(2);
        Assert.Equal(moved, hub.shapeTool.SquareParent.GetComponentInChildren<ShapeScript>().transform.localPosition);
        actions.Redo();
        Engine.RunFrames(2);
        Assert.Null(hub.shapeTool.SquareParent.GetComponentInChildren<ShapeScript>());
        TestScene.NoErrors();
    }

    // ------------------------------------------------------------------ rules

    [Fact]
    public void History_ANewActionClearsRedo_AReplayWithoutItsObjectThrowsAndKeepsTheEntry()
    {
        var hub = StartRun((800, 500), (1000, 500));
        var actions = hub.actionManager;
        Drag(1000, 500, 1000, 400);
        Press(UndoButton);
        Assert.True(Interactable(RedoButton));

        // A new drag after an undo clears the redo side and disables the Redo button.
        Drag(1000, 500, 1100, 500);
        Assert.False(actions.CanRedo);
        Assert.False(Interactable(RedoButton));

        // Destroying MH2 outside the action manager leaves the latest move entry without its
        // chamber.
        UnityEngine.Object.DestroyImmediate(GameObject.Find("MH2"));   // gone without a record
        // The failed undo throws InvalidOperationException but keeps the entry, leaves redo empty
        // and has suppressDeleteRecording back at false.
        Assert.Throws<InvalidOperationException>(() => actions.Undo());
        Assert.True(actions.CanUndo);
        Assert.False(actions.CanRedo);
        Assert.False(ActionManager.suppressDeleteRecording);
        TestScene.NoErrors();
    }
}
