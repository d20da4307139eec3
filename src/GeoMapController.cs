using System;
using UnityEngine;

/// <summary>
/// The geographic map backdrop: switched on and off in place of a custom reference image.
/// </summary>
public class GeoMapController : MonoBehaviour
{
    /// <summary>Switches the map backdrop on, or off when it is on.</summary>
    public void ToggleMap()
    {
        throw new NotImplementedException("GeoMapController.ToggleMap is issue 12.");
    }
}
