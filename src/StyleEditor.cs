using UnityEngine;

/// <summary>
/// The style panel shared by the shape, plot, line and road editors: it opens the properties panel
/// with the preset section that fits the selection and closes it again.
/// </summary>
public class StyleEditor : MonoBehaviour
{
    /// <summary>The properties panel (the same object as ShapeEditorScript.PropertiesEditor).</summary>
    public GameObject PropertiesEditor;
    /// <summary>The style section (colours, line weight and type); hidden for single points.</summary>
    public GameObject Style_Content;
    /// <summary>Preset section for shapes, plots and lines.</summary>
    public GameObject ShapePreset;
    /// <summary>Preset section for roads.</summary>
    public GameObject RoadPreset;

    /// <summary>Opens the properties panel with the shape presets and the style section.</summary>
    public void InitiateShapeStyles()
    {
        if (PropertiesEditor != null) PropertiesEditor.SetActive(true);
        if (Style_Content != null) Style_Content.SetActive(true);
        if (RoadPreset != null) RoadPreset.SetActive(false);
        if (ShapePreset != null) ShapePreset.SetActive(true);
    }

    /// <summary>Closes the properties panel.</summary>
    public void ExitStyleEditor()
    {
        if (PropertiesEditor != null) PropertiesEditor.SetActive(false);
    }
}
