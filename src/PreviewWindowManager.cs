/*
 * Shows a preview window whose camera centres on a given object or, with none, on the cursor.
 * StartPreviewWindow and StopPreviewWindow switch the window and camera on and off together. While
 * isActive is set, LateUpdate re-centres the camera each frame, after other scripts have moved
 * their objects in Update. The cursor position comes from the app's world cursor, or else from the
 * main camera's reading of the mouse.
 */
using UnityEngine;

// Used while the drainage tool joins a run into an existing chamber.
public class PreviewWindowManager : MonoBehaviour
{
    [SerializeField] private UIServiceHub app;

    [Header("Preview Window")]
    public GameObject previewWindow;
    public Camera previewCamera;

    public bool isActive;

    /// <summary>
    /// Kept between frames and cleared on stop.
    /// </summary>
    private GameObject target;

    private void Awake()
    {
        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    // With a null target it follows the cursor.
    public void StartPreviewWindow(GameObject target)
    {
        this.target = target;
        isActive = true;

        if (previewWindow != null)
            previewWindow.SetActive(true);
        if (previewCamera != null)
            previewCamera.enabled = true;

        // Centres at once, so the first frame already shows the new focus.
        FollowTarget();
    }

    public void StopPreviewWindow()
    {
        isActive = false;
        target = null;

        if (previewWindow != null)
            previewWindow.SetActive(false);
        if (previewCamera != null)
            previewCamera.enabled = false;
    }

    private void LateUpdate()
    {
        if (isActive)
            FollowTarget();
    }

    private void FollowTarget()
    {
        if (previewCamera == null)
            return;

        Vector3 focus;
        if (target != null)
        {
            focus = target.transform.position;
        }
        else
        {
            // Retried here when Awake found none.
            if (app == null)
                app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();

            if (app != null && app.cursor != null && app.cursor.worldCursor != null)
                focus = app.cursor.worldCursor.position;
            else if (Camera.main != null)
                focus = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            else
                return;
        }

        // Only x and y follow; the camera keeps its own depth.
        Transform camT = previewCamera.transform;
        camT.position = new Vector3(focus.x, focus.y, camT.position.z);
    }
}
