/*
 * Turns scene objects into JSON and JSON back into scene objects. The Save*ToJson methods read
 * chambers (dots), drainage pipe segments and defect labels into DataModels records. The Build*
 * methods recreate chambers, pipes, defects, shapes, free lines, text boxes, plots, dimensions and
 * roads from their data classes, each through its tool's prefab and parent. Chambers must be built
 * before the pipes that name them, because BuildLine finds its dots by code. Pipes must come
 * before the defects that link to them by line code. Positions are stored local to a parent and
 * turned back into world points where a creation call needs one.
 */
using System;
using System.Linq;
using DrainPlan;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SaveBuildManagerNamespace
{
    // The same strings are stored in undo payloads and written by SaveManager, so they must be deterministic.
    public class SaveBuildManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the newest Awake; OnDestroy clears it only while it still points here.
        /// </summary>
        public static SaveBuildManager Instance { get; private set; }

        [Header("Prefabs")]
        public GameObject LinePrefab;

        /// <summary>
        /// Looked up on every use rather than cached, with a scene search while GlobalRefs is not
        /// ready.
        /// </summary>
        private static UIServiceHub App => GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Debug.LogWarning("[SaveBuildManager] A second instance was found; the newest one is used.");
            }
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        // useCurrentData true takes the live state as it is on screen, selection highlight included;
        // false takes the committed state.
        public string SaveDotToJson(GameObject dot, bool useCurrentData)
        {
            var cp = dot.GetComponent<ChamberProperties>();
            if (cp == null)
                throw new ArgumentException("[SaveBuildManager] " + dot.name + " has no ChamberProperties.", nameof(dot));

            // An Aco is placed and turned by its root; its point only sits inside it.
            var aco = dot.GetComponentInParent<AcoScript>();
            Transform placed = aco != null ? aco.transform : dot.transform;
            // A missing chamberButton falls back to chamberColor even when useCurrentData is set.
            Color colour = useCurrentData && cp.chamberButton != null ? cp.chamberButton.colors.normalColor : cp.chamberColor;

            // The colour is split into an RGB hex string and a separate alpha, which BuildDot
            // joins again through FromHex; e.g. half-transparent red becomes "#FF0000" and 0.5.
            var info = new DataModels.DotInfo
            {
                objTag = dot.tag,
                code = cp.code,
                name = dot.name,
                position = placed.localPosition,
                rotation = placed.localEulerAngles.z,
                drainStyle = cp.drainStyle,
                sewerType = cp.sewerType,
                sizeMM = cp.chamberSize,
                colourHex = "#" + ColorUtility.ToHtmlStringRGB(colour),
                colourAlpha = colour.a,
                isBlind = cp.ChamberBlind,
                isCombineNode = cp.isCombineNode,
                lineCode = cp.linecode,
                blindLineCode = cp.blindlinecode,
                attachPointA = cp.GetAttachmentPointAPos(),
                attachPointB = cp.GetAttachmentPointBPos(),
                reference = cp.ReferenceInputField.text,
                invertLevel = cp.ILInputField.text,
                refColourHex = cp.GetRefColourAsHex(),
                ilColourHex = cp.GetILColourAsHex(),
                refBold = cp.IsRefBold(),
                refItalic = cp.IsRefItalic(),
                refUnderline = cp.IsRefUnderline(),
                ilBold = cp.IsILBold(),
                ilItalic = cp.IsILItalic(),
                ilUnderline = cp.IsILUnderline(),
                highlight = cp.isHighlight(),
                highlightColourHex = cp.GethighlightColAsHex(),
                highlightOpacity = cp.GetHighlightColOpacity(),
                referencePosition = cp.ReferenceText.transform.localPosition,
            };
            return JsonUtility.ToJson(info);
        }

        public string SaveLineToJson(lineController line)
        {
            // runName is the parent's name, which BuildLine uses to find or recreate the run
            // container; a pipe with no parent stores an empty name.
            var info = new DataModels.LineInfo
            {
                code = line.code,
                name = line.name,
                runName = line.transform.parent != null ? line.transform.parent.name : string.Empty,
                position = line.transform.localPosition,
                sewerType = line.sewerType,
                isBranched = line.isbranched,
                blindLine = line.blindline,
                lineType = line.lineType,
                colourHex = "#" + line.GetLineColorAsHEX(),
                opacity = line.GetLineOpacity(),
                thickness = line.lineThickness,
                lineCount = line.lineCount,
                direction = line.direction,
            };
            // Only chamber codes are stored, not references. Null entries are skipped, so the list
            // can be shorter than line.dots.
            foreach (var dot in line.dots)
                if (dot != null) info.dotCodes.Add(dot.code);

            // The arrow and reference fields keep their defaults when the pipe has no arrow
            // renderer or no reference.
            var arrows = line.arrowlinerenderer;
            if (arrows != null)
            {
                info.arrowsShown = arrows.isCreate;
                info.arrowType = arrows.currentArrowType;
                info.arrowCount = arrows.arrowCount;
                info.arrowSize = arrows.arrowSize;
            }

            var reference = line.AddOverlaysScript != null ? line.AddOverlaysScript.reference : null;
            if (reference != null)
            {
                info.referenceSize = reference.Size;
                info.referenceMaterial = reference.Material;
                info.referenceLength = reference.Length;
                TMP_Text text = reference.PipeReference.textComponent;
                info.referenceFontSize = text.fontSize;
                info.referenceFontStyle = text.fontStyle;
                info.referenceTextColour = text.color;
                if (reference.highlightBox != null)
                {
                    info.referenceHighlight = reference.highlightBox.enabled;
                    info.referenceHighlightColour = reference.highlightBox.color;
                }
            }
            return JsonUtility.ToJson(info);
        }

        public string SaveDefectToJson(DefectScript defect)
        {
            if (defect == null)
                throw new ArgumentNullException(nameof(defect));

            // lineCode ties the label to its pipe; BuildDefect links it again by matching this
            // against the codes of pipes already built.
            var info = new DataModels.LabelInfo
            {
                objTag = defect.tag,
                code = defect.code,
                text = defect.InputField.text,
                position = defect.transform.localPosition,
                textBoxPosition = defect.Textbox.transform.localPosition,
                boxColourHex = defect.GetBoxColourAsHex(),
                textColourHex = defect.GetTextColorAsHex(),
                lineCode = defect.saveLinecode(),
            };
            return JsonUtility.ToJson(info);
        }

        // ====================== Builders (open and undo) ======================

        // No undo record. Its pipes join it when they are built (BuildLine).
        public ChamberProperties BuildDot(string json)
        {
            var info = JsonUtility.FromJson<DataModels.DotInfo>(json);
            UIServiceHub app = App;
            var config = new DrainConfig
            {
                drainStyle = info.drainStyle,
                sewerType = info.sewerType,
                styleColor = FromHex(info.colourHex, info.colourAlpha),
                styleSizeMM = info.sizeMM,
            };
            // The saved position is local to DotParent; CreateNode is given the world point.
            Vector3 at = app.saveManager.DotParent.TransformPoint(info.position);
            // Created without an undo record. The saved name and codes then overwrite the
            // generated ones, so pipes and defects can find the chamber by code.
            ChamberProperties cp = app.drainageTool.CreateNode(at, config, info.isBlind, recordAction: false);

            // The rotation goes on the Aco root when there is one, as in SaveDotToJson.
            var aco = cp.GetComponentInParent<AcoScript>();
            (aco != null ? aco.transform : cp.transform).localEulerAngles = new Vector3(0f, 0f, info.rotation);
            cp.gameObject.name = info.name;
            cp.code = info.code;
            cp.linecode = info.lineCode;
            cp.blindlinecode = info.blindLineCode;
            if (info.isCombineNode) app.drainageTool.MakeNodeConnectionPoint(cp);
            if (cp.AttachPointA != null) cp.AttachPointA.transform.localPosition = info.attachPointA;
            if (cp.AttachPointB != null) cp.AttachPointB.transform.localPosition = info.attachPointB;

            cp.ReferenceInputField.text = info.reference;
            cp.ILInputField.text = info.invertLevel;
            cp.ReferenceText.transform.localPosition = info.referencePosition;
            cp.SetRefColourFromHex(info.refColourHex);
            cp.SetILColourFromHex(info.ilColourHex);
            // Styles rebuilds the font style from the three saved flags, e.g. bold and underline
            // give Bold | Underline.
            cp.ReferenceInputField.textComponent.fontStyle = Styles(info.refBold, info.refItalic, info.refUnderline);
            cp.ILInputField.textComponent.fontStyle = Styles(info.ilBold, info.ilItalic, info.ilUnderline);
            if (info.highlight)
            {
                // The RGB comes from the hex first; the line after it replaces only the alpha with
                // the saved opacity.
                cp.SetHighlightColFromHex(info.highlightColourHex);
                Image highlight = cp.TextSelected.GetComponent<Image>();
                highlight.color = new Color(highlight.color.r, highlight.color.g, highlight.color.b, info.highlightOpacity);
            }
            else
            {
                // A chamber saved without a highlight has its highlight object hidden.
                cp.TextSelected.SetActive(false);
            }
            return cp;
        }

        // In the run container of its run name (made when missing), with no undo record. A chamber whose
        // saved line code is this segment's takes it as its main line.
        public lineController BuildLine(string json)
        {
            var info = JsonUtility.FromJson<DataModels.LineInfo>(json);
            UIServiceHub app = App;
            // Each saved code is resolved to a live chamber, so all of a segment's chambers must
            // be built before it.
            ChamberProperties[] dots = info.dotCodes.Select(app.actionManager.FindChamberByCode).ToArray();

            // Find searches only the direct children of LineParent by name, so segments of the
            // same run share one container.
            Transform run = app.saveManager.LineParent.Find(info.runName);
            if (run == null)
            {
                run = new GameObject(info.runName).transform;
                run.SetParent(app.saveManager.LineParent, false);
                // A new container is placed at the first chamber, the same point the segment is
                // created at.
                run.position = dots[0].transform.position;
            }

            GameObject go = Instantiate(LinePrefab, dots[0].transform.position, Quaternion.identity, run);
            // The saved offset inside the container then replaces the instantiation point.
            go.transform.localPosition = info.position;
            lineController lc = go.GetComponent<lineController>();
            lc.name = info.name;
            lc.code = info.code;
            lc.runContainer = run.gameObject;
            lc.isbranched = info.isBranched;
            lc.blindline = info.blindLine;
            lc.ApplyLineConfig(info.sewerType, new LineConfig
            {
                lineType = info.lineType,
                lineColor = FromHex(info.colourHex, info.opacity),
                lineThickness = info.thickness,
                numberOfPipes = info.lineCount,
                direction = info.direction,
                arrowType = info.arrowType,
                arrowCount = info.arrowCount,
                arrowSize = info.arrowSize,
            });
            lc.arrowlinerenderer.isCreate = info.arrowsShown;

            // AddDotToLine takes each dot as the tool's current node; the tool's own run is left as it was.
            DrainageTool tool = app.drainageTool;
            ChamberProperties previous = tool.previousNode, current = tool.currentNode;
            foreach (ChamberProperties dot in dots)
            {
                // The chamber's linecode is kept and put back around AddDotToLine, so joining this
                // segment does not replace its main line.
                string mainLine = dot.linecode;
                lc.AddDotToLine(dot);
                dot.linecode = mainLine;
                if (mainLine == lc.code) dot.line = lc;
            }
            tool.previousNode = previous;
            tool.currentNode = current;

            // Reference settings are applied before the reference is updated and toggled. Overlays
            // are rebuilt last, once every dot is on the line.
            ReferenceScript reference = lc.AddOverlaysScript.reference;
            reference.Size = info.referenceSize;
            reference.Material = info.referenceMaterial;
            reference.Length = info.referenceLength;
            TMP_Text text = reference.PipeReference.textComponent;
            text.fontSize = info.referenceFontSize;
            text.fontStyle = info.referenceFontStyle;
            text.color = info.referenceTextColour;
            if (reference.highlightBox != null)
            {
                reference.highlightBox.enabled = info.referenceHighlight;
                reference.highlightBox.color = info.referenceHighlightColour;
            }
            reference.UpdateReferences(true);
            reference.ToggleReference();
            lc.RebuildOverlays();
            return lc;
        }

        public DefectScript BuildDefect(string json)
        {
            var info = JsonUtility.FromJson<DataModels.LabelInfo>(json);
            UIServiceHub app = App;
            GameObject go = Instantiate(app.linePropertiesManager.DefectPrefab, app.drainageTool.DefectParent);
            go.transform.localPosition = info.position;
            DefectScript defect = go.GetComponent<DefectScript>();
            defect.code = info.code;
            defect.Textbox.transform.localPosition = info.textBoxPosition;
            // The placeholder takes the global font size before the saved text is set.
            defect.setPlaceHolderSizeToGlobal(app.globalTextEditor.GetGlobalFontSize());
            defect.InputField.text = info.text;
            SetRGB(defect.TextBoxFill.GetComponent<Image>(), info.boxColourHex);
            SetRGB(defect.InputField.textComponent, info.textColourHex);

            // Inactive pipes are searched too. With no pipe of the saved code, the defect stays
            // unlinked.
            lineController line = app.saveManager.LineParent.GetComponentsInChildren<lineController>(true)
                .FirstOrDefault(l => l.code == info.lineCode);
            if (line != null)
            {
                defect.SetDrainLC(line);
                // The link goes both ways: the defect knows its pipe and the pipe lists the
                // defect.
                line.defects.Add(defect);
            }
            return defect;
        }

        // The prefab is the one its saved name starts with.
        public ShapeScript BuildShape(string json)
        {
            var data = JsonUtility.FromJson<ShapeScript.ShapeData>(json);
            UIServiceHub app = App;
            ShapeTool shapes = app.shapeTool;
            // The candidates are tried in this order, and the first prefab whose name begins the
            // saved shapeName wins. If one prefab name is a prefix of another, the earlier one is
            // chosen, and a name that matches none makes First throw.
            AssetTool assets = app.assetTool;
            (GameObject prefab, Transform parent) = new[]
            {
                (shapes.SquarePrefab, shapes.SquareParent), (shapes.CirclePrefab, shapes.CircleParent),
                (assets.BushPrefab, assets.foliageParent), (assets.TreePrefab, assets.foliageParent),
            }.First(p => data.shapeName.StartsWith(p.Item1.name));

            GameObject go = Instantiate(prefab, parent);
            go.name = data.shapeName;
            // Place sets the local position, the z rotation and sizeDelta, the same three values
            // the saved data holds.
            Place((RectTransform)go.transform, data.position, data.rotation, data.size);
            ShapeScript shape = go.GetComponent<ShapeScript>();
            shape.code = data.code;
            shape.isLocked = data.isLocked;
            shape.SetInfilColor(data.infilColour);
            shape.SetOutLineColour(data.outlineColour);
            shape.SetOutLine(data.outlineVisible);
            shape.SetOutlineThickness(data.outlineThickness);
            shape.ApplySorting(data.sortingOrder);
            return shape;
        }

        public LineDrawController BuildFreeLine(string json)
        {
            var data = JsonUtility.FromJson<LineDrawController.LineShapeData>(json);
            ShapeTool tool = App.shapeTool;
            GameObject go = Instantiate(tool.LinePrefab, tool.LineParent);
            go.name = tool.LinePrefab.name;
            go.transform.localPosition = data.position;
            LineDrawController line = go.GetComponent<LineDrawController>();
            line.code = data.code;
            line.islooped = data.islooped;
            line.splineMode = data.splineMode;
            line.SetLineType(data.lineType);
            // Passed as an RGBA hex string, e.g. opaque white is "#FFFFFFFF".
            line.SetColFromHex("#" + ColorUtility.ToHtmlStringRGBA(data.colour));
            line.SetOutlineThickness(data.width);
            line.ApplySorting(data.sortingOrder);
            // Saved points are local to the line object and become world points for AddPoint.
            // points and curvePoints are read by the same index, so both lists need the same
            // length.
            for (int i = 0; i < data.points.Count; i++)
                line.AddPoint(go.transform.TransformPoint(data.points[i]), data.curvePoints[i]);
            // Point and button handles are hidden after building; only the renderer's visibility
            // comes from the save.
            line.UpdateLRButtons(0f);
            line.SetAllPoints(false);
            line.SetAllButtons(false);
            line.lr.enabled = data.lineVisible;
            return line;
        }

        public TextBoxScript BuildTextBox(string json)
        {
            var data = JsonUtility.FromJson<TextBoxScript.TextBoxData>(json);
            ShapeTool tool = App.shapeTool;
            GameObject go = Instantiate(tool.TextBoxPrefab, tool.TextParent);
            go.name = tool.TextBoxPrefab.name;
            TextBoxScript box = go.GetComponent<TextBoxScript>();
            box.code = data.code;
            TMP_Text text = box.TextBoxField.textComponent;
            text.fontSize = data.fontSize;
            text.fontStyle = data.fontStyle;
            text.color = data.textColour;
            // The field's Image holds the highlight colour.
            box.TextBoxField.GetComponent<Image>().color = data.highlightColour;
            box.TextBoxField.text = data.text;
            Place((RectTransform)go.transform, data.position, data.rotation, data.size);
            return box;
        }

        public LineGenerator BuildPlot(string json)
        {
            var data = JsonUtility.FromJson<LineGenerator.PlotData>(json);
            PlotTool tool = App.plotTool;
            LineGenerator plot = Instantiate(tool.PlotPrefab, tool.PlotParent).GetComponent<LineGenerator>();
            plot.transform.localPosition = data.position;
            plot.code = data.code;
            // Each point goes back to world space from its saved local offset and is flagged as a
            // curve point or not.
            for (int i = 0; i < data.points.Count; i++)
                plot.AddPoint(tool.PointPrefab, plot.transform.TransformPoint(data.points[i]), false)
                    .GetComponent<PlotPointScript>().IsCurvePoint = data.curvePoints[i];
            // Points are hidden as after EndPlot, so a built plot looks finished.
            plot.SetPointsVisible(false);

            // Any outlineStyle other than "Dashed" or "Dotted", null included, gets the default
            // outline.
            if (data.outlineStyle == "Dashed") plot.SetDashedOutline();
            else if (data.outlineStyle == "Dotted") plot.SetDottedOutline();
            else plot.SetDefaultOutline();
            plot.LR.startColor = plot.LR.endColor = data.outlineColour;
            plot.LR.startWidth = plot.LR.endWidth = data.outlineWidth;
            plot.LR.enabled = data.outlineEnabled;
            plot.GetComponent<MeshClickHandler>().islocked = data.locked;

            plot.sortingOrder = data.sortingOrder;
            // The mesh is built before KeepMeshColour is set. The saved fill goes onto the
            // renderer's material only when keepMeshColour is true.
            plot.GenerateMesh();
            plot.KeepMeshColour = data.keepMeshColour;
            if (data.keepMeshColour)
                plot.GetComponentInChildren<MeshRenderer>(true).material.color = data.fillColour;
            return plot;
        }

        public DimensionScript BuildDimension(string json)
        {
            var data = JsonUtility.FromJson<DimensionScript.DimensionData>(json);
            DimensionTool tool = App.dimTool;
            Transform parent = tool.DimensionParent;
            DimensionScript dimension = Instantiate(tool.DimensionPrefab, parent).GetComponent<DimensionScript>();
            dimension.transform.localPosition = data.start;
            // start is local to DimensionParent, while SetEnds takes both ends as world points.
            dimension.SetEnds(parent.TransformPoint(data.start), parent.TransformPoint(data.end));
            // Handles show only while the dimension tool is active.
            dimension.SetPointsVisible(tool.isDimensionTool);

            TMP_InputField input = dimension.Text.GetComponent<TMP_InputField>();
            input.textComponent.fontSize = data.fontSize;
            input.textComponent.fontStyle = data.fontStyle;
            input.textComponent.color = data.textColour;
            dimension.Text.GetComponent<Image>().color = data.highlightColour;
            input.text = data.text;
            dimension.Text.transform.localPosition = data.labelPosition;
            return dimension;
        }

        public RoadScript BuildRoad(string json)
        {
            var data = JsonUtility.FromJson<RoadScript.RoadData>(json);
            RoadTool tool = App.roadTool;
            RoadScript road = Instantiate(tool.RoadPrefab, tool.RoadParent).GetComponent<RoadScript>();
            road.code = data.code;
            // The same sprite index as RoadTool: style * 5 + shape.
            road.SetPiece(data.shape, data.style, tool.RoadSprites[(int)data.style * 5 + (int)data.shape]);
            Place((RectTransform)road.transform, data.position, data.rotation, data.size);
            return road;
        }

        /// <summary>
        /// Shared by shapes, text boxes and roads, all RectTransforms that turn only about z.
        /// </summary>
        private static void Place(RectTransform rect, Vector3 localPosition, float rotation, Vector2 size)
        {
            rect.localPosition = localPosition;
            rect.localEulerAngles = new Vector3(0f, 0f, rotation);
            rect.sizeDelta = size;
        }

        /// <summary>
        /// The parsed alpha is always replaced by the given one, e.g. "#FF000080" with alpha 1
        /// comes out opaque. A string that fails to parse only logs a warning.
        /// </summary>
        private static Color FromHex(string hex, float alpha)
        {
            if (!ColorUtility.TryParseHtmlString(hex, out Color colour))
                Debug.LogWarning("[SaveBuildManager] Failed to parse colour " + hex);
            colour.a = alpha;
            return colour;
        }

        // The saved colours are RGB only: the graphic keeps its own alpha.
        private static void SetRGB(Graphic graphic, string hex)
        {
            graphic.color = FromHex(hex, graphic.color.a);
        }

        /// <summary>
        /// Each flag that is off contributes 0, so all three off give FontStyles.Normal.
        /// </summary>
        private static FontStyles Styles(bool bold, bool italic, bool underline)
        {
            return (bold ? FontStyles.Bold : 0) | (italic ? FontStyles.Italic : 0) | (underline ? FontStyles.Underline : 0);
        }
    }
}
