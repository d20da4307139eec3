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
        PlayerPrefs.Reload();
        Application.ResetQuit();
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

    public static void NoErrors() => Xunit.Assert.True(Errors.Count == 0, string.Join("\n\n", Errors));
}
