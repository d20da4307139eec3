using UnityEngine;

/// <summary>
/// The grid settings tab (UIServiceHub.gridController). Nothing in the program reads it yet.
/// </summary>
public class GridSettings : MonoBehaviour
{
}
