// Stand-in for the Unity engine (UnityEngine maths types): written for this project, not Unity's code.
namespace UnityEngine
{
    [System.Serializable]
    public struct Color : System.IEquatable<Color>, System.IFormattable
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1.0F; }

        public static Color red { get { return new Color(1F, 0F, 0F, 1F); } }
        public static Color green { get { return new Color(0F, 1F, 0F, 1F); } }
        public static Color blue { get { return new Color(0F, 0F, 1F, 1F); } }
        public static Color white { get { return new Color(1F, 1F, 1F, 1F); } }
        public static Color black { get { return new Color(0F, 0F, 0F, 1F); } }
        public static Color yellow { get { return new Color(1F, 235F / 255F, 4F / 255F, 1F); } }
        public static Color cyan { get { return new Color(0F, 1F, 1F, 1F); } }
        public static Color gray { get { return new Color(.5F, .5F, .5F, 1F); } }
        public static Color clear { get { return new Color(0F, 0F, 0F, 0F); } }

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return LerpUnclamped(a, b, t);
        }
        public static Color LerpUnclamped(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        /// <summary>
        /// Color times float is the only arithmetic operator here, while Unity also defines Color
        /// plus, minus and times Color, Color divided by float and float times Color, so those
        /// expressions do not compile against this stub; Unity's grey and magenta properties are
        /// absent too.
        /// </summary>
        public static Color operator *(Color a, float b) { return new Color(a.r * b, a.g * b, a.b * b, a.a * b); }
        public static bool operator ==(Color lhs, Color rhs) { return (Vector4)lhs == (Vector4)rhs; }
        public static bool operator !=(Color lhs, Color rhs) { return !(lhs == rhs); }

        public static implicit operator Vector4(Color c) { return new Vector4(c.r, c.g, c.b, c.a); }
        public static implicit operator Color(Vector4 v) { return new Color(v.x, v.y, v.z, v.w); }

        public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
        {
            if (rgbColor.b > rgbColor.g && rgbColor.b > rgbColor.r)
                RGBToHSVHelper(4F, rgbColor.b, rgbColor.r, rgbColor.g, out H, out S, out V);
            else if (rgbColor.g > rgbColor.r)
                RGBToHSVHelper(2F, rgbColor.g, rgbColor.b, rgbColor.r, out H, out S, out V);
            else
                RGBToHSVHelper(0F, rgbColor.r, rgbColor.g, rgbColor.b, out H, out S, out V);
        }

        private static void RGBToHSVHelper(float offset, float dominant, float c1, float c2, out float H, out float S, out float V)
        {
            V = dominant;
            if (V != 0)
            {
                float small = c1 > c2 ? c2 : c1;
                float diff = V - small;
                if (diff != 0)
                {
                    S = diff / V;
                    H = offset + ((c1 - c2) / diff);
                }
                else
                {
                    S = 0;
                    H = offset + (c1 - c2);
                }
                H /= 6F;
                if (H < 0) H += 1.0f;
            }
            else
            {
                S = 0;
                H = 0;
            }
        }

        public static Color HSVToRGB(float H, float S, float V) { return HSVToRGB(H, S, V, true); }
        public static Color HSVToRGB(float H, float S, float V, bool hdr)
        {
            Color retval = white;
            if (S == 0)
            {
                retval.r = V; retval.g = V; retval.b = V;
            }
            else if (V == 0)
            {
                retval.r = 0; retval.g = 0; retval.b = 0;
            }
            else
            {
                float hToFloor = H * 6.0f;
                int temp = (int)Mathf.Floor(hToFloor);
                float t = hToFloor - temp;
                float var1 = V * (1 - S);
                float var2 = V * (1 - S * t);
                float var3 = V * (1 - S * (1 - t));
                switch (temp)
                {
                    case 0: retval.r = V; retval.g = var3; retval.b = var1; break;
                    case 1: retval.r = var2; retval.g = V; retval.b = var1; break;
                    case 2: retval.r = var1; retval.g = V; retval.b = var3; break;
                    case 3: retval.r = var1; retval.g = var2; retval.b = V; break;
                    case 4: retval.r = var3; retval.g = var1; retval.b = V; break;
                    case 5: retval.r = V; retval.g = var1; retval.b = var2; break;
                    case 6: retval.r = V; retval.g = var3; retval.b = var1; break;
                    case -1: retval.r = V; retval.g = var1; retval.b = var2; break;
                }
                if (!hdr)
                {
                    retval.r = Mathf.Clamp(retval.r, 0.0f, 1.0f);
                    retval.g = Mathf.Clamp(retval.g, 0.0f, 1.0f);
                    retval.b = Mathf.Clamp(retval.b, 0.0f, 1.0f);
                }
            }
            return retval;
        }

        public override bool Equals(object other)
        {
            if (!(other is Color)) return false;
            return Equals((Color)other);
        }
        public bool Equals(Color other) { return r.Equals(other.r) && g.Equals(other.g) && b.Equals(other.b) && a.Equals(other.a); }
        public override int GetHashCode() { return ((Vector4)this).GetHashCode(); }

        public override string ToString() { return ToString(null, null); }
        public string ToString(string format, System.IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F3";
            if (formatProvider == null) formatProvider = Mathf.InvariantFormat;
            return "RGBA(" + Mathf.FormatComponent(r, format, formatProvider) + ", " + Mathf.FormatComponent(g, format, formatProvider)
                + ", " + Mathf.FormatComponent(b, format, formatProvider) + ", " + Mathf.FormatComponent(a, format, formatProvider) + ")";
        }
    }
}
