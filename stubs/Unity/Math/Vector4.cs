// Stand-in for the Unity engine (UnityEngine maths types): written for this project, not Unity's code.
namespace UnityEngine
{
    [System.Serializable]
    public struct Vector4 : System.IEquatable<Vector4>, System.IFormattable
    {
        public const float kEpsilon = 0.00001F;

        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public Vector4(float x, float y) { this.x = x; this.y = y; z = 0F; w = 0F; }

        public static Vector4 zero { get { return new Vector4(0F, 0F, 0F, 0F); } }

        public static Vector4 operator -(Vector4 a) { return new Vector4(-a.x, -a.y, -a.z, -a.w); }
        public static bool operator ==(Vector4 lhs, Vector4 rhs)
        {
            float diffx = lhs.x - rhs.x;
            float diffy = lhs.y - rhs.y;
            float diffz = lhs.z - rhs.z;
            float diffw = lhs.w - rhs.w;
            float sqrmag = diffx * diffx + diffy * diffy + diffz * diffz + diffw * diffw;
            return sqrmag < kEpsilon * kEpsilon;
        }
        public static bool operator !=(Vector4 lhs, Vector4 rhs) { return !(lhs == rhs); }

        /// <summary>
        /// Only Vector2 conversions are defined. Unity also converts implicitly to and from
        /// Vector3, and C# will not chain Vector3 to Vector2 to Vector4, so that assignment fails
        /// here. Unity's arithmetic operators are also absent.
        /// </summary>
        public static implicit operator Vector4(Vector2 v) { return new Vector4(v.x, v.y, 0.0F, 0.0F); }
        public static implicit operator Vector2(Vector4 v) { return new Vector2(v.x, v.y); }

        public override bool Equals(object other)
        {
            if (!(other is Vector4)) return false;
            return Equals((Vector4)other);
        }
        public bool Equals(Vector4 other) { return x == other.x && y == other.y && z == other.z && w == other.w; }
        public override int GetHashCode()
        {
            return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
        }

        public override string ToString() { return ToString(null, null); }
        public string ToString(string format, System.IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F2";
            if (formatProvider == null) formatProvider = Mathf.InvariantFormat;
            return "(" + Mathf.FormatComponent(x, format, formatProvider) + ", " + Mathf.FormatComponent(y, format, formatProvider)
                + ", " + Mathf.FormatComponent(z, format, formatProvider) + ", " + Mathf.FormatComponent(w, format, formatProvider) + ")";
        }
    }
}
