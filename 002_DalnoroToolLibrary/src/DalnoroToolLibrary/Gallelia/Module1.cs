using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// Opaque handles of the native scene library (src/gallelia, built into libgallelia.so).
namespace gallelia
{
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
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct CChannel { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct CUVWChannel { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct CSpecNormalChannel { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct CPointNormalChannel { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct CDependentChannels { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct CUVWFace { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct CNormalFace { }

    internal enum _Channel3DType
    {
        CHANNEL3D_UVW,
        CHANNEL3D_SPECIFIC_NORMALS
    }
}

namespace DalnoRo.Framework.Gallelia
{
    // Entry points of libgallelia.so (src/gallelia/gallelia.cpp); strings are UTF-8.
    internal unsafe partial class Module1
    {
        private const string Lib = "gallelia";

        // library
        [DllImport(Lib)] internal static extern int gaa();
        [DllImport(Lib)] internal static extern void gab();

        // objects
        [DllImport(Lib)] internal static extern void gta(gallelia.C3DBaseObject* p_object, uint p_key, int p_value);
        [DllImport(Lib)] internal static extern gallelia.C3DFaceList* gib(gallelia.C3DGeomObject* p_object);
        [DllImport(Lib)] internal static extern gallelia.C3DPointList* gic(gallelia.C3DGeomObject* p_object);
        [DllImport(Lib)] internal static extern gallelia.CPointNormalChannel* glx(gallelia.C3DGeomObject* p_object);
        [DllImport(Lib)] internal static extern gallelia.CDependentChannels* glw(gallelia.C3DGeomObject* p_object);
        [DllImport(Lib)] internal static extern int glz(gallelia.C3DGeomObject* p_object);
        [DllImport(Lib)] internal static extern int gma(gallelia.C3DGeomObject* p_object, gallelia.C3DScene* p_scene, [MarshalAs(UnmanagedType.U1)] bool p_removeOthers);
        [DllImport(Lib)] [return: MarshalAs(UnmanagedType.U1)] internal static extern bool gmb(gallelia.C3DGeomObject* p_object);
        [DllImport(Lib)] [return: MarshalAs(UnmanagedType.U1)] internal static extern bool gmc(gallelia.C3DGeomObject* p_object, int p_channel, [MarshalAs(UnmanagedType.U1)] bool p_withChannels);
        [DllImport(Lib)] [return: MarshalAs(UnmanagedType.U1)] internal static extern bool gmd(gallelia.C3DGeomObject* p_object, int p_maxPolySize, int p_channel, [MarshalAs(UnmanagedType.U1)] bool p_withChannels);
        [DllImport(Lib)] internal static extern int gid(gallelia.C3DGeomObject* p_object, float p_distance, int p_removeUnused, int p_maxPolySize, int p_channel);
        [DllImport(Lib)] [return: MarshalAs(UnmanagedType.U1)] internal static extern bool gte(gallelia.C3DGeomObject* p_object);
        [DllImport(Lib)] internal static extern gallelia.CChannel* glv(gallelia._Channel3DType p_type, uint p_id);
        [DllImport(Lib)] internal static extern void gly(gallelia.C3DGeomObject* p_object, gallelia.CChannel* p_channel);

        // channels
        [DllImport(Lib)] internal static extern gallelia.CUVWPointList* gqm(gallelia.CUVWChannel* p_channel);
        [DllImport(Lib)] internal static extern gallelia.CUVWFaceList* gql(gallelia.CUVWChannel* p_channel);
        [DllImport(Lib)] internal static extern gallelia.C3DVectorList* gqk(gallelia.CSpecNormalChannel* p_channel);
        [DllImport(Lib)] internal static extern gallelia.CNormalFaceList* gqj(gallelia.CSpecNormalChannel* p_channel);
        [DllImport(Lib)] internal static extern gallelia.C3DVectorList* gpz(gallelia.CPointNormalChannel* p_channel);
        [DllImport(Lib)] internal static extern gallelia.CNormalFaceList* gqa(gallelia.CPointNormalChannel* p_channel);
        [DllImport(Lib)] internal static extern void* gpf(void* p_channel);
        [DllImport(Lib)] internal static extern void gpg(void* p_channel);
        [DllImport(Lib)] internal static extern void gdu(void* p_memory);

        // lists
        [DllImport(Lib)] internal static extern void gpa(gallelia.C3DPointList* p_list, int p_size);
        [DllImport(Lib)] internal static extern void gpb(gallelia.C3DPointList* p_list, int p_index, float p_x, float p_y, float p_z);
        [DllImport(Lib)] internal static extern void gfa(gallelia.C3DFaceList* p_list, int p_count, int p_polySize);
        [DllImport(Lib)] internal static extern void gfb(gallelia.C3DFaceList* p_list, int p_face, int p_size, int[] p_indices, int p_materialId);
        [DllImport(Lib)] internal static extern void gua(gallelia.CUVWPointList* p_list, int p_size);
        [DllImport(Lib)] internal static extern void gub(gallelia.CUVWPointList* p_list, int p_index, float p_u, float p_v, float p_w);
        [DllImport(Lib)] internal static extern void guc(gallelia.CUVWFaceList* p_list, int p_count, int p_polySize);
        [DllImport(Lib)] internal static extern void gud(gallelia.CUVWFaceList* p_list, int p_face, int p_size, int[] p_indices);

        // scene
        [DllImport(Lib)] internal static extern gallelia.C3DScene* gsa();
        [DllImport(Lib)] internal static extern void gsb(gallelia.C3DScene* p_scene);
        [DllImport(Lib)] internal static extern gallelia.C3DSceneNode* gsc(gallelia.C3DScene* p_scene);
        [DllImport(Lib)] internal static extern gallelia.C3DSceneNode* gse(gallelia.C3DScene* p_scene, gallelia.C3DSceneNode* p_parent);
        [DllImport(Lib)] internal static extern gallelia.C3DGeomObject* gsf(gallelia.C3DScene* p_scene, gallelia.C3DGeomObject* p_object, gallelia.C3DSceneNode* p_node);
        [DllImport(Lib)] internal static extern gallelia.C3DMaterial* gsg(gallelia.C3DScene* p_scene);
        [DllImport(Lib)] internal static extern void gsh(gallelia.C3DScene* p_scene, float p_scale);
        [DllImport(Lib)] internal static extern int gsi(gallelia.C3DScene* p_scene);
        [DllImport(Lib)] internal static extern void gsj(gallelia.C3DScene* p_scene, uint p_key, int[] p_ids, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] p_names, int p_count);
        [DllImport(Lib)] internal static extern void gsk(gallelia.C3DScene* p_scene);
        [DllImport(Lib)] internal static extern gallelia.C3DSceneNode* gsl(gallelia.C3DScene* p_scene, gallelia.C3DSceneNode* p_node, [MarshalAs(UnmanagedType.U1)] bool p_keepLocalTM, uint p_key);
        [DllImport(Lib)] [return: MarshalAs(UnmanagedType.U1)] internal static extern bool gsm(gallelia.C3DScene* p_scene, gallelia.C3DSceneNode* p_node);
        [DllImport(Lib)] internal static extern void gsn(gallelia.C3DScene* p_scene, [MarshalAs(UnmanagedType.U1)] bool p_show);
        [DllImport(Lib)] internal static extern int gso(gallelia.C3DScene* p_scene, [MarshalAs(UnmanagedType.LPStr)] string p_path, [MarshalAs(UnmanagedType.U1)] bool p_embedTextures);
        [DllImport(Lib)] internal static extern sbyte* gsp(gallelia.C3DScene* p_scene, [MarshalAs(UnmanagedType.LPStr)] string p_scenePath, [MarshalAs(UnmanagedType.U1)] bool p_embedTextures, int* p_length);
        [DllImport(Lib)] internal static extern void gsq(sbyte* p_text);

        // nodes
        [DllImport(Lib)] internal static extern gallelia.C3DGeomObject* gna(gallelia.C3DSceneNode* p_node);
        [DllImport(Lib)] internal static extern gallelia.C3DGroup* gnb(gallelia.C3DSceneNode* p_node);
        [DllImport(Lib)] internal static extern gallelia.C3DDummy* gnc(gallelia.C3DSceneNode* p_node);
        [DllImport(Lib)] internal static extern gallelia.C3DLight* gnu(gallelia.C3DSceneNode* p_node);
        [DllImport(Lib)] internal static extern gallelia.C3DCamera* gnd(gallelia.C3DSceneNode* p_node, [MarshalAs(UnmanagedType.U1)] bool p_active);
        [DllImport(Lib)] internal static extern gallelia.C3DGeomObject* gne(gallelia.C3DSceneNode* p_node, double p_x, double p_y, double p_z);
        [DllImport(Lib)] internal static extern void gnf(gallelia.C3DSceneNode* p_node, [MarshalAs(UnmanagedType.U1)] bool p_hidden);
        [DllImport(Lib)] internal static extern void gng(gallelia.C3DSceneNode* p_node, [MarshalAs(UnmanagedType.U1)] bool p_selected);
        [DllImport(Lib)] internal static extern void gnh(gallelia.C3DSceneNode* p_node, [MarshalAs(UnmanagedType.LPStr)] string p_name);
        [DllImport(Lib)] internal static extern void gni(gallelia.C3DSceneNode* p_node, [MarshalAs(UnmanagedType.LPStr)] string p_name, long p_guid);
        [DllImport(Lib)] internal static extern sbyte* gnj(gallelia.C3DSceneNode* p_node);
        [DllImport(Lib)] internal static extern long gnk(gallelia.C3DSceneNode* p_node);
        [DllImport(Lib)] internal static extern long gnl(gallelia.C3DSceneNode* p_node);
        [DllImport(Lib)] internal static extern void gnm(gallelia.C3DSceneNode* p_node, long p_parentGuid, long p_guid, [MarshalAs(UnmanagedType.U1)] bool p_known);
        [DllImport(Lib)] internal static extern void gnn(gallelia.C3DSceneNode* p_node, long p_guid);
        [DllImport(Lib)] internal static extern void gno(gallelia.C3DSceneNode* p_node, [MarshalAs(UnmanagedType.LPStr)] string p_json);
        [DllImport(Lib)] internal static extern void gnp(gallelia.C3DSceneNode* p_node, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] p_keys, int[] p_valueCounts, int p_count, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] p_values);
        [DllImport(Lib)] internal static extern void gnr(gallelia.C3DSceneNode* p_node, [MarshalAs(UnmanagedType.LPStr)] string p_key);
        [DllImport(Lib)] internal static extern void gns(gallelia.C3DSceneNode* p_node, int p_index, float[] p_matrix);
        [DllImport(Lib)] internal static extern gallelia.C3DGeomObject* gnt(gallelia.C3DSceneNode* p_node, int p_index);

        // materials
        [DllImport(Lib)] internal static extern void gxa(gallelia.C3DMaterial* p_material, [MarshalAs(UnmanagedType.LPStr)] string p_name);
        [DllImport(Lib)] internal static extern void gxb(gallelia.C3DMaterial* p_material, uint p_channel, float p_red, float p_green, float p_blue);
        [DllImport(Lib)] internal static extern void gxc(gallelia.C3DMaterial* p_material, uint p_channel, float p_factor);
        [DllImport(Lib)] internal static extern void gxd(gallelia.C3DMaterial* p_material, long p_guid);
        [DllImport(Lib)] internal static extern void gxe(gallelia.C3DMaterial* p_material, [MarshalAs(UnmanagedType.LPStr)] string p_json);
        [DllImport(Lib)] internal static extern void gxf(gallelia.C3DMaterial* p_material, [MarshalAs(UnmanagedType.LPStr)] string p_key);
        [DllImport(Lib)] internal static extern void gxg(gallelia.C3DMaterial* p_material, [MarshalAs(UnmanagedType.LPStr)] string p_path, int p_index);
        [DllImport(Lib)] internal static extern int gxh(gallelia.C3DMaterial* p_material);
    }
}
