using System;
using UnityEngine;

namespace SaveBuildManagerNamespace
{
    /// <summary>
    /// Builds the drawing-file JSON of single objects (chambers, pipe segments, pipe labels). The same
    /// strings are stored in undo payloads and written by SaveManager, so they must be deterministic.
    /// </summary>
    public class SaveBuildManager : MonoBehaviour
    {
        public static SaveBuildManager Instance { get; private set; }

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

        /// <summary>
        /// A chamber (or Aco point) as a DataModels.DotInfo JSON string, including its objTag.
        /// useCurrentData true takes the live state as it is on screen, including a selection
        /// highlight; false takes the committed state.
        /// </summary>
        public string SaveDotToJson(GameObject dot, bool useCurrentData)
        {
            var cp = dot.GetComponent<ChamberProperties>();
            if (cp == null)
                throw new ArgumentException("[SaveBuildManager] " + dot.name + " has no ChamberProperties.", nameof(dot));

            // An Aco is placed and turned by its root; its point only sits inside it.
            var aco = dot.GetComponentInParent<AcoScript>();
            Transform placed = aco != null ? aco.transform : dot.transform;
            Color colour = useCurrentData && cp.chamberButton != null ? cp.chamberButton.colors.normalColor : cp.chamberColor;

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
            };
            return JsonUtility.ToJson(info);
        }

        /// <summary>A pipe segment as a DataModels.LineInfo JSON string, including its code.</summary>
        public string SaveLineToJson(lineController line)
        {
            var info = new DataModels.LineInfo
            {
                code = line.code,
                name = line.name,
                runName = line.transform.parent != null ? line.transform.parent.name : string.Empty,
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
            foreach (var dot in line.dots)
                if (dot != null) info.dotCodes.Add(dot.code);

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
            }
            return JsonUtility.ToJson(info);
        }

        /// <summary>A pipe label as a DataModels.LabelInfo JSON string.</summary>
        public string SaveDefectToJson(DefectScript defect)
        {
            if (defect == null)
                throw new ArgumentNullException(nameof(defect));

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
    }
}
