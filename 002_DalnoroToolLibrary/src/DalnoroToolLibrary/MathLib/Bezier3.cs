/*
 * Evaluates a cubic Bezier curve from four control points at a parameter t. It can return the
 * curve point alone, or also its first and second derivatives with respect to t. Overloads cover
 * Vector3d with double t, Vector3 and Vector2 with float or double t, and float and double
 * scalars. Each overload that takes four separate points packs them into a new array in order,
 * Point1 at index 0, and forwards to the array overload with the same outputs, which does all the
 * arithmetic inline. EvaluateDerivative1st and EvaluateDerivative2nd compute one derivative alone
 * from the same four points. No state is shared, t is never clamped, and every array overload
 * reads indices 0 through 3 only.
 */
using System;
using System.Runtime.InteropServices;

namespace DalnoRo.Framework.MathLib
{
    /// <summary>
    /// Holds only static methods and no fields. Every method writes its results through out
    /// parameters, so a caller can get the value and both derivatives in one call without building
    /// a tuple or struct.
    /// </summary>
    [Serializable()]
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 1)]
    public class Bezier3
    {
        /// <summary>
        /// Packs the four control points into a new array, Point1 at index 0 and Point4 at index 3,
        /// and forwards to the Vector3d array overload that also returns both derivatives. Each
        /// call allocates that four-element array.
        /// </summary>
        public static void Evaluate(out Vector3d p_Value, out Vector3d p_Derivative1st, out Vector3d p_Derivative2nd, Vector3d p_Point1, Vector3d p_Point2, Vector3d p_Point3, Vector3d p_Point4, double p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st, out p_Derivative2nd,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        /// <summary>
        /// Same packing as the wrapper above, forwarding to the array form that returns the point
        /// and first derivative only.
        /// </summary>
        public static void Evaluate(out Vector3d p_Value, out Vector3d p_Derivative1st, Vector3d p_Point1, Vector3d p_Point2, Vector3d p_Point3, Vector3d p_Point4, double p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        /// <summary>
        /// Same packing, forwarding to the array form that returns only the curve point.
        /// </summary>
        public static void Evaluate(out Vector3d p_Value, Vector3d p_Point1, Vector3d p_Point2, Vector3d p_Point3, Vector3d p_Point4, double p_T)
        {
            Evaluate(
                out p_Value, 
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        /// <summary>
        /// Computes the point and both derivatives at p_T from p_Points[0..3]. Elements past index
        /// 3 are ignored. A shorter array throws IndexOutOfRangeException and a null array throws
        /// NullReferenceException, both before any out value is set. p_T is not clamped, so values
        /// outside 0..1 extrapolate the same cubic polynomial.
        /// </summary>
        public static void Evaluate(out Vector3d p_Value, out Vector3d p_Derivative1st, out Vector3d p_Derivative2nd, Vector3d[] p_Points, double p_T)
        {
            // __T is t, __TT is t squared, __iTT is 1 - t and __iT is (1 - t) squared. Every term
            // below reuses these four values, so each power is computed once.
            var __T = p_T;
            var __TT = p_T*p_T;
            var __iTT = 1.0d - __T;
            var __iT = __iTT*__iTT;

            // Bernstein weights: P0 gets (1-t)^3, P1 gets 3(1-t)^2 t, P2 gets 3(1-t) t^2 and P3
            // gets t^3, and together they sum to 1. At t = 0.5 they are 0.125, 0.375, 0.375 and
            // 0.125, so points 0, 1, 2, 3 give 1.5. At t = 0 the result is P0 and at t = 1 it is
            // P3. The terms are added in the order P3, P0, P2, P1, which affects only rounding.
            p_Value =
                                    p_Points[3] * (__T * __TT) +
                         p_Points[0] * (__iTT * __iT) +
                         p_Points[2] * (__iTT * 3.0d * __TT) +
                p_Points[1] * ((__iT * 3.0d) * __T);
            // First derivative is 3(1-t)^2 (P1-P0) + 6(1-t)t (P2-P1) + 3t^2 (P3-P2). __01 is the
            // last term, __pcm the middle one, and the first is formed in the final sum. With
            // points 0, 1, 2, 3 at t = 0.5 this gives 0.75 + 1.5 + 0.75 = 3. At t = 0 it reduces
            // to 3(P1-P0), the start tangent.
            var __pd = (p_Points[3] - p_Points[2]);
            var __01 = (__TT * 3.0d) * __pd;
            var __pc = p_Points[2] - p_Points[1];
            // Here __iT6 is 6(1 - t) without the factor t, because the second derivative below
            // reuses it as its start weight. The t is multiplied in on the next line instead.
            var __iT6 = __iTT * 6.0d;
            var __pcm = (__iT6 * __T) * __pc;
            var __pb = p_Points[1] - p_Points[0];
            var __iT3 = __iT * 3.0d;
            p_Derivative1st = ((__iT3 * __pb) + __pcm + __01);
            // Second derivative is 6(1-t)(P2 - 2P1 + P0) + 6t(P3 - 2P2 + P1), a linear blend of
            // the second differences at the start and the end. For evenly spaced points both
            // differences are zero, so the result is zero for every t.
            var __d2p = 2.0d*p_Points[2];
            var __2p = p_Points[3] - __d2p + p_Points[1];
            var __T6 = (__T * 6.0d) * __2p;
            var __d1p = 2.0d*p_Points[1];
            var __1p = p_Points[2] - __d1p + p_Points[0];
            p_Derivative2nd = ((__iT6 * __1p) + __T6);
        }

        /// <summary>
        /// Point and first derivative with the same formulas as the three-output overload, with no
        /// second derivative.
        /// </summary>
        public static void Evaluate(out Vector3d p_Value, out Vector3d p_Derivative1st, Vector3d[] p_Points, double p_T)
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
            // Unlike the three-output overload, __iT6 already includes the factor t here, so __pcm
            // multiplies it by the difference only. Both forms must keep t in exactly one place.
            var __iT6 = (__iTT * 6.0d) * __T;
            var __pcm = __iT6 * __pc;
            var __pb = p_Points[1] - p_Points[0];
            var __iT3 = __iT * 3.0d;
            p_Derivative1st = ((__iT3 * __pb) + __pcm + __01);
        }

        /// <summary>
        /// Point only, using the same Bernstein weights; no difference vectors are formed.
        /// </summary>
        public static void Evaluate(out Vector3d p_Value, Vector3d[] p_Points, double p_T)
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

        /// <summary>
        /// Float Vector3 wrapper: packs the four points into a new array, Point1 at index 0, and
        /// forwards to the float array overload with both derivatives.
        /// </summary>
        public static void Evaluate(out Vector3 p_Value, out Vector3 p_Derivative1st, out Vector3 p_Derivative2nd, Vector3 p_Point1, Vector3 p_Point2, Vector3 p_Point3, Vector3 p_Point4, float p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st, out p_Derivative2nd,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        /// <summary>
        /// Packs the points and forwards to the float Vector3 overload that returns the point and
        /// first derivative.
        /// </summary>
        public static void Evaluate(out Vector3 p_Value, out Vector3 p_Derivative1st, Vector3 p_Point1, Vector3 p_Point2, Vector3 p_Point3, Vector3 p_Point4, float p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        /// <summary>
        /// Packs the points and forwards to the float Vector3 overload that returns only the point.
        /// </summary>
        public static void Evaluate(out Vector3 p_Value, Vector3 p_Point1, Vector3 p_Point2, Vector3 p_Point3, Vector3 p_Point4, float p_T)
        {
            Evaluate(
                out p_Value,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        /// <summary>
        /// Float counterpart of the Vector3d evaluation, with the same weights, derivative terms
        /// and index rules. Every product stays in single precision.
        /// </summary>
        public static void Evaluate(out Vector3 p_Value, out Vector3 p_Derivative1st, out Vector3 p_Derivative2nd, Vector3[] p_Points, float p_T)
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
            // As in the Vector3d version, __iT6 is 6(1 - t) so it can serve both the middle
            // first-derivative term and the start weight of the second derivative.
            var __iT6 = (__iTT * 6.0f);
            var __pcm = (__iT6 * __T) * __pc;
            var __pb = p_Points[1] - p_Points[0];
            var __iT3 = __iT * 3.0f;
            p_Derivative1st = ((__iT3 * __pb) + __pcm + __01);
            // Builds the second differences P3 - 2P2 + P1 and P2 - 2P1 + P0, weighted by 6t and
            // 6(1 - t). At t = 1 only the end difference remains, scaled by 6.
            var __d2p = 2.0f * p_Points[2];
            var __2p = p_Points[3] - __d2p + p_Points[1];
            var __T6 = (__T * 6.0f) * __2p;
            var __d1p = 2.0f * p_Points[1];
            var __1p = p_Points[2] - __d1p + p_Points[0];
            p_Derivative2nd = ((__iT6 * __1p) + __T6);
        }

        /// <summary>
        /// Float point and first derivative. __iT6 includes t here, matching the other two-output
        /// overloads.
        /// </summary>
        public static void Evaluate(out Vector3 p_Value, out Vector3 p_Derivative1st, Vector3[] p_Points, float p_T)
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

        /// <summary>
        /// Float point only, same weights as the vector overloads above.
        /// </summary>
        public static void Evaluate(out Vector3 p_Value, Vector3[] p_Points, float p_T)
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

        /// <summary>
        /// Vector3 points with a double parameter. Packs them into a new array and forwards to the
        /// mixed-precision array overload.
        /// </summary>
        public static void Evaluate(out Vector3 p_Value, out Vector3 p_Derivative1st, out Vector3 p_Derivative2nd, Vector3 p_Point1, Vector3 p_Point2, Vector3 p_Point3, Vector3 p_Point4, double p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st, out p_Derivative2nd,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        /// <summary>
        /// Packs the points and forwards to the mixed-precision overload that returns the point and
        /// first derivative.
        /// </summary>
        public static void Evaluate(out Vector3 p_Value, out Vector3 p_Derivative1st, Vector3 p_Point1, Vector3 p_Point2, Vector3 p_Point3, Vector3 p_Point4, double p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        /// <summary>
        /// Packs the points and forwards to the mixed-precision overload that returns only the
        /// point.
        /// </summary>
        public static void Evaluate(out Vector3 p_Value, Vector3 p_Point1, Vector3 p_Point2, Vector3 p_Point3, Vector3 p_Point4, double p_T)
        {
            Evaluate(
                out p_Value,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        /// <summary>
        /// Mixed precision: each scalar weight is formed in double from p_T and cast to float just
        /// before it scales a float vector. Sums and differences of points stay float, and the
        /// powers of t are rounded to float once, at the cast.
        /// </summary>
        public static void Evaluate(out Vector3 p_Value, out Vector3 p_Derivative1st, out Vector3 p_Derivative2nd, Vector3[] p_Points, double p_T)
        {
            var __T = p_T;
            var __TT = p_T * p_T;
            var __iTT = 1.0d - __T;
            var __iT = __iTT * __iTT;

            p_Value =
                                    p_Points[3] * (float)(__T * __TT) +
                         p_Points[0] * (float)(__iTT * __iT) +
                         p_Points[2] * (float)(__iTT * 3.0d * __TT) +
                p_Points[1] * (float)((__iT * 3.0d) * __T);
            var __pd = (p_Points[3] - p_Points[2]);
            var __01 = (float)(__TT * 3.0d) * __pd;
            var __pc = p_Points[2] - p_Points[1];
            // __iT6 stays a double 6(1 - t). For the middle first-derivative term it is cast with
            // t folded in; for the start weight of the second derivative it is cast alone.
            var __iT6 = __iTT * 6.0d;
            var __pcm = (float)(__iT6 * __T) * __pc;
            var __pb = p_Points[1] - p_Points[0];
            var __iT3 = __iT * 3.0d;
            p_Derivative1st = (((float)__iT3 * __pb) + __pcm + __01);
            // Doubling a control point uses a float literal because the points are float vectors.
            // Only the weights 6t and 6(1 - t) come from double.
            var __d2p = 2.0f * p_Points[2];
            var __2p = p_Points[3] - __d2p + p_Points[1];
            var __T6 = (float)(__T * 6.0d) * __2p;
            var __d1p = 2.0f * p_Points[1];
            var __1p = p_Points[2] - __d1p + p_Points[0];
            p_Derivative2nd = (((float)__iT6 * __1p) + __T6);
        }

        /// <summary>
        /// Point and first derivative with double weights cast to float. __iT6 is still 6(1 - t)
        /// here, and t is multiplied in before the cast.
        /// </summary>
        public static void Evaluate(out Vector3 p_Value, out Vector3 p_Derivative1st, Vector3[] p_Points, double p_T)
        {
            var __T = p_T;
            var __TT = p_T * p_T;
            var __iTT = 1.0d - __T;
            var __iT = __iTT * __iTT;

            p_Value =
                                    p_Points[3] * (float)(__T * __TT) +
                         p_Points[0] * (float)(__iTT * __iT) +
                         p_Points[2] * (float)(__iTT * 3.0d * __TT) +
                p_Points[1] * (float)((__iT * 3.0d) * __T);
            var __pd = (p_Points[3] - p_Points[2]);
            var __01 = (float)(__TT * 3.0d) * __pd;
            var __pc = p_Points[2] - p_Points[1];
            var __iT6 = __iTT * 6.0d;
            var __pcm = (float)(__iT6 * __T) * __pc;
            var __pb = p_Points[1] - p_Points[0];
            var __iT3 = __iT * 3.0d;
            p_Derivative1st = (((float)__iT3 * __pb) + __pcm + __01);
        }

        /// <summary>
        /// Point only, with each double weight cast to float per term.
        /// </summary>
        public static void Evaluate(out Vector3 p_Value, Vector3[] p_Points, double p_T)
        {
            var __T = p_T;
            var __TT = p_T * p_T;
            var __iTT = 1.0d - __T;
            var __iT = __iTT * __iTT;

            p_Value =
                                    p_Points[3] * (float)(__T * __TT) +
                         p_Points[0] * (float)(__iTT * __iT) +
                         p_Points[2] * (float)(__iTT * 3.0d * __TT) +
                p_Points[1] * (float)((__iT * 3.0d) * __T);
        }

        /// <summary>
        /// Vector2 overloads repeat the Vector3 ones term for term. This wrapper packs the four
        /// points into a new array and forwards to the full float overload.
        /// </summary>
        public static void Evaluate(out Vector2 p_Value, out Vector2 p_Derivative1st, out Vector2 p_Derivative2nd, Vector2 p_Point1, Vector2 p_Point2, Vector2 p_Point3, Vector2 p_Point4, float p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st, out p_Derivative2nd,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        /// <summary>
        /// Packs the points and forwards to the float Vector2 overload that returns the point and
        /// first derivative.
        /// </summary>
        public static void Evaluate(out Vector2 p_Value, out Vector2 p_Derivative1st, Vector2 p_Point1, Vector2 p_Point2, Vector2 p_Point3, Vector2 p_Point4, float p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        /// <summary>
        /// Packs the points and forwards to the float Vector2 overload that returns only the point.
        /// </summary>
        public static void Evaluate(out Vector2 p_Value, Vector2 p_Point1, Vector2 p_Point2, Vector2 p_Point3, Vector2 p_Point4, float p_T)
        {
            Evaluate(
                out p_Value,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        /// <summary>
        /// Float Vector2 point and both derivatives, with the same structure as the float Vector3
        /// overload, including __iT6 = 6(1 - t) shared by both derivatives.
        /// </summary>
        public static void Evaluate(out Vector2 p_Value, out Vector2 p_Derivative1st, out Vector2 p_Derivative2nd, Vector2[] p_Points, float p_T)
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

        /// <summary>
        /// Float Vector2 point and first derivative; __iT6 includes t here.
        /// </summary>
        public static void Evaluate(out Vector2 p_Value, out Vector2 p_Derivative1st, Vector2[] p_Points, float p_T)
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

        /// <summary>
        /// Float Vector2 point only.
        /// </summary>
        public static void Evaluate(out Vector2 p_Value, Vector2[] p_Points, float p_T)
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

        /// <summary>
        /// Vector2 points with double t, forwarded through a new array to the mixed-precision
        /// overload.
        /// </summary>
        public static void Evaluate(out Vector2 p_Value, out Vector2 p_Derivative1st, out Vector2 p_Derivative2nd, Vector2 p_Point1, Vector2 p_Point2, Vector2 p_Point3, Vector2 p_Point4, double p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st, out p_Derivative2nd,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        /// <summary>
        /// Packs the points and forwards to the mixed-precision Vector2 overload that returns the
        /// point and first derivative.
        /// </summary>
        public static void Evaluate(out Vector2 p_Value, out Vector2 p_Derivative1st, Vector2 p_Point1, Vector2 p_Point2, Vector2 p_Point3, Vector2 p_Point4, double p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        /// <summary>
        /// Packs the points and forwards to the mixed-precision Vector2 overload that returns only
        /// the point.
        /// </summary>
        public static void Evaluate(out Vector2 p_Value, Vector2 p_Point1, Vector2 p_Point2, Vector2 p_Point3, Vector2 p_Point4, double p_T)
        {
            Evaluate(
                out p_Value,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        /// <summary>
        /// Mixed precision as in the Vector3 double-parameter overload: weights in double, each
        /// cast to float before it scales a float vector.
        /// </summary>
        public static void Evaluate(out Vector2 p_Value, out Vector2 p_Derivative1st, out Vector2 p_Derivative2nd, Vector2[] p_Points, double p_T)
        {
            var __T = p_T;
            var __TT = p_T * p_T;
            var __iTT = 1.0d - __T;
            var __iT = __iTT * __iTT;

            p_Value =
                p_Points[3] * (float)(__T * __TT) +
                         p_Points[0] * (float)(__iTT * __iT) +
                         p_Points[2] * (float)(__iTT * 3.0d * __TT) +
                p_Points[1] * (float)((__iT * 3.0d) * __T);
            var __pd = (p_Points[3] - p_Points[2]);
            var __01 = (float)(__TT * 3.0d) * __pd;
            var __pc = p_Points[2] - p_Points[1];
            var __iT6 = __iTT * 6.0d;
            var __pcm = (float)(__iT6 * __T) * __pc;
            var __pb = p_Points[1] - p_Points[0];
            var __iT3 = __iT * 3.0d;
            p_Derivative1st = (((float)__iT3 * __pb) + __pcm + __01);
            var __d2p = 2.0f * p_Points[2];
            var __2p = p_Points[3] - __d2p + p_Points[1];
            var __T6 = (float)(__T * 6.0d) * __2p;
            var __d1p = 2.0f * p_Points[1];
            var __1p = p_Points[2] - __d1p + p_Points[0];
            p_Derivative2nd = (((float)__iT6 * __1p) + __T6);
        }

        /// <summary>
        /// Point and first derivative with double weights cast to float.
        /// </summary>
        public static void Evaluate(out Vector2 p_Value, out Vector2 p_Derivative1st, Vector2[] p_Points, double p_T)
        {
            var __T = p_T;
            var __TT = p_T * p_T;
            var __iTT = 1.0d - __T;
            var __iT = __iTT * __iTT;

            p_Value =
                p_Points[3] * (float)(__T * __TT) +
                         p_Points[0] * (float)(__iTT * __iT) +
                         p_Points[2] * (float)(__iTT * 3.0d * __TT) +
                p_Points[1] * (float)((__iT * 3.0d) * __T);
            var __pd = (p_Points[3] - p_Points[2]);
            var __01 = (float)(__TT * 3.0d) * __pd;
            var __pc = p_Points[2] - p_Points[1];
            // In this two-output form __iT6 is 6(1 - t)t and is cast as a whole. In the
            // three-output form, t is multiplied into __iT6 inside the cast.
            var __iT6 = (__iTT * 6.0d) * __T;
            var __pcm = (float)__iT6 * __pc;
            var __pb = p_Points[1] - p_Points[0];
            var __iT3 = __iT * 3.0d;
            p_Derivative1st = (((float)__iT3 * __pb) + __pcm + __01);
        }

        /// <summary>
        /// Point only, with double weights cast to float.
        /// </summary>
        public static void Evaluate(out Vector2 p_Value, Vector2[] p_Points, double p_T)
        {
            var __T = p_T;
            var __TT = p_T * p_T;
            var __iTT = 1.0d - __T;
            var __iT = __iTT * __iTT;

            p_Value =
                p_Points[3] * (float)(__T * __TT) +
                         p_Points[0] * (float)(__iTT * __iT) +
                         p_Points[2] * (float)(__iTT * 3.0d * __TT) +
                p_Points[1] * (float)((__iT * 3.0d) * __T);
        }

        /// <summary>
        /// Scalar float wrapper: packs the four values into a new array and forwards to the
        /// overload with both derivatives.
        /// </summary>
        public static void Evaluate(out float p_Value, out float p_Derivative1st, out float p_Derivative2nd, float p_Point1, float p_Point2, float p_Point3, float p_Point4, float p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st, out p_Derivative2nd,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        /// <summary>
        /// Packs the values and forwards to the scalar float overload that returns the value and
        /// first derivative.
        /// </summary>
        public static void Evaluate(out float p_Value, out float p_Derivative1st, float p_Point1, float p_Point2, float p_Point3, float p_Point4, float p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        /// <summary>
        /// Packs the values and forwards to the scalar float overload that returns only the value.
        /// </summary>
        public static void Evaluate(out float p_Value, float p_Point1, float p_Point2, float p_Point3, float p_Point4, float p_T)
        {
            Evaluate(
                out p_Value,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        /// <summary>
        /// Scalar float value and both derivatives. The value terms are listed in the order P1, P0,
        /// P2, P3, but the weights are the same Bernstein weights as in the vector forms. With
        /// values 0, 1, 2, 3 at t = 0.5 this gives value 1.5, first derivative 3 and second
        /// derivative 0.
        /// </summary>
        public static void Evaluate(out float p_Value, out float p_Derivative1st, out float p_Derivative2nd, float[] p_Points, float p_T)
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
            // __pc holds P1 and __pb holds P2. Caching them lets both derivative expressions read
            // each middle value once.
            float __pc = p_Points[1];
            float __pb = p_Points[2];
            // Written as one expression: (P1-P0) times 3(1-t)^2, plus (P2-P1) times 6(1-t)t, plus
            // (P3-P2) times 3t^2. With values 0, 0, 1, 1 at t = 0.5 this gives 0 + 1.5 + 0 = 1.5.
            p_Derivative1st = (__pc - p_Points[0]) * (__iT * 3.0f) + ((__iTT * 6.0f) * __T) * (__pb - __pc) + (p_Points[3] - __pb) * (__TT * 3.0f);
            // End second difference P3 - 2P2 + P1 weighted by 6t, plus start second difference P0
            // + P2 - 2P1 weighted by 6(1 - t). With values 0, 0, 1, 1 this gives 6 at t = 0 and -6
            // at t = 1.
            p_Derivative2nd = (p_Points[3] - __pb * 2.0f + __pc) * (__T * 6.0f) + (p_Points[0] + (__pb - __pc * 2.0f)) * (__iTT * 6.0f);
        }

        /// <summary>
        /// Scalar float value and first derivative, with the same expressions as the three-output
        /// overload.
        /// </summary>
        public static void Evaluate(out float p_Value, out float p_Derivative1st, float[] p_Points, float p_T)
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
            float __pc = p_Points[1];
            float __pb = p_Points[2];
            p_Derivative1st = (__pc - p_Points[0]) * (__iT * 3.0f) + ((__iTT * 6.0f) * __T) * (__pb - __pc) + (p_Points[3] - __pb) * (__TT * 3.0f);
        }

        /// <summary>
        /// Scalar float value only.
        /// </summary>
        public static void Evaluate(out float p_Value, float[] p_Points, float p_T)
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

        /// <summary>
        /// Scalar double wrapper: packs the four values into a new array and forwards to the double
        /// overload with both derivatives.
        /// </summary>
        public static void Evaluate(out double p_Value, out double p_Derivative1st, out double p_Derivative2nd, double p_Point1, double p_Point2, double p_Point3, double p_Point4, double p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st, out p_Derivative2nd,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        /// <summary>
        /// Packs the values and forwards to the double overload that returns the value and first
        /// derivative.
        /// </summary>
        public static void Evaluate(out double p_Value, out double p_Derivative1st, double p_Point1, double p_Point2, double p_Point3, double p_Point4, double p_T)
        {
            Evaluate(
                out p_Value, out p_Derivative1st,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        /// <summary>
        /// Packs the values and forwards to the double overload that returns only the value.
        /// </summary>
        public static void Evaluate(out double p_Value, double p_Point1, double p_Point2, double p_Point3, double p_Point4, double p_T)
        {
            Evaluate(
                out p_Value,
                new[] { p_Point1, p_Point2, p_Point3, p_Point4 },
                p_T);
        }

        /// <summary>
        /// Double scalar value and both derivatives; it matches the float scalar overload except
        /// for precision.
        /// </summary>
        public static void Evaluate(out double p_Value, out double p_Derivative1st, out double p_Derivative2nd, double[] p_Points, double p_T)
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
            // As in the float form, __pc is P1 and __pb is P2.
            double __pc = p_Points[1];
            double __pb = p_Points[2];
            p_Derivative1st = (__pc - p_Points[0]) * (__iT * 3.0d) + ((__iTT * 6.0d) * __T) * (__pb - __pc) + (p_Points[3] - __pb) * (__TT * 3.0d);
            p_Derivative2nd = (p_Points[3] - __pb * 2.0d + __pc) * (__T * 6.0d) + (p_Points[0] + (__pb - __pc * 2.0d)) * (__iTT * 6.0d);
        }

        /// <summary>
        /// Double scalar value and first derivative.
        /// </summary>
        public static void Evaluate(out double p_Value, out double p_Derivative1st, double[] p_Points, double p_T)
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
            double __pc = p_Points[1];
            double __pb = p_Points[2];
            p_Derivative1st = (__pc - p_Points[0]) * (__iT * 3.0d) + ((__iTT * 6.0d) * __T) * (__pb - __pc) + (p_Points[3] - __pb) * (__TT * 3.0d);
        }

        /// <summary>
        /// Double scalar value only.
        /// </summary>
        public static void Evaluate(out double p_Value, double[] p_Points, double p_T)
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

        /// <summary>
        /// Packs the four Vector3d points into a new array and forwards to the array overload that
        /// returns only the first derivative.
        /// </summary>
        public static void EvaluateDerivative1st(out Vector3d p_Value, Vector3d p_Point1, Vector3d p_Point2, Vector3d p_Point3, Vector3d p_Point4, double p_T)
        {
            EvaluateDerivative1st(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }

        /// <summary>
        /// First derivative alone, without computing the curve point. It reads p_Points[0..3] with
        /// the same out-of-range and null behaviour as Evaluate. The terms are grouped differently
        /// from Evaluate, so the two results can differ in the last bits.
        /// </summary>
        public static void EvaluateDerivative1st(out Vector3d p_Value, Vector3d[] p_Points, double p_T)
        {
            // __p1, __p2 and __p3 are the forward differences P3-P2, P2-P1 and P1-P0. __p1 belongs
            // to the last segment and __p3 to the first.
            Vector3d __p1 = p_Points[3] - p_Points[2];
            Vector3d __p2 = p_Points[2] - p_Points[1];
            Vector3d __p3 = p_Points[1] - p_Points[0];
            double __inv_T = (1.0d - p_T);
            // Computes 3(1-t)^2 (P1-P0) + 6(1-t)t (P2-P1) + 3t^2 (P3-P2). At t = 0 only the first
            // term remains, giving 3(P1-P0); at t = 1 only the last remains, giving 3(P3-P2).
            p_Value = (__inv_T * 3.0d) * __inv_T * __p3 + (__inv_T * 6.0d) * p_T * __p2 + (p_T * 3.0d) * p_T * __p1;
        }


        /// <summary>
        /// Float Vector3 wrapper: packs the points into a new array and forwards to the float
        /// first-derivative overload.
        /// </summary>
        public static void EvaluateDerivative1st(out Vector3 p_Value, Vector3 p_Point1, Vector3 p_Point2, Vector3 p_Point3, Vector3 p_Point4, float p_T)
        {
            EvaluateDerivative1st(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }

        /// <summary>
        /// Same differences and weights as the Vector3d overload, in float.
        /// </summary>
        public static void EvaluateDerivative1st(out Vector3 p_Value, Vector3[] p_Points, float p_T)
        {
            Vector3 __p1 = p_Points[3] - p_Points[2];
            Vector3 __p2 = p_Points[2] - p_Points[1];
            Vector3 __p3 = p_Points[1] - p_Points[0];
            float __inv_T = (1.0f - p_T);
            p_Value = (__inv_T * 3.0f) * __inv_T * __p3 + (__inv_T * 6.0f) * p_T * __p2 + (p_T * 3.0f) * p_T * __p1;
        }

        /// <summary>
        /// Vector3 points with double t, forwarded through a new array.
        /// </summary>
        public static void EvaluateDerivative1st(out Vector3 p_Value, Vector3 p_Point1, Vector3 p_Point2, Vector3 p_Point3, Vector3 p_Point4, double p_T)
        {
            EvaluateDerivative1st(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }

        /// <summary>
        /// Differences of the float points are float; only the three weights are formed in double.
        /// </summary>
        public static void EvaluateDerivative1st(out Vector3 p_Value, Vector3[] p_Points, double p_T)
        {
            Vector3 __p1 = p_Points[3] - p_Points[2];
            Vector3 __p2 = p_Points[2] - p_Points[1];
            Vector3 __p3 = p_Points[1] - p_Points[0];
            double __inv_T = (1.0d - p_T);
            // Each weight is cast to float before it scales its difference vector.
            p_Value = (float)((__inv_T * 3.0d) * __inv_T) * __p3 + (float)((__inv_T * 6.0d) * p_T) * __p2 + (float)((p_T * 3.0d) * p_T) * __p1;
        }

        /// <summary>
        /// Float Vector2 wrapper, forwarded through a new array.
        /// </summary>
        public static void EvaluateDerivative1st(out Vector2 p_Value, Vector2 p_Point1, Vector2 p_Point2, Vector2 p_Point3, Vector2 p_Point4, float p_T)
        {
            EvaluateDerivative1st(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }

        /// <summary>
        /// Same first-derivative formula for Vector2 in float.
        /// </summary>
        public static void EvaluateDerivative1st(out Vector2 p_Value, Vector2[] p_Points, float p_T)
        {
            Vector2 __p1 = p_Points[3] - p_Points[2];
            Vector2 __p2 = p_Points[2] - p_Points[1];
            Vector2 __p3 = p_Points[1] - p_Points[0];
            float __inv_T = (1.0f - p_T);
            p_Value = (__inv_T * 3.0f) * __inv_T * __p3 + (__inv_T * 6.0f) * p_T * __p2 + (p_T * 3.0f) * p_T * __p1;
        }

        /// <summary>
        /// Vector2 points with double t, forwarded through a new array.
        /// </summary>
        public static void EvaluateDerivative1st(out Vector2 p_Value, Vector2 p_Point1, Vector2 p_Point2, Vector2 p_Point3, Vector2 p_Point4, double p_T)
        {
            EvaluateDerivative1st(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }

        /// <summary>
        /// Vector2 first derivative with double weights, each cast to float before scaling.
        /// </summary>
        public static void EvaluateDerivative1st(out Vector2 p_Value, Vector2[] p_Points, double p_T)
        {
            Vector2 __p1 = p_Points[3] - p_Points[2];
            Vector2 __p2 = p_Points[2] - p_Points[1];
            Vector2 __p3 = p_Points[1] - p_Points[0];
            double __inv_T = (1.0d - p_T);
            p_Value = (float)((__inv_T * 3.0d) * __inv_T) * __p3 + (float)((__inv_T * 6.0d) * p_T) * __p2 + (float)((p_T * 3.0d) * p_T) * __p1;
        }

        /// <summary>
        /// Scalar float wrapper, forwarded through a new array.
        /// </summary>
        public static void EvaluateDerivative1st(out float p_Value, float p_Point1, float p_Point2, float p_Point3, float p_Point4, float p_T)
        {
            EvaluateDerivative1st(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }

        /// <summary>
        /// Scalar float first derivative. __pc is P1 and __pb is P2, as in the scalar Evaluate
        /// overloads.
        /// </summary>
        public static void EvaluateDerivative1st(out float p_Value, float[] p_Points, float p_T)
        {
            float __inv_T = (1.0f - p_T);
            float __pc = p_Points[1];
            float __pb = p_Points[2];
            // With values 0, 3, 3, 0 the result is 9 at t = 0, 0 at t = 0.5 and -9 at t = 1.
            p_Value = (__pc - p_Points[0]) * (((__inv_T * 3.0f) * __inv_T)) + ((__inv_T * 6.0f) * p_T) * (__pb - __pc) + (p_Points[3] - __pb) * (((p_T * 3.0f) * p_T));
        }

        /// <summary>
        /// Scalar double wrapper, forwarded through a new array.
        /// </summary>
        public static void EvaluateDerivative1st(out double p_Value, double p_Point1, double p_Point2, double p_Point3, double p_Point4, double p_T)
        {
            EvaluateDerivative1st(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }

        /// <summary>
        /// Scalar double first derivative, with the same expression as the float one.
        /// </summary>
        public static void EvaluateDerivative1st(out double p_Value, double[] p_Points, double p_T)
        {
            double __inv_T = (1.0d - p_T);
            double __pc = p_Points[1];
            double __pb = p_Points[2];
            p_Value = (__pc - p_Points[0]) * (((__inv_T * 3.0d) * __inv_T)) + ((__inv_T * 6.0d) * p_T) * (__pb - __pc) + (p_Points[3] - __pb) * (((p_T * 3.0d) * p_T));
        }



        /// <summary>
        /// Packs the four Vector3d points into a new array and forwards to the second-derivative
        /// array overload.
        /// </summary>
        public static void EvaluateDerivative2nd(out Vector3d p_Value, Vector3d p_Point1, Vector3d p_Point2, Vector3d p_Point3, Vector3d p_Point4, double p_T)
        {
            EvaluateDerivative2nd(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }

        /// <summary>
        /// Second derivative alone: 6t times the end second difference plus 6(1 - t) times the
        /// start one, which makes it linear in t.
        /// </summary>
        public static void EvaluateDerivative2nd(out Vector3d p_Value, Vector3d[] p_Points, double p_T)
        {
            Vector3d __p1 = p_Points[1];
            Vector3d __p2 = (2.0d * p_Points[2]);
            // __p3 = P3 - (2P2 - P1), which equals P3 - 2P2 + P1. The parentheses change only the
            // order of the vector operations.
            Vector3d __p3 = p_Points[3] - (__p2 - __p1);
            Vector3d __1 = ((p_T * 6.0d) * (__p3));
            Vector3d __p4 = (2.0d * p_Points[1]);
            // __p5 = P2 - (2P1 - P0), the start second difference P2 - 2P1 + P0.
            Vector3d __p5 = p_Points[2] - (__p4 - p_Points[0]);
            Vector3d __2 = (((1.0d - p_T) * 6.0d) * (__p5));
            p_Value = __2 + __1;
        }

        /// <summary>
        /// Float Vector3 wrapper, forwarded through a new array.
        /// </summary>
        public static void EvaluateDerivative2nd(out Vector3 p_Value, Vector3 p_Point1, Vector3 p_Point2, Vector3 p_Point3, Vector3 p_Point4, float p_T)
        {
            EvaluateDerivative2nd(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }

        public static void EvaluateDerivative2nd(out Vector3 p_Value, Vector3[] p_Points, float p_T)
        {
            // mut holds 6t, the weight of the end second difference.
            float mut = p_T * 6.0f;
            Vector3 __p1 = p_Points[1];
            Vector3 __p2 = (2.0f * p_Points[2]);
            Vector3 __p3 = p_Points[3] - (__p2 - __p1);
            Vector3 __1 = (mut * (__p3));
            Vector3 __p4 = (2.0f * p_Points[1]);
            Vector3 __p5 = p_Points[2] - (__p4 - p_Points[0]);
            Vector3 __2 = (((1.0f - p_T) * 6.0f) * (__p5));
            p_Value = __2 + __1;
        }

        /// <summary>
        /// Vector3 points with double t, forwarded through a new array.
        /// </summary>
        public static void EvaluateDerivative2nd(out Vector3 p_Value, Vector3 p_Point1, Vector3 p_Point2, Vector3 p_Point3, Vector3 p_Point4, double p_T)
        {
            EvaluateDerivative2nd(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }

        /// <summary>
        /// Float points with double t: the weights 6t and 6(1 - t) are computed in double and cast
        /// to float, while the doubling of points uses a float literal.
        /// </summary>
        public static void EvaluateDerivative2nd(out Vector3 p_Value, Vector3[] p_Points, double p_T)
        {
            Vector3 __p1 = p_Points[1];
            Vector3 __p2 = (2.0f * p_Points[2]);
            Vector3 __p3 = p_Points[3] - (__p2 - __p1);
            Vector3 __1 = ((float)(p_T * 6.0d) * (__p3));
            Vector3 __p4 = (2.0f * p_Points[1]);
            Vector3 __p5 = p_Points[2] - (__p4 - p_Points[0]);
            Vector3 __2 = ((float)((1.0d - p_T) * 6.0d) * (__p5));
            p_Value = __2 + __1;
        }

        /// <summary>
        /// Float Vector2 wrapper, forwarded through a new array.
        /// </summary>
        public static void EvaluateDerivative2nd(out Vector2 p_Value, Vector2 p_Point1, Vector2 p_Point2, Vector2 p_Point3, Vector2 p_Point4, float p_T)
        {
            EvaluateDerivative2nd(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }

        /// <summary>
        /// Same second-derivative formula for Vector2 in float, with mut as 6t.
        /// </summary>
        public static void EvaluateDerivative2nd(out Vector2 p_Value, Vector2[] p_Points, float p_T)
        {
            float mut = p_T * 6.0f;
            Vector2 __p1 = p_Points[1];
            Vector2 __p2 = (2.0f * p_Points[2]);
            Vector2 __p3 = p_Points[3] - (__p2 - __p1);
            Vector2 __1 = (mut * (__p3));
            Vector2 __p4 = (2.0f * p_Points[1]);
            Vector2 __p5 = p_Points[2] - (__p4 - p_Points[0]);
            Vector2 __2 = (((1.0f - p_T) * 6.0f) * (__p5));
            p_Value = __2 + __1;
        }

        /// <summary>
        /// Vector2 points with double t, forwarded through a new array.
        /// </summary>
        public static void EvaluateDerivative2nd(out Vector2 p_Value, Vector2 p_Point1, Vector2 p_Point2, Vector2 p_Point3, Vector2 p_Point4, double p_T)
        {
            EvaluateDerivative2nd(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }

        /// <summary>
        /// Vector2 second derivative with double weights cast to float.
        /// </summary>
        public static void EvaluateDerivative2nd(out Vector2 p_Value, Vector2[] p_Points, double p_T)
        {
            Vector2 __p1 = p_Points[1];
            Vector2 __p2 = (2.0f * p_Points[2]);
            Vector2 __p3 = p_Points[3] - (__p2 - __p1);
            Vector2 __1 = ((float)(p_T * 6.0d) * (__p3));
            Vector2 __p4 = (2.0f * p_Points[1]);
            Vector2 __p5 = p_Points[2] - (__p4 - p_Points[0]);
            Vector2 __2 = ((float)((1.0d - p_T) * 6.0d) * (__p5));
            p_Value = __2 + __1;
        }

        /// <summary>
        /// Scalar float wrapper, forwarded through a new array.
        /// </summary>
        public static void EvaluateDerivative2nd(out float p_Value, float p_Point1, float p_Point2, float p_Point3, float p_Point4, float p_T)
        {
            EvaluateDerivative2nd(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }


        /// <summary>
        /// Scalar float second derivative. Here __1 holds P2 and __2 holds P1, so the first product
        /// is the start second difference P0 + P2 - 2P1.
        /// </summary>
        public static void EvaluateDerivative2nd(out float p_Value, float[] p_Points, float p_T)
        {
            float mut = p_T * 6.0f;
            float __1 = p_Points[2];
            float __2 = p_Points[1];
            p_Value = ((p_Points[0] + (__1 - __2 * 2.0f)) * (((1.0f - p_T) * 6.0f)) + (p_Points[3] - __1 * 2.0f + __2) * mut);
        }

        /// <summary>
        /// Scalar double wrapper, forwarded through a new array.
        /// </summary>
        public static void EvaluateDerivative2nd(out double p_Value, double p_Point1, double p_Point2, double p_Point3, double p_Point4, double p_T)
        {
            EvaluateDerivative2nd(out p_Value, new[] { p_Point1, p_Point2, p_Point3, p_Point4 }, p_T);
        }

        /// <summary>
        /// Uses the same formula as the float scalar form, but __1 and __2 are swapped: here __1 is
        /// P1 and __2 is P2. Code copied between the two must follow the swap. Values 0, 0, 1, 1
        /// give 6 at t = 0 and -6 at t = 1.
        /// </summary>
        public static void EvaluateDerivative2nd(out double p_Value, double[] p_Points, double p_T)
        {
            double __1 = p_Points[1];
            double __2 = p_Points[2];
            p_Value = ((p_Points[0] + (__2 - __1 * 2.0d)) * (((1.0d - p_T) * 6.0d)) + (p_Points[3] - __2 * 2.0d + __1) * (p_T * 6.0d));
        }

    }
}
