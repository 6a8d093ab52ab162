/*
 * Wraps a native light object as a C3DBaseObject, giving typed C3DLight access to the shared
 * m_native pointer and delegating all real cleanup to the base Dispose.
 */
using System.Runtime.InteropServices;

using System.Runtime.ExceptionServices;



namespace DalnoRo.Framework.Gallelia{
//###########################################################

// C3DLightObject

//###########################################################

public class C3DLightObject : C3DBaseObject{



private void ReleaseNativeObject(){

}



// ctor


//-----------------------------------------------------------------------

// C3DLightObject::C3DLightObject()

//-----------------------------------------------------------------------

internal unsafe C3DLightObject(gallelia.C3DLight* p_object,[MarshalAs(UnmanagedType.U1)]bool p_ownsNativeObject)

: base((gallelia.C3DBaseObject*)p_object,p_ownsNativeObject){

}


internal unsafe gallelia.C3DLight* getNative(){

    // This cast holds because the constructor upcast a C3DLight* into the base pointer.
    return (gallelia.C3DLight*)m_native;}

[HandleProcessCorruptedStateExceptions]

protected override void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing){

if(disposing){

try{

ReleaseNativeObject();

}

finally{

// Placed in finally so the base release still runs if ReleaseNativeObject throws.
base.Dispose(true);

}

}else{

base.Dispose(false);}

}



}

}
