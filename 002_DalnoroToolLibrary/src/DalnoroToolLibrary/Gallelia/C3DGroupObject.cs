/*
 * Wraps a native group object as a C3DBaseObject, recovering the typed C3DGroup pointer from
 * m_native on request and routing disposal through the base class after its own empty release
 * step.
 */
using System.Runtime.InteropServices;

using System.Runtime.ExceptionServices;



namespace DalnoRo.Framework.Gallelia{
//###########################################################

// C3DGroupObject

//###########################################################

public class C3DGroupObject : C3DBaseObject{



private void ReleaseNativeObject(){

}



// ctor


//-----------------------------------------------------------------------

// C3DGroupObject::C3DGroupObject()

//-----------------------------------------------------------------------

internal unsafe C3DGroupObject(gallelia.C3DGroup* p_object,[MarshalAs(UnmanagedType.U1)]bool p_ownsNativeObject)

: base((gallelia.C3DBaseObject*)p_object,p_ownsNativeObject){

}


internal unsafe gallelia.C3DGroup* getNative(){

    // This cast holds because the constructor upcast a C3DGroup* into the base pointer.
    return (gallelia.C3DGroup*)m_native;}

[HandleProcessCorruptedStateExceptions]

protected override void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing){

if(disposing){

try{

ReleaseNativeObject();

}

finally{

// Runs in finally so base cleanup happens even if the local release throws.
base.Dispose(true);

}

}else{

base.Dispose(false);}

}



}

}
