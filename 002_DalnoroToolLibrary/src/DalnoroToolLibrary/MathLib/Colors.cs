/*
 * Float colour values for the scene, stored as given without clamping: Color3 holds red, green and
 * blue, and Color4 adds alpha.
 */
using System;

namespace DalnoRo.Framework.MathLib
{
    [Serializable]
    public struct Color3
    {
        public float Red { get; set; }
        public float Green { get; set; }
        public float Blue { get; set; }

        /// <summary>
        /// Chaining to this() zeroes the struct before the auto-properties are set, which C#
        /// requires of struct constructors that assign auto-properties.
        /// </summary>
        public Color3(float r, float g, float b) : this() { Red = r; Green = g; Blue = b; }

        // Revit colours come as bytes 0..255; the scene works in 0..1.
        public Color3(byte r, byte g, byte b) : this(r / 255f, g / 255f, b / 255f) { }
    }

    [Serializable]
    public struct Color4
    {
        public float Alpha { get; set; }
        public float Red { get; set; }
        public float Green { get; set; }
        public float Blue { get; set; }

        public Color4(float a, float r, float g, float b) : this() { Alpha = a; Red = r; Green = g; Blue = b; }
    }
}
