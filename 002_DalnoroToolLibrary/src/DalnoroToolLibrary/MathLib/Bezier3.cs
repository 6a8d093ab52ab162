using System;
using System.Runtime.InteropServices;


using MTVector2  = DalnoRo.Framework.MathLib.Vector2;
using MTVector3  = DalnoRo.Framework.MathLib.Vector3;
using MTVector3d = DalnoRo.Framework.MathLib.Vector3d;



using MTfloat  = System.Single;
using MTdouble = System.Double;
using MTuint   = System.UInt32;
using MTUInt32 = System.UInt32;
using MTint    = System.Int32;
using MTInt32  = System.Int32;
using MTbyte   = System.Byte;
using MTString = System.String;
using MTLong   = System.Int64;
using MTulong  = System.UInt64;
using MTShort  = System.Int16;
using MTbool   = System.Boolean;
using DalnoRo.Framework.MathLib;


namespace DalnoRo.Framework.MathLib
{
    [Serializable()]
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 1)]
    public class Bezier3
    {
        public static void Evaluate(out MTVector3d p_Value, out MTVector3d p_Derivative1st, out MTVector3d p_Derivative2nd, MTVector3d p_Point1, MTVector3d p_Point2, MTVector3d p_Point3, MTVector3d p_Point4, MTdouble p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st, out p_Derivative2nd,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        public static void Evaluate(out MTVector3d p_Value, out MTVector3d p_Derivative1st, MTVector3d p_Point1, MTVector3d p_Point2, MTVector3d p_Point3, MTVector3d p_Point4, MTdouble p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        public static void Evaluate(out MTVector3d p_Value, MTVector3d p_Point1, MTVector3d p_Point2, MTVector3d p_Point3, MTVector3d p_Point4, MTdouble p_T)
        {
            Evaluate(
                out p_Value, 
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        public static void Evaluate(out MTVector3d p_Value, out MTVector3d p_Derivative1st, out MTVector3d p_Derivative2nd, MTVector3d[] p_Points, MTdouble p_T)
        {
            var __T = p_T;
            var __TT = p_T*p_T;
            var __iTT = 1.0d - __T;
            var __iT = __iTT*__iTT;

            p_Value =
                                    p_Points[3] * (__T * __TT) +
                         p_Points[0] * (__iTT * __iT) +
                         p_Points[2] * (__iTT * 3.0d * __TT) +
                p_Points[1] * ((__iT * 3.0d) * __T);
            var __pd = (p_Points[3] - p_Points[2]);
            var __01 = (__TT * 3.0d) * __pd;
            var __pc = p_Points[2] - p_Points[1];
            var __iT6 = __iTT * 6.0d;
            var __pcm = (__iT6 * __T) * __pc;
            var __pb = p_Points[1] - p_Points[0];
            var __iT3 = __iT * 3.0d;
            p_Derivative1st = ((__iT3 * __pb) + __pcm + __01);
            var __d2p = 2.0d*p_Points[2];
            var __2p = p_Points[3] - __d2p + p_Points[1];
            var __T6 = (__T * 6.0d) * __2p;
            var __d1p = 2.0d*p_Points[1];
            var __1p = p_Points[2] - __d1p + p_Points[0];
            p_Derivative2nd = ((__iT6 * __1p) + __T6);
        }

        public static void Evaluate(out MTVector3d p_Value, out MTVector3d p_Derivative1st, MTVector3d[] p_Points, MTdouble p_T)
        {
            var __T = p_T;
            var __TT = p_T * p_T;
            var __iTT = 1.0d - __T;
            var __iT = __iTT * __iTT;

            p_Value =
                p_Points[3] * (__T * __TT) +
                         p_Points[0] * (__iTT * __iT) +
                         p_Points[2] * (__iTT * 3.0d * __TT) +
                p_Points[1] * ((__iT * 3.0d) * __T);
            var __pd = (p_Points[3] - p_Points[2]);
            var __01 = (__TT * 3.0d) * __pd;
            var __pc = p_Points[2] - p_Points[1];
            var __iT6 = (__iTT * 6.0d) * __T;
            var __pcm = __iT6 * __pc;
            var __pb = p_Points[1] - p_Points[0];
            var __iT3 = __iT * 3.0d;
            p_Derivative1st = ((__iT3 * __pb) + __pcm + __01);
        }

        public static void Evaluate(out MTVector3d p_Value, MTVector3d[] p_Points, MTdouble p_T)
        {
            var __T = p_T;
            var __TT = p_T * p_T;
            var __iTT = 1.0d - __T;
            var __iT = __iTT * __iTT;

            p_Value =
                p_Points[3] * (__T * __TT) +
                         p_Points[0] * (__iTT * __iT) +
                         p_Points[2] * (__iTT * 3.0d * __TT) +
                p_Points[1] * ((__iT * 3.0d) * __T);
        }

        public static void Evaluate(out MTVector3 p_Value, out MTVector3 p_Derivative1st, out MTVector3 p_Derivative2nd, MTVector3 p_Point1, MTVector3 p_Point2, MTVector3 p_Point3, MTVector3 p_Point4, MTfloat p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st, out p_Derivative2nd,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        public static void Evaluate(out MTVector3 p_Value, out MTVector3 p_Derivative1st, MTVector3 p_Point1, MTVector3 p_Point2, MTVector3 p_Point3, MTVector3 p_Point4, MTfloat p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        public static void Evaluate(out MTVector3 p_Value, MTVector3 p_Point1, MTVector3 p_Point2, MTVector3 p_Point3, MTVector3 p_Point4, MTfloat p_T)
        {
            Evaluate(
                out p_Value,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        public static void Evaluate(out MTVector3 p_Value, out MTVector3 p_Derivative1st, out MTVector3 p_Derivative2nd, MTVector3[] p_Points, MTfloat p_T)
        {
            var __T = p_T;
            var __TT = p_T * p_T;
            var __iTT = (1.0f - __T);
            var __iT = __iTT * __iTT;

            p_Value =
                p_Points[3] * (__T * __TT) +
                         p_Points[0] * (__iTT * __iT) +
                         p_Points[2] * (__iTT * 3.0f * __TT) +
                p_Points[1] * ((__iT * 3.0f) * __T);
            var __pd = (p_Points[3] - p_Points[2]);
            var __01 = (__TT * 3.0f) * __pd;
            var __pc = p_Points[2] - p_Points[1];
            var __iT6 = (__iTT * 6.0f);
            var __pcm = (__iT6 * __T) * __pc;
            var __pb = p_Points[1] - p_Points[0];
            var __iT3 = __iT * 3.0f;
            p_Derivative1st = ((__iT3 * __pb) + __pcm + __01);
            var __d2p = 2.0f * p_Points[2];
            var __2p = p_Points[3] - __d2p + p_Points[1];
            var __T6 = (__T * 6.0f) * __2p;
            var __d1p = 2.0f * p_Points[1];
            var __1p = p_Points[2] - __d1p + p_Points[0];
            p_Derivative2nd = ((__iT6 * __1p) + __T6);
        }

        public static void Evaluate(out MTVector3 p_Value, out MTVector3 p_Derivative1st, MTVector3[] p_Points, MTfloat p_T)
        {
            var __T = p_T;
            var __TT = p_T * p_T;
            var __iTT = (1.0f - __T);
            var __iT = __iTT * __iTT;

            p_Value =
                p_Points[3] * (__T * __TT) +
                        p_Points[0] * (__iTT * __iT) +
                        p_Points[2] * (__iTT * 3.0f * __TT) +
                p_Points[1] * (__iT * 3.0f * __T);
            var __pd = (p_Points[3] - p_Points[2]);
            var __01 = (__TT * 3.0f) * __pd;
            var __pc = p_Points[2] - p_Points[1];
            var __iT6 = (__iTT * 6.0f) * __T;
            var __pcm = __iT6 * __pc;
            var __pb = p_Points[1] - p_Points[0];
            var __iT3 = __iT * 3.0f;
            p_Derivative1st = ((__iT3 * __pb) + __pcm + __01);
        }

        public static void Evaluate(out MTVector3 p_Value, MTVector3[] p_Points, MTfloat p_T)
        {
            var __T = p_T;
            var __TT = p_T * p_T;
            var __iTT = (1.0f - __T);
            var __iT = __iTT * __iTT;

            p_Value =
                p_Points[3] * (__T * __TT) +
                        p_Points[0] * (__iTT * __iT) +
                        p_Points[2] * (__iTT * 3.0f * __TT) +
                p_Points[1] * (__iT * 3.0f * __T);
        }

        public static void Evaluate(out MTVector3 p_Value, out MTVector3 p_Derivative1st, out MTVector3 p_Derivative2nd, MTVector3 p_Point1, MTVector3 p_Point2, MTVector3 p_Point3, MTVector3 p_Point4, MTdouble p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st, out p_Derivative2nd,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        public static void Evaluate(out MTVector3 p_Value, out MTVector3 p_Derivative1st, MTVector3 p_Point1, MTVector3 p_Point2, MTVector3 p_Point3, MTVector3 p_Point4, MTdouble p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        public static void Evaluate(out MTVector3 p_Value, MTVector3 p_Point1, MTVector3 p_Point2, MTVector3 p_Point3, MTVector3 p_Point4, MTdouble p_T)
        {
            Evaluate(
                out p_Value,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        public static void Evaluate(out MTVector3 p_Value, out MTVector3 p_Derivative1st, out MTVector3 p_Derivative2nd, MTVector3[] p_Points, MTdouble p_T)
        {
            var __T = p_T;
            var __TT = p_T * p_T;
            var __iTT = 1.0d - __T;
            var __iT = __iTT * __iTT;

            p_Value =
                                    p_Points[3] * (MTfloat)(__T * __TT) +
                         p_Points[0] * (MTfloat)(__iTT * __iT) +
                         p_Points[2] * (MTfloat)(__iTT * 3.0d * __TT) +
                p_Points[1] * (MTfloat)((__iT * 3.0d) * __T);
            var __pd = (p_Points[3] - p_Points[2]);
            var __01 = (MTfloat)(__TT * 3.0d) * __pd;
            var __pc = p_Points[2] - p_Points[1];
            var __iT6 = __iTT * 6.0d;
            var __pcm = (MTfloat)(__iT6 * __T) * __pc;
            var __pb = p_Points[1] - p_Points[0];
            var __iT3 = __iT * 3.0d;
            p_Derivative1st = (((MTfloat)__iT3 * __pb) + __pcm + __01);
            var __d2p = 2.0f * p_Points[2];
            var __2p = p_Points[3] - __d2p + p_Points[1];
            var __T6 = (MTfloat)(__T * 6.0d) * __2p;
            var __d1p = 2.0f * p_Points[1];
            var __1p = p_Points[2] - __d1p + p_Points[0];
            p_Derivative2nd = (((MTfloat)__iT6 * __1p) + __T6);
        }

        public static void Evaluate(out MTVector3 p_Value, out MTVector3 p_Derivative1st, MTVector3[] p_Points, MTdouble p_T)
        {
            var __T = p_T;
            var __TT = p_T * p_T;
            var __iTT = 1.0d - __T;
            var __iT = __iTT * __iTT;

            p_Value =
                                    p_Points[3] * (MTfloat)(__T * __TT) +
                         p_Points[0] * (MTfloat)(__iTT * __iT) +
                         p_Points[2] * (MTfloat)(__iTT * 3.0d * __TT) +
                p_Points[1] * (MTfloat)((__iT * 3.0d) * __T);
            var __pd = (p_Points[3] - p_Points[2]);
            var __01 = (MTfloat)(__TT * 3.0d) * __pd;
            var __pc = p_Points[2] - p_Points[1];
            var __iT6 = __iTT * 6.0d;
            var __pcm = (MTfloat)(__iT6 * __T) * __pc;
            var __pb = p_Points[1] - p_Points[0];
            var __iT3 = __iT * 3.0d;
            p_Derivative1st = (((MTfloat)__iT3 * __pb) + __pcm + __01);
        }

        public static void Evaluate(out MTVector3 p_Value, MTVector3[] p_Points, MTdouble p_T)
        {
            var __T = p_T;
            var __TT = p_T * p_T;
            var __iTT = 1.0d - __T;
            var __iT = __iTT * __iTT;

            p_Value =
                                    p_Points[3] * (MTfloat)(__T * __TT) +
                         p_Points[0] * (MTfloat)(__iTT * __iT) +
                         p_Points[2] * (MTfloat)(__iTT * 3.0d * __TT) +
                p_Points[1] * (MTfloat)((__iT * 3.0d) * __T);
        }

        public static void Evaluate(out MTVector2 p_Value, out MTVector2 p_Derivative1st, out MTVector2 p_Derivative2nd, MTVector2 p_Point1, MTVector2 p_Point2, MTVector2 p_Point3, MTVector2 p_Point4, MTfloat p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st, out p_Derivative2nd,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        public static void Evaluate(out MTVector2 p_Value, out MTVector2 p_Derivative1st, MTVector2 p_Point1, MTVector2 p_Point2, MTVector2 p_Point3, MTVector2 p_Point4, MTfloat p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        public static void Evaluate(out MTVector2 p_Value, MTVector2 p_Point1, MTVector2 p_Point2, MTVector2 p_Point3, MTVector2 p_Point4, MTfloat p_T)
        {
            Evaluate(
                out p_Value,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        public static void Evaluate(out MTVector2 p_Value, out MTVector2 p_Derivative1st, out MTVector2 p_Derivative2nd, MTVector2[] p_Points, MTfloat p_T)
        {
            var __T = p_T;
            var __TT = p_T * p_T;
            var __iTT = (1.0f - __T);
            var __iT = __iTT * __iTT;

            p_Value =
                p_Points[3] * (__T * __TT) +
                         p_Points[0] * (__iTT * __iT) +
                         p_Points[2] * (__iTT * 3.0f * __TT) +
                p_Points[1] * ((__iT * 3.0f) * __T);
            var __pd = (p_Points[3] - p_Points[2]);
            var __01 = (__TT * 3.0f) * __pd;
            var __pc = p_Points[2] - p_Points[1];
            var __iT6 = (__iTT * 6.0f);
            var __pcm = (__iT6 * __T) * __pc;
            var __pb = p_Points[1] - p_Points[0];
            var __iT3 = __iT * 3.0f;
            p_Derivative1st = ((__iT3 * __pb) + __pcm + __01);
            var __d2p = 2.0f * p_Points[2];
            var __2p = p_Points[3] - __d2p + p_Points[1];
            var __T6 = (__T * 6.0f) * __2p;
            var __d1p = 2.0f * p_Points[1];
            var __1p = p_Points[2] - __d1p + p_Points[0];
            p_Derivative2nd = ((__iT6 * __1p) + __T6);
        }

        public static void Evaluate(out MTVector2 p_Value, out MTVector2 p_Derivative1st, MTVector2[] p_Points, MTfloat p_T)
        {
            var __T = p_T;
            var __TT = p_T * p_T;
            var __iTT = (1.0f - __T);
            var __iT = __iTT * __iTT;

            p_Value =
                p_Points[3] * (__T * __TT) +
                        p_Points[0] * (__iTT * __iT) +
                        p_Points[2] * (__iTT * 3.0f * __TT) +
                p_Points[1] * (__iT * 3.0f * __T);
            var __pd = (p_Points[3] - p_Points[2]);
            var __01 = (__TT * 3.0f) * __pd;
            var __pc = p_Points[2] - p_Points[1];
            var __iT6 = (__iTT * 6.0f) * __T;
            var __pcm = __iT6 * __pc;
            var __pb = p_Points[1] - p_Points[0];
            var __iT3 = __iT * 3.0f;
            p_Derivative1st = ((__iT3 * __pb) + __pcm + __01);
        }

        public static void Evaluate(out MTVector2 p_Value, MTVector2[] p_Points, MTfloat p_T)
        {
            var __T = p_T;
            var __TT = p_T * p_T;
            var __iTT = (1.0f - __T);
            var __iT = __iTT * __iTT;

            p_Value =
                p_Points[3] * (__T * __TT) +
                        p_Points[0] * (__iTT * __iT) +
                        p_Points[2] * (__iTT * 3.0f * __TT) +
                p_Points[1] * (__iT * 3.0f * __T);
        }

        public static void Evaluate(out MTVector2 p_Value, out MTVector2 p_Derivative1st, out MTVector2 p_Derivative2nd, MTVector2 p_Point1, MTVector2 p_Point2, MTVector2 p_Point3, MTVector2 p_Point4, MTdouble p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st, out p_Derivative2nd,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        public static void Evaluate(out MTVector2 p_Value, out MTVector2 p_Derivative1st, MTVector2 p_Point1, MTVector2 p_Point2, MTVector2 p_Point3, MTVector2 p_Point4, MTdouble p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        public static void Evaluate(out MTVector2 p_Value, MTVector2 p_Point1, MTVector2 p_Point2, MTVector2 p_Point3, MTVector2 p_Point4, MTdouble p_T)
        {
            Evaluate(
                out p_Value,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        public static void Evaluate(out MTVector2 p_Value, out MTVector2 p_Derivative1st, out MTVector2 p_Derivative2nd, MTVector2[] p_Points, MTdouble p_T)
        {
            var __T = p_T;
            var __TT = p_T * p_T;
            var __iTT = 1.0d - __T;
            var __iT = __iTT * __iTT;

            p_Value =
                p_Points[3] * (MTfloat)(__T * __TT) +
                         p_Points[0] * (MTfloat)(__iTT * __iT) +
                         p_Points[2] * (MTfloat)(__iTT * 3.0d * __TT) +
                p_Points[1] * (MTfloat)((__iT * 3.0d) * __T);
            var __pd = (p_Points[3] - p_Points[2]);
            var __01 = (MTfloat)(__TT * 3.0d) * __pd;
            var __pc = p_Points[2] - p_Points[1];
            var __iT6 = __iTT * 6.0d;
            var __pcm = (MTfloat)(__iT6 * __T) * __pc;
            var __pb = p_Points[1] - p_Points[0];
            var __iT3 = __iT * 3.0d;
            p_Derivative1st = (((MTfloat)__iT3 * __pb) + __pcm + __01);
            var __d2p = 2.0f * p_Points[2];
            var __2p = p_Points[3] - __d2p + p_Points[1];
            var __T6 = (MTfloat)(__T * 6.0d) * __2p;
            var __d1p = 2.0f * p_Points[1];
            var __1p = p_Points[2] - __d1p + p_Points[0];
            p_Derivative2nd = (((MTfloat)__iT6 * __1p) + __T6);
        }

        public static void Evaluate(out MTVector2 p_Value, out MTVector2 p_Derivative1st, MTVector2[] p_Points, MTdouble p_T)
        {
            var __T = p_T;
            var __TT = p_T * p_T;
            var __iTT = 1.0d - __T;
            var __iT = __iTT * __iTT;

            p_Value =
                p_Points[3] * (MTfloat)(__T * __TT) +
                         p_Points[0] * (MTfloat)(__iTT * __iT) +
                         p_Points[2] * (MTfloat)(__iTT * 3.0d * __TT) +
                p_Points[1] * (MTfloat)((__iT * 3.0d) * __T);
            var __pd = (p_Points[3] - p_Points[2]);
            var __01 = (MTfloat)(__TT * 3.0d) * __pd;
            var __pc = p_Points[2] - p_Points[1];
            var __iT6 = (__iTT * 6.0d) * __T;
            var __pcm = (MTfloat)__iT6 * __pc;
            var __pb = p_Points[1] - p_Points[0];
            var __iT3 = __iT * 3.0d;
            p_Derivative1st = (((MTfloat)__iT3 * __pb) + __pcm + __01);
        }

        public static void Evaluate(out MTVector2 p_Value, MTVector2[] p_Points, MTdouble p_T)
        {
            var __T = p_T;
            var __TT = p_T * p_T;
            var __iTT = 1.0d - __T;
            var __iT = __iTT * __iTT;

            p_Value =
                p_Points[3] * (MTfloat)(__T * __TT) +
                         p_Points[0] * (MTfloat)(__iTT * __iT) +
                         p_Points[2] * (MTfloat)(__iTT * 3.0d * __TT) +
                p_Points[1] * (MTfloat)((__iT * 3.0d) * __T);
        }

        public static void Evaluate(out MTfloat p_Value, out MTfloat p_Derivative1st, out MTfloat p_Derivative2nd, MTfloat p_Point1, MTfloat p_Point2, MTfloat p_Point3, MTfloat p_Point4, MTfloat p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st, out p_Derivative2nd,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        public static void Evaluate(out MTfloat p_Value, out MTfloat p_Derivative1st, MTfloat p_Point1, MTfloat p_Point2, MTfloat p_Point3, MTfloat p_Point4, MTfloat p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        public static void Evaluate(out MTfloat p_Value, MTfloat p_Point1, MTfloat p_Point2, MTfloat p_Point3, MTfloat p_Point4, MTfloat p_T)
        {
            Evaluate(
                out p_Value,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        public static void Evaluate(out MTfloat p_Value, out MTfloat p_Derivative1st, out MTfloat p_Derivative2nd, MTfloat[] p_Points, MTfloat p_T)
        {
            var __T = p_T;
            var __TT = p_T * p_T;
            var __iTT = (1.0f - __T);
            var __iT = __iTT * __iTT;

            p_Value =
                p_Points[1] * (__iT * 3.0f * __T) +
                        p_Points[0] * (__iT * __iTT) +
                        p_Points[2] * (__iTT * 3.0f * __TT) +
                p_Points[3] * (__TT * __T);
            MTfloat __pc = p_Points[1];
            MTfloat __pb = p_Points[2];
            p_Derivative1st = (__pc - p_Points[0]) * (__iT * 3.0f) + ((__iTT * 6.0f) * __T) * (__pb - __pc) + (p_Points[3] - __pb) * (__TT * 3.0f);
            p_Derivative2nd = (p_Points[3] - __pb * 2.0f + __pc) * (__T * 6.0f) + (p_Points[0] + (__pb - __pc * 2.0f)) * (__iTT * 6.0f);
        }

        public static void Evaluate(out MTfloat p_Value, out MTfloat p_Derivative1st, MTfloat[] p_Points, MTfloat p_T)
        {
            var __T = p_T;
            var __TT = p_T * p_T;
            var __iTT = (1.0f - __T);
            var __iT = __iTT * __iTT;

            p_Value =
                p_Points[1] * (__iT * 3.0f * __T) +
                        p_Points[0] * (__iT * __iTT) +
                        p_Points[2] * (__iTT * 3.0f * __TT) +
                p_Points[3] * (__TT * __T);
            MTfloat __pc = p_Points[1];
            MTfloat __pb = p_Points[2];
            p_Derivative1st = (__pc - p_Points[0]) * (__iT * 3.0f) + ((__iTT * 6.0f) * __T) * (__pb - __pc) + (p_Points[3] - __pb) * (__TT * 3.0f);
        }

        public static void Evaluate(out MTfloat p_Value, MTfloat[] p_Points, MTfloat p_T)
        {
            var __T = p_T;
            var __TT = p_T * p_T;
            var __iTT = (1.0f - __T);
            var __iT = __iTT * __iTT;

            p_Value =
                p_Points[1] * (__iT * 3.0f * __T) +
                        p_Points[0] * (__iT * __iTT) +
                        p_Points[2] * (__iTT * 3.0f * __TT) +
                p_Points[3] * (__TT * __T);
        }

        public static void Evaluate(out MTdouble p_Value, out MTdouble p_Derivative1st, out MTdouble p_Derivative2nd, MTdouble p_Point1, MTdouble p_Point2, MTdouble p_Point3, MTdouble p_Point4, MTdouble p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st, out p_Derivative2nd,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        public static void Evaluate(out MTdouble p_Value, out MTdouble p_Derivative1st, MTdouble p_Point1, MTdouble p_Point2, MTdouble p_Point3, MTdouble p_Point4, MTdouble p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        public static void Evaluate(out MTdouble p_Value, MTdouble p_Point1, MTdouble p_Point2, MTdouble p_Point3, MTdouble p_Point4, MTdouble p_T)
        {
            Evaluate(
                out p_Value,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        public static void Evaluate(out MTdouble p_Value, out MTdouble p_Derivative1st, out MTdouble p_Derivative2nd, MTdouble[] p_Points, MTdouble p_T)
        {
            var __T = p_T;
            var __TT = p_T * p_T;
            var __iTT = 1.0d - __T;
            var __iT = __iTT * __iTT;

            p_Value =
                p_Points[1] * (__iT * 3.0d * __T) +
                        p_Points[0] * (__iT * __iTT) +
                        p_Points[2] * (__iTT * 3.0d * __TT) +
                p_Points[3] * (__TT * __T);
            MTdouble __pc = p_Points[1];
            MTdouble __pb = p_Points[2];
            p_Derivative1st = (__pc - p_Points[0]) * (__iT * 3.0d) + ((__iTT * 6.0d) * __T) * (__pb - __pc) + (p_Points[3] - __pb) * (__TT * 3.0d);
            p_Derivative2nd = (p_Points[3] - __pb * 2.0d + __pc) * (__T * 6.0d) + (p_Points[0] + (__pb - __pc * 2.0d)) * (__iTT * 6.0d);
        }

        public static void Evaluate(out MTdouble p_Value, out MTdouble p_Derivative1st, MTdouble[] p_Points, MTdouble p_T)
        {
            var __T = p_T;
            var __TT = p_T * p_T;
            var __iTT = 1.0d - __T;
            var __iT = __iTT * __iTT;

            p_Value =
                p_Points[1] * (__iT * 3.0d * __T) +
                        p_Points[0] * (__iT * __iTT) +
                        p_Points[2] * (__iTT * 3.0d * __TT) +
                p_Points[3] * (__TT * __T);
            MTdouble __pc = p_Points[1];
            MTdouble __pb = p_Points[2];
            p_Derivative1st = (__pc - p_Points[0]) * (__iT * 3.0d) + ((__iTT * 6.0d) * __T) * (__pb - __pc) + (p_Points[3] - __pb) * (__TT * 3.0d);
        }

        public static void Evaluate(out MTdouble p_Value, MTdouble[] p_Points, MTdouble p_T)
        {
            var __T = p_T;
            var __TT = p_T * p_T;
            var __iTT = 1.0d - __T;
            var __iT = __iTT * __iTT;

            p_Value =
                p_Points[1] * (__iT * 3.0d * __T) +
                        p_Points[0] * (__iT * __iTT) +
                        p_Points[2] * (__iTT * 3.0d * __TT) +
                p_Points[3] * (__TT * __T);
        }

        public static void EvaluateDerivative1st(out MTVector3d p_Value, MTVector3d p_Point1, MTVector3d p_Point2, MTVector3d p_Point3, MTVector3d p_Point4, MTdouble p_T)
        {
            EvaluateDerivative1st(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }

        public static void EvaluateDerivative1st(out MTVector3d p_Value, MTVector3d[] p_Points, MTdouble p_T)
        {
            MTVector3d __p1 = p_Points[3] - p_Points[2];
            MTVector3d __p2 = p_Points[2] - p_Points[1];
            MTVector3d __p3 = p_Points[1] - p_Points[0];
            MTdouble __inv_T = (1.0d - p_T);
            p_Value = (__inv_T * 3.0d) * __inv_T * __p3 + (__inv_T * 6.0d) * p_T * __p2 + (p_T * 3.0d) * p_T * __p1;
        }


        public static void EvaluateDerivative1st(out MTVector3 p_Value, MTVector3 p_Point1, MTVector3 p_Point2, MTVector3 p_Point3, MTVector3 p_Point4, MTfloat p_T)
        {
            EvaluateDerivative1st(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }

        public static void EvaluateDerivative1st(out MTVector3 p_Value, MTVector3[] p_Points, MTfloat p_T)
        {
            MTVector3 __p1 = p_Points[3] - p_Points[2];
            MTVector3 __p2 = p_Points[2] - p_Points[1];
            MTVector3 __p3 = p_Points[1] - p_Points[0];
            MTfloat __inv_T = (1.0f - p_T);
            p_Value = (__inv_T * 3.0f) * __inv_T * __p3 + (__inv_T * 6.0f) * p_T * __p2 + (p_T * 3.0f) * p_T * __p1;
        }

        public static void EvaluateDerivative1st(out MTVector3 p_Value, MTVector3 p_Point1, MTVector3 p_Point2, MTVector3 p_Point3, MTVector3 p_Point4, MTdouble p_T)
        {
            EvaluateDerivative1st(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }

        public static void EvaluateDerivative1st(out MTVector3 p_Value, MTVector3[] p_Points, MTdouble p_T)
        {
            MTVector3 __p1 = p_Points[3] - p_Points[2];
            MTVector3 __p2 = p_Points[2] - p_Points[1];
            MTVector3 __p3 = p_Points[1] - p_Points[0];
            MTdouble __inv_T = (1.0d - p_T);
            p_Value = (MTfloat)((__inv_T * 3.0d) * __inv_T) * __p3 + (MTfloat)((__inv_T * 6.0d) * p_T) * __p2 + (MTfloat)((p_T * 3.0d) * p_T) * __p1;
        }

        public static void EvaluateDerivative1st(out MTVector2 p_Value, MTVector2 p_Point1, MTVector2 p_Point2, MTVector2 p_Point3, MTVector2 p_Point4, MTfloat p_T)
        {
            EvaluateDerivative1st(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }

        public static void EvaluateDerivative1st(out MTVector2 p_Value, MTVector2[] p_Points, MTfloat p_T)
        {
            MTVector2 __p1 = p_Points[3] - p_Points[2];
            MTVector2 __p2 = p_Points[2] - p_Points[1];
            MTVector2 __p3 = p_Points[1] - p_Points[0];
            MTfloat __inv_T = (1.0f - p_T);
            p_Value = (__inv_T * 3.0f) * __inv_T * __p3 + (__inv_T * 6.0f) * p_T * __p2 + (p_T * 3.0f) * p_T * __p1;
        }

        public static void EvaluateDerivative1st(out MTVector2 p_Value, MTVector2 p_Point1, MTVector2 p_Point2, MTVector2 p_Point3, MTVector2 p_Point4, MTdouble p_T)
        {
            EvaluateDerivative1st(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }

        public static void EvaluateDerivative1st(out MTVector2 p_Value, MTVector2[] p_Points, MTdouble p_T)
        {
            MTVector2 __p1 = p_Points[3] - p_Points[2];
            MTVector2 __p2 = p_Points[2] - p_Points[1];
            MTVector2 __p3 = p_Points[1] - p_Points[0];
            MTdouble __inv_T = (1.0d - p_T);
            p_Value = (MTfloat)((__inv_T * 3.0d) * __inv_T) * __p3 + (MTfloat)((__inv_T * 6.0d) * p_T) * __p2 + (MTfloat)((p_T * 3.0d) * p_T) * __p1;
        }

        public static void EvaluateDerivative1st(out MTfloat p_Value, MTfloat p_Point1, MTfloat p_Point2, MTfloat p_Point3, MTfloat p_Point4, MTfloat p_T)
        {
            EvaluateDerivative1st(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }

        public static void EvaluateDerivative1st(out MTfloat p_Value, MTfloat[] p_Points, MTfloat p_T)
        {
            MTfloat __inv_T = (1.0f - p_T);
            MTfloat __pc = p_Points[1];
            MTfloat __pb = p_Points[2];
            p_Value = (__pc - p_Points[0]) * (((__inv_T * 3.0f) * __inv_T)) + ((__inv_T * 6.0f) * p_T) * (__pb - __pc) + (p_Points[3] - __pb) * (((p_T * 3.0f) * p_T));
        }

        public static void EvaluateDerivative1st(out MTdouble p_Value, MTdouble p_Point1, MTdouble p_Point2, MTdouble p_Point3, MTdouble p_Point4, MTdouble p_T)
        {
            EvaluateDerivative1st(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }

        public static void EvaluateDerivative1st(out MTdouble p_Value, MTdouble[] p_Points, MTdouble p_T)
        {
            MTdouble __inv_T = (1.0d - p_T);
            MTdouble __pc = p_Points[1];
            MTdouble __pb = p_Points[2];
            p_Value = (__pc - p_Points[0]) * (((__inv_T * 3.0d) * __inv_T)) + ((__inv_T * 6.0d) * p_T) * (__pb - __pc) + (p_Points[3] - __pb) * (((p_T * 3.0d) * p_T));
        }



        public static void EvaluateDerivative2nd(out MTVector3d p_Value, MTVector3d p_Point1, MTVector3d p_Point2, MTVector3d p_Point3, MTVector3d p_Point4, MTdouble p_T)
        {
            EvaluateDerivative2nd(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }

        public static void EvaluateDerivative2nd(out MTVector3d p_Value, MTVector3d[] p_Points, MTdouble p_T)
        {
            MTVector3d __p1 = p_Points[1];
            MTVector3d __p2 = (2.0d * p_Points[2]);
            MTVector3d __p3 = p_Points[3] - (__p2 - __p1);
            MTVector3d __1 = ((p_T * 6.0d) * (__p3));
            MTVector3d __p4 = (2.0d * p_Points[1]);
            MTVector3d __p5 = p_Points[2] - (__p4 - p_Points[0]);
            MTVector3d __2 = (((1.0d - p_T) * 6.0d) * (__p5));
            p_Value = __2 + __1;
        }

        public static void EvaluateDerivative2nd(out MTVector3 p_Value, MTVector3 p_Point1, MTVector3 p_Point2, MTVector3 p_Point3, MTVector3 p_Point4, MTfloat p_T)
        {
            EvaluateDerivative2nd(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }

        public static void EvaluateDerivative2nd(out MTVector3 p_Value, MTVector3[] p_Points, MTfloat p_T)
        {
            MTfloat mut = p_T * 6.0f;
            MTVector3 __p1 = p_Points[1];
            MTVector3 __p2 = (2.0f * p_Points[2]);
            MTVector3 __p3 = p_Points[3] - (__p2 - __p1);
            MTVector3 __1 = (mut * (__p3));
            MTVector3 __p4 = (2.0f * p_Points[1]);
            MTVector3 __p5 = p_Points[2] - (__p4 - p_Points[0]);
            MTVector3 __2 = (((1.0f - p_T) * 6.0f) * (__p5));
            p_Value = __2 + __1;
        }

        public static void EvaluateDerivative2nd(out MTVector3 p_Value, MTVector3 p_Point1, MTVector3 p_Point2, MTVector3 p_Point3, MTVector3 p_Point4, MTdouble p_T)
        {
            EvaluateDerivative2nd(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }

        public static void EvaluateDerivative2nd(out MTVector3 p_Value, MTVector3[] p_Points, MTdouble p_T)
        {
            MTVector3 __p1 = p_Points[1];
            MTVector3 __p2 = (2.0f * p_Points[2]);
            MTVector3 __p3 = p_Points[3] - (__p2 - __p1);
            MTVector3 __1 = ((MTfloat)(p_T * 6.0d) * (__p3));
            MTVector3 __p4 = (2.0f * p_Points[1]);
            MTVector3 __p5 = p_Points[2] - (__p4 - p_Points[0]);
            MTVector3 __2 = ((MTfloat)((1.0d - p_T) * 6.0d) * (__p5));
            p_Value = __2 + __1;
        }

        public static void EvaluateDerivative2nd(out MTVector2 p_Value, MTVector2 p_Point1, MTVector2 p_Point2, MTVector2 p_Point3, MTVector2 p_Point4, MTfloat p_T)
        {
            EvaluateDerivative2nd(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }

        public static void EvaluateDerivative2nd(out MTVector2 p_Value, MTVector2[] p_Points, MTfloat p_T)
        {
            MTfloat mut = p_T * 6.0f;
            MTVector2 __p1 = p_Points[1];
            MTVector2 __p2 = (2.0f * p_Points[2]);
            MTVector2 __p3 = p_Points[3] - (__p2 - __p1);
            MTVector2 __1 = (mut * (__p3));
            MTVector2 __p4 = (2.0f * p_Points[1]);
            MTVector2 __p5 = p_Points[2] - (__p4 - p_Points[0]);
            MTVector2 __2 = (((1.0f - p_T) * 6.0f) * (__p5));
            p_Value = __2 + __1;
        }

        public static void EvaluateDerivative2nd(out MTVector2 p_Value, MTVector2 p_Point1, MTVector2 p_Point2, MTVector2 p_Point3, MTVector2 p_Point4, MTdouble p_T)
        {
            EvaluateDerivative2nd(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }

        public static void EvaluateDerivative2nd(out MTVector2 p_Value, MTVector2[] p_Points, MTdouble p_T)
        {
            MTVector2 __p1 = p_Points[1];
            MTVector2 __p2 = (2.0f * p_Points[2]);
            MTVector2 __p3 = p_Points[3] - (__p2 - __p1);
            MTVector2 __1 = ((MTfloat)(p_T * 6.0d) * (__p3));
            MTVector2 __p4 = (2.0f * p_Points[1]);
            MTVector2 __p5 = p_Points[2] - (__p4 - p_Points[0]);
            MTVector2 __2 = ((MTfloat)((1.0d - p_T) * 6.0d) * (__p5));
            p_Value = __2 + __1;
        }

        public static void EvaluateDerivative2nd(out MTfloat p_Value, MTfloat p_Point1, MTfloat p_Point2, MTfloat p_Point3, MTfloat p_Point4, MTfloat p_T)
        {
            EvaluateDerivative2nd(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }


        public static void EvaluateDerivative2nd(out MTfloat p_Value, MTfloat[] p_Points, MTfloat p_T)
        {
            MTfloat mut = p_T * 6.0f;
            MTfloat __1 = p_Points[2];
            MTfloat __2 = p_Points[1];
            p_Value = ((p_Points[0] + (__1 - __2 * 2.0f)) * (((1.0f - p_T) * 6.0f)) + (p_Points[3] - __1 * 2.0f + __2) * mut);
        }

        public static void EvaluateDerivative2nd(out MTdouble p_Value, MTdouble p_Point1, MTdouble p_Point2, MTdouble p_Point3, MTdouble p_Point4, MTdouble p_T)
        {
            EvaluateDerivative2nd(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }

        public static void EvaluateDerivative2nd(out MTdouble p_Value, MTdouble[] p_Points, MTdouble p_T)
        {
            MTdouble __1 = p_Points[1];
            MTdouble __2 = p_Points[2];
            p_Value = ((p_Points[0] + (__2 - __1 * 2.0d)) * (((1.0d - p_T) * 6.0d)) + (p_Points[3] - __2 * 2.0d + __1) * (p_T * 6.0d));
        }

    }
}
