using UnityEngine;

/// <summary>
/// Per-workspace input handler of the reference raw image (UIServiceHub.rawImageHandler). Only
/// held in fields so far.
/// </summary>
public class RawImageInput : MonoBehaviour
{
}
