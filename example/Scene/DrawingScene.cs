using UnityEngine;

/// <summary>The drawing part of the workspace template: its prefabs and the tools' references.</summary>
public static class DrawingScene
{
    public static void Build(SceneBuilder.SceneContext s, GameObject workspace)
    {
    }
}
