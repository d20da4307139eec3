using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Does the host's part: creates in plain code the objects the main scene and its prefabs would
/// hold, as blank placeholders with just the components and children the scripts read.
/// </summary>
public static class SceneBuilder
{
    public static Camera MainCamera;
    public static Canvas UICanvas;

    public static void Build()
    {
        Engine.Reset();
        Kit.Reset();
        Screen.SetResolution(1920, 1080, false);

        var camGo = new GameObject("Main Camera");
        camGo.tag = "MainCamera";
        MainCamera = camGo.AddComponent<Camera>();
        MainCamera.orthographic = true;
        MainCamera.orthographicSize = 500;
        camGo.transform.position = new Vector3(0, 0, -10);

        new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));

        var canvasGo = new GameObject("Canvas", typeof(RectTransform));
        UICanvas = canvasGo.AddComponent<Canvas>();
        UICanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvasGo.AddComponent<CanvasScaler>();
        canvasGo.AddComponent<GraphicRaycaster>();
    }
}
