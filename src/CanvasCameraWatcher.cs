using UnityEngine;

/// <summary>
/// Tracks the canvas's world camera and remembers the last one seen.
/// </summary>
[ExecuteAlways]  // run in editor and play mode
public class CanvasCameraWatcher : MonoBehaviour
{
    private Canvas canvas;
    private Camera lastCamera;

    private void Awake()
    {
        canvas = GetComponent<Canvas>();
        if (canvas == null)
        {
            Debug.LogError("[CanvasCameraWatcher] No Canvas component found!");
            // Disabling stops Update from dereferencing a missing canvas.
            enabled = false;
            return;
        }
        lastCamera = canvas.worldCamera;
    }

    private void Update()
    {
        // skip if this canvas isn't using worldCamera
        if (canvas.renderMode != RenderMode.WorldSpace)
            return;

        // detect changes at runtime (and in edit mode)
        if (canvas.worldCamera != lastCamera)
        {
            lastCamera = canvas.worldCamera;
        }
    }
}
