/*
 * Loads and unloads a mixed native and managed module and keeps the shared state that this needs.
 * LoadCppModule adds the module to the edu count, runs the load stage, and on failure undoes that
 * count and rethrows with the stage message held in a GCHandle slot. OnDomainUnload and
 * ReleaseOnFailure share one teardown: they decrement edu, run the app exit callback, and call gcc
 * only for the last module. A reference-counted stored object backs the lock and the exit lists
 * that the two _initatexit methods allocate. A slot must be filled by AllocHandleSlot before any
 * message is set or read, and freed last.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1
{
  internal static void ClearInitialized()
  {
    IsInitialized = false;
  }

  internal static void ClearRegisterProgress()
  {
    CurrentProgress = f.Progress.NotStarted;
  }

  internal static void ClearLoadProgress()
  {
    StartProgress = f.Progress.NotStarted;
  }

  internal static void ClearResetProgress()
  {
    FinalProgress = f.Progress.NotStarted;
  }

  internal static void ClearUnloadProgress()
  {
    EndProgress = f.Progress.NotStarted;
  }

  [SecuritySafeCritical]
  internal static unsafe void InitializeDefaultDomain(f.LanguageSupport* languageSupport)
  {
    // The message stays in the slot, so a failure inside gbl reports this stage.
    SetHandleMessage((NativeHandleSlot*) languageSupport, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
    gbl();
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void RegisterUnloadEvents(f.LanguageSupport* languageSupport)
  {
    SetHandleMessage((NativeHandleSlot*) languageSupport, "The C++ module failed to load during registration for the unload events.\n");
    RegisterUninitializer(new EventHandler(OnDomainUnload));
  }

  [SecurityCritical]
  internal static void RunAppExitCallback()
  {
    _app_exit_callback();
  }

  [SecurityCritical]
  internal static unsafe int ShutdownRuntime(void* cookie)
  {
    _exit_callback();
    edt = false;
    // edw gates the native runtime teardown: _cexit runs only while it is set, then the startup
    // state goes back to uninitialized and the flag is cleared so a repeat call skips it.
    if (edw)
    {
      _cexit();
      __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
      edw = false;
    }
    edz = false;
    return 0;
  }

  [PrePrepareMethod]
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  [SecurityCritical]
  internal static void OnDomainUnload(object sender, EventArgs e)
  {
    // Runs only when ErrorCode is nonzero, and the exchange lets only the first caller that finds
    // ProgramExitCode at 0 go on, so repeated unload events do not tear down twice.
    if (ErrorCode != 0 && Interlocked.Exchange(ref ProgramExitCode, 1) == 0)
    {
      // edu counts loaded modules; only the call that takes it to 0, for example from 1 to 0, also
      // runs gcc after the exit callback.
      bool lastModule = Interlocked.Decrement(ref edu) == 0;
      RunAppExitCallback();
      if (lastModule)
      {
        gcc();
      }
    }
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  internal static unsafe void ReleaseOnFailure(f.LanguageSupport* languageSupport, Exception innerException)
  {
    // Any exception thrown by the teardown becomes a nested load failure that carries the original
    // innerException; the bare catch handles throws that are not Exception, passing null.
    try
    {
      bool lastModule = Interlocked.Decrement(ref edu) == 0;
      RunAppExitCallback();
      if (lastModule)
      {
        gcc();
      }
    }
    catch (Exception exception)
    {
      ThrowNestedModuleLoadFailure(innerException, exception);
    }
    catch
    {
      ThrowNestedModuleLoadFailure(innerException, null);
    }
  }

  [SecurityCritical]
  internal static unsafe f.LanguageSupport* AllocateHandle(f.LanguageSupport* languageSupport)
  {
    AllocHandleSlot((NativeHandleSlot*) languageSupport);
    return languageSupport;
  }

  [SecurityCritical]
  internal static unsafe void FreeHandle(f.LanguageSupport* languageSupport)
  {
    FreeHandleSlot((NativeHandleSlot*) languageSupport);
  }

  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void LoadCppModule(f.LanguageSupport* languageSupport)
  {
    bool registered = false;
    RuntimeHelpers.PrepareConstrainedRegions();
    try
    {
      SetHandleMessage((NativeHandleSlot*) languageSupport, "The C++ module failed to load.\n");
      RuntimeHelpers.PrepareConstrainedRegions();
      // The empty try with its work in finally forms a constrained region, so the increment and
      // the registered flag cannot be split by an asynchronous abort, and the catch undoes only a
      // count that was really taken.
      try
      {
      }
      finally
      {
        Interlocked.Increment(ref edu);
        registered = true;
      }
      gbz(languageSupport);
    }
    catch (Exception exception)
    {
      if (registered)
      {
        ReleaseOnFailure(languageSupport, exception);
      }
      // The thrown message is whatever the slot holds at the moment of failure, so any
      // SetHandleMessage call made during loading changes what is reported.
      ThrowModuleLoadErrorWithInner(GetHandleMessage((NativeHandleSlot*) languageSupport), exception);
    }
    catch
    {
      if (registered)
      {
        ReleaseOnFailure(languageSupport, null);
      }
      ThrowModuleLoadErrorWithInner(GetHandleMessage((NativeHandleSlot*) languageSupport), null);
    }
  }

  [SecuritySafeCritical]
  internal static unsafe string GetHandleMessage(NativeHandleSlot* slot)
  {
    // The slot holds a GCHandle stored as a 64-bit integer; its Target is the current message, or
    // null if none was set since AllocHandleSlot.
    GCHandle handle = (GCHandle) new IntPtr(*(long*) slot);
    return (string) handle.Target;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe NativeHandleSlot* SetHandleMessage(NativeHandleSlot* slot, string message)
  {
    GCHandle handle = (GCHandle) new IntPtr(*(long*) slot);
    handle.Target = message;
    return slot;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void FreeHandleSlot(NativeHandleSlot* slot)
  {
    GCHandle handle = (GCHandle) new IntPtr(*(long*) slot);
    // After the handle is freed the slot is zeroed to mark it empty, and it must not be read again
    // without a new AllocHandleSlot.
    handle.Free();
    *(long*) slot = 0L;
  }

  [DebuggerStepThrough]
  [SecuritySafeCritical]
  internal static unsafe NativeHandleSlot* AllocHandleSlot(NativeHandleSlot* slot)
  {
    // The handle starts with a null target; SetHandleMessage later retargets this same handle
    // instead of allocating another.
    IntPtr handle = (IntPtr) GCHandle.Alloc(null);
    *(long*) slot = handle.ToInt64();
    return slot;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe ValueType GetStoredValue()
  {
    if (ExitContext != null)
    {
      // ExitContext holds a raw handle value; when it is null, nothing is stored and null is
      // returned.
      return GCHandle.FromIntPtr(new IntPtr(ExitContext));
    }
    return null;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void SetStoredValue(object value)
  {
    ExitContext = null;
    gco(value);
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static bool HasStoredValue()
  {
    return gcp() != null;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static void EnterScope()
  {
    // First entry creates the shared lock object and resets ExitFlags, so the count goes from 0 to
    // 1; nested entries only add one, for example 1 to 2.
    if (!HasStoredValue())
    {
      SetStoredValue(new object());
      ExitFlags = 0;
    }
    ExitFlags = ExitFlags + 1;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static void ExitScope()
  {
    ExitFlags = ExitFlags - 1;
    // gcq runs only when the last matching ExitScope brings the count back to 0.
    if (ExitFlags == 0)
    {
      gcq();
    }
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static void LockStored()
  {
    Monitor.Enter(gcp());
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static void UnlockStored()
  {
    Monitor.Exit(gcp());
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static bool TryLockStored()
  {
    // Tells the caller whether a Monitor lock was taken; nothing is locked when no stored value
    // exists.
    bool locked = false;
    if (HasStoredValue())
    {
      LockStored();
      locked = true;
    }
    return locked;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static bool TryUnlockStored()
  {
    bool unlocked = false;
    if (HasStoredValue())
    {
      UnlockStored();
      unlocked = true;
    }
    return unlocked;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static bool EnsureStored()
  {
    // Each call adds one to the scope count and needs a matching ReleaseScope.
    EnterScope();
    return HasStoredValue();
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static void ReleaseScope()
  {
    ExitScope();
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe int _initatexit_m()
  {
    int result = 0;
    if (EnsureStored())
    {
      // 256 bytes for 32 entries gives 8 bytes per function pointer; begin and end start equal,
      // meaning an empty list, and the pointer is kept encoded.
      IntPtr memory = Marshal.AllocHGlobal(256);
      eft = (delegate*<void>*) EncodePointer(memory.ToPointer());
      efx = eft;
      efu = 32ul;
      result = 1;
    }
    return result;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe int _initatexit_app_domain()
  {
    if (EnsureStored())
    {
      IntPtr memory = Marshal.AllocHGlobal(256);
      __onexitbegin_app_domain = (delegate*<void>*) EncodePointer(memory.ToPointer());
      __onexitend_app_domain = __onexitbegin_app_domain;
      __exit_list_size_app_domain = 32ul;
    }
    // Unlike _initatexit_m, this returns 1 even when nothing was allocated.
    return 1;
  }

  [DebuggerStepThrough]
  internal static ModuleHandle GetThisModuleHandle()
  {
    return typeof(f.ThisModule).Module.ModuleHandle;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
  {
    ModuleHandle moduleHandle = GetThisModuleHandle();
    // The pointer value is not called; it is read as a metadata method token of this module and
    // resolved to that method's native entry point.
    RuntimeMethodHandle handle = moduleHandle.ResolveMethodHandle((int) (nint) (void*) methodToken);
    IntPtr functionPointer = handle.GetFunctionPointer();
    return (delegate*<void*>) functionPointer.ToPointer();
  }
}
