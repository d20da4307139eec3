/*
 * Flat record of one drain line segment: its identity and run, the codes of its dots, its pipe
 * style, its arrow settings and the look of its reference label. JsonUtility writes the enum
 * fields, including the TextMeshPro font style flags, as numbers.
 */
using System;
using System.Collections.Generic;

namespace DataModels
{
    // Written by SaveBuildManager.SaveLineToJson for saving and undo.
    [Serializable]
    public class LineInfo
    {
        public string code;
        public string name;
        public string runName;
        /// <summary>Local position under the run: the first dot's place when the segment was drawn.</summary>
        public UnityEngine.Vector3 position;
        public DrainPlan.SewerType sewerType;
        public List<string> dotCodes = new List<string>();
        public bool isBranched;
        public bool blindLine;

        public DrainPlan.LineType lineType;
        /// <summary>
        /// Kept as a hex string, while the reference text colours are stored as Color values.
        /// </summary>
        public string colourHex;
        public float opacity;
        public float thickness;
        public int lineCount;

        public DrainPlan.Direction direction;
        public bool arrowsShown;
        public DrainPlan.ArrowType arrowType;
        public int arrowCount;
        public float arrowSize;

        public string referenceSize;
        public string referenceMaterial;
        public string referenceLength;
        public float referenceFontSize;
        public TMPro.FontStyles referenceFontStyle;
        public UnityEngine.Color referenceTextColour;
        public bool referenceHighlight;
        public UnityEngine.Color referenceHighlightColour;
    }
}
