using System;
using UnityEngine;

namespace DataModels
{
    /// <summary>A pipe label (DefectScript) as written to JSON by SaveBuildManager.SaveDefectToJson.</summary>
    [Serializable]
    public class LabelInfo
    {
        public string objTag;
        public string code;
        public string text;
        /// <summary>Local positions of the label's anchor and of its text box.</summary>
        public Vector3 position;
        public Vector3 textBoxPosition;
        public string boxColourHex;
        public string textColourHex;
        public string lineCode;
    }
}
