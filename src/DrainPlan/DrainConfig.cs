using System;
using UnityEngine;

namespace DrainPlan
{
    /// <summary>
    /// The style record of a node or feature: its shape style, colour, size in millimetres, sewer
    /// type and how it is placed. The StyleLibrary holds one per style and hands out that shared
    /// instance, so callers that change a config copy it first.
    /// </summary>
    [Serializable]
    public class DrainConfig
    {
        public DrainStyle drainStyle;
        public SewerType sewerType;
        public PlacementType placementType;
        public Color styleColor = Color.black;
        /// <summary>Drawn size in millimetres (x = length, y = width).</summary>
        public Vector2 styleSizeMM;
        /// <summary>
        /// Size shown in the properties panel for styles that may not be resized (a symbol drawn
        /// larger than the real fitting); zero means "show the drawn size".
        /// </summary>
        public Vector2 DisplaySizemm;
    }
}
