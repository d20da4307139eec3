using System;
using System.Linq;
using DrainPlan;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Edits a copy; saving writes it back into the preset object the drains toolbar holds.
public class RunPresetEditorPanel : MonoBehaviour
{
    [SerializeField] private UIServiceHub app;

    [Header("Fields")]
    public TextMeshProUGUI titleText;
    public TMP_InputField nameField;
    public Image chamberStyleIcon;
    public TextMeshProUGUI chamberStyleText;
    public TextMeshProUGUI sewerTypeText;
    public Button[] sewerTypeButtons;
    public Image lineColorSwatch;
    public TextMeshProUGUI lineTypeText;
    public TextMeshProUGUI thicknessText;
    public TextMeshProUGUI pipeCountText;
    public TextMeshProUGUI arrowTypeText;
    public TextMeshProUGUI arrowCountText;
    public ColorSelector colorSelector;

    // Manholes and inspection chambers, the styles a run places.
    static readonly DrainStyle[] ChamberStyles = ((DrainStyle[])Enum.GetValues(typeof(DrainStyle)))
        .Where(s => s.ToString().StartsWith("MH_") || s.ToString().StartsWith("IC_")).ToArray();
    static readonly SewerType[] SewerTypes =
        { SewerType.Foul, SewerType.Storm, SewerType.Combined, SewerType.Custom1, SewerType.Custom2, SewerType.Custom3 };
    static readonly LineType[] LineTypes = { LineType.Default, LineType.Dashed, LineType.Dotted, LineType.Hybrid };
    // The line properties panel's limits: thickness 0.5-10 in 0.5 steps, 1-5 pipes, 1-9 arrows.
    const float ThicknessStep = 0.5f, MinThickness = 0.5f, MaxThickness = 10f;

    private RunPreset preset;
    private RunPreset editing;
    private bool lineColorMode;

    // option, the button it was opened from, is refreshed on save with any other button showing the preset.
    public void OpenRunPreset(DrainPlan.RunPreset preset, RunPresetOption option)
    {
        this.preset = preset;
        editing = JsonUtility.FromJson<RunPreset>(JsonUtility.ToJson(preset));
        lineColorMode = false;

        titleText.text = "Edit " + preset.presetName;
        nameField.text = preset.presetName;

        // The toolbar files the three run presets and the first three custom presets by sewer
        // type (and forces it back on load), so only other custom presets may change theirs.
        bool fixedType = app.drainToolbar.GetRunPresetForSewerType(preset.sewerType) == preset;
        foreach (var button in sewerTypeButtons)
            button.interactable = !fixedType;

        gameObject.SetActive(true);
        RefreshFields();
    }

    void Update()
    {
        // While the picker is open for the pipe colour, the picked colour follows it live; closing
        // the picker ends the mode.
        if (!lineColorMode)
            return;
        if (!colorSelector.gameObject.activeSelf)
        {
            lineColorMode = false;
            return;
        }

        editing.lineConfig.lineColor = colorSelector.selectedCol;
        lineColorSwatch.color = colorSelector.selectedCol;
    }

    void RefreshFields()
    {
        var line = editing.lineConfig;
        chamberStyleText.text = editing.selectedStyle.ToString();
        chamberStyleIcon.sprite = app.chamberStyleManager.GetSpriteForStyle(editing.selectedStyle, true);
        sewerTypeText.text = app.drainToolbar.GetCustomPresetName(editing.sewerType);
        lineColorSwatch.color = line.lineColor;
        lineTypeText.text = line.lineType.ToString();
        thicknessText.text = line.lineThickness.ToString("0.0");
        pipeCountText.text = line.numberOfPipes.ToString();
        arrowTypeText.text = line.arrowType.ToString();
        arrowCountText.text = line.arrowCount.ToString();
    }

    static T Cycle<T>(T[] values, T current, int step)
    {
        // A value outside the list (a new custom preset's None style) steps to either end.
        int i = Array.IndexOf(values, current);
        if (i < 0 && step < 0) i = 0;
        return values[(i + step + values.Length) % values.Length];
    }

    #region Field Buttons
    public void CycleChamberStyle(int step)
    {
        editing.selectedStyle = Cycle(ChamberStyles, editing.selectedStyle, step);
        // Zero size and a clear colour make the run take the new style's own size and colour.
        editing.chamberSizeMM = Vector2.zero;
        editing.chamberColor = Color.clear;
        RefreshFields();
    }

    public void CycleSewerType(int step)
    {
        editing.sewerType = Cycle(SewerTypes, editing.sewerType, step);
        RefreshFields();
    }

    public void ChangeLineColor()
    {
        var corners = new Vector3[4];
        ((RectTransform)transform).GetWorldCorners(corners);
        colorSelector.OpenColorPicker(new Vector3(corners[2].x + 100f, lineColorSwatch.transform.position.y, 0f), editing.lineConfig.lineColor);
        lineColorMode = true;
    }

    public void CycleLineType(int step)
    {
        editing.lineConfig.lineType = Cycle(LineTypes, editing.lineConfig.lineType, step);
        RefreshFields();
    }

    public void ChangeThickness(int steps)
    {
        editing.lineConfig.lineThickness = Mathf.Clamp(editing.lineConfig.lineThickness + steps * ThicknessStep, MinThickness, MaxThickness);
        RefreshFields();
    }

    public void ChangePipeCount(int step)
    {
        editing.lineConfig.numberOfPipes = Mathf.Clamp(editing.lineConfig.numberOfPipes + step, 1, 5);
        RefreshFields();
    }

    public void CycleArrowType(int step)
    {
        editing.lineConfig.arrowType = Cycle((ArrowType[])Enum.GetValues(typeof(ArrowType)), editing.lineConfig.arrowType, step);
        RefreshFields();
    }

    public void ChangeArrowCount(int step)
    {
        editing.lineConfig.arrowCount = Mathf.Clamp(editing.lineConfig.arrowCount + step, 1, 9);
        RefreshFields();
    }
    #endregion

    #region Save and Cancel
    public void SavePreset()
    {
        editing.presetName = nameField.text;
        JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(editing), preset);

        // The button it was opened from, and its twin in the other layout.
        foreach (var option in app.drainToolbar.GetComponentsInChildren<RunPresetOption>(true))
        {
            if (option.presetData == preset)
                option.RefreshUI();
        }

        app.drainToolbar.SavePresets();
        Close();
    }

    public void CancelEdit()
    {
        Close();
    }

    void Close()
    {
        lineColorMode = false;
        if (colorSelector.gameObject.activeSelf)
            colorSelector.SelectColor();

        gameObject.SetActive(false);
        app.drainToolbar.SetDrainTabVisible(true, false);
    }
    #endregion
}
