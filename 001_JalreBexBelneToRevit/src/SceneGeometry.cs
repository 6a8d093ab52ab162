/*
 * Collects a mesh as linked lists of vertices and triangle corner indices, then writes it into a
 * 3D geometry object. BuildGeometry copies vertex positions into the target's point list and UVs
 * into UVW channel 0 with V flipped. It then groups every three indices into a triangle for both
 * the face list and the UVW face list. Each face is tagged with the scene material that the
 * exporter's material bindings map from this builder's material id. ComputeBounds scans the same
 * vertex list for an axis-aligned box.
 */
namespace SceneGeometry {
using Autodesk.Revit.DB;
using DalnoRo.Framework.Gallelia;
using SceneExport;
using SceneMaterials;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

internal class MeshBuilder {
    /// <summary>
    /// One mesh corner; BuildGeometry reads Position and Uv, and a null Uv makes it skip writing
    /// that vertex's UVW point.
    /// </summary>
    internal class MeshVertex {
        internal XYZ Normal;

        internal XYZ Position;

        internal UV Uv;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal MeshVertex(XYZ position, XYZ normal, UV uv) {
            Normal = normal;
            Position = position;
            Uv = uv;
        }
    }

    private long guid;

    private int index;

    private C3DGeomObject geomObject;

    private C3DSceneNode sceneNode;

    private string label;

    private SceneExporter exporter;

    /// <summary>
    /// Key into the exporter's material bindings; an id with no binding gives every face scene
    /// material 0.
    /// </summary>
    private int materialId;

    /// <summary>
    /// List order fixes the zero-based vertex positions that the face indices refer to.
    /// </summary>
    private LinkedList<MeshVertex> vertices;

    /// <summary>
    /// Flat triangle list: each run of three consecutive values holds one face's vertex positions.
    /// </summary>
    private LinkedList<uint> faceIndices;

    /// <summary>
    /// Both lists start empty, so BuildGeometry returns false until vertices and indices have been
    /// added.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal MeshBuilder(SceneExporter exporter, long guid, string label) {
        SetExporter(exporter);
        GUID = guid;
        SetLabel(label);
        SetVertices(new LinkedList<MeshVertex>());
        SetFaceIndices(new LinkedList<uint>());
    }

    internal long GUID {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get {
            return guid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private set {
            guid = value;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal int GetIndex() {
        return index;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void SetIndex(int value) {
        index = value;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal C3DGeomObject GetGeomObject() {
        return geomObject;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void SetGeomObject(C3DGeomObject value) {
        geomObject = value;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal C3DSceneNode GetSceneNode() {
        return sceneNode;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void SetSceneNode(C3DSceneNode value) {
        sceneNode = value;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal string GetLabel() {
        return label;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void SetLabel(string value) {
        label = value;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private SceneExporter GetExporter() {
        return exporter;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetExporter(SceneExporter value) {
        exporter = value;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal int GetMaterialId() {
        return materialId;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void SetMaterialId(int value) {
        materialId = value;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal LinkedList<MeshVertex> GetVertices() {
        return vertices;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void SetVertices(LinkedList<MeshVertex> value) {
        vertices = value;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal LinkedList<uint> GetFaceIndices() {
        return faceIndices;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void SetFaceIndices(LinkedList<uint> value) {
        faceIndices = value;
    }

    /// <summary>
    /// Writes the axis-aligned box of all vertex positions into min and max and always returns 0.
    /// With no vertices, min stays at double.MaxValue and max at double.MinValue, giving an
    /// inverted box. Example: positions (1,5,0) and (3,2,4) give min (1,2,0) and max (3,5,4).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal int ComputeBounds(ref XYZ min, ref XYZ max) {
        double minX = double.MaxValue;
        double minY = double.MaxValue;
        double minZ = double.MaxValue;
        double maxX = double.MinValue;
        double maxY = double.MinValue;
        double maxZ = double.MinValue;
        foreach (MeshVertex vertex in GetVertices()) {
            XYZ position = vertex.Position;
            if (ReadX(position) < minX)
                minX = ReadX(position);
            if (ReadY(position) < minY)
                minY = ReadY(position);
            if (ReadZ(position) < minZ)
                minZ = ReadZ(position);
            if (ReadX(position) > maxX)
                maxX = ReadX(position);
            if (ReadY(position) > maxY)
                maxY = ReadY(position);
            if (ReadZ(position) > maxZ)
                maxZ = ReadZ(position);
        }
        min = new XYZ(minX, minY, minZ);
        max = new XYZ(maxX, maxY, maxZ);
        return 0;
    }

    /// <summary>
    /// Returns false and leaves target untouched if either list is empty; otherwise fills target
    /// and returns true after Clean.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal bool BuildGeometry(SceneExporter sceneExporter, C3DScene scene, C3DGeomObject target) {
        if (GetVertices().Count == 0)
            return false;
        if (GetFaceIndices().Count == 0)
            return false;

        C3DPointList pointList = target.GetPointList();
        ResizePointList(pointList, GetVertices().Count);
        // Channel 0 is sized to one UVW point per vertex, so UVW points share their positions with
        // the geometry points.
        CUVWChannel uvwChannel = (CUVWChannel)CreateUvwChannel(target, 0);
        CUVWPointList uvwPointList = uvwChannel.GetUVWPointList();
        uvwPointList.SetSize(GetVertices().Count);

        int position = 0;
        foreach (MeshVertex vertex in GetVertices()) {
            // Coordinates are narrowed from double to float here.
            pointList.SetElementAt(position, (float)vertex.Position.X, (float)vertex.Position.Y, (float)vertex.Position.Z);
            if ((object)vertex.Uv != null)
                SetUvwPoint(uvwPointList, position, (float)vertex.Uv.U, -(float)vertex.Uv.V, 0f);
            position++;
        }

        C3DFaceList faceList = target.GetFaceList();
        // Face count uses integer division, so 7 indices give 2 triangles and the leftover index
        // is never written.
        ResizeFaceList(faceList, GetFaceIndices().Count / 3, 3);
        CUVWFaceList uvwFaceList = (CUVWFaceList)GetUvwFaceList(uvwChannel);
        uvwFaceList.SetSize(GetFaceIndices().Count / 3, 3);

        position = 0;
        int sceneMaterialId = 0;
        MaterialBinding binding = null;
        // TryGetValue leaves binding null when the id is missing, which keeps the material at 0.
        sceneExporter.GetMaterialBindings().TryGetValue(GetMaterialId(), out binding);
        if (binding != null)
            sceneMaterialId = binding.Material().GetMaterialID();

        int[] face = new int[3];
        // The three-slot array fills in order, and each time a third index arrives the triangle is
        // stored at face number position / 3 - 1. Example: indices 0,1,2,2,1,3 give face 0 =
        // {0,1,2} and face 1 = {2,1,3}.
        foreach (uint faceIndex in GetFaceIndices()) {
            face[position % 3] = (int)faceIndex;
            position++;
            if (position % 3 == 0) {
                faceList.SetPolySize(position / 3 - 1, 3, face, sceneMaterialId);
                // UVW faces reuse the same vertex indices, which works because each vertex has its
                // UVW point at the same position.
                uvwFaceList.SetPolySize(position / 3 - 1, 3, face);
            }
        }

        target.Clean();
        return true;
    }

    /// <summary>
    /// These static helpers accept object and cast it, so passing the wrong type throws
    /// InvalidCastException at run time.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static double ReadX(object position) {
        return ((XYZ)position).X;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static double ReadZ(object position) {
        return ((XYZ)position).Z;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static double ReadY(object position) {
        return ((XYZ)position).Y;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void ResizePointList(object pointList, int size) {
        ((C3DPointList)pointList).SetSize(size);
    }

    /// <summary>
    /// Returns the new channel as object; BuildGeometry casts it back to CUVWChannel.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object CreateUvwChannel(object geomObject, int channelId) {
        return ((C3DGeomObject)geomObject).CreateUVWChannel(channelId);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void SetUvwPoint(object pointList, int index, float u, float v, float w) {
        ((CUVWPointList)pointList).SetElementAt(index, u, v, w);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void ResizeFaceList(object faceList, int faceCount, int polySize) {
        ((C3DFaceList)faceList).SetSize(faceCount, polySize);
    }

    /// <summary>
    /// Hands back the face list of the given channel, which BuildGeometry sizes to match the
    /// geometry face list.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetUvwFaceList(object channel) {
        return ((CUVWChannel)channel).GetUVWFaceList();
    }
}
}
