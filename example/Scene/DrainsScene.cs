using System.Reflection;
using DrainPlan;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The drains group of the scene: the drains toolbar in the left column (x 80..420, y 60..1000) with
/// its run presets, custom presets, feature and tank buttons, sewer-type selector and placement
/// toggles, in a default and a compact layout; the run preset prefab; the run preset editor
/// (hidden); the branch quick prompt (hidden until the program places it beside a chamber); the
/// view-layers drainage toggle under the toolbar; the chamber style sprites; the line type dropdown
/// (hidden, see LineTypeDropdown); the default line colours.
/// </summary>
public static class DrainsScene
{
    /// <summary>
    /// The line type dropdown (LineTypeScript). It belongs inside the line properties panel, which
    /// another group builds after this one: that group may re-parent it there and activate it.
    /// </summary>
    public static GameObject LineTypeDropdown;

    const float BandX = 80f, BandW = 340f, CompactW = 120f;
    const float LayersY = 60f, LayersH = 40f;
    const float TabY = 110f, TabH = 890f;

    static readonly DrainStyle[] Features =
    {
        DrainStyle.SinkGully, DrainStyle.Gully, DrainStyle.Aco, DrainStyle.SVP, DrainStyle.RWP,
        DrainStyle.HydroBrake, DrainStyle.Interceptor, DrainStyle.RoddingEye, DrainStyle.Outfall,
    };
    static readonly DrainStyle[] Tanks = { DrainStyle.SepticTank, DrainStyle.Soakaway };

    public static void Build(SceneBuilder.SceneContext s)
    {
        var styles = BuildChamberStyles(s);
        s.Add<LineOptions>(Kit.Obj("LineOptions", s.UI));

        var editor = BuildPresetEditor(s);
        var prefab = BuildPresetPrefab(s);
        var tb = BuildToolbar(s, styles, prefab, editor);
        BuildLayers(s);
        BuildQuickPrompt(s, tb);
        BuildLineType(s);
    }

    // ------------------------------------------------------------------ chamber style sprites
    /// <summary>
    /// One blank sprite per field, named after the field without its "UI_" prefix: the DrainStyle
    /// names (the style buttons swap icons by sprite name, the legend removes keys by the style
    /// name), so chamber icons start with "MH"/"IC" or contain "Tank" as the legend expects. The
    /// manhole ring parts keep their field names, MH_InnerCircle and MH_OuterCircle.
    /// </summary>
    static ChamberStyleManager BuildChamberStyles(SceneBuilder.SceneContext s)
    {
        var csm = s.Add<ChamberStyleManager>(Kit.Obj("ChamberStyleManager", s.UI));
        foreach (var f in typeof(ChamberStyleManager).GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (f.FieldType != typeof(Sprite)) continue;
            string name = f.Name.StartsWith("UI_") ? f.Name.Substring(3) : f.Name;
            f.SetValue(csm, Kit.Sprite(name));
        }
        return csm;
    }

    // ------------------------------------------------------------------ run preset editor
    static RunPresetEditorPanel BuildPresetEditor(SceneBuilder.SceneContext s)
    {
        var go = Kit.Obj("RunPresetEditorPanel", s.UI);
        Kit.Place(go, 0, 0, BandX, TabY, BandW, TabH);
        var bg = go.AddComponent<Image>();
        bg.raycastTarget = true;
        var panel = s.Add<RunPresetEditorPanel>(go);

        var title = Label("EditPresetTitle", go.transform, "Edit Preset", 18);
        TopLeft(title.gameObject, 10, 10, 320, 30);
        var name = Kit.Input("NameField", go.transform);
        TopLeft(name.gameObject, 10, 50, 320, 30);
        var save = Btn("SaveButton", go.transform, "Save");
        TopLeft(save.gameObject, 10, 845, 155, 35);
        save.onClick.AddPersistentListener(panel, "SavePreset");
        var cancel = Btn("CancelButton", go.transform, "Cancel");
        TopLeft(cancel.gameObject, 175, 845, 155, 35);
        cancel.onClick.AddPersistentListener(panel, "CancelEdit");

        panel.titleText = title;
        panel.nameField = name;
        panel.chamberStyleText = StepRow(go.transform, "ChamberStyle", "Chamber Style", 95, panel, "CycleChamberStyle");
        panel.chamberStyleIcon = Kit.Image("Icon", panel.chamberStyleText.transform.parent);
        TopLeft(panel.chamberStyleIcon.gameObject, 150, 2, 24, 24);
        TopLeft(panel.chamberStyleText.gameObject, 178, 0, 112, 28);
        panel.sewerTypeText = StepRow(go.transform, "SewerType", "Sewer Type", 130, panel, "CycleSewerType");
        panel.sewerTypeButtons = panel.sewerTypeText.transform.parent.GetComponentsInChildren<Button>(true);
        TopLeft(Label("LineLabel", go.transform, "Line", 12).gameObject, 10, 170, 320, 16);
        var colour = Kit.Obj("LineColor", go.transform);
        TopLeft(colour, 10, 190, 320, 28);
        TopLeft(Label("Label", colour.transform, "Colour", 12).gameObject, 0, 0, 110, 28);
        var swatch = Btn("LineColorButton", colour.transform, null);
        TopLeft(swatch.gameObject, 150, 2, 140, 24);
        swatch.onClick.AddPersistentListener(panel, "ChangeLineColor");
        panel.lineColorSwatch = swatch.GetComponent<Image>();
        panel.lineTypeText = StepRow(go.transform, "LineType", "Type", 225, panel, "CycleLineType");
        panel.thicknessText = StepRow(go.transform, "Thickness", "Thickness", 260, panel, "ChangeThickness");
        panel.pipeCountText = StepRow(go.transform, "Pipes", "Pipes", 295, panel, "ChangePipeCount");
        panel.arrowTypeText = StepRow(go.transform, "ArrowType", "Arrow Type", 330, panel, "CycleArrowType");
        panel.arrowCountText = StepRow(go.transform, "Arrows", "Arrows", 365, panel, "ChangeArrowCount");

        go.SetActive(false);
        return panel;
    }

    /// <summary>An editor row: a label, and the value between a previous and a next button calling method(-1) and method(1).</summary>
    static TextMeshProUGUI StepRow(Transform parent, string name, string text, float y, RunPresetEditorPanel panel, string method)
    {
        var row = Kit.Obj(name, parent);
        TopLeft(row, 10, y, 320, 28);
        TopLeft(Label("Label", row.transform, text, 12).gameObject, 0, 0, 110, 28);
        var prev = Btn("Previous", row.transform, "<");
        TopLeft(prev.gameObject, 120, 2, 24, 24);
        prev.onClick.AddPersistentListener(panel, method, -1);
        var value = Label("Value", row.transform, "", 12);
        TopLeft(value.gameObject, 150, 0, 140, 28);
        value.alignment = TextAlignmentOptions.Center;
        var next = Btn("Next", row.transform, ">");
        TopLeft(next.gameObject, 296, 2, 24, 24);
        next.onClick.AddPersistentListener(panel, method, 1);
        return value;
    }

    // ------------------------------------------------------------------ run preset option (prefab and scene)
    /// <summary>The run preset button the toolbar instantiates for every custom preset.</summary>
    static GameObject BuildPresetPrefab(SceneBuilder.SceneContext s)
    {
        var go = Kit.Prefab("RunPresetOption");
        Kit.Place(go, 0, 1, 0, 0, 320, 36);
        BuildRunOption(s, go, false);
        return go;
    }

    /// <summary>
    /// A run preset option: the start button (icon and name) and the edit button beside it, a
    /// shadow tinted with the preset colour, hover entries lifting the shadow.
    /// </summary>
    static RunPresetOption BuildRunOption(SceneBuilder.SceneContext s, GameObject go, bool compact)
    {
        float w = compact ? 100 : 320, h = 36, editW = compact ? 26 : 32;
        ((RectTransform)go.transform).sizeDelta = new Vector2(w, h);
        var option = s.Add<RunPresetOption>(go);

        var start = Btn("StartButton", go.transform, null);
        TopLeft(start.gameObject, 0, 0, w - editW - 4, h);
        var shadow = start.gameObject.AddComponent<Shadow>();
        var icon = Kit.Image("Icon", start.transform);
        icon.sprite = Kit.Sprite("RunIcon");
        TopLeft(icon.gameObject, 6, 6, 24, 24);
        var label = Label("Name", start.transform, "", compact ? 10 : 14);
        TopLeft(label.gameObject, 36, 0, w - editW - 44, h);

        var edit = Btn("EditButton", go.transform, compact ? "..." : "Edit", compact ? 10 : 12);
        TopLeft(edit.gameObject, w - editW, 4, editW, h - 8);

        option.icon = icon;
        option.nameLabel = label;
        option.startButton = start;
        option.editButton = edit;
        option.shadowEffect = shadow;

        var trigger = go.AddComponent<EventTrigger>();
        AddEntry(trigger, EventTriggerType.PointerEnter, option, "OnNewRunBttnHover");
        AddEntry(trigger, EventTriggerType.PointerExit, option, "OnNewRunBttnHoverExit");
        return option;
    }

    static RunPresetOption RunOption(SceneBuilder.SceneContext s, string name, Transform parent, bool compact)
    {
        var go = Kit.Obj(name, parent);
        return BuildRunOption(s, go, compact);
    }

    /// <summary>
    /// The "Create New Preset" option: nothing calls RunPresetOption.InitCreateNew, so it is built
    /// the way InitCreateNew would leave it (CreateNew mode, its name and plus icon, no edit
    /// button) with the start button wired in the Inspector to DrainsToolbar.CreateNewCustomPreset.
    /// It sits beside the custom presets' parent, which the toolbar clears at start.
    /// </summary>
    static void CreateNewOption(SceneBuilder.SceneContext s, Transform parent, DrainsToolbar tb, Sprite plus)
    {
        var option = RunOption(s, "CreateNewPreset", parent, false);
        option.mode = RunPresetOption.PresetOptionMode.CreateNew;
        option.nameLabel.text = "Create New Preset";
        option.icon.sprite = plus;
        option.icon.color = Color.white;
        var c = Color.white; c.a = 0.085f;
        option.shadowEffect.effectColor = c;
        option.editButton.gameObject.SetActive(false);
        option.startButton.onClick.AddPersistentListener(tb, "CreateNewCustomPreset");
    }

    // ------------------------------------------------------------------ feature option
    static FeaturePresetOption FeatureOption(SceneBuilder.SceneContext s, Transform parent, DrainStyle style, ChamberStyleManager styles, bool compact)
    {
        var start = Btn(style.ToString(), parent, null);
        ((RectTransform)start.transform).sizeDelta = compact ? new Vector2(48, 44) : new Vector2(104, 50);
        var option = s.Add<FeaturePresetOption>(start.gameObject);
        option.selectedStyle = style;

        var icon = Kit.Image("Icon", start.transform);
        icon.sprite = styles.GetSpriteForStyle(style, true);
        var cfg = s.Library.GetStyle(style);
        icon.color = cfg != null ? cfg.styleColor : Color.black;
        var label = Label("Name", start.transform, style.ToString(), compact ? 8 : 11);
        if (compact)
        {
            Kit.Place(icon.gameObject, 0.5f, 1f, 0, -4, 24, 24);
            Kit.Place(label.gameObject, 0.5f, 0f, 0, 2, 46, 12);
        }
        else
        {
            Kit.Place(icon.gameObject, 0.5f, 1f, 0, -4, 26, 26);
            Kit.Place(label.gameObject, 0.5f, 0f, 0, 2, 100, 16);
        }
        label.alignment = TextAlignmentOptions.Center;

        option.icon = icon;
        option.nameLabel = label;
        option.startButton = start;
        return option;
    }

    // ------------------------------------------------------------------ the toolbar
    static DrainsToolbar BuildToolbar(SceneBuilder.SceneContext s, ChamberStyleManager styles, GameObject prefab, RunPresetEditorPanel editor)
    {
        var root = Kit.Obj("DrainsToolbar", s.UI);
        Kit.Stretch(root);
        var tb = s.Add<DrainsToolbar>(root);
        tb.styleLibrary = s.Library;
        Kit.Set(tb, "runPresetHandler", editor);
        Kit.Set(tb, "app", s.Hub);
        tb.presetButtonPrefab = prefab;
        tb.createNewPresetIcon = Kit.Sprite("CreateNewPresetIcon");

        // The top toolbar strip the drains tab pads to its right (re-anchored by the toolbar).
        var strip = Kit.Obj("ToolbarPanel", root.transform);
        Kit.Place(strip, 0, 1, 0, 0, 1920, 20);
        tb.toolbarPanel = (RectTransform)strip.transform;

        BuildDefaultTab(s, tb, styles, root.transform);
        BuildCompactTab(s, tb, styles, root.transform);

        tb.editPresetPanel = editor.gameObject;
        tb.editPresetTitle = (TextMeshProUGUI)editor.transform.Find("EditPresetTitle").GetComponent<TMP_Text>();
        tb.nameField = editor.transform.Find("NameField").GetComponent<TMP_InputField>();
        tb.saveButton = editor.transform.Find("SaveButton").GetComponent<Button>();
        tb.cancelButton = editor.transform.Find("CancelButton").GetComponent<Button>();
        return tb;
    }

    static void BuildDefaultTab(SceneBuilder.SceneContext s, DrainsToolbar tb, ChamberStyleManager styles, Transform root)
    {
        var tab = Kit.Obj("DefaultDrainTab", root);
        Kit.Place(tab, 0, 0, BandX, TabY, BandW, TabH);
        var bg = tab.AddComponent<Image>();
        bg.raycastTarget = true;
        var stack = tab.AddComponent<VerticalLayoutGroup>();
        stack.padding = new RectOffset(10, 0, 6, 0); stack.spacing = 6;
        tb.defaultDrainTab = tab;
        var t = tab.transform;

        var header = Row("Header", t, 320, 30);
        var title = Label("Title", header, "Drainage", 18);
        TopLeft(title.gameObject, 0, 0, 200, 30);
        var layout = Btn("LayoutToggle", header, "Compact", 12);
        TopLeft(layout.gameObject, 230, 2, 90, 26);
        layout.onClick.AddPersistentListener(tb, "ToggleUILayout");

        Section("RunsLabel", t, "New Run", 320);
        var runs = List("DefaultRuns", t, 320, 4);
        RunOption(s, "FoulRun", runs, false);
        RunOption(s, "StormRun", runs, false);
        RunOption(s, "CombinedRun", runs, false);
        tb.defaultRunParent = runs;

        Section("CustomLabel", t, "Custom Presets", 320);
        tb.defaultCustomPresetsParent = List("DefaultCustomPresets", t, 320, 4);
        CreateNewOption(s, t, tb, tb.createNewPresetIcon);

        Section("FeaturesLabel", t, "Features", 320);
        SewerTypeRow(t, tb, false, 320);
        var features = Grid("DefaultFeatures", t, 320, 3, new Vector2(104, 50));
        foreach (var style in Features) FeatureOption(s, features, style, styles, false);
        tb.defaultFeaturesParent = features;

        Section("TanksLabel", t, "Tanks", 320);
        var tanks = Grid("DefaultTanks", t, 320, 3, new Vector2(104, 50));
        foreach (var style in Tanks) FeatureOption(s, tanks, style, styles, false);
        tb.defaultTanksParent = tanks;

        var options = List("Options", t, 320, 2);
        tb.continuePlaceToggle_D = OptionToggle(options, "ContinuePlace", "Continue Placing", "ContinuePlaceToggle_D", false, 320);
        tb.createLineToggle_D = OptionToggle(options, "CreateLine", "Create Line", "CreateLineToggle_D", true, 320);
        tb.snapToSquareToggle_D = OptionToggle(options, "SnapToSquare", "Snap To Square", "SnapToSquareToggle_D", true, 320);
    }

    static void BuildCompactTab(SceneBuilder.SceneContext s, DrainsToolbar tb, ChamberStyleManager styles, Transform root)
    {
        var tab = Kit.Obj("CompactDrainTab", root);
        Kit.Place(tab, 0, 0, BandX, TabY, CompactW, TabH);
        var bg = tab.AddComponent<Image>();
        bg.raycastTarget = true;
        var stack = tab.AddComponent<VerticalLayoutGroup>();
        stack.padding = new RectOffset(10, 0, 6, 0); stack.spacing = 6;
        tb.compactDrainTab = tab;
        var t = tab.transform;

        var layout = Btn("LayoutToggle", t, "Expand", 12);
        ((RectTransform)layout.transform).sizeDelta = new Vector2(100, 26);
        layout.onClick.AddPersistentListener(tb, "ToggleUILayout");

        var runs = List("CompactRuns", t, 100, 4);
        RunOption(s, "FoulRun", runs, true);
        RunOption(s, "StormRun", runs, true);
        RunOption(s, "CombinedRun", runs, true);
        tb.compactRunParent = runs;

        var customs = List("CompactCustomPresets", t, 100, 4);
        for (int i = 1; i <= 3; i++) RunOption(s, "Custom" + i, customs, true);
        tb.compactCustomPresetsParent = customs;

        SewerTypeRow(t, tb, true, 100);
        var features = Grid("CompactFeatures", t, 100, 2, new Vector2(48, 44));
        foreach (var style in Features) FeatureOption(s, features, style, styles, true);
        tb.compactFeaturesParent = features;

        var tanks = Grid("CompactTanks", t, 100, 2, new Vector2(48, 44));
        foreach (var style in Tanks) FeatureOption(s, tanks, style, styles, true);
        tb.compactTanksParent = tanks;

        var options = List("Options", t, 100, 2);
        tb.continuePlaceToggle_C = OptionToggle(options, "ContinuePlace", "Continue", "ContinuePlaceToggle_C", false, 100);
        tb.createLineToggle_C = OptionToggle(options, "CreateLine", "Line", "CreateLineToggle_C", true, 100);
        tb.snapToSquareToggle_C = OptionToggle(options, "SnapToSquare", "Square", "SnapToSquareToggle_C", true, 100);

        // The default layout shows first (isCompact false).
        tab.SetActive(false);

        // Each toggle keeps its twin in the other layout in step (the handlers do not re-sync them).
        Twin(tb.continuePlaceToggle_D, tb.continuePlaceToggle_C, tb, "continuePlaceToggle");
        Twin(tb.createLineToggle_D, tb.createLineToggle_C, tb, "createlineToggle");
        Twin(tb.snapToSquareToggle_D, tb.snapToSquareToggle_C, tb, "snapToSqaureToggle");
    }

    /// <summary>The feature sewer type selector: previous arrow, the label on a shadowed drop-down, next arrow.</summary>
    static void SewerTypeRow(Transform parent, DrainsToolbar tb, bool compact, float w)
    {
        var row = Row(compact ? "SewerType_C" : "SewerType", parent, w, 28);
        var prev = Btn("PreviousSewerType", row, "<", 14);
        TopLeft(prev.gameObject, 0, 2, 22, 24);
        prev.onClick.AddPersistentListener(tb, "PreviousFeatureSewerType");

        var drop = Kit.Image("SewerTypeDropDown", row);
        TopLeft(drop.gameObject, 26, 0, w - 52, 28);
        var shadow = drop.gameObject.AddComponent<Shadow>();
        var text = Label("SewerTypeText", drop.transform, "", compact ? 10 : 13);
        Kit.Stretch(text.gameObject);
        text.alignment = TextAlignmentOptions.Center;

        var next = Btn("NextSewerType", row, ">", 14);
        TopLeft(next.gameObject, w - 22, 2, 22, 24);
        next.onClick.AddPersistentListener(tb, "NextFeatureSewerType");

        if (compact) { tb.currentSewerTypeText_C = text; tb.sewerTypeDropDownShadow_C = shadow; }
        else { tb.currentSewerTypeText = text; tb.sewerTypeDropDownShadow = shadow; }
    }

    /// <summary>
    /// A placement option row: a label and a toggle whose child 0 is the "off" look and child 1
    /// the "on" look (the toolbar switches them by index), wired to the toolbar's handler.
    /// </summary>
    static GameObject OptionToggle(Transform parent, string rowName, string text, string name, bool isOn, float w)
    {
        var row = Row(rowName, parent, w, 24);
        var label = Label("Label", row, text, w > 200 ? 13 : 9);
        TopLeft(label.gameObject, 0, 0, w - 46, 24);

        var go = Kit.Obj(name, row);
        TopLeft(go, w - 42, 2, 42, 20);
        var bg = go.AddComponent<Image>();
        bg.raycastTarget = true;
        var off = Kit.Image("Off", go.transform);
        off.sprite = Kit.Sprite("ToggleOff");
        Kit.Stretch(off.gameObject);
        var on = Kit.Image("On", go.transform);
        on.sprite = Kit.Sprite("ToggleOn");
        Kit.Stretch(on.gameObject);
        off.gameObject.SetActive(!isOn);
        on.gameObject.SetActive(isOn);
        var toggle = go.AddComponent<Toggle>();
        toggle.targetGraphic = bg;
        toggle.graphic = on;
        toggle.SetIsOnWithoutNotify(isOn);
        return go;
    }

    static void Twin(GameObject a, GameObject b, DrainsToolbar tb, string handler)
    {
        var ta = a.GetComponent<Toggle>();
        var tb2 = b.GetComponent<Toggle>();
        ta.onValueChanged.AddPersistentListener(tb, handler);
        ta.onValueChanged.AddPersistentListener(tb2, "SetIsOnWithoutNotify");
        tb2.onValueChanged.AddPersistentListener(tb, handler);
        tb2.onValueChanged.AddPersistentListener(ta, "SetIsOnWithoutNotify");
    }

    // ------------------------------------------------------------------ view layers
    static void BuildLayers(SceneBuilder.SceneContext s)
    {
        var go = Kit.Obj("ViewLayers", s.UI);
        Kit.Place(go, 0, 0, BandX, LayersY, BandW, LayersH);
        go.AddComponent<Image>();
        var layers = s.Add<LayerScript>(go);
        var title = Label("Title", go.transform, "Layers", 13);
        TopLeft(title.gameObject, 10, 0, 120, 40);
        var toggle = Kit.Toggle("DrainageToggle", go.transform, true);
        TopLeft(toggle.gameObject, 200, 8, 130, 24);
        // The whole row (box and label) takes the click.
        var hit = toggle.gameObject.AddComponent<Image>();
        hit.color = Color.clear;
        hit.raycastTarget = true;
        var bg = toggle.transform.Find("Background");
        TopLeft(bg.gameObject, 0, 2, 20, 20);
        Kit.Stretch(bg.Find("Checkmark").gameObject);
        var label = Label("Label", toggle.transform, "Drainage", 12);
        TopLeft(label.gameObject, 26, 0, 100, 24);
        layers.drainageToggle = toggle;
    }

    // ------------------------------------------------------------------ branch quick prompt
    static void BuildQuickPrompt(SceneBuilder.SceneContext s, DrainsToolbar tb)
    {
        var go = Kit.Obj("QuickPrompts", s.UI);
        Kit.Stretch(go);
        var qp = s.Add<QuickPromptScript>(go);

        var prompt = Kit.Obj("AddBranchPrompt", go.transform);
        Kit.Place(prompt, 0.5f, 0.5f, 0, 0, 150, 34);
        prompt.AddComponent<Image>();

        var add = Btn("AddBranchButton", prompt.transform, "+ Branch", 12);
        TopLeft(add.gameObject, 2, 2, 104, 30);
        add.onClick.AddPersistentListener(tb, "InitiateBranchFromNode");
        var trigger = add.gameObject.AddComponent<EventTrigger>();
        AddEntry(trigger, EventTriggerType.PointerEnter, qp, "AddBranchHover");
        AddEntry(trigger, EventTriggerType.PointerExit, qp, "AddBranchHoverExit");

        var edit = Btn("EditChamberButton", prompt.transform, "Edit", 12);
        TopLeft(edit.gameObject, 110, 2, 38, 30);
        edit.onClick.AddPersistentListener(qp, "editChamberPromptClicked");

        var tip = Kit.Obj("AddBranchToolTip", prompt.transform);
        Kit.Place(tip, 0.5f, 1f, 0, 40, 200, 30);
        tip.AddComponent<Image>();
        var tipText = Label("Text", tip.transform, "Start a branch run from this chamber", 11);
        Kit.Stretch(tipText.gameObject);
        tip.SetActive(false);

        qp.AddBranchPrompt = prompt;
        qp.AddBranchToolTip = tip;
        prompt.SetActive(false);
    }

    // ------------------------------------------------------------------ line type dropdown
    static void BuildLineType(SceneBuilder.SceneContext s)
    {
        var go = Kit.Obj("LineTypeDropdown", s.UI);
        Kit.Place(go, 0.5f, 0.5f, 0, 0, 220, 30);
        var lts = s.Add<LineTypeScript>(go);

        var toggle = (CustomToggle)Kit.Toggle("LineTypeToggle", go.transform, false, typeof(CustomToggle));
        Kit.Stretch(toggle.gameObject);
        Kit.Stretch(toggle.transform.Find("Background").gameObject);
        var arrow = toggle.transform.Find("Arrow").gameObject;
        Kit.Place(arrow, 1f, 0.5f, -6, 0, 14, 14);
        arrow.AddComponent<Image>().sprite = Kit.Sprite("DropDownArrow");
        var current = Kit.Image("CurrentLine", toggle.transform);
        Kit.Place(current.gameObject, 0f, 0.5f, 10, 0, 150, 6);

        // The list under the toggle's "DropDown" child (CustomToggle keeps clicks inside it).
        var dropDown = (RectTransform)toggle.transform.Find("DropDown");
        Kit.Place(dropDown.gameObject, 0.5f, 0f, 0, -4, 220, 120);
        dropDown.pivot = new Vector2(0.5f, 1f);
        var list = Kit.Obj("LineTypeList", dropDown);
        Kit.Stretch(list);
        list.AddComponent<Image>();
        var scroll = list.AddComponent<ScrollRect>();
        var viewport = Kit.Obj("Viewport", list.transform);
        Kit.Stretch(viewport);
        var content = Kit.Obj("Content", viewport.transform);
        Kit.Stretch(content);
        scroll.viewport = (RectTransform)viewport.transform;
        scroll.content = (RectTransform)content.transform;
        scroll.horizontal = false;

        string[] names = { "Default.Line", "Dashed.Line", "Dotted.Line", "DashDot.Line" };
        string[] art = { "UISprite", "DashedLine", "DottedLine", "DashDottedLine" };
        var opts = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            var b = Kit.Button(names[i], content.transform);
            Kit.Place(b.gameObject, 0.5f, 1f, 0, -4 - i * 29, 200, 25);
            var img = b.GetComponent<Image>();
            img.sprite = Kit.Sprite(art[i]);
            b.onClick.AddPersistentListener(lts, "SetLineType", img);
            opts[i] = b.gameObject;
        }
        // The drop-down list opens and closes with the toggle (Inspector wiring).
        toggle.onValueChanged.AddPersistentListener(list, "SetActive");
        list.SetActive(false);

        var previewRoot = Kit.Obj("LinePreview", go.transform);
        Kit.Place(previewRoot, 1f, 0.5f, 50, 0, 40, 20);
        var bar = Kit.Image("LinePreviewBar", previewRoot.transform);
        Kit.Place(bar.gameObject, 0.5f, 0.5f, 0, 0, 36, 2);
        var arrowPreview = Kit.Image("ArrowPreview", previewRoot.transform);
        Kit.Place(arrowPreview.gameObject, 0.5f, 0.5f, 0, 0, 10, 10);

        lts.CurrentLinePreviewGraphic = current;
        lts.DefaultType = opts[0];
        lts.DashedType = opts[1];
        lts.DottedType = opts[2];
        lts.DashDottedType = opts[3];
        lts.DashedSprite = Kit.Sprite("DashedLine");
        lts.DotteddSprite = Kit.Sprite("DottedLine");
        lts.DashDotteddSprite = Kit.Sprite("DashDottedLine");
        lts.UISprite = Kit.Sprite("UISprite");
        lts.lineTypeDropDown = toggle;
        lts.lineTypeContent = content.transform;
        lts.DefaultLine = Kit.Material("DefaultLine");
        lts.DashedLine = Kit.Material("DashedLine");
        lts.DottedLine = Kit.Material("DottedLine");
        lts.DashDotLine = Kit.Material("DashDotLine");
        lts.LinePreviewRect = bar.rectTransform;
        lts.LinePreviewRoot = (RectTransform)previewRoot.transform;
        lts.ArrowPreviewRect = arrowPreview.rectTransform;

        go.SetActive(false);
        LineTypeDropdown = go;
    }

    // ------------------------------------------------------------------ helpers
    static RectTransform TopLeft(GameObject go, float x, float y, float w, float h) => Kit.Place(go, 0f, 1f, x, -y, w, h);

    static TextMeshProUGUI Label(string name, Transform parent, string text, float size)
    {
        var t = Kit.Text(name, parent, text);
        t.fontSize = size;
        return t;
    }

    static Button Btn(string name, Transform parent, string label, float size = 14)
    {
        var b = Kit.Button(name, parent, label);
        if (label != null)
        {
            var t = b.transform.Find("Text").GetComponent<TextMeshProUGUI>();
            t.fontSize = size;
            t.alignment = TextAlignmentOptions.Center;
            Kit.Stretch(t.gameObject);
        }
        return b;
    }

    static Transform Row(string name, Transform parent, float w, float h)
    {
        var go = Kit.Obj(name, parent);
        TopLeft(go, 0, 0, w, h);
        return go.transform;
    }

    static void Section(string name, Transform parent, string text, float w)
    {
        var t = Label(name, parent, text, 12);
        TopLeft(t.gameObject, 0, 0, w, 16);
    }

    static Transform List(string name, Transform parent, float w, float spacing)
    {
        var go = Kit.Obj(name, parent);
        TopLeft(go, 0, 0, w, 0);
        go.AddComponent<VerticalLayoutGroup>().spacing = spacing;
        go.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        return go.transform;
    }

    static Transform Grid(string name, Transform parent, float w, int columns, Vector2 cell)
    {
        var go = Kit.Obj(name, parent);
        TopLeft(go, 0, 0, w, 0);
        var l = go.AddComponent<GridLayoutGroup>();
        l.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        l.constraintCount = columns;
        l.cellSize = cell;
        l.spacing = new Vector2(4, 4);
        go.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        return go.transform;
    }

    static void AddEntry(EventTrigger trigger, EventTriggerType id, UnityEngine.Object target, string method)
    {
        var entry = new EventTrigger.Entry { eventID = id };
        entry.callback.AddPersistentListener(target, method);
        trigger.triggers.Add(entry);
    }
}
