/*
 * Provides raw-memory helpers for three containers: a vector of 16-byte FtxString values, 48-byte
 * tree nodes whose value pair starts at offset 16, and a vector of MetaDataBase pointers stored as
 * three 32-bit words (start, last, end of storage). The allocation helpers check a count against
 * the largest count whose byte size fits in 32 bits before multiplying by the element size. The
 * construct helpers copy into a slot inside try/finally, so a throwing copy hands the slot to the
 * two-argument delete. The MetaData delete helpers run a per-type routine and free the object only
 * when bit 0 of flags is set, and the copy helpers copy the base part before the derived fields.
 * Small value-plus-flag records are built and copied through InitOptional and CopyOptional: the
 * flag byte is 1 when built from null_type and 0 when built from a value.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

unsafe partial class Module1
{
    /// <summary>
    /// Stores only the element pointer in the iterator; the container argument is not read, so the
    /// iterator keeps no link back to its vector.
    /// </summary>
    internal static unsafe std.ka* InitVectorIterator(std.ka* self, FtxString* _Parg, std._Container_base0* _Pvector)
    {
        *(FtxString**)self = _Parg;
        return self;
    }

    /// <summary>
    /// Does nothing, because the iterator holds only a raw pointer.
    /// </summary>
    internal static unsafe void ReleaseVectorIterator(std.ka* self, std.ka* other)
    {
    }

    /// <summary>
    /// Both 32-bit words are zeroed first; the word at offset 0 is then replaced by cqc's result
    /// for the same object viewed as std.kg, and offset 4 stays 0. The std.kg overload further down
    /// has the same body.
    /// </summary>
    internal static unsafe std.kc* InitTreeValue(std.kc* self, std.ke* _Al)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        *(std.kf**)self = cqc((std.kg*)self);
        return self;
    }

    /// <summary>
    /// Returns the argument and ignores self, so the argument is always the allocator that is
    /// chosen.
    /// </summary>
    internal static unsafe std.kn* SelectNodeAllocator(std.kn* self, std.kn* allocator)
    {
        return allocator;
    }

    internal static unsafe std.kn* CopyNodeAllocator(std.kn* self)
    {
        return self;
    }

    /// <summary>
    /// Returns self without reading other, so nothing is copied from other.
    /// </summary>
    [SpecialName]
    internal static unsafe std.kn* CopyNodeAllocator(std.kn* self, std.kn* other)
    {
        return self;
    }

    /// <summary>
    /// Frees the block with delete; count is not read, so one call releases a whole block from
    /// AllocateNodes whatever count it was given.
    /// </summary>
    internal static unsafe void DeallocateNode(std.kn* self, std.kf* _Ptr, uint count)
    {
        delete((void*)_Ptr);
    }

    /// <summary>
    /// Stores only the node pointer; the list argument is ignored.
    /// </summary>
    internal static unsafe std.kj* InitListIterator(std.kj* self, std.kf* _Pnode, std.ki* _Plist)
    {
        *(std.kf**)self = _Pnode;
        return self;
    }

    internal static unsafe uint UnusedCapacity(std.jy* self)
    {
        // Offset 8 holds the end of storage and offset 4 the end of the used elements, so the byte
        // gap shifted right by 4 gives free 16-byte slots: end 0x1100 and last 0x1040 give 0xC0 >>
        // 4 = 12.
        return (uint)(*(int*)((nint)self + 8) - *(int*)((nint)self + 4) >> 4);
    }

    internal static unsafe uint MaxVectorSize(std.jy* self)
    {
        // 268435455 is the largest count whose byte size, count times 16, fits in 32 bits:
        // 268435455 * 16 = 4294967280.
        return 268435455u;
    }

    /// <summary>
    /// Grows the capacity by half, but the result is never below the requested count.
    /// </summary>
    internal static unsafe uint CalculateGrowth(std.jy* self, uint _Count)
    {
        // Capacity in elements is the end of storage minus the start, divided by 16.
        uint capacity = (uint)(*(int*)((nint)self + 8) - *(int*)self >> 4);
        uint half = capacity >> 1;
        // If adding half to capacity would pass the maximum, grown becomes 0, so the requested
        // count wins on the next line; otherwise capacity 10 gives half 5 and grown 15.
        uint grown = 268435455u - half < capacity ? 0u : half + capacity;
        // With grown 15, a _Count of 20 returns 20 and a _Count of 12 returns 15.
        return grown >= _Count ? grown : _Count;
    }

    internal static unsafe void DeallocateStrings(std.kk* self, FtxString* _Ptr, uint count)
    {
        // count is not read; the whole block from AllocateStrings is freed in one call.
        delete((void*)_Ptr);
    }

    internal static unsafe std.kp* StringAllocator(std.kp* self)
    {
        return self;
    }

    internal static unsafe std.kg* InitTreeValue(std.kg* self, std.ke* allocator)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        *(std.kf**)self = cqc(self);
        return self;
    }

    internal static unsafe sbyte* GetNodeColor(std.kf* _Pnode)
    {
        // Returns the address of the byte at offset 12 of the node, so callers can read or write
        // it in place.
        return (sbyte*)((nint)_Pnode + 12);
    }

    internal static unsafe uint VectorCapacity(std.jy* self)
    {
        // Uses the same formula as CalculateGrowth: (end of storage - start) >> 4.
        return (uint)(*(int*)((nint)self + 8) - *(int*)self >> 4);
    }

    internal static unsafe FtxString* AllocateStrings(std.kp* self, uint _Count)
    {
        // Stays null for a zero count, so a request for nothing returns null without calling @new.
        void* block = null;
        if (_Count != 0u)
        {
            // The limit is checked before the multiply so that count * 16 cannot wrap; 268435456 *
            // 16 would wrap to 0. Either a failed check or null from @new leads to ekj, and null
            // is returned if ekj returns.
            if (268435455u < _Count || (block = @new(_Count * 16u)) == null)
            {
                ekj();
                return null;
            }
        }
        return (FtxString*)block;
    }

    internal static unsafe uint MaxStringCount(std.kp* self)
    {
        return 268435455u;
    }

    /// <summary>
    /// Zeroes both 32-bit words of the header.
    /// </summary>
    internal static unsafe std.ki* InitList(std.ki* self)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        return self;
    }

    internal static unsafe FtxString* AllocateStrings(std.kk* self, uint _Count)
    {
        void* block = null;
        if (_Count != 0u)
        {
            if (268435455u < _Count || (block = @new(_Count * 16u)) == null)
            {
                ekj();
                return null;
            }
        }
        return (FtxString*)block;
    }

    internal static unsafe uint TraitsMaxStringCount(std.kk* _Al)
    {
        return 268435455u;
    }

    internal static unsafe std.kf* AllocateNodes(std.kh* self, uint _Count)
    {
        void* block = null;
        if (_Count != 0u)
        {
            // 89478485 is the largest count whose size in 48-byte nodes fits in 32 bits (89478485
            // * 48 = 4294967280). A larger count, or null from @new, goes to ekj and then returns
            // null.
            if (89478485u < _Count || (block = @new(_Count * 48u)) == null)
            {
                ekj();
                return null;
            }
        }
        return (std.kf*)block;
    }

    internal static unsafe uint MaxStringCount(std.kk* self)
    {
        return 268435455u;
    }

    /// <summary>
    /// Has the same body and limit as the std.kh overload.
    /// </summary>
    internal static unsafe std.kf* AllocateNodes(std.kn* self, uint _Count)
    {
        void* block = null;
        if (_Count != 0u)
        {
            if (89478485u < _Count || (block = @new(_Count * 48u)) == null)
            {
                ekj();
                return null;
            }
        }
        return (std.kf*)block;
    }

    internal static unsafe std.ke* ConvertAllocator(std.ke* self, std.kn* other)
    {
        return self;
    }

    /// <summary>
    /// Stores only the pointer, so the tuple refers to the caller's string and holds no copy of it.
    /// </summary>
    internal static unsafe std.ku* InitTuple(std.ku* self, FtxString* value)
    {
        *(FtxString**)self = value;
        return self;
    }

    /// <summary>
    /// Builds a node from the piecewise key and value arguments through crm. It then passes crn the
    /// hint, the value pair at offset 16 of that node, and the node itself. crn writes its outcome
    /// into result, which is returned.
    /// </summary>
    internal static unsafe std.jv* EmplaceHint(std.ju* self, std.jv* result, std.jr _Where, std.piecewise_construct_t* tag, std.ku* keyArgs, std.gv* valueArgs)
    {
        std.kf* node = crm((std.kc*)self, tag, keyArgs, valueArgs);
        crn(self, result, _Where, (std.jw*)((nint)node + 16), node);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool AllocatorsNotEqual(std.kh* _Left, std.kh* _Right)
    {
        // Always returns false for std.kh, which matches AllocatorsEqual returning true for the
        // same type.
        return false;
    }

    internal static unsafe std.jw* ForwardPair(std.jw* _Val)
    {
        return _Val;
    }

    internal static unsafe void DestroyPair(std.kh* self, std.jw* _Ptr)
    {
        // Runs csv on the pair in place; its memory is not freed here.
        csv(_Ptr);
    }

    internal static unsafe FtxString* ForwardString(FtxString* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Copies source into the slot with axd inside try/finally. A null slot skips axd but is still
    /// marked constructed.
    /// </summary>
    internal static unsafe void ConstructString(std.kp* self, FtxString* _Ptr, FtxString* source)
    {
        FtxString* place = _Ptr;
        bool constructed = false;
        try
        {
            if (_Ptr != null)
            {
                axd(_Ptr, source);
            }
            // The flag is set only after axd returns, so the finally block can tell a normal exit
            // from a throw.
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                // Runs only when axd threw; the slot goes to the two-argument delete and the
                // exception then continues to the caller.
                delete((void*)place, (void*)_Ptr);
            }
        }
    }

    /// <summary>
    /// Has the same body as ConstructString, with the same null-slot and throw handling.
    /// </summary>
    internal static unsafe void ConstructStringCopy(std.kp* self, FtxString* _Ptr, FtxString* source)
    {
        FtxString* place = _Ptr;
        bool constructed = false;
        try
        {
            if (_Ptr != null)
            {
                axd(_Ptr, source);
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)place, (void*)_Ptr);
            }
        }
    }

    internal static unsafe FtxString* PairKey(std.jw* _Val)
    {
        // The key FtxString sits at offset 0 of the pair, so casting the pair pointer gives the
        // key.
        return (FtxString*)_Val;
    }

    internal static unsafe std.kf** ForwardNodePointer(std.kf** _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Does nothing, because node pointers are plain values with nothing to tear down.
    /// </summary>
    internal static unsafe void DestroyNodePointer(std.kh* self, std.kf** _Ptr)
    {
    }

    /// <summary>
    /// Copies the pointer value from source into the slot, under the same null-slot skip and
    /// try/finally as the string constructors.
    /// </summary>
    internal static unsafe void ConstructNodePointer(std.kh* self, std.kf** _Ptr, std.kf** source)
    {
        std.kf** place = _Ptr;
        bool constructed = false;
        try
        {
            if (_Ptr != null)
            {
                *_Ptr = *source;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)place, (void*)_Ptr);
            }
        }
    }

    /// <summary>
    /// The hint is not read; the limits and failure path are those of the other AllocateStrings
    /// overloads.
    /// </summary>
    internal static unsafe FtxString* AllocateStrings(uint _Count, FtxString* hint)
    {
        void* block = null;
        if (_Count != 0u)
        {
            if (268435455u < _Count || (block = @new(_Count * 16u)) == null)
            {
                ekj();
                return null;
            }
        }
        return (FtxString*)block;
    }

    /// <summary>
    /// The hint is not read; the 48-byte node limit of 89478485 applies.
    /// </summary>
    internal static unsafe std.kf* AllocateNodes(uint _Count, std.kf* hint)
    {
        void* block = null;
        if (_Count != 0u)
        {
            if (89478485u < _Count || (block = @new(_Count * 48u)) == null)
            {
                ekj();
                return null;
            }
        }
        return (std.kf*)block;
    }

    internal static unsafe std.ku* InitTupleFromArg(std.ku* self, FtxString* _This_arg)
    {
        *(FtxString**)self = _This_arg;
        return self;
    }

    /// <summary>
    /// Returns the same pointer; nothing is moved.
    /// </summary>
    internal static unsafe FtxString* MoveString(FtxString* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.ku* ForwardTuple(std.ku* _Arg)
    {
        return _Arg;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool AllocatorsEqual(std.kh* _Left, std.kh* _Right)
    {
        // Always returns true, so every pair of std.kh allocators compares equal.
        return true;
    }

    internal static unsafe void TraitsDestroyPair(std.kn* _Al, std.jw* _Ptr)
    {
        // Runs csv on the pair in place, as DestroyPair does, without freeing memory.
        csv(_Ptr);
    }

    internal static unsafe FtxString* ForwardStringArg(FtxString* _Arg)
    {
        return _Arg;
    }

    internal static unsafe void TraitsConstructString(std.kk* _Al, FtxString* _Ptr, FtxString* source)
    {
        FtxString* place = _Ptr;
        bool constructed = false;
        try
        {
            if (_Ptr != null)
            {
                axd(_Ptr, source);
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)place, (void*)_Ptr);
            }
        }
    }

    internal static unsafe void TraitsConstructStringCopy(std.kk* _Al, FtxString* _Ptr, FtxString* source)
    {
        FtxString* place = _Ptr;
        bool constructed = false;
        try
        {
            if (_Ptr != null)
            {
                axd(_Ptr, source);
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)place, (void*)_Ptr);
            }
        }
    }

    internal static unsafe void TraitsDestroyNodePointer(std.kn* _Al, std.kf** _Ptr)
    {
    }

    /// <summary>
    /// Returns the default tag whatever the two pointers are.
    /// </summary>
    internal static unsafe std._Nonscalar_ptr_iterator_tag PointerCategory(FtxString* first, FtxString* second)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    internal static unsafe FtxString* UninitializedMove(FtxString* _First, FtxString* _Last, FtxString* _Dest, std.kp* _Al)
    {
        std._Nonscalar_ptr_iterator_tag category = default(std._Nonscalar_ptr_iterator_tag);
        // Calls cti with a literal 0 and the default tag. UninitializedCopy makes the same call,
        // so move and copy take one path here.
        return cti(_First, _Last, _Dest, _Al, 0, category);
    }

    internal static unsafe std.kf** MoveNodePointer(std.kf** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void TraitsConstructNodePointer(std.kn* _Al, std.kf** _Ptr, std.kf** source)
    {
        std.kf** place = _Ptr;
        bool constructed = false;
        try
        {
            if (_Ptr != null)
            {
                *_Ptr = *source;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)place, (void*)_Ptr);
            }
        }
    }

    internal static unsafe std.kw* InitTupleElement(std.kw* self, FtxString* _Arg)
    {
        *(FtxString**)self = _Arg;
        return self;
    }

    internal static unsafe void DestroyNode(std.ju* self, std.kf* _Newnode)
    {
        // Runs csv on the value pair at offset 16 before freeing the whole node. FreeNode, by
        // contrast, frees without calling csv, so it fits only a node whose value was never built
        // or was already destroyed.
        csv((std.jw*)((nint)_Newnode + 16));
        delete((void*)_Newnode);
    }

    internal static unsafe void FreeNode(std.kc* self, std.kf* _Pnode)
    {
        // Frees the node memory only; the pair at offset 16 is not touched.
        delete((void*)_Pnode);
    }

    internal static unsafe std.jr* InitTreeIterator(std.jr* self)
    {
        // Both InitTreeIterator overloads go through csf on the object viewed as std.kj.
        csf((std.kj*)self);
        return self;
    }

    internal static unsafe void ConstructString(std.kk* self, FtxString* _Ptr, FtxString* _Val)
    {
        FtxString* place = _Ptr;
        bool constructed = false;
        try
        {
            if (_Ptr != null)
            {
                axd(_Ptr, _Val);
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)place, (void*)_Ptr);
            }
        }
    }

    internal static unsafe void ConstructPair(std.kh* self, std.jw* _Ptr, std.piecewise_construct_t* tag, std.ku* keyArgs, std.gv* valueArgs)
    {
        // Forwards to ctj with self reinterpreted as std.kn; TraitsConstructPair makes the same
        // call.
        ctj((std.kn*)self, _Ptr, tag, keyArgs, valueArgs);
    }

    internal static unsafe std.jw* MovePair(std.jw* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.kf* CopyNodeValue(std.ju* self, std.kf* _Rootnode, std.go first, std.gm second, std.go third, int fourth)
    {
        // Only the value pair at offset 16 of the root node is passed to ctf; the four trailing
        // arguments are not read.
        return ctf((std.kc*)self, (std.jw*)((nint)_Rootnode + 16));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool AllocatorsEqual(std.kn* left, std.kn* right)
    {
        return true;
    }

    internal static unsafe void DestroyPair(std.kn* self, std.jw* _Ptr)
    {
        csv(_Ptr);
    }

    internal static unsafe void ConstructStringCopy(std.kk* self, FtxString* _Ptr, FtxString* source)
    {
        FtxString* place = _Ptr;
        bool constructed = false;
        try
        {
            if (_Ptr != null)
            {
                axd(_Ptr, source);
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)place, (void*)_Ptr);
            }
        }
    }

    internal static unsafe void DestroyNodePointer(std.kn* self, std.kf** _Ptr)
    {
    }

    internal static unsafe FtxString* UncheckedString(FtxString* _Src)
    {
        return _Src;
    }

    internal static unsafe FtxString* UninitializedCopy(FtxString* _First, FtxString* _Last, FtxString* _Dest, std.kp* _Al)
    {
        std._Nonscalar_ptr_iterator_tag category = default(std._Nonscalar_ptr_iterator_tag);
        // Has the same call as UninitializedMove.
        return cti(_First, _Last, _Dest, _Al, 0, category);
    }

    internal static unsafe FtxString** StoreStringPointer(FtxString** _Dest, FtxString* _Src)
    {
        *_Dest = _Src;
        return _Dest;
    }

    internal static unsafe void ConstructNodePointer(std.kn* self, std.kf** _Ptr, std.kf** source)
    {
        std.kf** place = _Ptr;
        bool constructed = false;
        try
        {
            if (_Ptr != null)
            {
                *_Ptr = *source;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)place, (void*)_Ptr);
            }
        }
    }

    internal static unsafe void* DeletePair(std.jw* self, uint flags)
    {
        // Runs csv on the pair, then frees its memory only when bit 0 of flags is set. The pointer
        // is returned either way, so with flags 0 the caller still owns the storage.
        csv(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*)self);
        }
        return (void*)self;
    }

    internal static unsafe uint MaxNodeCount(std.ju* self)
    {
        // Uses the same 48-byte node limit as AllocateNodes.
        return 89478485u;
    }

    internal static unsafe std.jv* InitTreeIterator(std.jv* self)
    {
        csf((std.kj*)self);
        return self;
    }

    internal static unsafe uint MaxNodeCount(std.kh* self)
    {
        return 89478485u;
    }

    internal static unsafe uint TraitsMaxNodeCount(std.kn* _Al)
    {
        return 89478485u;
    }

    internal static unsafe uint MaxNodeCount(std.kn* self)
    {
        return 89478485u;
    }

    internal static unsafe void TraitsConstructPair(std.kn* _Al, std.jw* _Ptr, std.piecewise_construct_t* tag, std.ku* keyArgs, std.gv* valueArgs)
    {
        ctj(_Al, _Ptr, tag, keyArgs, valueArgs);
    }

    internal static unsafe std.kf* ReuseNode(std.ju* self, std.kf* _Node, std.jw* value)
    {
        // Returns _Node unchanged; value is not read.
        return _Node;
    }

    internal static unsafe FtxString* NoString(FtxString* value)
    {
        // Returns null whatever value is.
        return null;
    }

    internal static unsafe std.jv* ForwardTreeIterator(std.jv* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.jv* MoveTreeIterator(std.jv* _Arg)
    {
        return _Arg;
    }

    internal static unsafe void ConstructStringMove(std.kp* self, FtxString* _Ptr, FtxString* source)
    {
        FtxString* place = _Ptr;
        bool constructed = false;
        try
        {
            if (_Ptr != null)
            {
                axd(_Ptr, source);
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)place, (void*)_Ptr);
            }
        }
    }

    internal static unsafe std.ku* CopyTuple(std.ku* self, std.ku* _Right)
    {
        *(int*)self = *(int*)_Right;
        return self;
    }

    internal static unsafe FtxString* ForwardStringElement(FtxString* _Arg)
    {
        return _Arg;
    }

    internal static unsafe void TraitsConstructStringMove(std.kk* _Al, FtxString* _Ptr, FtxString* source)
    {
        FtxString* place = _Ptr;
        bool constructed = false;
        try
        {
            if (_Ptr != null)
            {
                axd(_Ptr, source);
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)place, (void*)_Ptr);
            }
        }
    }

    internal static unsafe std.gv* TupleArguments(std.ku* self)
    {
        // Reinterprets the tuple as std.gv without changing memory.
        return (std.gv*)self;
    }

    internal static unsafe void ConstructStringMove(std.kk* self, FtxString* _Ptr, FtxString* source)
    {
        FtxString* place = _Ptr;
        bool constructed = false;
        try
        {
            if (_Ptr != null)
            {
                axd(_Ptr, source);
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)place, (void*)_Ptr);
            }
        }
    }

    internal static unsafe std.ku* MoveTuple(std.ku* _Arg)
    {
        return _Arg;
    }

    internal static unsafe FtxString* TupleString(std.ku* _Tuple)
    {
        // Reads the pointer that InitTuple or InitTupleFromArg stored at offset 0.
        return *(FtxString**)_Tuple;
    }

    internal static unsafe void* DeleteMetaData(MetaDataPage* self, uint flags)
    {
        // Runs del first, then frees the page only when bit 0 of flags is set; the other
        // DeleteMetaData overloads follow the same pattern with their own routine.
        del(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*)self);
        }
        return (void*)self;
    }

    internal static unsafe MetaDataBool* CopyMetaDataBool(MetaDataBool* self, MetaDataBool* other)
    {
        // Copies the MetaDataBase part with cdv before touching the byte at offset 72 and its flag
        // at offset 73.
        cdv((MetaDataBase*)self, (MetaDataBase*)other);
        // When other's flag at 73 is set, only the flag is copied and self's value byte at 72
        // keeps what it held. Otherwise the value byte is copied and the flag is cleared.
        if (*(byte*)((nint)other + 72 + 1) != 0)
        {
            *(sbyte*)((nint)self + 72 + 1) = 1;
        }
        else
        {
            *(byte*)((nint)self + 72) = *(byte*)((nint)other + 72);
            *(sbyte*)((nint)self + 72 + 1) = 0;
        }
        return self;
    }

    internal static unsafe void* DeleteMetaData(MetaDataBool* self, uint flags)
    {
        dbe(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*)self);
        }
        return (void*)self;
    }

    internal static unsafe void* DeleteMetaData(MetaDataDateTime* self, uint flags)
    {
        dbi(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*)self);
        }
        return (void*)self;
    }

    internal static unsafe void* DeleteMetaData(MetaDataDecimal* self, uint flags)
    {
        dbm(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*)self);
        }
        return (void*)self;
    }

    internal static unsafe void* DeleteMetaData(MetaDataDouble* self, uint flags)
    {
        dbq(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*)self);
        }
        return (void*)self;
    }

    internal static unsafe void* DeleteMetaData(MetaDataInt* self, uint flags)
    {
        dbu(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*)self);
        }
        return (void*)self;
    }

    internal static unsafe void* DeleteMetaData(MetaDataShort* self, uint flags)
    {
        dby(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*)self);
        }
        return (void*)self;
    }

    internal static unsafe void* DeleteMetaData(MetaDataString* self, uint flags)
    {
        dcc(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*)self);
        }
        return (void*)self;
    }

    internal static unsafe void* DeleteMetaData(MetaDataUInt* self, uint flags)
    {
        dcg(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*)self);
        }
        return (void*)self;
    }

    internal static unsafe void* DeleteMetaData(MetaDataUShort* self, uint flags)
    {
        dck(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*)self);
        }
        return (void*)self;
    }

    internal static unsafe void* DeleteMetaData(MetaDataUrl* self, uint flags)
    {
        dco(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*)self);
        }
        return (void*)self;
    }

    internal static unsafe MetaDataGroup* CopyMetaDataGroup(MetaDataGroup* self, MetaDataGroup* other)
    {
        // Copies the base part, then the pointer vector at offset 72 through cwm.
        cdv((MetaDataBase*)self, (MetaDataBase*)other);
        cwm((std.la*)((nint)self + 72), (std.la*)((nint)other + 72));
        return self;
    }

    internal static unsafe void* DeleteMetaData(MetaDataGroup* self, uint flags)
    {
        dda(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*)self);
        }
        return (void*)self;
    }

    internal static unsafe void* DeleteMetaData(MetaDataImage* self, uint flags)
    {
        ddz(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*)self);
        }
        return (void*)self;
    }

    internal static unsafe MetaDataPassword* CopyMetaDataPassword(MetaDataPassword* self, MetaDataPassword* other)
    {
        // The whole copy goes through cve on the MetaDataString view; no further fields are copied
        // here.
        cve((MetaDataString*)self, (MetaDataString*)other);
        return self;
    }

    internal static unsafe void* DeleteMetaData(MetaDataPassword* self, uint flags)
    {
        dez(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*)self);
        }
        return (void*)self;
    }

    internal static unsafe MetaXchange* CopyMetaXchange(MetaXchange* self, MetaXchange* other)
    {
        // Copies the MetaDataPage at offset 4 through cuc, then the MetaDataButtons at offset 52.
        cuc((MetaDataPage*)((nint)self + 4), (MetaDataPage*)((nint)other + 4));
        MetaDataButtons* source = (MetaDataButtons*)((nint)other + 52);
        MetaDataButtons* target = (MetaDataButtons*)((nint)self + 52);
        // cfr copies the MetaDataChoice part of the buttons. The two ints at offsets 92 and 96
        // inside the buttons are then copied directly.
        cfr((MetaDataChoice*)target, (MetaDataChoice*)source);
        *(int*)((nint)target + 92) = *(int*)((nint)source + 92);
        *(int*)((nint)target + 96) = *(int*)((nint)source + 96);
        return self;
    }

    internal static unsafe void* DeleteMetaXchange(MetaXchange* self, uint flags)
    {
        // Runs dhs, then frees the object only when bit 0 of flags is set, as in the
        // DeleteMetaData overloads.
        dhs(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*)self);
        }
        return (void*)self;
    }

    /// <summary>
    /// Three zero words stand for start, last and end of storage: an empty vector with no buffer.
    /// TidyMetaDataVector skips freeing when the start is 0.
    /// </summary>
    internal static unsafe std.la* InitMetaDataVector(std.la* self)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        return self;
    }

    /// <summary>
    /// Appends one pointer and handles the case where _Val points at an element of this same
    /// vector.
    /// </summary>
    internal static unsafe void PushBackMetaData(std.la* self, MetaDataBase** _Val)
    {
        // last is read before cxs can run, so the range test uses the state before growth.
        uint last = (uint)(*(int*)((nint)self + 4));
        // Tests the half-open range [start, last), the same test as IsInsideMetaData.
        bool inside = (nuint)_Val < last && (uint)(*(int*)self) <= (nuint)_Val;
        MetaDataBase** source = _Val;
        if (inside)
        {
            // The index is counted in 4-byte slots and taken before cxs, so the source can be
            // found again from the start address read afterwards. A start of 0x2000 and a _Val of
            // 0x200C give index 3.
            nint index = (nint)_Val - *(int*)self >> 2;
            // The vector is full when last equals the end of storage; cxs is then called with 1.
            if ((int)last == *(int*)((nint)self + 8))
            {
                cxs(self, 1u);
            }
            // Rebuilds the source from the start read now: index 3 gives start + 12.
            source = (MetaDataBase**)(index * 4 + *(int*)self);
        }
        else if ((int)last == *(int*)((nint)self + 8))
        {
            cxs(self, 1u);
        }
        // The slot is read from offset 4 after cxs. After the copy, last moves forward by 4 bytes,
        // which is one pointer.
        MetaDataBase** slot = *(MetaDataBase***)((nint)self + 4);
        bool constructed = false;
        try
        {
            if (slot != null)
            {
                *slot = *source;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)slot, (void*)slot);
            }
        }
        *(int*)((nint)self + 4) = *(int*)((nint)self + 4) + 4;
    }

    internal static unsafe void DestroyMetaDataVector(std.la* self)
    {
        // Destruction is TidyMetaDataVector: the buffer is freed and all three words are zeroed.
        TidyMetaDataVector(self);
    }

    /// <summary>
    /// Sets the flag byte at offset 1 to 1; the value byte at offset 0 is left unwritten.
    /// </summary>
    internal static unsafe lb* InitOptional(lb* self, null_type* dummy)
    {
        *(sbyte*)((nint)self + 1) = 1;
        return self;
    }

    /// <summary>
    /// Writes the value at offset 0 and clears the flag at offset 1.
    /// </summary>
    internal static unsafe lb* InitOptional(lb* self, [MarshalAs(UnmanagedType.U1)] bool value)
    {
        *(bool*)self = value;
        *(sbyte*)((nint)self + 1) = 0;
        return self;
    }

    internal static unsafe lb* CopyOptional(lb* self, lb* that)
    {
        // When that's flag is set, only the flag is copied and self's value keeps what it held;
        // otherwise the value is copied and the flag is cleared. Every CopyOptional overload uses
        // this rule, with the flag right after the value at offset 1, 2, 4 or 8.
        if (*(byte*)((nint)that + 1) != 0)
        {
            *(sbyte*)((nint)self + 1) = 1;
        }
        else
        {
            *(byte*)self = *(byte*)that;
            *(sbyte*)((nint)self + 1) = 0;
        }
        return self;
    }

    internal static unsafe lc* InitOptional(lc* self, null_type* dummy)
    {
        *(sbyte*)((nint)self + 4) = 1;
        return self;
    }

    internal static unsafe lc* InitOptional(lc* self, float value)
    {
        *(float*)self = value;
        *(sbyte*)((nint)self + 4) = 0;
        return self;
    }

    internal static unsafe lc* CopyOptional(lc* self, lc* that)
    {
        if (*(byte*)((nint)that + 4) != 0)
        {
            *(sbyte*)((nint)self + 4) = 1;
        }
        else
        {
            *(float*)self = *(float*)that;
            *(sbyte*)((nint)self + 4) = 0;
        }
        return self;
    }

    internal static unsafe ld* InitOptional(ld* self, null_type* dummy)
    {
        *(sbyte*)((nint)self + 8) = 1;
        return self;
    }

    internal static unsafe ld* InitOptional(ld* self, double value)
    {
        *(double*)self = value;
        *(sbyte*)((nint)self + 8) = 0;
        return self;
    }

    internal static unsafe ld* CopyOptional(ld* self, ld* that)
    {
        if (*(byte*)((nint)that + 8) != 0)
        {
            *(sbyte*)((nint)self + 8) = 1;
        }
        else
        {
            *(double*)self = *(double*)that;
            *(sbyte*)((nint)self + 8) = 0;
        }
        return self;
    }

    internal static unsafe le* InitOptional(le* self, null_type* dummy)
    {
        *(sbyte*)((nint)self + 4) = 1;
        return self;
    }

    internal static unsafe le* InitOptional(le* self, int value)
    {
        *(int*)self = value;
        *(sbyte*)((nint)self + 4) = 0;
        return self;
    }

    internal static unsafe le* CopyOptional(le* self, le* that)
    {
        if (*(byte*)((nint)that + 4) != 0)
        {
            *(sbyte*)((nint)self + 4) = 1;
        }
        else
        {
            *(int*)self = *(int*)that;
            *(sbyte*)((nint)self + 4) = 0;
        }
        return self;
    }

    internal static unsafe lf* InitOptional(lf* self, null_type* dummy)
    {
        *(sbyte*)((nint)self + 2) = 1;
        return self;
    }

    internal static unsafe lf* InitOptional(lf* self, short value)
    {
        *(short*)self = value;
        *(sbyte*)((nint)self + 2) = 0;
        return self;
    }

    internal static unsafe lf* CopyOptional(lf* self, lf* that)
    {
        if (*(byte*)((nint)that + 2) != 0)
        {
            *(sbyte*)((nint)self + 2) = 1;
        }
        else
        {
            *(short*)self = *(short*)that;
            *(sbyte*)((nint)self + 2) = 0;
        }
        return self;
    }

    internal static unsafe lg* InitOptional(lg* self, null_type* dummy)
    {
        *(sbyte*)((nint)self + 4) = 1;
        return self;
    }

    internal static unsafe lg* InitOptional(lg* self, uint value)
    {
        *(uint*)self = value;
        *(sbyte*)((nint)self + 4) = 0;
        return self;
    }

    internal static unsafe lg* CopyOptional(lg* self, lg* that)
    {
        // The value is copied through an int pointer, which moves the same four bytes as the uint.
        if (*(byte*)((nint)that + 4) != 0)
        {
            *(sbyte*)((nint)self + 4) = 1;
        }
        else
        {
            *(int*)self = *(int*)that;
            *(sbyte*)((nint)self + 4) = 0;
        }
        return self;
    }

    internal static unsafe lh* InitOptional(lh* self, null_type* dummy)
    {
        *(sbyte*)((nint)self + 2) = 1;
        return self;
    }

    internal static unsafe lh* InitOptional(lh* self, ushort value)
    {
        *(ushort*)self = value;
        *(sbyte*)((nint)self + 2) = 0;
        return self;
    }

    internal static unsafe lh* CopyOptional(lh* self, lh* that)
    {
        if (*(byte*)((nint)that + 2) != 0)
        {
            *(sbyte*)((nint)self + 2) = 1;
        }
        else
        {
            *(ushort*)self = *(ushort*)that;
            *(sbyte*)((nint)self + 2) = 0;
        }
        return self;
    }

    internal static unsafe void ClearItems(li* self)
    {
        // The vector pointer is stored at offset 4 of li. Clearing resets the count through
        // ClearMetaDataVector and keeps the buffer.
        ClearMetaDataVector(*(std.la**)((nint)self + 4));
    }

    internal static unsafe int ItemCount(li* self)
    {
        std.la* items = *(std.la**)((nint)self + 4);
        // (last - start) >> 2 counts 4-byte pointers, so a 0x40-byte gap gives 16 items.
        return *(int*)((nint)items + 4) - *(int*)items >> 2;
    }

    internal static unsafe void AddItem(li* self, MetaDataBase** item)
    {
        // Appends through EmplaceBackMetaData on the vector at offset 4.
        EmplaceBackMetaData(*(std.la**)((nint)self + 4), item);
    }

    internal static unsafe uint MetaDataCapacity(std.la* self)
    {
        // The capacity in pointers is (end of storage - start) >> 2.
        return (uint)(*(int*)((nint)self + 8) - *(int*)self >> 2);
    }

    internal static unsafe std.kz* MetaDataBegin(std.la* self, std.kz* result)
    {
        *(int*)result = *(int*)self;
        return result;
    }

    internal static unsafe std.kz* MetaDataEnd(std.la* self, std.kz* result)
    {
        *(int*)result = *(int*)((nint)self + 4);
        return result;
    }

    internal static unsafe uint MetaDataCount(std.la* self)
    {
        return (uint)(*(int*)((nint)self + 4) - *(int*)self >> 2);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool MetaDataEmpty(std.la* self)
    {
        // The vector is empty when start equals last; this also holds for a vector with no buffer,
        // where both words are 0.
        return *(int*)self == *(int*)((nint)self + 4);
    }

    /// <summary>
    /// Takes the same steps as PushBackMetaData, but the try/finally guard appears only on the
    /// branch where _Val lies inside the vector.
    /// </summary>
    internal static unsafe void EmplaceBackMetaData(std.la* self, MetaDataBase** _Val)
    {
        uint last = (uint)(*(int*)((nint)self + 4));
        bool inside = (nuint)_Val < last && (uint)(*(int*)self) <= (nuint)_Val;
        if (inside)
        {
            // The index is taken before cxs so the source can be rebuilt from the start address
            // read after it.
            nint index = (nint)_Val - *(int*)self >> 2;
            if ((int)last == *(int*)((nint)self + 8))
            {
                cxs(self, 1u);
            }
            MetaDataBase** source = (MetaDataBase**)(index * 4 + *(int*)self);
            MetaDataBase** slot = *(MetaDataBase***)((nint)self + 4);
            bool constructed = false;
            try
            {
                if (slot != null)
                {
                    *slot = *source;
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete((void*)slot, (void*)slot);
                }
            }
            *(int*)((nint)self + 4) = *(int*)((nint)self + 4) + 4;
        }
        else
        {
            if ((int)last == *(int*)((nint)self + 8))
            {
                cxs(self, 1u);
            }
            // In the outside branch, the slot is read after cxs and the value is copied straight
            // from _Val, which does not point into this buffer.
            MetaDataBase** slot = *(MetaDataBase***)((nint)self + 4);
            if (slot != null)
            {
                *slot = *_Val;
            }
            *(int*)((nint)self + 4) = *(int*)((nint)self + 4) + 4;
        }
    }

    internal static unsafe void ClearMetaDataVector(std.la* self)
    {
        // Calls eks on the vector as its base, then sets last back to start. The count becomes 0
        // while the buffer and capacity stay.
        eks((std._Container_base0*)self);
        *(int*)((nint)self + 4) = *(int*)self;
    }

    /// <summary>
    /// The body is empty, so no per-element work is done for the pointer elements.
    /// </summary>
    internal static unsafe void DestroyMetaDataRange(std.la* self, MetaDataBase** _First, MetaDataBase** _Last)
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsInsideMetaData(std.la* self, MetaDataBase** _Ptr)
    {
        // The range is half-open: a pointer equal to last counts as outside.
        return (nuint)_Ptr < (uint)(*(int*)((nint)self + 4)) && (uint)(*(int*)self) <= (nuint)_Ptr;
    }

    internal static unsafe void TidyMetaDataVector(std.la* self)
    {
        // A start of 0 means there is no buffer, and nothing is done. Otherwise the buffer is
        // freed and all three words are zeroed, so a second call does nothing.
        if (*(int*)self != 0)
        {
            eks((std._Container_base0*)self);
            delete(*(void**)self);
            *(int*)self = 0;
            *(int*)((nint)self + 4) = 0;
            *(int*)((nint)self + 8) = 0;
        }
    }

    internal static unsafe void OrphanMetaDataRange(std.la* self, MetaDataBase** first, MetaDataBase** last)
    {
    }

    internal static unsafe std.lj* InitAllocator(std.lj* self)
    {
        return self;
    }

    /// <summary>
    /// The allocator argument is not read; the three words start at zero, as in InitMetaDataVector.
    /// </summary>
    internal static unsafe std.lk* InitVector(std.lk* self, std.lj* allocator)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        return self;
    }

    internal static unsafe void ReleaseVector(std.lk* self, std.ll* allocator)
    {
    }

    internal static unsafe std.ll* SelectVectorAllocator(std.lk* self, std.ll* allocator)
    {
        // Returns the argument and ignores self.
        return allocator;
    }
}
