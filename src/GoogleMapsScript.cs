using UnityEngine;

/// <summary>
/// Per-workspace map backdrop component (UIServiceHub.googleMapScript). Only held in fields so
/// far.
/// </summary>
public class GoogleMapsScript : MonoBehaviour
{
}
