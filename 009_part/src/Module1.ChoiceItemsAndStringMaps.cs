/*
 * Manages two kinds of containers through raw 32-bit offsets: growable arrays of
 * MetaDataChoice.Item pointers and of 16-byte FtxString values, and a linked node tree keyed by
 * FtxString. Each array is three words: begin, end of used elements and end of capacity. Sizes
 * come from byte differences shifted right by 2 for pointers and by 4 for strings. List and map
 * wrappers keep their container pointer at offset 4 and pass Clear, Count, Add and Get through to
 * it. Tree nodes carry links at offsets 0, 4 and 8, a flag byte at 13 and the value at 16. The
 * file also clones MetaDataChoice objects, creates items, and tears down or copies MetaDataFile
 * objects.
 */
using System.Runtime.InteropServices;
using System.Security;

internal unsafe partial class Module1
{
    /// <summary>
    /// The element count is the byte distance from begin (offset 0) to end (offset 4) divided by 4,
    /// the size of one item pointer. For example, begin 0x1000 and end 0x100C give 3.
    /// </summary>
    internal static unsafe uint ItemVectorSize(std.jg* vector)
    {
        return (uint)((*(int*)((byte*)vector + 4) - *(int*)vector) >> 2);
    }

    /// <summary>
    /// The vector is empty exactly when the begin and end words hold the same address. This
    /// includes a vector that was never allocated, where both words are 0.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ItemVectorIsEmpty(std.jg* vector)
    {
        return *(int*)vector == *(int*)((byte*)vector + 4);
    }

    /// <summary>
    /// Item pointers have no destructor, so there is nothing to run over the range.
    /// </summary>
    internal static unsafe void DestroyItems(std.jg* vector, MetaDataChoice.Item** first, MetaDataChoice.Item** last)
    {
    }

    /// <summary>
    /// Frees the buffer only when begin is non-null. After eks and delete, all three words are
    /// zeroed, so the vector reads as empty and a second call does nothing.
    /// </summary>
    internal static unsafe void TidyItemVector(std.jg* vector)
    {
        int* fields = (int*)vector;
        if (fields[0] != 0)
        {
            eks((std._Container_base0*)vector);
            delete(*(void**)vector);
            fields[0] = 0;
            fields[1] = 0;
            fields[2] = 0;
        }
    }

    /// <summary>
    /// Sets all three words to 0, the same empty state as ConstructItemVector. The allocator
    /// argument is not consulted.
    /// </summary>
    internal static unsafe std.ji* ConstructItemVectorValue(std.ji* value, std.jj* allocator)
    {
        int* fields = (int*)value;
        fields[0] = 0;
        fields[1] = 0;
        fields[2] = 0;
        return value;
    }

    internal static unsafe void AssignItemVectorAllocator(std.ji* value, std.jk* allocator)
    {
    }

    internal static unsafe std.jk* GetItemVectorAllocator(std.ji* value, std.jk* allocator)
    {
        return allocator;
    }

    /// <summary>
    /// A copy takes the source allocator. Like the other allocator helpers here, this only passes a
    /// pointer through.
    /// </summary>
    internal static unsafe std.jk* SelectItemAllocatorOnCopy(std.jk* allocator, std.jk* source)
    {
        return source;
    }

    /// <summary>
    /// The count is not needed to free the block; the whole buffer goes back through delete.
    /// </summary>
    internal static unsafe void DeallocateItems(std.jk* allocator, MetaDataChoice.Item** pointer, uint count)
    {
        delete((void*)pointer);
    }

    /// <summary>
    /// An item iterator is a single pointer word, and the owner is not recorded.
    /// </summary>
    internal static unsafe std.jh* ConstructItemIterator(std.jh* iterator, MetaDataChoice.Item** pointer, std._Container_base0* owner)
    {
        *(MetaDataChoice.Item***)iterator = pointer;
        return iterator;
    }

    /// <summary>
    /// A default const iterator holds a null pointer, so it compares equal only to another null
    /// iterator.
    /// </summary>
    internal static unsafe std.jf* ConstructItemConstIterator(std.jf* iterator)
    {
        *(int*)iterator = 0;
        return iterator;
    }

    internal static unsafe MetaDataChoice.Item** DereferenceItemConstIterator(std.jf* iterator)
    {
        return *(MetaDataChoice.Item***)iterator;
    }

    /// <summary>
    /// Advancing moves the stored address by 4 bytes, which is one Item pointer.
    /// </summary>
    internal static unsafe std.jf* IncrementItemConstIterator(std.jf* iterator)
    {
        *(int*)iterator = *(int*)iterator + 4;
        return iterator;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ItemConstIteratorsEqual(std.jf* iterator, std.jf* other)
    {
        return *(int*)iterator == *(int*)other;
    }

    /// <summary>
    /// 1073741823 is the largest count whose byte size still fits in 32 bits: 1073741823 * 4 =
    /// 4294967292.
    /// </summary>
    internal static unsafe uint ItemVectorMaxSize(std.jg* vector)
    {
        return 1073741823u;
    }

    internal static unsafe void WrappedDeallocateItems(std.jj* allocator, MetaDataChoice.Item** pointer, uint count)
    {
        delete((void*)pointer);
    }

    internal static unsafe std.jk* ConstructItemAllocator(std.jk* allocator)
    {
        return allocator;
    }

    internal static unsafe std.jk* ConstructItemAllocator(std.jk* allocator, std.jj* other)
    {
        return allocator;
    }

    internal static unsafe MetaDataChoice.Item** AllocateItems(std.jk* allocator, uint count)
    {
        void* memory = null;
        if (count != 0u)
        {
            if (count > 1073741823u)
            {
                ekj();
                return null;
            }
            memory = @new(count << 2);
            if (memory == null)
            {
                ekj();
                return null;
            }
        }
        return (MetaDataChoice.Item**)memory;
    }

    internal static unsafe std.jj* CopyWrappedItemAllocator(std.jj* allocator, std.jj* other)
    {
        return allocator;
    }

    /// <summary>
    /// Uses the same all-zero three-word layout as an empty vector, so size and capacity both
    /// compute to 0.
    /// </summary>
    internal static unsafe std.jo* ConstructEmptyVectorStorage(std.jo* storage)
    {
        int* fields = (int*)storage;
        fields[0] = 0;
        fields[1] = 0;
        fields[2] = 0;
        return storage;
    }

    internal static unsafe std.jf* ConstructItemConstIterator(std.jf* iterator, MetaDataChoice.Item** pointer, std._Container_base0* owner)
    {
        *(MetaDataChoice.Item***)iterator = pointer;
        return iterator;
    }

    internal static unsafe void CheckItemIteratorCompatibility(std.jf* iterator, std.jf* other)
    {
    }

    internal static unsafe std.jj* SelectWrappedItemAllocatorOnCopy(std.jj* allocator, std.jj* source)
    {
        return source;
    }

    internal static unsafe std.jj* ConstructWrappedItemAllocator(std.jj* allocator)
    {
        return allocator;
    }

    internal static unsafe std.jj* ConstructWrappedItemAllocator(std.jj* allocator, std.jj* other)
    {
        return allocator;
    }

    /// <summary>
    /// Follows the same limits and byte computation as AllocateItems, reached through the wrapped
    /// allocator type.
    /// </summary>
    internal static unsafe MetaDataChoice.Item** WrappedAllocateItems(std.jj* allocator, uint count)
    {
        void* memory = null;
        if (count != 0u)
        {
            if (count > 1073741823u)
            {
                ekj();
                return null;
            }
            memory = @new(count << 2);
            if (memory == null)
            {
                ekj();
                return null;
            }
        }
        return (MetaDataChoice.Item**)memory;
    }

    internal static unsafe uint ItemAllocatorMaxSize(std.jk* allocator)
    {
        return 1073741823u;
    }

    internal static unsafe uint WrappedItemAllocatorMaxSizeOf(std.jj* allocator)
    {
        return 1073741823u;
    }

    internal static unsafe uint WrappedItemAllocatorMaxSize(std.jj* allocator)
    {
        return 1073741823u;
    }

    /// <summary>
    /// Always returns false, matching ItemAllocatorsEqual. Any two item allocators are treated as
    /// interchangeable.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ItemAllocatorsDiffer(std.jk* left, std.jk* right)
    {
        return false;
    }

    /// <summary>
    /// memmove allows source and destination to overlap, so a range can shift within one buffer.
    /// The result points just past the last copied pointer: 3 pointers move 12 bytes and return
    /// destination plus 12 bytes.
    /// </summary>
    internal static unsafe MetaDataChoice.Item** MoveItems(MetaDataChoice.Item** first, MetaDataChoice.Item** last, MetaDataChoice.Item** destination)
    {
        uint byteCount = (uint)((last - first) * 4);
        memmove(destination, first, byteCount);
        return (MetaDataChoice.Item**)((byte*)destination + byteCount);
    }

    /// <summary>
    /// Performs the same byte move, but builds the end pointer from memmove's returned destination.
    /// </summary>
    internal static unsafe MetaDataChoice.Item** MoveItemsToVectorStorage(std.jg* vector, MetaDataChoice.Item** first, MetaDataChoice.Item** last, MetaDataChoice.Item** destination)
    {
        uint byteCount = (uint)((last - first) * 4);
        return (MetaDataChoice.Item**)((byte*)memmove(destination, first, byteCount) + byteCount);
    }

    internal static unsafe void DestroyItemRange(MetaDataChoice.Item** first, MetaDataChoice.Item** last, std.jk* allocator)
    {
    }

    /// <summary>
    /// Follows the same size rules as AllocateItems; only the count decides the size.
    /// </summary>
    internal static unsafe MetaDataChoice.Item** AllocateItemBuffer(uint count, MetaDataChoice.Item** hint)
    {
        void* memory = null;
        if (count != 0u)
        {
            if (count > 1073741823u)
            {
                ekj();
                return null;
            }
            memory = @new(count << 2);
            if (memory == null)
            {
                ekj();
                return null;
            }
        }
        return (MetaDataChoice.Item**)memory;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ItemAllocatorsEqual(std.jk* left, std.jk* right)
    {
        return true;
    }

    /// <summary>
    /// The empty tag value only selects the scalar-pointer overload of MoveItems below.
    /// </summary>
    internal static unsafe std._Scalar_ptr_iterator_tag GetItemPointerCategory(MetaDataChoice.Item** first, MetaDataChoice.Item** destination)
    {
        return default(std._Scalar_ptr_iterator_tag);
    }

    internal static unsafe MetaDataChoice.Item** MoveItems(MetaDataChoice.Item** first, MetaDataChoice.Item** last, MetaDataChoice.Item** destination, std._Scalar_ptr_iterator_tag category)
    {
        uint byteCount = (uint)((last - first) * 4);
        memmove(destination, first, byteCount);
        return (MetaDataChoice.Item**)((byte*)destination + byteCount);
    }

    /// <summary>
    /// Item pointers need no constructor, so filling uninitialized slots is the same raw byte copy
    /// as an ordinary move.
    /// </summary>
    internal static unsafe MetaDataChoice.Item** UninitializedMoveItems(MetaDataChoice.Item** first, MetaDataChoice.Item** last, MetaDataChoice.Item** destination, std.jk* allocator)
    {
        uint byteCount = (uint)((last - first) * 4);
        return (MetaDataChoice.Item**)((byte*)memmove(destination, first, byteCount) + byteCount);
    }

    internal static unsafe void DestroyItemRange(MetaDataChoice.Item** first, MetaDataChoice.Item** last, std.jk* allocator, std._Scalar_ptr_iterator_tag category)
    {
    }

    internal static unsafe MetaDataChoice.Item** UnwrapItemSource(MetaDataChoice.Item** source)
    {
        return source;
    }

    internal static unsafe MetaDataChoice.Item** UninitializedCopyItems(MetaDataChoice.Item** first, MetaDataChoice.Item** last, MetaDataChoice.Item** destination, std.jk* allocator)
    {
        uint byteCount = (uint)((last - first) * 4);
        return (MetaDataChoice.Item**)((byte*)memmove(destination, first, byteCount) + byteCount);
    }

    /// <summary>
    /// Stores source into destination and returns destination so the call can be chained.
    /// </summary>
    internal static unsafe MetaDataChoice.Item*** StoreItemPointer(MetaDataChoice.Item*** destination, MetaDataChoice.Item** source)
    {
        *destination = source;
        return destination;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool WrappedItemAllocatorsEqual(std.jj* left, std.jj* right)
    {
        return true;
    }

    internal static unsafe MetaDataChoice.Item** UncheckedUninitializedMoveItems(MetaDataChoice.Item** first, MetaDataChoice.Item** last, MetaDataChoice.Item** destination, std.jk* allocator)
    {
        uint byteCount = (uint)((last - first) * 4);
        return (MetaDataChoice.Item**)((byte*)memmove(destination, first, byteCount) + byteCount);
    }

    internal static unsafe MetaDataChoice.Item** UnwrapItemConstIterator(std.jf* iterator)
    {
        return *(MetaDataChoice.Item***)iterator;
    }

    internal static unsafe std._Scalar_ptr_iterator_tag GetItemMoveCategory(MetaDataChoice.Item** first, MetaDataChoice.Item** destination)
    {
        return default(std._Scalar_ptr_iterator_tag);
    }

    internal static unsafe MetaDataChoice.Item** UncheckedMoveItems(MetaDataChoice.Item** first, MetaDataChoice.Item** last, MetaDataChoice.Item** destination, std.jk* allocator, std._Scalar_ptr_iterator_tag category)
    {
        uint byteCount = (uint)((last - first) * 4);
        return (MetaDataChoice.Item**)((byte*)memmove(destination, first, byteCount) + byteCount);
    }

    internal static unsafe MetaDataChoice.Item** UncheckedCopyItems(MetaDataChoice.Item** first, MetaDataChoice.Item** last, MetaDataChoice.Item** destination, std.jk* allocator, std._Scalar_ptr_iterator_tag category)
    {
        uint byteCount = (uint)((last - first) * 4);
        return (MetaDataChoice.Item**)((byte*)memmove(destination, first, byteCount) + byteCount);
    }

    internal static unsafe MetaDataBase* CloneMetaDataChoice(MetaDataChoice* source)
    {
        MetaDataChoice* memory = (MetaDataChoice*)@new(92u);
        MetaDataChoice* clone;
        bool constructed = false;
        try
        {
            if (memory != null)
            {
                clone = cfq(memory);
            }
            else
            {
                clone = null;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)memory);
            }
        }
        civ(source, clone);
        return (MetaDataBase*)clone;
    }

    internal static unsafe MetaDataChoice.Item* NewMetaDataChoiceItem(MetaDataChoice* choice)
    {
        MetaDataChoice.Item* memory = (MetaDataChoice.Item*)@new(36u);
        MetaDataChoice.Item* item;
        bool constructed = false;
        try
        {
            if (memory != null)
            {
                axd((FtxString*)((byte*)memory + 16));
                item = memory;
            }
            else
            {
                item = null;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)memory);
            }
        }
        return item;
    }

    /// <summary>
    /// Zeroes all three words, so size and capacity both read as 0 until the first push.
    /// </summary>
    internal static unsafe std.jg* ConstructItemVector(std.jg* vector)
    {
        int* fields = (int*)vector;
        fields[0] = 0;
        fields[1] = 0;
        fields[2] = 0;
        return vector;
    }

    /// <summary>
    /// Appends one pointer at end. When end equals capacity end, cjo is called with 1 first. The
    /// value is first tested against [begin, end), because it may point into this vector's own
    /// storage.
    /// </summary>
    internal static unsafe void PushBackItem(std.jg* vector, MetaDataChoice.Item** value)
    {
        int* fields = (int*)vector;
        uint last = (uint)fields[1];
        bool inside = (uint)value < last && (uint)fields[0] <= (uint)value;
        if (inside)
        {
            // Records an inner value by index rather than by address. For example, a value at
            // begin + 8 gives index 2.
            int index = ((int)value - fields[0]) >> 2;
            if ((int)last == fields[2])
            {
                cjo(vector, 1u);
            }
            // Reads begin again after cjo, so the copy comes from the element's current location.
            MetaDataChoice.Item** source = (MetaDataChoice.Item**)(index * 4 + fields[0]);
            MetaDataChoice.Item** slot = (MetaDataChoice.Item**)fields[1];
            bool stored = false;
            try
            {
                // A null slot is skipped, but end still advances by 4 bytes afterwards.
                if (slot != null)
                {
                    *(int*)slot = *(int*)source;
                }
                stored = true;
            }
            finally
            {
                // This branch is reached only when the store threw. The slot goes to the
                // two-argument delete before the exception continues.
                if (!stored)
                {
                    delete((void*)slot, (void*)slot);
                }
            }
            fields[1] = fields[1] + 4;
        }
        else
        {
            // The value lies outside this vector, so its own address is read directly after cjo.
            if ((int)last == fields[2])
            {
                cjo(vector, 1u);
            }
            MetaDataChoice.Item** slot = (MetaDataChoice.Item**)fields[1];
            if (slot != null)
            {
                *(int*)slot = *(int*)value;
            }
            fields[1] = fields[1] + 4;
        }
    }

    internal static unsafe void ItemListClear(jp* list)
    {
        // List wrappers keep their vector pointer at offset 4.
        cgl(*(std.jg**)((byte*)list + 4));
    }

    internal static unsafe int ItemListCount(jp* list)
    {
        std.jg* items = *(std.jg**)((byte*)list + 4);
        // Uses the same byte-difference count as ItemVectorSize, returned as a signed int.
        return (*(int*)((byte*)items + 4) - *(int*)items) >> 2;
    }

    internal static unsafe void ItemListAdd(jp* list, MetaDataChoice.Item** item)
    {
        PushBackItem(*(std.jg**)((byte*)list + 4), item);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ItemVectorContains(std.jg* vector, MetaDataChoice.Item** pointer)
    {
        // The test is half-open, so an address equal to end counts as outside. Unsigned comparison
        // keeps addresses in the upper half of the range ordered correctly.
        return (uint)pointer < (uint)(*(int*)((byte*)vector + 4)) && (uint)(*(int*)vector) <= (uint)pointer;
    }

    internal static unsafe void OrphanItemRange(std.jg* vector, MetaDataChoice.Item** first, MetaDataChoice.Item** last)
    {
    }

    internal static unsafe uint ItemVectorUnusedCapacity(std.jg* vector)
    {
        // Unused capacity is the gap, in pointers, between capacity end (offset 8) and end (offset
        // 4). A result of 0 means PushBackItem will call cjo before storing.
        return (uint)((*(int*)((byte*)vector + 8) - *(int*)((byte*)vector + 4)) >> 2);
    }

    /// <summary>
    /// The new capacity is the current capacity plus half of it, but never less than the requested
    /// count. Capacity 10 with count 11 gives 15; capacity 10 with count 20 gives 20.
    /// </summary>
    internal static unsafe uint CalculateItemVectorGrowth(std.jg* vector, uint count)
    {
        uint capacity = (uint)((*(int*)((byte*)vector + 8) - *(int*)vector) >> 2);
        uint half = capacity >> 1;
        uint grown;
        // Compares against max minus half instead of adding first, so the sum cannot overflow. If
        // growing by half would pass 1073741823, the candidate becomes 0 and the requested count
        // is returned.
        if (1073741823u - half < capacity)
        {
            grown = 0u;
        }
        else
        {
            grown = half + capacity;
        }
        return grown >= count ? grown : count;
    }

    internal static unsafe MetaDataChoice.Item** MoveItemValue(MetaDataChoice.Item** value)
    {
        return value;
    }

    /// <summary>
    /// Copies one pointer into an uninitialized slot, skipping a null slot. The finally block
    /// passes the slot to the two-argument delete only if the store threw.
    /// </summary>
    internal static unsafe void ConstructItemAt(std.jk* allocator, MetaDataChoice.Item** pointer, MetaDataChoice.Item** value)
    {
        MetaDataChoice.Item** place = pointer;
        bool stored = false;
        try
        {
            if (pointer != null)
            {
                *(int*)pointer = *(int*)value;
            }
            stored = true;
        }
        finally
        {
            if (!stored)
            {
                delete((void*)place, (void*)pointer);
            }
        }
    }

    /// <summary>
    /// Performs the same single-pointer store as ConstructItemAt, without any exception handling.
    /// </summary>
    internal static unsafe void ConstructItemCopyAt(std.jk* allocator, MetaDataChoice.Item** pointer, MetaDataChoice.Item** value)
    {
        if (pointer != null)
        {
            *(int*)pointer = *(int*)value;
        }
    }

    internal static unsafe MetaDataChoice.Item** CopyItemsToVectorStorage(std.jg* vector, MetaDataChoice.Item** first, MetaDataChoice.Item** last, MetaDataChoice.Item** destination)
    {
        uint byteCount = (uint)((last - first) * 4);
        return (MetaDataChoice.Item**)((byte*)memmove(destination, first, byteCount) + byteCount);
    }

    internal static unsafe MetaDataChoice.Item** ForwardItemArgument(MetaDataChoice.Item** argument)
    {
        return argument;
    }

    /// <summary>
    /// Repeats ConstructItemAt, reached through the wrapped allocator type.
    /// </summary>
    internal static unsafe void TraitsConstructItemAt(std.jj* allocator, MetaDataChoice.Item** pointer, MetaDataChoice.Item** value)
    {
        MetaDataChoice.Item** place = pointer;
        bool stored = false;
        try
        {
            if (pointer != null)
            {
                *(int*)pointer = *(int*)value;
            }
            stored = true;
        }
        finally
        {
            if (!stored)
            {
                delete((void*)place, (void*)pointer);
            }
        }
    }

    internal static unsafe MetaDataChoice.Item** ForwardItemArgumentConst(MetaDataChoice.Item** argument)
    {
        return argument;
    }

    internal static unsafe void TraitsConstructItemCopyAt(std.jj* allocator, MetaDataChoice.Item** pointer, MetaDataChoice.Item** value)
    {
        if (pointer != null)
        {
            *(int*)pointer = *(int*)value;
        }
    }

    internal static unsafe MetaDataChoice.Item** UncheckedUninitializedCopyItems(MetaDataChoice.Item** first, MetaDataChoice.Item** last, MetaDataChoice.Item** destination, std.jk* allocator)
    {
        uint byteCount = (uint)((last - first) * 4);
        return (MetaDataChoice.Item**)((byte*)memmove(destination, first, byteCount) + byteCount);
    }

    internal static unsafe void WrappedConstructItemCopyAt(std.jj* allocator, MetaDataChoice.Item** pointer, MetaDataChoice.Item** value)
    {
        if (pointer != null)
        {
            *(int*)pointer = *(int*)value;
        }
    }

    /// <summary>
    /// Repeats ConstructItemAt for the wrapped allocator, with the same cleanup on a failed store.
    /// </summary>
    internal static unsafe void WrappedConstructItemAt(std.jj* allocator, MetaDataChoice.Item** pointer, MetaDataChoice.Item** value)
    {
        MetaDataChoice.Item** place = pointer;
        bool stored = false;
        try
        {
            if (pointer != null)
            {
                *(int*)pointer = *(int*)value;
            }
            stored = true;
        }
        finally
        {
            if (!stored)
            {
                delete((void*)place, (void*)pointer);
            }
        }
    }

    internal static unsafe MetaDataChoice.Item** UninitializedMoveItemsIfNoexcept(MetaDataChoice.Item** first, MetaDataChoice.Item** last, MetaDataChoice.Item** destination, std.jk* allocator)
    {
        uint byteCount = (uint)((last - first) * 4);
        return (MetaDataChoice.Item**)((byte*)memmove(destination, first, byteCount) + byteCount);
    }

    /// <summary>
    /// Always returns null, whatever the argument.
    /// </summary>
    internal static unsafe MetaDataChoice.Item** GetNullItemPointer(MetaDataChoice.Item** pointer)
    {
        return null;
    }

    /// <summary>
    /// Scalar pointers move as raw bytes; the hint and the tag only steer overload choice.
    /// </summary>
    internal static unsafe MetaDataChoice.Item** UninitializedMoveScalarItems(MetaDataChoice.Item** first, MetaDataChoice.Item** last, MetaDataChoice.Item** destination, std.jk* allocator, MetaDataChoice.Item** hint, std._Scalar_ptr_iterator_tag category)
    {
        uint byteCount = (uint)((last - first) * 4);
        return (MetaDataChoice.Item**)((byte*)memmove(destination, first, byteCount) + byteCount);
    }

    /// <summary>
    /// Runs cld on the file, then frees its memory only when bit 0 of flags is set. With flags 0
    /// the object is torn down in place and the same pointer is returned.
    /// </summary>
    internal static unsafe void* DestroyMetaDataFile(MetaDataFile* file, uint flags)
    {
        cld(file);
        if ((flags & 1u) != 0u)
        {
            delete((void*)file);
        }
        return (void*)file;
    }

    /// <summary>
    /// Both pointers are treated as MetaDataFile and passed to ckr, so only what ckr copies at that
    /// level is transferred.
    /// </summary>
    internal static unsafe MetaDataFileDownload* CopyMetaDataFileDownload(MetaDataFileDownload* target, MetaDataFileDownload* source)
    {
        ckr((MetaDataFile*)target, (MetaDataFile*)source);
        return target;
    }

    internal static unsafe MetaDataFileUpload* CopyMetaDataFileUpload(MetaDataFileUpload* target, MetaDataFileUpload* source)
    {
        ckr((MetaDataFile*)target, (MetaDataFile*)source);
        return target;
    }

    /// <summary>
    /// Zeroes both words before cqc runs. cqc's result then becomes the head pointer at offset 0,
    /// while the count at offset 4 stays 0.
    /// </summary>
    internal static unsafe std.js* ConstructStringMap(std.js* map)
    {
        *(int*)map = 0;
        *(int*)((byte*)map + 4) = 0;
        *(std.kf**)map = cqc((std.kg*)map);
        return map;
    }

    internal static unsafe std.js* CopyStringMap(std.js* map, std.js* source)
    {
        cna((std.ju*)map, (std.ju*)source);
        return map;
    }

    /// <summary>
    /// The iterator takes the tree's head pointer from offset 0.
    /// </summary>
    internal static unsafe std.jv* GetStringTreeHeadIterator(std.ju* tree, std.jv* result)
    {
        *(int*)result = *(int*)tree;
        return result;
    }

    internal static unsafe std.jv* ConstructStringTreeIterator(std.jv* iterator)
    {
        *(int*)iterator = 0;
        return iterator;
    }

    /// <summary>
    /// A node's value starts 16 bytes in, after the three links and the flag bytes.
    /// </summary>
    internal static unsafe std.jw* DereferenceStringTreeIterator(std.jv* iterator)
    {
        return (std.jw*)(*(byte**)iterator + 16);
    }

    /// <summary>
    /// Advancing is handed to coy on the iterator's shared base layout.
    /// </summary>
    internal static unsafe std.jv* IncrementStringTreeIterator(std.jv* iterator)
    {
        coy((std.kj*)iterator);
        return iterator;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool StringTreeConstIteratorsDiffer(std.jr* iterator, std.jr* other)
    {
        return *(int*)iterator != *(int*)other;
    }

    /// <summary>
    /// Map wrappers keep their tree pointer at offset 4; clearing goes through clu.
    /// </summary>
    internal static unsafe void StringMapClear(jt* map)
    {
        clu(*(std.js**)((byte*)map + 4));
    }

    /// <summary>
    /// The lookup goes to cmy on the wrapped tree, and its FtxString pointer is returned unchanged.
    /// </summary>
    internal static unsafe FtxString* StringMapGet(jt* map, FtxString* key)
    {
        return cmy(*(std.js**)((byte*)map + 4), key);
    }

    internal static unsafe std.jy* ConstructStringVector(std.jy* vector)
    {
        int* fields = (int*)vector;
        fields[0] = 0;
        fields[1] = 0;
        fields[2] = 0;
        return vector;
    }

    /// <summary>
    /// Teardown is handed to cny.
    /// </summary>
    internal static unsafe void DestroyStringVector(std.jy* vector)
    {
        cny(vector);
    }

    /// <summary>
    /// begin is copied from offset 0 and end from offset 4 (below), so an empty vector yields two
    /// equal iterators.
    /// </summary>
    internal static unsafe std.jz* StringVectorBegin(std.jy* vector, std.jz* result)
    {
        *(int*)result = *(int*)vector;
        return result;
    }

    internal static unsafe std.jz* StringVectorEnd(std.jy* vector, std.jz* result)
    {
        *(int*)result = *(int*)((byte*)vector + 4);
        return result;
    }

    internal static unsafe void StringListClear(jx* list)
    {
        cnx(*(std.jy**)((byte*)list + 4));
    }

    /// <summary>
    /// Each string takes 16 bytes, so the byte distance is shifted right by 4. For example, begin
    /// 0x2000 and end 0x2030 give 3.
    /// </summary>
    internal static unsafe int StringListCount(jx* list)
    {
        std.jy* strings = *(std.jy**)((byte*)list + 4);
        return (*(int*)((byte*)strings + 4) - *(int*)strings) >> 4;
    }

    internal static unsafe void StringListAdd(jx* list, FtxString* item)
    {
        PushBackString(*(std.jy**)((byte*)list + 4), item);
    }

    internal static unsafe std.jz* ConstructStringIterator(std.jz* iterator)
    {
        *(int*)iterator = 0;
        return iterator;
    }

    internal static unsafe FtxString* DereferenceStringIterator(std.jz* iterator)
    {
        return *(FtxString**)iterator;
    }

    /// <summary>
    /// Advancing moves 16 bytes, which is one FtxString.
    /// </summary>
    internal static unsafe std.jz* IncrementStringIterator(std.jz* iterator)
    {
        *(int*)iterator = *(int*)iterator + 16;
        return iterator;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool StringConstIteratorsDiffer(std.ka* iterator, std.ka* other)
    {
        return *(int*)iterator != *(int*)other;
    }

    /// <summary>
    /// The block whose address sits in the first word is freed; the word itself is left unchanged.
    /// </summary>
    internal static unsafe void FreeStringTreeStorage(std.kb* storage)
    {
        delete(*(void**)storage);
    }

    internal static unsafe void FreeHeldStorage(std.kc* storage)
    {
        delete(*(void**)storage);
    }

    internal static unsafe std.ju* ConstructStringTree(std.ju* tree, std.kd* compare, std.ke* allocator)
    {
        *(int*)tree = 0;
        *(int*)((byte*)tree + 4) = 0;
        *(std.kf**)tree = cqc((std.kg*)tree);
        return tree;
    }

    /// <summary>
    /// The count is kept as the word at offset 4 rather than computed by walking the nodes.
    /// </summary>
    internal static unsafe uint StringTreeSize(std.ju* tree)
    {
        return (uint)(*(int*)((byte*)tree + 4));
    }

    /// <summary>
    /// The node returned by coi is stored straight into the result iterator.
    /// </summary>
    internal static unsafe std.jv* FindInStringTree(std.ju* tree, std.jv* result, FtxString* key)
    {
        *(std.kf**)result = coi(tree, key);
        return result;
    }

    /// <summary>
    /// Each pass recursively erases the right subtree and steps to the left child. It then runs csv
    /// on the current node's value at offset 16 and deletes that node. The loop ends on a node
    /// whose flag byte at offset 13 is nonzero, and that node is not freed.
    /// </summary>
    internal static unsafe void EraseStringTree(std.ju* tree, std.kf* root)
    {
        std.kf* node = root;
        while (*((sbyte*)node + 13) == 0)
        {
            EraseStringTree(tree, *(std.kf**)((byte*)node + 8));
            // The left link is read into node before root is deleted, so the next pass never reads
            // freed memory.
            node = *(std.kf**)node;
            csv((std.jw*)((byte*)root + 16));
            delete((void*)root);
            root = node;
        }
    }

    /// <summary>
    /// The head node's links serve as tree-wide slots. Offset 0 is returned here, offset 8 by
    /// StringTreeRightmost and offset 4 by StringTreeRoot.
    /// </summary>
    internal static unsafe std.kf** StringTreeLeftmost(std.ju* tree)
    {
        return (std.kf**)*(std.kf**)tree;
    }

    internal static unsafe std.kf** StringTreeRightmost(std.ju* tree)
    {
        return (std.kf**)(*(byte**)tree + 8);
    }

    internal static unsafe std.kf** StringTreeRoot(std.ju* tree)
    {
        return (std.kf**)(*(byte**)tree + 4);
    }

    /// <summary>
    /// The key sits at offset 16, the same address as the node's value, because it is the value's
    /// first member.
    /// </summary>
    internal static unsafe FtxString* StringTreeNodeKey(std.ju* tree, std.kf* node)
    {
        return (FtxString*)((byte*)node + 16);
    }

    internal static unsafe std.kd* GetStringTreePairCompare(std.kb* storage, std.kd* compare)
    {
        return compare;
    }

    internal static unsafe std.ke* ConstructStringTreeAllocator(std.ke* allocator)
    {
        return allocator;
    }

    internal static unsafe void FreeStringTreeHead(std.kg* tree)
    {
        delete(*(void**)tree);
    }

    internal static unsafe std.kh* GetStringTreeNodeAllocator(std.kg* tree, std.kh* allocator)
    {
        return allocator;
    }

    internal static unsafe std.kh* SelectStringNodeAllocatorOnCopy(std.kh* allocator, std.kh* source)
    {
        return source;
    }

    internal static unsafe std.jv* ConstructStringTreeIterator(std.jv* iterator, std.kf* node, std.ki* owner)
    {
        *(std.kf**)iterator = node;
        return iterator;
    }

    internal static unsafe std.jw* StringTreeIteratorMember(std.jv* iterator)
    {
        return (std.jw*)(*(byte**)iterator + 16);
    }

    internal static unsafe std.jr* ConstructStringTreeConstIterator(std.jr* iterator)
    {
        *(int*)iterator = 0;
        return iterator;
    }

    internal static unsafe std.jr* IncrementStringTreeConstIterator(std.jr* iterator)
    {
        coy((std.kj*)iterator);
        return iterator;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool StringTreeConstIteratorsEqual(std.jr* iterator, std.jr* other)
    {
        return *(int*)iterator == *(int*)other;
    }

    /// <summary>
    /// A tree iterator is one node pointer, read here directly.
    /// </summary>
    internal static unsafe std.kf* GetStringTreeIteratorNode(std.kj* iterator)
    {
        return *(std.kf**)iterator;
    }

    internal static unsafe uint StringVectorSize(std.jy* vector)
    {
        return (uint)((*(int*)((byte*)vector + 4) - *(int*)vector) >> 4);
    }

    /// <summary>
    /// Appends a copy of value at end, calling cpb with 1 first when end equals capacity end. A
    /// value inside [begin, end) is located again by index after cpb, as in PushBackItem.
    /// </summary>
    internal static unsafe void PushBackString(std.jy* vector, FtxString* value)
    {
        int* fields = (int*)vector;
        uint last = (uint)fields[1];
        bool inside = (uint)value < last && (uint)fields[0] <= (uint)value;
        if (inside)
        {
            // For example, a value at begin + 32 gives index 2.
            int index = ((int)value - fields[0]) >> 4;
            if ((int)last == fields[2])
            {
                cpb(vector, 1u);
            }
            FtxString* source = (FtxString*)(index * 16 + fields[0]);
            FtxString* slot = (FtxString*)fields[1];
            bool constructed = false;
            try
            {
                if (slot != null)
                {
                    // axd builds the new string from source. If it throws, the finally block
                    // passes the slot to the two-argument delete, and end is not advanced.
                    axd(slot, source);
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
            // end advances by 16 bytes only after axd has returned.
            fields[1] = fields[1] + 16;
        }
        else
        {
            if ((int)last == fields[2])
            {
                cpb(vector, 1u);
            }
            FtxString* slot = (FtxString*)fields[1];
            bool constructed = false;
            try
            {
                if (slot != null)
                {
                    axd(slot, value);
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
            fields[1] = fields[1] + 16;
        }
    }

    internal static unsafe std.kk* ConstructStringAllocator(std.kk* allocator)
    {
        return allocator;
    }

    internal static unsafe std.kl* ConstructStringVectorValue(std.kl* value, std.kk* allocator)
    {
        int* fields = (int*)value;
        fields[0] = 0;
        fields[1] = 0;
        fields[2] = 0;
        return value;
    }

    internal static unsafe std.jz* ConstructStringIterator(std.jz* iterator, FtxString* pointer, std._Container_base0* owner)
    {
        *(FtxString**)iterator = pointer;
        return iterator;
    }

    internal static unsafe std.ka* ConstructStringConstIterator(std.ka* iterator)
    {
        *(int*)iterator = 0;
        return iterator;
    }

    internal static unsafe FtxString* DereferenceStringConstIterator(std.ka* iterator)
    {
        return *(FtxString**)iterator;
    }

    /// <summary>
    /// Const string iterators also step by 16 bytes and compare by their single address word.
    /// </summary>
    internal static unsafe std.ka* IncrementStringConstIterator(std.ka* iterator)
    {
        *(int*)iterator = *(int*)iterator + 16;
        return iterator;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool StringConstIteratorsEqual(std.ka* iterator, std.ka* other)
    {
        return *(int*)iterator == *(int*)other;
    }

    internal static unsafe std.jw* ForwardStringTreeValue(std.jw* value)
    {
        return value;
    }

    internal static unsafe std.kd* GetStringTreeKeyCompare(std.ju* tree, std.kd* compare)
    {
        return compare;
    }

    /// <summary>
    /// The key is read at offset 0 of the stored value, the same address StringTreeNodeKey computes
    /// as node + 16.
    /// </summary>
    internal static unsafe FtxString* GetStringTreeValueKey(std.ju* tree, std.jw* value)
    {
        return (FtxString*)value;
    }

    /// <summary>
    /// Repeats the ConstructStringMap setup: both words zeroed, then the head pointer taken from
    /// cqc.
    /// </summary>
    internal static unsafe std.kb* ConstructStringTreePair(std.kb* storage, std.kd* compare, std.ke* allocator)
    {
        *(int*)storage = 0;
        *(int*)((byte*)storage + 4) = 0;
        *(std.kf**)storage = cqc((std.kg*)storage);
        return storage;
    }

    internal static unsafe void ConstructStringTreeCompare(std.kb* storage, std.kd* compare)
    {
    }

    internal static unsafe void ConstructStringTreeNodeAllocator(std.kg* tree, std.kh* allocator)
    {
    }

    /// <summary>
    /// Nodes are freed individually with delete; any value inside must already have been handled,
    /// as EraseStringTree does with csv.
    /// </summary>
    internal static unsafe void FreeStringTreeNode(std.kg* tree, std.kf* node)
    {
        delete((void*)node);
    }

    internal static unsafe std.kh* ConstructStringNodeAllocator(std.kh* allocator)
    {
        return allocator;
    }

    internal static unsafe std.kh* ConstructStringNodeAllocator(std.kh* allocator, std.kn* other)
    {
        return allocator;
    }

    internal static unsafe void DeallocateStringTreeNodes(std.kh* allocator, std.kf* pointer, uint count)
    {
        delete((void*)pointer);
    }

    internal static unsafe std.kn* CopyStringNodeAllocator(std.kn* allocator, std.kn* other)
    {
        return allocator;
    }

    /// <summary>
    /// Returns the address of the flag byte rather than its value, so a caller can test it or set
    /// it. EraseStringTree stops at a node where it is nonzero.
    /// </summary>
    internal static unsafe sbyte* StringTreeNodeIsNil(std.kf* node)
    {
        return (sbyte*)((byte*)node + 13);
    }

    /// <summary>
    /// Node links are laid out as left at offset 0, parent at 4 and right at 8, matching the reads
    /// in EraseStringTree.
    /// </summary>
    internal static unsafe std.kf** StringTreeNodeLeft(std.kf* node)
    {
        return (std.kf**)node;
    }

    internal static unsafe std.kf** StringTreeNodeParent(std.kf* node)
    {
        return (std.kf**)((byte*)node + 4);
    }

    internal static unsafe std.kf** StringTreeNodeRight(std.kf* node)
    {
        return (std.kf**)((byte*)node + 8);
    }

    internal static unsafe std.jw* StringTreeNodeValue(std.kf* node)
    {
        return (std.jw*)((byte*)node + 16);
    }

    internal static unsafe std.jr* ConstructStringTreeConstIterator(std.jr* iterator, std.kf* node, std.ki* owner)
    {
        *(std.kf**)iterator = node;
        return iterator;
    }

    internal static unsafe std.jw* DereferenceStringTreeConstIterator(std.jr* iterator)
    {
        return (std.jw*)(*(byte**)iterator + 16);
    }

    internal static unsafe std.kj* ConstructStringTreeIteratorBase(std.kj* iterator)
    {
        *(int*)iterator = 0;
        return iterator;
    }

    /// <summary>
    /// This half-open unsigned range test is the same one PushBackString uses to detect a value
    /// that lies inside its own buffer.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool StringVectorContains(std.jy* vector, FtxString* pointer)
    {
        return (uint)pointer < (uint)(*(int*)((byte*)vector + 4)) && (uint)(*(int*)vector) <= (uint)pointer;
    }

    internal static unsafe void OrphanStringRange(std.jy* vector, FtxString* first, FtxString* last)
    {
    }

    internal static unsafe std.kp* GetStringVectorAllocator(std.kl* value, std.kp* allocator)
    {
        return allocator;
    }

    /// <summary>
    /// The count is not needed; the whole string buffer is released by one delete.
    /// </summary>
    internal static unsafe void DeallocateStrings(std.kp* allocator, FtxString* pointer, uint count)
    {
        delete((void*)pointer);
    }

    /// <summary>
    /// Sets the same all-zero three-word state as ConstructStringVector.
    /// </summary>
    internal static unsafe std.ks* ConstructEmptyStorage(std.ks* storage)
    {
        int* fields = (int*)storage;
        fields[0] = 0;
        fields[1] = 0;
        fields[2] = 0;
        return storage;
    }
}
