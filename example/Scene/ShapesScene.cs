using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The shapes part of the workspace template: the square, circle, free line, line point and text
/// box prefabs, the transform box they carry, and ShapeTool's parents, prefabs and preview line.
/// A shape is 4 grid squares wide; its fill ("Infil") takes the pointer. The square's stroke is the
/// Outline effect on its fill, the circle's a separate ring behind the fill.
/// </summary>
public static class ShapesScene
{
    const float ShapeSize = 57.6f;

    public static void Build(SceneBuilder.SceneContext s, GameObject workspace)
    {
        Kit.Runtime.Add("ShapeTool.currentLine");
        // Orders handed out start above the drawing's own canvas, so "send to back" stays above it.
        s.Scripts.OfType<SortingManager>().First().currentSortingOrder = 100;

        var tool = workspace.GetComponent<ShapeTool>();
        tool.SquareParent = Kit.Obj("Squares", workspace.transform).transform;
        tool.CircleParent = Kit.Obj("Circles", workspace.transform).transform;
        tool.LineParent = Kit.Obj("FreeLines", workspace.transform).transform;
        tool.TextParent = Kit.Obj("TextBoxes", workspace.transform).transform;

        var preview = Kit.Obj("ShapePreviewLine", workspace.transform).AddComponent<LineRenderer>();
        preview.positionCount = 0;
        preview.startWidth = preview.endWidth = 1f;
        preview.startColor = preview.endColor = Color.gray;
        tool.previewLine = preview;

        tool.SquarePrefab = Shape(s, "Square", null);
        tool.CirclePrefab = Shape(s, "Circle", Kit.Sprite("Circle"));
        tool.LinePrefab = Line();
        tool.TextBoxPrefab = TextBox(s);
    }

    static GameObject Shape(SceneBuilder.SceneContext s, string name, Sprite sprite)
    {
        var root = Kit.Prefab(name);
        root.tag = "Shape";
        Kit.Place(root, 0.5f, 0.5f, 0, 0, ShapeSize, ShapeSize);
        var shape = root.AddComponent<ShapeScript>();

        if (sprite != null)
        {
            var ring = Kit.Image("Outline", root.transform);
            ring.sprite = sprite;
            ring.color = Color.black;
            var rt = Kit.Stretch(ring.gameObject);
            rt.offsetMin = -Vector2.one;
            rt.offsetMax = Vector2.one;
            shape.outline = ring.gameObject;
        }
        var fill = Kit.Image("Infil", root.transform, true);
        fill.sprite = sprite;
        fill.color = new Color(0.85f, 0.85f, 0.85f, 1f);
        Kit.Stretch(fill.gameObject);
        if (sprite == null)
        {
            var stroke = fill.gameObject.AddComponent<Outline>();
            stroke.effectColor = Color.black;
            stroke.effectDistance = new Vector2(1f, -1f);
        }
        shape.Infil = fill.gameObject;
        shape.TransformBox = PlotsScene.TransformBox(s, root, TransformBoxHandler.ObjectType.Shape);
        return root;
    }

    static GameObject Line()
    {
        var point = Kit.Prefab("LinePoint");
        point.tag = "LineShapePoint";
        Kit.Place(point, 0.5f, 0.5f, 0, 0, 6, 6);
        var dot = point.AddComponent<Image>();
        dot.sprite = Kit.Sprite("LinePoint");
        point.AddComponent<LinePointScript>();

        var root = Kit.Prefab("LineShape");
        root.tag = "LineShape";
        Kit.Place(root, 0.5f, 0.5f, 0, 0, 0, 0);
        var lr = root.AddComponent<LineRenderer>();
        lr.useWorldSpace = false;
        lr.positionCount = 0;
        lr.startWidth = lr.endWidth = 1f;
        lr.startColor = lr.endColor = Color.black;
        var line = root.AddComponent<LineDrawController>();
        line.lr = lr;
        line.PointPrefab = point;
        line.DefaultLine = lr.material = Kit.Material("DefaultLine");
        line.DashedLine = Kit.Material("DashedLine");
        line.DottedLine = Kit.Material("DottedLine");
        return root;
    }

    static GameObject TextBox(SceneBuilder.SceneContext s)
    {
        var root = Kit.Prefab("TextBox");
        root.tag = "TextBox";
        Kit.Place(root, 0.5f, 0.5f, 0, 0, 100, 24);
        root.AddComponent<Image>().color = Color.clear;
        var box = root.AddComponent<TextBoxScript>();

        // The field lies inside the box's padding; the box, not the field, takes the pointer.
        var field = Kit.Input("TextBoxField", root.transform);
        field.tag = "TextBox";
        var rt = Kit.Stretch(field.gameObject);
        rt.offsetMin = box.padding;
        rt.offsetMax = -box.padding;
        var highlight = field.GetComponent<Image>();
        highlight.color = Color.clear;
        highlight.raycastTarget = false;
        field.textComponent.color = Color.black;
        field.textComponent.fontSizeMin = 4f;
        field.textComponent.fontSizeMax = 600f;
        ((TMP_Text)field.placeholder).text = "Text";
        ((TMP_Text)field.placeholder).color = Color.gray;
        box.TextBoxField = field;
        box.transfromScript = PlotsScene.TransformBox(s, root, TransformBoxHandler.ObjectType.TextBox);
        return root;
    }
}
