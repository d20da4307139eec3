// Stand-in for the Unity engine (UnityEngine maths types): written for this project, not Unity's code.
namespace UnityEngine
{
    [System.Serializable]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    public struct Color32 : System.IFormattable
    {
        [System.Runtime.InteropServices.FieldOffset(0)]
        [System.NonSerialized]
        private int rgba;

        [System.Runtime.InteropServices.FieldOffset(0)]
        public byte r;
        [System.Runtime.InteropServices.FieldOffset(1)]
        public byte g;
        [System.Runtime.InteropServices.FieldOffset(2)]
        public byte b;
        [System.Runtime.InteropServices.FieldOffset(3)]
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            rgba = 0;
            this.r = r; this.g = g; this.b = b; this.a = a;
        }

        /// <summary>
        /// Only the fields and the two Color conversions exist in this stub, while Unity's Color32
        /// also offers Lerp, LerpUnclamped and an index operator.
        /// </summary>
        public static implicit operator Color32(Color c)
        {
            return new Color32((byte)Mathf.Round(Mathf.Clamp01(c.r) * 255f), (byte)Mathf.Round(Mathf.Clamp01(c.g) * 255f),
                               (byte)Mathf.Round(Mathf.Clamp01(c.b) * 255f), (byte)Mathf.Round(Mathf.Clamp01(c.a) * 255f));
        }
        public static implicit operator Color(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }

        public override string ToString() { return ToString(null, null); }
        public string ToString(string format, System.IFormatProvider formatProvider)
        {
            if (formatProvider == null) formatProvider = Mathf.InvariantFormat;
            return "RGBA(" + r.ToString(format, formatProvider) + ", " + g.ToString(format, formatProvider) + ", "
                + b.ToString(format, formatProvider) + ", " + a.ToString(format, formatProvider) + ")";
        }
    }
}
