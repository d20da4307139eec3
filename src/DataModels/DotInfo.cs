using System;
using UnityEngine;

namespace DataModels
{
    // Written by SaveBuildManager.SaveDotToJson for saving and undo.
    [Serializable]
    public class DotInfo
    {
        public string objTag;
        public string code;
        public string name;
        /// <summary>Local position under the dots parent (for an Aco, of its root) and rotation about Z.</summary>
        public Vector3 position;
        public float rotation;
        public DrainPlan.DrainStyle drainStyle;
        public DrainPlan.SewerType sewerType;
        public Vector2 sizeMM;
        public string colourHex;
        public float colourAlpha;
        public bool isBlind;
        public bool isCombineNode;
        public string lineCode;
        public string blindLineCode;
        public Vector3 attachPointA;
        public Vector3 attachPointB;

        // Reference and invert level labels
        public string reference;
        public string invertLevel;
        public string refColourHex;
        public string ilColourHex;
        public bool refBold, refItalic, refUnderline;
        public bool ilBold, ilItalic, ilUnderline;
        public bool highlight;
        public string highlightColourHex;
        public float highlightOpacity;
        public Vector3 referencePosition;
    }
}
