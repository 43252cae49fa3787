// Stands in for the Unity engine's Matrix4x4: a 4x4 transform matrix (Transform.worldToLocalMatrix)
// that maps points.
namespace UnityEngine
{
    public struct Matrix4x4
    {
        // Row r, column c at m[r * 4 + c].
        readonly float[] m;

        Matrix4x4(float[] values)
        {
            m = values;
        }

        internal static Matrix4x4 Translate(Vector3 t)
        {
            return new Matrix4x4(new float[] { 1, 0, 0, t.x, 0, 1, 0, t.y, 0, 0, 1, t.z, 0, 0, 0, 1 });
        }

        internal static Matrix4x4 Scale(Vector3 s)
        {
            return new Matrix4x4(new float[] { s.x, 0, 0, 0, 0, s.y, 0, 0, 0, 0, s.z, 0, 0, 0, 0, 1 });
        }

        internal static Matrix4x4 Rotate(Quaternion q)
        {
            Vector3 x = q * Vector3.right, y = q * Vector3.up, z = q * Vector3.forward;
            return new Matrix4x4(new float[] { x.x, y.x, z.x, 0, x.y, y.y, z.y, 0, x.z, y.z, z.z, 0, 0, 0, 0, 1 });
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            float[] r = new float[16];
            for (int row = 0; row < 4; row++)
                for (int col = 0; col < 4; col++)
                    for (int k = 0; k < 4; k++)
                        r[row * 4 + col] += a.m[row * 4 + k] * b.m[k * 4 + col];
            return new Matrix4x4(r);
        }

        public Vector3 MultiplyPoint(Vector3 p)
        {
            float x = m[0] * p.x + m[1] * p.y + m[2] * p.z + m[3];
            float y = m[4] * p.x + m[5] * p.y + m[6] * p.z + m[7];
            float z = m[8] * p.x + m[9] * p.y + m[10] * p.z + m[11];
            float w = m[12] * p.x + m[13] * p.y + m[14] * p.z + m[15];
            return w == 0f || w == 1f ? new Vector3(x, y, z) : new Vector3(x / w, y / w, z / w);
        }
    }
}
