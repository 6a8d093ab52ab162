using System.Runtime.InteropServices;

using System.Runtime.ExceptionServices;



namespace DalnoRo.Framework.Gallelia{
public class CUVWChannel : CChannel{

private unsafe void ReleaseNativeObject(){

bool releaseObject=true;

if(m_ownsNativeObject==releaseObject){

void* m_native_call = Module1.gpf(m_native);

Module1.gpg(m_native);

Module1.gdu(m_native_call);}

}
public unsafe CUVWPointList GetUVWPointList(){
return new CUVWPointList(Module1.gqm((gallelia.CUVWChannel*)m_native),false);
}
public unsafe CUVWFaceList GetUVWFaceList(){
return new CUVWFaceList(Module1.gql((gallelia.CUVWChannel*)m_native),false);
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
