using System.Linq;
using SaveBuildManagerNamespace;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The drawing part of the workspace template: the drainage prefabs (chamber, Aco, pipe with its
/// arrows, overlays and reference label, blind point, ghost chamber, ghost line and flow arrow) and
/// the drainage tools' references. Dots, lines and labels sit on the pen canvas, lines under the
/// dots, so the pointer stays on the canvas over them and chambers take clicks before pipes.
/// Chambers and the ghost are scaled 0.1: sizes in mm become local units of mm / 1000 * 14.4 / 0.1.
/// </summary>
public static class DrawingScene
{
    const float ChamberScale = 0.1f;

    public static void Build(SceneBuilder.SceneContext s, GameObject workspace)
    {
        foreach (var f in new[]
        {
            "DrainageTool.currentNode", "DrainageTool.previousNode", "DrainageTool.branchedNode", "DrainageTool.CurrentLine",
            "DrainageTool.TempLineController", "DrainageTool.CoreLine", "DrainageTool.FocusedOverlay",
            "lineController.runContainer", "lineController.selecteddot", "lineController.OldDot", "lineController.DestroyedDot",
            "lineController.dot1", "lineController.dot2", "lineController.lastdotbutton",
            "OverlayLine.lineobj", "OverlayLine.blindPoint_", "OverlayLine.BindedRef", "OverlayLine.Line", "OverlayLine.OverlayBttn",
            "ChamberProperties.line", "PropertiesScript.cmproperties",
        })
            Kit.Runtime.Add(f);

        var tool = workspace.GetComponent<DrainageTool>();
        var pen = workspace.GetComponentInChildren<PenCanvas>(true).transform;
        foreach (var parent in new[] { tool.lineparent, tool.dotparent, tool.DefectParent })
            parent.SetParent(pen, false);

        var chamber = Kit.Prefab("Chamber");
        var cp = BuildChamber(s, chamber, "Chamber", chamber.GetComponent<RectTransform>());
        ChamberEvents(cp);
        // The chamber's selection box is its transform box: the frame under the scale and rotate pads.
        var box = PlotsScene.TransformBox(s, chamber, TransformBoxHandler.ObjectType.Chamber);
        cp.selectedBox.SetParent(box.transform, false);
        cp.selectedBox.SetAsFirstSibling();
        cp.selectedBox = (RectTransform)box.transform;
        var aco = BuildAco(s);
        var blindPoint = Kit.Prefab("BlindPoint", typeof(Image));
        Kit.Place(blindPoint, 0.5f, 0.5f, 0, 0, 5, 5);
        var bp = blindPoint.GetComponent<Image>();
        bp.raycastTarget = false;
        bp.color = new Color(0.85f, 0.1f, 0.1f, 0.9f);
        bp.sprite = Kit.Sprite("BlindPoint");

        Kit.Set(tool, "ChamberPrefab", chamber);
        Kit.Set(tool, "AcoPrefab", aco);
        var line = BuildLine(s, BuildOverlay(s, blindPoint));
        Kit.Set(tool, "lineprefab", line);
        // Opening a drawing and undo rebuild pipes from the same prefab.
        s.Scripts.OfType<SaveBuildManager>().First().LinePrefab = line;

        var feature = workspace.GetComponent<DrainageFeature>();
        feature.AcoPrefab = aco;
        feature.DrainsParent = tool.dotparent;

        var preview = workspace.GetComponent<DrainagePreviewHandler>();
        var ghost = Kit.Prefab("GhostChamber", typeof(Image));
        ghost.transform.localScale = Vector3.one * ChamberScale;
        ghost.GetComponent<Image>().raycastTarget = false;
        preview.ghostPrefab = ghost;
        var ghostLine = Kit.Obj("GhostLine", workspace.transform).AddComponent<LineRenderer>();
        ghostLine.useWorldSpace = true;
        preview.ghostLine = ghostLine;
        preview.defaultLine = Kit.Material("DefaultLine");
        preview.dashedLine = Kit.Material("DashedLine");
        preview.dottedLine = Kit.Material("DottedLine");
        preview.hybridLine = Kit.Material("HybridLine");
        var arrow = Kit.Prefab("FlowArrow", typeof(Image));
        Kit.Place(arrow, 0.5f, 0.5f, 0, 0, 6, 6);
        arrow.GetComponent<Image>().sprite = Kit.Sprite("FlowArrow");
        arrow.GetComponent<Image>().raycastTarget = false;
        preview.arrowPrefab = arrow;
    }

    // ------------------------------------------------------------------ chamber
    /// <summary>
    /// A chamber: the root carries ChamberProperties, its colour Button and the EventTrigger for
    /// hover, select and drag (events go to target); the image and the outline renderer stretch
    /// over it (the outline's own click selects too), the centre node, the two attach points on
    /// the left and right edges, the selection box, and the reference / invert level label
    /// (PropertiesScript) above it.
    /// </summary>
    static ChamberProperties BuildChamber(SceneBuilder.SceneContext s, GameObject go, string tag, RectTransform rt)
    {
        go.tag = tag;
        rt.localScale = Vector3.one * ChamberScale;
        rt.sizeDelta = new Vector2(86.4f, 86.4f);
        var cp = s.Add<ChamberProperties>(go);
        cp.code = cp.linecode = cp.blindlinecode = "";   // serialized strings are never null

        var image = Kit.Image("Image", go.transform, true);
        Kit.Stretch(image.gameObject);
        var outline = Kit.Add<ShapeOutline>("Outline", go.transform);
        Kit.Stretch(outline.gameObject);
        outline.OutlineColor = Color.white;
        outline.ClickInsideFill = true; // off only during Edit Connections (ChamberPropertiesManager)
        outline.OnClick.AddPersistentListener(cp, "ChamberSelect");
        outline.gameObject.SetActive(false);

        var button = go.AddComponent<Button>();
        button.targetGraphic = image;
        cp.ChamberSelectedColor = new Color32(0, 150, 255, 255);
        var colors = button.colors;
        colors.highlightedColor = colors.pressedColor = colors.selectedColor = cp.ChamberSelectedColor;
        button.colors = colors;
        cp.chamberButton = button;
        cp.ChamberImage = image;
        cp.shapeRenderer = outline;

        cp.node = Kit.Image("Node", go.transform);
        Kit.Place(cp.node.gameObject, 0.5f, 0.5f, 0, 0, 20, 20);
        cp.node.enabled = false;
        cp.AttachPointA = AttachPoint("AttachPointA", go.transform, 0f);
        cp.AttachPointB = AttachPoint("AttachPointB", go.transform, 1f);

        var box = Kit.Image("SelectedBox", go.transform);
        Kit.Stretch(box.gameObject).sizeDelta = new Vector2(20, 20);
        box.sprite = Kit.Sprite("SelectionBox");
        cp.selectedBox = box.rectTransform;

        BuildChamberLabel(s, cp);
        return cp;
    }

    static GameObject AttachPoint(string name, Transform parent, float x)
    {
        var img = Kit.Image(name, parent);
        Kit.Place(img.gameObject, x, 0.5f, 0, 0, 10, 10);
        img.enabled = false;
        return img.gameObject;
    }

    /// <summary>
    /// The chamber's label: ReferenceText (PropertiesScript) above the chamber with its highlight
    /// (Selected), its borders, and the Ref and IL fields one row apart in a Fields row (tagged
    /// ChamberText: the text editor finds the script two parents up).
    /// </summary>
    static void BuildChamberLabel(SceneBuilder.SceneContext s, ChamberProperties cp)
    {
        var label = Kit.Obj("ReferenceText", cp.transform);
        Kit.Place(label, 0.5f, 1f, 0, 10, 120, 30).pivot = new Vector2(0.5f, 0f);
        var ps = s.Add<PropertiesScript>(label);
        ps.cmproperties = cp;

        var selected = Kit.Image("Selected", label.transform);
        Kit.Stretch(selected.gameObject);
        selected.color = new Color(1f, 1f, 0.6f, 0.8f);
        var borders = Kit.Image("Borders", label.transform);
        Kit.Stretch(borders.gameObject);
        borders.sprite = Kit.Sprite("LabelBorders");
        borders.gameObject.SetActive(false);

        var fields = Kit.Obj("Fields", label.transform);
        Kit.Stretch(fields);
        var refField = Kit.Input("RefInputField", fields.transform);
        var ilField = Kit.Input("ILInputField", fields.transform);
        foreach (var f in new[] { refField, ilField })
        {
            // A row as wide as the label (PropertiesScript sizes the label, the rows their heights);
            // text at the global 12px, kept at ten times the shown size.
            var rt = Kit.Place(f.gameObject, 0.5f, 1f, 0, 0, 0, 144);
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = Vector2.one;
            f.textComponent.fontSize = ((TMP_Text)f.placeholder).fontSize = 120;
            f.textComponent.color = Color.black;
            f.tag = "ChamberText";
            // The rows take the label's drag too (the field keeps its own text drag).
            var drag = f.gameObject.AddComponent<EventTrigger>();
            AddEntry(drag, EventTriggerType.PointerDown, ps, "PotentialDragEvent");
            AddEntry(drag, EventTriggerType.BeginDrag, ps, "Drag");
            AddEntry(drag, EventTriggerType.EndDrag, ps, "Drop");
        }
        ps.RefInputField = refField;
        ps.ILInputField = ilField;
        ps.Selected = selected.gameObject;

        cp.ReferenceText = label;
        cp.Borders = borders.gameObject;
        cp.TextSelected = selected.gameObject;
        cp.textProperties = ps;
        cp.ReferenceInputField = refField;
        cp.ILInputField = ilField;

        var trigger = label.AddComponent<EventTrigger>();
        AddEntry(trigger, EventTriggerType.BeginDrag, ps, "Drag");
        AddEntry(trigger, EventTriggerType.EndDrag, ps, "Drop");
        AddEntry(trigger, EventTriggerType.PointerEnter, ps, "Hover");
        AddEntry(trigger, EventTriggerType.PointerExit, ps, "ExitHover");
        AddEntry(trigger, EventTriggerType.PointerClick, ps, "BoxClick");
    }

    static void ChamberEvents(ChamberProperties cp)
    {
        var trigger = cp.gameObject.AddComponent<EventTrigger>();
        AddEntry(trigger, EventTriggerType.PointerEnter, cp, "ChamberHover");
        AddEntry(trigger, EventTriggerType.PointerExit, cp, "ChamberHoverExit");
        AddEntry(trigger, EventTriggerType.PointerClick, cp, "ChamberSelect");
        AddEntry(trigger, EventTriggerType.BeginDrag, cp, "Drag");
        AddEntry(trigger, EventTriggerType.EndDrag, cp, "Drop");
        cp.eventTrigger = trigger;
    }

    // ------------------------------------------------------------------ Aco
    /// <summary>
    /// The Aco channel: the root (unscaled: its size is set in mm / 1000 * 14.4) is the dark
    /// sliced channel graphic with its Button and AcoScript; the outfall Point is a chamber
    /// (tag Aco, inactive until placed) moving inside PointArea, with hover and drag going to the
    /// AcoScript; the transform box shows while selected.
    /// </summary>
    static GameObject BuildAco(SceneBuilder.SceneContext s)
    {
        var go = Kit.Prefab("Aco", typeof(Image));
        go.tag = "Aco";
        Kit.Place(go, 0.5f, 0.5f, 0, 0, 14.4f, 2.88f);
        var graphic = go.GetComponent<Image>();
        graphic.raycastTarget = true;
        graphic.sprite = Kit.Sprite("Aco");
        graphic.type = Image.Type.Sliced;
        graphic.color = new Color32(0x2B, 0x2B, 0x2B, 0xFF);
        go.AddComponent<Button>().targetGraphic = graphic;
        var aco = s.Add<AcoScript>(go);
        aco.graphic = graphic;

        var area = Kit.Obj("PointArea", go.transform);
        Kit.Stretch(area);
        aco.PointArea = area;
        var box = Kit.Image("TransformBox", go.transform);
        Kit.Stretch(box.gameObject).sizeDelta = new Vector2(2, 2);
        box.sprite = Kit.Sprite("SelectionBox");
        box.gameObject.SetActive(false);
        aco.transformBox = box.gameObject;

        var point = Kit.Obj("Point", go.transform);
        var cp = BuildChamber(s, point, "Aco", (RectTransform)point.transform);
        ((RectTransform)point.transform).sizeDelta = new Vector2(21.6f, 21.6f);   // 150 mm, the channel's width
        var trigger = point.AddComponent<EventTrigger>();
        AddEntry(trigger, EventTriggerType.PointerEnter, aco, "PointHoverEnter");
        AddEntry(trigger, EventTriggerType.PointerExit, aco, "PointHoverExit");
        AddEntry(trigger, EventTriggerType.BeginDrag, aco, "PointBeginDrag");
        AddEntry(trigger, EventTriggerType.EndDrag, aco, "PointEndDrag");
        cp.eventTrigger = trigger;
        point.SetActive(false);
        aco.Point = cp;
        return go;
    }

    // ------------------------------------------------------------------ pipe
    /// <summary>
    /// A pipe segment: the root's LineRenderer (world space) and lineController, the Arrows child
    /// (ArrowLineRenderer) and the Overlays child (AddOverlayToLineRenderer) holding the pipe's
    /// reference label; the overlays are laid out of the overlay prefab at run time.
    /// </summary>
    static GameObject BuildLine(SceneBuilder.SceneContext s, GameObject overlay)
    {
        var go = Kit.Prefab("Line");
        var lr = go.AddComponent<LineRenderer>();
        lr.useWorldSpace = true;
        lr.material = Kit.Material("DefaultLine");
        lr.startWidth = lr.endWidth = 1.5f;
        lr.numCapVertices = 4;
        lr.textureMode = LineTextureMode.Tile;
        var lc = s.Add<lineController>(go);
        lc.lineRenderer = lr;

        lc.arrowlinerenderer = s.Add<ArrowLineRenderer>(Kit.Obj("Arrows", go.transform));
        var overlays = Kit.Obj("Overlays", go.transform);
        var add = s.Add<AddOverlayToLineRenderer>(overlays);
        add.overlayPrefab = overlay;
        lc.AddOverlaysScript = add;

        var reference = Kit.Obj("Reference", overlays.transform);
        var rs = s.Add<ReferenceScript>(reference);
        var field = Kit.Input("PipeReference", reference.transform);
        Kit.Place(field.gameObject, 0.5f, 0f, 0, 0, 40, 8).pivot = new Vector2(0.5f, 0f);
        field.tag = "LineText";
        field.textComponent.fontSize = 6;
        field.textComponent.color = Color.black;
        // The field's own image is the highlight behind the text, off (alpha 0) as the text editor sets it.
        var highlight = (Image)field.targetGraphic;
        highlight.color = Color.clear;
        rs.PipeReference = field;
        rs.highlightBox = highlight;
        field.interactable = false;
        field.gameObject.SetActive(false);
        add.reference = rs;
        return go;
    }

    /// <summary>
    /// One clickable overlay of a pipe segment: the OverlayLine root, laid along the segment, and
    /// its Glow (a clear Image with a Button, coloured while hovered or focused) wired to hover,
    /// hover exit and click.
    /// </summary>
    static GameObject BuildOverlay(SceneBuilder.SceneContext s, GameObject blindPoint)
    {
        var go = Kit.Prefab("Overlay");
        var ol = s.Add<OverlayLine>(go);
        var glow = Kit.Image("Glow", go.transform, true);
        Kit.Stretch(glow.gameObject);
        var button = glow.gameObject.AddComponent<Button>();
        button.targetGraphic = glow;
        button.onClick.AddPersistentListener(ol, "Click");
        var trigger = glow.gameObject.AddComponent<EventTrigger>();
        AddEntry(trigger, EventTriggerType.PointerEnter, ol, "PipeHover");
        AddEntry(trigger, EventTriggerType.PointerExit, ol, "ExitPipeHover");

        ol.OverlayGlow = glow.gameObject;
        ol.SelectedColor = new Color(0f, 0.6f, 1f, 0.35f);
        ol.DisabledColor = new Color(1f, 1f, 1f, 0f);
        ol.BlindPoint_Prefab = blindPoint;
        return go;
    }

    static void AddEntry(EventTrigger trigger, EventTriggerType id, Object target, string method)
    {
        var entry = new EventTrigger.Entry { eventID = id };
        entry.callback.AddPersistentListener(target, method);
        trigger.triggers.Add(entry);
    }
}
