/*
 * Thin wrappers around native list handles: points, faces, UVW points and faces, normal vectors
 * and normal faces. Each one stores the raw pointer and an ownership flag, and forwards calls to
 * NativeMethods without checking them. Point-style lists are sized with SetSize and then filled
 * one element at a time. Face-style lists are sized once for a face count and a default corner
 * count, and SetPolySize then rewrites single faces.
 */
using System.Runtime.InteropServices;

namespace DalnoRo.Framework.Gallelia
{
    public class C3DPointList
    {
        private unsafe gallelia.C3DPointList* m_native;

        private bool m_ownsNativeObject;

        /// <summary>
        /// Sets the number of points; call it before SetElementAt, whose indices should stay below
        /// this size.
        /// </summary>
        public unsafe void SetSize(int p_size)
        {
            NativeMethods.C3DPointList_SetSize(m_native, p_size);
        }

        /// <summary>
        /// Writes one point as three floats. The index is passed through unchecked, so after
        /// SetSize(8) only 0 to 7 are in range.
        /// </summary>
        public unsafe void SetElementAt(int p_index, float p_x, float p_y, float p_z)
        {
            NativeMethods.C3DPointList_SetElementAt(m_native, p_index, p_x, p_y, p_z);
        }

        internal unsafe C3DPointList(gallelia.C3DPointList* p_list, [MarshalAs(UnmanagedType.U1)] bool p_ownsNativeObject)
        {
            m_native = p_list;
            m_ownsNativeObject = p_ownsNativeObject;
        }
    }

    public class C3DFaceList
    {
        private unsafe gallelia.C3DFaceList* m_native;

        private bool m_ownsNativeObject;

        // Makes p_count faces of p_polySize point indices, all 0 (degenerate until set; Clean drops those left).
        public unsafe void SetSize(int p_count, int p_polySize)
        {
            NativeMethods.C3DFaceList_SetSize(m_native, p_count, p_polySize);
        }

        /// <summary>
        /// Replaces face p_face with a polygon of p_size corners read from p_indices and tags it
        /// with a material id. For example, a quad over points 0, 1, 2, 3 is SetPolySize(f, 4,
        /// new[] { 0, 1, 2, 3 }, id). p_indices should hold at least p_size entries.
        /// </summary>
        public unsafe void SetPolySize(int p_face, int p_size, int[] p_indices, int p_materialId)
        {
            NativeMethods.C3DFaceList_SetPolySize(m_native, p_face, p_size, p_indices, p_materialId);
        }

        internal unsafe C3DFaceList(gallelia.C3DFaceList* p_list, [MarshalAs(UnmanagedType.U1)] bool p_ownsNativeObject)
        {
            m_native = p_list;
            m_ownsNativeObject = p_ownsNativeObject;
        }
    }

    public class CUVWPointList
    {
        private unsafe gallelia.CUVWPointList* m_native;

        private bool m_ownsNativeObject;

        public unsafe void SetSize(int p_size)
        {
            NativeMethods.CUVWPointList_SetSize(m_native, p_size);
        }

        /// <summary>
        /// Writes one UVW coordinate at p_index, which should lie below the size last given to
        /// SetSize.
        /// </summary>
        public unsafe void SetElementAt(int p_index, float p_u, float p_v, float p_w)
        {
            NativeMethods.CUVWPointList_SetElementAt(m_native, p_index, p_u, p_v, p_w);
        }

        internal unsafe CUVWPointList(gallelia.CUVWPointList* p_list, [MarshalAs(UnmanagedType.U1)] bool p_ownsNativeObject)
        {
            m_native = p_list;
            m_ownsNativeObject = p_ownsNativeObject;
        }
    }

    public class CUVWFaceList
    {
        private unsafe gallelia.CUVWFaceList* m_native;

        private bool m_ownsNativeObject;

        /// <summary>
        /// Has the same shape as C3DFaceList.SetSize: p_count faces, each starting with p_polySize
        /// corners.
        /// </summary>
        public unsafe void SetSize(int p_count, int p_polySize)
        {
            NativeMethods.CUVWFaceList_SetSize(m_native, p_count, p_polySize);
        }

        /// <summary>
        /// Like C3DFaceList.SetPolySize but with no material id. p_size tells native code how many
        /// entries of p_indices to read.
        /// </summary>
        public unsafe void SetPolySize(int p_face, int p_size, int[] p_indices)
        {
            NativeMethods.CUVWFaceList_SetPolySize(m_native, p_face, p_size, p_indices);
        }

        internal unsafe CUVWFaceList(gallelia.CUVWFaceList* p_list, [MarshalAs(UnmanagedType.U1)] bool p_ownsNativeObject)
        {
            m_native = p_list;
            m_ownsNativeObject = p_ownsNativeObject;
        }
    }

    public class C3DVectorList
    {
        private unsafe gallelia.C3DVectorList* m_native;

        private bool m_ownsNativeObject;

        /// <summary>
        /// Holds a handle returned by getters such as CPointNormalChannel.GetNormalVectorList and
        /// has no members of its own.
        /// </summary>
        internal unsafe C3DVectorList(gallelia.C3DVectorList* p_list, [MarshalAs(UnmanagedType.U1)] bool p_ownsNativeObject)
        {
            m_native = p_list;
            m_ownsNativeObject = p_ownsNativeObject;
        }
    }

    public class CNormalFaceList
    {
        private unsafe gallelia.CNormalFaceList* m_native;

        private bool m_ownsNativeObject;

        internal unsafe CNormalFaceList(gallelia.CNormalFaceList* p_list, [MarshalAs(UnmanagedType.U1)] bool p_ownsNativeObject)
        {
            m_native = p_list;
            m_ownsNativeObject = p_ownsNativeObject;
        }
    }

    /// <summary>
    /// Holds the handle that C3DGeomObject_GetChannels returns. Like the normal-list wrappers
    /// above, it offers nothing beyond construction.
    /// </summary>
    public class CDependentChannels
    {
        private unsafe gallelia.CDependentChannels* m_native;

        private bool m_ownsNativeObject;

        internal unsafe CDependentChannels(gallelia.CDependentChannels* p_channels, [MarshalAs(UnmanagedType.U1)] bool p_ownsNativeObject)
        {
            m_native = p_channels;
            m_ownsNativeObject = p_ownsNativeObject;
        }
    }
}
