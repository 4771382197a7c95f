// Stand-in for Unity's Matrix4x4: a 4x4 transform matrix (column vectors, mRowColumn fields) as used for GUI.matrix and TRS.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Matrix4x4
    {
        public float m00, m01, m02, m03;
        public float m10, m11, m12, m13;
        public float m20, m21, m22, m23;
        public float m30, m31, m32, m33;

        public static Matrix4x4 identity
        {
            get
            {
                Matrix4x4 m = new Matrix4x4();
                m.m00 = 1f;
                m.m11 = 1f;
                m.m22 = 1f;
                m.m33 = 1f;
                return m;
            }
        }

        public float this[int row, int column]
        {
            get { return ToArray()[row, column]; }
            set
            {
                float[,] a = ToArray();
                a[row, column] = value;
                this = FromArray(a);
            }
        }

        public static Matrix4x4 Scale(Vector3 v)
        {
            Matrix4x4 m = new Matrix4x4();
            m.m00 = v.x;
            m.m11 = v.y;
            m.m22 = v.z;
            m.m33 = 1f;
            return m;
        }

        // Translation * Rotation * Scale.
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            float xx = q.x * q.x, yy = q.y * q.y, zz = q.z * q.z;
            float xy = q.x * q.y, xz = q.x * q.z, yz = q.y * q.z;
            float wx = q.w * q.x, wy = q.w * q.y, wz = q.w * q.z;
            Matrix4x4 m = new Matrix4x4();
            m.m00 = (1f - 2f * (yy + zz)) * s.x;
            m.m10 = 2f * (xy + wz) * s.x;
            m.m20 = 2f * (xz - wy) * s.x;
            m.m01 = 2f * (xy - wz) * s.y;
            m.m11 = (1f - 2f * (xx + zz)) * s.y;
            m.m21 = 2f * (yz + wx) * s.y;
            m.m02 = 2f * (xz + wy) * s.z;
            m.m12 = 2f * (yz - wx) * s.z;
            m.m22 = (1f - 2f * (xx + yy)) * s.z;
            m.m03 = pos.x;
            m.m13 = pos.y;
            m.m23 = pos.z;
            m.m33 = 1f;
            return m;
        }

        // Gauss-Jordan inversion; a singular matrix gives the zero matrix, as in Unity.
        public Matrix4x4 inverse
        {
            get
            {
                float[,] a = ToArray();
                float[,] inv = identity.ToArray();
                for (int col = 0; col < 4; col++)
                {
                    int pivot = col;
                    for (int row = col + 1; row < 4; row++)
                        if (Math.Abs(a[row, col]) > Math.Abs(a[pivot, col]))
                            pivot = row;
                    if (Math.Abs(a[pivot, col]) < 1E-30f)
                        return new Matrix4x4();
                    for (int k = 0; k < 4; k++)
                    {
                        float t = a[col, k]; a[col, k] = a[pivot, k]; a[pivot, k] = t;
                        t = inv[col, k]; inv[col, k] = inv[pivot, k]; inv[pivot, k] = t;
                    }
                    float d = a[col, col];
                    for (int k = 0; k < 4; k++)
                    {
                        a[col, k] /= d;
                        inv[col, k] /= d;
                    }
                    for (int row = 0; row < 4; row++)
                    {
                        if (row == col)
                            continue;
                        float f = a[row, col];
                        for (int k = 0; k < 4; k++)
                        {
                            a[row, k] -= f * a[col, k];
                            inv[row, k] -= f * inv[col, k];
                        }
                    }
                }
                return FromArray(inv);
            }
        }

        public Vector3 MultiplyPoint(Vector3 v)
        {
            Vector3 r = MultiplyPoint3x4(v);
            float w = m30 * v.x + m31 * v.y + m32 * v.z + m33;
            return r / w;
        }

        public Vector3 MultiplyPoint3x4(Vector3 v)
        {
            return new Vector3(m00 * v.x + m01 * v.y + m02 * v.z + m03,
                               m10 * v.x + m11 * v.y + m12 * v.z + m13,
                               m20 * v.x + m21 * v.y + m22 * v.z + m23);
        }

        public Vector3 MultiplyVector(Vector3 v)
        {
            return new Vector3(m00 * v.x + m01 * v.y + m02 * v.z,
                               m10 * v.x + m11 * v.y + m12 * v.z,
                               m20 * v.x + m21 * v.y + m22 * v.z);
        }

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            float[,] a = lhs.ToArray();
            float[,] b = rhs.ToArray();
            float[,] c = new float[4, 4];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        c[i, j] += a[i, k] * b[k, j];
            return FromArray(c);
        }

        private float[,] ToArray()
        {
            return new float[,] {
                { m00, m01, m02, m03 },
                { m10, m11, m12, m13 },
                { m20, m21, m22, m23 },
                { m30, m31, m32, m33 } };
        }

        private static Matrix4x4 FromArray(float[,] a)
        {
            Matrix4x4 m;
            m.m00 = a[0, 0]; m.m01 = a[0, 1]; m.m02 = a[0, 2]; m.m03 = a[0, 3];
            m.m10 = a[1, 0]; m.m11 = a[1, 1]; m.m12 = a[1, 2]; m.m13 = a[1, 3];
            m.m20 = a[2, 0]; m.m21 = a[2, 1]; m.m22 = a[2, 2]; m.m23 = a[2, 3];
            m.m30 = a[3, 0]; m.m31 = a[3, 1]; m.m32 = a[3, 2]; m.m33 = a[3, 3];
            return m;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                "{0:F5}\t{1:F5}\t{2:F5}\t{3:F5}\n{4:F5}\t{5:F5}\t{6:F5}\t{7:F5}\n{8:F5}\t{9:F5}\t{10:F5}\t{11:F5}\n{12:F5}\t{13:F5}\t{14:F5}\t{15:F5}\n",
                m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33);
        }
    }
}
