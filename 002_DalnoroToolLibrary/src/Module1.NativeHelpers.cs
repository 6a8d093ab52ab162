/*
 * Static helpers on Module1 that native-style code calls through pointers. They cover pointer
 * identity and to-void conversions, destroy-and-optionally-free routines, a bounds-checked memory
 * move, a 64-to-32-bit hash with matching comparers, progress callbacks, and writers that store
 * settings into a sync data record under fixed uint keys. The delete routines share one shape: run
 * a destroy call, then free a fixed number of bytes only when bit 0 of the flags is set. Most sync
 * writers cast CSyncData* to CCustomData* and pick gko, gkp or gkn by the value's type. Module
 * load errors, teardown registration and startup-state checks come last.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

using Unmanaged = System.Runtime.InteropServices.UnmanagedType;

internal unsafe partial class Module1
{
    /// <summary>
    /// Returns its argument unchanged, with no check, so a caller expecting a function from one
    /// pointer type to the same type can use it; the other Identity helpers in this file work the
    /// same way.
    /// </summary>
    internal static StandardLibrary._Zero_then_variadic_args_t* IdentityZeroVariadicArgs(StandardLibrary._Zero_then_variadic_args_t* _Arg) => _Arg;

    /// <summary>
    /// Takes an allocator and a slot pointer and does nothing with either, so any slot, null
    /// included, is left untouched; the Iy and Jb variants below behave the same.
    /// </summary>
    internal static void NoOpReleaseIvSlot(StandardLibrary.NodeAllocatorB* allocator, StandardLibrary.ListNodeA** _Ptr) { }

    internal static Win32xx.CompareHMENU* IdentityCompareHmenu(Win32xx.CompareHMENU* _Arg) => _Arg;

    internal static void NoOpReleaseIySlot(StandardLibrary.NodeAllocatorC* allocator, StandardLibrary.ListNodeB** _Ptr) { }

    internal static Win32xx.CompareGDI* IdentityCompareGdi(Win32xx.CompareGDI* _Arg) => _Arg;

    internal static void NoOpReleaseJbSlot(StandardLibrary.NodeAllocatorD* allocator, StandardLibrary.ListNodeC** _Ptr) { }

    internal static Win32xx.CompareHDC* IdentityCompareHdc(Win32xx.CompareHDC* _Arg) => _Arg;

    internal static sbyte* IdentitySbytePointer(sbyte* _Arg) => _Arg;

    /// <summary>
    /// Passes the double pointer straight back; neither level is dereferenced, so a null outer
    /// pointer comes back as null.
    /// </summary>
    internal static StandardLibrary.ListNodeBase** IdentityHjPointerPointer(StandardLibrary.ListNodeBase** _Arg) => _Arg;

    internal static StandardLibrary.ListNodeA** IdentityHmPointerPointer(StandardLibrary.ListNodeA** _Arg) => _Arg;

    internal static StandardLibrary.ListNodeB** IdentityHpPointerPointer(StandardLibrary.ListNodeB** _Arg) => _Arg;

    internal static StandardLibrary.ListNodeC** IdentityHsPointerPointer(StandardLibrary.ListNodeC** _Arg) => _Arg;

    /// <summary>
    /// Returns the allocator pointer as given; the four allocator identities differ only in the
    /// allocator type.
    /// </summary>
    internal static StandardLibrary.NodeAllocatorA* IdentityIrPointer(StandardLibrary.NodeAllocatorA* allocator) => allocator;

    internal static StandardLibrary.NodeAllocatorB* IdentityIvPointer(StandardLibrary.NodeAllocatorB* allocator) => allocator;

    internal static StandardLibrary.NodeAllocatorC* IdentityIyPointer(StandardLibrary.NodeAllocatorC* allocator) => allocator;

    internal static StandardLibrary.NodeAllocatorD* IdentityJbPointer(StandardLibrary.NodeAllocatorD* allocator) => allocator;

    internal static Win32xx.HandleNodeA* IdentityHgPointer(Win32xx.HandleNodeA* _Ptr) => _Ptr;

    /// <summary>
    /// Runs exp on the node and never reads owner; nothing is freed here, whereas DeleteHg can also
    /// release the node's 16 bytes.
    /// </summary>
    internal static void DestructHg(StandardLibrary.ListHeadA* owner, Win32xx.HandleNodeA* _Ptr)
    {
        exp(_Ptr);
    }

    internal static Win32xx.HandleNodeB* IdentityHuPointer(Win32xx.HandleNodeB* _Ptr) => _Ptr;

    /// <summary>
    /// Same shape as DestructHg, using exr; owner is unused.
    /// </summary>
    internal static void DestructHu(StandardLibrary.TreeHandleF* owner, Win32xx.HandleNodeB* _Ptr)
    {
        exr(_Ptr);
    }

    internal static Win32xx.HandleNodeC* IdentityHwPointer(Win32xx.HandleNodeC* _Ptr) => _Ptr;

    internal static void DestructHw(StandardLibrary.TreeHandleD* owner, Win32xx.HandleNodeC* _Ptr)
    {
        exq(_Ptr);
    }

    internal static Win32xx.HandleNodeD* IdentityHyPointer(Win32xx.HandleNodeD* _Ptr) => _Ptr;

    internal static void DestructHy(StandardLibrary.TreeHandleE* owner, Win32xx.HandleNodeD* _Ptr)
    {
        exs(_Ptr);
    }

    internal static Win32xx.HandleNodeE* IdentityIaPointer(Win32xx.HandleNodeE* _Ptr) => _Ptr;

    internal static void DestructIa(StandardLibrary.TreeHandleC* owner, Win32xx.HandleNodeE* _Ptr)
    {
        ext(_Ptr);
    }

    /// <summary>
    /// Destroys the node with exp, then frees its 16 bytes only when bit 0 of deleteFlags is set,
    /// so flags 1 or 3 free the node while 0 or 2 leave the memory to the caller. The pointer is
    /// returned in both cases, so after a freeing call it must not be dereferenced.
    /// </summary>
    internal static void* DeleteHg(Win32xx.HandleNodeA* node, uint deleteFlags)
    {
        exp(node);
        if ((deleteFlags & 1u) != 0)
            delete(node, 16ul);
        return node;
    }

    /// <summary>
    /// Same order as DeleteHg: exr runs first, then the 16-byte free under bit 0, because the
    /// destroy step reads memory that the free releases.
    /// </summary>
    internal static void* DeleteHu(Win32xx.HandleNodeB* node, uint deleteFlags)
    {
        exr(node);
        if ((deleteFlags & 1u) != 0)
            delete(node, 16ul);
        return node;
    }

    /// <summary>
    /// Same destroy-then-conditional-free pattern, using exq and a 16-byte size.
    /// </summary>
    internal static void* DeleteHw(Win32xx.HandleNodeC* node, uint deleteFlags)
    {
        exq(node);
        if ((deleteFlags & 1u) != 0)
            delete(node, 16ul);
        return node;
    }

    /// <summary>
    /// Same pattern, using exs before the optional 16-byte free.
    /// </summary>
    internal static void* DeleteHy(Win32xx.HandleNodeD* node, uint deleteFlags)
    {
        exs(node);
        if ((deleteFlags & 1u) != 0)
            delete(node, 16ul);
        return node;
    }

    /// <summary>
    /// Same pattern, using ext before the optional 16-byte free.
    /// </summary>
    internal static void* DeleteIa(Win32xx.HandleNodeE* node, uint deleteFlags)
    {
        ext(node);
        if ((deleteFlags & 1u) != 0)
            delete(node, 16ul);
        return node;
    }

    internal static void* TlsDataToVoid(Win32xx.TLSData* p_pointer) => p_pointer;

    /// <summary>
    /// Skips eyo when p_pointer is null, so passing null does nothing; no memory is freed on either
    /// path.
    /// </summary>
    internal static void FreeTlsData(Win32xx.TLSData* p_pointer)
    {
        if (p_pointer != null)
            eyo(p_pointer);
    }

    internal static void* IntPointerToVoid(int* p_pointer) => p_pointer;

    /// <summary>
    /// Ignores the pointer entirely; any value, including null, is accepted.
    /// </summary>
    internal static void NoOpIntPointer(int* p_pointer) { }

    /// <summary>
    /// The TLS and int helpers convert with a plain pointer cast, but the object-type helpers like
    /// this one return what __RTCastToVoid gives back instead of the bare address.
    /// </summary>
    internal static void* CWndToVoid(Win32xx.CWnd* p_pointer) => __RTCastToVoid(p_pointer);

    internal static void* CMenuToVoid(Win32xx.CMenu* p_pointer) => __RTCastToVoid(p_pointer);

    internal static void* CGdiObjectToVoid(Win32xx.CGDIObject* p_pointer) => __RTCastToVoid(p_pointer);

    internal static void* CdcToVoid(Win32xx.CDC* p_pointer) => __RTCastToVoid(p_pointer);

    /// <summary>
    /// Calls eyo on data directly, then frees 120 bytes only under bit 0 of deleteFlags; the same
    /// address is returned whether or not it was freed.
    /// </summary>
    internal static void* DeleteTlsData(Win32xx.TLSData* data, uint deleteFlags)
    {
        eyo(data);
        if ((deleteFlags & 1u) != 0)
            delete(data, 120ul);
        return data;
    }

    /// <summary>
    /// A second set of to-void helpers matching the ones above one for one, with the same cast
    /// choice for each type.
    /// </summary>
    internal static void* CdcAsVoid(Win32xx.CDC* ptr) => __RTCastToVoid(ptr);

    internal static void* CGdiObjectAsVoid(Win32xx.CGDIObject* ptr) => __RTCastToVoid(ptr);

    internal static void* CMenuAsVoid(Win32xx.CMenu* ptr) => __RTCastToVoid(ptr);

    internal static void* CWndAsVoid(Win32xx.CWnd* ptr) => __RTCastToVoid(ptr);

    internal static void* IntAsVoid(int* ptr) => ptr;

    internal static void* TlsDataAsVoid(Win32xx.TLSData* ptr) => ptr;

    /// <summary>
    /// Returns 0 on success or an errno code; the zero-size check, the two null checks and the size
    /// check run in that order, and the first one that fires decides the result.
    /// </summary>
    internal static int CheckedMemoryCopy(void* _Destination, ulong _DestinationSize, void* _Source, ulong _SourceSize)
    {
        // A zero size returns 0 before any pointer is checked, so null pointers paired with a zero
        // size succeed and nothing is touched.
        if (_SourceSize == 0ul)
            return 0;
        // A null destination sets errno to 22 (EINVAL), calls the CRT invalid-parameter handler
        // and returns 22 without copying; a null source takes the same path below.
        if (_Destination == null)
        {
            *_errno() = 22;
            _invalid_parameter_noinfo();
            return 22;
        }
        if (_Source == null)
        {
            *_errno() = 22;
            _invalid_parameter_noinfo();
            return 22;
        }
        // Runs only after both pointers pass. Equal sizes are allowed, but a destination of 8
        // bytes and a source of 16, for example, sets errno to 34 (ERANGE) and returns 34 with
        // nothing copied.
        if (_DestinationSize < _SourceSize)
        {
            *_errno() = 34;
            _invalid_parameter_noinfo();
            return 34;
        }
        // memmove keeps overlapping source and destination ranges correct; exactly _SourceSize
        // bytes are moved, never _DestinationSize.
        memmove(_Destination, _Source, _SourceSize);
        return 0;
    }

    [return: MarshalAs(Unmanaged.U1)]
    internal static bool UintsEqual(uint a, uint b) => a == b;

    /// <summary>
    /// Multiplies by 16 modulo 2^32, and bits shifted past bit 31 are lost: 0x10000000 becomes 0.
    /// </summary>
    internal static uint ShiftUintLeftFour(uint value) => value << 4;

    [return: MarshalAs(Unmanaged.U1)]
    internal static bool UlongsEqual(ulong a, ulong b) => a == b;

    /// <summary>
    /// Forwards to HashUlong, so equal 64-bit keys always give equal 32-bit hashes.
    /// </summary>
    internal static uint HashUlongKey(ulong key) => HashUlong(key);

    /// <summary>
    /// Only b passes through gfm before gfk compares it with a, so the two arguments are not
    /// handled symmetrically.
    /// </summary>
    [return: MarshalAs(Unmanaged.U1)]
    internal static bool KoEquals(gallelia.ko* a, gallelia.ko* b) => gfk(a, gfm(b));

    /// <summary>
    /// Ignores all three arguments and returns, filling a callback slot that needs a handler with
    /// this signature.
    /// </summary>
    internal static void NoOpReceiverCallback(gallelia.ReceiverCallbacks* callbacks, gallelia.CSyncData* syncData, gallelia.C3DSceneNode* node) { }

    /// <summary>
    /// Reinterprets the untyped data as ReceiverCallbacks and raises RECEIVER_PROGRESS with value
    /// 0, returning fbz's bool unchanged; RaiseReceiverProgress does the same from a typed pointer.
    /// </summary>
    [return: MarshalAs(Unmanaged.U1)]
    internal static bool RaiseReceiverProgressFromData(void* callbackData) => fbz((gallelia.ReceiverCallbacks*)callbackData, gallelia.ReceiverCallbacks.ProgressEvent.RECEIVER_PROGRESS, 0u);

    /// <summary>
    /// Reinterprets the array base as jz and hands it to fes.
    /// </summary>
    internal static void DestructGuidActionArray(gallelia.CGuidActionArrayBase* actions)
    {
        fes((gallelia.jz*)actions);
    }

    /// <summary>
    /// Casts the creator to C3DPolygonCruncherObjectCreator and passes it to gff.
    /// </summary>
    internal static void DestructCruncherCreator(gallelia.C3DDataSyncCruncherCreator* creator)
    {
        gff((gallelia.C3DPolygonCruncherObjectCreator*)creator);
    }

    /// <summary>
    /// Reads each node pointer as a long and looks it up with ghg on the scene passed as data. The
    /// result starts at -1 and flips to 1 when the first value is less than or equal to the second,
    /// so 0 is never returned: values 5 and 3 give -1, 3 and 5 give 1, and 4 and 4 give 1. Nodes
    /// with larger ghg values sort first.
    /// </summary>
    internal static int CompareSceneNodesByDepth(void* data, gallelia.C3DSceneNode** node1, gallelia.C3DSceneNode** node2)
    {
        int firstDepth = ghg((gallelia.C3DScene*)data, *(long*)node1);
        int result = -1;
        if (firstDepth <= ghg((gallelia.C3DScene*)data, *(long*)node2))
            result = -result;
        return result;
    }

    /// <summary>
    /// Both the key and the target are cast to ko and passed to gds, so this helper and
    /// ReleaseSubstitutionTarget do the same work on their own types.
    /// </summary>
    internal static void ReleaseSubstitutionKey(gallelia.ReceiverCallbacks.SubstitutionKey* key)
    {
        gds((gallelia.ko*)key);
    }

    internal static void ReleaseSubstitutionTarget(gallelia.ReceiverCallbacks.SubstitutionTarget* target)
    {
        gds((gallelia.ko*)target);
    }

    [return: MarshalAs(Unmanaged.U1)]
    internal static bool RaiseReceiverProgress(gallelia.ReceiverCallbacks* callbacks) => fbz(callbacks, gallelia.ReceiverCallbacks.ProgressEvent.RECEIVER_PROGRESS, 0u);

    /// <summary>
    /// Mixes a 64-bit key down to 32 bits using wrap-around arithmetic. It multiplies by 2^18 and
    /// adds the complement, applies two shift-xor-multiply rounds, then folds the high bits onto
    /// the low word. For key 1: 262144 plus ~1 wraps to 0x3FFFE, times 21 gives 0x53FFD6, the xor
    /// with its shift by 11 times 65 gives 0x15515FE9, and folding in 0x55 yields 0x15515FBC.
    /// </summary>
    internal static uint HashUlong(ulong key)
    {
        key = key * 262144ul + ~key;
        key = ((key >> 31) ^ key) * 21ul;
        key = ((key >> 11) ^ key) * 65ul;
        return (uint)(key >> 22) ^ (uint)key;
    }

    internal static void* SyncEventToVoid(gallelia.CTMSceneReceiver.SyncEvent* p_pointer) => p_pointer;

    internal static void* CtmReceiverToVoid(gallelia.CTMSceneReceiver* p_pointer) => __RTCastToVoid(p_pointer);

    internal static void* JoToVoid(gallelia.jo* p_pointer) => __RTCastToVoid(p_pointer);

    internal static void* QkToVoid(gallelia.qk* p_pointer) => __RTCastToVoid(p_pointer);

    internal static void* QjToVoid(gallelia.qj* p_pointer) => __RTCastToVoid(p_pointer);

    internal static void* QiToVoid(gallelia.qi* p_pointer) => __RTCastToVoid(p_pointer);

    internal static void* QbEntryToVoid(gallelia.qb.HashEntry* p_pointer) => p_pointer;

    internal static void* QcEntryToVoid(gallelia.qc.HashEntry* p_pointer) => p_pointer;

    /// <summary>
    /// Takes an entry array and a count and touches nothing for any count; the other NoOp...Entries
    /// helpers behave the same.
    /// </summary>
    internal static void NoOpQcEntries(gallelia.qc.HashEntry* p_pointer, ulong p_count) { }

    internal static void* QdEntryToVoid(gallelia.qd.HashEntry* p_pointer) => p_pointer;

    internal static void NoOpQdEntries(gallelia.qd.HashEntry* p_pointer, ulong p_count) { }

    internal static void* QeEntryToVoid(gallelia.qe.HashEntry* p_pointer) => p_pointer;

    internal static void NoOpQeEntries(gallelia.qe.HashEntry* p_pointer, ulong p_count) { }

    internal static void* QfEntryToVoid(gallelia.qf.HashEntry* p_pointer) => p_pointer;

    internal static void NoOpQfEntries(gallelia.qf.HashEntry* p_pointer, ulong p_count) { }

    internal static void* PxEntryToVoid(gallelia.px.HashEntry* p_pointer) => p_pointer;

    internal static void NoOpPxEntries(gallelia.px.HashEntry* p_pointer, ulong p_count) { }

    internal static void* QgEntryToVoid(gallelia.qg.HashEntry* p_pointer) => p_pointer;

    internal static void NoOpQgEntries(gallelia.qg.HashEntry* p_pointer, ulong p_count) { }

    internal static void* PwEntryToVoid(gallelia.pw.HashEntry* p_pointer) => p_pointer;

    internal static void NoOpPwEntries(gallelia.pw.HashEntry* p_pointer, ulong p_count) { }

    internal static void* QiEntryToVoid(gallelia.qi.HashEntry* p_pointer) => p_pointer;

    internal static void* QjEntryToVoid(gallelia.qj.HashEntry* p_pointer) => p_pointer;

    internal static void NoOpQjEntries(gallelia.qj.HashEntry* p_pointer, ulong p_count) { }

    internal static void* QkEntryToVoid(gallelia.qk.HashEntry* p_pointer) => p_pointer;

    internal static void* QlEntryToVoid(gallelia.ql.HashEntry* p_pointer) => p_pointer;

    internal static void NoOpQlEntries(gallelia.ql.HashEntry* p_pointer, ulong p_count) { }

    internal static void* PuEntryToVoid(gallelia.pu.HashEntry* p_pointer) => p_pointer;

    internal static void NoOpPuEntries(gallelia.pu.HashEntry* p_pointer, ulong p_count) { }

    /// <summary>
    /// Runs gds on the text, then frees 24 bytes only when bit 0 of deleteFlags is set; the address
    /// is returned either way.
    /// </summary>
    internal static void* DeleteKo(gallelia.ko* text, uint deleteFlags)
    {
        gds(text);
        if ((deleteFlags & 1u) != 0)
            delete(text, 24ul);
        return text;
    }

    /// <summary>
    /// Treats the entry as a CExLCString for geh, then frees 32 bytes under bit 0; DestructQbEntry
    /// below does only the geh step.
    /// </summary>
    internal static void* DeleteQbEntry(gallelia.qb.HashEntry* entry, uint deleteFlags)
    {
        geh((gallelia.CExLCString*)entry);
        if ((deleteFlags & 1u) != 0)
            delete(entry, 32ul);
        return entry;
    }

    internal static void DestructQbEntry(gallelia.qb.HashEntry* entry)
    {
        geh((gallelia.CExLCString*)entry);
    }

    internal static void* PuEntryAsVoid(gallelia.pu.HashEntry* ptr) => ptr;

    internal static void* QlEntryAsVoid(gallelia.ql.HashEntry* ptr) => ptr;

    internal static void* QkEntryAsVoid(gallelia.qk.HashEntry* ptr) => ptr;

    internal static void* QjEntryAsVoid(gallelia.qj.HashEntry* ptr) => ptr;

    internal static void* QiEntryAsVoid(gallelia.qi.HashEntry* ptr) => ptr;

    internal static void* PwEntryAsVoid(gallelia.pw.HashEntry* ptr) => ptr;

    internal static void* QgEntryAsVoid(gallelia.qg.HashEntry* ptr) => ptr;

    internal static void* PxEntryAsVoid(gallelia.px.HashEntry* ptr) => ptr;

    internal static void* QfEntryAsVoid(gallelia.qf.HashEntry* ptr) => ptr;

    internal static void* QeEntryAsVoid(gallelia.qe.HashEntry* ptr) => ptr;

    internal static void* QdEntryAsVoid(gallelia.qd.HashEntry* ptr) => ptr;

    internal static void* QcEntryAsVoid(gallelia.qc.HashEntry* ptr) => ptr;

    internal static void* QbEntryAsVoid(gallelia.qb.HashEntry* ptr) => ptr;

    internal static void* QiPointerToVoid(gallelia.qi* ptr) => __RTCastToVoid(ptr);

    internal static void* QjPointerToVoid(gallelia.qj* ptr) => __RTCastToVoid(ptr);

    internal static void* QkPointerToVoid(gallelia.qk* ptr) => __RTCastToVoid(ptr);

    internal static void* JoPointerToVoid(gallelia.jo* ptr) => __RTCastToVoid(ptr);

    internal static void* CtmReceiverPointerToVoid(gallelia.CTMSceneReceiver* ptr) => __RTCastToVoid(ptr);

    internal static void* SyncEventAsVoid(gallelia.CTMSceneReceiver.SyncEvent* ptr) => ptr;

    /// <summary>
    /// Hashes the node's address rather than its contents, which matches SceneNodesEqual: the same
    /// node always hashes alike, and distinct nodes with equal contents remain different keys.
    /// </summary>
    internal static uint HashSceneNode(gallelia.C3DSceneNode* ptr) => HashUlong((ulong)ptr);

    [return: MarshalAs(Unmanaged.U1)]
    internal static bool SceneNodesEqual(gallelia.C3DSceneNode* a, gallelia.C3DSceneNode* b) => a == b;

    /// <summary>
    /// Gives the same result as HashSceneNode for every pointer.
    /// </summary>
    internal static uint HashSceneNodePointer(gallelia.C3DSceneNode* ptr) => HashUlong((ulong)ptr);

    [return: MarshalAs(Unmanaged.U1)]
    internal static bool SceneNodesSame(gallelia.C3DSceneNode* a, gallelia.C3DSceneNode* b) => a == b;

    /// <summary>
    /// Same checks, order and return codes as CheckedMemoryCopy: a zero size returns 0, a null
    /// pointer gives 22, a short destination gives 34, and otherwise memmove runs and 0 is
    /// returned.
    /// </summary>
    internal static int CheckedMemoryCopyAlt(void* _Destination, ulong _DestinationSize, void* _Source, ulong _SourceSize)
    {
        if (_SourceSize == 0ul)
            return 0;
        if (_Destination == null)
        {
            *_errno() = 22;
            _invalid_parameter_noinfo();
            return 22;
        }
        if (_Source == null)
        {
            *_errno() = 22;
            _invalid_parameter_noinfo();
            return 22;
        }
        if (_DestinationSize < _SourceSize)
        {
            *_errno() = 34;
            _invalid_parameter_noinfo();
            return 34;
        }
        memmove(_Destination, _Source, _SourceSize);
        return 0;
    }

    /// <summary>
    /// Raises SENDER_PROGRESS with uint.MaxValue, where the receiver helpers pass 0; callbackData
    /// is read as SenderCallbacks.
    /// </summary>
    [return: MarshalAs(Unmanaged.U1)]
    internal static bool RaiseSenderProgressFromData(void* callbackData) => fnv((gallelia.SenderCallbacks*)callbackData, gallelia.SenderCallbacks.ProgressEvent.SENDER_PROGRESS, uint.MaxValue);

    [return: MarshalAs(Unmanaged.U1)]
    internal static bool RaiseSenderProgress(gallelia.SenderCallbacks* callbacks) => fnv(callbacks, gallelia.SenderCallbacks.ProgressEvent.SENDER_PROGRESS, uint.MaxValue);

    /// <summary>
    /// Returns fnx's result for the path; nothing else is checked here.
    /// </summary>
    [return: MarshalAs(Unmanaged.U1)]
    internal static bool ValidateReceiverPath(gallelia.ko* receiverPath) => fnx(receiverPath);

    internal static void* GuidActionToVoid(gallelia.CGuidActionBase* p_pointer) => p_pointer;

    internal static void* TdEntryToVoid(gallelia.td.HashEntry* p_pointer) => p_pointer;

    internal static void NoOpTdEntries(gallelia.td.HashEntry* p_pointer, ulong p_count) { }

    internal static void* LeEntryToVoid(gallelia.le.HashEntry* p_pointer) => p_pointer;

    internal static void NoOpLeEntries(gallelia.le.HashEntry* p_pointer, ulong p_count) { }

    internal static void* LeEntryPointerToVoid(gallelia.le.HashEntry* ptr) => ptr;

    internal static void* TdEntryPointerToVoid(gallelia.td.HashEntry* ptr) => ptr;

    internal static void* GuidActionPointerToVoid(gallelia.CGuidActionBase* ptr) => ptr;

    /// <summary>
    /// A third copy of the checked move with identical behaviour, including memmove's handling of
    /// overlap.
    /// </summary>
    internal static int CheckedMemoryMove(void* _Destination, ulong _DestinationSize, void* _Source, ulong _SourceSize)
    {
        if (_SourceSize == 0ul)
            return 0;
        if (_Destination == null)
        {
            *_errno() = 22;
            _invalid_parameter_noinfo();
            return 22;
        }
        if (_Source == null)
        {
            *_errno() = 22;
            _invalid_parameter_noinfo();
            return 22;
        }
        if (_DestinationSize < _SourceSize)
        {
            *_errno() = 34;
            _invalid_parameter_noinfo();
            return 34;
        }
        memmove(_Destination, _Source, _SourceSize);
        return 0;
    }

    /// <summary>
    /// _difftime64 returns _Time1 minus _Time2 in seconds as a double, so a later first argument
    /// gives a positive result.
    /// </summary>
    internal static double SecondsBetween(long _Time1, long _Time2) => _difftime64(_Time1, _Time2);

    /// <summary>
    /// _time64 returns the current time and also stores it through _Time when that pointer is not
    /// null.
    /// </summary>
    internal static long CurrentTime(long* _Time) => _time64(_Time);

    /// <summary>
    /// Writes three uint values under separate keys: the id, the packed version and a fixed 71.
    /// Major goes in the high 16 bits and minor in the low 16, so major 3 and minor 7 store
    /// 0x00030007. A minor above 65535 is cut to its low 16 bits, and major bits above 15 shift
    /// out.
    /// </summary>
    internal static void WriteSoftwareId(gallelia.CSyncData* syncData, gallelia.CSyncData.SoftwareID id, uint majorVersion, uint minorVersion)
    {
        gko((gallelia.CCustomData*)syncData, 1397704276u, (uint)id);
        gko((gallelia.CCustomData*)syncData, 1397118546u, (majorVersion << 16) | (minorVersion & 65535u));
        gko((gallelia.CCustomData*)syncData, 1396856402u, 71u);
    }

    /// <summary>
    /// The bool is stored as 1 or 0 because gko takes a uint.
    /// </summary>
    internal static void WriteFullUv(gallelia.CSyncData* syncData, [MarshalAs(Unmanaged.U1)] bool fullUV)
    {
        gko((gallelia.CCustomData*)syncData, 1179997526u, fullUV ? 1u : 0u);
    }

    /// <summary>
    /// gkp handles ulong values, gko uint and gkn double, so each writer calls the one that matches
    /// its value's width.
    /// </summary>
    internal static void WriteIdentifier(gallelia.CSyncData* syncData, ulong id)
    {
        gkp((gallelia.CCustomData*)syncData, 1145260356u, id);
    }

    internal static void WriteTime(gallelia.CSyncData* syncData, ulong time)
    {
        gkp((gallelia.CCustomData*)syncData, 1145263181u, time);
    }

    /// <summary>
    /// Stores the unit and the scale under two keys in one call, the scale as a double through gkn.
    /// </summary>
    internal static void WriteUnitScale(gallelia.CSyncData* syncData, gallelia._UNIT_MODE unit, double scale)
    {
        gko((gallelia.CCustomData*)syncData, 1145263444u, (uint)unit);
        gkn((gallelia.CCustomData*)syncData, 1145262915u, scale);
    }

    internal static void WritePreventFlag(gallelia.CSyncData* syncData, [MarshalAs(Unmanaged.U1)] bool prevent)
    {
        gko((gallelia.CCustomData*)syncData, 1347569492u, prevent ? 1u : 0u);
    }

    /// <summary>
    /// When glc reports 0 for the caller document, glb is called on the key instead, so a zero
    /// result never reaches gkm.
    /// </summary>
    internal static void SetCallerDocument(gallelia.CSyncData* syncData, gallelia.CCustomData* callerDocumentData)
    {
        if (glc(callerDocumentData) == 0u)
            glb((gallelia.CCustomData*)syncData, 1145259092u);
        else
            gkm((gallelia.CCustomData*)syncData, 1145259092u, callerDocumentData);
    }

    /// <summary>
    /// Checks through gku under the same key that SetCallerDocument writes, passing the caller
    /// document along.
    /// </summary>
    [return: MarshalAs(Unmanaged.U1)]
    internal static bool HasCallerDocument(gallelia.CSyncData* syncData, gallelia.CCustomData* callerDocumentData) => gku((gallelia.CCustomData*)syncData, 1145259092u, callerDocumentData);

    internal static void WriteQueryResult(gallelia.CSyncData* syncData, gallelia.CSyncData.QueryResult result)
    {
        gko((gallelia.CCustomData*)syncData, 1195983954u, (uint)result);
    }

    /// <summary>
    /// Uses the same key as WriteGuidId and CountGuidArray, so the array and the single id share
    /// one key; WriteGuidList and CountGuidList use a different key.
    /// </summary>
    internal static void WriteGuidArray(gallelia.CSyncData* syncData, gallelia.pk* guids)
    {
        fsw(syncData, 1196771652u, guids);
    }

    /// <summary>
    /// Returns fsx's result for the array key; the pk pointer is passed on unchanged.
    /// </summary>
    internal static uint CountGuidArray(gallelia.CSyncData* syncData, gallelia.pk* guids) => fsx(syncData, 1196771652u, guids);

    internal static void WriteGuidList(gallelia.CSyncData* syncData, gallelia.pk* guids)
    {
        fsw(syncData, 1145848146u, guids);
    }

    internal static uint CountGuidList(gallelia.CSyncData* syncData, gallelia.pk* guids) => fsx(syncData, 1145848146u, guids);

    [return: MarshalAs(Unmanaged.U1)]
    internal static bool HasCustomFlagSet(gallelia.CSyncData* syncData) => gks((gallelia.CCustomData*)syncData, 1128811347u);

    internal static void WriteDataType(gallelia.CSyncData* syncData, gallelia.CSyncData.DataType type)
    {
        gko((gallelia.CCustomData*)syncData, 1146377305u, (uint)type);
    }

    internal static void WriteGuidId(gallelia.CSyncData* syncData, ulong id)
    {
        gkp((gallelia.CCustomData*)syncData, 1196771652u, id);
    }

    internal static void WriteParentId(gallelia.CSyncData* syncData, ulong id)
    {
        gkp((gallelia.CCustomData*)syncData, 1230195012u, id);
    }

    /// <summary>
    /// The id is always written, but the root flag is written only when parentIsRoot is true, and
    /// only as 1; false writes nothing under that second key.
    /// </summary>
    internal static void WriteParentRoot(gallelia.CSyncData* syncData, ulong id, [MarshalAs(Unmanaged.U1)] bool parentIsRoot)
    {
        gkp((gallelia.CCustomData*)syncData, 1347569988u, id);
        if (parentIsRoot)
            gko((gallelia.CCustomData*)syncData, 1347572303u, 1u);
    }

    /// <summary>
    /// gjr's result is cast to ulong, so a negative value becomes a large unsigned one: -1 becomes
    /// 2^64 minus 1.
    /// </summary>
    internal static ulong ToTimestamp(gallelia.CXTime* time) => (ulong)gjr(time);

    internal static void WriteStamp(gallelia.CSyncData* syncData, ulong stamp)
    {
        gkp((gallelia.CCustomData*)syncData, 1414353748u, stamp);
    }

    internal static void WriteFlags(gallelia.CSyncData* syncData, uint flags)
    {
        gko((gallelia.CCustomData*)syncData, 1195788115u, flags);
    }

    /// <summary>
    /// Hashes the info through ezd after a cast to ko; BimInfosEqual below compares through gfk and
    /// gfm the same way KoEquals does.
    /// </summary>
    internal static uint BimInfoHash(gallelia.CSyncData.BimInfo* info) => ezd((gallelia.ko*)info);

    /// <summary>
    /// Returns the comparison as uint 1 or 0, where KoEquals returns a bool.
    /// </summary>
    internal static uint BimInfosEqual(gallelia.CSyncData.BimInfo* info1, gallelia.CSyncData.BimInfo* info2) => gfk((gallelia.ko*)info1, gfm((gallelia.ko*)info2)) ? 1u : 0u;

    /// <summary>
    /// Hands the whole record to fvj without writing any key.
    /// </summary>
    internal static void FinishSync(gallelia.CSyncData* syncData)
    {
        fvj(syncData);
    }

    /// <summary>
    /// Mode and subtype go under two keys. For COLLAPSE_ALL the subtype argument is ignored and 0
    /// is stored instead.
    /// </summary>
    internal static void WriteCollapseMode(gallelia.CSyncData* syncData, gallelia.CSyncData.CollapseMode mode, uint subtype)
    {
        gko((gallelia.CCustomData*)syncData, 1129336132u, (uint)mode);
        if (mode == gallelia.CSyncData.CollapseMode.COLLAPSE_ALL)
            gko((gallelia.CCustomData*)syncData, 1129337666u, 0u);
        else
            gko((gallelia.CCustomData*)syncData, 1129337666u, subtype);
    }

    /// <summary>
    /// Stores the method first. Only OPTIMIZE_RATIO writes the ratio; any other method calls glb on
    /// the ratio key instead. A third key goes to glb unless the method is a face or vertex count.
    /// For example, OPTIMIZE_RATIO stores the ratio and calls glb on the third key, while
    /// OPTIMIZE_FACE_COUNT calls glb on the ratio key and leaves the third key alone.
    /// </summary>
    internal static void WriteOptimization(gallelia.CSyncData* syncData, gallelia.CSyncData.OptimizationMethod method, double ratio)
    {
        gko((gallelia.CCustomData*)syncData, 1330664525u, (uint)method);
        if (method == gallelia.CSyncData.OptimizationMethod.OPTIMIZE_RATIO)
            gkn((gallelia.CCustomData*)syncData, 1380013129u, ratio);
        else
            glb((gallelia.CCustomData*)syncData, 1380013129u);
        if (method != gallelia.CSyncData.OptimizationMethod.OPTIMIZE_FACE_COUNT && method != gallelia.CSyncData.OptimizationMethod.OPTIMIZE_VERTEX_COUNT)
            glb((gallelia.CCustomData*)syncData, 1414678356u);
    }

    [return: MarshalAs(Unmanaged.U1)]
    internal static bool HasOptimization(gallelia.CSyncData* syncData) => gks((gallelia.CCustomData*)syncData, 1330664525u);

    /// <summary>
    /// Zero flags go to glb instead of being stored as 0; any nonzero value is written with gko.
    /// </summary>
    internal static void WriteEncodingFlags(gallelia.CSyncData* syncData, uint flags)
    {
        if (flags == 0u)
            glb((gallelia.CCustomData*)syncData, 1347568976u);
        else
            gko((gallelia.CCustomData*)syncData, 1347568976u, flags);
    }

    /// <summary>
    /// Writes a fixed 1 under its own key and takes no other argument.
    /// </summary>
    internal static void WriteFinalMarker(gallelia.CSyncData* syncData)
    {
        gko((gallelia.CCustomData*)syncData, 1398363730u, 1u);
    }

    /// <summary>
    /// Returns 8 for any argument, including null; the pointer is never read.
    /// </summary>
    internal static int GuidSize(gallelia.pk* guids) => 8;

    /// <summary>
    /// Reinterprets tr as tt and returns fyx's count.
    /// </summary>
    internal static uint CountTr(gallelia.tr* attributes) => fyx((gallelia.tt*)attributes);

    internal static void* PkPointerToVoid(gallelia.pk* p_pointer) => __RTCastToVoid(p_pointer);

    internal static void* PuPointerToVoid(gallelia.pu* p_pointer) => __RTCastToVoid(p_pointer);

    internal static void* TrPointerToVoid(gallelia.tr* p_pointer) => __RTCastToVoid(p_pointer);

    internal static void* TtEntryToVoid(gallelia.tt.HashEntry* p_pointer) => p_pointer;

    internal static void* TuEntryToVoid(gallelia.tu.HashEntry* p_pointer) => p_pointer;

    internal static void* EgEntryToVoid(gallelia.eg.HashEntry* p_pointer) => p_pointer;

    internal static void NoOpEgEntries(gallelia.eg.HashEntry* p_pointer, ulong p_count) { }

    /// <summary>
    /// Runs gds on the entry as a ko, then frees 40 bytes under bit 0 of deleteFlags;
    /// DestructTtEntry does only the gds step.
    /// </summary>
    internal static void* DeleteTtEntry(gallelia.tt.HashEntry* entry, uint deleteFlags)
    {
        gds((gallelia.ko*)entry);
        if ((deleteFlags & 1u) != 0)
            delete(entry, 40ul);
        return entry;
    }

    internal static void DestructTtEntry(gallelia.tt.HashEntry* entry)
    {
        gds((gallelia.ko*)entry);
    }

    internal static void* EgEntryPointerToVoid(gallelia.eg.HashEntry* ptr) => ptr;

    internal static void* TuEntryPointerToVoid(gallelia.tu.HashEntry* ptr) => ptr;

    internal static void* TtEntryPointerToVoid(gallelia.tt.HashEntry* ptr) => ptr;

    internal static void* TrPointerAsVoid(gallelia.tr* ptr) => __RTCastToVoid(ptr);

    internal static void* PuPointerAsVoid(gallelia.pu* ptr) => __RTCastToVoid(ptr);

    internal static void* PkPointerAsVoid(gallelia.pk* ptr) => __RTCastToVoid(ptr);

    /// <summary>
    /// Passes the position and association out-pointers to fyy untouched, with the attributes
    /// reinterpreted as tt.
    /// </summary>
    internal static void WriteTrAssociations(gallelia.tr* attributes, uint* pos, gallelia.ko* K, gallelia.tu** Associations)
    {
        fyy((gallelia.tt*)attributes, pos, K, Associations);
    }

    internal static void* TuPointerToVoid(gallelia.tu* p_pointer) => __RTCastToVoid(p_pointer);

    internal static void* TuPointerAsVoid(gallelia.tu* ptr) => __RTCastToVoid(ptr);

    /// <summary>
    /// Each of these three setters is computed from the current ebk: with ebk 10 this sets ebl to
    /// 5, SetEbpQuarter sets ebp to 2.5 and SetEbrDouble sets ebr to 20. The values do not follow
    /// later changes to ebk, so these must run after ebk is set.
    /// </summary>
    internal static void SetEblHalf() => ebl = ebk * 0.5f;

    internal static void SetEbpQuarter() => ebp = ebk * 0.25f;

    internal static void SetEbrDouble() => ebr = ebk * 2f;

    /// <summary>
    /// Passes the 16 elements to gsd row by row, M11 through M44, and returns result so the call
    /// can be chained; matrix is taken by ref, so the struct is not copied for the call.
    /// </summary>
    internal static DirectX.XMMATRIX* LoadMatrix(DirectX.XMMATRIX* result, ref DalnoRo.Framework.MathLib.Matrix matrix)
    {
        gsd(result, matrix.M11, matrix.M12, matrix.M13, matrix.M14, matrix.M21, matrix.M22, matrix.M23, matrix.M24, matrix.M31, matrix.M32, matrix.M33, matrix.M34, matrix.M41, matrix.M42, matrix.M43, matrix.M44);
        return result;
    }

    /// <summary>
    /// Reinterprets the pointer without any conversion, so the returned ko* holds the same address
    /// as text.
    /// </summary>
    internal static gallelia.ko* StringRefToKo(DalnoRo.Framework.Gallelia.StringRef* text)
    {
        return (gallelia.ko*)text;
    }

    /// <summary>
    /// Always throws with a fixed message that keeps the primary and the nested exception together,
    /// so it never returns.
    /// </summary>
    internal static void ThrowNestedModuleLoadFailure(Exception innerException, Exception nestedException)
    {
        throw new f.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadError(string errorMessage)
    {
        throw new f.ModuleLoadException(errorMessage);
    }

    /// <summary>
    /// Throws with the given message and inner exception, so it never returns normally.
    /// </summary>
    internal static void ThrowModuleLoadErrorWithInner(string errorMessage, Exception innerException)
    {
        throw new f.ModuleLoadException(errorMessage, innerException);
    }

    internal static void RegisterUninitializer(EventHandler handler)
    {
        f.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// True only when __scrt_native_dllmain_reason is greater than 1; the values 0 and 1 both give
    /// false.
    /// </summary>
    [return: MarshalAs(Unmanaged.U1)]
    internal static bool __scrt_is_safe_for_managed_code() => __scrt_native_dllmain_reason > 1u;

    /// <summary>
    /// The cookie argument is never read; GC.KeepAlive is given int.MaxValue, and 0 is always
    /// returned.
    /// </summary>
    [SecuritySafeCritical]
    internal static int KeepCookieAlive(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [SecuritySafeCritical]
    [return: MarshalAs(Unmanaged.U1)]
    internal static bool IsStartupComplete()
    {
        // True in two cases: gbh returns true while edt is false, or gbi returns true while edz is
        // false and the native startup state is still uninitialized. Because || short-circuits,
        // gbi is not called when the first case already holds.
        return (gbh() && !edt) || (gbi() && !edz && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized);
    }

    [return: MarshalAs(Unmanaged.U1)]
    internal static bool IsRuntimeActive() => edr;

    internal static void ResetEdvState() => ErrorCode = 0;

    internal static void ResetEdmState() => ProgramExitCode = 0;
}
