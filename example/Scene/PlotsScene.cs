using UnityEngine;

/// <summary>The plots part of the workspace template: its prefabs and the tools' references.</summary>
public static class PlotsScene
{
    public static void Build(SceneBuilder.SceneContext s, GameObject workspace)
    {
    }
}
