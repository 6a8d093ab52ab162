using DalnoRo.Framework.MathLib;
using Xunit;

public class MathLibTests
{
    [Fact]
    public void Bezier3_double_value_and_derivatives()
    {
        // At t = 0.5 the weights are 1/8, 3/8, 3/8, 1/8, so X = (0 + 3·1 + 3·3 + 4)/8 = 2, Y =
        // (3·2 + 3·2)/8 = 1.5 and Z = 1/8.
        var p0 = new Vector3d(0, 0, 0); var p1 = new Vector3d(1, 2, 0); var p2 = new Vector3d(3, 2, 0); var p3 = new Vector3d(4, 0, 1);
        Vector3d v, d1, d2;
        Bezier3.Evaluate(out v, out d1, out d2, p0, p1, p2, p3, 0.5);
        // B(t) = (1-t)^3 P0 + 3(1-t)^2 t P1 + 3(1-t) t^2 P2 + t^3 P3
        Assert.Equal(2.0, v.X, 9); Assert.Equal(1.5, v.Y, 9); Assert.Equal(0.125, v.Z, 9);
        // B'(t) = 3(1-t)^2 (P1-P0) + 6(1-t)t (P2-P1) + 3t^2 (P3-P2)
        Assert.Equal(0.75 * 1 + 1.5 * 2 + 0.75 * 1, d1.X, 9); Assert.Equal(0.75 * 2 + 0 - 0.75 * 2, d1.Y, 9); Assert.Equal(0.75, d1.Z, 9);
        // B''(t) = 6(1-t)(P2-2P1+P0) + 6t(P3-2P2+P1)
        Assert.Equal(3 * 1 + 3 * -1, d2.X, 9); Assert.Equal(3 * -2 + 3 * -2, d2.Y, 9); Assert.Equal(3.0, d2.Z, 9);
        // The overload without derivatives must return the end points exactly: P0 at t = 0 and P3
        // at t = 1.
        Bezier3.Evaluate(out v, p0, p1, p2, p3, 0.0);
        Assert.Equal(0.0, v.X, 9);
        Bezier3.Evaluate(out v, p0, p1, p2, p3, 1.0);
        Assert.Equal(4.0, v.X, 9); Assert.Equal(1.0, v.Z, 9);
    }

    [Fact]
    public void Bezier3_float_forms_match_double()
    {
        var p = new[] { new Vector3(0, 0, 0), new Vector3(1, 2, 0), new Vector3(3, 2, 0), new Vector3(4, 0, 1) };
        Vector3 v, d1, d2;
        Bezier3.Evaluate(out v, out d1, out d2, p[0], p[1], p[2], p[3], 0.25f);
        // At t = 0.25 the weights are 27/64, 27/64, 9/64 and 1/64, and P0 adds nothing.
        Assert.Equal(27f / 64 * 1 + 9f / 64 * 3 + 1f / 64 * 4, v.X, 5);
        Assert.Equal(27f / 64 * 2 + 9f / 64 * 2, v.Y, 5);
        // 0.5625, 0.1875 and 0.0625 are (3/4)², (3/4)(1/4) and (1/4)².
        Assert.Equal(3 * 0.5625f * 1 + 6 * 0.1875f * 2 + 3 * 0.0625f * 1, d1.X, 5);
        // The X second differences are 3 − 2 + 0 = 1 and 4 − 6 + 1 = −1.
        Assert.Equal(6 * 0.75f * 1 + 6 * 0.25f * -1, d2.X, 5);
        var q = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
        Vector2 w;
        // X = (3·1 + 1)/8 = 0.5 and Y = (3 + 3)/8 = 0.75.
        Bezier3.Evaluate(out w, q[0], q[1], q[2], q[3], 0.5f);
        Assert.Equal(0.5f, w.X, 5); Assert.Equal(0.75f, w.Y, 5);
    }

    [Fact]
    public void Matrix_columns_and_product_compose_transforms()
    {
        // Translation by (1,2,3) after a quarter turn about Z.
        Matrix rot = default(Matrix);
        // Each column is where a basis axis goes, so X maps to Y and Y maps to −X, and that puts
        // the 1 in M21.
        rot.set_Columns(0, new Vector4(0, 1, 0, 0));
        rot.set_Columns(1, new Vector4(-1, 0, 0, 0));
        rot.set_Columns(2, new Vector4(0, 0, 1, 0));
        rot.set_Columns(3, new Vector4(0, 0, 0, 1));
        Matrix move = Matrix.Identity;
        move.set_Columns(3, new Vector4(1, 2, 3, 1));
        Assert.Equal(1f, move.M14); Assert.Equal(2f, move.M24); Assert.Equal(3f, move.M34); Assert.Equal(1f, move.M44);
        // With column vectors the right operand applies first, so rot runs before move.
        Matrix world = move * rot;
        // The axes stay rotated, the origin is the translation.
        Assert.Equal(0f, world.M11); Assert.Equal(1f, world.M21); Assert.Equal(-1f, world.M12);
        Assert.Equal(1f, world.M14); Assert.Equal(2f, world.M24); Assert.Equal(3f, world.M34);
        // The other order rotates the translation too.
        Matrix other = rot * move;
        // Here the rotation also turns the translation (1,2) into (−2,1).
        Assert.Equal(-2f, other.M14); Assert.Equal(1f, other.M24); Assert.Equal(3f, other.M34);
        Assert.Equal(world.M11, (world * Matrix.Identity).M11);
    }
}
