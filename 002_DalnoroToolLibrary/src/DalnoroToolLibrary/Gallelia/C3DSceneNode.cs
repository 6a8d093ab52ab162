/*
 * Wraps one native scene node and creates the objects placed on it. Every object wrapper it
 * returns is made with ownership false. The other members set or read node data on the native
 * side: hidden and selected flags, name, collapse key, guids, JSON, parameters, substitution key
 * and local transforms. Two setters reshape managed data first. Parameters are flattened into
 * parallel arrays, and a Matrix becomes 16 floats.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DalnoRo.Framework.MathLib;

namespace DalnoRo.Framework.Gallelia
{
    public class C3DSceneNode
    {
        private unsafe gallelia.C3DSceneNode* m_native;

        internal unsafe C3DSceneNode(gallelia.C3DSceneNode* p_node)
        {
            m_native = p_node;
        }

        public unsafe C3DGeomObject Create3DGeomObject()
        {
            // The false flag marks the native object as not owned by this wrapper.
            return new C3DGeomObject(NativeMethods.C3DSceneNode_Create3DGeomObject(m_native), false);
        }

        public unsafe C3DGroupObject Create3DGroupObject()
        {
            return new C3DGroupObject(NativeMethods.C3DSceneNode_Create3DGroupObject(m_native), false);
        }

        public unsafe C3DDummyObject Create3DDummyObject()
        {
            return new C3DDummyObject(NativeMethods.C3DSceneNode_Create3DDummyObject(m_native), false);
        }

        public unsafe C3DLightObject Create3DLightObject()
        {
            return new C3DLightObject(NativeMethods.C3DSceneNode_Create3DLightObject(m_native), false);
        }

        public unsafe C3DCameraObject Create3DCameraObject([MarshalAs(UnmanagedType.U1)] bool p_active)
        {
            return new C3DCameraObject(NativeMethods.C3DSceneNode_Create3DCameraObject(m_native, p_active), false);
        }

        // A box of the given size, centred on the node.
        public unsafe C3DGeomObject Create3DCubeObject(double p_x, double p_y, double p_z)
        {
            return new C3DGeomObject(NativeMethods.C3DSceneNode_Create3DCubeObject(m_native, p_x, p_y, p_z), false);
        }

        public unsafe void MarkAsHidden([MarshalAs(UnmanagedType.U1)] bool p_hidden)
        {
            NativeMethods.C3DSceneNode_MarkAsHidden(m_native, p_hidden);
        }

        public unsafe void MarkAsSelected([MarshalAs(UnmanagedType.U1)] bool p_selected)
        {
            NativeMethods.C3DSceneNode_MarkAsSelected(m_native, p_selected);
        }

        public unsafe void SetName(string p_name)
        {
            NativeMethods.C3DSceneNode_SetName(m_native, p_name);
        }

        public unsafe void SetCollapseKey(string p_name, long p_guid)
        {
            NativeMethods.C3DSceneNode_SetCollapseKey(m_native, p_name, p_guid);
        }

        public unsafe string GetCollapseKeyName()
        {
            // The native pointer is copied into a new managed string, and a null pointer gives
            // null.
            return Marshal.PtrToStringAnsi((IntPtr)NativeMethods.C3DSceneNode_GetCollapseKeyName(m_native));
        }

        public unsafe long GetCollapseKeyGuid()
        {
            return NativeMethods.C3DSceneNode_GetCollapseKeyGuid(m_native);
        }

        public unsafe long GetObjectGUID()
        {
            return NativeMethods.C3DSceneNode_GetObjectGUID(m_native);
        }

        public unsafe void SetObjectGUID(long p_parentGuid, long p_guid, [MarshalAs(UnmanagedType.U1)] bool p_known)
        {
            NativeMethods.C3DSceneNode_SetObjectGUID(m_native, p_parentGuid, p_guid, p_known);
        }

        public unsafe void SetInstanceGUID(long p_guid)
        {
            NativeMethods.C3DSceneNode_SetInstanceGUID(m_native, p_guid);
        }

        public unsafe void SetJsonData(string p_json)
        {
            NativeMethods.C3DSceneNode_SetJsonData(m_native, p_json);
        }

        public unsafe void SetParametersInfos(Dictionary<string, string[]> p_parameters)
        {
            // Flattens the dictionary into three arrays that native code reads together: the keys,
            // each key's value count, and all values joined in the same order. For example, {A:
            // [1, 2], B: [3]} gives keys [A, B], counts [2, 1] and values [1, 2, 3], so B's values
            // start at index 2.
            List<string> keys = new List<string>();
            List<int> counts = new List<int>();
            List<string> values = new List<string>();
            foreach (KeyValuePair<string, string[]> parameter in p_parameters)
            {
                keys.Add(parameter.Key);
                // A null value array throws NullReferenceException. An empty array adds a count of
                // 0 and no values.
                counts.Add(parameter.Value.Length);
                values.AddRange(parameter.Value);
            }
            NativeMethods.C3DSceneNode_SetParametersInfos(m_native, keys.ToArray(), counts.ToArray(), keys.Count, values.ToArray());
        }

        public unsafe void SetSubstitutionKey(string p_key)
        {
            NativeMethods.C3DSceneNode_SetSubstitutionKey(m_native, p_key);
        }

        public unsafe void SetNodeLocalTM(int p_index, Matrix p_matrix)
        {
            // Copies the matrix row by row: i / 4 is the row and i % 4 the column. So m[0] to m[3]
            // hold row 0, and m[6] is row 1, column 2.
            float[] m = new float[16];
            for (int i = 0; i < 16; i++)
                m[i] = p_matrix.Get(i / 4, i % 4);
            NativeMethods.C3DSceneNode_SetNodeLocalTM(m_native, p_index, m);
        }

        public unsafe C3DGeomObject GetGeomObject(int p_index)
        {
            gallelia.C3DGeomObject* geometry = NativeMethods.C3DSceneNode_GetGeomObject(m_native, p_index);
            // A null native result gives null, so callers must check before using the object.
            return (geometry == null) ? null : new C3DGeomObject(geometry, false);
        }

        internal unsafe gallelia.C3DSceneNode* getNative()
        {
            return m_native;
        }
    }
}
