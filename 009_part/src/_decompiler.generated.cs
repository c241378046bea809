/*
 * Supplies the low-level helpers behind a growable array of MetaDataBase pointers, a keyed node
 * insertion path, several optional-value flags, the cloning of metadata objects, and a visitor
 * that turns metadata into DTO objects. The array keeps three 4-byte slots: first element, one
 * past the last element, and end of storage. Capacity, growth and iterator helpers read those
 * slots and step 4 bytes per element. Allocation helpers hand out raw blocks of count*4 bytes,
 * which the construct and copy helpers fill one pointer at a time or with memmove. The DTO visitor
 * keeps its current result through a GCHandle stored at offset 4 of the visitor, so the root must
 * be initialized before any target is read or replaced.
 */
using Sellaza.Epayment.Ftx.DataContracts;
using std;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1 {
    /// <summary>
    /// Returns the other allocator unchanged; nothing is copied into self.
    /// </summary>
    internal unsafe static ll* SelectAllocatorCopy(ll* self, ll* other) {
        return other;
    }

    /// <summary>
    /// Releases the block with delete; _Count is not used.
    /// </summary>
    internal unsafe static void DeallocateElements(ll* self, MetaDataBase** _Ptr, uint _Count) {
        delete(_Ptr);
    }

    /// <summary>
    /// Subtracts slot 1 (one past the last element) from slot 2 (end of storage) and divides the
    /// byte gap by 4; a 16-byte gap gives 4 free slots.
    /// </summary>
    internal unsafe static uint UnusedCapacity(la* self) {
        return (uint)(((int*)self)[2] - ((int*)self)[1] >> 2);
    }

    /// <summary>
    /// 1073741823 is the largest count whose byte size still fits in 32 bits: 1073741823*4 =
    /// 4294967292.
    /// </summary>
    internal unsafe static uint VectorMaxSize(la* self) {
        return 1073741823u;
    }

    /// <summary>
    /// Capacity is slot 2 minus slot 0, divided by 4; the proposal grows it by half. Example:
    /// capacity 10 gives 15, so a request for 12 yields 15 and a request for 20 yields 20.
    /// </summary>
    internal unsafe static uint CalculateGrowth(la* self, uint _Count) {
        uint capacity = (uint)(((int*)self)[2] - *(int*)self >> 2);
        uint half = capacity >> 1;
        uint grown;
        // The test is written as max - half < capacity so it cannot itself overflow. When growing
        // by half would pass the maximum, grown is 0 and the requested count is used instead.
        if (1073741823u - half < capacity) {
            grown = 0u;
        } else {
            grown = half + capacity;
        }

        uint result;
        // The result is never less than the requested count.
        if (grown >= _Count) {
            result = grown;
        } else {
            result = _Count;
        }

        return result;
    }

    /// <summary>
    /// Same as the ll* overload: delete on the block, count unused.
    /// </summary>
    internal unsafe static void DeallocateElements(lj* self, MetaDataBase** ptr, uint count) {
        delete(ptr);
    }

    /// <summary>
    /// Returns self untouched; there is nothing to set up.
    /// </summary>
    internal unsafe static ll* InitializeAllocator(ll* self) {
        return self;
    }
    
    /// <summary>
    /// Nothing is read from _Right.
    /// </summary>
    internal unsafe static ll* InitializeAllocator(ll* self, lj* _Right) {
        return self;
    }

    /// <summary>
    /// A count of 0 yields null without touching the heap.
    /// </summary>
    internal unsafe static MetaDataBase** AllocateElements(ll* self, uint _Count) {
        if (_Count == 0) {
            return null;
        }

        void* memory;
        // count << 2 is the byte size of count 4-byte pointers; the bound check first keeps that
        // shift from wrapping. Too large a count, or a null from @new, leads to ekj() and then a
        // null return.
        if (1073741823 >= _Count && (memory = @new(_Count << 2)) != null) {
            return (MetaDataBase**)memory;
        }

        ekj();
        return null;
    }

    /// <summary>
    /// Ignores _Al and returns self.
    /// </summary>
    internal unsafe static lj* CopyAllocator(lj* self, lj* _Al) {
        return self;
    }

    /// <summary>
    /// All three slots become 0, so size and capacity both read as 0.
    /// </summary>
    internal unsafe static lp* ClearVectorStorage(lp* self) {
        *(int*)self = 0;
        ((int*)self)[1] = 0;
        ((int*)self)[2] = 0;
        return self;
    }

    /// <summary>
    /// Keeps only the element address; the container pointer is dropped.
    /// </summary>
    internal unsafe static kz* InitializeIterator(kz* self, MetaDataBase** _Parg, _Container_base0* _Pvector) {
        *(int*)self = (int)_Parg;
        return self;
    }

    /// <summary>
    /// Returns other unchanged, as the ll* overload does.
    /// </summary>
    internal unsafe static lj* SelectAllocatorCopy(lj* self, lj* other) {
        return other;
    }

    /// <summary>
    /// Assignment leaves self as it is.
    /// </summary>
    [SpecialName]
    internal unsafe static lj* AssignAllocator(lj* self, lj* other) {
        return self;
    }

    internal unsafe static MetaDataBase** AllocateElements(lj* self, uint _Count) {
        if (_Count == 0) {
            return null;
        }

        void* memory;
        if (1073741823 >= _Count && (memory = @new(_Count << 2)) != null) {
            return (MetaDataBase**)memory;
        }

        ekj();
        return null;
    }

    /// <summary>
    /// All three max-size helpers report the same 1073741823 element cap that AllocateElements
    /// enforces.
    /// </summary>
    internal unsafe static uint AllocatorMaxSize(ll* self) {
        return 1073741823u;
    }

    internal unsafe static uint AllocatorTraitsMaxSize(lj* _Al) {
        return 1073741823u;
    }

    internal unsafe static uint AllocatorMaxSize(lj* self) {
        return 1073741823u;
    }

    /// <summary>
    /// Identity: the pointer passes through unchanged.
    /// </summary>
    internal unsafe static MetaDataBase** MoveElement(MetaDataBase** _Val) {
        return _Val;
    }

    internal unsafe static MetaDataBase** ForwardElement(MetaDataBase** _Arg) {
        return _Arg;
    }

    /// <summary>
    /// A null destination counts as done and writes nothing. Otherwise the 4-byte pointer value is
    /// copied into the slot. The finally block deletes the slot only if that copy did not complete.
    /// </summary>
    internal unsafe static void ConstructElement(ll* self, MetaDataBase** _Ptr, MetaDataBase** value) {
        MetaDataBase** saved = _Ptr;
        bool constructed = false;
        try {
            if (_Ptr == null) {
                constructed = true;
                return;
            }

            *(int*)_Ptr = *(int*)value;
            constructed = true;
        } finally {
            if (!constructed) {
                delete(saved, _Ptr);
            }
        }
    }

    /// <summary>
    /// Always false, so two allocators of this kind never compare as different.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AllocatorsDiffer(ll* _Left, ll* _Right) {
        return false;
    }

    /// <summary>
    /// The byte count is the distance rounded down to whole 4-byte elements, and memmove tolerates
    /// overlapping ranges. The result points one past the last written slot: 3 elements move 12
    /// bytes and return _Dest plus 12 bytes.
    /// </summary>
    internal unsafe static MetaDataBase** CopyElements(MetaDataBase** _First, MetaDataBase** _Last, MetaDataBase** _Dest) {
        uint byteCount = (uint)(int)(((byte*)_Last - (byte*)_First >> 2) * 4);
        memmove(_Dest, _First, byteCount);
        return (MetaDataBase**)(byteCount + (int)_Dest);
    }

    /// <summary>
    /// Same copy as CopyElements, but the end is computed from memmove's return value, which is
    /// _Dest.
    /// </summary>
    internal unsafe static MetaDataBase** MoveElementsInto(la* self, MetaDataBase** _First, MetaDataBase** _Last, MetaDataBase** _Ptr) {
        uint byteCount = (uint)(int)(((byte*)_Last - (byte*)_First >> 2) * 4);
        return (MetaDataBase**)((nint)memmove(_Ptr, _First, byteCount) + (long)(int)byteCount);
    }

    internal unsafe static FtxString* ForwardString(FtxString* _Arg) {
        return _Arg;
    }

    /// <summary>
    /// Stores the string pointer in the first 4 bytes; the string itself is not copied.
    /// </summary>
    internal unsafe static lq* InitializePair(lq* self, FtxString* first) {
        *(int*)self = (int)first;
        return self;
    }

    /// <summary>
    /// czx builds a node from the key and value arguments. crn then receives the position, the
    /// address 16 bytes into that node and the node itself, and fills result, which is returned.
    /// </summary>
    internal unsafe static jv* EmplaceNode(ju* self, jv* result, jr _Where, std.piecewise_construct_t* tag, lq* keyArgs, gv* valueArgs) {
        kf* node = czx((kc*)self, tag, keyArgs, valueArgs);
        crn(self, result, _Where, (jw*)((byte*)node + 16), node);
        return result;
    }

    internal unsafe static MetaDataBase** MoveElementValue(MetaDataBase** _Val) {
        return _Val;
    }

    /// <summary>
    /// Same guarded single-pointer copy as ConstructElement.
    /// </summary>
    internal unsafe static void ConstructElementCopy(ll* self, MetaDataBase** _Ptr, MetaDataBase** value) {
        MetaDataBase** saved = _Ptr;
        bool constructed = false;
        try {
            if (_Ptr == null) {
                constructed = true;
                return;
            }

            *(int*)_Ptr = *(int*)value;
            constructed = true;
        } finally {
            if (!constructed) {
                delete(saved, _Ptr);
            }
        }
    }

    /// <summary>
    /// No try/finally here, only a null check before the 4-byte copy.
    /// </summary>
    internal unsafe static void ConstructElementInPlace(ll* self, MetaDataBase** _Ptr, MetaDataBase** value) {
        if (_Ptr != null) {
            *(int*)_Ptr = *(int*)value;
        }
    }

    /// <summary>
    /// Empty: no per-element step runs when a range of element pointers is discarded.
    /// </summary>
    internal unsafe static void DestroyElements(MetaDataBase** _First, MetaDataBase** _Last, ll* _Al) {
    }

    /// <summary>
    /// Bitwise copy through memmove; returns _Ptr advanced by the bytes moved.
    /// </summary>
    internal unsafe static MetaDataBase** CopyElementsInto(la* self, MetaDataBase** _First, MetaDataBase** _Last, MetaDataBase** _Ptr) {
        uint byteCount = (uint)(int)(((byte*)_Last - (byte*)_First >> 2) * 4);
        return (MetaDataBase**)((nint)memmove(_Ptr, _First, byteCount) + (long)(int)byteCount);
    }

    /// <summary>
    /// hint plays no part in the allocation; the rules match the other AllocateElements overloads.
    /// </summary>
    internal unsafe static MetaDataBase** AllocateElements(uint _Count, MetaDataBase** hint) {
        if (_Count == 0) {
            return null;
        }

        void* memory;
        if (1073741823 >= _Count && (memory = @new(_Count << 2)) != null) {
            return (MetaDataBase**)memory;
        }

        ekj();
        return null;
    }

    /// <summary>
    /// Same guarded copy, reached through the allocator-traits path with _Al unused.
    /// </summary>
    internal unsafe static void ConstructWithTraits(lj* _Al, MetaDataBase** _Ptr, MetaDataBase** value) {
        MetaDataBase** saved = _Ptr;
        bool constructed = false;
        try {
            if (_Ptr == null) {
                constructed = true;
                return;
            }

            *(int*)_Ptr = *(int*)value;
            constructed = true;
        } finally {
            if (!constructed) {
                delete(saved, _Ptr);
            }
        }
    }

    /// <summary>
    /// Always true, matching AllocatorsDiffer returning false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AllocatorsEqual(ll* _Left, ll* _Right) {
        return true;
    }

    /// <summary>
    /// The tag value carries no data; only its type matters, and it selects the overloads taking
    /// _Scalar_ptr_iterator_tag.
    /// </summary>
    internal unsafe static _Scalar_ptr_iterator_tag PointerCategory(MetaDataBase** first, MetaDataBase** last) {
        return default(_Scalar_ptr_iterator_tag);
    }

    /// <summary>
    /// The tag changes nothing: same rounding, memmove and end pointer as the three-argument
    /// CopyElements.
    /// </summary>
    internal unsafe static MetaDataBase** CopyElements(MetaDataBase** _First, MetaDataBase** _Last, MetaDataBase** _Dest, _Scalar_ptr_iterator_tag category) {
        uint byteCount = (uint)(int)(((byte*)_Last - (byte*)_First >> 2) * 4);
        memmove(_Dest, _First, byteCount);
        return (MetaDataBase**)(byteCount + (int)_Dest);
    }

    /// <summary>
    /// Moving and copying behave the same here: pointers are copied bitwise and _Al is not used.
    /// </summary>
    internal unsafe static MetaDataBase** UninitializedMove(MetaDataBase** _First, MetaDataBase** _Last, MetaDataBase** _Dest, ll* _Al) {
        uint byteCount = (uint)(int)(((byte*)_Last - (byte*)_First >> 2) * 4);
        return (MetaDataBase**)((nint)memmove(_Dest, _First, byteCount) + (long)(int)byteCount);
    }

    /// <summary>
    /// Like InitializePair, only the address is stored.
    /// </summary>
    internal unsafe static lq* InitializePairFrom(lq* self, FtxString* _This_arg) {
        *(int*)self = (int)_This_arg;
        return self;
    }

    internal unsafe static lq* ForwardPair(lq* _Arg) {
        return _Arg;
    }

    internal unsafe static MetaDataBase** UnwrapElement(MetaDataBase** _Arg) {
        return _Arg;
    }

    /// <summary>
    /// Same guarded copy as ConstructWithTraits.
    /// </summary>
    internal unsafe static void ConstructWithTraitsCopy(lj* _Al, MetaDataBase** _Ptr, MetaDataBase** value) {
        MetaDataBase** saved = _Ptr;
        bool constructed = false;
        try {
            if (_Ptr == null) {
                constructed = true;
                return;
            }

            *(int*)_Ptr = *(int*)value;
            constructed = true;
        } finally {
            if (!constructed) {
                delete(saved, _Ptr);
            }
        }
    }

    internal unsafe static MetaDataBase** ForwardElementArgument(MetaDataBase** _Arg) {
        return _Arg;
    }

    /// <summary>
    /// Null destination is skipped; otherwise the pointer value is written directly.
    /// </summary>
    internal unsafe static void ConstructWithTraitsInPlace(lj* _Al, MetaDataBase** _Ptr, MetaDataBase** value) {
        if (_Ptr != null) {
            *(int*)_Ptr = *(int*)value;
        }
    }

    /// <summary>
    /// Empty, like the untagged DestroyElements.
    /// </summary>
    internal unsafe static void DestroyElements(MetaDataBase** _First, MetaDataBase** _Last, ll* _Al, _Scalar_ptr_iterator_tag category) {
    }

    /// <summary>
    /// Same memmove copy; the return value is one past the last slot written.
    /// </summary>
    internal unsafe static MetaDataBase** UninitializedCopy(MetaDataBase** _First, MetaDataBase** _Last, MetaDataBase** _Dest, ll* _Al) {
        uint byteCount = (uint)(int)(((byte*)_Last - (byte*)_First >> 2) * 4);
        return (MetaDataBase**)((nint)memmove(_Dest, _First, byteCount) + (long)(int)byteCount);
    }

    /// <summary>
    /// Writes nothing when _Ptr is null.
    /// </summary>
    internal unsafe static void ConstructValueInPlace(lj* self, MetaDataBase** _Ptr, MetaDataBase** _Val) {
        if (_Ptr != null) {
            *(int*)_Ptr = *(int*)_Val;
        }
    }

    internal unsafe static MetaDataBase** UnfancyElement(MetaDataBase** _Src) {
        return _Src;
    }

    /// <summary>
    /// Identical to UninitializedMove; checked and unchecked forms share one body.
    /// </summary>
    internal unsafe static MetaDataBase** UninitializedMoveChecked(MetaDataBase** _First, MetaDataBase** _Last, MetaDataBase** _Dest, ll* _Al) {
        uint byteCount = (uint)(int)(((byte*)_Last - (byte*)_First >> 2) * 4);
        return (MetaDataBase**)((nint)memmove(_Dest, _First, byteCount) + (long)(int)byteCount);
    }

    /// <summary>
    /// Writes the source address into the 4-byte slot at _Dest and returns _Dest.
    /// </summary>
    internal unsafe static MetaDataBase*** StoreElementPointer(MetaDataBase*** _Dest, MetaDataBase** _Src) {
        *(int*)_Dest = (int)_Src;
        return _Dest;
    }

    /// <summary>
    /// Same guarded copy; the delete in finally runs only if the write throws.
    /// </summary>
    internal unsafe static void ConstructValue(lj* self, MetaDataBase** _Ptr, MetaDataBase** value) {
        MetaDataBase** saved = _Ptr;
        bool constructed = false;
        try {
            if (_Ptr == null) {
                constructed = true;
                return;
            }

            *(int*)_Ptr = *(int*)value;
            constructed = true;
        } finally {
            if (!constructed) {
                delete(saved, _Ptr);
            }
        }
    }

    /// <summary>
    /// Always true for this allocator kind as well.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AllocatorsEqual(lj* left, lj* right) {
        return true;
    }

    internal unsafe static MetaDataBase** UninitializedCopyChecked(MetaDataBase** _First, MetaDataBase** _Last, MetaDataBase** _Dest, ll* _Al) {
        uint byteCount = (uint)(int)(((byte*)_Last - (byte*)_First >> 2) * 4);
        return (MetaDataBase**)((nint)memmove(_Dest, _First, byteCount) + (long)(int)byteCount);
    }

    /// <summary>
    /// Stores the string address in the first 4 bytes of the tuple.
    /// </summary>
    internal unsafe static lr* InitializeTuple(lr* self, FtxString* _Arg) {
        *(int*)self = (int)_Arg;
        return self;
    }

    /// <summary>
    /// Forwards to dav, reinterpreting self as kn*.
    /// </summary>
    internal unsafe static void ConstructNode(kh* self, jw* _Ptr, piecewise_construct_t* tag, lq* keyArgs, gv* valueArgs) {
        dav((kn*)self, _Ptr, tag, keyArgs, valueArgs);
    }

    /// <summary>
    /// Same guarded copy as ConstructValue.
    /// </summary>
    internal unsafe static void ConstructValueCopy(lj* self, MetaDataBase** _Ptr, MetaDataBase** value) {
        MetaDataBase** saved = _Ptr;
        bool constructed = false;
        try {
            if (_Ptr == null) {
                constructed = true;
                return;
            }

            *(int*)_Ptr = *(int*)value;
            constructed = true;
        } finally {
            if (!constructed) {
                delete(saved, _Ptr);
            }
        }
    }

    internal unsafe static MetaDataBase** UninitializedMoveUnchecked(MetaDataBase** _First, MetaDataBase** _Last, MetaDataBase** _Dest, ll* _Al) {
        uint byteCount = (uint)(int)(((byte*)_Last - (byte*)_First >> 2) * 4);
        return (MetaDataBase**)((nint)memmove(_Dest, _First, byteCount) + (long)(int)byteCount);
    }

    /// <summary>
    /// Reads back the address stored by InitializeIterator.
    /// </summary>
    internal unsafe static MetaDataBase** IteratorTarget(kz* self) {
        return (MetaDataBase**)*(int*)self;
    }

    internal unsafe static _Scalar_ptr_iterator_tag PointerCategoryOf(MetaDataBase** first, MetaDataBase** last) {
        return default(_Scalar_ptr_iterator_tag);
    }

    /// <summary>
    /// category and allocator are unused; the body is the shared memmove copy.
    /// </summary>
    internal unsafe static MetaDataBase** UninitializedMoveByCategory(MetaDataBase** _First, MetaDataBase** _Last, MetaDataBase** _Dest, ll* allocator, _Scalar_ptr_iterator_tag category) {
        uint byteCount = (uint)(int)(((byte*)_Last - (byte*)_First >> 2) * 4);
        return (MetaDataBase**)((nint)memmove(_Dest, _First, byteCount) + (long)(int)byteCount);
    }

    internal unsafe static MetaDataBase** UninitializedCopyByCategory(MetaDataBase** _First, MetaDataBase** _Last, MetaDataBase** _Dest, ll* allocator, _Scalar_ptr_iterator_tag category) {
        uint byteCount = (uint)(int)(((byte*)_Last - (byte*)_First >> 2) * 4);
        return (MetaDataBase**)((nint)memmove(_Dest, _First, byteCount) + (long)(int)byteCount);
    }

    /// <summary>
    /// Passes every argument straight to dav.
    /// </summary>
    internal unsafe static void ConstructNodeWithTraits(kn* _Al, jw* _Ptr, piecewise_construct_t* tag, lq* keyArgs, gv* valueArgs) {
        dav(_Al, _Ptr, tag, keyArgs, valueArgs);
    }

    /// <summary>
    /// Returns null whatever value is passed.
    /// </summary>
    internal unsafe static MetaDataBase** NullElement(MetaDataBase** value) {
        return null;
    }

    /// <summary>
    /// hint, allocator and category are ignored; the body is the same memmove as the other
    /// uninitialized copies.
    /// </summary>
    internal unsafe static MetaDataBase** UninitializedCopyWithTag(MetaDataBase** _First, MetaDataBase** _Last, MetaDataBase** _Dest, ll* allocator, MetaDataBase** hint, _Scalar_ptr_iterator_tag category) {
        uint byteCount = (uint)(int)(((byte*)_Last - (byte*)_First >> 2) * 4);
        return (MetaDataBase**)((nint)memmove(_Dest, _First, byteCount) + (long)(int)byteCount);
    }

    /// <summary>
    /// Copies only the stored string pointer, so both pairs then refer to the same FtxString.
    /// </summary>
    internal unsafe static lq* AssignPair(lq* self, lq* _Right) {
        *(int*)self = *(int*)_Right;
        return self;
    }

    /// <summary>
    /// Same address, viewed as gv*.
    /// </summary>
    internal unsafe static gv* ReinterpretPair(lq* self) {
        return (gv*)self;
    }

    internal unsafe static FtxString* MoveString(FtxString* _Arg) {
        return _Arg;
    }

    internal unsafe static lq* MovePair(lq* _Arg) {
        return _Arg;
    }

    /// <summary>
    /// Reads back the pointer stored by InitializePair, InitializePairFrom or AssignPair.
    /// </summary>
    internal unsafe static FtxString* PairFirst(lq* _Tuple) {
        return (FtxString*)*(int*)_Tuple;
    }

    /// <summary>
    /// ceq is called first with both objects viewed as MetaDataBase. If the source's byte 73 is
    /// set, the target's byte 73 becomes 1 and its byte 72 is left as it was. Otherwise byte 72 is
    /// copied and byte 73 cleared.
    /// </summary>
    internal unsafe static void CopyBoolTo(MetaDataBool* self, MetaDataBool* tgt) {
        ceq((MetaDataBase*)self, (MetaDataBase*)tgt);
        if (((byte*)self)[73] != 0) {
            ((byte*)tgt)[73] = 1;
        } else {
            ((byte*)tgt)[72] = ((byte*)self)[72];
            ((byte*)tgt)[73] = 0;
        }
    }

    /// <summary>
    /// Allocates 76 bytes and runs cuf on them inside try. If cuf throws, the raw block is deleted
    /// and the exception rethrown. The fields are then copied by CopyBoolTo.
    /// </summary>
    internal unsafe static MetaDataBase* CloneBool(MetaDataBool* self) {
        MetaDataBool* copy;
        MetaDataBool* memory = (MetaDataBool*)@new(76u);
        try {
            if (memory != null) {
                copy = cuf(memory);
            } else {
                copy = null;
            }
        } catch {
            delete(memory);
            throw;
        }

        CopyBoolTo(self, copy);
        return (MetaDataBase*)copy;
    }

    /// <summary>
    /// Same allocate-construct-copy pattern as CloneBool, with a 120-byte block, cuj as the
    /// constructor and dbj for the copy.
    /// </summary>
    internal unsafe static MetaDataBase* CloneDateTime(MetaDataDateTime* self) {
        MetaDataDateTime* copy;
        MetaDataDateTime* memory = (MetaDataDateTime*)@new(120u);
        try {
            if (memory != null) {
                copy = cuj(memory);
            } else {
                copy = null;
            }
        } catch {
            delete(memory);
            throw;
        }

        dbj(self, copy);
        return (MetaDataBase*)copy;
    }

    /// <summary>
    /// 104-byte block, constructed by cun and filled by dbn.
    /// </summary>
    internal unsafe static MetaDataBase* CloneDecimal(MetaDataDecimal* self) {
        MetaDataDecimal* copy;
        MetaDataDecimal* memory = (MetaDataDecimal*)@new(104u);
        try {
            if (memory != null) {
                copy = cun(memory);
            } else {
                copy = null;
            }
        } catch {
            delete(memory);
            throw;
        }

        dbn(self, copy);
        return (MetaDataBase*)copy;
    }

    /// <summary>
    /// 120-byte block, constructed by cur and filled by dbr.
    /// </summary>
    internal unsafe static MetaDataBase* CloneDouble(MetaDataDouble* self) {
        MetaDataDouble* copy;
        MetaDataDouble* memory = (MetaDataDouble*)@new(120u);
        try {
            if (memory != null) {
                copy = cur(memory);
            } else {
                copy = null;
            }
        } catch {
            delete(memory);
            throw;
        }

        dbr(self, copy);
        return (MetaDataBase*)copy;
    }

    /// <summary>
    /// 104-byte block, constructed by cuv and filled by dbv.
    /// </summary>
    internal unsafe static MetaDataBase* CloneInt(MetaDataInt* self) {
        MetaDataInt* copy;
        MetaDataInt* memory = (MetaDataInt*)@new(104u);
        try {
            if (memory != null) {
                copy = cuv(memory);
            } else {
                copy = null;
            }
        } catch {
            delete(memory);
            throw;
        }

        dbv(self, copy);
        return (MetaDataBase*)copy;
    }

    /// <summary>
    /// 96-byte block, constructed by cuz and filled by dbz.
    /// </summary>
    internal unsafe static MetaDataBase* CloneShort(MetaDataShort* self) {
        MetaDataShort* copy;
        MetaDataShort* memory = (MetaDataShort*)@new(96u);
        try {
            if (memory != null) {
                copy = cuz(memory);
            } else {
                copy = null;
            }
        } catch {
            delete(memory);
            throw;
        }

        dbz(self, copy);
        return (MetaDataBase*)copy;
    }

    /// <summary>
    /// 128-byte block, the largest here, constructed by cvd and filled by dcd.
    /// </summary>
    internal unsafe static MetaDataBase* CloneString(MetaDataString* self) {
        MetaDataString* copy;
        MetaDataString* memory = (MetaDataString*)@new(128u);
        try {
            if (memory != null) {
                copy = cvd(memory);
            } else {
                copy = null;
            }
        } catch {
            delete(memory);
            throw;
        }

        dcd(self, copy);
        return (MetaDataBase*)copy;
    }

    /// <summary>
    /// 104-byte block, constructed by cvh and filled by dch.
    /// </summary>
    internal unsafe static MetaDataBase* CloneUInt(MetaDataUInt* self) {
        MetaDataUInt* copy;
        MetaDataUInt* memory = (MetaDataUInt*)@new(104u);
        try {
            if (memory != null) {
                copy = cvh(memory);
            } else {
                copy = null;
            }
        } catch {
            delete(memory);
            throw;
        }

        dch(self, copy);
        return (MetaDataBase*)copy;
    }

    /// <summary>
    /// 96-byte block, constructed by cvl and filled by dcl.
    /// </summary>
    internal unsafe static MetaDataBase* CloneUShort(MetaDataUShort* self) {
        MetaDataUShort* copy;
        MetaDataUShort* memory = (MetaDataUShort*)@new(96u);
        try {
            if (memory != null) {
                copy = cvl(memory);
            } else {
                copy = null;
            }
        } catch {
            delete(memory);
            throw;
        }

        dcl(self, copy);
        return (MetaDataBase*)copy;
    }

    /// <summary>
    /// Sets the flag byte at offset 1 that HasValue(lb*) reads; no other byte is touched.
    /// </summary>
    internal unsafe static lb* SetHasValue(lb* self) {
        nint flagAddress = (nint)self + 1;
        *(byte*)flagAddress = 1;
        return self;
    }

    /// <summary>
    /// Flag at offset 4, paired with HasValue(lc*).
    /// </summary>
    internal unsafe static lc* SetHasValue(lc* self) {
        nint flagAddress = (nint)self + 4;
        *(byte*)flagAddress = 1;
        return self;
    }

    /// <summary>
    /// Flag at offset 8, the largest offset among these types, paired with HasValue(ld*).
    /// </summary>
    internal unsafe static ld* SetHasValue(ld* self) {
        byte* flagAddress = (byte*)self + 8;
        *flagAddress = 1;
        return self;
    }

    internal unsafe static le* SetHasValue(le* self) {
        nint flagAddress = (nint)self + 4;
        *(byte*)flagAddress = 1;
        return self;
    }

    /// <summary>
    /// Flag at offset 2, paired with HasValue(lf*).
    /// </summary>
    internal unsafe static lf* SetHasValue(lf* self) {
        nint flagAddress = (nint)self + 2;
        *(byte*)flagAddress = 1;
        return self;
    }

    internal unsafe static lg* SetHasValue(lg* self) {
        nint flagAddress = (nint)self + 4;
        *(byte*)flagAddress = 1;
        return self;
    }

    internal unsafe static lh* SetHasValue(lh* self) {
        nint flagAddress = (nint)self + 2;
        *(byte*)flagAddress = 1;
        return self;
    }

    /// <summary>
    /// Copies slot 0, the first element, into the iterator.
    /// </summary>
    internal unsafe static lu* VectorBegin(la* self, lu* result) {
        *(int*)result = *(int*)self;
        return result;
    }

    /// <summary>
    /// Copies slot 1, one past the last element; for an empty array begin and end hold the same
    /// address.
    /// </summary>
    internal unsafe static lu* VectorEnd(la* self, lu* result) {
        *(int*)result = ((int*)self)[1];
        return result;
    }

    /// <summary>
    /// A default iterator holds the null address.
    /// </summary>
    internal unsafe static lu* InitializeIterator(lu* self) {
        *(int*)self = 0;
        return self;
    }

    internal unsafe static MetaDataBase** IteratorDereference(lu* self) {
        return (MetaDataBase**)*(int*)self;
    }

    /// <summary>
    /// Adds 4 bytes, moving to the next element pointer.
    /// </summary>
    internal unsafe static lu* AdvanceIterator(lu* self) {
        *(int*)self += 4;
        return self;
    }

    /// <summary>
    /// Compares the stored addresses only.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IteratorsDiffer(kz* self, kz* _Right) {
        return *(int*)self != *(int*)_Right;
    }

    internal unsafe static lu* InitializeIterator(lu* self, MetaDataBase** _Parg, _Container_base0* _Pvector) {
        *(int*)self = (int)_Parg;
        return self;
    }

    internal unsafe static kz* InitializeIterator(kz* self) {
        *(int*)self = 0;
        return self;
    }

    internal unsafe static MetaDataBase** IteratorDereference(kz* self) {
        return (MetaDataBase**)*(int*)self;
    }

    internal unsafe static kz* AdvanceIterator(kz* self) {
        *(int*)self += 4;
        return self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IteratorsEqual(kz* self, kz* _Right) {
        return *(int*)self == *(int*)_Right;
    }

    /// <summary>
    /// Empty: no check is made that both iterators belong to the same array.
    /// </summary>
    internal unsafe static void VerifyIteratorPair(kz* self, kz* other) {
    }

    /// <summary>
    /// The new DTO is placed in the root at offset 4 first, then dfr fills whatever the root now
    /// holds.
    /// </summary>
    internal unsafe static void VisitBase(MetaDataToDTO* self, MetaDataBase* element) {
        MetaDataBaseDTO dto = new MetaDataBaseDTO();
        byte* holder = (byte*)self + 4;
        ReplaceAutoRootTarget((msclr.lv*)holder, dto);
        dfr(self, element, RootTarget((lw*)holder));
    }

    /// <summary>
    /// Here dfw fills the DTO before it becomes the root's target, the reverse of VisitBase.
    /// </summary>
    internal unsafe static void VisitChoice(MetaDataToDTO* self, MetaDataChoice* element) {
        MetaDataChoiceDTO dto = new MetaDataChoiceDTO();
        dfw(self, element, dto);
        ReplaceAutoRootTarget((msclr.lv*)((byte*)self + 4), (MetaDataBaseDTO)dto);
    }

    /// <summary>
    /// dga fills the fields seen through the MetaDataFile and MetaDataFileDTO views; the download
    /// DTO then replaces the root's target.
    /// </summary>
    internal unsafe static void VisitFile(MetaDataToDTO* self, MetaDataFileDownload* element) {
        MetaDataFileDownloadDTO dto = new MetaDataFileDownloadDTO();
        dga(self, (MetaDataFile*)element, (MetaDataFileDTO)dto);
        ReplaceAutoRootTarget((msclr.lv*)((byte*)self + 4), (MetaDataBaseDTO)dto);
    }

    /// <summary>
    /// Same as the download overload, with an upload element and DTO.
    /// </summary>
    internal unsafe static void VisitFile(MetaDataToDTO* self, MetaDataFileUpload* element) {
        MetaDataFileUploadDTO dto = new MetaDataFileUploadDTO();
        dga(self, (MetaDataFile*)element, (MetaDataFileDTO)dto);
        ReplaceAutoRootTarget((msclr.lv*)((byte*)self + 4), dto);
    }

    /// <summary>
    /// After dfr fills the base fields, ImageFile comes from bix applied to the GUID stored 72
    /// bytes into the element.
    /// </summary>
    internal unsafe static void VisitImage(MetaDataToDTO* self, MetaDataImage* element) {
        MetaDataImageDTO dto = new MetaDataImageDTO();
        dfr(self, (MetaDataBase*)element, (MetaDataBaseDTO)dto);
        dto.ImageFile = bix((_GUID*)((byte*)element + 72));
        ReplaceAutoRootTarget((msclr.lv*)((byte*)self + 4), dto);
    }

    /// <summary>
    /// Allocates a normal GCHandle for the DTO and stores it as a 32-bit value in the first slot;
    /// every other root helper reads that slot.
    /// </summary>
    internal unsafe static msclr.lv* InitializeAutoRoot(msclr.lv* self, MetaDataBaseDTO _ptr) {
        IntPtr handle = (IntPtr)GCHandle.Alloc(_ptr);
        *(int*)self = (int)handle.ToPointer();
        return self;
    }

    /// <summary>
    /// Same as ResetAutoRoot: both route to ReplaceAutoRootTarget.
    /// </summary>
    internal unsafe static msclr.lv* AssignAutoRoot(msclr.lv* self, MetaDataBaseDTO _right) {
        ReplaceAutoRootTarget(self, _right);
        return self;
    }

    internal unsafe static MetaDataBaseDTO AutoRootTarget(msclr.lv* self) {
        return RootTarget((lw*)self);
    }

    /// <summary>
    /// Reads the byte at offset 1 that SetHasValue(lb*) writes; any nonzero value counts as set.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool HasValue(lb* self) {
        return (((byte*)self)[1] != 0) ? true : false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool HasValue(lc* self) {
        return (((byte*)self)[4] != 0) ? true : false;
    }

    /// <summary>
    /// Reads offset 8, matching SetHasValue(ld*).
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool HasValue(ld* self) {
        return (((byte*)self)[8] != 0) ? true : false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool HasValue(le* self) {
        return (((byte*)self)[4] != 0) ? true : false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool HasValue(lf* self) {
        return (((byte*)self)[2] != 0) ? true : false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool HasValue(lg* self) {
        return (((byte*)self)[4] != 0) ? true : false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool HasValue(lh* self) {
        return (((byte*)self)[2] != 0) ? true : false;
    }

    internal unsafe static msclr.lv* ResetAutoRoot(msclr.lv* self, MetaDataBaseDTO _right) {
        ReplaceAutoRootTarget(self, _right);
        return self;
    }

    /// <summary>
    /// True when the handle's target is non-null; a live handle whose target is null counts as
    /// unset.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AutoRootIsSet(msclr.lv* self) {
        return (((object)RootTarget((lw*)self) != null) ? 1 : 0) != 0;
    }

    /// <summary>
    /// Same handle allocation as InitializeAutoRoot, on the lw* view.
    /// </summary>
    internal unsafe static lw* InitializeRoot(lw* self, MetaDataBaseDTO t) {
        IntPtr handle = (IntPtr)GCHandle.Alloc(t);
        *(int*)self = (int)handle.ToPointer();
        return self;
    }

    /// <summary>
    /// Frees the handle and zeroes the slot. After that, RootTarget and SetRootTarget cannot be
    /// used on this slot until it is initialized again.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void FreeRoot(lw* self) {
        IntPtr address = new IntPtr(*(int*)self);
        GCHandle handle = (GCHandle)address;
        handle.Free();
        *(int*)self = 0;
    }

    /// <summary>
    /// Turns the stored 32-bit value back into a GCHandle and returns its target cast to
    /// MetaDataBaseDTO.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static MetaDataBaseDTO RootTarget(lw* self) {
        IntPtr address = new IntPtr(*(int*)self);
        GCHandle handle = (GCHandle)address;
        return (MetaDataBaseDTO)handle.Target;
    }

    /// <summary>
    /// Does nothing when the new object is already the target, so reassigning the same DTO never
    /// disposes it. Otherwise a non-null current target that implements IDisposable is disposed
    /// first. The same handle is then pointed at the new object.
    /// </summary>
    internal unsafe static void ReplaceAutoRootTarget(msclr.lv* self, MetaDataBaseDTO _new_ptr) {
        if ((object)RootTarget((lw*)self) != (object)_new_ptr) {
            if (((object)RootTarget((lw*)self) == null) ? false : true) {
                IDisposable disposable = (object)RootTarget((lw*)self) as IDisposable;
                if (disposable != null) {
                    disposable.Dispose();
                }
            }

            SetRootTarget((lw*)self, _new_ptr);
        }
    }

    /// <summary>
    /// Changes the target of the existing handle in place rather than allocating a new handle.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static lw* SetRootTarget(lw* self, MetaDataBaseDTO t) {
        IntPtr address = new IntPtr(*(int*)self);
        GCHandle handle = (GCHandle)address;
        handle.Target = t;
        return self;
    }

    /// <summary>
    /// Returns 1 only when all 16 bytes match, else 0. If rguid1's first byte is smaller, the
    /// result is 0 at once. The loop runs while the current pair is equal, counting down from 16; a
    /// differing pair ends it with 0. Example: GUIDs that differ only in byte 5 stop there and
    /// return 0, while identical GUIDs reach remaining == 1 and return 1.
    /// </summary>
    internal unsafe static int IsEqualGUID(_GUID* rguid1, _GUID* rguid2) {
        uint remaining = 16u;
        byte* current = (byte*)rguid2;
        byte left = *(byte*)rguid1;
        byte right = *(byte*)rguid2;
        if (left >= right) {
            // offset lets a single pointer walk rguid2 while the matching rguid1 byte is read at
            // current + offset.
            int offset = (int)((byte*)rguid1 - (byte*)rguid2);
            while (left <= right) {
                if (remaining == 1) {
                    return 1;
                }

                remaining--;
                current++;
                left = *(current + offset);
                right = *current;
                if (left < right) {
                    break;
                }
            }
        }

        return 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool GuidsEqual(_GUID* guidOne, _GUID* guidOther) {
        // Converts IsEqualGUID's 1 or 0 into a bool.
        return (byte)(((IsEqualGUID(guidOne, guidOther) != 0) ? true : false) ? 1 : 0) != 0;
    }
}
