using System;
using UnityEngine;

namespace DrainPlan
{
    // Saved by the drains toolbar as JSON.
    [Serializable]
    public class RunPreset
    {
        public string presetName;
        public PlacementType category;
        public DrainStyle selectedStyle;
        public SewerType sewerType;
        /// <summary>Node size in millimetres; zero means the style library's size.</summary>
        public Vector2 chamberSizeMM;
        /// <summary>Node colour; alpha 0 means the style library's colour.</summary>
        public Color chamberColor = new Color(0f, 0f, 0f, 0f);
        public LineConfig lineConfig;

        /// <summary>Used by JsonUtility when presets are loaded.</summary>
        public RunPreset()
        {
        }

        public RunPreset(string presetName, PlacementType category, DrainStyle selectedStyle, SewerType sewerType, LineConfig lineConfig)
        {
            this.presetName = presetName;
            this.category = category;
            this.selectedStyle = selectedStyle;
            this.sewerType = sewerType;
            this.lineConfig = lineConfig;
        }
    }
}
