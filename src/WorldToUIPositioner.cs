using UnityEngine;

public static class WorldToUIPositioner
{
    // Shared by every caller: read it right after GetWorldCorners fills it.
    public static readonly Vector3[] Corners = new Vector3[4];
}
