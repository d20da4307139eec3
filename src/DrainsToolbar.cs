/*
 * Runs the drainage toolbar: at start it loads run presets and feature configs saved as JSON in
 * PlayerPrefs, repairs them with built-in defaults and builds the preset buttons for the default
 * and compact tab layouts. When the user picks a run, a feature, a tank or a branch, it builds or
 * looks up a RunPreset and hands it to the drainage tool on the service hub, then sets up edit
 * mode and help prompts. The three fixed presets and the custom preset list are the shared state
 * that the buttons, the lookup methods and SavePresets all read. Start must load, validate and pad
 * these presets before BuildUI and the sewer type selector run, because the lookups read the fixed
 * presets without null checks. Separately, a feature sewer type cycles through a fixed list, and
 * its setter refreshes the label and shadow in both layouts.
 */
using DrainPlan;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DrainsToolbar : MonoBehaviour
{
    #region Inspector Fields
    /// <summary>
    /// Receives the preset and its button one frame after an edit request, after the drain tab has
    /// been hidden.
    /// </summary>
    [SerializeField] private RunPresetEditorPanel runPresetHandler;
    /// <summary>
    /// Hub for the drainage tool, shape tool, grid, prompts and help text; most methods assume it
    /// is assigned.
    /// </summary>
    [SerializeField] private UIServiceHub app;

    [Header("Style Library Reference")]
    public DrainPlan.StyleLibrary styleLibrary;

    [Header("Preset Data")]
    public DrainPlan.RunPreset foulPreset;
    public DrainPlan.RunPreset stormPreset;
    public DrainPlan.RunPreset combinedPreset;
    /// <summary>
    /// Indexes 0, 1 and 2 map to Custom1, Custom2 and Custom3; Start guarantees at least three
    /// entries, and CreateNewCustomPreset appends more beyond them.
    /// </summary>
    public List<DrainPlan.RunPreset> customPresets = new List<DrainPlan.RunPreset>();

    /// <summary>
    /// Filled from the save's featurePresets in Start and copied field by field into each save by
    /// CollectFeatureConfigs.
    /// </summary>
    private List<DrainConfig> runtimeFeatureConfigs = new List<DrainConfig>(); // ← THIS IS THE RUNTIME STORE

    /// <summary>
    /// One entry per button instantiated under defaultCustomPresetsParent; cleared and refilled on
    /// every BuildUI.
    /// </summary>
    private List<RunPresetOption> defaultCustomOptions = new List<RunPresetOption>();
    private List<RunPresetOption> compactCustomOptions = new List<RunPresetOption>();

    [Header("Top Toolbar UI")]
    public RectTransform toolbarPanel;

    [Header("UI Variants")]
    public GameObject defaultDrainTab;
    public GameObject compactDrainTab;

    [Header("UI Parents")]
    public Transform defaultRunParent;
    public Transform compactRunParent;
    public Transform defaultCustomPresetsParent;
    public Transform compactCustomPresetsParent;
    public Transform defaultFeaturesParent;
    public Transform compactFeaturesParent;
    public Transform defaultTanksParent;
    public Transform compactTanksParent;

    [Header("Prefabs")]
    public GameObject presetButtonPrefab;

    [Header("Icons")]
    public Sprite createNewPresetIcon;

    [Header("Sewer Type Drop Down")]
    public DrainPlan.SewerType currentFeatureSewerType;
    public TextMeshProUGUI currentSewerTypeText;
    public Shadow sewerTypeDropDownShadow;
    [Header("Compact Sewer Type UI")]
    public TextMeshProUGUI currentSewerTypeText_C;
    public Shadow sewerTypeDropDownShadow_C;

    [Header("Default Tab Toggles")]
    public GameObject continuePlaceToggle_D; // Toggle Button
    public GameObject createLineToggle_D; // Toggle Button
    public GameObject snapToSquareToggle_D; // Toggle Button

    [Header("Compact Tab Toggles")]
    public GameObject continuePlaceToggle_C; // Toggle Button
    public GameObject createLineToggle_C; // Toggle Button
    public GameObject snapToSquareToggle_C; // Toggle Button

    [Header("Preset Editor UI")]
    public GameObject editPresetPanel;
    public TextMeshProUGUI editPresetTitle;
    public TMP_InputField nameField;
    public Button saveButton;
    public Button cancelButton;

    [Header("Tab State")]
    public bool isCompact = false;

    /// <summary>
    /// Set by SetChamberPrompts while a chamber is hovered, and read by the parameterless
    /// InitiateBranchFromNode.
    /// </summary>
    [HideInInspector] public ChamberProperties targetChamber;
    #endregion

    #region Unity and Init
    /// <summary>
    /// Order matters here: load the save, reset the fields, map the saved data, repair it, pad the
    /// custom presets, and only then build buttons that capture these preset references.
    /// </summary>
    void Start()
    {
        // Null when the key is missing, the stored string is empty, the version is below 1 or
        // parsing throws; in each of these cases every preset comes from the defaults below.
        var save = LoadPresets();

        // Reset all fixed presets
        foulPreset = null;
        stormPreset = null;
        combinedPreset = null;
        customPresets = new List<DrainPlan.RunPreset>();

        runtimeFeatureConfigs = new List<DrainConfig>();

        if (save != null)
        {
            // Fixed presets only
            if (save.defaultPresets != null)
            {
                // Each saved default is placed by its own sewerType rather than by list position.
                // If two entries share a type, the later one wins, and entries of any other type
                // are dropped.
                foreach (var preset in save.defaultPresets)
                {
                    if (preset == null) continue;

                    switch (preset.sewerType)
                    {
                        case SewerType.Foul:
                            foulPreset = preset;
                            break;
                        case SewerType.Storm:
                            stormPreset = preset;
                            break;
                        case SewerType.Combined:
                            combinedPreset = preset;
                            break;
                    }
                }
            }

            // Custom presets map directly
            customPresets = save.customPresets ?? new List<DrainPlan.RunPreset>();

            // Load feature configs into runtime system
            runtimeFeatureConfigs = save.featurePresets ?? new List<DrainConfig>();
        }

        // Safety
        foulPreset = ValidatePreset(foulPreset, DrainPlan.SewerType.Foul);
        stormPreset = ValidatePreset(stormPreset, DrainPlan.SewerType.Storm);
        combinedPreset = ValidatePreset(combinedPreset, DrainPlan.SewerType.Combined);

        EnsureDefaultCustomPresetsExist();

        BuildUI();
        // Starts on Auto; going through the property setter shows the Auto label and hides the
        // shadow in both layouts.
        SelectFeatureSewerType(DrainPlan.SewerType.Auto);
    }

    /// <summary>
    /// The default custom buttons are rebuilt from scratch on each call, while the compact custom
    /// buttons and the fixed run buttons are pre-made and only rebound, so this can run again after
    /// the preset list changes.
    /// </summary>
    void BuildUI()
    {
        // Unity's Destroy takes effect at the end of the frame, so the old buttons remain in the
        // hierarchy until then.
        ClearChildren(defaultCustomPresetsParent);
        defaultCustomOptions.Clear();

        foreach (var preset in customPresets)
        {
            var option = CreatePresetButton(
                preset,
                defaultCustomPresetsParent
            );
            defaultCustomOptions.Add(option);
        }

        InitCompactCustomPresets();

        // Init DefaultRun parents
        var defaultRunOptions =
            defaultRunParent.GetComponentsInChildren<RunPresetOption>(true);

        if (defaultRunOptions.Length >= 3)
        {
            defaultRunOptions[0].Init(this, foulPreset);
            defaultRunOptions[1].Init(this, stormPreset);
            defaultRunOptions[2].Init(this, combinedPreset);
        }

        // Init CompactRun parents
        var compactRunOptions =
            compactRunParent?.GetComponentsInChildren<RunPresetOption>(true);

        if (compactRunOptions != null && compactRunOptions.Length >= 3)
        {
            compactRunOptions[0].Init(this, foulPreset);
            compactRunOptions[1].Init(this, stormPreset);
            compactRunOptions[2].Init(this, combinedPreset);
        }

        // Init FeatureSelectionGroup
        InitFeatureOptions(defaultFeaturesParent);
        InitFeatureOptions(compactFeaturesParent);

        // Init TankSelectionGroup
        InitFeatureOptions(defaultTanksParent);
        InitFeatureOptions(compactTanksParent);
    }

    /// <summary>
    /// Binds custom presets in list order to the compact buttons that already exist, rather than
    /// instantiating new ones.
    /// </summary>
    void InitCompactCustomPresets()
    {
        if (!compactCustomPresetsParent)
            return;

        var options =
            compactCustomPresetsParent.GetComponentsInChildren<RunPresetOption>(true);

        // The compact layout has a fixed set of buttons. With 3 presets and 5 buttons, buttons 3
        // and 4 are hidden until presets come for them; with 5 presets and 3 buttons, presets 3
        // and 4 get no compact button.
        int count = Mathf.Min(options.Length, customPresets.Count);

        for (int i = 0; i < count; i++)
        {
            options[i].Init(this, customPresets[i]);
            options[i].gameObject.SetActive(true);
        }

        // Disable extra unused UI buttons
        for (int i = count; i < options.Length; i++)
        {
            options[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Iterating a Transform visits only its direct children, so each FeaturePresetOption must sit
    /// one level below the parent. A child without one is logged and skipped.
    /// </summary>
    void InitFeatureOptions(Transform parent)
    {
        if (!parent)
            return;

        foreach (Transform child in parent)
        {
            var option =
                child.GetComponent<FeaturePresetOption>();

            if (!option)
            {
                Debug.LogWarning(
                    $"[DrainsToolbar] Missing FeaturePresetOption on {child.name}"
                );
                continue;
            }

            option.Init(this);
        }
    }

    /// <summary>
    /// The prefab must carry a RunPresetOption on its root; the button is bound to the preset
    /// straight after it is created.
    /// </summary>
    RunPresetOption CreatePresetButton(
        DrainPlan.RunPreset preset,
        Transform parent)
    {
        var go = Instantiate(presetButtonPrefab, parent);

        var option = go.GetComponent<RunPresetOption>();
        option.Init(this, preset);

        return option;
    }

    void ClearChildren(Transform parent)
    {
        if (!parent)
            return;

        foreach (Transform child in parent)
            Destroy(child.gameObject);
    }
    #endregion

    #region Drain Run Button Calls
    /// <summary>
    /// Does nothing without a drainage tool. Otherwise it starts placement, stops shape drawing,
    /// resets the drainage layer toggle, enters edit mode and shows help without the direction
    /// prompt.
    /// </summary>
    public void StartRunFromPreset(DrainPlan.RunPreset preset)
    {
        if (!app.drainageTool)
            return;

        // Starts a NEW run
        app.drainageTool.StartPlacement(preset);

        if (app.shapeTool)
            app.shapeTool.AllowDraw = false;
        app.layerscript?.ResetDrainageToggle();

        app.interfaceManager?.EnterEditMode("Creating New Run");

        DrainageHelpPrompts(false);
    }

    /// <summary>
    /// Builds a one-off RunPreset from the chosen style instead of using a stored run preset, then
    /// enters placement the same way StartRunFromPreset does.
    /// </summary>
    public void StartFeature(DrainPlan.DrainStyle style)
    {
        if (!app.drainageTool)
            return;

        var cfg = styleLibrary.GetStyle(style);

        // In Auto, the style's own sewer type is used; any other selection overrides it. For
        // example, choosing Storm makes every feature draw with the storm preset's line config.
        SewerType effectiveType =
            (CurrentFeatureSewerType == SewerType.Auto)
            ? cfg.sewerType
            : CurrentFeatureSewerType;

        var line = GetLineConfigForSewerType(effectiveType);

        PlacementType placement = PlacementType.Feature;

        // Only these two styles are placed as tanks; every other style is placed as a feature.
        if (style == DrainPlan.DrainStyle.SepticTank ||
            style == DrainPlan.DrainStyle.Soakaway)
        {
            placement = PlacementType.Tank;
        }

        // Brings the grid in line with the tool's square-snap flag before placement: the grid
        // switches to square mode when the flag is on, and returns to default mode when the flag
        // is off but the grid is still square.
        if (app.drainageTool.snapToSquare) { app.gridManager.SnapToSquareMode(); } // Set grid to square snapping, if applicable
        else if (app.gridManager.SnapToSquare) { app.gridManager.DefaultSnapMode(); } // Revert to default grid snapping, if applicable

        // The preset name is the style's enum name.
        var preset = new DrainPlan.RunPreset(
            style.ToString(),
            placement,
            style,
            effectiveType,
            line
        );

        app.drainageTool.StartPlacement(preset);

        if (app.shapeTool)
            app.shapeTool.AllowDraw = false;
        app.layerscript?.ResetDrainageToggle();

        app.interfaceManager?.EnterEditMode("Drainage Feature");

        DrainageHelpPrompts(false);
    }


    /// <summary>
    /// Prompts are hidden even when no node is given.
    /// </summary>
    public void InitiateBranchFromNode(ChamberProperties fromNode)
    {
        app.quickPromptScript.HideAllPrompts();        //--- Tidy up prompts ---\\

        if (!fromNode)
        {
            Debug.LogWarning("BranchNode not provided!");
            return;
        }

        // ---- Resolve preset from node sewer type ----
        SewerType t = fromNode.sewerType;

        // Uses the same mapping as GetRunPresetForSewerType. Auto, or any type not listed, gives
        // null and only logs a warning.
        DrainPlan.RunPreset preset = t switch
        {
            SewerType.Foul => foulPreset,
            SewerType.Storm => stormPreset,
            SewerType.Combined => combinedPreset,
            SewerType.Custom1 => customPresets.Count > 0 ? customPresets[0] : null,
            SewerType.Custom2 => customPresets.Count > 1 ? customPresets[1] : null,
            SewerType.Custom3 => customPresets.Count > 2 ? customPresets[2] : null,
            _ => null
        };

        if (preset != null)
        {
            app.drainageTool.StartBranchRun(fromNode, preset);
        }
        else
        {
            Debug.LogWarning(
                $"[DrainsToolbar] No preset found for sewer type {t}"
            );
        }

        // These UI steps run whether or not a branch run was started above.
        if (app.shapeTool)
            app.shapeTool.AllowDraw = false;                                //--- Disable shape drawing ---\\
        app.layerscript?.ResetDrainageToggle();                             //--- Reset drainage toggle UI ---\\
        app.interfaceManager?.EnterEditMode("Creating Branch From " + fromNode.gameObject.name);      //--- Enter edit mode UI ---\\
        // Branch runs show the Change Direction prompt, which new runs and features leave out.
        DrainageHelpPrompts(true);                                          //--- Enable direction prompts ---\\
    }

    /// <summary>
    /// Argument-free overload for UI events; it branches from the last hovered chamber and does
    /// nothing if none has been hovered yet.
    /// </summary>
    public void InitiateBranchFromNode()
    {
        if (targetChamber != null)
        {
            InitiateBranchFromNode(targetChamber);
        }
    }

    #endregion

    #region Save and Load Presets
    /// <summary>
    /// Writes all presets as one JSON string under the DrainPresets key, the same key that
    /// LoadPresets and ClearSavedPresets use. The fixed presets go in as foul, storm, combined, but
    /// Start re-sorts them by sewerType anyway.
    /// </summary>
    public void SavePresets()
    {
        var save = new PresetSaveWrapper
        {
            version = 1,

            defaultPresets = new List<DrainPlan.RunPreset>
            {
                foulPreset,
                stormPreset,
                combinedPreset
            },

            customPresets = this.customPresets,

            featurePresets = CollectFeatureConfigs()
        };

        string json = JsonUtility.ToJson(save);
        PlayerPrefs.SetString("DrainPresets", json);
        PlayerPrefs.Save();

        Debug.Log("✅ Presets saved (runs + features via DrainConfig).");
        // The success prompt is sent after PlayerPrefs.Save returns.
        app.prompt.SendPrompt("Preset saved successfully.", true, true);
    }

    /// <summary>
    /// Returns null rather than throwing, so Start can always fall back to the defaults.
    /// </summary>
    public PresetSaveWrapper LoadPresets()
    {
        if (!PlayerPrefs.HasKey("DrainPresets"))
            return null;

        string json = PlayerPrefs.GetString("DrainPresets");
        if (string.IsNullOrEmpty(json))
            return null;

        try
        {
            var data = JsonUtility.FromJson<PresetSaveWrapper>(json);

            // A save marked with a version below 1 is discarded as a whole, with no partial
            // recovery.
            if (data.version < 1)
            {
                Debug.LogWarning("[Presets] Old preset format detected. Ignoring saved presets.");
                return null;
            }

            return data;
        }
        catch (Exception e)
        {
            Debug.LogError($"[DrainsToolbar] Failed to load presets: {e}");
            return null;
        }
    }

    /// <summary>
    /// Repairs the preset in place. Each missing part is taken from a freshly built default for the
    /// expected type; for example, a saved foul preset with no line config gets the foul default
    /// line config. The type is then forced to match its slot.
    /// </summary>
    DrainPlan.RunPreset ValidatePreset(DrainPlan.RunPreset preset, SewerType expected)
    {
        if (preset == null)
            preset = BuildDefaultRunPreset(expected);

        if (preset.lineConfig == null)
            preset.lineConfig = BuildDefaultRunPreset(expected).lineConfig;

        if (preset.selectedStyle == DrainPlan.DrainStyle.None)
            preset.selectedStyle = BuildDefaultRunPreset(expected).selectedStyle;

        preset.sewerType = expected;
        return preset;
    }

    /// <summary>
    /// Builds new DrainConfig objects from the four fields, so the save holds a snapshot of the
    /// runtime store rather than the runtime objects themselves.
    /// </summary>
    List<DrainConfig> CollectFeatureConfigs()
    {
        var configs = new List<DrainConfig>();

        foreach (var cfg in runtimeFeatureConfigs)
        {
            configs.Add(new DrainConfig
            {
                sewerType = cfg.sewerType,
                drainStyle = cfg.drainStyle,
                styleColor = cfg.styleColor,
                styleSizeMM = cfg.styleSizeMM
            });
        }
        return configs;
    }
    #endregion


    #region Run Preset Editor Methods
    /// <summary>
    /// Opens the editor through a coroutine so that the tab can be hidden and the editor opened on
    /// a later frame.
    /// </summary>
    public void EditRunPreset(DrainPlan.RunPreset preset, RunPresetOption option)
    {
        StartCoroutine(openRunPresetPanel(preset, option));
    }

    // Delay one frame to ensure the active tab layout is fully settled before opening the editor
    IEnumerator openRunPresetPanel(DrainPlan.RunPreset preset, RunPresetOption runPresetOption)
    {
        yield return null;                      // Wait one frame
        SetDrainTabVisible(false, false);       // Hide Drains Toolbar
        runPresetHandler.OpenRunPreset(preset, runPresetOption);
    }

    #endregion

    #region Drains Toolbar UI Calls
    /// <summary>
    /// Flips between the layouts and shows the newly active tab, padding the toolbar to its width.
    /// </summary>
    public void ToggleUILayout()
    {
        isCompact = !isCompact;

        SetDrainTabVisible(true, true);
    }

    // Central function that swaps active tab and then updates the toolbar spacing
    public void SetDrainTabVisible(bool show, bool adjustToolbar = true)
    {
        if (!defaultDrainTab && !compactDrainTab)
            return;

        // If only one tab is assigned, one of these is null; the checks below guard each use.
        GameObject active = isCompact ? compactDrainTab : defaultDrainTab;
        GameObject inactive = isCompact ? defaultDrainTab : compactDrainTab;

        if (show)
        {
            // Ensure only the correct one is ever visible
            if (inactive) inactive.SetActive(false);
            if (active) active.SetActive(true);

            // This is what makes the toolbar "mirror" the drains panel width
            if (adjustToolbar)
                ApplyToolbarLeftPad(GetTabWidth(active) + 0.5f);
        }
        else
        {
            if (defaultDrainTab && defaultDrainTab.activeSelf)
                defaultDrainTab.SetActive(false);
            if (compactDrainTab && compactDrainTab.activeSelf)
                compactDrainTab.SetActive(false);

            // Remove any left padding when the run menu is hidden
            if (adjustToolbar)
                ApplyToolbarLeftPad(0f);
        }

        // The label and toggles are refreshed whether the tab is shown or hidden, so the newly
        // active layout matches the current state.
        UpdateSewerTypeText();
        SyncUIToggles();
    }

    /// <summary>
    /// Returns 0 for a missing object or RectTransform, which leaves no left pad.
    /// </summary>
    float GetTabWidth(GameObject tabGO)
    {
        if (!tabGO)
            return 0f;

        var rect = tabGO.GetComponent<RectTransform>();
        if (!rect)
            return 0f;

        // Force layout to rebuild so rect.width is accurate after SetActive toggles
        LayoutRebuilder.ForceRebuildLayoutImmediate(rect);

        // rect.width includes any width you set via sizeDelta.x or layout constraints
        return rect.rect.width;
    }

    /// <summary>
    /// Stretches the toolbar across the top of its parent with a height of 20. With the anchors
    /// stretched, the width is the parent width minus leftPad; for example, a 1920-wide parent with
    /// a 300.5 pad gives 1619.5.
    /// </summary>
    void ApplyToolbarLeftPad(float leftPad)
    {
        if (!toolbarPanel)
            return;

        // Toolbar should stretch full width, and be positioned below the Drains panel
        var r = toolbarPanel;

        // Anchor stretch horizontally, pinned to top
        r.anchorMin = new Vector2(0, 1);
        r.anchorMax = new Vector2(1, 1);
        r.pivot = new Vector2(0.5f, 1);

        // Keep its height stable - only changing left padding
        r.sizeDelta = new Vector2(0f, 20f);
        r.anchoredPosition = new Vector2(0f, 0f);

        // Left padding via offsetMin; right side stays 0
        var min = r.offsetMin;
        min.x = leftPad;
        r.offsetMin = min;

        var max = r.offsetMax;
        max.x = 0f;
        r.offsetMax = max;
    }

    /// <summary>
    /// Builds the prompts in display order, with Change Direction placed before Rotate when it is
    /// requested. The helper is marked active only while AddHelpText runs.
    /// </summary>
    public void DrainageHelpPrompts(bool showDirectionPrompt = true)
    {
        if (app.helpText == null) return;

        app.helpText.active = true;

        var prompts = new List<KeyValuePair<Sprite, string>>
    {
        new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Place Node"),
        new KeyValuePair<Sprite, string>(app.helpText.RightMouseButton, "Add Bend"),
        new KeyValuePair<Sprite, string>(app.helpText.LKey, "Line-Only Mode"),
    };

        if (showDirectionPrompt)
            prompts.Add(new KeyValuePair<Sprite, string>(app.helpText.SpaceBar, "Change Direction"));

        prompts.Add(new KeyValuePair<Sprite, string>(app.helpText.RotateKey, "Rotate"));

        app.helpText.AddHelpText(prompts.ToArray());
        app.helpText.active = false;
    }

    /// <summary>
    /// Records the hovered chamber in targetChamber so the parameterless branch call can use it
    /// later.
    /// </summary>
    public void SetChamberPrompts(ChamberProperties chamber, bool showChamberPropertiesPrompt)
    {
        // Only show prompts when hovering a real chamber while nothing is being placed
        if (!chamber || app.drainageTool.placementType != DrainPlan.PlacementType.None)
            return;

        app.quickPromptScript?.HideAllPrompts();

        targetChamber = chamber;
        if (app.quickPromptScript != null && app.panScript != null)
            app.quickPromptScript.InitChamberPrompts(chamber, app.panScript.CurrentZoom);
    }

    /// <summary>
    /// These three handlers write the flag straight into the drainage tool. The checkmark visuals
    /// catch up only when SyncUIToggles runs inside SetDrainTabVisible.
    /// </summary>
    public void continuePlaceToggle(bool isOn)
    {
        if (isOn)
        {
            app.drainageTool.continuePlaceMode = true;
            return;
        }

        app.drainageTool.continuePlaceMode = false;
    }

    public void createlineToggle(bool isOn)
    {
        if (isOn)
        {
            app.drainageTool.createLine = true;
            return;
        }

        app.drainageTool.createLine = false;
    }

    public void snapToSqaureToggle(bool isOn)
    {
        if (isOn)
        {
            app.drainageTool.snapToSquare = true;
            return;
        }

        app.drainageTool.snapToSquare = false;
    }

    /// <summary>
    /// The drainage tool's flags are the source of truth, and each is mirrored onto both the
    /// default and compact toggle visuals.
    /// </summary>
    void SyncUIToggles()
    {
        if (!app.drainageTool)
            return;

        bool continueOn = app.drainageTool.continuePlaceMode;
        bool lineOn = app.drainageTool.createLine;
        bool squareOn = app.drainageTool.snapToSquare;

        SetFeatureToggleVisualState(continuePlaceToggle_D, continueOn);
        SetFeatureToggleVisualState(continuePlaceToggle_C, continueOn);

        SetFeatureToggleVisualState(createLineToggle_D, lineOn);
        SetFeatureToggleVisualState(createLineToggle_C, lineOn);

        SetFeatureToggleVisualState(snapToSquareToggle_D, squareOn);
        SetFeatureToggleVisualState(snapToSquareToggle_C, squareOn);
    }

    /// <summary>
    /// Swaps between the off and on child objects. GetChild throws if the toggle has fewer than two
    /// children.
    /// </summary>
    void SetFeatureToggleVisualState(GameObject toggle, bool isOn)
    {
        if (toggle == null) return;

        // Grab the GameObjects directly
        GameObject checkOff = toggle.transform.GetChild(0).gameObject;
        GameObject checkOn = toggle.transform.GetChild(1).gameObject;

        if (checkOff != null && checkOn != null)
        {
            // Show ON state: Turn off the 'Off' object, turn on the 'On' object
            checkOff.SetActive(!isOn);
            checkOn.SetActive(isOn);
        }
        else
        {
            Debug.LogWarning("Could not find toggle states!");
        }
    }

    /// <summary>
    /// Order of the sewer type selector cycle, starting from Auto. Next and Previous step through
    /// it with wraparound.
    /// </summary>
    static readonly DrainPlan.SewerType[] FeatureCycleableSewerTypes =
    {
        DrainPlan.SewerType.Auto,
        DrainPlan.SewerType.Foul,
        DrainPlan.SewerType.Storm,
        DrainPlan.SewerType.Combined,
        DrainPlan.SewerType.Custom1,
        DrainPlan.SewerType.Custom2,
        DrainPlan.SewerType.Custom3
    };
    
    /// <summary>
    /// Every change made through this setter refreshes the label and shadow in both layouts.
    /// </summary>
    DrainPlan.SewerType CurrentFeatureSewerType
    {
        get => currentFeatureSewerType;
        set
        {
            currentFeatureSewerType = value;
            SyncSewerTypeUI();
        }
    }

    /// <summary>
    /// A type not in the cycle list falls back to index 0, which is Auto.
    /// </summary>
    int GetCurrentFeatureSewerTypeIndex()
    {
        for (int i = 0; i < FeatureCycleableSewerTypes.Length; i++)
        {
            if (FeatureCycleableSewerTypes[i] == currentFeatureSewerType)
                return i;
        }

        return 0; // Default to Auto if somehow not found
    }

    public void NextFeatureSewerType()
    {
        int idx = GetCurrentFeatureSewerTypeIndex();
        // Wraps at the end of the list. For example, from Custom3 at index 6, (6 + 1) % 7 = 0
        // gives Auto.
        idx = (idx + 1) % FeatureCycleableSewerTypes.Length;

        SelectFeatureSewerType(FeatureCycleableSewerTypes[idx]);
    }

    public void PreviousFeatureSewerType()
    {
        int idx = GetCurrentFeatureSewerTypeIndex();

        // Adding the length keeps the left side non-negative, because C# % keeps the sign of the
        // dividend. For example, from Auto at index 0, (0 - 1 + 7) % 7 = 6 gives Custom3.
        idx = (idx - 1 + FeatureCycleableSewerTypes.Length)
              % FeatureCycleableSewerTypes.Length;

        SelectFeatureSewerType(FeatureCycleableSewerTypes[idx]);
    }

    void SelectFeatureSewerType(DrainPlan.SewerType type)
    {
        CurrentFeatureSewerType = type;
    }

    void SyncSewerTypeUI()
    {
        UpdateSewerTypeText();
        UpdateSewerTypeShadow();
    }

    void UpdateSewerTypeText()
    {
        if (currentSewerTypeText)
            currentSewerTypeText.text = GetFeatureSewerTypeText(currentFeatureSewerType, false);

        if (currentSewerTypeText_C)
            currentSewerTypeText_C.text = GetFeatureSewerTypeText(currentFeatureSewerType, true);
    }


    /// <summary>
    /// Returns TMP rich text. The compact layout and the custom types show only the bold name, for
    /// example the preset's own name for Custom2. The default layout prefixes the other types, as
    /// in "Sewer Type:  &lt;b&gt;Storm&lt;/b&gt;".
    /// </summary>
    public string GetFeatureSewerTypeText(DrainPlan.SewerType type, bool compact)
    {
        string name = GetCustomPresetName(type);

        bool isCustom =
            type == SewerType.Custom1 ||
            type == SewerType.Custom2 ||
            type == SewerType.Custom3;

        if (compact || isCustom)
            return $"<b>{name}</b>";

        if (type != SewerType.Auto)
            return $"Sewer Type:  <b>{name}</b>";

        return $"Sewer Type:  <b>Auto</b>";
    }

    
    /// <summary>
    /// For Auto, the lookup returns the foul line config, but ApplyShadow hides the shadow in that
    /// case anyway.
    /// </summary>
    void UpdateSewerTypeShadow()
    {
        var cfg = GetLineConfigForSewerType(currentFeatureSewerType);

        ApplyShadow(sewerTypeDropDownShadow, cfg);
        ApplyShadow(sewerTypeDropDownShadow_C, cfg);
    }

    /// <summary>
    /// Tints the dropdown shadow with the sewer type's line colour, or white when there is no
    /// config.
    /// </summary>
    void ApplyShadow(Shadow shadow, DrainPlan.LineConfig cfg)
    {
        if (!shadow)
            return;

        // Auto-hide shadow
        if (currentFeatureSewerType == DrainPlan.SewerType.Auto)
        {
            shadow.enabled = false;
            return;
        }

        shadow.enabled = true;
        shadow.effectColor = cfg != null ? cfg.lineColor : Color.white;
    }
    #endregion

    #region Preset Methods
    /// <summary>
    /// Fills in only the chamber size and colour, using the style library entry for the preset's
    /// style: the size when it is zero and the colour when its alpha is zero or below.
    /// </summary>
    void ApplyStyleDefaultsToPreset(DrainPlan.RunPreset preset)
    {
        if (preset == null || styleLibrary == null)
            return;

        var cfg = styleLibrary.GetStyle(preset.selectedStyle);
        if (cfg == null)
            return;

        // Only override what preset is missing / invalid
        if (preset.chamberSizeMM == Vector2.zero)
            preset.chamberSizeMM = cfg.styleSizeMM;

        if (preset.chamberColor.a <= 0f)
            preset.chamberColor = cfg.styleColor;
    }

    /// <summary>
    /// Pads the list by its current count. For example, a save with one custom preset gets Custom2
    /// and Custom3 defaults appended. The first three entries are then repaired and retagged;
    /// entries beyond three are left unchanged.
    /// </summary>
    void EnsureDefaultCustomPresetsExist()
    {
        if (customPresets == null)
            customPresets = new List<DrainPlan.RunPreset>();

        // Ensure exactly 3 custom presets exist
        while (customPresets.Count < 3)
        {
            SewerType type =
                customPresets.Count == 0 ? SewerType.Custom1 :
                customPresets.Count == 1 ? SewerType.Custom2 :
                                           SewerType.Custom3;

            customPresets.Add(
                BuildDefaultRunPreset(type)
            );
        }

        // Safety: validate existing custom presets
        for (int i = 0; i < 3; i++)
        {
            if (customPresets[i] == null)
            {
                SewerType type =
                    i == 0 ? SewerType.Custom1 :
                    i == 1 ? SewerType.Custom2 :
                             SewerType.Custom3;

                customPresets[i] = BuildDefaultRunPreset(type);
            }

            // Default line configs and styles are looked up by the entry's current type, before
            // the retag below sets it by index.
            if (customPresets[i].lineConfig == null)
                customPresets[i].lineConfig =
                    BuildDefaultRunPreset(customPresets[i].sewerType).lineConfig;

            if (customPresets[i].selectedStyle == DrainPlan.DrainStyle.None)
                customPresets[i].selectedStyle =
                    BuildDefaultRunPreset(customPresets[i].sewerType).selectedStyle;

            // Ensure sewerType is correct
            customPresets[i].sewerType =
                i == 0 ? SewerType.Custom1 :
                i == 1 ? SewerType.Custom2 :
                         SewerType.Custom3;
        }
    }

    /// <summary>
    /// Non-custom types return their enum name, such as Foul or Auto. Custom types return the
    /// matching preset's name, or the literal Custom when that preset or its name is missing.
    /// </summary>
    public string GetCustomPresetName(DrainPlan.SewerType sewerType)
    {
        string raw = sewerType.ToString();

        if (!raw.Contains("Custom"))
            return raw;

        if (customPresets == null || customPresets.Count == 0)
            return "Custom";

        int index = sewerType switch
        {
            SewerType.Custom1 => 0,
            SewerType.Custom2 => 1,
            SewerType.Custom3 => 2,
            _ => -1
        };

        if (index < 0 || index >= customPresets.Count)
            return "Custom";

        var preset = customPresets[index];

        if (preset == null || string.IsNullOrWhiteSpace(preset.presetName))
            return "Custom";

        return preset.presetName;
    }

    /// <summary>
    /// The three fixed types get built-in line configs and chamber styles, and the custom types go
    /// through CreateDefaultRunPreset. Any other type logs a warning and returns null.
    /// </summary>
    public DrainPlan.RunPreset BuildDefaultRunPreset(DrainPlan.SewerType sewerType)
    {
        var orange = new Color32(255, 133, 0, 255);
        var blue = new Color32(0, 124, 255, 255);
        var black = new Color32(0, 0, 0, 255);

        DrainPlan.RunPreset preset = sewerType switch
        {
            DrainPlan.SewerType.Foul => new DrainPlan.RunPreset(
                "Foul System",
                DrainPlan.PlacementType.Chamber,
                DrainPlan.DrainStyle.MH_Square_Filled,
                sewerType,
                new DrainPlan.LineConfig
                {
                    lineType = DrainPlan.LineType.Default,
                    lineThickness = 2f,
                    lineColor = orange,
                    numberOfPipes = 1,
                    arrowType = DrainPlan.ArrowType.Default,
                    arrowCount = 1,
                    direction = DrainPlan.Direction.Downstream,
                    arrowSize = 7.5f
                }
            ),

            DrainPlan.SewerType.Storm => new DrainPlan.RunPreset(
                "Storm System",
                DrainPlan.PlacementType.Chamber,
                DrainPlan.DrainStyle.MH_Square_Outline,
                sewerType,
                new DrainPlan.LineConfig
                {
                    lineType = DrainPlan.LineType.Default,
                    lineThickness = 2f,
                    lineColor = blue,
                    numberOfPipes = 1,
                    arrowType = DrainPlan.ArrowType.Default,
                    arrowCount = 1,
                    direction = DrainPlan.Direction.Downstream,
                    arrowSize = 7.5f
                }
            ),

            DrainPlan.SewerType.Combined => new DrainPlan.RunPreset(
                "Combined System",
                DrainPlan.PlacementType.Chamber,
                DrainPlan.DrainStyle.MH_Circle_Filled,
                sewerType,
                new DrainPlan.LineConfig
                {
                    lineType = DrainPlan.LineType.Default,
                    lineThickness = 2f,
                    lineColor = black,
                    numberOfPipes = 1,
                    arrowType = DrainPlan.ArrowType.Solid,
                    arrowCount = 1,
                    direction = DrainPlan.Direction.Downstream,
                    arrowSize = 7.5f
                }
            ),

            DrainPlan.SewerType.Custom1 or
            DrainPlan.SewerType.Custom2 or
            DrainPlan.SewerType.Custom3 =>
                CreateDefaultRunPreset(sewerType),

            _ => null
        };

        if (preset == null)
        {
            Debug.LogWarning(
                $"[DrainsToolbar] No default RunPreset defined for {sewerType}"
            );
            return null;
        }

        // FORCE correctness
        preset.sewerType = sewerType;
        ApplyStyleDefaultsToPreset(preset);

        return preset;
    }

    /// <summary>
    /// Shared default for the custom types, named after the enum value, for example Custom1.
    /// </summary>
    DrainPlan.RunPreset CreateDefaultRunPreset(SewerType sewerType)
    {
        DrainPlan.RunPreset preset = new DrainPlan.RunPreset(
            sewerType.ToString(),
            DrainPlan.PlacementType.Chamber,
            DrainPlan.DrainStyle.MH_Square_Filled,
            sewerType,
            new DrainPlan.LineConfig
            {
                lineType = DrainPlan.LineType.Default,
                lineThickness = 2f,
                lineColor = Color.black,
                numberOfPipes = 1,
                arrowType = DrainPlan.ArrowType.Default,
                arrowCount = 1,
                direction = DrainPlan.Direction.Downstream,
                arrowSize = 7.5f
            }
        );

        preset.sewerType = sewerType;
        ApplyStyleDefaultsToPreset(preset);
        return preset;
    }

    /// <summary>
    /// Auto, and any type not listed, falls back to the foul line config. Every branch reads the
    /// fixed presets directly, so these lookups depend on Start having run.
    /// </summary>
    public DrainPlan.LineConfig GetLineConfigForSewerType(DrainPlan.SewerType type)
    {
        return type switch
        {
            DrainPlan.SewerType.Foul => foulPreset.lineConfig,
            DrainPlan.SewerType.Storm => stormPreset.lineConfig,
            DrainPlan.SewerType.Combined => combinedPreset.lineConfig,

            DrainPlan.SewerType.Custom1 =>
                customPresets.Count > 0 ? customPresets[0].lineConfig : foulPreset.lineConfig,

            DrainPlan.SewerType.Custom2 =>
                customPresets.Count > 1 ? customPresets[1].lineConfig : foulPreset.lineConfig,

            DrainPlan.SewerType.Custom3 =>
                customPresets.Count > 2 ? customPresets[2].lineConfig : foulPreset.lineConfig,

            _ => foulPreset.lineConfig
        };
    }

    /// <summary>
    /// Unlike the line config lookup, this returns null for Auto and for custom slots that do not
    /// exist.
    /// </summary>
    public DrainPlan.RunPreset GetRunPresetForSewerType(DrainPlan.SewerType type)
    {
        return type switch
        {
            SewerType.Foul => foulPreset,
            SewerType.Storm => stormPreset,
            SewerType.Combined => combinedPreset,

            SewerType.Custom1 =>
                customPresets.Count > 0 ? customPresets[0] : null,

            SewerType.Custom2 =>
                customPresets.Count > 1 ? customPresets[1] : null,

            SewerType.Custom3 =>
                customPresets.Count > 2 ? customPresets[2] : null,

            _ => null
        };
    }
    #endregion

    #region Create/New Custom Preset Methods
    /// <summary>
    /// Appends a blank preset, saves at once, rebuilds the buttons, and on the next frame opens the
    /// editor on the new preset's button.
    /// </summary>
    public void CreateNewCustomPreset()
    {
        RunPreset newPreset = CreateBlankCustomPreset();

        customPresets.Add(newPreset);
        SavePresets();
        BuildUI();

        StartCoroutine(OpenEditorNextFrame(newPreset));
    }

    RunPreset CreateBlankCustomPreset()
    {
        // Numbered from the list size, so with three existing presets the new one is named Custom
        // Preset 4.
        int index = customPresets.Count + 1;

        return new RunPreset(
            $"Custom Preset {index}",
            PlacementType.Chamber,
            DrainStyle.None,
            SewerType.Combined,
            new LineConfig
            {
                lineType = LineType.Default,
                lineThickness = 2f,
                lineColor = Color.gray,
                numberOfPipes = 1,
                arrowType = ArrowType.Default,
                arrowCount = 1,
                direction = DrainPlan.Direction.Downstream,
                arrowSize = 7.5f
            }
        );
    }

    /// <summary>
    /// By the next frame, the buttons destroyed by BuildUI are gone, so only the rebuilt buttons
    /// are searched.
    /// </summary>
    IEnumerator OpenEditorNextFrame(RunPreset preset)
    {
        yield return null; // allow layout to settle

        var options =
            defaultCustomPresetsParent.GetComponentsInChildren<RunPresetOption>(true);

        foreach (var option in options)
        {
            // Custom parent ONLY
            if (option.mode != RunPresetOption.PresetOptionMode.Preset)
                continue;

            // Matches the button whose presetData is the same instance as the new preset.
            if (option.presetData != preset)
                continue;

            EditRunPreset(preset, option);
            break;
        }
    }
    #endregion

    #region Debug/Test Methods
    /// <summary>
    /// Available only from the component's context menu in the Unity inspector. It deletes the
    /// saved JSON so the next Start uses the defaults.
    /// </summary>
    [ContextMenu("Clear Saved Drain Presets")]
    void ClearSavedPresets()
    {
        if (PlayerPrefs.HasKey("DrainPresets"))
        {
            PlayerPrefs.DeleteKey("DrainPresets");
            PlayerPrefs.Save();
            Debug.Log("✅ DrainPresets cleared from system.");
        }
    }

    #endregion 

    #region Helper Classes
    // BASIC PRESETS SAVE SYSTEM
    [System.Serializable]
    public class PresetSaveWrapper
    {
        public List<DrainPlan.RunPreset> defaultPresets;
        public List<DrainPlan.RunPreset> customPresets;
        public List<DrainPlan.DrainConfig> featurePresets;
        public int version = 1;
    }
    #endregion
}
