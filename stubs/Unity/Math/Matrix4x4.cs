// Stand-in for the Unity engine (UnityEngine maths types): written for this project, not Unity's code.
namespace UnityEngine
{
    [System.Serializable]
    public struct Matrix4x4
    {
        // Column-major storage, as in Unity: mRC is row R, column C.
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;

        /// <summary>
        /// This stub has no identity, zero, indexer, MultiplyPoint with perspective divide,
        /// transpose or determinant, all of which Unity's Matrix4x4 provides; default(Matrix4x4)
        /// gives all zeros, so an identity has to be built by hand.
        /// </summary>
        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            Matrix4x4 res;
            res.m00 = lhs.m00 * rhs.m00 + lhs.m01 * rhs.m10 + lhs.m02 * rhs.m20 + lhs.m03 * rhs.m30;
            res.m01 = lhs.m00 * rhs.m01 + lhs.m01 * rhs.m11 + lhs.m02 * rhs.m21 + lhs.m03 * rhs.m31;
            res.m02 = lhs.m00 * rhs.m02 + lhs.m01 * rhs.m12 + lhs.m02 * rhs.m22 + lhs.m03 * rhs.m32;
            res.m03 = lhs.m00 * rhs.m03 + lhs.m01 * rhs.m13 + lhs.m02 * rhs.m23 + lhs.m03 * rhs.m33;

            res.m10 = lhs.m10 * rhs.m00 + lhs.m11 * rhs.m10 + lhs.m12 * rhs.m20 + lhs.m13 * rhs.m30;
            res.m11 = lhs.m10 * rhs.m01 + lhs.m11 * rhs.m11 + lhs.m12 * rhs.m21 + lhs.m13 * rhs.m31;
            res.m12 = lhs.m10 * rhs.m02 + lhs.m11 * rhs.m12 + lhs.m12 * rhs.m22 + lhs.m13 * rhs.m32;
            res.m13 = lhs.m10 * rhs.m03 + lhs.m11 * rhs.m13 + lhs.m12 * rhs.m23 + lhs.m13 * rhs.m33;

            res.m20 = lhs.m20 * rhs.m00 + lhs.m21 * rhs.m10 + lhs.m22 * rhs.m20 + lhs.m23 * rhs.m30;
            res.m21 = lhs.m20 * rhs.m01 + lhs.m21 * rhs.m11 + lhs.m22 * rhs.m21 + lhs.m23 * rhs.m31;
            res.m22 = lhs.m20 * rhs.m02 + lhs.m21 * rhs.m12 + lhs.m22 * rhs.m22 + lhs.m23 * rhs.m32;
            res.m23 = lhs.m20 * rhs.m03 + lhs.m21 * rhs.m13 + lhs.m22 * rhs.m23 + lhs.m23 * rhs.m33;

            res.m30 = lhs.m30 * rhs.m00 + lhs.m31 * rhs.m10 + lhs.m32 * rhs.m20 + lhs.m33 * rhs.m30;
            res.m31 = lhs.m30 * rhs.m01 + lhs.m31 * rhs.m11 + lhs.m32 * rhs.m21 + lhs.m33 * rhs.m31;
            res.m32 = lhs.m30 * rhs.m02 + lhs.m31 * rhs.m12 + lhs.m32 * rhs.m22 + lhs.m33 * rhs.m32;
            res.m33 = lhs.m30 * rhs.m03 + lhs.m31 * rhs.m13 + lhs.m32 * rhs.m23 + lhs.m33 * rhs.m33;
            return res;
        }

        public Vector3 MultiplyPoint3x4(Vector3 point)
        {
            Vector3 res;
            res.x = m00 * point.x + m01 * point.y + m02 * point.z + m03;
            res.y = m10 * point.x + m11 * point.y + m12 * point.z + m13;
            res.z = m20 * point.x + m21 * point.y + m22 * point.z + m23;
            return res;
        }
        public Vector3 MultiplyVector(Vector3 vector)
        {
            Vector3 res;
            res.x = m00 * vector.x + m01 * vector.y + m02 * vector.z;
            res.y = m10 * vector.x + m11 * vector.y + m12 * vector.z;
            res.z = m20 * vector.x + m21 * vector.y + m22 * vector.z;
            return res;
        }

        public static Matrix4x4 Rotate(Quaternion q)
        {
            float x = q.x * 2.0F, y = q.y * 2.0F, z = q.z * 2.0F;
            float xx = q.x * x, yy = q.y * y, zz = q.z * z;
            float xy = q.x * y, xz = q.x * z, yz = q.y * z;
            float wx = q.w * x, wy = q.w * y, wz = q.w * z;

            Matrix4x4 m;
            m.m00 = 1.0f - (yy + zz); m.m10 = xy + wz; m.m20 = xz - wy; m.m30 = 0.0F;
            m.m01 = xy - wz; m.m11 = 1.0f - (xx + zz); m.m21 = yz + wx; m.m31 = 0.0F;
            m.m02 = xz + wy; m.m12 = yz - wx; m.m22 = 1.0f - (xx + yy); m.m32 = 0.0F;
            m.m03 = 0.0F; m.m13 = 0.0F; m.m23 = 0.0F; m.m33 = 1.0F;
            return m;
        }
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Matrix4x4 m = Rotate(q);
            m.m00 *= s.x; m.m10 *= s.x; m.m20 *= s.x;
            m.m01 *= s.y; m.m11 *= s.y; m.m21 *= s.y;
            m.m02 *= s.z; m.m12 *= s.z; m.m22 *= s.z;
            m.m03 = pos.x; m.m13 = pos.y; m.m23 = pos.z;
            return m;
        }

        public Matrix4x4 inverse { get { return Inverse(this); } }
        public static Matrix4x4 Inverse(Matrix4x4 m)
        {
            Matrix4x4 r;
            Inverse3DAffineOrFull(m, out r);
            return r;
        }
        private static bool Inverse3DAffineOrFull(Matrix4x4 m, out Matrix4x4 r)
        {
            double a0 = (double)m.m00 * m.m11 - (double)m.m01 * m.m10;
            double a1 = (double)m.m00 * m.m12 - (double)m.m02 * m.m10;
            double a2 = (double)m.m00 * m.m13 - (double)m.m03 * m.m10;
            double a3 = (double)m.m01 * m.m12 - (double)m.m02 * m.m11;
            double a4 = (double)m.m01 * m.m13 - (double)m.m03 * m.m11;
            double a5 = (double)m.m02 * m.m13 - (double)m.m03 * m.m12;
            double b0 = (double)m.m20 * m.m31 - (double)m.m21 * m.m30;
            double b1 = (double)m.m20 * m.m32 - (double)m.m22 * m.m30;
            double b2 = (double)m.m20 * m.m33 - (double)m.m23 * m.m30;
            double b3 = (double)m.m21 * m.m32 - (double)m.m22 * m.m31;
            double b4 = (double)m.m21 * m.m33 - (double)m.m23 * m.m31;
            double b5 = (double)m.m22 * m.m33 - (double)m.m23 * m.m32;
            double det = a0 * b5 - a1 * b4 + a2 * b3 + a3 * b2 - a4 * b1 + a5 * b0;
            if (det == 0.0 || double.IsNaN(det) || double.IsInfinity(det))
            {
                r = default;
                return false;
            }
            double inv = 1.0 / det;
            r.m00 = (float)((m.m11 * b5 - m.m12 * b4 + m.m13 * b3) * inv);
            r.m01 = (float)((-m.m01 * b5 + m.m02 * b4 - m.m03 * b3) * inv);
            r.m02 = (float)((m.m31 * a5 - m.m32 * a4 + m.m33 * a3) * inv);
            r.m03 = (float)((-m.m21 * a5 + m.m22 * a4 - m.m23 * a3) * inv);
            r.m10 = (float)((-m.m10 * b5 + m.m12 * b2 - m.m13 * b1) * inv);
            r.m11 = (float)((m.m00 * b5 - m.m02 * b2 + m.m03 * b1) * inv);
            r.m12 = (float)((-m.m30 * a5 + m.m32 * a2 - m.m33 * a1) * inv);
            r.m13 = (float)((m.m20 * a5 - m.m22 * a2 + m.m23 * a1) * inv);
            r.m20 = (float)((m.m10 * b4 - m.m11 * b2 + m.m13 * b0) * inv);
            r.m21 = (float)((-m.m00 * b4 + m.m01 * b2 - m.m03 * b0) * inv);
            r.m22 = (float)((m.m30 * a4 - m.m31 * a2 + m.m33 * a0) * inv);
            r.m23 = (float)((-m.m20 * a4 + m.m21 * a2 - m.m23 * a0) * inv);
            r.m30 = (float)((-m.m10 * b3 + m.m11 * b1 - m.m12 * b0) * inv);
            r.m31 = (float)((m.m00 * b3 - m.m01 * b1 + m.m02 * b0) * inv);
            r.m32 = (float)((-m.m30 * a3 + m.m31 * a1 - m.m32 * a0) * inv);
            r.m33 = (float)((m.m20 * a3 - m.m21 * a1 + m.m22 * a0) * inv);
            return true;
        }
    }
}
