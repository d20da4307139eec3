// Stand-in for the UiRoundedCorners package (Nobi): written for this project, not the package's code.
// The package only changes how an Image is drawn; here the corner radii are plain data shown in the scene dump.
using System.Globalization;
using UnityEngine;

namespace Nobi.UiRoundedCorners
{
    [ExecuteInEditMode]
    public class ImageWithIndependentRoundedCorners : MonoBehaviour
    {
        /// <summary>Corner radii: x top-left, y top-right, z bottom-right, w bottom-left.</summary>
        public Vector4 r = new Vector4(40f, 40f, 40f, 40f);

        internal override string DumpInfo() =>
            string.Format(CultureInfo.InvariantCulture, "RoundedCorners r=({0:0.##},{1:0.##},{2:0.##},{3:0.##})", r.x, r.y, r.z, r.w);
    }
}
