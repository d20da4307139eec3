using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The panels group of the scene: the chamber and pipe property panels, the colour picker, the text
/// editor and its global defaults, the shape/plot/line style editor, the plot lock option and the sorting
/// manager. Their home is the right side of the screen (x 1480..1920, y 60..1000). The property panels,
/// the picker and the editors open on demand beside what is selected: they start active, as their
/// scripts' Start implies (ChamberPropertiesManager, LinePropertiesManager, TextEditor and
/// ShapeEditorScript hide them there, and Toolbar.Start closes them through InterfaceManager.ExitMenu),
/// so nothing of the group is shown after the first frame; their sub-panels and lists start inactive.
/// </summary>
public static class PanelsScene
{
    public static void Build(SceneBuilder.SceneContext s)
    {
        // Each script sits on its own holder, stretched over the canvas (no graphic, so no raycast
        // target), so the panels under it are placed in screen terms.
        var picker = PanelsPicker.Build(s, s.UI);
        var global = s.Add<GlobalTextSettings>(Holder("GlobalTextSettings", s.UI));
        PanelsText.Build(s, Holder("TextEditor", s.UI), picker, global);
        PanelsChamber.Build(s, Holder("ChamberPropertiesManager", s.UI), picker);
        PanelsLine.Build(s, Holder("LinePropertiesManager", s.UI), picker);
        PanelsShape.Build(s, s.UI, picker);
        s.Add<SortingManager>(Holder("SortingManager", s.UI));

        // The picker opens beside the panel that asks for it; it is drawn over the group's panels. (Its
        // Start waits for its first opening anyway: on the first frame Toolbar.Start -> InterfaceManager.
        // ExitMenu closes the editors, and they hide the picker before its Start has run.)
        picker.transform.SetAsLastSibling();
    }

    // ------------------------------------------------------------------ helpers for the group's files

    public static readonly Color PanelColor = new Color(0.97f, 0.97f, 0.97f, 1f);
    public static readonly Color RowColor = new Color(0.92f, 0.92f, 0.92f, 1f);

    /// <summary>An object stretched over its parent with no graphic: holds a script and its panels.</summary>
    public static GameObject Holder(string name, Transform parent)
    {
        var go = Kit.Obj(name, parent);
        Kit.Stretch(go);
        return go;
    }

    /// <summary>Places a panel by its centre in screen pixels (the overlay canvas is 1920 x 1080, centre anchored).</summary>
    public static RectTransform Home(GameObject go, float cx, float cy, float w, float h)
        => Kit.Place(go, 0.5f, 0.5f, cx - 960f, cy - 540f, w, h);

    /// <summary>Places a rect by its top-left corner, x right and y down from the parent's top-left corner.</summary>
    public static RectTransform TL(GameObject go, float x, float y, float w, float h)
        => Kit.Place(go, 0f, 1f, x, -y, w, h);

    /// <summary>Like TL, but the pivot is the centre (for rects the code reads as centre-pivoted).</summary>
    public static RectTransform TLCentred(GameObject go, float x, float y, float w, float h)
    {
        var rt = TL(go, x, y, w, h);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = new Vector2(x + w / 2f, -y - h / 2f);
        return rt;
    }

    /// <summary>A panel: an opaque image that takes the pointer, so clicks on it do not reach the drawing.</summary>
    public static GameObject Panel(string name, Transform parent, Color? color = null)
    {
        var img = Kit.Image(name, parent, true);
        img.color = color ?? PanelColor;
        return img.gameObject;
    }

    /// <summary>A plain rect (no graphic) placed top-left.</summary>
    public static GameObject Group(string name, Transform parent, float x, float y, float w, float h)
    {
        var go = Kit.Obj(name, parent);
        TL(go, x, y, w, h);
        return go;
    }

    public static TextMeshProUGUI Label(string name, Transform parent, string text, float x, float y, float w, float h, float size = 10f)
    {
        var t = Kit.Text(name, parent, text);
        t.fontSize = size;
        t.color = Color.black;
        t.alignment = TextAlignmentOptions.Left;
        TL(t.gameObject, x, y, w, h);
        return t;
    }

    public static Image Icon(string name, Transform parent, string sprite, float x, float y, float w, float h)
    {
        var img = Kit.Image(name, parent);
        if (sprite != null) img.sprite = Kit.Sprite(sprite);
        TL(img.gameObject, x, y, w, h);
        return img;
    }

    /// <summary>A button placed top-left; its label ("Text") fills it. Wired to target.method (with arg) when given.</summary>
    public static Button Btn(string name, Transform parent, string label, float x, float y, float w, float h,
        Object target = null, string method = null, object arg = null, Type type = null)
    {
        var b = Kit.Button(name, parent, label, type);
        TL(b.gameObject, x, y, w, h);
        var text = b.transform.Find("Text");
        if (text != null)
        {
            Kit.Stretch(text.gameObject);
            var tmp = text.GetComponent<TextMeshProUGUI>();
            tmp.fontSize = 9f;
            tmp.color = Color.black;
            tmp.alignment = TextAlignmentOptions.Center;
        }
        if (target != null) On(b, target, method, arg);
        return b;
    }

    public static void On(Button b, Object target, string method, object arg = null)
    {
        if (arg == null) b.onClick.AddPersistentListener(target, method);
        else b.onClick.AddPersistentListener(target, method, arg);
    }

    /// <summary>A TMP input field placed top-left; text and placeholder fill its text area.</summary>
    public static TMP_InputField Field(string name, Transform parent, string placeholder, float x, float y, float w, float h, string text = "")
    {
        var f = Kit.Input(name, parent, text);
        TL(f.gameObject, x, y, w, h);
        ((Image)f.targetGraphic).color = Color.white;
        var area = f.textViewport;
        area.offsetMin = new Vector2(3, 0);
        area.offsetMax = new Vector2(-3, 0);
        foreach (Transform t in area)
        {
            Kit.Stretch(t.gameObject);
            var tmp = t.GetComponent<TextMeshProUGUI>();
            tmp.fontSize = 9f;
            tmp.alignment = TextAlignmentOptions.Left;
        }
        ((TextMeshProUGUI)f.placeholder).text = placeholder;
        ((TextMeshProUGUI)f.placeholder).color = new Color(0.5f, 0.5f, 0.5f, 1f);
        f.textComponent.color = Color.black;
        return f;
    }

    /// <summary>
    /// A toggle placed top-left whose background fills it (the click target); for a CustomToggle the
    /// "Arrow" sits at its right end and "DropDown" (empty, inactive) hangs below it.
    /// </summary>
    public static T Tog<T>(string name, Transform parent, float x, float y, float w, float h, bool isOn = false) where T : Toggle
    {
        var t = (T)Kit.Toggle(name, parent, isOn, typeof(T));
        TL(t.gameObject, x, y, w, h);
        var bg = t.transform.Find("Background");
        Kit.Stretch(bg.gameObject);
        ((Image)t.targetGraphic).color = RowColor;
        var check = bg.Find("Checkmark");
        Kit.Place(check.gameObject, 0f, 0.5f, 2, 0, h - 4, h - 4);
        ((Image)t.graphic).color = new Color(0.16f, 0.46f, 0.84f, 1f);
        var arrow = t.transform.Find("Arrow");
        if (arrow != null)
        {
            var arrowImg = arrow.gameObject.AddComponent<Image>();
            arrowImg.raycastTarget = false;
            arrowImg.sprite = Kit.Sprite("DropDownArrow");
            arrowImg.color = Color.black;
            Kit.Place(arrow.gameObject, 1f, 0.5f, -3, 0, h - 6, h - 6);
            // The dropdown owns no checkmark; the arrow shows its state.
            check.gameObject.SetActive(false);
        }
        var drop = t.transform.Find("DropDown");
        if (drop != null)
        {
            Kit.Place(drop.gameObject, 0f, 0f, 0, 0, w, 0);
            drop.gameObject.SetActive(false);
        }
        return t;
    }

    public static EventTrigger.Entry Trigger(GameObject go, EventTriggerType id, Object target, string method, object arg = null)
    {
        var trigger = go.GetComponent<EventTrigger>() ?? go.AddComponent<EventTrigger>();
        var entry = new EventTrigger.Entry { eventID = id };
        if (arg == null) entry.callback.AddPersistentListener(target, method);
        else entry.callback.AddPersistentListener(target, method, arg);
        trigger.triggers.Add(entry);
        return entry;
    }
}
