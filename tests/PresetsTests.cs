/*
 * Checks the drain-run preset toolbar and its editor panel: editing, creating, cancelling and
 * starting runs, and how presets are saved to and loaded from PlayerPrefs under DrainPresets.
 * Tests press UI paths, let the toolbar run its frames, and compare the preset objects, their
 * buttons and the data read back through LoadPresets. Restart reloads PlayerPrefs and rebuilds the
 * scene on the same data, which shows what survives a new session.
 */
using DrainPlan;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PresetsTests
{
    const string Tab = "Canvas/DrainsToolbar/DefaultDrainTab/";
    const string Editor = "Canvas/RunPresetEditorPanel/";

    static void Press(string path) => Device.Execute("press " + path);

    /// <summary>
    /// Includes inactive objects, because the panel is hidden whenever no preset is being edited.
    /// </summary>
    static RunPresetEditorPanel Panel() =>
        Object.FindFirstObjectByType<RunPresetEditorPanel>(FindObjectsInactive.Include);

    /// <summary>Opens the editor from a preset's edit button (the toolbar waits a frame).</summary>
    static void Edit(RunPresetOption option)
    {
        var p = Device.ScreenPoint(option.editButton.gameObject);
        Device.Click(p.x, p.y);
        Engine.RunFrames(2);
    }

    /// <summary>Starts the program again on the same data folder.</summary>
    static UIServiceHub Restart()
    {
        // PlayerPrefs are reloaded before the rebuild so the new scene reads what was saved.
        PlayerPrefs.Reload();
        SceneBuilder.Build();
        Engine.RunFrames(3);
        return SceneBuilder.Hub;
    }

    /// <summary>
    /// Reads the TMP label under the given hierarchy path.
    /// </summary>
    static string Text(string path) => GameObject.Find(path).GetComponent<TMP_Text>().text;

    [Fact]
    public void Edit_FoulPresetColourAndChamberStyleGoToThePresetItsButtonsAndPlayerPrefs()
    {
        var hub = TestScene.Start();
        var tb = hub.drainToolbar;
        var foul = tb.foulPreset;

        Press(Tab + "DefaultRuns/FoulRun/EditButton");
        Engine.RunFrames(2);
        Assert.False(tb.defaultDrainTab.activeSelf);
        Assert.Equal("Foul System", Panel().nameField.text);
        Assert.Equal("MH_Square_Filled", Text(Editor + "ChamberStyle/Value"));

        // Next moves the chamber style from MH_Square_Filled to MH_Circle_Filled.
        Press(Editor + "ChamberStyle/Next");
        Press(Editor + "LineColor/LineColorButton");
        Press("Canvas/ColorSelector/presetModeUI/presetColorsParent/Preset7");
        Press("Canvas/ColorSelector/DoneButton");
        Assert.Equal(Color.green, Panel().lineColorSwatch.color);
        Assert.NotEqual(Color.green, foul.lineConfig.lineColor);   // a copy is edited until Save
        Press(Editor + "SaveButton");

        // Saving copies the edits back into the existing preset object rather than replacing it,
        // so references to it stay valid.
        Assert.Same(foul, tb.foulPreset);
        Assert.Equal(DrainStyle.MH_Circle_Filled, foul.selectedStyle);
        Assert.Equal(Color.green, foul.lineConfig.lineColor);
        Assert.Equal(Color.green, GameObject.Find(Tab + "DefaultRuns/FoulRun/StartButton/Icon").GetComponent<Image>().color);
        Assert.Equal(Color.green, tb.compactRunParent.GetComponentsInChildren<RunPresetOption>(true)[0].icon.color);
        Assert.True(tb.defaultDrainTab.activeSelf);
        Assert.False(Panel().gameObject.activeSelf);
        // LoadPresets reads the stored data, so this checks what was written rather than what is
        // held in memory.
        var saved = tb.LoadPresets().defaultPresets[0];
        Assert.Equal(DrainStyle.MH_Circle_Filled, saved.selectedStyle);
        Assert.Equal(Color.green, saved.lineConfig.lineColor);
        TestScene.NoErrors();
    }

    [Fact]
    public void Create_NewCustomPresetOpensTheEditorIsNamedAndStartsARun()
    {
        var hub = TestScene.Start();
        var tb = hub.drainToolbar;
        var compact = tb.compactCustomPresetsParent;   // a compact layout of five buttons
        // Two copies of the first compact button bring the compact layout to five slots.
        for (int i = 0; i < 2; i++) Object.Instantiate(compact.GetChild(0).gameObject, compact);

        Press(Tab + "CreateNewPreset/StartButton");
        Engine.RunFrames(3);
        // Three custom presets exist, so the new one is the fourth; it is named by its position
        // and saved before the editor opens.
        Assert.Equal(4, tb.customPresets.Count);
        var created = tb.customPresets[3];
        Assert.Equal("Custom Preset 4", created.presetName);
        Assert.Equal("Custom Preset 4", tb.LoadPresets().customPresets[3].presetName);
        Assert.True(Panel().gameObject.activeSelf);
        Assert.Equal("Custom Preset 4", Panel().nameField.text);

        Press(Editor + "NameField");
        Device.Execute("type Soil Pipe");
        // A new preset's style is None, so Next gives the first style, MH_Square_Filled, which the
        // run then uses.
        Press(Editor + "ChamberStyle/Next");
        Press(Editor + "SaveButton");

        var option = tb.defaultCustomPresetsParent.GetChild(3).GetComponent<RunPresetOption>();
        Assert.Same(created, option.presetData);
        Assert.Equal("Soil Pipe", option.nameLabel.text);
        Assert.Equal("Soil Pipe", tb.LoadPresets().customPresets[3].presetName);

        var start = Device.ScreenPoint(option.startButton.gameObject);
        Device.Click(start.x, start.y);
        var tool = hub.drainageTool;
        Assert.Same(created, tool.activePreset);
        Assert.Equal(PlacementType.Chamber, tool.placementType);
        Assert.Equal(DrainStyle.MH_Square_Filled, tool.currentDrainStyle);
        Assert.Equal(new Vector2(1200, 1200), tool.currentNodeSize);
        Assert.Equal(Color.gray, tool.currentLineColor);

        Device.Key(KeyCode.Return);
        // Only four presets exist, so the fifth compact button stays hidden until a fifth preset
        // fills it.
        Assert.False(compact.GetChild(4).gameObject.activeSelf);
        Press(Tab + "CreateNewPreset/StartButton");   // the fifth preset takes the hidden fifth button
        Engine.RunFrames(3);
        Press(Editor + "SaveButton");
        Assert.True(compact.GetChild(4).gameObject.activeSelf);
        Assert.Same(tb.customPresets[4], compact.GetChild(4).GetComponent<RunPresetOption>().presetData);
        TestScene.NoErrors();
    }

    [Fact]
    public void Restart_PresetsEditedBeforeAnyDrawingComeBackFromPlayerPrefs()
    {
        TestScene.Start(newDrawing: false);
        Press(Tab + "DefaultRuns/FoulRun/EditButton");
        Engine.RunFrames(2);
        // One Next on each control gives thickness 2.5 and two pipes, which the restart must bring
        // back.
        Press(Editor + "Thickness/Next");
        Press(Editor + "Pipes/Next");
        Press(Editor + "SaveButton");
        Press(Tab + "CreateNewPreset/StartButton");
        Engine.RunFrames(3);
        Press(Editor + "SaveButton");

        // With no drawing open, saves still reach PlayerPrefs and are read again on rebuild.
        var tb = Restart().drainToolbar;
        Assert.Equal(2.5f, tb.foulPreset.lineConfig.lineThickness);
        Assert.Equal(2, tb.foulPreset.lineConfig.numberOfPipes);
        Assert.Equal(SewerType.Foul, tb.foulPreset.sewerType);
        Assert.Equal(4, tb.customPresets.Count);
        Assert.Equal("Custom Preset 4", tb.customPresets[3].presetName);
        Assert.Equal(4, tb.defaultCustomPresetsParent.childCount);
        Assert.Equal("Custom Preset 4", tb.defaultCustomPresetsParent.GetChild(3).GetComponent<RunPresetOption>().nameLabel.text);
        TestScene.NoErrors();
    }

    [Fact]
    public void Load_SavesBelowVersion1OrUnreadableAreIgnoredAndFixedPresetsAreSortedBySewerType()
    {
        TestScene.Start(newDrawing: false);
        // The storm preset is listed before the foul one, so loading must place them in their
        // slots by sewer type, not by list order.
        var storm = new RunPreset("My Storm", PlacementType.Chamber, DrainStyle.IC_Circle_Filled, SewerType.Storm, new LineConfig { lineColor = Color.red });
        var foul = new RunPreset("My Foul", PlacementType.Chamber, DrainStyle.None, SewerType.Foul, null);
        var save = new DrainsToolbar.PresetSaveWrapper
        {
            defaultPresets = new System.Collections.Generic.List<RunPreset> { storm, foul },
            customPresets = new System.Collections.Generic.List<RunPreset>(),
            featurePresets = new System.Collections.Generic.List<DrainConfig>(),
            version = 0,
        };

        PlayerPrefs.SetString("DrainPresets", JsonUtility.ToJson(save));
        PlayerPrefs.Save();
        // A version 0 save is ignored entirely, so the defaults return, including three custom
        // presets.
        var tb = Restart().drainToolbar;
        Assert.Equal("Foul System", tb.foulPreset.presetName);
        Assert.Equal("Storm System", tb.stormPreset.presetName);
        Assert.Equal(3, tb.customPresets.Count);

        save.version = 1;
        PlayerPrefs.SetString("DrainPresets", JsonUtility.ToJson(save));
        PlayerPrefs.Save();
        tb = Restart().drainToolbar;
        Assert.Equal("My Storm", tb.stormPreset.presetName);
        Assert.Equal(Color.red, tb.stormPreset.lineConfig.lineColor);
        Assert.Equal("My Foul", tb.foulPreset.presetName);
        // The foul preset was saved with style None and a null line config; both are filled in
        // from the default foul preset.
        Assert.Equal(DrainStyle.MH_Square_Filled, tb.foulPreset.selectedStyle);   // missing parts come from the defaults
        Assert.NotNull(tb.foulPreset.lineConfig);
        Assert.Equal("Combined System", tb.combinedPreset.presetName);
        // An empty custom list falls back to the default custom presets, and the missing combined
        // slot keeps its default.
        Assert.Equal("Custom1", tb.customPresets[0].presetName);

        // Text that cannot be parsed also gives the defaults without an error.
        PlayerPrefs.SetString("DrainPresets", "{not json");
        PlayerPrefs.Save();
        tb = Restart().drainToolbar;
        Assert.Equal("Foul System", tb.foulPreset.presetName);
        TestScene.NoErrors();
    }

    [Fact]
    public void Editor_CancelKeepsThePresetAndOnlyPresetsOutsideTheFixedSlotsChangeSewerType()
    {
        var hub = TestScene.Start();
        var tb = hub.drainToolbar;
        var panel = Panel();

        Press(Tab + "DefaultRuns/FoulRun/EditButton");
        Engine.RunFrames(2);
        // Previous from the first style wraps round to the last, IC_Rect_Outline.
        Press(Editor + "ChamberStyle/Previous");
        Assert.Equal("IC_Rect_Outline", panel.chamberStyleText.text);   // the styles wrap round
        Press(Editor + "SewerType/Next");
        // The fixed foul slot keeps its sewer type whatever the control is set to.
        Assert.Equal("Foul", panel.sewerTypeText.text);
        Press(Editor + "CancelButton");
        Assert.Equal(DrainStyle.MH_Square_Filled, tb.foulPreset.selectedStyle);
        // Cancelling writes nothing, so the key is still absent in this fresh scene.
        Assert.False(PlayerPrefs.HasKey("DrainPresets"));
        Assert.True(tb.defaultDrainTab.activeSelf);

        Edit(tb.defaultCustomPresetsParent.GetChild(0).GetComponent<RunPresetOption>());
        Press(Editor + "SewerType/Next");
        Assert.Equal("Custom1", panel.sewerTypeText.text);
        Press(Editor + "CancelButton");

        Press(Tab + "CreateNewPreset/StartButton");
        Engine.RunFrames(3);
        Press(Editor + "SewerType/Previous");
        Press(Editor + "ChamberStyle/Previous");   // from None to the last chamber style
        // Twelve and twenty-five presses go past the limits, so pipes stop at 5 and thickness at
        // 10.
        for (int i = 0; i < 12; i++) Press(Editor + "Pipes/Next");
        for (int i = 0; i < 25; i++) Press(Editor + "Thickness/Next");
        Press(Editor + "SaveButton");
        var created = tb.customPresets[3];
        Assert.Equal(SewerType.Storm, created.sewerType);
        Assert.Equal(DrainStyle.IC_Rect_Outline, created.selectedStyle);
        Assert.Equal(Vector2.zero, created.chamberSizeMM);   // the style's own size and colour
        Assert.Equal(0f, created.chamberColor.a);
        Assert.Equal(5, created.lineConfig.numberOfPipes);
        // A new preset with sewer type Storm is allowed because it sits outside the fixed slots.
        Assert.Equal(10f, created.lineConfig.lineThickness);
        TestScene.NoErrors();
    }
}
