/*
 * Wraps a native UVW face as a CFace, giving typed access to the shared m_native pointer; disposal
 * adds nothing beyond the base cleanup.
 */
using System.Runtime.InteropServices;

using System.Runtime.ExceptionServices;



namespace DalnoRo.Framework.Gallelia{
public class CUVWFace : CFace{

private void ReleaseNativeObject(){

}

internal unsafe gallelia.CUVWFace* getNativeCUVWFace(){

    return (gallelia.CUVWFace*)m_native;}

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
