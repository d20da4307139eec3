using UnityEngine;

public class StyleEditor : MonoBehaviour
{
    // The same object as ShapeEditorScript.PropertiesEditor.
    public GameObject PropertiesEditor;
    // Hidden for single points.
    public GameObject Style_Content;
    // For shapes, plots and lines.
    public GameObject ShapePreset;
    public GameObject RoadPreset;

    public void InitiateShapeStyles()
    {
        if (PropertiesEditor != null) PropertiesEditor.SetActive(true);
        if (Style_Content != null) Style_Content.SetActive(true);
        if (RoadPreset != null) RoadPreset.SetActive(false);
        if (ShapePreset != null) ShapePreset.SetActive(true);
    }

    public void ExitStyleEditor()
    {
        if (PropertiesEditor != null) PropertiesEditor.SetActive(false);
    }
}
