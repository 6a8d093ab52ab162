/*
 * Holds the native scene handle from creation until Delete and builds wrappers for the node,
 * instance and material handles that native calls return. Nodes come from GetRoot or
 * CreateChildNode. The collapse, optimisation, transform-shift and hidden-node calls work on the
 * whole scene. Call Delete last, because every wrapper obtained from the scene keeps a raw pointer
 * into it.
 */
using System.Runtime.InteropServices;

namespace DalnoRo.Framework.Gallelia
{
    // The scene: a node tree with objects on the nodes, and the materials. It owns every native object made in it.
    public class C3DScene
    {
        private unsafe gallelia.C3DScene* m_native;

        public unsafe C3DScene()
        {
            m_native = NativeMethods.C3DScene_Create();
        }

        public unsafe C3DSceneNode GetRoot()
        {
            return new C3DSceneNode(NativeMethods.C3DScene_GetRoot(m_native));
        }

        public unsafe C3DSceneNode CreateChildNode(C3DSceneNode p_parent)
        {
            // A null p_parent throws NullReferenceException here, before any native call.
            return new C3DSceneNode(NativeMethods.C3DScene_CreateChildNode(m_native, p_parent.getNative()));
        }

        // Gives p_node an object that shares the geometry of p_object (in place of the node's own geometry).
        public unsafe C3DGeomObject CreateObjectInstance(C3DGeomObject p_object, C3DSceneNode p_node)
        {
            return new C3DGeomObject(NativeMethods.C3DScene_CreateObjectInstance(m_native, p_object.getNative(), p_node.getNative()), false);
        }

        public unsafe C3DMaterial CreateMaterial()
        {
            return new C3DMaterial(NativeMethods.C3DScene_CreateMaterial(m_native));
        }

        public unsafe void SetScaleFactor(float p_scale)
        {
            NativeMethods.C3DScene_SetScaleFactor(m_native, p_scale);
        }

        public unsafe int DoOptimisation()
        {
            return NativeMethods.C3DScene_DoOptimisation(m_native);
        }

        public unsafe void CollapseSceneByFilter(uint p_key, int[] p_ids, string[] p_names)
        {
            // Native code receives p_ids.Length as the only count, so p_names needs at least that
            // many entries. For example, ids {3, 7} with names {"A", "B"} sends a count of 2. A
            // null p_ids throws before the call.
            NativeMethods.C3DScene_CollapseSceneByFilter(m_native, p_key, p_ids, p_names, p_ids.Length);
        }

        public unsafe void CollapseByMaterial()
        {
            NativeMethods.C3DScene_CollapseByMaterial(m_native);
        }

        public unsafe C3DSceneNode CollapseNode(C3DSceneNode p_node, [MarshalAs(UnmanagedType.U1)] bool p_keepLocalTM, uint p_key)
        {
            gallelia.C3DSceneNode* node = NativeMethods.C3DScene_CollapseNode(m_native, p_node.getNative(), p_keepLocalTM, p_key);
            // A null native result gives null rather than a wrapper around a null pointer, so
            // callers must check it.
            return (node == null) ? null : new C3DSceneNode(node);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool ShiftLocalTMToParent(C3DSceneNode p_node)
        {
            return NativeMethods.C3DScene_ShiftLocalTMToParent(m_native, p_node.getNative());
        }

        public unsafe void ShowHiddenNodes([MarshalAs(UnmanagedType.U1)] bool p_show)
        {
            NativeMethods.C3DScene_ShowHiddenNodes(m_native, p_show);
        }

        public unsafe void Delete()
        {
            // The null check makes a second Delete do nothing. Clearing the field makes getNative
            // return null afterwards instead of the freed pointer.
            if (m_native != null)
            {
                NativeMethods.C3DScene_Delete(m_native);
                m_native = null;
            }
        }

        internal unsafe gallelia.C3DScene* getNative()
        {
            return m_native;
        }
    }
}
