using UnityEngine;

/// <summary>The shapes part of the workspace template: its prefabs and the tools' references.</summary>
public static class ShapesScene
{
    public static void Build(SceneBuilder.SceneContext s, GameObject workspace)
    {
    }
}
