/*
 * Plain value types for 2D, 3D and 4D vectors with public fields. The 2D and 3D types add
 * componentwise addition and subtraction and scaling by a scalar on either side, while Vector4
 * carries only its four components.
 */
using System;

namespace DalnoRo.Framework.MathLib
{
    [Serializable]
    public struct Vector2
    {
        public float X, Y;

        public Vector2(float x, float y) { X = x; Y = y; }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        public static Vector2 operator *(Vector2 v, float s) { return new Vector2(v.X * s, v.Y * s); }
        /// <summary>
        /// The scalar-first form delegates to the vector-first one, so 2 * v and v * 2 give the
        /// same result; for example, (1, 3) becomes (2, 6).
        /// </summary>
        public static Vector2 operator *(float s, Vector2 v) { return v * s; }
    }

    [Serializable]
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator *(Vector3 v, float s) { return new Vector3(v.X * s, v.Y * s, v.Z * s); }
        public static Vector3 operator *(float s, Vector3 v) { return v * s; }
    }

    [Serializable]
    public struct Vector3d
    {
        /// <summary>
        /// Same operators as Vector3, but the components and the scale factor are doubles.
        /// </summary>
        public double X, Y, Z;

        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public static Vector3d operator +(Vector3d a, Vector3d b) { return new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3d operator -(Vector3d a, Vector3d b) { return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3d operator *(Vector3d v, double s) { return new Vector3d(v.X * s, v.Y * s, v.Z * s); }
        public static Vector3d operator *(double s, Vector3d v) { return v * s; }
    }

    [Serializable]
    public struct Vector4
    {
        /// <summary>
        /// Matrix.set_Columns writes X, Y, Z and W into rows 0 to 3 of one matrix column.
        /// </summary>
        public float X, Y, Z, W;

        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
    }
}
