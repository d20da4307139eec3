using System.Collections.Generic;

namespace DrainPlan
{
    /// <summary>
    /// Fixed rules about drain styles that do not depend on the style library's values.
    /// </summary>
    public static class DrainStyleRules
    {
        // Symbols drawn at a fixed size whatever the real fitting measures (the library's
        // DisplaySizemm gives the real size for the label), and the invisible bend points.
        private static readonly HashSet<DrainStyle> FixedSizeStyles = new HashSet<DrainStyle>
        {
            DrainStyle.None,
            DrainStyle.Point,
            DrainStyle.Node,
            DrainStyle.SVP,
            DrainStyle.RWP,
            DrainStyle.RoddingEye,
            DrainStyle.WC,
            DrainStyle.SK,
            DrainStyle.Toilet,
            DrainStyle.Sink,
        };

        /// <summary>
        /// True if the user may resize a node of this style (transform-box scale handles and the
        /// size field of the chamber properties panel). Symbols and points keep their size.
        /// </summary>
        public static bool AllowsScaling(DrainStyle style)
        {
            return !FixedSizeStyles.Contains(style);
        }
    }
}
