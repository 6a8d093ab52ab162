/*
 * Creates a material and a node whose geometry gets points, UVW points and one four-corner face
 * using that material's ID. A second node gets that geometry through CreateObjectInstance. The
 * scene is saved through ResourceCleaner and deleted, all before Library.Shutdown. The save result
 * then sets the exit code.
 */
using System;
using DalnoRo.Framework.Gallelia;
using DalnoRo.Framework.MathLib;

// Example of the library: builds a small scene (a textured quad and a moved instance of it), saves it as
// FBX, and evaluates a Bezier curve. Usage: mono GalleliaExample.exe [scene.fbx]
internal static class Program
{
    private static int Main(string[] args)
    {
        string path = args.Length > 0 ? args[0] : "example.fbx";
        Library.Initialize();
        C3DScene scene = new C3DScene();
        C3DMaterial material = scene.CreateMaterial();
        material.SetName("Brick");
        material.SetDiffuseColor(0u, 0.7f, 0.3f, 0.2f);
        material.SetDiffuseMaps("textures/brick.png", 0);

        C3DSceneNode wall = scene.CreateChildNode(scene.GetRoot());
        wall.SetName("Wall");
        C3DGeomObject quad = wall.Create3DGeomObject();
        C3DPointList points = quad.GetPointList();
        CUVWChannel uvwChannel = quad.CreateUVWChannel(0);
        CUVWPointList uvws = uvwChannel.GetUVWPointList();
        points.SetSize(4);
        uvws.SetSize(4);
        for (int i = 0; i < 4; i++)
        {
            // i % 3 == 0 holds only for 0 and 3, and i < 2 only for 0 and 1. So the corners are
            // (0, 0, 0), (2, 0, 0), (2, 0, 1) and (0, 0, 1) in turn.
            points.SetElementAt(i, i % 3 == 0 ? 0f : 2f, 0f, i < 2 ? 0f : 1f);
            // The same tests give the UVs (0, 0), (1, 0), (1, 1) and (0, 1) in the same order as
            // the corners.
            uvws.SetElementAt(i, i % 3 == 0 ? 0f : 1f, i < 2 ? 0f : 1f, 0f);
        }
        C3DFaceList faces = quad.GetFaceList();
        faces.SetSize(1, 4);
        faces.SetPolySize(0, 4, new[] { 0, 1, 2, 3 }, material.GetMaterialID());
        CUVWFaceList uvwFaces = uvwChannel.GetUVWFaceList();
        uvwFaces.SetSize(1, 4);
        uvwFaces.SetPolySize(0, 4, new[] { 0, 1, 2, 3 });
        quad.Triangulate();

        C3DSceneNode copy = scene.CreateChildNode(scene.GetRoot());
        copy.SetName("WallCopy");
        Matrix moved = Matrix.Identity;
        moved.M14 = 3f;
        copy.SetNodeLocalTM(0, moved);
        scene.CreateObjectInstance(quad, copy);

        // Only a return value of 1 counts as success, both in the printed message and in the exit
        // code; any other value is printed as an error code.
        int result = new ResourceCleaner(path).Save(scene, new CSceneExportOptions(default(CSceneExportOptions.SceneExportFlags)));
        scene.Delete();
        Library.Shutdown();
        Console.WriteLine("Saved " + path + ": " + (result == 1 ? "done" : "error " + result));

        Vector3 point;
        Bezier3.Evaluate(out point, new Vector3(0f, 0f, 0f), new Vector3(1f, 2f, 0f), new Vector3(3f, 2f, 0f), new Vector3(4f, 0f, 0f), 0.5f);
        Console.WriteLine("Bezier at t = 0.5: " + point.X + ", " + point.Y + ", " + point.Z);
        return result == 1 ? 0 : 1;
    }
}
