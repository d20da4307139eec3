using UnityEngine;

/// <summary>
/// Shared helpers for placing screen UI next to world objects.
/// </summary>
public static class WorldToUIPositioner
{
    /// <summary>
    /// A reusable four-corner buffer for RectTransform.GetWorldCorners (bottom-left, top-left,
    /// top-right, bottom-right), so callers do not allocate one each frame. Read it right after
    /// filling it: every caller shares it.
    /// </summary>
    public static readonly Vector3[] Corners = new Vector3[4];
}
