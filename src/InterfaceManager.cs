/*
 * Drives the editor's outer interface: it switches the whole UI into and out of an edit mode, lays
 * out the top bar and tab sets for wide or narrow screens, and lights up on-screen hotkey keycaps.
 * Edit mode is a flag plus a reason string, and EnterEditMode and ExitEditMode flip it, swap the
 * visible panels, fire the UnityEvents and call setActionBarStyle last, because that method reads
 * the flag. InitHotkeyUI gathers the keycap Buttons, Images and variant labels into dictionaries
 * keyed by upper-cased object name, and the highlight, variant and click handlers look them up by
 * that same key. Resizes reach handleUILayout, which defers the tab swap by one frame, and most
 * other work is passed on through the UIServiceHub reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class InterfaceManager : MonoBehaviour
{
    /// <summary>
    /// Hub through which every other tool is reached; most methods here dereference it without a
    /// null check, so it has to be assigned before any of them runs.
    /// </summary>
    [SerializeField] UIServiceHub app;

    [Header("UI Root")] public RectTransform userInterfaceRoot;

    [Header("UI shown while EDITING")]
    public GameObject editModeUI;

    [Header("Edit Mode")]
    public GameObject styleHotkeyPanel;
    public RectTransform EditModePill;
    public TextMeshProUGUI EditModeText;
    public TextMeshProUGUI runDataDisplayText;

    [Tooltip("Hide these while editing (e.g., ToolsUI, DrainTools).")]
    public GameObject[] hideWhileEditing;

    [Tooltip("Show specific UI for Drainage edit mode!")]
    public GameObject[] show_drainageUI_editmode;

    // cache of all dropdown toggle fields (collapsible headers, etc.)
    public CustomToggle[] dropdownFields;

    [Header("ContextMenu")]
    public GameObject contextTitle;
    public TextMeshProUGUI contextText;

    [Header("exportBttn")]
    public TextMeshProUGUI exportNavButtonText;

    [Header("NavbarButtons")]
    public Button FileButton;
    public Button EditButton;
    public Button ViewButton;
    public Button HelpButton;

    [Header("NavMenuButtons")]
    public GameObject fileMenu;
    public GameObject editMenu;
    public GameObject viewMenu;
    public GameObject HelpMenu;

    [Header("Top Bar Layout")]
    public RectTransform topBar;
    public RectTransform bg; // bg for drawing name
    public RectTransform drawingNameContainer;
    public RectTransform LicensePillContainer;
    public RectTransform fileMenuContainer; // This is the anchor point for shifting
    public RectTransform topRightContainer;

    [Header("Tab Options")]
    public GameObject defaultTabs;
    public GameObject compactTabs;

    [Header("ActionBar Layout")]
    public GameObject ActionBarPanel;

    // one panel per keyboard row (direction / node / line style);
    // every Transform is one key (cap) inside that row
    [Header("Hotkey Rows")]
    public List<Transform> hotkeyPanelRoots = new List<Transform>();
    // caches keyed by child GameObject.name (upper-cased)
    private readonly Dictionary<string, Button> hotkeyBgMap = new Dictionary<string, Button>();
    /// <summary>
    /// Inner keycap pictures, kept at alpha 0.15 when idle and 0.25 while their key is the active
    /// one.
    /// </summary>
    private readonly Dictionary<string, Image> hotkeyImageMap = new Dictionary<string, Image>();
    /// <summary>
    /// Optional "[n/total]" labels, taken from a keycap's third child; keys without one have no
    /// entry here.
    /// </summary>
    private readonly Dictionary<string, TMP_Text> hotkeyVariantMap = new Dictionary<string, TMP_Text>();

    public float highlightDuration = 0.25f;

    [Header("Events")]
    public UnityEvent<string> OnEnterEdit;
    public UnityEvent<string> OnExitEdit;

    public bool IsEditing { get; private set; }
    public string CurrentReason { get; private set; } = string.Empty;
    /// <summary>
    /// Held in meters and clamped at zero by SetCurrentRunLength; a zero value shows as "--" in the
    /// drainage bar.
    /// </summary>
    private float currentRunLengthMeters = 0f;

    public KeyCode exitKey1 = KeyCode.Return;
    public KeyCode exitKey2 = KeyCode.KeypadEnter;
    public KeyCode exitKey3 = KeyCode.Escape;

    /// <summary>
    /// PlayerPrefs flag. Once it exists, the finish-the-run hint is not shown again on later
    /// entries to edit mode.
    /// </summary>
    const string FirstEditHintKey = "HasSeenEditModeExitHint";

    private enum LayoutMode { Full, Minimal }
    /// <summary>
    /// Starts as Full, the enum's first value. If the first measured layout is also Full,
    /// handleUILayout returns early and the tab objects keep their scene state.
    /// </summary>
    LayoutMode currentLayoutMode;

    /// <summary>
    /// One running scale coroutine per label, so a new bump can stop the one already in flight.
    /// </summary>
    private readonly Dictionary<TMP_Text, Coroutine> activeBumps = new Dictionary<TMP_Text, Coroutine>();

    const float IMAGE_BASE_ALPHA = .15f;
    const float IMAGE_ACTIVE_ALPHA = .25f;

    /// <summary>
    /// Upper-cased name of the keycap currently lit, or null when none is. It stays in step with
    /// the three maps.
    /// </summary>
    private string currentActiveKey = null;

    #region Unity
    /// <summary>
    /// Closes the navbar menus and hides the edit UI so the app opens in normal mode, then builds
    /// the hotkey caches that the highlight calls depend on.
    /// </summary>
    void Start()
    {
        setFileMenus(false);
        handleUILayout();
        if (editModeUI) editModeUI.SetActive(false);

        InitHotkeyUI(); // hotkey ui for edit mode
    }

    void Update()
    {
        // ─────────────────────────── Handle Style & Hotkey Panel Hotkey + show/hide logic ─────────────────────────── //
        if (IsEditing && Input.GetKeyDown(KeyCode.Tab))
        {
            // Tab only toggles the style panel while editing; outside edit mode the key is ignored
            // here.
            if (styleHotkeyPanel != null)
            {
                if (styleHotkeyPanel.activeSelf)
                    styleHotkeyPanel.SetActive(false);
                else
                    styleHotkeyPanel.SetActive(true);
            }
        }
    } // Update()
    #endregion

    void OnRectTransformDimensionsChange()
    {
        // Unity calls this whenever this RectTransform is resized. handleUILayout returns at once
        // unless the aspect ratio crosses the Full/Minimal threshold.
        handleUILayout();
    }

    #region EDIT MODE + UI
    /// <summary>Enter edit mode with an arbitrary descriptive reason.</summary>
    public void EnterEditMode(string reason = "")
    {
        // There is no IsEditing guard, so calling this while already editing just refreshes the
        // label, pill width and drainage bar with the new reason.
        CurrentReason = reason ?? string.Empty;
        IsEditing = true;

        // The hint is deferred a frame through a coroutine. The coroutine sets the key only after
        // sending the prompt.
        if (!PlayerPrefs.HasKey(FirstEditHintKey))
            StartCoroutine(ShowFirstEditHintNextFrame());

        // Tests the stored reason, so a null reason shows the plain label as an empty one does.
        if (CurrentReason == string.Empty)
        {
            EditModeText.text = $"<b>Edit Mode</b>";
        }
        else
        {
            EditModeText.text = $"<b>Edit Mode</b> | {CurrentReason}";
        }

        // Sizes the pill from the label just set, so it has to run after the text changes.
        SetUpEditPill(EditModeText);
        SetActive(editModeUI, true);
        SetActiveAll(hideWhileEditing, false);
        OnEnterEdit?.Invoke(CurrentReason);

        app.drainToolbar.SetDrainTabVisible(false, true);

        // Drainage widgets appear only while a placement type is active, and the run length is
        // zeroed so an earlier run's length is not shown.
        if (app.drainageTool.placementType != DrainPlan.PlacementType.None)
        {
            SetActiveAll(show_drainageUI_editmode, true);
            UpdateEditModeDrainageBar(resetMeteres: true);
        }

        // Runs after IsEditing is set to true, because the action bar colours are chosen from that
        // flag.
        setActionBarStyle();
    }

    /// <summary>Exit edit mode and restore previous tool.</summary>
    public void ExitEditMode()
    {
        if (!IsEditing) return;
        // The reason is copied before CurrentReason is cleared so that OnExitEdit still receives
        // it.
        string reason = CurrentReason;

        IsEditing = false;
        CurrentReason = string.Empty;

        // if we were drawing, finish out the current run
        if (app.drainageTool.placementType != DrainPlan.PlacementType.None)
        {
            // Closes any run still being drawn before the UI that shows it is hidden.
            app.drainageTool.EndCurrentRun();
        }

        // if we were editing chamber connections, exit connection mode
        if (app.selectionManager.currentMode == SelectionManager.Mode.editConnections)
        {
            app.chamberPropertiesManager.exitEditConnectionMode();
        }

        // Reverses EnterEditMode's visibility changes. The drainage widgets are hidden whether or
        // not they were shown.
        SetActive(editModeUI, false);
        SetActiveAll(hideWhileEditing, true);
        SetActiveAll(show_drainageUI_editmode, false);
        OnExitEdit?.Invoke(reason);

        app.drainToolbar.SetDrainTabVisible(true, true);

        app.cursor.Default();
        // Runs after IsEditing becomes false, so the action bar returns to its normal light theme.
        setActionBarStyle();

        app.helpText.active = true;
        app.helpText.ClearHelpTexts(true);
    }

    /// <summary>
    /// Closes every property and text editor and collapses each cached dropdown header. With
    /// overrideLockPlot the lock-plot option is hidden outright; otherwise the plot manager decides
    /// its visibility.
    /// </summary>
    public void ExitMenu(bool overrideLockPlot = false)
    {
        if (app.quickPromptScript != null)
            app.quickPromptScript.HideAllPrompts(); // Close the quick prompt when exiting the menu

        foreach (CustomToggle field in dropdownFields)
        {
            field.isOn = false;
        }

        app.textEditor.CloseEditor();
        app.ShapeEditor.HideShapeEditor();
        app.chamberPropertiesManager.CloseChamberProperties();
        app.linePropertiesManager.CloseLineProperties();
        if (overrideLockPlot)
            app.plotManager?.LockPlotOption.SetActive(false);
        else
            app.plotManager?.SetLockPlotOptionVisibility();
    }

    /// <summary>
    /// Enters or leaves a context view that replaces the file menu with a title. In that view only
    /// the view-layer and grid tabs are shown and the tools panel is hidden; leaving restores four
    /// tabs, the tools and the "Export" label, and resets to the selection tool.
    /// </summary>
    public void setContextView(bool active, string _contextText = null, bool renameExportBttn = true)
    {
        if (active)
        {
            app.drainToolbar.SetDrainTabVisible(false, true);
            if (renameExportBttn) exportNavButtonText.text = $"Exit";
            contextTitle.SetActive(true);
            // from tmp we want to use <br> for new lines
            contextText.text = _contextText;
            fileMenuContainer.gameObject.SetActive(false);

            app.tabsHandler.SetTabVisibility(TabsHandler.TabType.ViewLayers, TabsHandler.TabType.GridSettings);

            app.tb.ToolsUI.SetActive(false);
            app.textEditor.editorPanel.SetActive(false);
            app.ShapeEditor.HideShapeEditor();
        }
        else
        {
            if (app.selectionManager != null)
            {
                app.selectionManager.SelectTool(); // Reset tool to selection when exiting context view
            }

            app.drainToolbar.SetDrainTabVisible(true, true);
            exportNavButtonText.text = $"Export";
            fileMenuContainer.gameObject.SetActive(true);
            contextTitle.SetActive(false);
            contextText.text = "";

            app.tabsHandler.SetTabVisibility(
              TabsHandler.TabType.TextPreset,
              TabsHandler.TabType.ViewLayers,
              TabsHandler.TabType.GridSettings,
              TabsHandler.TabType.ReferenceMap
              );
            app.tb.ToolsUI.SetActive(true);
        }

        // Runs in both branches, because showing or hiding the file menu changes where the drawing
        // name has to start.
        UpdateDrawingNameLayout();
    }

    /// <summary>
    /// Called while a run is drawn. Negative input is clamped to 0, which the bar shows as "--".
    /// </summary>
    public void SetCurrentRunLength(float lengthMeters)
    {
        currentRunLengthMeters = Mathf.Max(0f, lengthMeters);
        UpdateEditModeDrainageBar();
    }

    /// <summary>
    /// Puts the drawing name just to the right of the file menu, or at x = 0 when the menu is
    /// hidden. For example, a visible menu 180 units wide puts the name at x = 180. The background
    /// takes the name container's y, so both stay level.
    /// </summary>
    void UpdateDrawingNameLayout()
    {
        float newX;
        newX = fileMenuContainer.gameObject.activeSelf ? fileMenuContainer.rect.width : 0f;

        drawingNameContainer.anchoredPosition = new Vector2(newX, drawingNameContainer.anchoredPosition.y);
        bg.anchoredPosition = new Vector2(newX, drawingNameContainer.anchoredPosition.y);
    }

    IEnumerator ShowFirstEditHintNextFrame()
    {
        // wait a frame so PromptEditor has its defaults restored
        yield return null;

        // The hint is stored as seen only after it is sent.
        app.prompt.SendPrompt("Press <b>ENTER</b> to <b>finish the run</b>", true, false);
        PlayerPrefs.SetInt(FirstEditHintKey, 1);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Unity's bool test on the GameObject skips null and destroyed objects, and SetActive is
    /// called only when the state actually changes.
    /// </summary>
    static void SetActive(GameObject go, bool on)
    {
        if (go && go.activeSelf != on) go.SetActive(on);
    }

    /// <summary>
    /// A null array is a no-op, and null entries are skipped by SetActive.
    /// </summary>
    static void SetActiveAll(GameObject[] list, bool on)
    {
        if (list == null) return;
        for (int i = 0; i < list.Length; i++)
            SetActive(list[i], on);
    }

    #endregion

    #region NAVBAR + MENUS
    /// <summary>
    /// Opens or closes all four navbar menus together. The menu script's active menu is reset to
    /// None in both cases.
    /// </summary>
    public void setFileMenus(bool active)
    {
        fileMenu.SetActive(active);
        editMenu.SetActive(active);
        viewMenu.SetActive(active);
        HelpMenu.SetActive(active);

        if (app.menuScript != null)
            app.menuScript.activeMenu = MenuScript.MenuType.None;
    }
    #endregion

    #region LAYOUT
    /// <summary>
    /// Widens the edit pill to fit its label. For example, a 40-unit label gives max(70, 40 + 10) =
    /// 70, while a 120-unit label gives 130. Only the width changes, and the height is left as it
    /// was.
    /// </summary>
    private void SetUpEditPill(TextMeshProUGUI text)
    {
        if (EditModePill == null || text == null)
            return;

        // make sure preferred width is up to date
        text.ForceMeshUpdate();

        float minPillWidth = 70f;
        float textPadding = 10f;
        float iconWidth = 0f;

        float pillWidth = Mathf.Max(
            minPillWidth,
            text.preferredWidth + textPadding + iconWidth
        );

        Vector2 size = EditModePill.sizeDelta;
        size.x = pillWidth;
        EditModePill.sizeDelta = size;
    }
    #endregion


    /// <summary>
    /// Wide screens get the full layout. 1920×1080 gives 1.78, which is above 1.5 and so Full,
    /// while 1280×1024 gives 1.25 and so Minimal. A zero height makes the float ratio infinite
    /// (Full), or NaN when the width is also zero, and a NaN fails the comparison (Minimal).
    /// </summary>
    LayoutMode GetLayoutMode()
    {
        float aspectRatio = userInterfaceRoot.rect.width / userInterfaceRoot.rect.height;

        if (aspectRatio > 1.5f)
            return LayoutMode.Full;
        else
            return LayoutMode.Minimal;
    }

    void handleUILayout()
    {
        LayoutMode newMode = GetLayoutMode();
        if (newMode == currentLayoutMode)
            return;

        currentLayoutMode = newMode;

        // Full layout means the default tabs, and any other mode means the compact ones.
        bool usefullsize = currentLayoutMode == LayoutMode.Full;

        // newmode is compact
        StartCoroutine(SwitchModeNextFrame(!usefullsize, usefullsize));

        // When the export screen is open, its navigation and legend are rebuilt for the new
        // layout.
        if (app.exportManager != null && app.exportManager.gameObject.activeSelf)
        {
            app.exportManager.InitExportModeNavigation();
            app.legendScript.ScheduleLegendLayout();
        }
    }

    IEnumerator SwitchModeNextFrame(bool compact, bool useDefaultTabs)
    {
        // The existing comment covers the frame wait. Only the compact flag is used: it toggles
        // the tabs handler and shows exactly one of the two tab sets.
        yield return null; // ← wait until Unity finishes the current layout pass

        app.tabsHandler.SetModeCompact(compact);

        defaultTabs.SetActive(!compact);
        compactTabs.SetActive(compact);

    }

    /// <summary>
    /// Gives the action bar a dark background, white zoom text and the edit help theme while
    /// editing. Otherwise it uses a white bar, grey zoom text and the default theme, and shows the
    /// selection panel again. Without a panel or an Image it does nothing.
    /// </summary>
    void setActionBarStyle()
    {
        if (ActionBarPanel == null)
            return;

        Color slate900 = new Color32(15, 23, 42, 255);
        Image bg = ActionBarPanel.GetComponent<Image>();

        if (bg == null)
            return;

        if (IsEditing)
        {
            bg.color = slate900;
            app.selectionManager.selectionPanel.SetActive(false);
            app.helpText.SetTheme(HelperTextScript.HelpTextTheme.Edit);
            app.zoomSlider.PercentageText.color = Color.white;
        }
        else
        {
            bg.color = Color.white;
            app.selectionManager.selectionPanel.SetActive(true);
            app.helpText.SetTheme(HelperTextScript.HelpTextTheme.Default);
            app.zoomSlider.PercentageText.color = new Color32(99, 99, 99, 255);
        }
    }

    #region EDIT MODE & HELPER TEXT

    // ─────────────────────────── Init ─────────────────────────── //
    public void InitHotkeyUI()
    {
        // The caches are cleared first, so calling this again after the keycaps change rebuilds
        // them with no stale entries.
        hotkeyBgMap.Clear();
        hotkeyImageMap.Clear();
        hotkeyVariantMap.Clear();

        foreach (Transform panelRoot in hotkeyPanelRoots)
        {
            // Each keycap is expected to hold its label at child 0 and an optional variant label
            // at child 2; child 1 is not read here.
            foreach (Transform keyCap in panelRoot)
            {
                if (keyCap.childCount == 0)
                    continue;

                TMP_Text keyName = keyCap.GetChild(0)
                                         .GetComponent<TMP_Text>();
                Button bgButton = keyCap.GetComponent<Button>();
                Image image = keyCap.GetComponent<Image>();
                TMP_Text variant = (keyCap.childCount > 2)
                    ? keyCap.GetChild(2).GetComponent<TMP_Text>()
                    : null;

                // Keycaps missing a label, a Button or an Image are left out of every map. They
                // cannot be highlighted or updated.
                if (keyName == null || bgButton == null || image == null)
                    continue;

                // If two keycaps share a name, the later one overwrites the earlier one in the
                // maps.
                string key = keyCap.name.Trim().ToUpper();   // object name = KeyCode string
                hotkeyBgMap[key] = bgButton;
                hotkeyImageMap[key] = image;
                if (variant != null)
                    hotkeyVariantMap[key] = variant;

                // make sure EVERY button is clickable from the start
                bgButton.interactable = true;

                // bigger background hit-area
                SetButtonNormalAlpha(bgButton, 0f);

                // dim the tiny inner picture
                SetImageAlpha(image, IMAGE_BASE_ALPHA);

                // hide variant text until a hotkey is pressed
                if (variant != null) variant.gameObject.SetActive(false);
            }
        }
    }

    // ────────────────────────── Hotkeys ────────────────────────── //
    /// <summary>
    /// Highlight the UI for a hotkey by name (ex: "F" or "LeftShift").
    /// </summary>
    public void HighlightHotkey(string key)
    {
        // Names are upper-cased to match the cache keys, so "f" and "F" reach the same keycap. A
        // name with no cached keycap still becomes the active key, but nothing is lit.
        key = key.ToUpper();
        // A repeat press of the active key only pulses its image; the background and variant label
        // keep the state they already have.
        if (currentActiveKey == key)
        {
            // same key re-pressed → pulse the inner image, keep background dim
            if (hotkeyImageMap.TryGetValue(key, out var img))
                AnimateImagePulse(img);
            return;
        }

        // ---------- fade out old ----------
        if (!string.IsNullOrEmpty(currentActiveKey))
        {
            // background back to dim
            if (hotkeyBgMap.TryGetValue(currentActiveKey, out var oldBg))
                SetButtonNormalAlpha(oldBg, 0f);

            // image back to dim
            if (hotkeyImageMap.TryGetValue(currentActiveKey, out var oldImg))
                AnimateImageFadeOut(oldImg);
            // The old key's variant label is hidden as well, so at most one variant label shows at
            // a time.
            if (hotkeyVariantMap.TryGetValue(currentActiveKey, out var oldVar))
                oldVar.gameObject.SetActive(false);
        }

        // ---------- fade in new -----------
        if (hotkeyBgMap.TryGetValue(key, out var newBg))
            SetButtonNormalAlpha(newBg, 1f);

        if (hotkeyImageMap.TryGetValue(key, out var newImg))
            AnimateImageFadeIn(newImg);
        if (hotkeyVariantMap.TryGetValue(key, out var newVar))
            newVar.gameObject.SetActive(true);

        // Stored only after the new key is lit, so the next call knows which key to fade out.
        currentActiveKey = key;
    }

    /// <summary>
    /// Converts a LineType enum into its hotkey equivalent and highlights the UI.
    /// </summary>
    public void HighlightLineType(DrainPlan.LineType type)
    {
        // Only the four line types listed map to keycaps. Any other value yields null, and the
        // method returns without changing the highlight.
        string key = type switch
        {
            DrainPlan.LineType.Default => "DEFAULT",
            DrainPlan.LineType.Dashed => "DASHED",
            DrainPlan.LineType.Dotted => "DOTTED",
            DrainPlan.LineType.Hybrid => "HYBRID",
            _ => null
        };

        if (string.IsNullOrEmpty(key))
            return;

        HighlightHotkey(key);
    }

    public void UpdateHotkeyVariant(KeyCode key, int variant, int total, bool active = true)
    {
        // KeyCode names are upper-cased to match the cache keys. For example, KeyCode.LeftShift
        // becomes "LEFTSHIFT".
        string k = key.ToString().ToUpper();

        if (!hotkeyVariantMap.TryGetValue(k, out TMP_Text txt))
            return;

        // With variant 2 and total 4 the label reads "[2/4]". The label is shown or hidden by the
        // active flag, and it bumps either way.
        txt.text = $"[{variant}/{total}]";
        txt.gameObject.SetActive(active);

        AnimateVariantBump(txt);
    }

    // ────────────────────────── Clear All ────────────────────────── //
    public void ClearAllHotkeyHighlights()
    {
        // background back to dim
        foreach (Button bg in hotkeyBgMap.Values)
            SetButtonNormalAlpha(bg, 0f);
        // ► image back to dim
        foreach (Image img in hotkeyImageMap.Values)
            AnimateImageFadeOut(img);
        // Every variant label is hidden. Clearing currentActiveKey means the next HighlightHotkey
        // call has nothing to fade out.
        foreach (TMP_Text txt in hotkeyVariantMap.Values)
            txt.gameObject.SetActive(false);

        currentActiveKey = null;
    }
    #endregion

    #region ANIMATIONS

    // ───────────────────────── Animations ────────────────────────── //
    void AnimateImageFadeIn(Image img)
    {
        // Always starts at the base alpha, not the image's current alpha, and rises to 0.25 over
        // 0.2 seconds.
        if (img == null) return;
        StartCoroutine(FadeImage(img, IMAGE_BASE_ALPHA, IMAGE_ACTIVE_ALPHA, 0.2f));
    }

    void AnimateImageFadeOut(Image img)
    {
        if (img == null) return;
        // Starts from the image's current alpha, so a fade that is interrupted midway continues
        // smoothly. The duration argument is 0.15 seconds.
        StartCoroutine(FadeImage(img, img.color.a, IMAGE_BASE_ALPHA, IMAGE_BASE_ALPHA));
    }

    void AnimateImagePulse(Image img)
    {
        if (img == null) return;
        StartCoroutine(PulseImage(img));
    }

    /// <summary>
    /// Progress goes from 0 to 1 at deltaTime/duration per frame, so the first frame shows exactly
    /// `from`. The final line sets exactly `to` in case t overshoots 1.
    /// </summary>
    IEnumerator FadeImage(Image img, float from, float to, float duration)
    {
        float t = 0;
        while (t < 1f)
        {
            SetImageAlpha(img, Mathf.Lerp(from, to, t));
            yield return null;
            t += Time.deltaTime / duration;
        }
        SetImageAlpha(img, to);
    }

    IEnumerator PulseImage(Image img)
    {
        // The pulse lasts 0.25 seconds, with the active-alpha constant used as its duration.
        float t = 0, duration = IMAGE_ACTIVE_ALPHA;
        while (t < 1f)
        {
            // Sin(t*PI) rises from 0 to 1 and back, so the alpha goes 0.25 → 0.30 → 0.25.
            float a = Mathf.Lerp(IMAGE_ACTIVE_ALPHA, 0.30f, Mathf.Sin(t * Mathf.PI));
            SetImageAlpha(img, a);
            yield return null;
            t += Time.deltaTime / duration;
        }
        SetImageAlpha(img, IMAGE_ACTIVE_ALPHA);
    }

    public void AnimateVariantBump(TMP_Text txt)
    {
        if (txt == null) return;
        // A bump already running is stopped and the scale reset, so quick repeated updates restart
        // the pop from 1 instead of growing from a mid-animation size.
        if (activeBumps.TryGetValue(txt, out var running) && running != null)
        {
            StopCoroutine(running);
            txt.transform.localScale = Vector3.one;          // snap back
        }
        // The handle is stored so a later call can stop this bump. BumpVariantText removes the
        // entry when it finishes.
        activeBumps[txt] = StartCoroutine(BumpVariantText(txt));
    }

    IEnumerator BumpVariantText(TMP_Text txt)
    {
        // At speed 6 the rise lasts about 0.08 seconds, while sin(t·π) climbs toward its peak at t
        // = 0.5. The settle then lasts about 0.17 seconds. The rise's last frame can overshoot
        // 0.5, so the peak may be slightly under 1.10.
        Vector3 baseScale = Vector3.one;
        Vector3 bumpScale = baseScale * 1.10f;   // grow 10 %

        float t = 0;
        float speed = 6f;                        // higher = faster pop

        // pop → up
        while (t < 0.5f)
        {
            t += Time.deltaTime * speed;
            txt.transform.localScale =
                Vector3.Lerp(baseScale, bumpScale, Mathf.Sin(t * Mathf.PI));
            yield return null;
        }

        // settle → back to 1
        t = 0;
        while (t < 1f)
        {
            t += Time.deltaTime * speed;
            txt.transform.localScale =
                Vector3.Lerp(bumpScale, baseScale, t);
            yield return null;
        }

        txt.transform.localScale = Vector3.one;  // make sure it ends exact
        activeBumps.Remove(txt);
    }

    /// <summary>
    /// ColorBlock is a struct, so it is copied, changed and assigned back; changing
    /// btn.colors.normalColor in place would have no effect.
    /// </summary>
    void SetButtonNormalAlpha(Button btn, float alpha)
    {
        if (btn == null) return;
        ColorBlock cb = btn.colors;
        Color c = cb.normalColor;
        c.a = alpha;
        cb.normalColor = c;
        btn.colors = cb;
    }

    /// <summary>
    /// Color is a struct, so the alpha is changed on a copy and then written back to the image.
    /// </summary>
    void SetImageAlpha(Image img, float alpha)
    {
        if (img == null) return;
        Color c = img.color;
        c.a = alpha;
        img.color = c;
    }

    // ---------------- Mouse hotkey click ---------------- //
    public void OnHotkeyButtonClicked(GameObject sender)
    {
        // Clicks come from the keycap objects, whose names are parsed as KeyCode names.
        if (sender == null) return;

        // object name now equals KeyCode string
        string keyName = sender.name.Trim().ToUpper();
        // Enum.TryParse is case-sensitive here. The upper-cased "LEFTSHIFT" is put back into
        // KeyCode casing, and single-letter names such as "F" already match.
        if (keyName == "LEFTSHIFT")
            keyName = "LeftShift";

        // Names that are not KeyCode members only log a warning and are not forwarded.
        if (!Enum.TryParse(keyName, out KeyCode k))
        {
            Debug.LogWarning($"[HotkeyButton] Invalid key '{sender.name}'");
            return;
        }

        // forward to DrainageTool’s central handler
        app.drainageTool?.HandleHotkeyFromUI(k);
    }

    #endregion

    // ─────────────────────────── EDIT Mode Draing Bar ─────────────────────────── //
    public void UpdateEditModeDrainageBar(bool resetMeteres = false)
    {
        // Returns quietly when the hub or drainage tool is missing, so it can be called before
        // setup finishes.
        if (app == null || app.drainageTool == null)
            return;

        // EnterEditMode passes true so that a new editing session starts with the length shown as
        // "--".
        if (resetMeteres)
        {
            currentRunLengthMeters = 0f;
        }

        // Every field is read from the tool's current state each time, so one call refreshes the
        // whole line.
        var drainage = app.drainageTool;

        // SEWER TYPE
        string sewerType =
            drainage.currentSewerType == DrainPlan.SewerType.None
            ? " None"
            : app.drainToolbar.GetCustomPresetName(drainage.currentSewerType);

        // CHAMBER TYPE
        string chamberType = FormatNodeStyle(drainage.currentDrainStyle);

        // LINE TYPE
        string lineType = drainage.activePreset.lineConfig.lineType.ToString();

        // DIRECTION
        string direction = drainage.currentDirection.ToString();

        // LENGTH (optional)
        string length =
            currentRunLengthMeters > 0
            ? $"{currentRunLengthMeters:F2} m"
            : "--";


        // FINAL STRING
        runDataDisplayText.text =
        $"Sewer Type: <b>{sewerType}</b>   |   " +
        $"Chamber Type: <b>{chamberType}</b>   |   " +
        $"Line Type: <b>{lineType}</b>   |   " +
        $"Direction: <b>{direction}</b>   |   " +
        $"Length: <b>{length}</b>";
    }

    /// <summary>
    /// Turns a drain style into display text. Manhole and IC styles become "&lt;b&gt;MH
    /// …&lt;/b&gt;" or "&lt;b&gt;IC …&lt;/b&gt;". For example, IC_Square_Filled gives "&lt;b&gt;IC
    /// Square&lt;/b&gt;", with the Filled/Outline suffix left out. The two tank styles are matched
    /// by name, the switch cases return fixed labels, and any other style falls back to its enum
    /// name.
    /// </summary>
    private string FormatNodeStyle(DrainPlan.DrainStyle style)
    {
        if (style == DrainPlan.DrainStyle.None)
            return "None";

        string raw = style.ToString(); // e.g. IC_Square_Filled

        if (raw.StartsWith("MH_") || raw.StartsWith("IC_"))
        {
            // split into prefix + rest
            string kind = raw.StartsWith("MH_") ? "MH" : "IC";
            // Both prefixes are three characters long, so a single Substring(3) removes either
            // one.
            string rest = raw.Substring(3); // e.g. Square_Filled

            // pull out the core + pretty it
            string core = ExtractShapeCore(rest, out string variant);

            // final: “MH Square”
            string displayType = kind + " " + core;

            // wrap bold
            return $"<b>{displayType}</b>";
        }

        if (raw == "SepticTank") return $"<b>Tank</b> | Septic";
        if (raw == "Soakaway") return $"<b>Tank</b> | Soakaway";

        switch (style)
        {
            case DrainPlan.DrainStyle.Aco:
                return "<b>ACO Channel</b>";

            case DrainPlan.DrainStyle.Gully:
                return "<b>Rain Gully</b>";

            case DrainPlan.DrainStyle.SinkGully:
                return "<b>Sink Gully</b>";

            case DrainPlan.DrainStyle.RWP:
                return "<b>Rainwater Pipe</b>";

            case DrainPlan.DrainStyle.SVP:
                return "<b>Soil Vent Pipe</b>";

            case DrainPlan.DrainStyle.HydroBrake:
                return "HydroBrake";

            case DrainPlan.DrainStyle.Interceptor:
                return "Interceptor";

            case DrainPlan.DrainStyle.Outfall:
                return "<b>Outfall</b>";

            case DrainPlan.DrainStyle.RoddingEye:
                return "<b>Rodding Eye</b>";

            case DrainPlan.DrainStyle.Point:
                return "<b>Point</b>";

            case DrainPlan.DrainStyle.Node:
                return "<b>Node</b>";

            default:
                return style.ToString();
        }
    }

    /// <summary>
    /// Removes the Filled/Outline suffix, turns underscores into spaces and title-cases the result.
    /// For example, "Square_Filled" becomes "Square" with variant "Filled". A name with neither
    /// suffix leaves the variant empty.
    /// </summary>
    string ExtractShapeCore(string raw, out string variant)
    {
        variant = "";

        bool isFilled = raw.Contains("_Filled");
        bool isOutline = raw.Contains("_Outline");

        string core = raw
            .Replace("_Filled", "")
            .Replace("_Outline", "")
            .Replace("_", " ");

        if (isFilled) variant = "Filled";
        else if (isOutline) variant = "Outline";

        // Make it look like: "Circle Filled"
        core = CultureInfo.CurrentCulture.TextInfo
                           .ToTitleCase(core.ToLower());

        return core;
    }

}
