using UnityEngine;

// The cursor's scale follows the camera zoom, baseScale at the reference zoom. CursorManager turns
// this off to pin the cursor at a fixed scale.
public class MouseScaler : MonoBehaviour
{
    [SerializeField] private UIServiceHub app;

    [Header("Scaling")]
    public float baseScale = 0.2f;
    public float referenceZoom = 1000f;

    private void LateUpdate()
    {
        var pan = FindPan();
        if (pan == null)
            return;

        float s = baseScale * pan.CurrentZoom / referenceZoom;
        transform.localScale = new Vector3(s, s, s);
    }

    private PanScript FindPan()
    {
        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();

        if (app != null && app.panScript != null)
            return app.panScript;

        return FindFirstObjectByType<PanScript>();
    }
}
