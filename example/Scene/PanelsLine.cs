using System.Linq;
using Nobi.UiRoundedCorners;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static PanelsScene;

/// <summary>
/// The pipe properties panel (LinePropertiesManager), 320 wide and 160 high (230 with the advanced
/// options: the heights the script sets; centre pivot, rows anchored to the top edge): size / material /
/// length of the pipe reference; colour, then the line type dropdown and line preview (the drains group's
/// LineTypeScript, moved in here); reverse / arrows on-off / add label / delete; the "more options"
/// CustomToggle and the advanced options (thickness, pipe count, arrow style, arrow count, arrow size),
/// whose steppers and fields the script hooks itself. Also the line label prefab (DefectPrefab) the
/// panel places on a pipe.
/// </summary>
public static class PanelsLine
{
    public static LinePropertiesManager Build(SceneBuilder.SceneContext s, GameObject holder, ColorSelector picker)
    {
        var lpm = s.Add<LinePropertiesManager>(holder);
        lpm.colorSelector = picker;

        var ui = Panel("LineProperiesUI", holder.transform);
        Home(ui, 1650f, 590f, 320f, 160f);
        lpm.LineProperiesUI = ui;
        var t = ui.transform;

        Label("Title", t, "Pipe Properties", 6, 3, 200, 14, 11f);
        Btn("CloseButton", t, "x", 300, 2, 16, 16, lpm, "CloseLineProperties");
        // The text editor styles the pipe's reference (the panel makes it the editor's current field).
        Btn("TextStyleButton", t, "Aa", 280, 2, 18, 16, s.Scripts.OfType<TextEditor>().First(), "ToggleTextEditor");

        // Pipe reference: size, material, length.
        lpm.SizeField = Field("SizeField", t, "Size", 6, 22, 100, 16);
        lpm.MaterialField = Field("MaterialField", t, "Material", 110, 22, 100, 16);
        lpm.LengthField = Field("LengthField", t, "Length", 214, 22, 100, 16);

        // Colour; the line type dropdown and preview (the drains group's LineTypeScript) follow it.
        lpm.LineColorButton = Btn("LineColorButton", t, null, 6, 47, 30, 24, lpm, "ChangeLineColor");
        ((Image)lpm.LineColorButton.targetGraphic).color = Color.black;

        // Actions.
        Btn("ReverseButton", t, "Reverse", 6, 80, 74, 16, lpm, "ChangeLineDirection");
        var arrows = Btn("ArrowToggleButton", t, null, 84, 80, 74, 16, lpm, "ToggleArrows");
        var arrowIcon = Kit.Image("arrowIcon", arrows.transform);
        arrowIcon.sprite = Kit.Sprite("hideArrowIcon");
        arrowIcon.color = Color.black;
        Kit.Place(arrowIcon.gameObject, 0.5f, 0.5f, 0, 0, 12, 12);
        lpm.arrowIcon = arrowIcon;
        Btn("AddLabelButton", t, "Add Label", 162, 80, 74, 16, lpm, "AddLineDefect");
        Btn("DeleteButton", t, "Delete", 240, 80, 74, 16, lpm, "DeleteLine");

        // More options.
        var more = Tog<CustomToggle>("moreAdvancedOptionsToggle", t, 6, 138, 308, 16);
        var moreLabel = Kit.Text("Label", more.transform, "More options");
        Kit.Stretch(moreLabel.gameObject);
        moreLabel.rectTransform.offsetMin = new Vector2(6f, 0f);
        moreLabel.fontSize = 9f; moreLabel.color = Color.black; moreLabel.alignment = TextAlignmentOptions.Left;
        more.gameObject.AddComponent<ImageWithIndependentRoundedCorners>().r = new Vector4(5, 5, 5, 5);
        more.onValueChanged.AddPersistentListener(lpm, "toggleAdvancedOptions");
        lpm.moreAdvancedOptionsToggle = more;

        var adv = Group("advancedOptionsContainer", t, 6, 160, 308, 66);
        lpm.advancedOptionsContainer = (RectTransform)adv.transform;
        var a = adv.transform;
        Label("ThicknessLabel", a, "Thickness", 0, 0, 50, 16, 9f);
        lpm.thicknessDownButton = Btn("thicknessDownButton", a, "-", 52, 0, 14, 16);
        lpm.thicknessInput = Field("thicknessInput", a, "1", 67, 0, 34, 16, "1");
        lpm.thicknessUpButton = Btn("thicknessUpButton", a, "+", 102, 0, 14, 16);
        Label("LineCountLabel", a, "Pipes", 162, 0, 36, 16, 9f);
        lpm.lineCountDownButton = Btn("lineCountDownButton", a, "-", 200, 0, 14, 16);
        lpm.lineCountInput = Field("lineCountInput", a, "1", 215, 0, 34, 16, "1");
        lpm.lineCountUpButton = Btn("lineCountUpButton", a, "+", 250, 0, 14, 16);

        Label("ArrowStyleLabel", a, "Arrow", 0, 22, 50, 16, 9f);
        lpm.arrowCycle_L = Btn("arrowCycle_L", a, "<", 52, 22, 14, 16);
        var styleBox = Kit.Image("ArrowStyleBox", a);
        styleBox.color = Color.white;
        TL(styleBox.gameObject, 67, 22, 34, 16);
        var styleIcon = Kit.Image("arrowStyleIcon", styleBox.transform);
        styleIcon.sprite = Kit.Sprite("defaultArrow");
        styleIcon.color = Color.black;
        Kit.Place(styleIcon.gameObject, 0.5f, 0.5f, 0, 0, 12, 12);
        lpm.arrowStyleIcon = styleIcon;
        lpm.arrowCycle_R = Btn("arrowCycle_R", a, ">", 102, 22, 14, 16);
        Label("ArrowCountLabel", a, "Count", 162, 22, 36, 16, 9f);
        lpm.arrowCountDownButton = Btn("arrowCountDownButton", a, "-", 200, 22, 14, 16);
        lpm.arrowCountInput = Field("arrowCountInput", a, "1", 215, 22, 34, 16, "1");
        lpm.arrowCountUpButton = Btn("arrowCountUpButton", a, "+", 250, 22, 14, 16);

        Label("ArrowSizeLabel", a, "Arrow size", 0, 44, 50, 16, 9f);
        lpm.arrowSizeDownButton = Btn("arrowSizeDownButton", a, "-", 52, 44, 14, 16);
        lpm.arrowSizeInput = Field("arrowSizeInput", a, "7.5", 67, 44, 34, 16, "7.5");
        lpm.arrowSizeUpButton = Btn("arrowSizeUpButton", a, "+", 102, 44, 14, 16);
        adv.SetActive(false);

        AdoptLineType(lpm, t);

        lpm.DefectPrefab = BuildDefectPrefab(s);
        PanelsInspectorNone.On(holder, "CurrentOverlay", "CurrentRefSegment", "currentLC", "CurrentDefect");
        return lpm;
    }

    /// <summary>
    /// The line type dropdown and line preview (LineTypeScript) are built by the drains group
    /// (DrainsScene.LineTypeDropdown, inactive, 220 x 30 with the preview 50 px right of it): they are
    /// moved into this panel's second row, sized to 200 wide, drawn last so the open list covers the rows
    /// below, and activated.
    /// </summary>
    static void AdoptLineType(LinePropertiesManager lpm, Transform panel)
    {
        var go = DrainsScene.LineTypeDropdown;
        if (go == null) return;
        go.transform.SetParent(panel, false);
        TL(go, 42, 40, 200, 30);
        go.transform.SetAsLastSibling();
        go.SetActive(true);
        var lts = go.GetComponent<LineTypeScript>();
        lts.Linepropertiesmanager = lpm;
        if (lts.ArrowPreviewRect != null) lpm.arrowPreview = lts.ArrowPreviewRect.gameObject;
    }

    /// <summary>
    /// The line label placed on a pipe (world space, under DrainageTool.DefectParent): the anchor dot on
    /// the pipe with the leader line, and the text box (tag "DefectLabel", a direct child) that MoveObject
    /// drags within its Area.
    /// </summary>
    static GameObject BuildDefectPrefab(SceneBuilder.SceneContext s)
    {
        var root = Kit.Prefab("LineLabel", typeof(Image));
        root.tag = "LineLabel";
        Kit.Place(root, 0.5f, 0.5f, 0, 0, 8, 8);
        var dot = root.GetComponent<Image>();
        dot.sprite = Kit.Sprite("LabelAnchor");
        dot.color = Color.black;
        dot.raycastTarget = true;
        var label = s.Add<DefectScript>(root);
        label.code = "";
        var lr = root.AddComponent<LineRenderer>();
        lr.positionCount = 2;
        lr.startWidth = lr.endWidth = 1f;
        lr.startColor = lr.endColor = Color.black;
        label.LR = lr;
        Trigger(root, EventTriggerType.PointerEnter, label, "DefectSelect");
        Trigger(root, EventTriggerType.PointerExit, label, "DefectDeselect");
        Trigger(root, EventTriggerType.BeginDrag, label, "Drag");
        Trigger(root, EventTriggerType.EndDrag, label, "Drop");

        var area = Kit.Obj("Area", root.transform);
        Kit.Place(area, 0.5f, 0.5f, 0, 0, 240, 240);

        var box = Kit.Input("Textbox", root.transform, "");
        box.tag = "DefectLabel";
        Kit.Place(box.gameObject, 0.5f, 0.5f, 0, 30, 60, 16);
        var boxImg = (Image)box.targetGraphic;
        boxImg.color = new Color(1f, 1f, 1f, 0f);
        var fill = Kit.Image("TextBoxFill", box.transform);
        fill.color = new Color(1f, 1f, 0f, 0f);
        Kit.Stretch(fill.gameObject);
        fill.transform.SetSiblingIndex(0);
        foreach (Transform c in box.textViewport)
        {
            Kit.Stretch(c.gameObject);
            var tmp = c.GetComponent<TextMeshProUGUI>();
            tmp.fontSize = 12f;
            tmp.color = Color.black;
            tmp.alignment = TextAlignmentOptions.Center;
        }
        ((TextMeshProUGUI)box.placeholder).text = "Label";
        ((TextMeshProUGUI)box.placeholder).color = new Color(0.5f, 0.5f, 0.5f, 1f);
        box.onSelect.AddPersistentListener(label, "OnInputSelect");
        box.onEndEdit.AddPersistentListener(label, "OnInputEndEdit");
        var move = s.Add<MoveObject>(box.gameObject);
        move.Area = area;
        Trigger(box.gameObject, EventTriggerType.PointerDown, move, "potentialDrag");
        Trigger(box.gameObject, EventTriggerType.BeginDrag, move, "Drag", true);
        Trigger(box.gameObject, EventTriggerType.EndDrag, move, "Drop");

        label.Textbox = box.gameObject;
        label.InputField = box;
        label.TextBoxFill = fill.gameObject;
        label.moveObjectScript = move;
        return root;
    }
}
