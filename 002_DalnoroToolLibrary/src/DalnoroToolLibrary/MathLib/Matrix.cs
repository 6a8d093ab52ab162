/*
 * Row-major storage of a 4x4 float matrix with index-based access. Get and Set map a row and
 * column to one of the sixteen fields, and both set_Columns and the product operator are built on
 * them. The fields are public, so callers can also fill them directly.
 */
using System;

namespace DalnoRo.Framework.MathLib
{
    // 4x4 matrix, Mrc = row r, column c; points are column vectors (p' = M * p),
    // so the columns hold the x, y and z axes and the translation.
    [Serializable]
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity
        {
            get { Matrix m = default(Matrix); m.M11 = m.M22 = m.M33 = m.M44 = 1f; return m; }
        }

        // C# form of the C++/CLI indexed property Columns[int].
        public void set_Columns(int column, Vector4 value)
        {
            // Column 3 with (tx, ty, tz, 1) sets M14, M24, M34 and M44, which puts the translation
            // where p' = M * p picks it up for a point whose W is 1.
            Set(0, column, value.X); Set(1, column, value.Y); Set(2, column, value.Z); Set(3, column, value.W);
        }

        public float Get(int row, int column)
        {
            // Row 2, column 1 gives 2*4+1 = 9, which is M32; any combined index outside 0 to 15
            // throws.
            switch (row * 4 + column)
            {
                case 0: return M11; case 1: return M12; case 2: return M13; case 3: return M14;
                case 4: return M21; case 5: return M22; case 6: return M23; case 7: return M24;
                case 8: return M31; case 9: return M32; case 10: return M33; case 11: return M34;
                case 12: return M41; case 13: return M42; case 14: return M43; case 15: return M44;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        public void Set(int row, int column, float value)
        {
            switch (row * 4 + column)
            {
                case 0: M11 = value; break; case 1: M12 = value; break; case 2: M13 = value; break; case 3: M14 = value; break;
                case 4: M21 = value; break; case 5: M22 = value; break; case 6: M23 = value; break; case 7: M24 = value; break;
                case 8: M31 = value; break; case 9: M32 = value; break; case 10: M33 = value; break; case 11: M34 = value; break;
                case 12: M41 = value; break; case 13: M42 = value; break; case 14: M43 = value; break; case 15: M44 = value; break;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            Matrix r = default(Matrix);
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    float sum = 0f;
                    // Entry (i, j) is the dot product of row i of a with column j of b, so with
                    // column vectors a * b applies b to a point first, then a.
                    for (int k = 0; k < 4; k++)
                        sum += a.Get(i, k) * b.Get(k, j);
                    r.Set(i, j, sum);
                }
            return r;
        }
    }
}
