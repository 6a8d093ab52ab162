using System.Runtime.InteropServices;

using System.Runtime.ExceptionServices;



namespace DalnoRo.Framework.Gallelia{
public class CSpecNormalChannel : CChannel{

private unsafe void ReleaseNativeObject(){

bool releaseObject=true;

if(m_ownsNativeObject==releaseObject){

void* m_native_call = Module1.gpf(m_native);

Module1.gpg(m_native);

Module1.gdu(m_native_call);}

}
public unsafe C3DVectorList GetNormalVectorList(){
return new C3DVectorList(Module1.gqk((gallelia.CSpecNormalChannel*)m_native),false);
}
public unsafe CNormalFaceList GetNormalFaceList(){
return new CNormalFaceList(Module1.gqj((gallelia.CSpecNormalChannel*)m_native),false);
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

base.Dispose(true);

}

}else{

base.Dispose(false);}

}

}

}
