/*
 * Wraps a native specific-normals channel and exposes its normal vector list and normal face list
 * as non-owning wrappers. When this wrapper owns the native channel, disposal destroys and frees
 * it, then the base class cleans up.
 */
using System.Runtime.InteropServices;

using System.Runtime.ExceptionServices;



namespace DalnoRo.Framework.Gallelia{
public class CSpecNormalChannel : CChannel{

private unsafe void ReleaseNativeObject(){

// Wrappers made with ownership false, such as those from C3DGeomObject.CreateNormalChannel, leave
// the channel alone.
if(m_ownsNativeObject){

// The allocation address is taken before the destructor runs, because m_native no longer refers to
// a live object afterwards.
void* memory = NativeMethods.CChannel_CastToVoid(m_native);

NativeMethods.CChannel_Destruct(m_native);

// Memory is freed only after the destructor has run on it.
NativeMethods.OperatorDelete(memory);}

}
public unsafe C3DVectorList GetNormalVectorList(){
// Ownership false leaves the list with the channel.
return new C3DVectorList(NativeMethods.CSpecNormalChannel_GetNormalVectorList((gallelia.CSpecNormalChannel*)m_native),false);
}
public unsafe CNormalFaceList GetNormalFaceList(){
return new CNormalFaceList(NativeMethods.CSpecNormalChannel_GetNormalFaceList((gallelia.CSpecNormalChannel*)m_native),false);
}

// ctor


//-----------------------------------------------------------------------

// CSpecNormalChannel::CSpecNormalChannel()

//-----------------------------------------------------------------------

internal unsafe CSpecNormalChannel(gallelia.CSpecNormalChannel* p_channel,[MarshalAs(UnmanagedType.U1)]bool p_ownsNativeObject)
: base((gallelia.CChannel*)p_channel,p_ownsNativeObject){

}


internal unsafe gallelia.CSpecNormalChannel* getNative(){

    return (gallelia.CSpecNormalChannel*)m_native;}

[HandleProcessCorruptedStateExceptions]

protected override void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing){

if(disposing){

try{

ReleaseNativeObject();

}

finally{

// The finally block ensures base cleanup even if freeing the channel throws.
base.Dispose(true);

}

}else{

base.Dispose(false);}

}

}

}
