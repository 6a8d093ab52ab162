/*
 * Wraps a native geometry object held through the inherited m_native pointer and forwards each
 * call to a NativeMethods export, casting that pointer back to gallelia.C3DGeomObject* each time.
 * Getters hand out wrappers built with ownership false, so disposing them leaves the native lists
 * and channels with the geometry. The Create methods build a native channel, attach it with
 * C3DGeomObject_AddChannel, and only then wrap it, again without ownership. The mesh operations
 * return the native success flag as a bool.
 */
using System;

using System.Runtime.InteropServices;

using System.Runtime.ExceptionServices;



namespace DalnoRo.Framework.Gallelia{

//###########################################################

// C3DGeomObject

//###########################################################

public class C3DGeomObject : C3DBaseObject

{

    internal Int32 _channelID;



    private void ReleaseNativeObject()

    {



    }

    public unsafe C3DFaceList GetFaceList()

    {

        // The wrapper is built from whatever pointer comes back, with no null test, unlike the two
        // channel getters below.
        return new C3DFaceList(NativeMethods.C3DGeomObject_GetFaceList((gallelia.C3DGeomObject*)m_native), false);

    }

    public unsafe C3DPointList GetPointList()

    {

        return new C3DPointList(NativeMethods.C3DGeomObject_GetPointList((gallelia.C3DGeomObject*)m_native), false);

    }

    public unsafe CPointNormalChannel GetPointNormalChannel()

    {

        gallelia.CPointNormalChannel* channel = NativeMethods.C3DGeomObject_GetPointNormalChannel((gallelia.C3DGeomObject*)m_native);

        // A null native channel yields null rather than a wrapper around a null pointer, so
        // callers must test the result.
        return (channel == null) ? null : new CPointNormalChannel(channel, false);

    }

    public unsafe CDependentChannels GetChannels()

    {

        gallelia.CDependentChannels* channels = NativeMethods.C3DGeomObject_GetChannels((gallelia.C3DGeomObject*)m_native);

        return (channels == null) ? null : new CDependentChannels(channels, false);

    }

    public unsafe int GetGlobalUVWChannel()

    {

        return NativeMethods.C3DGeomObject_GetGlobalUVWChannel((gallelia.C3DGeomObject*)m_native);

    }

    public unsafe int GlobalizeChannels(C3DScene p_scene, [MarshalAs(UnmanagedType.U1)] bool p_removeOthers)

    {

        // p_scene is dereferenced to get its native pointer, so a null scene throws
        // NullReferenceException before the native call.
        return NativeMethods.C3DGeomObject_GlobalizeChannels((gallelia.C3DGeomObject*)m_native, p_scene.getNative(), p_removeOthers);

    }

    [return: MarshalAs(UnmanagedType.U1)]

    public unsafe bool UnifyNormals()

    {

        return NativeMethods.C3DGeomObject_UnifyNormals((gallelia.C3DGeomObject*)m_native);

    }

    [return: MarshalAs(UnmanagedType.U1)]

    public unsafe bool FlipNormals()

    {

        // The arguments 0 and true are fixed here; callers cannot choose them through this
        // wrapper.
        return NativeMethods.C3DGeomObject_FlipNormals((gallelia.C3DGeomObject*)m_native, 0, true);

    }

    [return: MarshalAs(UnmanagedType.U1)]

    public unsafe bool Triangulate()

    {

        return NativeMethods.C3DGeomObject_Triangulate((gallelia.C3DGeomObject*)m_native, ushort.MaxValue, 0, true);

    }

    [return: MarshalAs(UnmanagedType.U1)]

    public unsafe bool Weld3DPoints(float p_distance)

    {

        // The native result is an integer; any nonzero value becomes true, so 0 is the only
        // failure result.
        return NativeMethods.C3DGeomObject_Weld3DPoints((gallelia.C3DGeomObject*)m_native, p_distance, 1, ushort.MaxValue, 0) != 0;

    }

    // Drops the degenerate faces and the unused points.

    [return: MarshalAs(UnmanagedType.U1)]

    public unsafe bool Clean()

    {

        return NativeMethods.C3DGeomObject_Clean((gallelia.C3DGeomObject*)m_native);

    }

    public unsafe CUVWChannel CreateUVWChannel(int channelID)

    {

        // The int ID is cast to uint without a check, so -1 becomes 4294967295, the same value
        // CreateNormalChannel passes.
        gallelia.CUVWChannel* channel = (gallelia.CUVWChannel*)NativeMethods.CChannel_Create(gallelia._Channel3DType.CHANNEL3D_UVW, (uint)channelID);

        // The channel is attached before wrapping, and the wrapper gets ownership false, so
        // disposing it does not free a channel the geometry now holds.
        NativeMethods.C3DGeomObject_AddChannel((gallelia.C3DGeomObject*)m_native, (gallelia.CChannel*)channel);

        return new CUVWChannel(channel, false);

    }

    public unsafe CSpecNormalChannel CreateNormalChannel()

    {

        gallelia.CSpecNormalChannel* channel = (gallelia.CSpecNormalChannel*)NativeMethods.CChannel_Create(gallelia._Channel3DType.CHANNEL3D_SPECIFIC_NORMALS, uint.MaxValue);

        NativeMethods.C3DGeomObject_AddChannel((gallelia.C3DGeomObject*)m_native, (gallelia.CChannel*)channel);

        return new CSpecNormalChannel(channel, false);

    }

    // ctor


    //-----------------------------------------------------------------------

    // C3DGeomObject::C3DGeomObject()

    //-----------------------------------------------------------------------

    internal unsafe C3DGeomObject(gallelia.C3DGeomObject* p_object, [MarshalAs(UnmanagedType.U1)] bool p_ownsNativeObject)

        : base((gallelia.C3DBaseObject*)p_object, p_ownsNativeObject)

    {



    }



    internal unsafe gallelia.C3DGeomObject* getNative()

    {

        // This cast is valid because the constructor received a C3DGeomObject* and only upcast it
        // for the base.
        return (gallelia.C3DGeomObject*)m_native;
    }

    [HandleProcessCorruptedStateExceptions]

    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)

    {

        if (disposing)

        {

            try

            {

            }

            finally

            {

                // The finally block makes the base class run its own release even if the try block
                // throws.
                base.Dispose(true);

            }

        }

        else

        {

            // On the finalizer path only the base cleanup runs.
            base.Dispose(false);
        }

    }
}
}
