using UnityEngine;

/// <summary>
/// The geographic map backdrop: switched on and off in place of a custom reference image. No map
/// service is reachable here, so the map is never shown: the toggle only switches it off.
/// </summary>
public class GeoMapController : MonoBehaviour
{
    [SerializeField] private UIServiceHub app;

    /// <summary>Switches the map backdrop off when it is on; switching it on is not available.</summary>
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
