using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>The example's scene, started as the program starts, with a fresh data folder.</summary>
public static class TestScene
{
    public static readonly List<Exception> Errors = new List<Exception>();

    static TestScene()
    {
        Engine.exceptionRaised += e => Errors.Add(e);
    }

    /// <summary>Builds the scene, runs the first frames and (unless asked not to) presses Return for a new drawing.</summary>
    public static UIServiceHub Start(bool newDrawing = true)
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA", TestWorld.TempDir());
        // The update check finds a closed port unless a test serves it: no test looks a host up.
        if (Environment.GetEnvironmentVariable("UNITY_HOSTS") == null)
            Environment.SetEnvironmentVariable("UNITY_HOSTS", "updates.example=http://127.0.0.1:9");
        PlayerPrefs.Reload();
        Application.ResetQuit();
        Engine.Reset();   // the previous test's scene ends first: what its teardown raises is not this test's
        Errors.Clear();
        // A fresh process: the previous test's hub must not be handed out by GlobalRefs.
        foreach (var f in typeof(GlobalRefs).GetFields()) f.SetValue(null, null);
        typeof(GlobalRefs).GetProperty("IsReady").SetValue(null, false);
        SceneBuilder.Build();
        Engine.RunFrames(3);
        if (newDrawing)
        {
            Device.Key(KeyCode.Return);
            Engine.RunFrames(3);
        }
        return SceneBuilder.Hub;
    }

    /// <summary>A new drawing, the select tool and the Foul preset started: ready to place chambers.</summary>
    public static UIServiceHub StartDrawing()
    {
        Device.Move(1900, 1000);
        var hub = Start();
        Device.Press("Canvas/UserInterface/LeftStrip/ToolsUI/Select");
        Device.Press("Canvas/DrainsToolbar/DefaultDrainTab/DefaultRuns/FoulRun/StartButton");
        Engine.RunFrames(3);
        return hub;
    }

    /// <summary>A new drawing with a Foul run through these screen points, ended with Return.</summary>
    public static UIServiceHub StartRun(params (float x, float y)[] chambers)
    {
        var hub = StartDrawing();
        foreach (var (x, y) in chambers) Place(x, y);
        EndRun();
        return hub;
    }

    public static void Place(float x, float y, int button = 0)
    {
        Device.Move(x, y);
        Device.Click(x, y, button);
        Engine.RunFrames(20);   // the arrows and overlays are rebuilt 0.2 s after a pipe is added
    }

    public static void EndRun()
    {
        Device.Key(KeyCode.Return);
        Engine.RunFrames(5);
    }

    public static void Click(float x, float y)
    {
        Device.Move(x, y);
        Engine.RunFrames(2);
        Device.Click(x, y);
        Engine.RunFrames(10);
    }

    public static void Drag(float x, float y, float toX, float toY)
    {
        Device.Move(x, y);
        Engine.RunFrames(2);
        Device.Execute("down left");
        for (int i = 1; i <= 4; i++) Device.Move(x + (toX - x) * i / 4, y + (toY - y) * i / 4);
        Engine.RunFrames(2);
        Device.Execute("up left");
        Engine.RunFrames(20);
    }

    public static void NoErrors() => Xunit.Assert.True(Errors.Count == 0, string.Join("\n\n", Errors));
}
