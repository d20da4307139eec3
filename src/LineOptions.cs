using UnityEngine;

// Read by DrainageTool when it starts.
public class LineOptions : MonoBehaviour
{
    [Header("Default Line Colours")]
    public Color FoulLine = new Color32(255, 133, 0, 255);
    public Color StormLine = new Color32(0, 124, 255, 255);
    public Color CombinedLine = new Color32(0, 0, 0, 255);
}
