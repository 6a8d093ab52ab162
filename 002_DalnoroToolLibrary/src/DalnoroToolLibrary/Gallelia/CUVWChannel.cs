/*
 * Wraps a native UVW channel, handing out its UVW point list and UVW face list as non-owning
 * wrappers. Disposal destroys and frees the native channel only when this wrapper owns it, then
 * defers to the base class.
 */
using System.Runtime.InteropServices;

using System.Runtime.ExceptionServices;



namespace DalnoRo.Framework.Gallelia{
public class CUVWChannel : CChannel{

private unsafe void ReleaseNativeObject(){

// Only owning wrappers free the channel; those from C3DGeomObject.CreateUVWChannel are non-owning,
// so the geometry keeps it.
if(m_ownsNativeObject){

// Captured before destruction because the pointer cannot be used to locate the memory afterwards.
void* memory = NativeMethods.CChannel_CastToVoid(m_native);

NativeMethods.CChannel_Destruct(m_native);

NativeMethods.OperatorDelete(memory);}

}
public unsafe CUVWPointList GetUVWPointList(){
// Ownership false leaves the point list with the channel.
return new CUVWPointList(NativeMethods.CUVWChannel_GetUVWPointList((gallelia.CUVWChannel*)m_native),false);
}
public unsafe CUVWFaceList GetUVWFaceList(){
return new CUVWFaceList(NativeMethods.CUVWChannel_GetUVWFaceList((gallelia.CUVWChannel*)m_native),false);
}

// ctor


//-----------------------------------------------------------------------

// CUVWChannel::CUVWChannel()

//-----------------------------------------------------------------------

internal unsafe CUVWChannel(gallelia.CUVWChannel* p_channel,[MarshalAs(UnmanagedType.U1)]bool p_ownsNativeObject)
: base((gallelia.CChannel*)p_channel,p_ownsNativeObject){

}


internal unsafe gallelia.CUVWChannel* getNative(){

    return (gallelia.CUVWChannel*)m_native;}

[HandleProcessCorruptedStateExceptions]

protected override void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing){

if(disposing){

try{

ReleaseNativeObject();

}

finally{

base.Dispose(true);

}

}else{

base.Dispose(false);}

}

}

}
