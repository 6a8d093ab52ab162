/*
 * Provides the pointer-level helpers that a set of native-style containers and a sync-data layer
 * use. The helpers do checked memory moves, allocate blocks with a split based on size, allocate
 * and free nodes for four parallel linked-list families (A to D), and compare iterators by the
 * node address they hold. Most helpers reinterpret a container, node or handle pointer as another
 * type at the same address, so they depend on the wanted field lying at offset zero. List nodes
 * come from GetNodeBytes and AllocateBlock at 48 bytes each and go back through the DeallocateNode
 * methods with that same size. A separate group reads and writes sync data on materials and scene
 * nodes and turns two sync records into a numeric action code.
 */
using gallelia;
using StandardLibrary;
using Win32xx;

internal partial class Module1
{
    /// <summary>
    /// Checks run in a fixed order. A zero sourceSize returns 0 before either pointer is examined,
    /// so null pointers with nothing to move succeed. A null pointer then sets errno to 22, calls
    /// _invalid_parameter_noinfo and returns 22. A destination smaller than the source does the
    /// same with 34. Example: destinationSize 8 and sourceSize 16 give 34, and no bytes move.
    /// </summary>
    internal static unsafe int MoveMemorySafe(void* destination, ulong destinationSize, void* source, ulong sourceSize)
    {
        if (sourceSize == 0ul)
            return 0;
        if (destination == null || source == null)
        {
            *_errno() = 22;
            _invalid_parameter_noinfo();
            return 22;
        }
        if (destinationSize < sourceSize)
        {
            *_errno() = 34;
            _invalid_parameter_noinfo();
            return 34;
        }
        // memmove is used rather than a plain copy, so overlapping source and destination ranges
        // are still moved correctly; exactly sourceSize bytes are moved.
        memmove(destination, source, sourceSize);
        return 0;
    }

    /// <summary>
    /// This placement form allocates nothing and hands back the caller's address unchanged. The
    /// caller owns the storage at where and constructs into it.
    /// </summary>
    internal static unsafe void* @new(ulong size, void* where)
    {
        return where;
    }

    internal static long MaxSignedValue()
    {
        return long.MaxValue;
    }

    internal static unsafe void DestroyExceptionPtr(exception_ptr* pointer)
    {
        __ExceptionPtrDestroy((void*)pointer);
    }

    /// <summary>
    /// Copies source into the exception_ptr stored at target through __ExceptionPtrCopy, then
    /// returns target so assignments can be chained.
    /// </summary>
    internal static unsafe exception_ptr* AssignExceptionPtr(exception_ptr* target, exception_ptr* source)
    {
        __ExceptionPtrCopy((void*)target, (void*)source);
        return target;
    }

    internal static unsafe void AssignChar(sbyte* left, sbyte* right)
    {
        *left = *right;
    }

    /// <summary>
    /// This method and AdoptIterator0 have empty bodies, so orphaning and adopting for the base0
    /// kinds leave both container and iterator memory untouched.
    /// </summary>
    internal static unsafe void OrphanContainer0(_Container_base0* container)
    {
    }

    internal static unsafe void AdoptIterator0(_Iterator_base0* iterator, void* parent)
    {
    }

    /// <summary>
    /// Writes zero into the first 8 bytes of target and never reads source. After this assignment
    /// target's first pointer-sized field is cleared, not copied. Target is returned for chaining.
    /// </summary>
    internal static unsafe _Container_base12* AssignContainer12(_Container_base12* target, _Container_base12* source)
    {
        *(long*)target = 0L;
        return target;
    }

    /// <summary>
    /// Links the iterator to its parent by copying the parent's first 8-byte word into the
    /// iterator's first word. A null parent leaves the iterator exactly as it was rather than
    /// clearing it.
    /// </summary>
    internal static unsafe void AdoptIterator12(_Iterator_base12* iterator, _Container_base12* parent)
    {
        if (parent != null)
            *(long*)iterator = *(long*)parent;
    }

    /// <summary>
    /// Counts one byte per element, so the count comes back unchanged: 10 elements mean 10 bytes.
    /// </summary>
    internal static ulong GetByteSize(ulong count)
    {
        return count;
    }

    internal static unsafe void* AllocateBytes(ulong byteCount)
    {
        return @new(byteCount);
    }

    /// <summary>
    /// The status from MoveMemorySafe is not passed on. A failure shows only through errno and the
    /// invalid-parameter handler that MoveMemorySafe calls.
    /// </summary>
    internal static unsafe void MoveMemoryChecked(void* destination, ulong destinationCount, void* source, ulong sourceCount)
    {
        MoveMemorySafe(destination, destinationCount, source, sourceCount);
    }

    internal static unsafe void CopyMemoryChecked(void* destination, ulong destinationCount, void* source, ulong sourceCount)
    {
        CopyMemorySafe(destination, destinationCount, source, sourceCount);
    }

    internal static unsafe DataRecord* AssignDataRecord(DataRecord* target, DataRecord* source)
    {
        return target;
    }

    /// <summary>
    /// Treats the object's own address as an _RTL_CRITICAL_SECTION and initializes it in place with
    /// the Win32 call. This must happen before the section is entered, and DestroyCriticalSection
    /// deletes it afterwards.
    /// </summary>
    internal static unsafe CCriticalSection* ConstructCriticalSection(CCriticalSection* section)
    {
        InitializeCriticalSection((_RTL_CRITICAL_SECTION*)section);
        return section;
    }

    /// <summary>
    /// Deletes the Win32 critical section stored at the object's address. The section must not be
    /// entered after this call.
    /// </summary>
    internal static unsafe void DestroyCriticalSection(CCriticalSection* section)
    {
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)section);
    }

    /// <summary>
    /// Reinterprets the handle's address as a CPoint and hands it to DestroyPoint, so the point
    /// must sit at offset zero of the handle.
    /// </summary>
    internal static unsafe void DestroyPointHandle(CPointHandle* handle)
    {
        DestroyPoint((CPoint*)handle);
    }

    /// <summary>
    /// Returns false for a null entity or for any type other than Material or SceneNode. Otherwise
    /// it casts the entity by the given type, gets its custom-data block through the Get...
    /// accessor and writes syncData into it. The type argument must match the entity's real type,
    /// because the cast is unchecked.
    /// </summary>
    internal static unsafe bool SetSyncData(void* entity, CSyncData.DataType type, CSyncData* syncData)
    {
        if (entity == null)
            return false;
        // Unlike GetSyncData, this path does not test customData for null before writing to it.
        CCustomData* customData;
        if (type == CSyncData.DataType.Material)
            customData = GetMaterialCustomData((C3DMaterial*)entity);
        else if (type == CSyncData.DataType.SceneNode)
            customData = GetNodeCustomData((C3DSceneNode*)entity);
        else
            return false;
        WriteToCustomData(syncData, customData);
        return true;
    }

    /// <summary>
    /// Uses the Find... accessors rather than the Get... ones used when setting. A missing
    /// custom-data block gives false, and nothing is read into syncData. An unknown type or a null
    /// entity also gives false.
    /// </summary>
    internal static unsafe bool GetSyncData(void* entity, CSyncData.DataType type, CSyncData* syncData)
    {
        if (entity == null)
            return false;
        CCustomData* customData;
        if (type == CSyncData.DataType.Material)
            customData = FindMaterialCustomData((C3DMaterial*)entity);
        else if (type == CSyncData.DataType.SceneNode)
            customData = FindNodeCustomData((C3DSceneNode*)entity);
        else
            return false;
        // Stops here when the entity has no custom data, leaving syncData as the caller passed it,
        // apart from any type the typed overloads wrote first.
        if (customData == null)
            return false;
        // The result is whatever ReadFromCustomData reports, so a block that exists but cannot be
        // read still yields false.
        return ReadFromCustomData(syncData, customData);
    }

    /// <summary>
    /// Stamps the Material type into syncData before the lookup, so the record carries its type
    /// even when the lookup fails and false is returned.
    /// </summary>
    internal static unsafe bool GetSyncData(C3DMaterial* material, CSyncData* syncData)
    {
        WriteDataType(syncData, CSyncData.DataType.Material);
        return GetSyncData((void*)material, CSyncData.DataType.Material, syncData);
    }

    /// <summary>
    /// Same as the material overload: SceneNode is written into syncData first, then the generic
    /// lookup runs.
    /// </summary>
    internal static unsafe bool GetSyncData(C3DSceneNode* node, CSyncData* syncData)
    {
        WriteDataType(syncData, CSyncData.DataType.SceneNode);
        return GetSyncData((void*)node, CSyncData.DataType.SceneNode, syncData);
    }

    /// <summary>
    /// The typed setters do not write the data type into syncData. They only pick the matching
    /// branch of the generic SetSyncData.
    /// </summary>
    internal static unsafe bool SetSyncData(C3DMaterial* material, CSyncData* syncData)
    {
        return SetSyncData((void*)material, CSyncData.DataType.Material, syncData);
    }

    internal static unsafe bool SetSyncData(C3DSceneNode* node, CSyncData* syncData)
    {
        return SetSyncData((void*)node, CSyncData.DataType.SceneNode, syncData);
    }

    /// <summary>
    /// Turns two sync records into an action code. When inheritDataFromReceiver is set,
    /// InheritSyncData runs first, so every later test sees the inherited data. If bit 0 of the
    /// first record's flags is clear and the version comparison is zero or less, the result is 16.
    /// Scene nodes then give 4 when both state and content match, and 12 otherwise. Materials give
    /// 2, and any other type gives 16. Example: a SceneNode with flag bit 0 set whose state matches
    /// but content differs returns 12.
    /// </summary>
    internal static unsafe uint ResolveSyncAction(ExchangerCallbacks* callbacks, CSyncData.DataType type, ulong guid, CSyncData* acadrevitSyncData, CSyncData* telriroSyncData, bool inheritDataFromReceiver)
    {
        if (inheritDataFromReceiver)
            InheritSyncData(acadrevitSyncData, telriroSyncData);
        // Both parts must hold for the early return. A record with flag bit 0 set skips the
        // version test entirely and goes on to the type checks.
        if ((GetSyncFlags(acadrevitSyncData) & 1u) == 0u && (int)CompareSyncVersions(acadrevitSyncData, telriroSyncData) <= 0)
            return 16u;
        if (type == CSyncData.DataType.SceneNode)
        {
            // State is checked before content, so MatchesSyncContent is never called for records
            // whose state differs.
            if (!MatchesSyncState(acadrevitSyncData, telriroSyncData))
                return 12u;
            return MatchesSyncContent(acadrevitSyncData, telriroSyncData) ? 4u : 12u;
        }
        // Materials are not compared for state or content. Once past the version gate they always
        // yield 2.
        return type == CSyncData.DataType.Material ? 2u : 16u;
    }

    internal static unsafe SyncNode* AssignSyncNode(SyncNode* target, SyncNode* source)
    {
        return target;
    }

    /// <summary>
    /// Each DestroyRecord letter only forwards to its Tidy routine of the same letter. Release of
    /// the record's contents is done there, and the record's own storage is not freed.
    /// </summary>
    internal static unsafe void DestroyRecordF(TwentyFourByteRecordF* record)
    {
        TidyRecordF(record);
    }

    internal static unsafe void DestroyRecordD(TwentyFourByteRecordD* record)
    {
        TidyRecordD(record);
    }

    internal static unsafe void DestroyRecordE(TwentyFourByteRecordE* record)
    {
        TidyRecordE(record);
    }

    internal static unsafe void DestroyRecordC(TwentyFourByteRecordC* record)
    {
        TidyRecordC(record);
    }

    internal static unsafe void DestroyRecordB(TwentyFourByteRecordB* record)
    {
        TidyRecordB(record);
    }

    /// <summary>
    /// These destructor helpers and the other empty Destroy methods below have no body. Calling
    /// them releases nothing, so the objects own nothing these helpers need to free.
    /// </summary>
    internal static unsafe void DestroyAllocBaseA(AllocBaseA* allocBase)
    {
    }

    internal static unsafe void DestroyAllocBaseB(AllocBaseB* allocBase)
    {
    }

    internal static unsafe void DestroyVectorBase(VectorBase* vector)
    {
    }

    /// <summary>
    /// Compares the pointed-to values and returns one of the two pointers, not a copy. On a tie the
    /// left pointer wins: for values 5 and 5 the result is left.
    /// </summary>
    internal static unsafe ulong* MaxOf(ulong* left, ulong* right)
    {
        return *left >= *right ? left : right;
    }

    /// <summary>
    /// Frees the node whose address is stored in the list's first field, using the list's own
    /// address as the allocator. It pairs with AllocateHeadA and must run only after that head was
    /// created. The list's head field is not cleared afterwards.
    /// </summary>
    internal static unsafe void FreeHeadA(ListAllocA* list)
    {
        DeallocateNodeA((NodeAllocatorA*)list, *(ListNodeBase**)list);
    }

    internal static unsafe void FreeHeadB(ListAllocB* list)
    {
        DeallocateNodeB((NodeAllocatorB*)list, *(ListNodeA**)list);
    }

    internal static unsafe void FreeHeadC(ListAllocC* list)
    {
        DeallocateNodeC((NodeAllocatorC*)list, *(ListNodeB**)list);
    }

    internal static unsafe void FreeHeadD(ListAllocD* list)
    {
        DeallocateNodeD((NodeAllocatorD*)list, *(ListNodeC**)list);
    }

    internal static unsafe void DestroyBuffer(VectorBase.BufferTypeB* buffer)
    {
    }

    internal static unsafe AllocatorBase* CopyAllocator(AllocatorBase* target, AllocatorBase* source)
    {
        return target;
    }

    /// <summary>
    /// These Get accessors return the same address typed as the base or allocator part. They depend
    /// on the vector and allocator views both starting at offset zero of the alloc base.
    /// </summary>
    internal static unsafe VectorBase* GetVectorA(AllocBaseA* allocBase)
    {
        return (VectorBase*)allocBase;
    }

    internal static unsafe VectorBase* GetVectorAConst(AllocBaseA* allocBase)
    {
        return (VectorBase*)allocBase;
    }

    internal static unsafe AllocatorBase* GetAllocatorA(AllocBaseA* allocBase)
    {
        return (AllocatorBase*)allocBase;
    }

    internal static unsafe AllocatorBase* GetAllocatorAConst(AllocBaseA* allocBase)
    {
        return (AllocatorBase*)allocBase;
    }

    internal static unsafe void FreeAllocBaseA(AllocBaseA* allocBase)
    {
    }

    /// <summary>
    /// Reports long.MaxValue as an unsigned limit, which is half of what MaxAllocSize reports.
    /// </summary>
    internal static unsafe ulong MaxSize(SizeProvider* provider)
    {
        return 9223372036854775807ul;
    }

    /// <summary>
    /// One byte per character: count goes straight to AllocateBlock. A zero count therefore yields
    /// null, and 4096 or more characters take the aligned path.
    /// </summary>
    internal static unsafe sbyte* AllocateChars(AllocatorBase* allocator, ulong count)
    {
        return (sbyte*)AllocateBlock(count);
    }

    /// <summary>
    /// The tree's first field is its head-node pointer, so the tree address itself serves as the
    /// slot holding that pointer.
    /// </summary>
    internal static unsafe HandleNodeA** GetHandleSlotA(TreeBaseA* tree)
    {
        return (HandleNodeA**)tree;
    }

    internal static unsafe ListHeadA* GetListHeadA(TreeBaseA* tree)
    {
        return (ListHeadA*)tree;
    }

    internal static unsafe void DestroyTreeBaseA(TreeBaseA* tree)
    {
    }

    /// <summary>
    /// Reinterprets the record as the list head that DestroyHandleRangeA expects, and passes the
    /// node range from first to last unchanged. The record must begin with that head.
    /// </summary>
    internal static unsafe void DestroyRangeA(TwentyFourByteRecordF* record, HandleNodeA* first, HandleNodeA* last)
    {
        DestroyHandleRangeA(first, last, (ListHeadA*)record);
    }

    /// <summary>
    /// Returns the list's own address as an iterator view; both types share their first field, the
    /// head pointer.
    /// </summary>
    internal static unsafe ListIteratorA* GetListIteratorA(ListAllocA* list)
    {
        return (ListIteratorA*)list;
    }

    /// <summary>
    /// Frees a single node through the list's allocator view, using the same 48-byte sized delete
    /// as every node of this family.
    /// </summary>
    internal static unsafe void FreeNodeA(ListAllocA* list, ListNodeBase* node)
    {
        DeallocateNodeA((NodeAllocatorA*)list, node);
    }

    /// <summary>
    /// Copies the 8-byte node pointer from the position into result and returns result. Nothing
    /// else in the position is carried over.
    /// </summary>
    internal static unsafe ListNodeRefA* UnwrapPositionA(ListPositionA* position, ListNodeRefA* result)
    {
        *(long*)result = *(long*)position;
        return result;
    }

    internal static unsafe ListIteratorB* GetListIteratorB(ListAllocB* list)
    {
        return (ListIteratorB*)list;
    }

    internal static unsafe void FreeNodeB(ListAllocB* list, ListNodeA* node)
    {
        DeallocateNodeB((NodeAllocatorB*)list, node);
    }

    internal static unsafe ListNodeRefB* UnwrapPositionB(ListPositionB* position, ListNodeRefB* result)
    {
        *(long*)result = *(long*)position;
        return result;
    }

    internal static unsafe ListIteratorC* GetListIteratorC(ListAllocC* list)
    {
        return (ListIteratorC*)list;
    }

    internal static unsafe void FreeNodeC(ListAllocC* list, ListNodeB* node)
    {
        DeallocateNodeC((NodeAllocatorC*)list, node);
    }

    internal static unsafe ListNodeRefC* UnwrapPositionC(ListPositionC* position, ListNodeRefC* result)
    {
        *(long*)result = *(long*)position;
        return result;
    }

    internal static unsafe ListIteratorD* GetListIteratorD(ListAllocD* list)
    {
        return (ListIteratorD*)list;
    }

    internal static unsafe void FreeNodeD(ListAllocD* list, ListNodeC* node)
    {
        DeallocateNodeD((NodeAllocatorD*)list, node);
    }

    internal static unsafe ListNodeRefD* UnwrapPositionD(ListPositionD* position, ListNodeRefD* result)
    {
        *(long*)result = *(long*)position;
        return result;
    }

    /// <summary>
    /// The set helpers below follow the tree pattern: a set, node or record is reinterpreted as its
    /// handle or iterator view at the same address, with the head pointer at offset zero.
    /// </summary>
    internal static unsafe HandleNodeB** GetHandleSlotB(SetBaseA* set)
    {
        return (HandleNodeB**)set;
    }

    internal static unsafe TreeHandleF* GetTreeHandleF(SetBaseA* set)
    {
        return (TreeHandleF*)set;
    }

    internal static unsafe void DestroySetBaseA(SetBaseA* set)
    {
    }

    /// <summary>
    /// Reinterprets the record as the tree handle DestroyHandleRangeB expects, so the record must
    /// begin with that handle. The range first to last is forwarded unchanged; DestroyRangeC, D and
    /// E do the same for their own families.
    /// </summary>
    internal static unsafe void DestroyRangeB(TwentyFourByteRecordD* record, HandleNodeB* first, HandleNodeB* last)
    {
        DestroyHandleRangeB(first, last, (TreeHandleF*)record);
    }

    internal static unsafe HandleNodeC** GetHandleSlotC(SetBaseB* set)
    {
        return (HandleNodeC**)set;
    }

    internal static unsafe TreeHandleD* GetTreeHandleD(SetBaseB* set)
    {
        return (TreeHandleD*)set;
    }

    internal static unsafe void DestroySetBaseB(SetBaseB* set)
    {
    }

    internal static unsafe void DestroyRangeC(TwentyFourByteRecordE* record, HandleNodeC* first, HandleNodeC* last)
    {
        DestroyHandleRangeC(first, last, (TreeHandleD*)record);
    }

    internal static unsafe HandleNodeD** GetHandleSlotD(SetBaseC* set)
    {
        return (HandleNodeD**)set;
    }

    internal static unsafe TreeHandleE* GetTreeHandleE(SetBaseC* set)
    {
        return (TreeHandleE*)set;
    }

    internal static unsafe void DestroySetBaseC(SetBaseC* set)
    {
    }

    internal static unsafe void DestroyRangeD(TwentyFourByteRecordC* record, HandleNodeD* first, HandleNodeD* last)
    {
        DestroyHandleRangeD(first, last, (TreeHandleE*)record);
    }

    internal static unsafe HandleNodeE** GetHandleSlotE(SetBaseD* set)
    {
        return (HandleNodeE**)set;
    }

    internal static unsafe TreeHandleC* GetTreeHandleC(SetBaseD* set)
    {
        return (TreeHandleC*)set;
    }

    internal static unsafe void DestroySetBaseD(SetBaseD* set)
    {
    }

    internal static unsafe void DestroyRangeE(TwentyFourByteRecordB* record, HandleNodeE* first, HandleNodeE* last)
    {
        DestroyHandleRangeE(first, last, (TreeHandleC*)record);
    }

    internal static unsafe VectorBase* GetVectorB(AllocBaseB* allocBase)
    {
        return (VectorBase*)allocBase;
    }

    internal static unsafe VectorBase* GetVectorBConst(AllocBaseB* allocBase)
    {
        return (VectorBase*)allocBase;
    }

    internal static unsafe AllocatorBase* GetAllocatorB(AllocBaseB* allocBase)
    {
        return (AllocatorBase*)allocBase;
    }

    internal static unsafe AllocatorBase* GetAllocatorBConst(AllocBaseB* allocBase)
    {
        return (AllocatorBase*)allocBase;
    }

    /// <summary>
    /// Places no limit on allocation size: the full unsigned range is reported.
    /// </summary>
    internal static unsafe ulong MaxAllocSize(AllocatorBase* allocator)
    {
        return ulong.MaxValue;
    }

    internal static unsafe ListHeadA* GetNodeListHeadA(TreeNodeA* node)
    {
        return (ListHeadA*)node;
    }

    internal static unsafe HandleNodeA** GetHandleSlotAConst(TreeBaseA* tree)
    {
        return (HandleNodeA**)tree;
    }

    internal static unsafe TreeNodeB* GetTreeNodeB(TreeBaseA* tree)
    {
        return (TreeNodeB*)tree;
    }

    internal static unsafe TreeHandleB* GetTreeHandleB(TreeHandleA* handle)
    {
        return (TreeHandleB*)handle;
    }

    internal static unsafe ListIteratorA* GetHandleIteratorA(TreeHandleB* handle)
    {
        return (ListIteratorA*)handle;
    }

    /// <summary>
    /// Two references are equal exactly when their first 8 bytes, the stored node address, are
    /// equal. Identity is compared, not node contents.
    /// </summary>
    internal static unsafe bool NotEqualA(ComparableRefA* left, ComparableRefA* right)
    {
        return *(long*)left != *(long*)right;
    }

    internal static unsafe bool EqualA(ComparableRefA* left, ComparableRefA* right)
    {
        return *(long*)left == *(long*)right;
    }

    /// <summary>
    /// Stores only the node pointer. The list argument is accepted but not used, so the reference
    /// carries no link back to its list.
    /// </summary>
    internal static unsafe ListNodeRefA* ConstructNodeRefA(ListNodeRefA* nodeRef, ListNodeBase* node, ListIteratorA* list)
    {
        *(ListNodeBase**)nodeRef = node;
        return nodeRef;
    }

    /// <summary>
    /// Reads the pointer stored at the start of the iterator and returns it typed as the address of
    /// a head slot. The iterator must already hold a valid address.
    /// </summary>
    internal static unsafe ListNodeBase** GetMyHeadA(ListIteratorA* iterator)
    {
        return *(ListNodeBase***)iterator;
    }

    internal static unsafe NodeAllocatorA* GetNodeAllocatorA(ListAllocA* list)
    {
        return (NodeAllocatorA*)list;
    }

    /// <summary>
    /// Creates the head node through CreateHeadNodeA and stores its address in the list's first
    /// field. Any earlier head pointer there is overwritten without being freed.
    /// </summary>
    internal static unsafe void AllocateHeadA(ListAllocA* list)
    {
        *(ListNodeBase**)list = CreateHeadNodeA(list);
    }

    /// <summary>
    /// Chained handles reinterpret one handle type as another at the same address; the iterator
    /// views in this family rely on the same layout.
    /// </summary>
    internal static unsafe ChainedHandleF* GetChainedHandleF(ChainedHandleC* handle)
    {
        return (ChainedHandleF*)handle;
    }

    internal static unsafe ListIteratorB* GetHandleIteratorB(ChainedHandleF* handle)
    {
        return (ListIteratorB*)handle;
    }

    internal static unsafe bool NotEqualB(ComparableRefB* left, ComparableRefB* right)
    {
        return *(long*)left != *(long*)right;
    }

    internal static unsafe bool EqualB(ComparableRefB* left, ComparableRefB* right)
    {
        return *(long*)left == *(long*)right;
    }

    internal static unsafe ListNodeRefB* ConstructNodeRefB(ListNodeRefB* nodeRef, ListNodeA* node, ListIteratorB* list)
    {
        *(ListNodeA**)nodeRef = node;
        return nodeRef;
    }

    internal static unsafe ListNodeA** GetMyHeadB(ListIteratorB* iterator)
    {
        return *(ListNodeA***)iterator;
    }

    internal static unsafe NodeAllocatorB* GetNodeAllocatorB(ListAllocB* list)
    {
        return (NodeAllocatorB*)list;
    }

    internal static unsafe void AllocateHeadB(ListAllocB* list)
    {
        *(ListNodeA**)list = CreateHeadNodeB(list);
    }

    internal static unsafe ChainedHandleA* GetChainedHandleA(ChainedHandleB* handle)
    {
        return (ChainedHandleA*)handle;
    }

    internal static unsafe ListIteratorC* GetHandleIteratorC(ChainedHandleA* handle)
    {
        return (ListIteratorC*)handle;
    }

    internal static unsafe bool NotEqualC(ComparableRefC* left, ComparableRefC* right)
    {
        return *(long*)left != *(long*)right;
    }

    internal static unsafe bool EqualC(ComparableRefC* left, ComparableRefC* right)
    {
        return *(long*)left == *(long*)right;
    }

    internal static unsafe ListNodeRefC* ConstructNodeRefC(ListNodeRefC* nodeRef, ListNodeB* node, ListIteratorC* list)
    {
        *(ListNodeB**)nodeRef = node;
        return nodeRef;
    }

    internal static unsafe ListNodeB** GetMyHeadC(ListIteratorC* iterator)
    {
        return *(ListNodeB***)iterator;
    }

    internal static unsafe NodeAllocatorC* GetNodeAllocatorC(ListAllocC* list)
    {
        return (NodeAllocatorC*)list;
    }

    internal static unsafe void AllocateHeadC(ListAllocC* list)
    {
        *(ListNodeB**)list = CreateHeadNodeC(list);
    }

    internal static unsafe ChainedHandleE* GetChainedHandleE(ChainedHandleD* handle)
    {
        return (ChainedHandleE*)handle;
    }

    internal static unsafe ListIteratorD* GetHandleIteratorD(ChainedHandleE* handle)
    {
        return (ListIteratorD*)handle;
    }

    internal static unsafe bool NotEqualD(ComparableRefD* left, ComparableRefD* right)
    {
        return *(long*)left != *(long*)right;
    }

    internal static unsafe bool EqualD(ComparableRefD* left, ComparableRefD* right)
    {
        return *(long*)left == *(long*)right;
    }

    internal static unsafe ListNodeRefD* ConstructNodeRefD(ListNodeRefD* nodeRef, ListNodeC* node, ListIteratorD* list)
    {
        *(ListNodeC**)nodeRef = node;
        return nodeRef;
    }

    internal static unsafe ListNodeC** GetMyHeadD(ListIteratorD* iterator)
    {
        return *(ListNodeC***)iterator;
    }

    internal static unsafe NodeAllocatorD* GetNodeAllocatorD(ListAllocD* list)
    {
        return (NodeAllocatorD*)list;
    }

    internal static unsafe void AllocateHeadD(ListAllocD* list)
    {
        *(ListNodeC**)list = CreateHeadNodeD(list);
    }

    /// <summary>
    /// Views the set node's address as its tree handle; the handle must be the node's leading
    /// field.
    /// </summary>
    internal static unsafe TreeHandleF* GetSetNodeHandleA(SetNodeA* node)
    {
        return (TreeHandleF*)node;
    }

    internal static unsafe HandleNodeB** GetHandleSlotBConst(SetBaseA* set)
    {
        return (HandleNodeB**)set;
    }

    internal static unsafe SetIteratorA* GetSetIteratorA(SetBaseA* set)
    {
        return (SetIteratorA*)set;
    }

    internal static unsafe TreeHandleD* GetSetNodeHandleB(SetNodeB* node)
    {
        return (TreeHandleD*)node;
    }

    internal static unsafe HandleNodeC** GetHandleSlotCConst(SetBaseB* set)
    {
        return (HandleNodeC**)set;
    }

    internal static unsafe SetIteratorB* GetSetIteratorB(SetBaseB* set)
    {
        return (SetIteratorB*)set;
    }

    internal static unsafe TreeHandleE* GetSetNodeHandleC(SetNodeC* node)
    {
        return (TreeHandleE*)node;
    }

    internal static unsafe HandleNodeD** GetHandleSlotDConst(SetBaseC* set)
    {
        return (HandleNodeD**)set;
    }

    internal static unsafe SetIteratorC* GetSetIteratorC(SetBaseC* set)
    {
        return (SetIteratorC*)set;
    }

    internal static unsafe TreeHandleC* GetSetNodeHandleD(SetNodeD* node)
    {
        return (TreeHandleC*)node;
    }

    internal static unsafe HandleNodeE** GetHandleSlotEConst(SetBaseD* set)
    {
        return (HandleNodeE**)set;
    }

    internal static unsafe SetIteratorD* GetSetIteratorD(SetBaseD* set)
    {
        return (SetIteratorD*)set;
    }

    internal static unsafe TreeNodeB* GetNodeTreeNodeB(TreeNodeA* node)
    {
        return (TreeNodeB*)node;
    }

    internal static unsafe TreeNodeB* GetTreeNodeBConst(TreeBaseA* tree)
    {
        return (TreeNodeB*)tree;
    }

    internal static unsafe NodeAllocatorA* GetHandleAllocatorA(TreeHandleB* handle)
    {
        return (NodeAllocatorA*)handle;
    }

    /// <summary>
    /// This form delegates to ConstructListHeadB on the same address. The second overload instead
    /// stores a given node pointer directly.
    /// </summary>
    internal static unsafe ComparableRefA* ConstructRefA(ComparableRefA* reference)
    {
        ConstructListHeadB((ListHeadB*)reference);
        return reference;
    }

    internal static unsafe ComparableRefA* ConstructRefA(ComparableRefA* reference, ListNodeBase* node, ListIteratorA* list)
    {
        *(ListNodeBase**)reference = node;
        return reference;
    }

    /// <summary>
    /// Follows the node address stored at the start of the iterator and returns the address of the
    /// field 16 bytes into that node. Example: a node at address 0x1000 gives a slot at 0x1010.
    /// </summary>
    internal static unsafe ListNodeBase** GetValueSlotA(ListIteratorA* iterator)
    {
        return (ListNodeBase**)(*(long*)iterator + 16L);
    }

    /// <summary>
    /// Same pattern as GetValueSlotA, with an offset of 8 bytes: a node at address 0x1000 gives a
    /// slot at 0x1008. These offsets depend on the 48-byte node layout.
    /// </summary>
    internal static unsafe ListNodeBase** GetPrevSlotA(ListIteratorA* iterator)
    {
        return (ListNodeBase**)(*(long*)iterator + 8L);
    }

    internal static unsafe NodeAllocatorB* GetHandleAllocatorB(ChainedHandleF* handle)
    {
        return (NodeAllocatorB*)handle;
    }

    internal static unsafe ComparableRefB* ConstructRefB(ComparableRefB* reference)
    {
        ConstructListAllocatorA((ListAllocatorA*)reference);
        return reference;
    }

    internal static unsafe ComparableRefB* ConstructRefB(ComparableRefB* reference, ListNodeA* node, ListIteratorB* list)
    {
        *(ListNodeA**)reference = node;
        return reference;
    }

    internal static unsafe ListNodeA** GetValueSlotB(ListIteratorB* iterator)
    {
        return (ListNodeA**)(*(long*)iterator + 16L);
    }

    internal static unsafe ListNodeA** GetPrevSlotB(ListIteratorB* iterator)
    {
        return (ListNodeA**)(*(long*)iterator + 8L);
    }

    internal static unsafe NodeAllocatorC* GetHandleAllocatorC(ChainedHandleA* handle)
    {
        return (NodeAllocatorC*)handle;
    }

    internal static unsafe ComparableRefC* ConstructRefC(ComparableRefC* reference)
    {
        ConstructListAllocatorB((ListAllocatorB*)reference);
        return reference;
    }

    internal static unsafe ComparableRefC* ConstructRefC(ComparableRefC* reference, ListNodeB* node, ListIteratorC* list)
    {
        *(ListNodeB**)reference = node;
        return reference;
    }

    internal static unsafe ListNodeB** GetValueSlotC(ListIteratorC* iterator)
    {
        return (ListNodeB**)(*(long*)iterator + 16L);
    }

    internal static unsafe ListNodeB** GetPrevSlotC(ListIteratorC* iterator)
    {
        return (ListNodeB**)(*(long*)iterator + 8L);
    }

    internal static unsafe NodeAllocatorD* GetHandleAllocatorD(ChainedHandleE* handle)
    {
        return (NodeAllocatorD*)handle;
    }

    internal static unsafe ComparableRefD* ConstructRefD(ComparableRefD* reference)
    {
        ConstructListAllocatorC((ListAllocatorC*)reference);
        return reference;
    }

    internal static unsafe ComparableRefD* ConstructRefD(ComparableRefD* reference, ListNodeC* node, ListIteratorD* list)
    {
        *(ListNodeC**)reference = node;
        return reference;
    }

    internal static unsafe ListNodeC** GetValueSlotD(ListIteratorD* iterator)
    {
        return (ListNodeC**)(*(long*)iterator + 16L);
    }

    internal static unsafe ListNodeC** GetPrevSlotD(ListIteratorD* iterator)
    {
        return (ListNodeC**)(*(long*)iterator + 8L);
    }

    internal static unsafe SetIteratorA* GetSetNodeIteratorA(SetNodeA* node)
    {
        return (SetIteratorA*)node;
    }

    internal static unsafe SetIteratorA* GetSetIteratorAConst(SetBaseA* set)
    {
        return (SetIteratorA*)set;
    }

    internal static unsafe SetIteratorB* GetSetNodeIteratorB(SetNodeB* node)
    {
        return (SetIteratorB*)node;
    }

    internal static unsafe SetIteratorB* GetSetIteratorBConst(SetBaseB* set)
    {
        return (SetIteratorB*)set;
    }

    internal static unsafe SetIteratorC* GetSetNodeIteratorC(SetNodeC* node)
    {
        return (SetIteratorC*)node;
    }

    internal static unsafe SetIteratorC* GetSetIteratorCConst(SetBaseC* set)
    {
        return (SetIteratorC*)set;
    }

    internal static unsafe SetIteratorD* GetSetNodeIteratorD(SetNodeD* node)
    {
        return (SetIteratorD*)node;
    }

    internal static unsafe SetIteratorD* GetSetIteratorDConst(SetBaseD* set)
    {
        return (SetIteratorD*)set;
    }

    internal static unsafe TreeNodeB* GetNodeTreeNodeBConst(TreeNodeA* node)
    {
        return (TreeNodeB*)node;
    }

    /// <summary>
    /// Stores the node pointer as the head's only written field; the list argument is ignored.
    /// </summary>
    internal static unsafe ListHeadB* ConstructListHeadB(ListHeadB* head, ListNodeBase* node, ListIteratorA* list)
    {
        *(ListNodeBase**)head = node;
        return head;
    }

    /// <summary>
    /// Computes a byte size of 48 per node with overflow saturation and passes it to AllocateBlock.
    /// A zero count returns null, and 86 or more nodes (4128 bytes or more) go through the aligned
    /// allocator.
    /// </summary>
    internal static unsafe ListNodeBase* AllocateNodesA(NodeAllocatorA* allocator, ulong count)
    {
        return (ListNodeBase*)AllocateBlock(GetNodeBytes(count));
    }

    internal static unsafe ListAllocatorA* ConstructListAllocatorA(ListAllocatorA* allocator, ListNodeA* node, ListIteratorB* list)
    {
        *(ListNodeA**)allocator = node;
        return allocator;
    }

    internal static unsafe ListNodeA* AllocateNodesB(NodeAllocatorB* allocator, ulong count)
    {
        return (ListNodeA*)AllocateBlock(GetNodeBytes(count));
    }

    internal static unsafe ListAllocatorB* ConstructListAllocatorB(ListAllocatorB* allocator, ListNodeB* node, ListIteratorC* list)
    {
        *(ListNodeB**)allocator = node;
        return allocator;
    }

    internal static unsafe ListNodeB* AllocateNodesC(NodeAllocatorC* allocator, ulong count)
    {
        return (ListNodeB*)AllocateBlock(GetNodeBytes(count));
    }

    internal static unsafe ListAllocatorC* ConstructListAllocatorC(ListAllocatorC* allocator, ListNodeC* node, ListIteratorD* list)
    {
        *(ListNodeC**)allocator = node;
        return allocator;
    }

    internal static unsafe ListNodeC* AllocateNodesD(NodeAllocatorD* allocator, ulong count)
    {
        return (ListNodeC*)AllocateBlock(GetNodeBytes(count));
    }

    internal static unsafe SetIteratorA* GetSetNodeIteratorAConst(SetNodeA* node)
    {
        return (SetIteratorA*)node;
    }

    internal static unsafe SetIteratorB* GetSetNodeIteratorBConst(SetNodeB* node)
    {
        return (SetIteratorB*)node;
    }

    internal static unsafe SetIteratorC* GetSetNodeIteratorCConst(SetNodeC* node)
    {
        return (SetIteratorC*)node;
    }

    internal static unsafe SetIteratorD* GetSetNodeIteratorDConst(SetNodeD* node)
    {
        return (SetIteratorD*)node;
    }

    /// <summary>
    /// Returns the pointer to the smaller value. On a tie the test right &gt;= left favours left,
    /// matching MaxOf.
    /// </summary>
    internal static unsafe ulong* MinOf(ulong* left, ulong* right)
    {
        return *right >= *left ? left : right;
    }

    /// <summary>
    /// Returns a fixed size of 40 whatever node is passed; the node is not read.
    /// </summary>
    internal static unsafe int NodeSizeOf(SyncNode* node)
    {
        return 40;
    }

    internal static unsafe sbyte* AddressOfChars(sbyte* pointer)
    {
        return pointer;
    }

    internal static unsafe void* HashEntryAsPointer(HashTable.HashEntry* entry)
    {
        return (void*)entry;
    }

    /// <summary>
    /// Has no body, so hash entries passed here are not released whatever the count.
    /// </summary>
    internal static unsafe void ReleaseHashEntries(HashTable.HashEntry* entry, ulong count)
    {
    }

    internal static unsafe sbyte** AddressOfCharSlot(sbyte** value)
    {
        return value;
    }

    internal static unsafe void DestroyCharSlot(AllocatorBase* allocator, sbyte** slot)
    {
    }

    /// <summary>
    /// Copies the pointer value held in value into the slot; the characters it points to are not
    /// copied. The allocator argument is not used.
    /// </summary>
    internal static unsafe void ConstructCharSlot(AllocatorBase* allocator, sbyte** slot, sbyte** value)
    {
        *slot = *value;
    }

    /// <summary>
    /// Three cases by size. 4096 bytes or more use AllocateAligned, smaller nonzero sizes use the
    /// allocation operator, and zero returns null without allocating. Example: 96 bytes (two list
    /// nodes) takes the plain path, while 4800 bytes (100 nodes) takes the aligned one.
    /// </summary>
    internal static unsafe void* AllocateBlock(ulong byteCount)
    {
        if (byteCount >= 4096ul)
            return AllocateAligned(byteCount);
        if (byteCount != 0ul)
            return @new(byteCount);
        return null;
    }

    /// <summary>
    /// Uses the sized delete with 48 bytes, the same per-node size GetNodeBytes multiplies by, so
    /// it fits single nodes of this list family. The allocator argument is not used.
    /// </summary>
    internal static unsafe void DeallocateNodeA(NodeAllocatorA* allocator, ListNodeBase* node)
    {
        delete((void*)node, 48ul);
    }

    internal static unsafe ListIteratorA* AddressOfIteratorA(ListIteratorA* value)
    {
        return value;
    }

    internal static unsafe void DeallocateNodeB(NodeAllocatorB* allocator, ListNodeA* node)
    {
        delete((void*)node, 48ul);
    }

    internal static unsafe ListIteratorB* AddressOfIteratorB(ListIteratorB* value)
    {
        return value;
    }

    internal static unsafe void DeallocateNodeC(NodeAllocatorC* allocator, ListNodeB* node)
    {
        delete((void*)node, 48ul);
    }

    internal static unsafe ListIteratorC* AddressOfIteratorC(ListIteratorC* value)
    {
        return value;
    }

    internal static unsafe void DeallocateNodeD(NodeAllocatorD* allocator, ListNodeC* node)
    {
        delete((void*)node, 48ul);
    }

    internal static unsafe ListIteratorD* AddressOfIteratorD(ListIteratorD* value)
    {
        return value;
    }

    internal static unsafe SixteenByteRecordM* AddressOfRecordM(SixteenByteRecordM* value)
    {
        return value;
    }

    /// <summary>
    /// Has no body, so records of this kind hold nothing to release. The same holds for
    /// DestroyRecordL, N and K.
    /// </summary>
    internal static unsafe void DestroyRecordM(NodeAllocatorA* allocator, SixteenByteRecordM* record)
    {
    }

    internal static unsafe SixteenByteRecordL* AddressOfRecordL(SixteenByteRecordL* value)
    {
        return value;
    }

    internal static unsafe void DestroyRecordL(NodeAllocatorB* allocator, SixteenByteRecordL* record)
    {
    }

    internal static unsafe SixteenByteRecordN* AddressOfRecordN(SixteenByteRecordN* value)
    {
        return value;
    }

    internal static unsafe void DestroyRecordN(NodeAllocatorC* allocator, SixteenByteRecordN* record)
    {
    }

    internal static unsafe SixteenByteRecordK* AddressOfRecordK(SixteenByteRecordK* value)
    {
        return value;
    }

    internal static unsafe void DestroyRecordK(NodeAllocatorD* allocator, SixteenByteRecordK* record)
    {
    }

    /// <summary>
    /// Swaps through a temporary so that neither byte is lost. When both pointers are the same, the
    /// byte is left unchanged.
    /// </summary>
    internal static unsafe void SwapChars(sbyte* left, sbyte* right)
    {
        sbyte temp = *left;
        *left = *right;
        *right = temp;
    }

    internal static unsafe ListNodeBase** AddressOfNodeSlotA(ListNodeBase** value)
    {
        return value;
    }

    /// <summary>
    /// Copies the node pointer into the slot, as ConstructCharSlot does for characters. The
    /// allocator is ignored in this and the B, C and D versions.
    /// </summary>
    internal static unsafe void ConstructNodeSlotA(NodeAllocatorA* allocator, ListNodeBase** slot, ListNodeBase** value)
    {
        *slot = *value;
    }

    internal static unsafe ListNodeA** AddressOfNodeSlotB(ListNodeA** value)
    {
        return value;
    }

    internal static unsafe void ConstructNodeSlotB(NodeAllocatorB* allocator, ListNodeA** slot, ListNodeA** value)
    {
        *slot = *value;
    }

    internal static unsafe ListNodeB** AddressOfNodeSlotC(ListNodeB** value)
    {
        return value;
    }

    internal static unsafe void ConstructNodeSlotC(NodeAllocatorC* allocator, ListNodeB** slot, ListNodeB** value)
    {
        *slot = *value;
    }

    internal static unsafe ListNodeC** AddressOfNodeSlotD(ListNodeC** value)
    {
        return value;
    }

    internal static unsafe void ConstructNodeSlotD(NodeAllocatorD* allocator, ListNodeC** slot, ListNodeC** value)
    {
        *slot = *value;
    }

    /// <summary>
    /// Multiplies by 48 bytes per node. For any count above floor(ulong.MaxValue / 48) =
    /// 384307168202282325 it returns ulong.MaxValue instead of a wrapped product. Example: 3 nodes
    /// give 144, while the limit itself gives 18446744073709551600, still below the maximum.
    /// </summary>
    internal static ulong GetNodeBytes(ulong count)
    {
        return count > 384307168202282325ul ? ulong.MaxValue : count * 48ul;
    }

    /// <summary>
    /// Always runs DestroySyncNode. The 32-byte storage is freed only when bit 0 of flags is set.
    /// The same address is returned in both cases.
    /// </summary>
    internal static unsafe void* DeleteSyncNode(SyncNode* node, uint flags)
    {
        DestroySyncNode(node);
        if ((flags & 1u) != 0u)
            delete((void*)node, 32ul);
        return (void*)node;
    }

    /// <summary>
    /// Follows the same pattern as DeleteSyncNode: DestroyLayers always runs, and bit 0 of flags
    /// decides whether the 40-byte block is also freed.
    /// </summary>
    internal static unsafe void* DeleteLayers(CSyncData.Layers* layers, uint flags)
    {
        DestroyLayers(layers);
        if ((flags & 1u) != 0u)
            delete((void*)layers, 40ul);
        return (void*)layers;
    }

    internal static unsafe void* HashEntryToPointer(HashTable.HashEntry* entry)
    {
        return (void*)entry;
    }

    internal static unsafe ListHeadA* AddressOfListHeadA(ListHeadA* head)
    {
        return head;
    }

    internal static unsafe VectorBase.BufferTypeB* AddressOfBuffer(VectorBase.BufferTypeB* buffer)
    {
        return buffer;
    }

    /// <summary>
    /// These forwarding helpers return their argument unchanged and exist only so call sites can
    /// pass the value along.
    /// </summary>
    internal static unsafe AllocatorBase* ForwardAllocator(AllocatorBase* allocator)
    {
        return allocator;
    }

    internal static unsafe sbyte** ForwardCharSlot(sbyte** slot)
    {
        return slot;
    }

    /// <summary>
    /// Has no body, so dropping a node slot leaves the stored pointer and its node untouched.
    /// </summary>
    internal static unsafe void DestroyNodeSlotA(NodeAllocatorA* allocator, ListNodeBase** slot)
    {
    }

    /// <summary>
    /// Returns the comparer's address unchanged; no copy is made.
    /// </summary>
    internal static unsafe CompareHWND* ForwardCompareHwnd(CompareHWND* comparer)
    {
        return comparer;
    }
}
