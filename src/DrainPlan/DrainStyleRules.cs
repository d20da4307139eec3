using System.Collections.Generic;

namespace DrainPlan
{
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

        public static bool AllowsScaling(DrainStyle style)
        {
            return !FixedSizeStyles.Contains(style);
        }
    }
}
