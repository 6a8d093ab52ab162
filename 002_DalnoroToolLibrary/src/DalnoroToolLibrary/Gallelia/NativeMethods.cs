/*
 * Declares the P/Invoke surface of the native scene library. Empty one-byte structs stand for
 * native classes, so handles can be typed pointers. NativeMethods lists the exported functions
 * that the managed wrappers call. Each function takes or returns raw pointers, and the wrappers
 * cast between related handle types and forward most arguments unchanged. Booleans cross as one
 * byte, strings as single-byte character pointers, and arrays as pointers to their first element,
 * with a count passed separately when native code needs one.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// Opaque handles of the native scene library (src/gallelia, built into libgallelia.so).
namespace gallelia
{
    /// <summary>
    /// No fields and Size = 1: the struct carries no data and is used only as a pointer target, so
    /// C3DBaseObject* is a typed handle. C# pointer casts do not adjust addresses, so the casts the
    /// camera and dummy wrappers make to and from this type rely on the native base sitting at the
    /// same address.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct C3DBaseObject { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct C3DGeomObject { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct C3DGroup { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct C3DLight { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct C3DCamera { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct C3DDummy { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct C3DScene { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct C3DSceneNode { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct C3DMaterial { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct C3DPointList { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct C3DFaceList { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct CUVWPointList { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct CUVWFaceList { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct C3DVectorList { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct CNormalFaceList { }
    /// <summary>
    /// Channel wrappers cast derived channel handles to CChannel* and back. As with the object
    /// handles, this is a plain reinterpretation of the address.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct CChannel { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct CUVWChannel { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct CSpecNormalChannel { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct CPointNormalChannel { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct CDependentChannels { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct CUVWFace { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct CNormalFace { }

    /// <summary>
    /// Members take their values in declaration order, so CHANNEL3D_UVW is 0 and
    /// CHANNEL3D_SPECIFIC_NORMALS is 1. These integers cross to CChannel_Create as they are, so
    /// reordering the members changes what native code receives.
    /// </summary>
    internal enum _Channel3DType
    {
        CHANNEL3D_UVW,
        CHANNEL3D_SPECIFIC_NORMALS
    }
}

namespace DalnoRo.Framework.Gallelia
{
    // Entry points of libgallelia.so (src/gallelia/gallelia.cpp); strings are UTF-8.
    internal unsafe partial class NativeMethods
    {
        /// <summary>
        /// Every import uses this one name, and the runtime's loader turns it into the actual
        /// library file name.
        /// </summary>
        private const string Lib = "gallelia";

        // library
        [DllImport(Lib)] internal static extern int Library_Initialize();
        [DllImport(Lib)] internal static extern void Library_Shutdown();

        // objects
        [DllImport(Lib)] internal static extern void C3DBaseObject_SetIntCustomData(gallelia.C3DBaseObject* p_object, uint p_key, int p_value);
        [DllImport(Lib)] internal static extern gallelia.C3DFaceList* C3DGeomObject_GetFaceList(gallelia.C3DGeomObject* p_object);
        [DllImport(Lib)] internal static extern gallelia.C3DPointList* C3DGeomObject_GetPointList(gallelia.C3DGeomObject* p_object);
        [DllImport(Lib)] internal static extern gallelia.CPointNormalChannel* C3DGeomObject_GetPointNormalChannel(gallelia.C3DGeomObject* p_object);
        [DllImport(Lib)] internal static extern gallelia.CDependentChannels* C3DGeomObject_GetChannels(gallelia.C3DGeomObject* p_object);
        [DllImport(Lib)] internal static extern int C3DGeomObject_GetGlobalUVWChannel(gallelia.C3DGeomObject* p_object);
        [DllImport(Lib)] internal static extern int C3DGeomObject_GlobalizeChannels(gallelia.C3DGeomObject* p_object, gallelia.C3DScene* p_scene, [MarshalAs(UnmanagedType.U1)] bool p_removeOthers);
        /// <summary>
        /// [return: MarshalAs(U1)] reads the result as one byte, matching a C++ bool. Without it,
        /// the default four-byte BOOL marshaling would read three extra bytes.
        /// </summary>
        [DllImport(Lib)] [return: MarshalAs(UnmanagedType.U1)] internal static extern bool C3DGeomObject_UnifyNormals(gallelia.C3DGeomObject* p_object);
        [DllImport(Lib)] [return: MarshalAs(UnmanagedType.U1)] internal static extern bool C3DGeomObject_FlipNormals(gallelia.C3DGeomObject* p_object, int p_channel, [MarshalAs(UnmanagedType.U1)] bool p_withChannels);
        [DllImport(Lib)] [return: MarshalAs(UnmanagedType.U1)] internal static extern bool C3DGeomObject_Triangulate(gallelia.C3DGeomObject* p_object, int p_maxPolySize, int p_channel, [MarshalAs(UnmanagedType.U1)] bool p_withChannels);
        /// <summary>
        /// p_removeUnused crosses as a four-byte int, unlike the one-byte bool flags on the
        /// neighbouring calls.
        /// </summary>
        [DllImport(Lib)] internal static extern int C3DGeomObject_Weld3DPoints(gallelia.C3DGeomObject* p_object, float p_distance, int p_removeUnused, int p_maxPolySize, int p_channel);
        [DllImport(Lib)] [return: MarshalAs(UnmanagedType.U1)] internal static extern bool C3DGeomObject_Clean(gallelia.C3DGeomObject* p_object);
        /// <summary>
        /// The enum argument crosses as its underlying int, which is 0 or 1 here.
        /// </summary>
        [DllImport(Lib)] internal static extern gallelia.CChannel* CChannel_Create(gallelia._Channel3DType p_type, uint p_id);
        [DllImport(Lib)] internal static extern void C3DGeomObject_AddChannel(gallelia.C3DGeomObject* p_object, gallelia.CChannel* p_channel);

        // channels
        [DllImport(Lib)] internal static extern gallelia.CUVWPointList* CUVWChannel_GetUVWPointList(gallelia.CUVWChannel* p_channel);
        /// <summary>
        /// The UVW, spec-normal and point-normal getters each take their own channel handle type. A
        /// wrapper holding a CChannel* must cast it to the matching type first.
        /// </summary>
        [DllImport(Lib)] internal static extern gallelia.CUVWFaceList* CUVWChannel_GetUVWFaceList(gallelia.CUVWChannel* p_channel);
        [DllImport(Lib)] internal static extern gallelia.C3DVectorList* CSpecNormalChannel_GetNormalVectorList(gallelia.CSpecNormalChannel* p_channel);
        [DllImport(Lib)] internal static extern gallelia.CNormalFaceList* CSpecNormalChannel_GetNormalFaceList(gallelia.CSpecNormalChannel* p_channel);
        [DllImport(Lib)] internal static extern gallelia.C3DVectorList* CPointNormalChannel_GetNormalVectorList(gallelia.CPointNormalChannel* p_channel);
        [DllImport(Lib)] internal static extern gallelia.CNormalFaceList* CPointNormalChannel_GetNormalFaceList(gallelia.CPointNormalChannel* p_channel);
        /// <summary>
        /// These three take void*, so any handle converts to them without a cast.
        /// CPointNormalChannel calls them in the order CastToVoid, Destruct, OperatorDelete to
        /// release a channel it owns.
        /// </summary>
        [DllImport(Lib)] internal static extern void* CChannel_CastToVoid(void* p_channel);
        [DllImport(Lib)] internal static extern void CChannel_Destruct(void* p_channel);
        [DllImport(Lib)] internal static extern void OperatorDelete(void* p_memory);

        // lists
        [DllImport(Lib)] internal static extern void C3DPointList_SetSize(gallelia.C3DPointList* p_list, int p_size);
        [DllImport(Lib)] internal static extern void C3DPointList_SetElementAt(gallelia.C3DPointList* p_list, int p_index, float p_x, float p_y, float p_z);
        [DllImport(Lib)] internal static extern void C3DFaceList_SetSize(gallelia.C3DFaceList* p_list, int p_count, int p_polySize);
        /// <summary>
        /// A blittable int[] is pinned for the call and passed as a pointer to its first element.
        /// The array length is not sent, so p_size tells native code how many entries to read.
        /// </summary>
        [DllImport(Lib)] internal static extern void C3DFaceList_SetPolySize(gallelia.C3DFaceList* p_list, int p_face, int p_size, int[] p_indices, int p_materialId);
        [DllImport(Lib)] internal static extern void CUVWPointList_SetSize(gallelia.CUVWPointList* p_list, int p_size);
        [DllImport(Lib)] internal static extern void CUVWPointList_SetElementAt(gallelia.CUVWPointList* p_list, int p_index, float p_u, float p_v, float p_w);
        [DllImport(Lib)] internal static extern void CUVWFaceList_SetSize(gallelia.CUVWFaceList* p_list, int p_count, int p_polySize);
        [DllImport(Lib)] internal static extern void CUVWFaceList_SetPolySize(gallelia.CUVWFaceList* p_list, int p_face, int p_size, int[] p_indices);

        // scene
        [DllImport(Lib)] internal static extern gallelia.C3DScene* C3DScene_Create();
        [DllImport(Lib)] internal static extern void C3DScene_Delete(gallelia.C3DScene* p_scene);
        [DllImport(Lib)] internal static extern gallelia.C3DSceneNode* C3DScene_GetRoot(gallelia.C3DScene* p_scene);
        [DllImport(Lib)] internal static extern gallelia.C3DSceneNode* C3DScene_CreateChildNode(gallelia.C3DScene* p_scene, gallelia.C3DSceneNode* p_parent);
        [DllImport(Lib)] internal static extern gallelia.C3DGeomObject* C3DScene_CreateObjectInstance(gallelia.C3DScene* p_scene, gallelia.C3DGeomObject* p_object, gallelia.C3DSceneNode* p_node);
        [DllImport(Lib)] internal static extern gallelia.C3DMaterial* C3DScene_CreateMaterial(gallelia.C3DScene* p_scene);
        [DllImport(Lib)] internal static extern void C3DScene_SetScaleFactor(gallelia.C3DScene* p_scene, float p_scale);
        [DllImport(Lib)] internal static extern int C3DScene_DoOptimisation(gallelia.C3DScene* p_scene);
        /// <summary>
        /// The marshaler builds a temporary char* array from p_names for the call. p_count is the
        /// only length native code receives, so both arrays need at least that many entries.
        /// </summary>
        [DllImport(Lib)] internal static extern void C3DScene_CollapseSceneByFilter(gallelia.C3DScene* p_scene, uint p_key, int[] p_ids, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] p_names, int p_count);
        [DllImport(Lib)] internal static extern void C3DScene_CollapseByMaterial(gallelia.C3DScene* p_scene);
        [DllImport(Lib)] internal static extern gallelia.C3DSceneNode* C3DScene_CollapseNode(gallelia.C3DScene* p_scene, gallelia.C3DSceneNode* p_node, [MarshalAs(UnmanagedType.U1)] bool p_keepLocalTM, uint p_key);
        [DllImport(Lib)] [return: MarshalAs(UnmanagedType.U1)] internal static extern bool C3DScene_ShiftLocalTMToParent(gallelia.C3DScene* p_scene, gallelia.C3DSceneNode* p_node);
        [DllImport(Lib)] internal static extern void C3DScene_ShowHiddenNodes(gallelia.C3DScene* p_scene, [MarshalAs(UnmanagedType.U1)] bool p_show);
        [DllImport(Lib)] internal static extern int C3DScene_SaveFbx(gallelia.C3DScene* p_scene, [MarshalAs(UnmanagedType.LPStr)] string p_path, [MarshalAs(UnmanagedType.U1)] bool p_embedTextures);
        /// <summary>
        /// p_length is an out pointer, for example &amp;len on a local int, through which native
        /// code reports the buffer's length. The returned pointer is passed to FreeFbxText once its
        /// content has been copied.
        /// </summary>
        [DllImport(Lib)] internal static extern sbyte* C3DScene_WriteFbx(gallelia.C3DScene* p_scene, [MarshalAs(UnmanagedType.LPStr)] string p_scenePath, [MarshalAs(UnmanagedType.U1)] bool p_embedTextures, int* p_length);
        [DllImport(Lib)] internal static extern void FreeFbxText(sbyte* p_text);

        // nodes
        [DllImport(Lib)] internal static extern gallelia.C3DGeomObject* C3DSceneNode_Create3DGeomObject(gallelia.C3DSceneNode* p_node);
        [DllImport(Lib)] internal static extern gallelia.C3DGroup* C3DSceneNode_Create3DGroupObject(gallelia.C3DSceneNode* p_node);
        [DllImport(Lib)] internal static extern gallelia.C3DDummy* C3DSceneNode_Create3DDummyObject(gallelia.C3DSceneNode* p_node);
        [DllImport(Lib)] internal static extern gallelia.C3DLight* C3DSceneNode_Create3DLightObject(gallelia.C3DSceneNode* p_node);
        [DllImport(Lib)] internal static extern gallelia.C3DCamera* C3DSceneNode_Create3DCameraObject(gallelia.C3DSceneNode* p_node, [MarshalAs(UnmanagedType.U1)] bool p_active);
        [DllImport(Lib)] internal static extern gallelia.C3DGeomObject* C3DSceneNode_Create3DCubeObject(gallelia.C3DSceneNode* p_node, double p_x, double p_y, double p_z);
        [DllImport(Lib)] internal static extern void C3DSceneNode_MarkAsHidden(gallelia.C3DSceneNode* p_node, [MarshalAs(UnmanagedType.U1)] bool p_hidden);
        [DllImport(Lib)] internal static extern void C3DSceneNode_MarkAsSelected(gallelia.C3DSceneNode* p_node, [MarshalAs(UnmanagedType.U1)] bool p_selected);
        [DllImport(Lib)] internal static extern void C3DSceneNode_SetName(gallelia.C3DSceneNode* p_node, [MarshalAs(UnmanagedType.LPStr)] string p_name);
        [DllImport(Lib)] internal static extern void C3DSceneNode_SetCollapseKey(gallelia.C3DSceneNode* p_node, [MarshalAs(UnmanagedType.LPStr)] string p_name, long p_guid);
        /// <summary>
        /// Declared as sbyte* rather than string, so the marshaler does not try to free the buffer.
        /// C3DSceneNode.GetCollapseKeyName copies it into a managed string.
        /// </summary>
        [DllImport(Lib)] internal static extern sbyte* C3DSceneNode_GetCollapseKeyName(gallelia.C3DSceneNode* p_node);
        [DllImport(Lib)] internal static extern long C3DSceneNode_GetCollapseKeyGuid(gallelia.C3DSceneNode* p_node);
        [DllImport(Lib)] internal static extern long C3DSceneNode_GetObjectGUID(gallelia.C3DSceneNode* p_node);
        [DllImport(Lib)] internal static extern void C3DSceneNode_SetObjectGUID(gallelia.C3DSceneNode* p_node, long p_parentGuid, long p_guid, [MarshalAs(UnmanagedType.U1)] bool p_known);
        [DllImport(Lib)] internal static extern void C3DSceneNode_SetInstanceGUID(gallelia.C3DSceneNode* p_node, long p_guid);
        [DllImport(Lib)] internal static extern void C3DSceneNode_SetJsonData(gallelia.C3DSceneNode* p_node, [MarshalAs(UnmanagedType.LPStr)] string p_json);
        /// <summary>
        /// Keys and values are separate char* arrays, and p_count is the number of keys. The number
        /// of values is the sum of p_valueCounts, so counts {2, 1} mean three values.
        /// </summary>
        [DllImport(Lib)] internal static extern void C3DSceneNode_SetParametersInfos(gallelia.C3DSceneNode* p_node, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] p_keys, int[] p_valueCounts, int p_count, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] p_values);
        [DllImport(Lib)] internal static extern void C3DSceneNode_SetSubstitutionKey(gallelia.C3DSceneNode* p_node, [MarshalAs(UnmanagedType.LPStr)] string p_key);
        /// <summary>
        /// p_matrix holds 16 floats in row-major order, as C3DSceneNode.SetNodeLocalTM fills it.
        /// Its length is not passed.
        /// </summary>
        [DllImport(Lib)] internal static extern void C3DSceneNode_SetNodeLocalTM(gallelia.C3DSceneNode* p_node, int p_index, float[] p_matrix);
        [DllImport(Lib)] internal static extern gallelia.C3DGeomObject* C3DSceneNode_GetGeomObject(gallelia.C3DSceneNode* p_node, int p_index);

        // materials
        [DllImport(Lib)] internal static extern void C3DMaterial_SetName(gallelia.C3DMaterial* p_material, [MarshalAs(UnmanagedType.LPStr)] string p_name);
        [DllImport(Lib)] internal static extern void C3DMaterial_SetDiffuseColor(gallelia.C3DMaterial* p_material, uint p_channel, float p_red, float p_green, float p_blue);
        [DllImport(Lib)] internal static extern void C3DMaterial_SetTransparencyFactor(gallelia.C3DMaterial* p_material, uint p_channel, float p_factor);
        [DllImport(Lib)] internal static extern void C3DMaterial_SetObjectGUID(gallelia.C3DMaterial* p_material, long p_guid);
        [DllImport(Lib)] internal static extern void C3DMaterial_SetJsonData(gallelia.C3DMaterial* p_material, [MarshalAs(UnmanagedType.LPStr)] string p_json);
        [DllImport(Lib)] internal static extern void C3DMaterial_SetSubstitutionKey(gallelia.C3DMaterial* p_material, [MarshalAs(UnmanagedType.LPStr)] string p_key);
        [DllImport(Lib)] internal static extern void C3DMaterial_SetDiffuseMaps(gallelia.C3DMaterial* p_material, [MarshalAs(UnmanagedType.LPStr)] string p_path, int p_index);
        [DllImport(Lib)] internal static extern int C3DMaterial_GetMaterialID(gallelia.C3DMaterial* p_material);
    }
}
