using System;
using UnityEngine;

namespace DataModels
{
    // A pipe label (DefectScript), written by SaveBuildManager.SaveDefectToJson.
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
