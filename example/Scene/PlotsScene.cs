using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The plots part of the workspace template: its prefabs and the tools' references.</summary>
public static class PlotsScene
{
    public static void Build(SceneBuilder.SceneContext s, GameObject workspace)
    {
        // Plots, roads and assets lie under the drainage (just above the drawing sheet); dimensions on top.
        Transform Parent(string name, int index)
        {
            var go = Kit.Obj(name, workspace.transform);
            Kit.Stretch(go);
            if (index >= 0) go.transform.SetSiblingIndex(index);
            return go.transform;
        }
        int above = workspace.transform.Find("DrawingArea").GetSiblingIndex() + 1;
        var plots = workspace.GetComponent<PlotTool>();
        plots.PlotParent = Parent("Plots", above);
        var roads = workspace.GetComponent<RoadTool>();
        roads.RoadParent = Parent("Roads", above + 1);
        var assets = workspace.GetComponent<AssetTool>();
        assets.foliageParent = Parent("Foliage", above + 2);
        var dims = workspace.GetComponent<DimensionTool>();
        dims.DimensionParent = Parent("Dimensions", -1);

        plots.PlotPrefab = PlotPrefab(s);
        plots.PointPrefab = PointPrefab(s);
        dims.DimensionPrefab = DimensionPrefab(s);
        assets.BushPrefab = AssetPrefab(s, "Bush");
        assets.TreePrefab = AssetPrefab(s, "Tree");
        roads.RoadPrefab = RoadPrefab(s);
        var names = System.Enum.GetNames(typeof(RoadTool.RoadShape));
        var styles = System.Enum.GetNames(typeof(Toolbar.RoadStyle));
        roads.RoadSprites = new Sprite[styles.Length * names.Length];
        for (int i = 0; i < roads.RoadSprites.Length; i++)
            roads.RoadSprites[i] = Kit.Sprite($"Road_{names[i % names.Length]}_{styles[i / names.Length]}");
    }

    /// <summary>A plot: outline on the root, fill mesh on a child, points added at run time.</summary>
    static GameObject PlotPrefab(SceneBuilder.SceneContext s)
    {
        var go = Kit.Prefab("Plot", typeof(CanvasGroup));
        go.tag = "Plot";
        Kit.Place(go, 0.5f, 0.5f, 0, 0, 0, 0);
        var lr = go.AddComponent<LineRenderer>();
        lr.startWidth = lr.endWidth = 1.5f;
        lr.startColor = lr.endColor = Color.black;
        lr.positionCount = 0;
        var plot = s.Add<LineGenerator>(go);
        plot.LR = lr;
        plot.DefaultLine = lr.sharedMaterial = Kit.Material("DefaultLine");
        plot.DashedLine = Kit.Material("DashedLine");
        plot.DottedLine = Kit.Material("DottedLine");
        plot.CurrentMaterial = Kit.Material("PlotFill");
        plot.CurrentMaterial.color = new Color32(134, 239, 172, 110);
        s.Add<MeshClickHandler>(go);

        var fill = Kit.Obj("Fill", go.transform, typeof(MeshFilter), typeof(MeshRenderer));
        Kit.Place(fill, 0.5f, 0.5f, 0, 0, 0, 0);
        fill.GetComponent<MeshRenderer>().sharedMaterial = plot.CurrentMaterial;
        return go;
    }

    static GameObject PointPrefab(SceneBuilder.SceneContext s)
    {
        var point = Kit.Image("PlotPoint", Kit.Prefabs, true);
        point.gameObject.tag = "PlotPoint";
        Kit.Place(point.gameObject, 0.5f, 0.5f, 0, 0, 6, 6);
        point.color = new Color32(22, 101, 52, 255);
        s.Add<PlotPointScript>(point.gameObject);
        return point.gameObject;
    }

    /// <summary>A dimension: the line on the root, two end ticks and the distance label (a text input).</summary>
    static GameObject DimensionPrefab(SceneBuilder.SceneContext s)
    {
        var go = Kit.Prefab("Dimension", typeof(CanvasGroup));
        go.tag = "Dimension";
        Kit.Place(go, 0.5f, 0.5f, 0, 0, 0, 0);
        var dim = s.Add<DimensionScript>(go);
        dim.Line = go.AddComponent<LineRenderer>();
        dim.Line.startWidth = dim.Line.endWidth = 1f;
        dim.Line.startColor = dim.Line.endColor = Color.black;
        RectTransform End(string name)
        {
            var tick = Kit.Image(name, go.transform, true);
            tick.color = Color.black;
            return Kit.Place(tick.gameObject, 0.5f, 0.5f, 0, 0, 1.5f, 10);
        }
        dim.StartPoint = End("Start");
        dim.EndPoint = End("End");

        var input = Kit.Input("Text", go.transform);
        input.gameObject.tag = "Dimension";
        input.lineType = TMP_InputField.LineType.SingleLine;
        input.GetComponent<Image>().color = new Color(1, 1, 1, 0);
        input.textComponent.fontSize = 8;
        input.textComponent.alignment = TextAlignmentOptions.Center;
        var size = s.Add<TextInputScript>(input.gameObject);
        input.onValueChanged.AddPersistentListener(size, "UpdateSize");
        dim.Text = input.gameObject;
        return go;
    }

    /// <summary>A bush or tree: a two-square image named after the asset, with a transform box.</summary>
    static GameObject AssetPrefab(SceneBuilder.SceneContext s, string name)
    {
        var img = Kit.Image(name, Kit.Prefabs, true);
        var go = img.gameObject;
        go.tag = "Asset";
        go.AddComponent<CanvasGroup>();
        Kit.Place(go, 0.5f, 0.5f, 0, 0, 28.8f, 28.8f);
        img.sprite = Kit.Sprite(name);
        // Not filled by Kit.Fill: an asset has no separate outline object.
        var shape = go.AddComponent<ShapeScript>();
        shape.Infil = go;
        shape.TransformBox = TransformBox(s, go, TransformBoxHandler.ObjectType.Shape);
        return go;
    }

    /// <summary>A road tile, six metres square; its sprite is set per shape and style when placed.</summary>
    static GameObject RoadPrefab(SceneBuilder.SceneContext s)
    {
        var img = Kit.Image("Road", Kit.Prefabs, true);
        var go = img.gameObject;
        go.tag = "Road";
        go.AddComponent<CanvasGroup>();
        Kit.Place(go, 0.5f, 0.5f, 0, 0, 86.4f, 86.4f);
        var road = s.Add<RoadScript>(go);
        road.TransformBox = TransformBox(s, go, TransformBoxHandler.ObjectType.Road);
        return go;
    }

    /// <summary>
    /// A transform box over its owner (hidden until the owner is selected): eight scale pads on the
    /// corners and edges, four rotate pads and the rotation pivot.
    /// </summary>
    public static TransformBoxHandler TransformBox(SceneBuilder.SceneContext s, GameObject owner, TransformBoxHandler.ObjectType type)
    {
        var box = Kit.Obj("TransformBox", owner.transform);
        Kit.Stretch(box);
        box.SetActive(false);
        var tbh = s.Add<TransformBoxHandler>(box);
        tbh.objectType = type;
        tbh.targetRect = (RectTransform)owner.transform;
        var pivot = Kit.Image("RotationPivot", box.transform);
        Kit.Place(pivot.gameObject, 0.5f, 0.5f, 0, 0, 4, 4);
        pivot.enabled = false;
        tbh.rotationPivot = pivot.transform;
        var pads = Kit.Obj("ScalePoints", box.transform);
        Kit.Stretch(pads);
        tbh.scalePointsParent = pads.transform;
        RectTransform Pad(string name, Transform parent, float x, float y, Color color)
        {
            var pad = Kit.Image(name, parent, true);
            pad.color = color;
            return Kit.Place(pad.gameObject, x, y, 0, 0, 4, 4);
        }
        var blue = new Color32(59, 130, 246, 255);
        tbh.TL = Pad("TL", pads.transform, 0, 1, blue); tbh.T = Pad("T", pads.transform, 0.5f, 1, blue);
        tbh.TR = Pad("TR", pads.transform, 1, 1, blue); tbh.R = Pad("R", pads.transform, 1, 0.5f, blue);
        tbh.BR = Pad("BR", pads.transform, 1, 0, blue); tbh.B = Pad("B", pads.transform, 0.5f, 0, blue);
        tbh.BL = Pad("BL", pads.transform, 0, 0, blue); tbh.L = Pad("L", pads.transform, 0, 0.5f, blue);
        // The rotate pads sit just outside the corners (placed by the handler), drawn under the scale pads.
        var clear = new Color(0, 0, 0, 0);
        tbh.rotTL = Pad("RotTL", box.transform, 0, 1, clear); tbh.rotTR = Pad("RotTR", box.transform, 1, 1, clear);
        tbh.rotBR = Pad("RotBR", box.transform, 1, 0, clear); tbh.rotBL = Pad("RotBL", box.transform, 0, 0, clear);
        foreach (var rot in new[] { tbh.rotTL, tbh.rotTR, tbh.rotBR, tbh.rotBL })
        {
            rot.pivot = Vector2.one - rot.anchorMin;
            rot.SetSiblingIndex(0);
        }
        return tbh;
    }
}
