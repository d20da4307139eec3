using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static PanelsScene;

/// <summary>
/// The colour picker (ColorSelector): 130 x 182.5, the size its preset/custom modes set. The script is on
/// the panel itself (OpenColorPicker activates it, SelectColor and the owners hide it). From the top: the
/// title and done button, the saturation/value square (an EventTrigger calls the pointer methods), the hue
/// slider over its generated strip, the opacity CustomSlider, the preview / hex field / copy / paste row,
/// the two mode buttons (each with a CustomOutline), then the preset swatches (built-in row, drainage row)
/// or, in custom mode, the slots the script instantiates from blankColPreset and the custom options.
/// </summary>
public static class PanelsPicker
{
    static readonly Color[] Presets =
    {
        Color.black, Color.white, new Color(0.5f, 0.5f, 0.5f, 1f), Color.red, new Color(1f, 0.5f, 0f, 1f),
        Color.yellow, Color.green, Color.cyan, Color.blue, new Color(0.5f, 0f, 0.5f, 1f),
    };

    public static ColorSelector Build(SceneBuilder.SceneContext s, Transform parent)
    {
        var root = Panel("ColorSelector", parent);
        Home(root, 1815f, 900f, 130f, 182.5f);
        var cs = s.Add<ColorSelector>(root);
        var t = root.transform;

        cs.mainText = Label("mainText", t, "Color Selector", 4, 2, 100, 12, 9f);
        Btn("DoneButton", t, "OK", 110, 1, 18, 13, cs, "SelectColor");

        // Saturation (x) and value (y) square: centre-pivoted, as the script reads it.
        var sv = Kit.Add<RawImage>("MainSelector", t);
        sv.raycastTarget = true;
        TLCentred(sv.gameObject, 4, 16, 122, 70);
        cs.MainSelector = sv;
        Trigger(sv.gameObject, EventTriggerType.PointerEnter, cs, "OnPointerEnter");
        Trigger(sv.gameObject, EventTriggerType.PointerExit, cs, "OnPointerExit");
        Trigger(sv.gameObject, EventTriggerType.PointerDown, cs, "OnPointerDown");
        Trigger(sv.gameObject, EventTriggerType.Drag, cs, "OnDrag");
        Trigger(sv.gameObject, EventTriggerType.PointerUp, cs, "OnPointerUp");
        var cursor = Kit.Image("cursorImage", sv.transform);
        cursor.sprite = Kit.Sprite("ColorCursor");
        Kit.Place(cursor.gameObject, 0.5f, 0.5f, 0, 0, 6, 6);
        cs.cursorImage = cursor.rectTransform;

        // Hue slider over the hue strip the script generates.
        var hue = Kit.Slider("HueSlider", t, 0f, 1f, 0f);
        TL(hue.gameObject, 4, 90, 122, 10);
        var strip = Kit.Add<RawImage>("sliderBackground", hue.transform);
        strip.raycastTarget = false;
        Kit.Stretch(strip.gameObject);
        strip.transform.SetSiblingIndex(1);
        hue.fillRect.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
        SizeSliderParts(hue);
        cs.HueSlider = hue;
        cs.sliderBackground = strip;

        // Opacity: a CustomSlider showing a percentage in its input field.
        var opacity = (CustomSlider)Kit.Slider("OpacitySlider", t, 0f, 1f, 1f, typeof(CustomSlider));
        TL(opacity.gameObject, 4, 104, 88, 10);
        Kit.Set(opacity, "interval", 0.01f);
        Kit.Set(opacity, "decimalPlaces", 2);
        Kit.Set(opacity, "displayPercentage", true);
        var opacityField = opacity.GetComponentInChildren<TMP_InputField>(true);
        var ofr = Kit.Place(opacityField.gameObject, 1f, 0.5f, 4, 0, 30, 12);
        ofr.pivot = new Vector2(0f, 0.5f);
        foreach (Transform c in opacityField.textViewport) { Kit.Stretch(c.gameObject); c.GetComponent<TextMeshProUGUI>().fontSize = 8f; }
        var gradient = Kit.Image("OpacityGradient", opacity.transform);
        gradient.sprite = Kit.Sprite("OpacityGradient");
        Kit.Stretch(gradient.gameObject);
        gradient.transform.SetSiblingIndex(1);
        opacity.fillRect.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
        SizeSliderParts(opacity);
        cs.OpacitySlider = opacity;
        cs.OpacityGradient = gradient;

        // Preview, hex code, copy and paste.
        cs.colorPreview = Icon("colorPreview", t, null, 4, 118, 14, 14);
        cs.hexInputField = Field("hexInputField", t, "#000000", 20, 118, 56, 14);
        Btn("CopyHexButton", t, "Copy", 78, 118, 24, 14, cs, "CopyHexCode");
        Btn("PasteHexButton", t, "Paste", 103, 118, 23, 14, cs, "PasteHexCode");

        // Mode buttons; preset mode is the one shown at first.
        var presetBtn = Btn("presetModeBttn", t, "Presets", 4, 136, 60, 12, cs, "presetModeSelect");
        presetBtn.gameObject.AddComponent<CustomOutline>().enabled = true;
        presetBtn.interactable = false;
        var customBtn = Btn("customModeBttn", t, "Custom", 66, 136, 60, 12, cs, "CustomModeSelect");
        customBtn.gameObject.AddComponent<CustomOutline>().enabled = false;
        cs.presetModeBttn = presetBtn;
        cs.customModeBttn = customBtn;

        // Preset mode: built-in swatches, then the drainage colours.
        var presetUI = Group("presetModeUI", t, 4, 151, 122, 28);
        cs.presetModeUI = presetUI;
        var presets = Group("presetColorsParent", presetUI.transform, 0, 0, 122, 11);
        cs.presetColorsParent = presets.transform;
        for (int i = 0; i < Presets.Length; i++)
        {
            var swatch = Btn("Preset" + (i + 1), presets.transform, null, i * 12.2f, 0, 11, 11);
            var img = (Image)swatch.targetGraphic;
            img.color = Presets[i];
            img.sprite = Kit.Sprite("defaultIcn");
            On(swatch, cs, "SetColourFromImage", img);
        }
        var drainage = Group("DrainageColors", presetUI.transform, 0, 14, 122, 13);
        cs.FoulColor = DrainageSwatch(drainage.transform, "FoulColor", "Foul", 0, cs);
        cs.StormColor = DrainageSwatch(drainage.transform, "StormColor", "Storm", 41, cs);
        cs.CombinedColor = DrainageSwatch(drainage.transform, "CombinedColor", "Comb.", 82, cs);

        // Custom mode: the drainage, custom and blank slots the script instantiates, and their options.
        var customUI = Group("customModeUI", t, 4, 151, 122, 28);
        cs.customModeUI = customUI;
        var slots = Group("customColorsParent", customUI.transform, 0, 0, 122, 11);
        var grid = slots.AddComponent<GridLayoutGroup>();
        grid.cellSize = new Vector2(11, 11);
        grid.spacing = new Vector2(1.2f, 1.2f);
        cs.customColorsParent = slots.transform;
        var options = Group("customOptions", customUI.transform, 0, 15, 60, 12);
        Btn("DeletePresetButton", options.transform, "Delete", 0, 0, 60, 12, cs, "DeleteCurrentPreset");
        options.SetActive(false);
        cs.customOptions = options;
        Btn("ClearPresetsButton", customUI.transform, "Clear all", 62, 15, 60, 12, cs, "ClearAllCustomPresets");
        customUI.SetActive(false);

        // A slot: Image + Button (the script replaces its onClick).
        var blank = Kit.Prefab("Blank_Color_Preset", typeof(Image), typeof(Button));
        Kit.Place(blank, 0f, 1f, 0, 0, 11, 11);
        var blankImg = blank.GetComponent<Image>();
        blankImg.sprite = Kit.Sprite("addIcn");
        blank.GetComponent<Button>().targetGraphic = blankImg;
        cs.blankColPreset = blank;

        // Run-time state, None in the scene.
        PanelsInspectorNone.On(root, "currentPreset", "currentInputField", "currentTarget");
        return cs;
    }

    /// <summary>A thin handle spanning the slider's height, and a fill that follows the value only.</summary>
    static void SizeSliderParts(Slider slider)
    {
        slider.handleRect.sizeDelta = new Vector2(4f, 0f);
        slider.fillRect.sizeDelta = Vector2.zero;
        slider.handleRect.GetComponent<Image>().color = new Color(0.2f, 0.2f, 0.2f, 1f);
    }

    static Image DrainageSwatch(Transform parent, string name, string label, float x, ColorSelector cs)
    {
        var b = Btn(name, parent, null, x, 0, 13, 13);
        var img = (Image)b.targetGraphic;
        img.sprite = Kit.Sprite("defaultIcn");
        On(b, cs, "SetColourFromImage", img);
        Label(name + "Label", parent, label, x + 15, 0, 25, 13, 8f);
        return img;
    }
}
