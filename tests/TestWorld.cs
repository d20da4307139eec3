/*
 * Builds a bare scene for tests of single scripts, with a main camera, an event system and an
 * overlay canvas, and offers a vector tolerance check and a fresh temp folder per call. Test
 * parallelism is switched off for the assembly because Minimal resets the shared Engine and Kit
 * state.
 */
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A bare scene for the leaf scripts: camera, EventSystem and an overlay canvas.</summary>
public static class TestWorld
{
    public static Canvas Minimal()
    {
        Engine.Reset();
        Kit.Reset();
        Screen.SetResolution(1920, 1080, false);
        // Tagged MainCamera so that Camera.main finds it; being orthographic and at z -10, it
        // looks at objects on the z 0 plane.
        var cam = new GameObject("Main Camera").AddComponent<Camera>();
        cam.tag = "MainCamera";
        cam.orthographic = true;
        cam.transform.position = new Vector3(0, 0, -10);
        new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));
        var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        Engine.RunFrame();
        return canvas;
    }

    /// <summary>Vectors equal within a hundredth (Unity's == is approximate; Equals is exact).</summary>
    public static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
        Assert.True(Vector3.Distance(expected, actual) < tolerance, $"expected {expected} but got {actual}");

    public static string TempDir()
    {
        // A random subfolder under the temp path keeps each call separate; nothing here removes it
        // afterwards.
        string dir = Path.Combine(Path.GetTempPath(), "drainage-tests", Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        return dir;
    }
}
