using UnityEngine;

// No map service is reachable here, so the map is never shown: the toggle only switches it off.
public class GeoMapController : MonoBehaviour
{
    [SerializeField] private UIServiceHub app;

    public void ToggleMap()
    {
        OverlayManager overlay = app.overlayManager;
        if (!overlay.IsGeoMap)
        {
            Debug.LogWarning("[GeoMapController] The geographic map is not available.");
            return;
        }

        app.gridManager.AddOverlayToBG(null);
        overlay.IsGeoMap = false;
        overlay.isOverlay = false;
    }
}
