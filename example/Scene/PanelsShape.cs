using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static PanelsScene;

/// <summary>
/// The style editor for shapes, plots, free lines and their points (ShapeEditorScript, with StyleEditor
/// opening and closing its panel), 200 wide; the script sets its height and places it beside the
/// selection. Header (title, close), then the shape preset section: the style content (infill and outline
/// colour fields, the line type and line weight dropdown fields — CustomToggle + StackSorter whose option
/// lists hang below them — and the transform tab: add point, loop, lock, duplicate, arrange, delete) or,
/// for a single point, the point properties (None / Bezier curve toggles, delete point). The road preset
/// section is a placeholder. Also PlotManager's lock-plot option (shown while a plot is selected).
/// </summary>
public static class PanelsShape
{
    static readonly Color Selected = new Color(0.16f, 0.46f, 0.84f, 1f);

    public static void Build(SceneBuilder.SceneContext s, Transform ui, ColorSelector picker)
    {
        var holder = Holder("ShapeEditor", ui);
        var se = s.Add<ShapeEditorScript>(holder);
        var styleEditor = s.Add<StyleEditor>(Holder("StyleEditor", ui));
        se.ColourPicker = picker;
        se.SelectedColour = Selected;
        se.Deselected = Color.white;
        Kit.Set(se, "Area", (RectTransform)ui);

        var panel = Panel("PropertiesEditor", holder.transform);
        Home(panel, 1590f, 250f, 200f, 320f);
        se.PropertiesEditor = panel;
        styleEditor.PropertiesEditor = panel;
        var t = panel.transform;

        se.Tab_Text = Label("Tab_Text", t, "Style Editor", 6, 3, 120, 14, 11f);
        Btn("RevertColourButton", t, "Revert", 130, 2, 46, 16, se, "RevertColor");
        Btn("CloseButton", t, "x", 180, 2, 16, 16, se, "HideShapeEditor");

        var preset = Group("ShapePreset", t, 0, 20, 200, 300);
        styleEditor.ShapePreset = preset;
        var road = Group("RoadPreset", t, 0, 20, 200, 100);
        Label("RoadLabel", road.transform, "Road", 6, 4, 188, 14);
        road.SetActive(false);
        styleEditor.RoadPreset = road;

        // Style content: the fields, then the transform tab below them.
        var content = Group("Style_Content", preset.transform, 0, 0, 200, 220);
        styleEditor.Style_Content = content;
        var tab = Group("shapeStylesTab", content.transform, 0, 0, 200, 80);
        se.shapeStylesTab = (RectTransform)tab.transform;

        se.InfilColourField = ColourField(tab.transform, "InfilColourField", "Infill", 0, se, "SetInfilColour", out var infill);
        se.InfilColour = infill;
        se.OutlineColField = ColourField(tab.transform, "OutlineColField", "Outline", 20, se, "SetOutLineColour", out var outline);
        se.OutLineColour = outline;

        // Line type field and its options.
        var typeField = DropdownField(s, tab.transform, "LineTypeField", "Line Type", 40, se, "LineTypeToggle", out var typeOptions);
        se.LineTypeField = typeField;
        se.LineType_Options = typeOptions;
        var none = Btn("no_Line_type", typeOptions.transform, null, 0, 0, 200, 16, se, "SetNoLine");
        var noneText = Kit.Text("NoLineText", none.transform, "None");
        Kit.Stretch(noneText.gameObject);
        noneText.fontSize = 9f; noneText.color = Color.black; noneText.alignment = TextAlignmentOptions.Center;
        se.NoLineText = noneText;
        se.no_Line_type = none.gameObject;
        se.default_line_type = LineOption(typeOptions.transform, "default_line_type", "DefaultLineImage", "DefaultLine", se, "SetDefaultLine", out var def);
        se.DefaultLineImage = def;
        se.dashed_line_type = LineOption(typeOptions.transform, "dashed_line_type", "DashedImage", "DashedLine", se, "SetDashedLine", out var dashed);
        se.DashedImage = dashed;
        se.dotted_line_type = LineOption(typeOptions.transform, "dotted_line_type", "DottedImage", "DottedLine", se, "SetDottedLine", out var dotted);
        se.DottedImage = dotted;

        // Line weight field; its options are named as the thickness they set.
        var weightField = DropdownField(s, tab.transform, "LineWeightField", "Line Weight", 60, se, "WeightOptionToggle", out var weightOptions);
        se.LineWeightField = weightField;
        se.LineWeight_Options = weightOptions;
        se.lineThicknessOptions = weightOptions.transform;
        se.line_thickness_Prev = Label("line_thickness_Prev", weightField.transform, "1.0", 140, 3, 30, 14, 9f);
        foreach (float w in new[] { 0.5f, 1f, 2f, 3f, 5f })
        {
            string name = w.ToString(CultureInfo.InvariantCulture);
            var option = Btn(name, weightOptions.transform, name + " pt", 0, 0, 200, 16, se, "SetOutLineThickness", w);
            ((Image)option.targetGraphic).color = Color.white;
        }

        // Transform tab: the rows that apply to the selection are shown; they stack from the top.
        var transformTab = Group("TransformTab", content.transform, 0, 80, 200, 140);
        transformTab.AddComponent<VerticalLayoutGroup>().spacing = 2;
        se.TransformTab = transformTab;
        var tt = transformTab.transform;
        se.AddPointBttn = Btn("AddPointBttn", tt, "Add Point", 0, 0, 200, 18, se, "AddPoint").gameObject;
        var loop = Btn("loopButton", tt, null, 0, 0, 200, 18, se, "SetLooped_LineShape");
        se.loopButton = loop.gameObject;
        se.LoopIcon = Icon("LoopIcon", loop.transform, "LoopOn", 4, 2, 14, 14);
        se.SetLoopedText = Label("SetLoopedText", loop.transform, "Loop On", 22, 2, 170, 14, 9f);
        var lockButton = Btn("LockPositionButton", tt, null, 0, 0, 200, 18, se, "ToggleLockPosition");
        se.LockPositionButton = lockButton;
        se.LockPosGraphic = Icon("LockPosGraphic", lockButton.transform, "LockIcon", 4, 2, 14, 14);
        se.lockPlotText = Label("lockPlotText", lockButton.transform, "Lock Position", 22, 2, 170, 14, 9f);
        Btn("DuplicateButton", tt, "Duplicate", 0, 0, 200, 18, se, "DuplicateShape");
        var arrange = Group("ArrangeRow", tt, 0, 0, 200, 18);
        string[] arrangeNames = { "Front", "Up", "Down", "Back" };
        for (int i = 0; i < 4; i++)
            Btn("Arrange" + arrangeNames[i], arrange.transform, arrangeNames[i], i * 50f, 0, 49, 18, se, "SetArrange", i);
        var delete = Btn("DeleteButton", tt, "Delete", 0, 0, 200, 18, se, "DeleteShape");
        On(delete, se, "DeleteLine_LineShape");
        transformTab.SetActive(false);

        // Point properties (plot and line points).
        var point = Group("Point_properties", preset.transform, 0, 0, 200, 60);
        se.Point_properties = point.transform;
        Label("CurveLabel", point.transform, "Curve", 6, 2, 60, 16);
        se.NoneCurveToggle = PointToggle(point.transform, "NoneCurveToggle", "None", 6, se, "SetPointCurve_None");
        se.BezierCurveToggle = PointToggle(point.transform, "BezierCurveToggle", "Bezier", 102, se, "SetPointCurve_On");
        Btn("DeletePointButton", point.transform, "Delete Point", 6, 40, 188, 18, se, "DeleteLinePoint");
        point.SetActive(false);

        PanelsInspectorNone.On(holder, "CurrentShape");

        // The lock-plot option: InterfaceManager shows it while a plot is selected.
        var plot = s.Add<PlotManager>(Holder("PlotManager", ui));
        var lockPlot = Btn("LockPlotOption", plot.transform, "Lock / Unlock Plot", 0, 0, 110, 20, plot, "LockPlot");
        Home(lockPlot.gameObject, 1830f, 722f, 110f, 20f);
        lockPlot.gameObject.SetActive(false);
        plot.LockPlotOption = lockPlot.gameObject;
    }

    static GameObject ColourField(Transform parent, string name, string label, float y, ShapeEditorScript se, string method, out Image swatch)
    {
        var field = Kit.Image(name, parent);
        field.color = RowColor;
        TL(field.gameObject, 0, y, 200, 20);
        Label("Label", field.transform, label, 6, 3, 100, 14, 9f);
        var b = Btn(name.Replace("Field", "Button"), field.transform, null, 150, 2, 44, 16, se, method);
        swatch = Kit.Image(name.StartsWith("Infil") ? "InfilColour" : "OutLineColour", b.transform);
        Kit.Place(swatch.gameObject, 0.5f, 0.5f, 0, 0, 38, 12);
        return field.gameObject;
    }

    /// <summary>An expandable field: a CustomToggle (arrow at its right) with a StackSorter whose rows hang below it.</summary>
    static GameObject DropdownField(SceneBuilder.SceneContext s, Transform parent, string name, string label, float y,
        ShapeEditorScript se, string method, out GameObject options)
    {
        var toggle = Tog<CustomToggle>(name, parent, 0, y, 200, 20);
        Label("Label", toggle.transform, label, 6, 3, 100, 14, 9f);
        options = Group(name.Replace("Field", "_Options"), toggle.transform, 0, 20, 200, 64);
        options.GetComponent<RectTransform>().pivot = new Vector2(0f, 1f);
        options.AddComponent<VerticalLayoutGroup>();
        options.SetActive(false);
        var sorter = s.Add<StackSorter>(toggle.gameObject);
        sorter.ContentParent = options;
        toggle.onValueChanged.AddPersistentListener(se, method, toggle);
        // Re-stack the fields under an opened or closed list.
        toggle.onValueChanged.AddPersistentListener(se, "RescaleShapeStyleTab");
        return toggle.gameObject;
    }

    static GameObject LineOption(Transform parent, string name, string imageName, string sprite, ShapeEditorScript se, string method, out Image image)
    {
        var b = Btn(name, parent, null, 0, 0, 200, 16, se, method);
        image = Kit.Image(imageName, b.transform);
        image.sprite = Kit.Sprite(sprite);
        image.color = Color.black;
        Kit.Place(image.gameObject, 0.5f, 0.5f, 0, 0, 150, 3);
        return b.gameObject;
    }

    static CustomToggle PointToggle(Transform parent, string name, string label, float x, ShapeEditorScript se, string method)
    {
        var toggle = Tog<CustomToggle>(name, parent, x, 20, 92, 16);
        // A plain on/off toggle: no dropdown arrow, the checkmark shows the state.
        Object.DestroyImmediate(toggle.transform.Find("Arrow").gameObject);
        Object.DestroyImmediate(toggle.transform.Find("DropDown").gameObject);
        toggle.transform.Find("Background/Checkmark").gameObject.SetActive(true);
        Label("Label", toggle.transform, label, 16, 1, 70, 14, 9f);
        toggle.onValueChanged.AddPersistentListener(se, method);
        return toggle;
    }
}
