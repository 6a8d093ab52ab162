/*
 * Wraps a 16-byte native exception_ptr whose copy and destroy are done by Module1 helpers on raw
 * pointers.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace StandardLibrary
{
  [StructLayout(LayoutKind.Sequential, Size = 16)]
  [NativeCppClass]
  internal struct exception_ptr
  {
    /// <summary>
    /// Only 8 bytes are declared; the layout Size pads the struct to 16.
    /// </summary>
    private long _data;

    [SpecialName]
    public static unsafe void CopyFrom(exception_ptr* A_0, exception_ptr* A_1)
    {
      Module1.__ExceptionPtrCopy((void*) A_0, (void*) A_1);
    }

    [SpecialName]
    public static unsafe void DestroyValue(exception_ptr* A_0)
    {
      Module1.__ExceptionPtrDestroy((void*) A_0);
    }
  }
}
