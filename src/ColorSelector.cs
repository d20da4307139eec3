/*
 * Runs an HSV colour picker panel with a 256x256 saturation/value square drawn for the current
 * hue, a hue slider over a rainbow strip, an RGB hex field and an opacity slider, all kept in step
 * through selectedCol and currentHue. Pointer handlers and Update move the cursor and recompute
 * the colour, while the slider, hex and preset paths set selectedCol and then call
 * AfterColorChanged to refresh the field, preview, square and the title text. Preset slots live
 * under two parents: fixed ones under presetColorsParent, and under customColorsParent three
 * drainage slots coloured from the DrainsToolbar, user colours stored in PlayerPrefs as
 * Custom{n}_r/g/b/a plus a count, and one blank slot for adding. SelectMatchingPreset marks the
 * slot whose RGBA hex equals the current colour. Disabling the panel asks the owner of the edited
 * field or target, found by tag, to record an undo entry.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ColorSelector : MonoBehaviour
{
    [Header("Current Color")]
    public Color selectedCol;

    [Header("Variables")]
    public RawImage MainSelector;
    public Slider HueSlider;
    public TMP_InputField hexInputField;
    public Image colorPreview;
    public RawImage sliderBackground;
    public CustomSlider OpacitySlider;
    public Image OpacityGradient;
    public RectTransform cursorImage;

    [Header("Copied Hexcode")]
    public string storedHexCode;

    [Header("UI")]
    public Button presetModeBttn;
    public Button customModeBttn;
    public GameObject presetModeUI;
    public GameObject customModeUI;
    [Header("DrainageUI")]
    public Image FoulColor;
    public Image StormColor;
    public Image CombinedColor;

    [Header("Presets")]
    public Transform presetColorsParent;
    public Transform customColorsParent;

    public GameObject blankColPreset;
    public Image currentPreset;

    [Header("")]
    public TextMeshProUGUI mainText;
    private const string DefaultTitle = "Color Selector";
    /// <summary>
    /// Handle of the pending title reset, kept so that a new description restarts the three-second
    /// timer instead of starting a second one.
    /// </summary>
    private Coroutine _resetCoroutine;

    [Header("Icons")]
    public Sprite selectedIcn;
    public Sprite defaultIcn;
    public Sprite addIcn;

    [Header("Custom Preset Settings")]
    public GameObject customOptions;

    private Texture2D sliderTexture;
    private Texture2D colorTexture;

    /// <summary>
    /// isDragging is set only when a press starts over the square. wasDraggingBeforeExit lets
    /// Update keep tracking while the left button stays held after the pointer leaves. OnPointerUp
    /// clears both.
    /// </summary>
    private bool isDragging = false;
    private bool isMouseOverMainSelector = false;
    private bool wasDraggingBeforeExit = false;

    private MessagePromptScript promptScript;
    private SaveManager saveManager;
    private DrainsToolbar drainToolbar;

    /// <summary>
    /// Set in Awake to whichever instance woke last.
    /// </summary>
    public static ColorSelector Instance;

    /// <summary>
    /// Loaded from PlayerPrefs in Start. The preset methods below read the "CustomColorCount" key
    /// directly rather than this field.
    /// </summary>
    private int customPresetCount = 0;
    private const int MaxCustomPresets = 3;
    private const string BlankPresetName = "Blank_Color_Preset";

    /// <summary>
    /// Hue in 0..1, kept apart from selectedCol because a grey or black colour converts back to hue
    /// 0. Dragging in the square uses this value, so the slider's hue survives passing through
    /// grey.
    /// </summary>
    private float currentHue;

    /// <summary>
    /// Set before the picker opens. OnDisable uses it to find which script records the undo entry,
    /// then clears it. currentTarget below is left set after use.
    /// </summary>
    [SerializeField]
    public TMP_InputField currentInputField;
    public GameObject currentTarget;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        GenerateSliderTexture();
        HueSlider.onValueChanged.AddListener(OnSliderValueChanged);
        hexInputField.onEndEdit.AddListener(OnHexInputEndEdit);
        OpacitySlider.onValueChanged.AddListener(OnOpacitySliderValueChanged);

        promptScript = FindFirstObjectByType<MessagePromptScript>();
        saveManager = FindFirstObjectByType<SaveManager>();
        drainToolbar = FindFirstObjectByType<DrainsToolbar>();
        
        customPresetCount = PlayerPrefs.GetInt("CustomColorCount", 0);
        LoadAllCustomPresets();
    }

    private void Update()
    {
        if (!gameObject.activeSelf) return;

        // The second arm keeps a drag alive outside the square until the left mouse button is
        // released.
        if ((isDragging && isMouseOverMainSelector) || (wasDraggingBeforeExit && Input.GetMouseButton(0)))
        {
            Vector2 localCursor;
            // A null camera gives the screen-space overlay conversion, with the result relative to
            // the square's pivot.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                MainSelector.rectTransform, 
                Input.mousePosition, 
                null, 
                out localCursor);

            // The cursor is clamped by half its own size so it stays fully inside the square. The
            // colour is computed from the raw pointer position, clamped separately to 0..1.
            cursorImage.localPosition = ClampCursorToMainSelector(localCursor);
            UpdateColorFromPointer();
        }

        // Ctrl+C while the hex field has focus copies into storedHexCode and shows a prompt.
        if (hexInputField.isFocused)
        {
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                if (Input.GetKeyDown(KeyCode.C))
                {
                    CopyHexCode();
                }
            }
        }
    }

    private void OnDestroy()
    {
        // Removes the three listeners added in Start.
        HueSlider.onValueChanged.RemoveListener(OnSliderValueChanged);
        hexInputField.onEndEdit.RemoveListener(OnHexInputEndEdit);
        OpacitySlider.onValueChanged.RemoveListener(OnOpacitySliderValueChanged);
    }

    /// <summary>
    /// The object is activated first, because coroutines cannot start on an inactive object. The
    /// opacity slider is set before SetColor because SetColor takes alpha from the slider, not from
    /// the colour passed in. Every opening marks the save manager as having unsaved changes.
    /// </summary>
    public void OpenColorPicker(Vector3 target, Color startColor, bool overridePos = false)
    {
        gameObject.SetActive(true);

        selectedCol = startColor;
        selectedCol.a = startColor.a;

        ApplyDrainageColors();

        PositionPicker(target, overridePos);

        OpacitySlider.SetValueWithoutNotify(startColor.a);

        SetColor(startColor, false);
        AfterColorChanged();
        // SetColor ran with getSelected false; the preset match runs here instead, one frame
        // later.
        StartCoroutine(SelectMatching());
        
        if (saveManager == null)
        {
            saveManager = FindFirstObjectByType<SaveManager>();
        }
        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }
    }

    /// <summary>
    /// Closing is only a deactivation; OnDisable then records the undo entry.
    /// </summary>
    public void SelectColor()
    {
        gameObject.SetActive(false);
    }

    IEnumerator SelectMatching()
    {
        yield return null;
        SelectMatchingPreset();
    }

    /// <summary>
    /// A zero target keeps the current position. With overridePos the target is a local position.
    /// Otherwise it is a screen point, and the centre is clamped so the scaled window stays 100 px
    /// inside each edge. For example, a 130 px wide window at scale 2 is 260 px wide, so x is
    /// clamped to [230, Screen.width - 230], and a target x of 50 becomes 230. Setting
    /// transform.position to pixels matches the screen on an overlay canvas.
    /// </summary>
    private void PositionPicker(Vector3 target, bool overridePos)
    {
        if (target == Vector3.zero) return;

        if (overridePos)
        {
            transform.localPosition = target;
            return;
        }

        Vector2 window = GetComponent<RectTransform>().rect.size;
        Canvas canvas = GetComponentInParent<Canvas>();
        float scale = canvas != null ? canvas.scaleFactor : 1f;

        Vector2 scaledWindow = window * scale;

        float margin = 100f;
        Vector3 pos = target;

        float halfWidth = scaledWindow.x / 2f;
        pos.x = Mathf.Clamp(
            pos.x,
            halfWidth + margin,
            Screen.width - halfWidth - margin
        );

        float halfHeight = scaledWindow.y / 2f;
        pos.y = Mathf.Clamp(
            pos.y,
            halfHeight + margin,
            Screen.height - halfHeight - margin
        );

        transform.position = pos;
    }

    /// <summary>
    /// Copies the three toolbar line colours into the indicator images and into the slots named
    /// FoulPreset, StormPreset and CombinedPreset. Other slots under customColorsParent are left
    /// unchanged.
    /// </summary>
    public void ApplyDrainageColors()
    {
        // The first opening comes before Start, which looks the toolbar up.
        if (drainToolbar == null) drainToolbar = FindFirstObjectByType<DrainsToolbar>();
        if (drainToolbar == null) return;

        Color foul = drainToolbar.foulPreset.lineConfig.lineColor;
        Color storm = drainToolbar.stormPreset.lineConfig.lineColor;
        Color combined = drainToolbar.combinedPreset.lineConfig.lineColor;

        if (FoulColor != null) FoulColor.color = foul;
        if (StormColor != null) StormColor.color = storm;
        if (CombinedColor != null) CombinedColor.color = combined;

        foreach (Transform child in customColorsParent)
        {
            Image img = child.GetComponent<Image>();
            switch (child.name)
            {
                case "FoulPreset":
                    img.color = foul;
                    break;
                case "StormPreset":
                    img.color = storm;
                    break;
                case "CombinedPreset":
                    img.color = combined;
                    break;
            }
        }
    }

    /// <summary>
    /// Local coordinates are centred on the square. For width 200, x = -100 gives saturation 0, x =
    /// 100 gives 1, and x = 50 gives (50 + 100) / 200 = 0.75. Value comes from y in the same way,
    /// hue from currentHue and alpha from the slider.
    /// </summary>
    private void UpdateColorFromPointer()
    {
        Vector2 localCursor;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            MainSelector.rectTransform, 
            Input.mousePosition, 
            null, 
            out localCursor);

        float width = MainSelector.rectTransform.rect.width;
        float height = MainSelector.rectTransform.rect.height;
        
        float saturation = Mathf.Clamp01((localCursor.x + width * 0.5f) / width);
        float value = Mathf.Clamp01((localCursor.y + height * 0.5f) / height);

        selectedCol = Color.HSVToRGB(currentHue, saturation, value);
        selectedCol.a = OpacitySlider.value;

        AfterColorChanged();
    }

    private void AfterColorChanged()
    {
        // The hex field shows RGB only, and alpha is carried by the opacity slider.
        // AfterColorChanged redraws the 256x256 texture on every call, including every frame of a
        // drag.
        hexInputField.text = "#" + ColorUtility.ToHtmlStringRGB(selectedCol);
        colorPreview.color = selectedCol;
        
        Color opaqueCol = selectedCol; 
        opaqueCol.a = 1;
        OpacityGradient.color = opaqueCol;
        
        // Set without notify so OnSliderValueChanged does not run again and recompute the colour.
        HueSlider.SetValueWithoutNotify(currentHue);
        GenerateColorTexture(currentHue);
        ShowColorDescription();
    }

    /// <summary>
    /// The order matters. Black (v &lt; 0.1) is tested before White, White before Gray, and Gray
    /// before any hue. For example, RGB (0.6, 0.3, 0.1) has v 0.6, s about 0.83 and hue 24°, so it
    /// is named "Brown", not "Orange".
    /// </summary>
    private string GetColorName(Color col)
    {
        float h, s, v;
        Color.RGBToHSV(col, out h, out s, out v);
        float hueDeg = h * 360f;

        if (v < 0.10f) return "Black";
        if (v > 0.90f && s < 0.2f) return "White";
        if (s < 0.2f) return "Gray";

        // Brown (dark orange/red)
        if (hueDeg > 15 && hueDeg <= 45 && s > 0.5f && v > 0.2f && v < 0.65f)
            return "Brown";

        string baseHue;

        // Red wraps around both ends of the hue circle: above 345° or at or below 15°. For
        // example, 200° with v 0.9 gives "Light Blue".
        if (hueDeg > 345f || hueDeg <= 15f) baseHue = "Red";
        else if (hueDeg <= 45f) baseHue = "Orange";
        else if (hueDeg <= 75) baseHue = "Yellow";
        else if (hueDeg <= 165f) baseHue = "Green";
        else if (hueDeg <= 195f) baseHue = "Cyan";
        else if (hueDeg <= 255f) baseHue = "Blue";
        else baseHue = "Purple";

        // The brightness prefix uses v only, so v 0.5 to 0.8 gives the bare hue name.
        if (v < 0.5f) return "Dark " + baseHue;
        if (v > 0.8f) return "Light " + baseHue;
        return baseHue;
    }

    private void ShowColorDescription()
    {
        ShowDescription(GetColorName(selectedCol));
    }

    private void ShowDescription(string text)
    {
        // Skipped while the panel is inactive, because the reset coroutine could not start.
        if (gameObject == null || !gameObject.activeSelf) return;

        mainText.text = text;

        if (_resetCoroutine != null)
            StopCoroutine(_resetCoroutine);

        _resetCoroutine = StartCoroutine(ResetMainTextAfterDelay());
    }

    private IEnumerator ResetMainTextAfterDelay()
    {
        if (gameObject == null)
            yield break;

        // After three seconds with no newer description, the title returns to DefaultTitle.
        yield return new WaitForSeconds(3f);

        mainText.text = DefaultTitle;
        _resetCoroutine = null;
    }

    public void OnSliderValueChanged(float hue)
    {
        this.currentHue = hue;
        
        GenerateColorTexture(currentHue);
        
        // Saturation and value are taken from the current colour, not from the cursor, which is
        // held inset from the square's edges, so moving the hue keeps the point picked.
        Color.RGBToHSV(selectedCol, out _, out float saturation, out float value);

        // For a grey with saturation 0, the result stays grey; only the square is redrawn in the
        // new hue.
        selectedCol = Color.HSVToRGB(currentHue, saturation, value);
        selectedCol.a = OpacitySlider.value;

        AfterColorChanged();
    }

    public void OnOpacitySliderValueChanged(float alpha)
    {
        selectedCol.a = alpha;
        colorPreview.color = selectedCol;
        // AfterColorChanged shows the colour name first. The opacity label set next replaces it,
        // for example 0.456 shows "Opacity: 46%".
        AfterColorChanged();
        int percentage = Mathf.RoundToInt(OpacitySlider.value * 100f);
        ShowDescription($"Opacity: {percentage}%");
    }
    
    private void OnHexInputEndEdit(string hex)
    {
        // Runs on end of edit, so typing does not change the colour until the field is left or
        // submitted.
        StartCoroutine(DelayedHex(hex));
    }

    private void OnDisable()
    {
        // Closing the picker is what records the undo entry. The owner is found by the tag on the
        // edited input field or on the target object. Dimension is listed but records nothing.
        if (currentInputField == null && currentTarget == null) return;

        if (currentInputField != null)
        {
            var _currentInput = currentInputField;
            // The tag chooses the undo recorder. Tags that are not in the table record nothing.
            string inputTag = _currentInput.gameObject.tag;

            if (new Dictionary<string, System.Action>
            {
                { "ChamberText", () =>
                    {
                        // These lookups depend on a fixed hierarchy: the script sits on the
                        // input's grandparent for ChamberText, and on its parent for TextBox and
                        // LineText.
                        var prop = _currentInput.transform.parent.parent.GetComponent<PropertiesScript>();
                        if (prop != null) prop.recordChamberRefStyleAction(_currentInput);
                    }
                },
                { "TextBox", () => {
                        var tb = _currentInput.transform.parent.GetComponent<TextBoxScript>();
                        if (tb != null) tb.RecordEditAction(null);
                    }
                },
                { "LineText", () =>
                    {
                        var refScript = _currentInput.gameObject.transform.parent.GetComponent<ReferenceScript>();
                        if (refScript != null) refScript.recordReferenceStyleAction();
                    }
                },
                { "DefectLabel", () => {
                        var label = _currentInput.transform.parent.GetComponent<DefectScript>();
                        if (label != null) label.RecordLabelEditAction("[LineLabel] Colour Change");
                    }
                },
                { "Dimension", () => {
                        }
                }
            }.TryGetValue(inputTag, out var action))
            {
                action.Invoke();
            }
            
            // Cleared so a later closing does not record against the same field again.
            currentInputField = null;
        }

        if (currentTarget != null)
        {
            GameObject target = currentTarget;
            
            // These tag checks run independently, so at most one matches a given tag.
            if(target.tag == "Plot")
            {
                LineGenerator line = target.GetComponent<LineGenerator>();
                if (line != null) line.RecordEditAction();
            }
            if(target.tag == "Shape") {
                ShapeScript shape = target.GetComponent<ShapeScript>();
                if (shape != null)
                {
                    shape.RecordShapeEditAction(null);
                }
            }
            if(target.tag == "LineShape")
            {
                LineDrawController lineDrawController = target.GetComponent<LineDrawController>();
                if (lineDrawController != null)
                {
                    lineDrawController.RecordEditAction(null);
                }
            }
        }
    }

    public void OnPointerEnter()
    {
        // OnPointerEnter, OnPointerExit, OnPointerDown, OnDrag and OnPointerUp take no event data,
        // so they are called from outside this class rather than through interfaces.
        isMouseOverMainSelector = true;
    }

    public void OnPointerExit()
    {
        isMouseOverMainSelector = false;
    }

    public void OnPointerDown()
    {
        // A press that starts outside the square never begins a drag.
        if (!isMouseOverMainSelector) return;
        
        isDragging = true;
        wasDraggingBeforeExit = true;
        UpdateColorFromPointer();
    }

    public void OnDrag()
    {
        if (isDragging)
        {
            UpdateColorFromPointer();
        }
    }

    public void OnPointerUp()
    {
        isDragging = false;
        wasDraggingBeforeExit = false;
    }

    /// <summary>
    /// Applies the string at once and then again after 0.1 s, each time rewriting the field text
    /// and the colour.
    /// </summary>
    IEnumerator DelayedHex(string hex)
    {
        ApplyHex(hex);
        yield return new WaitForSeconds(0.1f);
        ApplyHex(hex);
    }

    /// <summary>
    /// A leading '#' is optional: "ff8800" and "#ff8800" both parse as "#ff8800". Text that does
    /// not parse stays in the field while the colour stays unchanged. Any alpha in an 8-digit code
    /// is discarded, because the slider's alpha replaces it.
    /// </summary>
    void ApplyHex(string hex)
    {
        hexInputField.text = hex;
        string clean = hex.StartsWith("#") ? hex.Substring(1) : hex;

        if (!ColorUtility.TryParseHtmlString("#" + clean, out Color newColor))
            return;

        selectedCol = newColor;
        selectedCol.a = OpacitySlider.value;

        // Hue, saturation and value are taken from the parsed colour. The cursor is placed from
        // these values rather than from a pointer.
        Color.RGBToHSV(newColor, out currentHue, out float s, out float v);

        HueSlider.SetValueWithoutNotify(currentHue);
        
        GenerateSliderTexture();
        sliderBackground.texture = sliderTexture;

        GenerateColorTexture(currentHue);
        
        UpdateCursorFromHSV(currentHue, s, v);

        AfterColorChanged();

        // Unlike OpenColorPicker, matching here runs immediately.
        SelectMatchingPreset();
    }

    public void CopyHexCode()
    {
        storedHexCode = hexInputField.text;
        // The null-conditional skips the prompt when no MessagePromptScript was found in Start.
        promptScript?.SendPrompt("Copied Colour: " + storedHexCode, true, true);
    }

    public void PasteHexCode()
    {
        // The field is written before DelayedHex, which writes it again with the same text.
        hexInputField.text = storedHexCode;
        StartCoroutine(DelayedHex(storedHexCode));
        promptScript?.SendPrompt("Pasted Colour: " + storedHexCode, true, true);
    }

    /// <summary>
    /// The inverse of the pointer mapping, with no clamping. For a 200x200 square, s = 0.25 and v =
    /// 1 give (-50, 100), which puts the cursor's centre on the top edge. A drag would instead be
    /// held half a cursor inside.
    /// </summary>
    private void UpdateCursorFromHSV(float h, float s, float v)
    {
        float width = MainSelector.rectTransform.rect.width;
        float height = MainSelector.rectTransform.rect.height;
        
        cursorImage.localPosition = new Vector3(
            s * width - width * 0.5f,
            v * height - height * 0.5f,
            0f
        );
    }

    private Vector3 ClampCursorToMainSelector(Vector2 pos)
    {
        Rect rect = MainSelector.rectTransform.rect;
        // The inset is half the cursor's size on each side, so the cursor's whole rect stays
        // within the square.
        float halfW = cursorImage.rect.width * 0.5f;
        float halfH = cursorImage.rect.height * 0.5f;

        float clampedX = Mathf.Clamp(pos.x, rect.xMin + halfW, rect.xMax - halfW);
        float clampedY = Mathf.Clamp(pos.y, rect.yMin + halfH, rect.yMax - halfH);

        return new Vector3(clampedX, clampedY, 0f);
    }

    /// <summary>
    /// Draws 360 columns, one per degree, each with full saturation and value. Column 180 has hue
    /// 0.5. Every row is identical, so the texture reads as a horizontal rainbow.
    /// </summary>
    void GenerateSliderTexture()
    {
        int width = 360;
        int height = 30;
        // The texture is made once and redrawn after, so repeated calls allocate no new one.
        if (sliderTexture == null) sliderTexture = new Texture2D(width, height);
        
        for (int x = 0; x < width; x++)
        {
            Color col = Color.HSVToRGB((float)x / width, 1f, 1f);
            for (int y = 0; y < height; y++)
                sliderTexture.SetPixel(x, y, col);
        }
        
        sliderTexture.Apply();
        sliderBackground.texture = sliderTexture;
    }

    void GenerateColorTexture(float hue)
    {
        int width = 256;
        int height = 256;
        if (colorTexture == null) colorTexture = new Texture2D(width, height);

        for (int y = 0; y < height; y++)
        {
            // Texture rows start at the bottom, so row 0 gives value 0 and the last row gives
            // value 1, as the cursor maps it. Dividing by (n - 1) makes both ends exactly reachable.
            float value = (float)y / (height - 1);
            for (int x = 0; x < width; x++)
            {
                float sat = (float)x / (width - 1);
                Color col = Color.HSVToRGB(hue, sat, value);
                colorTexture.SetPixel(x, y, col);
            }
        }

        colorTexture.Apply();
        MainSelector.texture = colorTexture;
    }

    /// <summary>
    /// Only swaps the selected icon back to the default. Other sprites, such as one on the blank
    /// slot, are left alone.
    /// </summary>
    void ResetAllSprites(Transform parent)
    {
        foreach (Transform child in parent)
        {
            Image img = child.GetComponent<Image>();
            if (img.sprite == selectedIcn) img.sprite = defaultIcn;
        }
    }
    
    /// <summary>
    /// Reads the stored count, so once the maximum is saved no blank slot is made. The prefab
    /// clone's onClick is replaced so that a click adds a new preset.
    /// </summary>
    void CreateBlankSlot()
    {
        int count = PlayerPrefs.GetInt("CustomColorCount", 0);
        if (count >= MaxCustomPresets) return;

        GameObject slot = Instantiate(blankColPreset, Vector2.zero, Quaternion.identity, customColorsParent);
        slot.name = BlankPresetName;

        Image img = slot.GetComponent<Image>();
        Button bttn = slot.GetComponent<Button>();
        bttn.onClick = new Button.ButtonClickedEvent();
        bttn.onClick.AddListener(() => NewPreset(img));
    }

    /// <summary>
    /// Drainage slots get the same sprite-swap look as custom slots, but a click only loads their
    /// colour.
    /// </summary>
    void InstantiateDrainageSlot(string name, Color col)
    {
        GameObject slot = Instantiate(blankColPreset, Vector2.zero, Quaternion.identity, customColorsParent);

        slot.name = name;
        Image img = slot.GetComponent<Image>();
        Button bttn = slot.GetComponent<Button>();

        img.color = col;
        img.sprite = defaultIcn;

        bttn.onClick = new Button.ButtonClickedEvent();
        bttn.onClick.AddListener(() => SetColourFromImage(img));
        bttn.transition = Selectable.Transition.SpriteSwap;
        bttn.spriteState = new SpriteState
        {
            highlightedSprite = selectedIcn,
            pressedSprite = defaultIcn,
            selectedSprite = selectedIcn,
            disabledSprite = defaultIcn
        };
    }

    /// <summary>
    /// Turns the clicked blank slot into a custom preset. For example, with 2 stored it becomes
    /// Custom3. Saving runs before CreateBlankSlot, so the count is then 3 and no new blank slot
    /// appears. It then selects the slot, which shows the custom options.
    /// </summary>
    public void NewPreset(Image img)
    {
        ResetAllSprites(presetColorsParent);
        ResetAllSprites(customColorsParent);
        customOptions.SetActive(false);

        int count = PlayerPrefs.GetInt("CustomColorCount", 0);

        if (count >= MaxCustomPresets) return;

        img.color = selectedCol;
        // Setting a component's name renames its GameObject, which is the name the save, load and
        // delete logic reads.
        img.name = "Custom" + (count + 1);
        img.sprite = selectedIcn;

        Button bttn = img.GetComponent<Button>();
        bttn.onClick = new Button.ButtonClickedEvent();
        bttn.onClick.AddListener(() => SetColourFromImage(img));
        bttn.transition = Selectable.Transition.SpriteSwap;
        bttn.spriteState = new SpriteState
        {
            highlightedSprite = selectedIcn,
            pressedSprite = defaultIcn,
            selectedSprite = selectedIcn,
            disabledSprite = defaultIcn
        };

        SaveAllCustomPresets();
        CreateBlankSlot();
        SetColourFromImage(img);
    }

    /// <summary>
    /// getSelected is false because the slot is chosen directly. The slider is set first so
    /// SetColor keeps the slot's alpha.
    /// </summary>
    public void SetColourFromImage(Image img)
    {
        ResetAllSprites(presetColorsParent);
        ResetAllSprites(customColorsParent);

        img.sprite = selectedIcn;
        currentPreset = img;
        selectedCol = img.color;

        OpacitySlider.SetValueWithoutNotify(selectedCol.a);

        SetColor(selectedCol, false);

        // Drainage slots share the parent but are not named Custom*, so they get no custom
        // options.
        bool isCustom = (img.transform.parent == customColorsParent) && img.name.StartsWith("Custom");
        customOptions.SetActive(isCustom);
        ShowColorDescription();
    }

    /// <summary>
    /// Collects the user slots first, then writes them in hierarchy order, renumbering from 1. For
    /// example, children Foul, Storm, Combined, Custom1, Custom3 and the blank slot are saved as
    /// Custom1 and Custom2 with count 2, and the Custom3 keys are deleted.
    /// </summary>
    public void SaveAllCustomPresets()
    {
        int counter = 1;
        List<Transform> presetsToSave = new List<Transform>();
        
        foreach (Transform child in customColorsParent)
        {
            if (child.name == BlankPresetName) continue; 
            if (child.name.StartsWith("FoulPreset")) continue;
            if (child.name.StartsWith("StormPreset")) continue;
            if (child.name.StartsWith("CombinedPreset")) continue;

            presetsToSave.Add(child);
        }

        foreach (Transform child in presetsToSave)
        {
            Image img = child.GetComponent<Image>();
            Color col = img.color;

            PlayerPrefs.SetFloat($"Custom{counter}_r", col.r);
            PlayerPrefs.SetFloat($"Custom{counter}_g", col.g);
            PlayerPrefs.SetFloat($"Custom{counter}_b", col.b);
            PlayerPrefs.SetFloat($"Custom{counter}_a", col.a);
            
            child.name = $"Custom{counter}";
            
            counter++;
        }

        PlayerPrefs.SetInt("CustomColorCount", counter - 1);

        // Deletes keys only up to MaxCustomPresets.
        for (int i = counter; i <= MaxCustomPresets; i++)
        {
            PlayerPrefs.DeleteKey($"Custom{i}_r");
            PlayerPrefs.DeleteKey($"Custom{i}_g");
            PlayerPrefs.DeleteKey($"Custom{i}_b");
            PlayerPrefs.DeleteKey($"Custom{i}_a");
        }
        
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so the old children stay under the parent next
    /// to the new ones until then. Slots are built in a fixed order: drainage first, then customs,
    /// then the blank slot.
    /// </summary>
    public void LoadAllCustomPresets()
    {
        foreach (Transform child in customColorsParent)
        {
            Destroy(child.gameObject);
        }

        if (drainToolbar != null)
        {
            InstantiateDrainageSlot("FoulPreset", drainToolbar.foulPreset.lineConfig.lineColor);
            InstantiateDrainageSlot("StormPreset", drainToolbar.stormPreset.lineConfig.lineColor);
            InstantiateDrainageSlot("CombinedPreset", drainToolbar.combinedPreset.lineConfig.lineColor);
        }

        int count = PlayerPrefs.GetInt("CustomColorCount", 0);

        for (int i = 1; i <= count; i++)
        {
            // A missing key reads as 0.
            float r = PlayerPrefs.GetFloat($"Custom{i}_r");
            float g = PlayerPrefs.GetFloat($"Custom{i}_g");
            float b = PlayerPrefs.GetFloat($"Custom{i}_b");
            float a = PlayerPrefs.GetFloat($"Custom{i}_a");

            Color col = new Color(r, g, b, a);

            GameObject slot = Instantiate(blankColPreset, Vector2.zero, Quaternion.identity, customColorsParent);

            slot.name = $"Custom{i}";
            Image img = slot.GetComponent<Image>();
            Button bttn = slot.GetComponent<Button>();

            img.color = col;
            img.sprite = defaultIcn;

            bttn.onClick = new Button.ButtonClickedEvent();
            bttn.onClick.AddListener(() => SetColourFromImage(img));
            bttn.transition = Selectable.Transition.SpriteSwap;
            bttn.spriteState = new SpriteState
            {
                highlightedSprite = selectedIcn,
                pressedSprite = defaultIcn,
                selectedSprite = selectedIcn,
                disabledSprite = defaultIcn
            };
        }

        CreateBlankSlot();
    }

    public void DeleteCurrentPreset()
    {
        if (currentPreset == null || currentPreset.transform.parent != customColorsParent) return;

        // For example, "Custom2" yields 2 and its four keys are deleted. A name that does not
        // parse deletes no keys but is still destroyed.
        if (int.TryParse(currentPreset.name.Replace("Custom", ""), out int num))
        {
            PlayerPrefs.DeleteKey($"Custom{num}_r");
            PlayerPrefs.DeleteKey($"Custom{num}_g");
            PlayerPrefs.DeleteKey($"Custom{num}_b");
            PlayerPrefs.DeleteKey($"Custom{num}_a");
        }

        PlayerPrefs.Save();

        Destroy(currentPreset.gameObject);
        currentPreset = null;
        customOptions.SetActive(false);
        
        // The reload waits a frame so the destroyed slot is gone before the remaining ones are
        // saved and renumbered.
        StartCoroutine(ReloadPresetsAtEndOfFrame());
    }

    private IEnumerator ReloadPresetsAtEndOfFrame()
    {
        // This first yield lets the deleted slot's Destroy complete, so SaveAllCustomPresets does
        // not count it.
        yield return null;
        SaveAllCustomPresets();
        LoadAllCustomPresets();
        // Matching waits for the replaced slots to be destroyed, so only the new ones are compared.
        yield return null;
        SelectMatchingPreset();
    }

    public void ClearAllCustomPresets()
    {
        foreach (Transform child in customColorsParent)
        {
            // The blank slot is not named Custom*, so it survives this loop; LoadAllCustomPresets
            // below destroys every child anyway.
            if (child.name.StartsWith("Custom"))
                Destroy(child.gameObject);
        }

        // Deleting the count key makes it read as 0, so the reload builds no custom slots and adds
        // a blank one.
        PlayerPrefs.DeleteKey("CustomColorCount");
        for (int i = 1; i <= MaxCustomPresets; i++)
        {
            PlayerPrefs.DeleteKey($"Custom{i}_r");
            PlayerPrefs.DeleteKey($"Custom{i}_g");
            PlayerPrefs.DeleteKey($"Custom{i}_b");
            PlayerPrefs.DeleteKey($"Custom{i}_a");
        }

        PlayerPrefs.Save();

        currentPreset = null;
        customOptions.SetActive(false);
        LoadAllCustomPresets();
    }

    public void presetModeSelect()
    {
        SetMode(true);
        SelectMatchingPreset();
    }

    public void CustomModeSelect()
    {
        SetMode(false);
        SelectMatchingPreset();
    }

    /// <summary>
    /// The button for the active mode is made non-interactable and outlined, and only that mode's
    /// UI is shown.
    /// </summary>
    private void SetMode(bool usePreset)
    {
        customOptions.SetActive(false);
        
        presetModeBttn.interactable = !usePreset;
        customModeBttn.interactable = usePreset;

        presetModeBttn.GetComponent<CustomOutline>().enabled = usePreset;
        customModeBttn.GetComponent<CustomOutline>().enabled = !usePreset;

        presetModeUI.SetActive(usePreset);
        customModeUI.SetActive(!usePreset);

        GetComponent<RectTransform>().sizeDelta = usePreset
            ? new Vector2(130, 130 + 52.5f)
            : new Vector2(130, 130 + 52.5f);
    }

    /// <summary>
    /// Alpha comes from the opacity slider, not from c, so callers set the slider first. The hue
    /// and hex listeners are detached while the controls are written and re-added afterwards.
    /// </summary>
    public void SetColor(Color c, bool getSelected = true)
    {
        selectedCol = c;
        selectedCol.a = OpacitySlider.value;

        Color.RGBToHSV(c, out float h, out float s, out float v);
        currentHue = h;

        HueSlider.onValueChanged.RemoveListener(OnSliderValueChanged);
        hexInputField.onEndEdit.RemoveListener(OnHexInputEndEdit);

        HueSlider.SetValueWithoutNotify(h);

        GenerateSliderTexture();
        sliderBackground.texture = sliderTexture;

        GenerateColorTexture(h);
        
        UpdateCursorFromHSV(h, s, v);
        UpdateHexInputField(c);

        // The preview first gets c with its own alpha; AfterColorChanged then overwrites it with
        // selectedCol.
        colorPreview.color = c;

        AfterColorChanged();

        HueSlider.onValueChanged.AddListener(OnSliderValueChanged);
        hexInputField.onEndEdit.AddListener(OnHexInputEndEdit);

        if (getSelected)
            SelectMatchingPreset();
    }

    private void UpdateHexInputField(Color color)
    {
        hexInputField.text = "#" + ColorUtility.ToHtmlStringRGB(color);
    }

    /// <summary>
    /// Compares 8-bit RGBA hex strings, so colours that round to the same bytes match. The first
    /// match wins, searched in order: fixed presets, then drainage slots, then customs. Only a
    /// custom match shows the custom options.
    /// </summary>
    private void SelectMatchingPreset()
    {
        customOptions.SetActive(false);
        currentPreset = null;

        ResetAllSprites(presetColorsParent);
        ResetAllSprites(customColorsParent);

        // Alpha is part of the key, so the same RGB at another opacity matches no slot.
        string selectedHex = ColorUtility.ToHtmlStringRGBA(selectedCol);

        foreach (Transform child in presetColorsParent)
        {
            Image img = child.GetComponent<Image>();
            if (ColorUtility.ToHtmlStringRGBA(img.color) == selectedHex)
            {
                img.sprite = selectedIcn;
                currentPreset = img;
                return;
            }
        }

        foreach (Transform child in customColorsParent)
        {
            Image img = child.GetComponent<Image>();
            string name = child.name;
            if (name == "FoulPreset" || name == "StormPreset" || name == "CombinedPreset")
            {
                if (ColorUtility.ToHtmlStringRGBA(img.color) == selectedHex)
                {
                    img.sprite = selectedIcn;
                    currentPreset = img;
                    return;
                }
            }
        }

        foreach (Transform child in customColorsParent)
        {
            if (child.name.StartsWith("Custom"))
            {
                Image img = child.GetComponent<Image>();
                if (ColorUtility.ToHtmlStringRGBA(img.color) == selectedHex)
                {
                    img.sprite = selectedIcn;
                    currentPreset = img;
                    customOptions.SetActive(true);
                    return;
                }
            }
        }
    }
}
