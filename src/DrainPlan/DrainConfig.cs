using System;
using UnityEngine;

namespace DrainPlan
{
    // The StyleLibrary hands out its own instance, so callers that change a config copy it first.
    [Serializable]
    public class DrainConfig
    {
        public DrainStyle drainStyle;
        public SewerType sewerType;
        public PlacementType placementType;
        public Color styleColor = Color.black;
        /// <summary>Drawn size in millimetres (x = length, y = width).</summary>
        public Vector2 styleSizeMM;
        // Size shown in the properties panel for a symbol that may not be resized; zero: the drawn size.
        public Vector2 DisplaySizemm;
    }
}
