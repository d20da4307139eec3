using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static PanelsScene;

/// <summary>
/// The floating text style editor (TextEditor): one row, 210 x 24 — size down / size field / size up, the
/// bold, italic, underline and highlight options (each a TMP label inside a Button, as SetOption reads
/// them), the text colour swatch, the highlight colour swatch (shown while highlight is on), revert and
/// close. The arrows above and below point at the label being edited. The script's holder stays active;
/// its Start hides the panel and the picker. globalSettings is the scene's GlobalTextSettings.
/// </summary>
public static class PanelsText
{
    public static TextEditor Build(SceneBuilder.SceneContext s, GameObject holder, ColorSelector picker, GlobalTextSettings global)
    {
        var te = s.Add<TextEditor>(holder);
        te.globalSettings = global;
        Kit.Set(te, "colorPicker", picker);

        var panel = Panel("editorPanel", holder.transform);
        Home(panel, 1590f, 722f, 210f, 24f);
        te.editorPanel = panel;
        var t = panel.transform;

        Btn("DecreaseSizeButton", t, "-", 4, 4, 14, 16, te, "DecreaseSize");
        var size = Field("textSizeInput", t, "px", 19, 4, 34, 16, "12px");
        size.onEndEdit.AddPersistentListener(te, "OnSizeTextInputDone");
        Kit.Set(te, "textSizeInput", size);
        Btn("IncreaseSizeButton", t, "+", 54, 4, 14, 16, te, "IncreaseSize");

        Kit.Set(te, "boldOption", Option(t, "Bold", "boldOption", "B", 72, te, "BoldClick"));
        Kit.Set(te, "italicOption", Option(t, "Italic", "italicOption", "I", 89, te, "ItalicClick"));
        Kit.Set(te, "underlineOption", Option(t, "Underline", "underlineOption", "U", 106, te, "UnderlineClick"));
        Kit.Set(te, "highlightOption", Option(t, "Highlight", "highlightOption", "H", 123, te, "HighlightClick"));

        var textColor = Btn("TextColorButton", t, null, 144, 4, 16, 16, te, "TextColorClick");
        var textPreview = Kit.Image("textColorPreview", textColor.transform);
        Kit.Place(textPreview.gameObject, 0.5f, 0.5f, 0, 0, 12, 12);
        textPreview.color = Color.black;
        Kit.Set(te, "textColorPreview", textPreview);

        var highlightPanel = Group("highlightColorPanel", t, 162, 4, 16, 16);
        var highlightColor = Btn("HighlightColorButton", highlightPanel.transform, null, 0, 0, 16, 16, te, "HighlightColorClick");
        var highlightPreview = Kit.Image("highlightColorPreview", highlightColor.transform);
        Kit.Place(highlightPreview.gameObject, 0.5f, 0.5f, 0, 0, 12, 12);
        highlightPreview.color = Color.yellow;
        highlightPanel.SetActive(false);
        Kit.Set(te, "highlightColorPanel", highlightPanel);
        Kit.Set(te, "highlightColorPreview", highlightPreview);

        Btn("RevertColorButton", t, "R", 180, 4, 12, 16, te, "RevertColor");
        Btn("CloseButton", t, "x", 194, 4, 12, 16, te, "OnDeselect");

        // Arrows on the top and bottom edges; SendInputField shows the one facing the label.
        Arrow(te, t, top: true);
        Arrow(te, t, top: false);

        PanelsInspectorNone.On(holder, "currentInputField");
        return te;
    }

    static TextMeshProUGUI Option(Transform parent, string name, string field, string text, float x, TextEditor te, string method)
    {
        var b = Btn(name + "Button", parent, null, x, 4, 16, 16, te, method);
        var label = Kit.Text(field, b.transform, text);
        Kit.Stretch(label.gameObject);
        label.fontSize = 10f;
        label.color = Color.black;
        label.alignment = TextAlignmentOptions.Center;
        return label;
    }

    static void Arrow(TextEditor te, Transform panel, bool top)
    {
        string side = top ? "top" : "bottom";
        var indicator = Kit.Obj(side + "ArrowIndicator", panel);
        var rt = (RectTransform)indicator.transform;
        rt.anchorMin = new Vector2(0f, top ? 1f : 0f);
        rt.anchorMax = new Vector2(1f, top ? 1f : 0f);
        rt.pivot = new Vector2(0.5f, top ? 0f : 1f);
        rt.sizeDelta = new Vector2(0f, 6f);
        rt.anchoredPosition = Vector2.zero;
        var container = Kit.Obj(side + "ArrowContainer", indicator.transform);
        Kit.Stretch(container);
        var arrow = Kit.Image(side + "ArrowRect", container.transform);
        arrow.sprite = Kit.Sprite(top ? "ArrowUp" : "ArrowDown");
        arrow.color = PanelColor;
        Kit.Place(arrow.gameObject, 0.5f, 0.5f, 0, 0, 10, 6);
        indicator.SetActive(false);
        if (top)
        {
            te.topArrowIndicator = indicator;
            te.topArrowContainer = (RectTransform)container.transform;
            te.topArrowRect = arrow.rectTransform;
        }
        else
        {
            te.bottomArrowIndicator = indicator;
            te.bottomArrowContainer = (RectTransform)container.transform;
            te.bottomArrowRect = arrow.rectTransform;
        }
    }
}
