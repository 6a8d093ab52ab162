using System.Runtime.InteropServices;

namespace DalnoRo.Framework.Gallelia
{
    // Base of the scene objects (geometry, group, camera, dummy, light); the scene owns the native objects.
    public class C3DBaseObject
    {
        /// <summary>
        /// An untyped pointer. Each subclass casts it back to its native type in getNative.
        /// </summary>
        internal unsafe void* m_native;

        internal bool m_ownsNativeObject;

        internal unsafe C3DBaseObject(gallelia.C3DBaseObject* p_object, [MarshalAs(UnmanagedType.U1)] bool p_ownsNativeObject)
        {
            m_native = p_object;
            m_ownsNativeObject = p_ownsNativeObject;
        }

        public unsafe void SetIntCustomData(uint p_key, int p_value)
        {
            NativeMethods.C3DBaseObject_SetIntCustomData((gallelia.C3DBaseObject*)m_native, p_key, p_value);
        }

        /// <summary>
        /// Clears the pointer for either value of disposing. Any later call through m_native then
        /// passes null to native code.
        /// </summary>
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            m_native = null;
        }
    }

    // Base of the geometry channels (UVW, specific normals, point normals).
    public class CChannel
    {
        internal unsafe void* m_native;

        internal bool m_ownsNativeObject;

        internal unsafe CChannel(gallelia.CChannel* p_channel, [MarshalAs(UnmanagedType.U1)] bool p_ownsNativeObject)
        {
            m_native = p_channel;
            m_ownsNativeObject = p_ownsNativeObject;
        }

        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            m_native = null;
        }
    }

    // Base of the channel faces (CUVWFace, CNormalFace).
    public class CFace
    {
        internal unsafe void* m_native;

        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            m_native = null;
        }
    }
}
