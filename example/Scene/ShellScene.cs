/*
 * Builds the application shell under the scene's UI canvas: one stretched UserInterface root with
 * the InterfaceManager, a holder for AppManager and MenuManager, then the top bar, left tool
 * strip, bottom action bar, edit-mode overlay, message prompt and update menu. The builders run in
 * dependency order, passing a TopParts bundle and the strip's Toolbar along. Nav menu items go in
 * last because AddMenuItem reads the drop-downs stored on the InterfaceManager. Buttons get
 * persistent listeners that name methods by string, and Build finishes by reordering siblings to
 * fix drawing order.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The shell group of the scene: the top bar (nav menus, drawing name, tabs, export button, update
/// status; y 1000..1080), the left tool strip (x 0..80, y 60..1000) and the bottom action bar with
/// the selection tools, the hint bar, the view buttons and the zoom slider (y 0..60). Panels opened
/// on demand (nav drop-downs, edit-mode UI, message prompt, tooltip, update menu, grid settings)
/// start inactive.
///
/// Canvas/UserInterface (InterfaceManager, stretched: userInterfaceRoot)
///   TopBar, LeftStrip (Toolbar) / ToolsUI, ActionBar (HelperTextScript), EditModeUI,
///   MessagePromptScript, GridSettingsPanel, UpdateMenu, Managers (AppManager, MenuManager)
/// </summary>
public static class ShellScene
{
    /// <summary>
    /// Shell dimensions in canvas units: the strip fills x 0..80 between the 60-high bottom bar and
    /// the 80-high top bar; the grid panel and message prompt are placed from these too.
    /// </summary>
    const float TopBarHeight = 80, BottomBarHeight = 60, StripWidth = 80;

    public static void Build(SceneBuilder.SceneContext s)
    {
        // Every shell part hangs under this one object, so the sibling reordering at the end of
        // Build works within it.
        var ui = Kit.Obj("UserInterface", s.UI);
        Kit.Stretch(ui);
        var im = s.Add<InterfaceManager>(ui);
        Kit.Set(im, "userInterfaceRoot", (RectTransform)ui.transform);
        // Both edit-mode events get fresh UnityEvent<string> instances before any builder runs.
        im.OnEnterEdit = new UnityEvent<string>();
        im.OnExitEdit = new UnityEvent<string>();

        // Scripts without UI of their own.
        var managers = Kit.Obj("Managers", ui.transform);
        // Zero size at the origin: the holder exists only to carry the manager scripts.
        Kit.Place(managers, 0f, 0f, 0, 0, 0, 0);
        s.Add<AppManager>(Kit.Obj("AppManager", managers.transform));
        // The MenuManager is kept for the drawing-name field and the File menu entries.
        var menu = s.Add<MenuManager>(Kit.Obj("MenuManager", managers.transform));

        // Order matters: the update menu needs top.update and the top bar's buttons, the nav items
        // need the drop-downs stored on im by BuildTopBar, and the action bar and edit-mode UI
        // need the strip's Toolbar.
        var top = BuildTopBar(s, ui.transform, im, menu);
        var strip = BuildLeftStrip(s, ui.transform, im);
        var bar = BuildActionBar(s, ui.transform, im, strip);
        BuildEditModeUI(s, ui.transform, im, strip);
        BuildMessagePrompt(s, ui.transform);
        var updateMenu = BuildUpdateMenu(s, ui.transform, top);
        // Find looks only at direct children, and BuildTabs parented the grid settings panel to
        // this root; a missing panel would make .gameObject throw here.
        BuildNavMenuItems(s, menu, strip, top.update, updateMenu, ui.transform.Find("GridSettingsPanel").gameObject);

        // These Toolbar links are set here because the action bar is built after the strip.
        strip.ExportModeBttn = top.exportButton;
        strip.Header = top.bar;
        strip.Footer = bar;

        // Drawing (and raycast) order: the bars under the top bar's drop-downs, the panels opened
        // on demand above them, the message prompt on top.
        foreach (var name in new[] { "LeftStrip", "ActionBar", "EditModeUI", "TopBar", "GridSettingsPanel", "UpdateMenu", "MessagePromptScript" })
            ui.transform.Find(name).SetAsLastSibling();
        // The nav menus' drop-downs hang over the top bar's lower row (tabs).
        top.bar.transform.Find("FileMenuContainer").SetAsLastSibling();
    }

    // ================================================================== top bar
    sealed class TopParts
    {
        /// <summary>
        /// The top bar pieces other builders need: BuildUpdateMenu uses update, updateButton and
        /// releaseNoteButton, and Build hands bar and exportButton to the Toolbar.
        /// </summary>
        public GameObject bar;
        public UpdateManager update;
        public Button updateButton, releaseNoteButton, exportButton;
    }

    static TopParts BuildTopBar(SceneBuilder.SceneContext s, Transform ui, InterfaceManager im, MenuManager menu)
    {
        var parts = new TopParts();
        var bar = Kit.Image("TopBar", ui);
        parts.bar = bar.gameObject;
        // Anchored along the canvas top with zero width delta, so it spans the full width; pivot
        // at top centre, 80 high.
        Rect(bar.gameObject, new Vector2(0, 1), new Vector2(1, 1), new Vector2(0.5f, 1), Vector2.zero, new Vector2(0, TopBarHeight));
        bar.color = Color.white;
        im.topBar = bar.rectTransform;

        // ---- upper row: nav menus (drop-down CustomToggles), drawing name
        var fileContainer = Kit.Obj("FileMenuContainer", bar.transform);
        TopLeft(fileContainer, 0, 6, 360, 32);
        im.fileMenuContainer = (RectTransform)fileContainer.transform;
        // MenuScript sits on the container of the four nav toggles.
        s.Add<MenuScript>(fileContainer);

        var group = fileContainer.AddComponent<ToggleGroup>();
        // With switch-off allowed, clicking the open menu's toggle can turn every toggle off,
        // closing all drop-downs; the group still keeps at most one on.
        group.allowSwitchOff = true;
        string[] navNames = { "File", "Edit", "View", "Help" };
        var navToggles = new CustomToggle[4];
        var dropDowns = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            var t = (CustomToggle)Kit.Toggle(navNames[i], fileContainer.transform, false, typeof(CustomToggle));
            // Toggles at x 8, 94, 180 and 266, each 80 wide with a 6 gap; Help ends at 346 inside
            // the 360-wide container.
            TopLeft(t.gameObject, 8 + i * 86, 0, 80, 32);
            Kit.Stretch(t.targetGraphic.gameObject);
            // The check graphic becomes a 3-high bar along the toggle's bottom edge, stretched
            // across its width.
            var check = (RectTransform)t.graphic.transform;
            check.anchorMin = new Vector2(0, 0); check.anchorMax = new Vector2(1, 0); check.pivot = new Vector2(0.5f, 0);
            check.anchoredPosition = Vector2.zero; check.sizeDelta = new Vector2(0, 3);
            Dark(Stretched(Kit.Text("Label", t.transform, navNames[i]), 18));
            // Find needs an Arrow child on the toggle, and DropDown below likewise; a missing
            // child makes .gameObject throw.
            Kit.Place(t.transform.Find("Arrow").gameObject, 1f, 0.5f, -4, 0, 10, 10);
            t.group = group;

            // The drop-down is the toggle's "DropDown" child (CustomToggle.DeselectToggle keeps the
            // menu open while the pointer is inside it): shown while the toggle is on.
            var drop = t.transform.Find("DropDown").gameObject;
            // Anchored at the toggle's bottom-left with a top-left pivot, the drop-down hangs
            // below it; it starts 200 x 8 and AddMenuItem grows its height by 30 per item.
            Rect(drop, Vector2.zero, Vector2.zero, new Vector2(0, 1), Vector2.zero, new Vector2(200, 8));
            // The background takes raycasts, so clicks between items land on the drop-down instead
            // of what lies beneath.
            drop.AddComponent<Image>().raycastTarget = true;
            // A nested canvas sorted above the toolbars, panels and export sheet (legend keys: 400).
            var dropCanvas = drop.AddComponent<Canvas>();
            // overrideSorting is what lets this nested canvas use its own sortingOrder instead of
            // the parent's.
            dropCanvas.overrideSorting = true;
            dropCanvas.sortingOrder = 500;
            drop.SetActive(false);
            t.onValueChanged.AddPersistentListener(drop, "SetActive");

            var trigger = t.gameObject.AddComponent<EventTrigger>();
            AddTrigger(trigger, EventTriggerType.Deselect, t, "DeselectToggle");

            navToggles[i] = t;
            dropDowns[i] = drop;
        }
        // Toggles and drop-downs are stored in File, Edit, View, Help order, matching navNames.
        im.dropdownFields = navToggles;
        im.fileMenu = dropDowns[0];
        im.editMenu = dropDowns[1];
        im.viewMenu = dropDowns[2];
        im.HelpMenu = dropDowns[3];
        // The nav bar's buttons are the toggles; the Button fields are never read, so they hold
        // inactive placeholders (no stray raycast targets).
        im.FileButton = Inactive(Kit.Button("FileButton", fileContainer.transform));
        im.EditButton = Inactive(Kit.Button("EditButton", fileContainer.transform));
        im.ViewButton = Inactive(Kit.Button("ViewButton", fileContainer.transform));
        im.HelpButton = Inactive(Kit.Button("HelpButton", fileContainer.transform));

        var nameBg = Kit.Image("DrawingNameBg", bar.transform);
        TopLeft(nameBg.gameObject, 360, 6, 240, 32);
        // The background and the name container share the rect at x 360..600; the background is
        // created first, so it draws under the field.
        nameBg.color = new Color32(241, 245, 249, 255);
        im.bg = nameBg.rectTransform;
        var nameContainer = Kit.Obj("DrawingNameContainer", bar.transform);
        TopLeft(nameContainer, 360, 6, 240, 32);
        im.drawingNameContainer = (RectTransform)nameContainer.transform;
        var nameField = Kit.Input("DrawingName", nameContainer.transform, "");
        Kit.Stretch(nameField.gameObject);
        // The true argument includes inactive children, so both the placeholder and the input text
        // get the stretched, 16-point, dark style.
        foreach (var t in nameField.GetComponentsInChildren<TextMeshProUGUI>(true)) Dark(Stretched(t, 16));
        // At most 40 characters; SingleLine keeps the name on one line.
        nameField.characterLimit = 40;
        nameField.lineType = TMP_InputField.LineType.SingleLine;
        menu.Drawingnametext = nameField;

        // ---- centre: the export/context title (export mode only)
        var context = Kit.Image("ContextTitle", bar.transform);
        // Centred on the bar, 6 below its top, 400 x 32; it starts inactive.
        Rect(context.gameObject, new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0, -6), new Vector2(400, 32));
        context.color = new Color32(15, 23, 42, 255);
        im.contextTitle = context.gameObject;
        im.contextText = Stretched(Kit.Text("ContextText", context.transform), 18);
        context.gameObject.SetActive(false);

        // ---- right: licence pill (not read), export button, update status
        var licence = Kit.Obj("LicensePillContainer", bar.transform);
        // TopRight measures from the bar's right edge, so this container covers 520..620 from the
        // right.
        TopRight(licence, 520, 6, 100, 32);
        im.LicensePillContainer = (RectTransform)licence.transform;

        // The export nav button (the export group wires its onClick): right of the drawing name,
        // clear of the undo/redo buttons at x 1500..1620.
        var export = Kit.Button("ExportButton", bar.transform);
        // TopLeft at 610 puts it at x 610..700, 10 past the name field's end at 600.
        TopLeft(export.gameObject, 610, 6, 90, 32);
        im.exportNavButtonText = Dark(Stretched(Kit.Text("Text", export.transform, "Export"), 18));
        parts.exportButton = export;

        var topRight = Kit.Obj("TopRightContainer", bar.transform);
        // The update status occupies 4..300 from the bar's right edge.
        TopRight(topRight, 4, 6, 296, 32);
        im.topRightContainer = (RectTransform)topRight.transform;
        BuildUpdateStatus(s, topRight.transform, parts);

        // ---- lower row: tabs, start hint
        BuildTabs(s, bar.transform, im);

        var newDrawing = Kit.Obj("NewDrawingPanel", bar.transform);
        // Same horizontal span as the update status, one row lower at y 42.
        TopRight(newDrawing, 4, 42, 296, 32);
        Dark(Stretched(Kit.Text("Hint", newDrawing.transform, "Press <b>Enter</b> to start a new drawing"), 16));
        // Enter creates one drawing per enable; the panel is not hidden afterwards (the code
        // does not say so), so it holds no raycast target.
        s.Add<NewDrawingManager>(newDrawing);

        return parts;
    }

    static void BuildUpdateStatus(SceneBuilder.SceneContext s, Transform parent, TopParts parts)
    {
        var status = Kit.Obj("UpdateStatus", parent);
        Kit.Stretch(status);
        // UpdateManager lives on the status object; its icons, text and buttons are children of
        // it.
        var um = s.Add<UpdateManager>(status);
        parts.update = um;

        // Every icon gets the same rect at the left middle (x 2, 22 x 22) and loads the sprite
        // named like the object; the local function returns its GameObject.
        GameObject Icon(string name, Color c)
        {
            var img = Kit.Image(name, status.transform);
            Rect(img.gameObject, new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(2, 0), new Vector2(22, 22));
            img.sprite = Kit.Sprite(name);
            img.color = c;
            return img.gameObject;
        }
        um.gearIcon = Icon("GearIcon", Color.gray);
        // An Animator is added to the gear, with no controller assigned here.
        um.gearIcon.AddComponent<Animator>();
        um.tickIcon = Icon("TickIcon", Color.green);
        um.ErrorIcon = Icon("ErrorIcon", Color.red);
        um.updateIcon = Icon("UpdateIcon", new Color32(41, 118, 214, 255));
        um.unsupportedIcon = Icon("UnsupportedIcon", new Color32(255, 160, 0, 255));

        var text = Kit.Text("StatusText", status.transform);
        // The text starts at 28, clearing the 22-wide icon at x 2 by 4, and ends at 196; Update
        // follows at 200..246 and Notes at 250..296, filling the 296-wide container exactly.
        Rect(text.gameObject, new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(28, 0), new Vector2(168, 32));
        text.fontSize = 11;
        Dark(text);
        um.statusText = text;

        var update = Kit.Button("UpdateButton", status.transform);
        Rect(update.gameObject, new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(200, 0), new Vector2(46, 28));
        Dark(Stretched(Kit.Text("Text", update.transform, "Update"), 12));
        um.UpdateButton = update.gameObject;
        parts.updateButton = update;

        var notes = Kit.Button("ReleaseNotesButton", status.transform);
        Rect(notes.gameObject, new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(250, 0), new Vector2(46, 28));
        Dark(Stretched(Kit.Text("Text", notes.transform, "Notes"), 12));
        um.releaseNoteButton = notes.gameObject;
        parts.releaseNoteButton = notes;
        // Notes fetches the release notes; BuildUpdateMenu adds a second listener that also opens
        // the menu.
        notes.onClick.AddPersistentListener(um, "RetreiveReleaseNotes");

        // Shown by SetUpdateUI once the check has run.
        foreach (var go in new[] { um.gearIcon, um.tickIcon, um.ErrorIcon, um.updateIcon, um.unsupportedIcon, um.UpdateButton, um.releaseNoteButton })
            go.SetActive(false);
        // An empty array, not null.
        um.LicenseOverlays = new GameObject[0];
    }

    static void BuildTabs(SceneBuilder.SceneContext s, Transform bar, InterfaceManager im)
    {
        var tabsRoot = Kit.Obj("Tabs", bar);
        // The tabs take the lower row at y 42, 480 wide.
        TopLeft(tabsRoot, 0, 42, 480, 32);
        var handler = s.Add<TabsHandler>(tabsRoot);

        var defaults = Kit.Obj("DefaultTabs", tabsRoot.transform);
        Kit.Stretch(defaults);
        var compact = Kit.Obj("CompactTabs", tabsRoot.transform);
        Kit.Stretch(compact);
        // Only the default tabs start visible; the compact set is inactive.
        compact.SetActive(false);
        im.defaultTabs = defaults;
        im.compactTabs = compact;

        // The grid settings tab opens this group's grid settings panel; the other tabs' panels
        // belong to other groups (they wire these buttons' onClick).
        var gridPanel = BuildGridSettingsPanel(s, (RectTransform)bar.parent);

        (TabsHandler.TabType type, string name, string shortName)[] tabs =
        {
            (TabsHandler.TabType.ViewLayers, "Layers", "L"),
            (TabsHandler.TabType.GridSettings, "Grid", "G"),
            (TabsHandler.TabType.TextPreset, "Text", "T"),
            (TabsHandler.TabType.ReferenceMap, "Reference", "R"),
        };
        for (int i = 0; i < tabs.Length; i++)
        {
            // The enum value's name forms the object name, e.g. GridSettingsTab; both sets reuse
            // it under different parents.
            var d = Kit.Button(tabs[i].type + "Tab", defaults.transform);
            // Default tabs at x 8, 124, 240, 356, 110 wide, the last ending at 466 within 480;
            // compact tabs at 8 + i * 46, 40 wide.
            TopLeft(d.gameObject, 8 + i * 116, 0, 110, 32);
            Dark(Stretched(Kit.Text("Text", d.transform, tabs[i].name), 16));
            var c = Kit.Button(tabs[i].type + "Tab", compact.transform);
            TopLeft(c.gameObject, 8 + i * 46, 0, 40, 32);
            Dark(Stretched(Kit.Text("Text", c.transform, tabs[i].shortName), 16));
            // Only the grid tab is wired here; both its default and compact buttons pass true to
            // the panel's SetActive.
            if (tabs[i].type == TabsHandler.TabType.GridSettings)
            {
                d.onClick.AddPersistentListener(gridPanel, "SetActive", true);
                c.onClick.AddPersistentListener(gridPanel, "SetActive", true);
            }
            // Each entry pairs a tab type with its default and compact button objects.
            handler.tabs.Add(new TabsHandler.TabEntry { type = tabs[i].type, defaultTab = d.gameObject, compactTab = c.gameObject });
        }
    }

    static GameObject BuildGridSettingsPanel(SceneBuilder.SceneContext s, RectTransform ui)
    {
        var panel = Kit.Image("GridSettingsPanel", ui);
        // x 88 (StripWidth + 8) and 84 down (TopBarHeight + 4): just right of the strip and under
        // the top bar, 240 x 110.
        TopLeft(panel.gameObject, StripWidth + 8, TopBarHeight + 4, 240, 110);
        panel.color = Color.white;
        // The white background takes raycasts, so clicks on the panel stop there.
        panel.raycastTarget = true;
        s.Add<GridSettings>(panel.gameObject);
        Kit.Place(Dark(Kit.Text("Title", panel.transform, "Grid settings")).gameObject, 0f, 1f, 8, -6, 224, 24);
        panel.gameObject.SetActive(false);
        return panel.gameObject;
    }

    // ================================================================== left tool strip
    static Toolbar BuildLeftStrip(SceneBuilder.SceneContext s, Transform ui, InterfaceManager im)
    {
        // The Toolbar sits on the strip itself (always active: its coroutines run while the tools
        // are hidden in edit mode); ToolsUI is the part hidden while editing.
        var strip = Kit.Obj("LeftStrip", ui);
        StripRect(strip);
        // The Toolbar goes on the strip root, not on ToolsUI.
        var tb = s.Add<Toolbar>(strip);

        var toolsBg = Kit.Image("ToolsUI", strip.transform);
        Kit.Stretch(toolsBg.gameObject);
        toolsBg.color = new Color32(248, 250, 252, 255);
        var tools = toolsBg.gameObject;
        tb.ToolsUI = tools;
        im.hideWhileEditing = new[] { tools };

        var tooltip = Kit.Image("ToolTip", strip.transform);
        // Anchored at the strip's top-right with a top-left pivot, the tooltip sits outside the
        // strip, 4 right and 4 down, 200 x 28.
        Rect(tooltip.gameObject, new Vector2(1, 1), new Vector2(1, 1), new Vector2(0, 1), new Vector2(4, -4), new Vector2(200, 28));
        tooltip.color = new Color32(15, 23, 42, 230);
        var tooltipText = Stretched(Kit.Text("Text", tooltip.transform), 14);
        // One tooltip object is shared by every tool that has a hover text.
        tooltip.gameObject.SetActive(false);

        // y is captured by Tool and grows 36 per call, so call order is top-to-bottom order:
        // Select at 4, Square at 40, ClosePrompts at 472, leaving y at 508.
        float y = 4;
        Button Tool(string name, string label, string method, object arg = null, Transform parent = null, string hover = null)
        {
            // parent defaults to the tools object; tools placed under EnvironmentTools still use
            // the shared y, which lines up because that object is stretched over the tools.
            var b = Kit.Button(name, parent ?? tools.transform);
            TopLeft(b.gameObject, 4, y, 64, 32);
            y += 36;
            Dark(Stretched(Kit.Text("Text", b.transform, label), 12));
            // A null arg selects the no-argument listener; false and true are boxed values, not
            // null, so Line and Spline get the one-argument form.
            if (arg == null) b.onClick.AddPersistentListener(tb, method);
            else b.onClick.AddPersistentListener(tb, method, arg);
            // Only tools given a hover text get a HoverPrompt, all pointing at the shared tooltip
            // and its text.
            if (hover != null)
            {
                var hp = s.Add<HoverPrompt>(b.gameObject);
                hp.promptObject = tooltip.gameObject;
                hp.promptText = tooltipText;
                hp.useText = true;
                hp.hoverText = hover;
                hp.defaultText = "";
            }
            return b;
        }

        Tool("Select", "Select", "SelectTool");
        Tool("Square", "Square", "Square", null, null, "Square: drag to draw a rectangle");
        Tool("Circle", "Circle", "Circle", null, null, "Circle: drag to draw a circle");
        // Line and Spline call the same method, with false and true.
        Tool("Line", "Line", "Line", false, null, "Line: click to place points");
        Tool("Spline", "Spline", "Line", true, null, "Spline: a curved line through the points");
        Tool("TextBox", "Text", "TextBox", null, null, "Text box: click to place text");
        Tool("Label", "Label", "Label");
        Tool("CurvePoint", "Curve", "SetLinePoint", true);
        var plot = Tool("Plot", "Plot", "PlotTool");
        tb.PlotIcon = Icon("Icon", plot.transform, "PlotIcon");
        var dim = Tool("Dimension", "Dim", "DimensionTool");
        tb.DimensionIcon = Icon("Icon", dim.transform, "DimensionIcon");

        var env = Kit.Obj("EnvironmentTools", tools.transform);
        Kit.Stretch(env);
        // Bush, Tree and the road buttons are children of this object, so deactivating it hides
        // all of them together.
        tb.EnvironmentTools = env;
        Tool("Bush", "Bush", "AddBush", null, env.transform);
        Tool("Tree", "Tree", "AddTree", null, env.transform);
        Tool("ReferenceImage", "Ref Img", "AddReferenceImage");
        Tool("ClosePrompts", "Close", "HidePrompts");

        // Road pieces, in the free rows above the samples: a style (0 Default, 1 Brick, 2 Tarmac), then a shape.
        var roads = Kit.Obj("RoadTools", env.transform);
        Kit.Stretch(roads);
        void Road(string name, string label, float x, float top, float w, string method, object arg)
        {
            var b = Kit.Button(name, roads.transform);
            TopLeft(b.gameObject, x, top, w, 32);
            Dark(Stretched(Kit.Text("Text", b.transform, label), 10));
            b.onClick.AddPersistentListener(tb, method, arg);
        }
        string[] styles = { "Def", "Brick", "Tar" }, shapes = { "Straight", "T_Junction", "Bend_90", "Bend_45", "Cross_Road" };
        // Style buttons at x 4, 26 and 48, 20 wide, passing index 0, 1 or 2 to SelectRoadStyle.
        for (int i = 0; i < styles.Length; i++) Road("RoadStyle" + styles[i], styles[i], 4 + i * 22, 600, 20, "SelectRoadStyle", i);
        // Two columns by three rows: i % 2 * 32 gives x 4 or 36 and i / 2 * 36 gives y 636, 672 or
        // 708, so T_Junction sits at (36, 636) and Cross_Road at (4, 708). Labels swap underscores
        // for spaces; the argument keeps the original string.
        for (int i = 0; i < shapes.Length; i++) Road("Road" + shapes[i], shapes[i].Replace('_', ' '), 4 + i % 2 * 32, 636 + i / 2 * 36, 30, "SetRoadType", shapes[i]);

        // Add-on quick drain tools, dimmed to half alpha by DeToggleAddons (View menu toggles them):
        // parent -> item -> Image/Text grandchildren.
        var quick = Kit.Obj("QuickDrainTools", tools.transform);
        // Just under the last tool: y + 8 is 516, and the 80 height ends at 596, above the road
        // styles at 600.
        TopLeft(quick, 4, y + 8, 64, 80);
        for (int i = 0; i < 2; i++)
        {
            // Each item is a plain object with an icon and a label, with no Button on it.
            var item = Kit.Obj(i == 0 ? "QuickRun" : "QuickFeature", quick.transform);
            TopLeft(item, 0, i * 40, 64, 36);
            var icon = Kit.Image("Icon", item.transform);
            Kit.Place(icon.gameObject, 0f, 0.5f, 2, 0, 20, 20);
            icon.sprite = Kit.Sprite(i == 0 ? "QuickRunIcon" : "QuickFeatureIcon");
            var text = Kit.Text("Label", item.transform, i == 0 ? "Run" : "Feature");
            Kit.Place(text.gameObject, 0f, 0.5f, 24, 0, 40, 20);
            text.fontSize = 11;
            Dark(text);
        }
        // The list holds the single quick tools parent.
        tb.QuickDrainToolsParentList = new List<Transform> { quick.transform };

        // Panel divider notch on the strip's right edge (clamped to the strip).
        var handle = Kit.Image("DividerHandle", tools.transform, true);
        // Anchored to the bottom-right corner with a matching pivot, the 10 x 40 notch sits 190 up
        // the strip's right edge.
        Rect(handle.gameObject, new Vector2(1, 0), new Vector2(1, 0), new Vector2(1, 0), new Vector2(0, 190), new Vector2(10, 40));
        handle.color = new Color32(203, 213, 225, 255);
        var drag = s.Add<DragScript>(handle.gameObject);
        drag.Area = tools;
        var handleTrigger = handle.gameObject.AddComponent<EventTrigger>();
        // Pointer down calls Drag and pointer up calls Drop, both on the DragScript whose Area is
        // the tools panel.
        AddTrigger(handleTrigger, EventTriggerType.PointerDown, drag, "Drag");
        AddTrigger(handleTrigger, EventTriggerType.PointerUp, drag, "Drop");

        // Built inside the tools object, so the samples are hidden along with the tools.
        BuildSamples(s, tools.transform);

        // The line point the curve button acts on (set by the line tools at run time).
        var point = Kit.Obj("currentLinePoint", strip.transform);
        // A zero-size object that only carries the LinePointScript.
        Kit.Place(point, 0f, 0f, 0, 0, 0, 0);
        s.Add<LinePointScript>(point);
        tb.currentLinePoint = point;

        // Tooltip prompts shown by the drawing's objects.
        tb.AddLineToolTip = Tip("AddLineToolTip", strip.transform, "Click a chamber to add a line");
        tb.ChamberPropertiesToolTipPrompt = Tip("ChamberPropertiesToolTipPrompt", strip.transform, "Right-click for chamber properties");
        tb.LinePropertiesToolTipPrompt = Tip("LinePropertiesToolTipPrompt", strip.transform, "Right-click for line properties");

        // Fields the code never reads: kept as inactive placeholders so they hold no raycast target.
        tb.OverlayEditButton = Inactive(Kit.Button("OverlayEditButton", strip.transform, "Edit overlay"));
        tb.ExportToImageBttn = Inactive(Kit.Button("ExportToImageBttn", strip.transform, "Export image"));
        tb.Reference = Inactive(Kit.Input("Reference", strip.transform));
        return tb;
    }

    static void BuildSamples(SceneBuilder.SceneContext s, Transform tools)
    {
        // The file-browser package's samples shipped in the scene: a button and its output text each.
        var panel = Kit.Obj("Samples", tools);
        // Anchored at the bottom-left, 4 in and 4 up, 64 x 176: four rows of 44.
        Rect(panel, Vector2.zero, Vector2.zero, Vector2.zero, new Vector2(4, 4), new Vector2(64, 176));
        void Sample<T>(string name, string label, int row) where T : Component
        {
            var b = Kit.Button(name, panel.transform);
            // Row r puts its button 44 * r below the panel top and its output 26 lower, 14 high:
            // row 3's button spans 132..156 down and its output 158..172, inside the 176 height.
            Rect(b.gameObject, new Vector2(0, 1), new Vector2(0, 1), new Vector2(0, 1), new Vector2(0, -row * 44), new Vector2(64, 24));
            Dark(Stretched(Kit.Text("Text", b.transform, label), 10));
            var sample = s.Add<T>(b.gameObject);
            // The output is a legacy UnityEngine.UI.Text, not TextMeshPro.
            var output = Kit.Add<Text>("Output", panel.transform);
            Rect(output.gameObject, new Vector2(0, 1), new Vector2(0, 1), new Vector2(0, 1), new Vector2(0, -row * 44 - 26), new Vector2(64, 14));
            output.raycastTarget = false;
            output.fontSize = 9;
            output.color = new Color32(30, 41, 59, 255);
            // Renamed to e.g. OpenFileTextOutput, so the four outputs have distinct names.
            output.name = name + "Output";
            Kit.Set(sample, "output", output);
        }
        Sample<CanvasSampleOpenFileText>("OpenFileText", "Open txt", 0);
        Sample<CanvasSampleOpenFileTextMultiple>("OpenFileTextMultiple", "Open files", 1);
        Sample<CanvasSampleSaveFileImage>("SaveFileImage", "Save png", 2);
        Sample<CanvasSampleSaveFileText>("SaveFileText", "Save txt", 3);
    }

    // ================================================================== bottom action bar
    static GameObject BuildActionBar(SceneBuilder.SceneContext s, Transform ui, InterfaceManager im, Toolbar tb)
    {
        var bar = Kit.Image("ActionBar", ui);
        // Bottom edge stretched full width, 60 high.
        Rect(bar.gameObject, Vector2.zero, new Vector2(1, 0), new Vector2(0.5f, 0), Vector2.zero, new Vector2(0, BottomBarHeight));
        bar.color = Color.white;
        im.ActionBarPanel = bar.gameObject;

        // The hint bar: its Edit theme takes the action bar's colour (GetComponent<Image>).
        var help = s.Add<HelperTextScript>(bar.gameObject);
        var helpParent = Kit.Obj("HelpTexts", bar.transform);
        // The hints start at x 210, clear of the 200-wide selection group, and run 780 wide.
        Rect(helpParent, new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(210, 0), new Vector2(780, 40));
        help.HelpTextParent = helpParent.transform;
        tb.HelpPrompts = (RectTransform)helpParent.transform;
        // Two prefabs with swapped colours: light background with dark text by default, dark
        // background with white text in edit mode.
        help.HelpTextPrefab_Default = HelpTextPrefab("HelpText_Default", Color.white, new Color32(51, 65, 85, 255));
        help.HelpTextPrefab_Edit = HelpTextPrefab("HelpText_Edit", new Color32(15, 23, 42, 255), Color.white);
        // Sprite asset names the code reads (icon sizes, HighlightPrompt matches by name).
        help.LeftMouseButton = Kit.Sprite("LMB_Icon");
        help.RightMouseButton = Kit.Sprite("RMB_Icon");
        help.MiddleMouseButton = Kit.Sprite("MMB_Icon");
        help.ArrowButtons = Kit.Sprite("ArrowKeys");
        help.EnterKey = Kit.Sprite("EnterKey");
        help.DeleteKey = Kit.Sprite("DeleteKey");
        help.SpaceBar = Kit.Sprite("SpaceBar");
        help.ControlKey = Kit.Sprite("ControlKey");
        help.CKey = Kit.Sprite("CKey");
        help.Rkey = Kit.Sprite("RKey");
        help.Duplicate = Kit.Sprite("Duplicate");
        help.Shift = Kit.Sprite("ShiftKey");
        help.RotateKey = Kit.Sprite("RotateKey");
        help.Pkey = Kit.Sprite("PKey");
        help.LKey = Kit.Sprite("LKey");
        help.tabKey = Kit.Sprite("Tab");

        // Selection tools (hidden while editing); SelectionManager on the always-active parent.
        var selection = Kit.Obj("Selection", bar.transform);
        // The selection group covers the left 200 of the bar.
        Rect(selection, new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(0, 0.5f), Vector2.zero, new Vector2(200, 60));
        var sm = s.Add<SelectionManager>(selection);
        var panel = Kit.Obj("SelectionPanel", selection.transform);
        Kit.Stretch(panel);
        sm.selectionPanel = panel;
        tb.SelectionTools = panel;
        (string name, string method, string icon)[] modes =
        {
            ("SelectMode", "SelectTool", "SelectIcon"), ("RotateMode", "RotateTool", "rotateIcon"),
            ("BoxSelectMode", "SelectionMode", "SelectionModeIcon"), ("ZoomMode", "ZoomTool", "ZoomIcon"),
        };
        var buttons = new Button[4];
        for (int i = 0; i < 4; i++)
        {
            var b = Kit.Button(modes[i].name, panel.transform);
            // Buttons at x 6, 54, 102 and 150, 44 square, the last ending at 194.
            Rect(b.gameObject, new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(6 + i * 48, 0), new Vector2(44, 44));
            b.onClick.AddPersistentListener(sm, modes[i].method);
            var icon = Icon("Icon", b.transform, modes[i].icon);
            // The icon string is both the sprite name and the SelectionManager field set by name,
            // so SelectIcon, rotateIcon, SelectionModeIcon and ZoomIcon must keep matching those
            // fields.
            Kit.Set(sm, modes[i].icon, icon);
            buttons[i] = b;
        }
        sm.selectModeBttn = buttons[0];
        sm.rotateModeBttn = buttons[1];
        sm.selectionModeBttn = buttons[2];
        sm.zoomModeBttn = buttons[3];
        sm.SelectSprite = Kit.Sprite("SelectIcon");
        sm.moveSprite = Kit.Sprite("MoveIcon");
        // Reads the SelectIcon the loop set at i = 0, so this must stay after the loop.
        sm.SelectIcon.sprite = sm.SelectSprite;

        // Right group: hovered view-button name, view buttons, zoom slider, coordinates.
        var right = Kit.Obj("ViewControls", bar.transform);
        // 740 wide, 4 in from the right; its children fill it left to right: hint 0..120, buttons
        // from 124, slider from 396, coordinates 624..740.
        Rect(right, new Vector2(1, 0.5f), new Vector2(1, 0.5f), new Vector2(1, 0.5f), new Vector2(-4, 0), new Vector2(740, 60));

        var hint = Kit.Text("ToolHint", right.transform);
        Rect(hint.gameObject, new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(0, 0.5f), Vector2.zero, new Vector2(120, 30));
        hint.fontSize = 12;
        Dark(hint);
        var display = s.Add<DisplayTextScript>(hint.gameObject);

        (string name, string label, string method, string tip)[] view =
        {
            ("ZoomOut", "-", "ZoomOut", "Zoom out"), ("ZoomIn", "+", "ZoomIn", "Zoom in"),
            ("CenterCam", "C", "CenterCam", "Centre view"), ("FocusDrawing", "F", "FocusDrawing", "Focus drawing"),
            ("TargetCanvas", "T", "TargetCanvas", "Fit canvas"), ("GridToggle", "#", "GridToggle", "Grid on/off"),
        };
        for (int i = 0; i < view.Length; i++)
        {
            var b = Kit.Button(view[i].name, right.transform);
            // Six 40-wide buttons at 124 + 44 * i, the last at 344..384.
            Rect(b.gameObject, new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(124 + i * 44, 0), new Vector2(40, 40));
            Dark(Stretched(Kit.Text("Text", b.transform, view[i].label), 18));
            b.onClick.AddPersistentListener(tb, view[i].method);
            var trigger = b.gameObject.AddComponent<EventTrigger>();
            // Entering shows the button's tip in the hint text; leaving passes an empty string,
            // which is not null, so the one-argument listener is still used.
            AddTrigger(trigger, EventTriggerType.PointerEnter, display, "SetDisplayText", view[i].tip);
            AddTrigger(trigger, EventTriggerType.PointerExit, display, "SetDisplayText", "");
        }

        var zoomGo = Kit.Obj("ZoomSlider", right.transform);
        Rect(zoomGo, new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(396, 0), new Vector2(224, 40));
        var zoom = s.Add<ZoomSlider>(zoomGo);
        // Range 0..1, starting at 0.5.
        var slider = Kit.Slider("Slider", zoomGo.transform, 0, 1, 0.5f);
        Rect(slider.gameObject, new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(0, 0.5f), Vector2.zero, new Vector2(160, 20));
        // The handle is 16 wide and the fill's size delta is reset to zero.
        slider.handleRect.sizeDelta = new Vector2(16, 0);
        slider.fillRect.sizeDelta = Vector2.zero;
        zoom.Zoomslider = slider;
        // The percentage text follows the 160-wide slider at 164 and starts as 100%.
        var percent = Kit.Text("PercentageText", zoomGo.transform, "100%");
        Rect(percent.gameObject, new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(164, 0), new Vector2(60, 30));
        percent.fontSize = 14;
        percent.color = new Color32(99, 99, 99, 255);
        zoom.PercentageText = percent;

        var coords = Kit.Text("TextCoordinates", right.transform);
        Rect(coords.gameObject, new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(624, 0), new Vector2(116, 30));
        coords.fontSize = 12;
        Dark(coords);
        tb.TextCoordinates = coords;
        return bar.gameObject;
    }

    /// <summary>A hint of the bar: root Image (highlight colour) + CustomOutline + Button whose target graphic is the icon; a text child.</summary>
    static GameObject HelpTextPrefab(string name, Color background, Color textColour)
    {
        var root = Kit.Prefab(name);
        Kit.Place(root, 0f, 0.5f, 0, 0, 100, 20.5f);
        var bg = root.AddComponent<Image>();
        bg.color = background;
        // The background takes no raycasts and the outline starts disabled; the Button added below
        // uses the icon as its target graphic.
        bg.raycastTarget = false;
        var outline = root.AddComponent<CustomOutline>();
        outline.enabled = false;
        var icon = Kit.Image("Icon", root.transform);
        Kit.Place(icon.gameObject, 0f, 0.5f, 2, 0, 15, 15);
        var button = root.AddComponent<Button>();
        button.targetGraphic = icon;
        var text = Kit.Text("Text", root.transform);
        // The text starts at 17, right of the 15-wide icon placed 2 in.
        Kit.Place(text.gameObject, 0f, 0.5f, 17, 0, 300, 20);
        text.fontSize = 12;
        text.color = textColour;
        return root;
    }

    // ================================================================== edit mode UI
    static void BuildEditModeUI(SceneBuilder.SceneContext s, Transform ui, InterfaceManager im, Toolbar tb)
    {
        // A plain container (no graphic): the pill and run bar in the top bar, the style hotkey
        // panel in the left strip where the tools are hidden while editing. It is also the
        // Toolbar's EditPrompt (read as the "editing" flag by AcoScript, TextEditor, ShapeEditor).
        var edit = Kit.Obj("EditModeUI", ui);
        Kit.Stretch(edit);
        im.editModeUI = edit;
        tb.EditPrompt = edit;

        var pill = Kit.Image("EditModePill", edit.transform);
        Rect(pill.gameObject, new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0, -6), new Vector2(200, 32));
        pill.color = new Color32(15, 23, 42, 255);
        im.EditModePill = pill.rectTransform;
        var pillText = Stretched(Kit.Text("EditModeText", pill.transform, "<b>Edit Mode</b>"), 16);
        pillText.color = Color.white;
        im.EditModeText = pillText;

        var runBar = Kit.Image("RunDataBar", edit.transform);
        // 42 down, in the lower row, 900 wide; the run bar starts hidden.
        Rect(runBar.gameObject, new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0, -42), new Vector2(900, 32));
        runBar.color = new Color32(241, 245, 249, 255);
        im.runDataDisplayText = Dark(Stretched(Kit.Text("RunDataText", runBar.transform), 13));
        im.show_drainageUI_editmode = new[] { runBar.gameObject };
        runBar.gameObject.SetActive(false);

        // The style hotkey panel: Tab shows/hides it while editing.
        var hotkeys = Kit.Image("StyleHotkeyPanel", edit.transform);
        // Same rect as the left strip, so the hotkeys occupy the space of the tools hidden while
        // editing.
        StripRect(hotkeys.gameObject);
        hotkeys.color = new Color32(15, 23, 42, 255);
        im.styleHotkeyPanel = hotkeys.gameObject;

        // y is shared by Row across calls: each header takes 18, each cap 46, and each row adds 4
        // more at its end.
        float y = 4;
        Transform Row(string name, string title, (string key, string label)[] caps)
        {
            var header = Kit.Text(name + "Title", hotkeys.transform, title);
            TopLeft(header.gameObject, 4, y, 72, 16);
            header.fontSize = 10;
            header.color = Color.white;
            y += 18;
            var row = Kit.Obj(name, hotkeys.transform);
            // The row is as tall as its caps: ten chamber caps make 460.
            TopLeft(row, 4, y, 72, caps.Length * 46);
            for (int i = 0; i < caps.Length; i++)
            {
                // A cap: its name is the key; child 0 the key label, child 1 the style, child 2 the variant "[i/n]".
                var cap = Kit.Button(caps[i].key, row.transform);
                TopLeft(cap.gameObject, 0, i * 46, 72, 42);
                cap.image.color = Color.white;
                // Single-character keys stay as they are; longer ones keep their first letter and
                // lowercase the rest, so DEFAULT shows as Default.
                var key = Kit.Text("Key", cap.transform, caps[i].key.Length == 1 ? caps[i].key : caps[i].key.Substring(0, 1) + caps[i].key.Substring(1).ToLower());
                Kit.Place(key.gameObject, 0f, 1f, 4, -2, 64, 18);
                key.fontSize = 14;
                var label = Kit.Text("Label", cap.transform, caps[i].label);
                Kit.Place(label.gameObject, 0f, 0f, 4, 2, 44, 18);
                label.fontSize = 10;
                var variant = Kit.Text("Variant", cap.transform, "[1/1]");
                Kit.Place(variant.gameObject, 1f, 0f, -2, 2, 26, 18);
                variant.fontSize = 10;
                // The handler receives the cap's own GameObject.
                cap.onClick.AddPersistentListener(im, "OnHotkeyButtonClicked", cap.gameObject);
            }
            y += caps.Length * 46 + 4;
            // Each row's transform is added to the InterfaceManager's hotkeyPanelRoots list.
            im.hotkeyPanelRoots.Add(row.transform);
            return row.transform;
        }
        // The Chambers header sits at y 4 and its caps fill 22..482, so y becomes 486 for the
        // Lines header and 504 for its four caps.
        Row("NodeKeys", "Chambers", new[]
        {
            ("M", "Manhole"), ("I", "Inspection"), ("G", "Gully"), ("A", "Aco"), ("S", "SVP/RWP"),
            ("T", "Tank"), ("C", "Hydro/Int"), ("R", "Rodding"), ("O", "Outfall"), ("P", "Point"),
        });
        Row("LineKeys", "Lines", new[]
        {
            ("DEFAULT", "1"), ("DASHED", "2"), ("DOTTED", "3"), ("HYBRID", "4"),
        });

        // The whole edit UI starts inactive.
        edit.SetActive(false);
    }

    // ================================================================== message prompt
    static void BuildMessagePrompt(SceneBuilder.SceneContext s, Transform ui)
    {
        var host = Kit.Obj("MessagePromptScript", ui);
        Kit.Stretch(host);
        var mp = s.Add<MessagePromptScript>(host);
        var panel = Kit.Image("MessagePrompt", host.transform);
        // Centred, 86 below the top (TopBarHeight + 6), just under the top bar, 300 x 36.
        Rect(panel.gameObject, new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0, -(TopBarHeight + 6)), new Vector2(300, 36));
        panel.color = new Color32(15, 23, 42, 240);
        var text = Stretched(Kit.Text("PromptText", panel.transform), 18);
        text.color = Color.white;
        mp.MessagePrompt = panel.gameObject;
        mp.prompt = text;
        panel.gameObject.SetActive(false);
    }

    // ================================================================== update menu and nav menu items
    static GameObject BuildUpdateMenu(SceneBuilder.SceneContext s, Transform ui, TopParts top)
    {
        var um = top.update;
        var menu = Kit.Image("UpdateMenu", ui, true);
        // Centred on the canvas, 600 x 420.
        Kit.Place(menu.gameObject, 0.5f, 0.5f, 0, 0, 600, 420);
        menu.color = Color.white;
        um.UpdateMenu = menu.gameObject;

        um.LatestVersionText = Kit.Text("LatestVersionText", menu.transform);
        Kit.Place(um.LatestVersionText.gameObject, 0.5f, 1f, 0, -10, 560, 30);
        um.LatestVersionText.fontSize = 20;
        Dark(um.LatestVersionText);
        um.ReleaseNotesHeader = Kit.Text("ReleaseNotesHeader", menu.transform, "Release Notes");
        Kit.Place(um.ReleaseNotesHeader.gameObject, 0.5f, 1f, 0, -44, 560, 24);
        um.ReleaseNotesHeader.fontSize = 16;
        Dark(um.ReleaseNotesHeader);
        um.featurePreviewText = Kit.Text("FeaturePreviewText", menu.transform);
        Kit.Place(um.featurePreviewText.gameObject, 0.5f, 1f, 0, -74, 560, 240);
        um.featurePreviewText.fontSize = 12;
        Dark(um.featurePreviewText);

        Button MenuButton(string name, string label, int col)
        {
            var b = Kit.Button(name, menu.transform);
            // Bottom-row buttons at x 12 + 116 * col: 12, 128, 244, 360, 476, each 108 wide, the
            // last ending at 584 within 600.
            Kit.Place(b.gameObject, 0f, 0f, 12 + col * 116, 12, 108, 32);
            Dark(Stretched(Kit.Text("Text", b.transform, label), 12));
            return b;
        }
        var updateNow = MenuButton("UpdateNow", "Update now", 0);
        // A BusyButton on Update now, given its button, its label, a hidden spinner and no other
        // selectables to disable.
        var busy = s.Add<BusyButton>(updateNow.gameObject);
        busy.button = updateNow;
        busy.label = updateNow.GetComponentInChildren<TextMeshProUGUI>(true);
        var spinner = Kit.Image("Spinner", updateNow.transform);
        Kit.Place(spinner.gameObject, 0.5f, 0.5f, 0, 0, 20, 20);
        spinner.sprite = Kit.Sprite("Spinner");
        spinner.gameObject.SetActive(false);
        busy.spinner = spinner.gameObject;
        busy.alsoDisable = new Selectable[0];
        // Listeners are added in this order: SetBusy(true), then StartUpdateProcess.
        updateNow.onClick.AddPersistentListener(busy, "SetBusy", true);
        updateNow.onClick.AddPersistentListener(um, "StartUpdateProcess");

        // Both save choices call SaveDrawing, with true and with false.
        MenuButton("SaveAndUpdate", "Save + update", 1).onClick.AddPersistentListener(um, "SaveDrawing", true);
        MenuButton("UpdateWithoutSaving", "Don't save", 2).onClick.AddPersistentListener(um, "SaveDrawing", false);
        MenuButton("DontShowAgain", "Don't show again", 3).onClick.AddPersistentListener(um, "DontShowAgain");
        // Close passes false to the menu's SetActive.
        MenuButton("Close", "Close", 4).onClick.AddPersistentListener(menu.gameObject, "SetActive", false);
        var notes = MenuButton("ReleaseNotes", "Release notes", 0);
        // Release notes moves to column 0 of a second row at y 52.
        Kit.Place(notes.gameObject, 0f, 0f, 12, 52, 108, 32);
        notes.onClick.AddPersistentListener(um, "RetreiveReleaseNotes");
        menu.gameObject.SetActive(false);

        // The top bar's update button reopens the menu (its update button ready again after a
        // cancelled save check); the notes button shows the notes in it.
        top.updateButton.onClick.AddPersistentListener(menu.gameObject, "SetActive", true);
        top.updateButton.onClick.AddPersistentListener(busy, "SetBusy", false);
        top.releaseNoteButton.onClick.AddPersistentListener(menu.gameObject, "SetActive", true);
        return menu.gameObject;

    }

    /// <summary>
    /// Adds an item to a nav drop-down ("File", "Edit", "View" or "Help") and returns its button for
    /// the caller to wire; a click also closes the menus (InterfaceManager.ExitMenu). Other groups may
    /// call this for their own entries (e.g. the export group's file menu panel).
    /// </summary>
    public static Button AddMenuItem(SceneBuilder.SceneContext s, string menu, string name, string label)
    {
        // First throws InvalidOperationException if no InterfaceManager has been added, so this
        // works only after Build has created one.
        var im = s.Scripts.OfType<InterfaceManager>().First();
        // Any other menu string, including a misspelt one, selects the Help drop-down.
        GameObject drop = menu switch { "File" => im.fileMenu, "Edit" => im.editMenu, "View" => im.viewMenu, _ => im.HelpMenu };
        // Counts the Button children already in the drop-down to get this item's index; the first
        // item gets i = 0.
        int i = drop.transform.Cast<Transform>().Count(t => t.GetComponent<Button>() != null);
        var b = Kit.Button(name, drop.transform);
        // Stretched across the drop-down with 4 in on each side (width delta -8), 28 high and 30
        // apart: item i = 2 sits 64 down.
        Rect(b.gameObject, new Vector2(0, 1), new Vector2(1, 1), new Vector2(0.5f, 1), new Vector2(0, -4 - i * 30), new Vector2(-8, 28));
        // The label fills the button; the drop-down then grows to hold every item: with i = 2 it
        // becomes 8 + 3 * 30 = 98 high.
        Dark(Stretched(Kit.Text("Text", b.transform, label), 14));
        ((RectTransform)drop.transform).sizeDelta = new Vector2(200, 8 + (i + 1) * 30);
        // Added before the caller's listeners, so ExitMenu(false) runs first on each click.
        b.onClick.AddPersistentListener(im, "ExitMenu", false);
        return b;
    }

    static void BuildNavMenuItems(SceneBuilder.SceneContext s, MenuManager menu, Toolbar tb, UpdateManager um, GameObject updateMenu, GameObject gridPanel)
    {
        // File items in order: New, Open, Save (false) and Save As (true).
        AddMenuItem(s, "File", "NewDrawing", "New drawing").onClick.AddPersistentListener(menu, "CreateDrawing");
        AddMenuItem(s, "File", "OpenDrawing", "Open...").onClick.AddPersistentListener(menu, "OpenDrawing");
        AddMenuItem(s, "File", "SaveDrawing", "Save").onClick.AddPersistentListener(menu, "SaveDrawing", false);
        AddMenuItem(s, "File", "SaveDrawingAs", "Save As...").onClick.AddPersistentListener(menu, "SaveDrawing", true);

        AddMenuItem(s, "Edit", "SelectTool", "Select tool").onClick.AddPersistentListener(tb, "SelectTool");
        AddMenuItem(s, "Edit", "ClosePrompts", "Close prompts").onClick.AddPersistentListener(tb, "HidePrompts");

        // Each View entry calls a Toolbar method with no argument.
        foreach (var (name, label, method) in new[]
        {
            ("ZoomIn", "Zoom in", "ZoomIn"), ("ZoomOut", "Zoom out", "ZoomOut"), ("GridToggle", "Grid on/off", "GridToggle"),
            ("CenterCam", "Centre view", "CenterCam"), ("FocusDrawing", "Focus drawing", "FocusDrawing"),
            ("TargetCanvas", "Fit canvas", "TargetCanvas"), ("ShowAddons", "Show add-on tools", "ToggleAddons"),
            ("DimAddons", "Dim add-on tools", "DeToggleAddons"),
        })
            AddMenuItem(s, "View", name, label).onClick.AddPersistentListener(tb, method);
        // Opens the same grid settings panel as the Grid tab.
        AddMenuItem(s, "View", "GridSettings", "Grid settings...").onClick.AddPersistentListener(gridPanel, "SetActive", true);

        var notes = AddMenuItem(s, "Help", "ReleaseNotes", "Release notes");
        notes.onClick.AddPersistentListener(um, "RetreiveReleaseNotes");
        // Release notes fetches the notes and then opens the update menu.
        notes.onClick.AddPersistentListener(updateMenu, "SetActive", true);

        // The grid settings panel's own controls.
        var toggle = Kit.Button("GridToggle", gridPanel.transform);
        // The grid controls sit side by side under the title, at x 8 and 124, 108 wide each.
        Kit.Place(toggle.gameObject, 0f, 1f, 8, -36, 108, 28);
        Dark(Stretched(Kit.Text("Text", toggle.transform, "Grid on/off"), 14));
        toggle.onClick.AddPersistentListener(tb, "GridToggle");
        var close = Kit.Button("Close", gridPanel.transform);
        Kit.Place(close.gameObject, 0f, 1f, 124, -36, 108, 28);
        Dark(Stretched(Kit.Text("Text", close.transform, "Close"), 14));
        close.onClick.AddPersistentListener(gridPanel, "SetActive", false);
    }

    // ================================================================== helpers
    static void AddTrigger(EventTrigger trigger, EventTriggerType id, Object target, string method, object arg = null)
    {
        var entry = new EventTrigger.Entry { eventID = id };
        // A null arg selects the no-argument listener; any other value is passed as the single
        // argument.
        if (arg == null) entry.callback.AddPersistentListener(target, method);
        else entry.callback.AddPersistentListener(target, method, arg);
        // The entry is appended to the trigger's list of entries.
        trigger.triggers.Add(entry);
    }

    static RectTransform Rect(GameObject go, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 pos, Vector2 size)
    {
        var rt = (RectTransform)go.transform;
        rt.anchorMin = anchorMin; rt.anchorMax = anchorMax; rt.pivot = pivot;
        // All five values are set together, so callers describe a rect in one call.
        rt.anchoredPosition = pos; rt.sizeDelta = size;
        return rt;
    }

    /// <summary>Places a rect by its top-left corner, x to the right and y down from the parent's top-left.</summary>
    static RectTransform TopLeft(GameObject go, float x, float y, float w, float h) =>
        Rect(go, new Vector2(0, 1), new Vector2(0, 1), new Vector2(0, 1), new Vector2(x, -y), new Vector2(w, h));

    /// <summary>Places a rect by its top-right corner, x to the left and y down from the parent's top-right.</summary>
    static RectTransform TopRight(GameObject go, float x, float y, float w, float h) =>
        Rect(go, new Vector2(1, 1), new Vector2(1, 1), new Vector2(1, 1), new Vector2(-x, -y), new Vector2(w, h));

    /// <summary>The left strip: x 0..80, between the bottom bar and the top bar.</summary>
    static void StripRect(GameObject go)
    {
        // Anchored down the left edge (x 0, y 0..1), with the pivot at the left middle.
        var rt = Rect(go, Vector2.zero, new Vector2(0, 1), new Vector2(0, 0.5f), Vector2.zero, Vector2.zero);
        // The bottom offset of 60 keeps it above the action bar.
        rt.offsetMin = new Vector2(0, BottomBarHeight);
        // The right offset of 80 gives the width, and -80 stops it below the top bar.
        rt.offsetMax = new Vector2(StripWidth, -TopBarHeight);
    }

    static TextMeshProUGUI Stretched(TextMeshProUGUI text, float size)
    {
        Kit.Stretch(text.gameObject);
        // Returns the same text, so calls chain as in Dark(Stretched(...)).
        text.fontSize = size;
        return text;
    }

    static TextMeshProUGUI Dark(TextMeshProUGUI text)
    {
        text.color = new Color32(30, 41, 59, 255);
        return text;
    }

    static Image Icon(string name, Transform parent, string sprite)
    {
        var img = Kit.Image(name, parent);
        // A 16 x 16 icon at the left middle, 2 in.
        Kit.Place(img.gameObject, 0f, 0.5f, 2, 0, 16, 16);
        img.sprite = Kit.Sprite(sprite);
        return img;
    }

    static GameObject Tip(string name, Transform parent, string text)
    {
        var tip = Kit.Image(name, parent);
        // Anchored at the parent's top-right with a top-left pivot: 4 right and 36 down, just
        // below the tool tooltip (4 down, 28 high).
        Rect(tip.gameObject, new Vector2(1, 1), new Vector2(1, 1), new Vector2(0, 1), new Vector2(4, -36), new Vector2(240, 28));
        tip.color = new Color32(15, 23, 42, 230);
        // Dark sets the dark colour, which the next line overrides with white.
        var t = Dark(Stretched(Kit.Text("Text", tip.transform, text), 13));
        t.color = Color.white;
        tip.gameObject.SetActive(false);
        return tip.gameObject;
    }

    static T Inactive<T>(T c) where T : Component
    {
        // Deactivates the object and returns the component, so the caller can assign it in one
        // expression.
        c.gameObject.SetActive(false);
        return c;
    }
}
