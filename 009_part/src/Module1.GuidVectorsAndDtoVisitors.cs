/*
 * Glue between native and managed data. A growable array of 16-byte GUIDs is kept as three 32-bit
 * pointers (first, last, end of storage) at offsets 0, 4 and 8, with allocator helpers that hold
 * no state. The Delete routines tear down a native object and free its memory only when bit 0 of
 * their flags is set. Conversion helpers turn native strings, GUIDs, Unix times and byte arrays
 * into managed values and back. Two visitor families map each native contract type onto its DTO:
 * ToDto visitors build a new DTO and store it at offset 4 of the visitor, where GetDtoResult reads
 * it, while CopyToDto visitors fill the DTO the visitor already holds at offset 8.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
  /// <summary>
  /// Copies the 32-bit pointer value held at value into the slot at _Ptr, and skips a null slot.
  /// The allocator argument is not read. The constructed flag lets the finally block free the slot
  /// only when the copy throws before the flag is set.
  /// </summary>
  internal static unsafe void ConstructPointer(std.cy* allocator, sbyte** _Ptr, sbyte** value)
  {
    sbyte** target = _Ptr;
    bool constructed = false;
    try
    {
      if (_Ptr == null)
      {
        constructed = true;
      }
      else
      {
        *(int*) _Ptr = *(int*) value;
        constructed = true;
      }
    }
    finally
    {
      if (!constructed)
        delete((void*) target, (void*) _Ptr);
    }
  }

  /// <summary>
  /// Empty, because a stored pointer has no teardown of its own.
  /// </summary>
  internal static unsafe void DestroyPointer(std.cy* allocator, sbyte** _Ptr)
  {
  }

  internal static unsafe sbyte* ForwardCharPointer(sbyte* _Val) => _Val;

  internal static unsafe sbyte* AllocateChars(uint _Count, sbyte* hint)
  {
    void* p = null;
    if (_Count != 0U)
    {
      if (uint.MaxValue >= _Count)
        p = @new(_Count);
      if (p == null)
      {
        ekj();
        return null;
      }
    }
    return (sbyte*) p;
  }

  internal static unsafe sbyte** ForwardCharPointerPointer(sbyte** _Arg) => _Arg;

  /// <summary>
  /// Same copy-into-slot logic as ConstructPointer, for the other allocator type. _Al is not read.
  /// </summary>
  internal static unsafe void ConstructPointerWithAllocator(std.cw* _Al, sbyte** _Ptr, sbyte** _Arg)
  {
    sbyte** target = _Ptr;
    bool constructed = false;
    try
    {
      if (_Ptr == null)
      {
        constructed = true;
      }
      else
      {
        *(int*) _Ptr = *(int*) _Arg;
        constructed = true;
      }
    }
    finally
    {
      if (!constructed)
        delete((void*) target, (void*) _Ptr);
    }
  }

  internal static unsafe void DestroyPointerWithAllocator(std.cw* _Al, sbyte** _Ptr)
  {
  }

  /// <summary>
  /// Same logic again. Only the allocator parameter type differs.
  /// </summary>
  internal static unsafe void ConstructPointerInAllocator(std.cw* allocator, sbyte** _Ptr, sbyte** value)
  {
    sbyte** target = _Ptr;
    bool constructed = false;
    try
    {
      if (_Ptr == null)
      {
        constructed = true;
      }
      else
      {
        *(int*) _Ptr = *(int*) value;
        constructed = true;
      }
    }
    finally
    {
      if (!constructed)
        delete((void*) target, (void*) _Ptr);
    }
  }

  internal static unsafe void DestroyPointerInAllocator(std.cw* allocator, sbyte** _Ptr)
  {
  }

  /// <summary>
  /// Runs baw on the instance, then frees its memory only when bit 0 of flags is set. Flags 0 tears
  /// the object down in place, and flags 1 tears it down and frees it. The pointer is returned
  /// either way and must not be dereferenced after a free.
  /// </summary>
  internal static unsafe void* DeleteBatchLog(BatchLog* instance, uint flags)
  {
    baw(instance);
    if ((flags & 1U) != 0U)
      delete((void*) instance);
    return (void*) instance;
  }

  /// <summary>
  /// Sets the flag byte at offset 8 to 1, the state CopyOptional treats as carrying no payload. The
  /// 8-byte payload at offset 0 is left as it was.
  /// </summary>
  internal static unsafe fx* InitializeOptional(fx* instance)
  {
    *((sbyte*) instance + 8) = 1;
    return instance;
  }

  /// <summary>
  /// A nonzero source flag only sets the target flag to 1 and leaves the target payload untouched.
  /// Only a zero flag copies the 8-byte payload at offset 0 and clears the target flag.
  /// </summary>
  internal static unsafe fx* CopyOptional(fx* instance, fx* that)
  {
    if (*((byte*) that + 8) != (byte) 0)
    {
      *((sbyte*) instance + 8) = 1;
    }
    else
    {
      *(long*) instance = *(long*) that;
      *((sbyte*) instance + 8) = 0;
    }
    return instance;
  }

  /// <summary>
  /// Same teardown-then-optional-free pattern as DeleteBatchLog, with bbl as the teardown step.
  /// </summary>
  internal static unsafe void* DeleteBatchLogInternal(BatchLogInternal* instance, uint flags)
  {
    bbl(instance);
    if ((flags & 1U) != 0U)
      delete((void*) instance);
    return (void*) instance;
  }

  /// <summary>
  /// Does nothing, because these iterators keep no link to their container.
  /// </summary>
  internal static unsafe void AdoptIterator(std._Iterator_base0* iterator, void* container)
  {
  }

  /// <summary>
  /// Same pattern, with bbz as the teardown step.
  /// </summary>
  internal static unsafe void* DeleteBatchLogItem(BatchLogItem* instance, uint flags)
  {
    bbz(instance);
    if ((flags & 1U) != 0U)
      delete((void*) instance);
    return (void*) instance;
  }

  /// <summary>
  /// Zeroes first, last and end of storage, giving an empty vector with no buffer. Every GuidVector
  /// helper below reads these same three offsets.
  /// </summary>
  internal static unsafe std.ga* ConstructGuidVector(std.ga* vector)
  {
    *(int*) vector = 0;
    *(int*) ((byte*) vector + 4) = 0;
    *(int*) ((byte*) vector + 8) = 0;
    return vector;
  }

  /// <summary>
  /// Destroying the vector is just TidyGuidVector, which frees the buffer if there is one.
  /// </summary>
  internal static unsafe void DestroyGuidVector(std.ga* vector) => TidyGuidVector(vector);

  /// <summary>
  /// Capacity is the storage span shifted right by 4, since each GUID is 16 bytes. With first at
  /// 0x1000 and end at 0x1040 the span is 0x40, and 0x40 &gt;&gt; 4 = 4.
  /// </summary>
  internal static unsafe uint GuidVectorCapacity(std.ga* vector) => (uint) (*(int*) ((byte*) vector + 8) - *(int*) vector >> 4);

  /// <summary>
  /// An iterator is one 32-bit element pointer, so begin copies first into result.
  /// </summary>
  internal static unsafe std.fy* GuidVectorBegin(std.ga* vector, std.fy* result)
  {
    *(int*) result = *(int*) vector;
    return result;
  }

  /// <summary>
  /// End copies the last pointer, which points one past the final element.
  /// </summary>
  internal static unsafe std.fy* GuidVectorEnd(std.ga* vector, std.fy* result)
  {
    *(int*) result = *(int*) ((byte*) vector + 4);
    return result;
  }

  /// <summary>
  /// Same arithmetic as capacity but uses last. First at 0x1000 and last at 0x1030 give 0x30
  /// &gt;&gt; 4 = 3 elements.
  /// </summary>
  internal static unsafe uint GuidVectorSize(std.ga* vector) => (uint) (*(int*) ((byte*) vector + 4) - *(int*) vector >> 4);

  /// <summary>
  /// Returns true when first equals last. This holds both for a vector that was never allocated
  /// (both zero) and after ClearGuidVector.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool GuidVectorEmpty(std.ga* vector) => *(int*) vector == *(int*) ((byte*) vector + 4);

  /// <summary>
  /// Calls eks on the container base, then moves last back to first. The buffer and its capacity
  /// stay in place for later inserts. GUIDs need no per-element destruction.
  /// </summary>
  internal static unsafe void ClearGuidVector(std.ga* vector)
  {
    eks((std._Container_base0*) vector);
    *(int*) ((byte*) vector + 4) = *(int*) vector;
  }

  /// <summary>
  /// GUIDs have nothing to destroy, so this range teardown is empty.
  /// </summary>
  internal static unsafe void DestroyGuidVectorRange(std.ga* vector, _GUID* _First, _GUID* _Last)
  {
  }

  /// <summary>
  /// Frees the buffer and zeroes all three pointers. When first is zero it returns at once, so a
  /// second call, or a call on a fresh vector, does nothing.
  /// </summary>
  internal static unsafe void TidyGuidVector(std.ga* vector)
  {
    if (*(int*) vector == 0)
      return;
    eks((std._Container_base0*) vector);
    delete((void*) *(int*) vector);
    *(int*) vector = 0;
    *(int*) ((byte*) vector + 4) = 0;
    *(int*) ((byte*) vector + 8) = 0;
  }

  internal static unsafe std.gb* ConstructGuidAllocator(std.gb* allocator) => allocator;

  /// <summary>
  /// Zeroes the three pointers of this layout the same way ConstructGuidVector does. The allocator
  /// argument is not stored.
  /// </summary>
  internal static unsafe std.gc* ConstructGuidVectorValue(std.gc* vector, std.gb* allocator)
  {
    *(int*) vector = 0;
    *(int*) ((byte*) vector + 4) = 0;
    *(int*) ((byte*) vector + 8) = 0;
    return vector;
  }

  internal static unsafe void InitializeGuidVectorValue(std.gc* vector, std.gd* allocator)
  {
  }

  /// <summary>
  /// Allocators carry no state, so getting or selecting one returns the result slot unchanged.
  /// </summary>
  internal static unsafe std.gd* GetGuidVectorAllocator(std.gc* vector, std.gd* result) => result;

  internal static unsafe std.gd* SelectGuidWrapAllocator(std.gd* allocator, std.gd* result) => result;

  internal static unsafe void DeallocateGuids(std.gd* allocator, _GUID* _Ptr, uint _Count) => delete((void*) _Ptr);

  /// <summary>
  /// 268435455 is the largest count whose byte size, count * 16, still fits in 32 bits: 268435455 *
  /// 16 = 4294967280, just under uint.MaxValue.
  /// </summary>
  internal static unsafe uint GuidVectorMaxSize(std.ga* vector) => 268435455U;

  internal static unsafe void DeallocateGuids(std.gb* allocator, _GUID* _Ptr, uint _Count) => delete((void*) _Ptr);

  internal static unsafe std.gd* ConstructGuidWrapAllocator(std.gd* allocator) => allocator;

  internal static unsafe std.gd* ConstructGuidWrapAllocator(std.gd* allocator, std.gb* _Right) => allocator;

  internal static unsafe _GUID* AllocateGuids(std.gd* allocator, uint _Count)
  {
    void* p = null;
    if (_Count != 0U)
    {
      if (268435455U >= _Count)
        p = @new(_Count * 16U);
      if (p == null)
      {
        ekj();
        return null;
      }
    }
    return (_GUID*) p;
  }

  internal static unsafe std.gb* CopyGuidAllocator(std.gb* allocator, std.gb* _Al) => allocator;

  /// <summary>
  /// Zeroes the three pointers of this third vector layout, as the other constructors do.
  /// </summary>
  internal static unsafe std.gh* ConstructGuidVectorStorage(std.gh* vector)
  {
    *(int*) vector = 0;
    *(int*) ((byte*) vector + 4) = 0;
    *(int*) ((byte*) vector + 8) = 0;
    return vector;
  }

  /// <summary>
  /// Stores only the element address. _Pvector is ignored, so the iterator does not track its
  /// vector.
  /// </summary>
  internal static unsafe std.fy* ConstructGuidIterator(std.fy* iterator, _GUID* _Parg, std._Container_base0* _Pvector)
  {
    *(int*) iterator = (int) _Parg;
    return iterator;
  }

  internal static unsafe std.gb* SelectGuidAllocator(std.gb* allocator, std.gb* result) => result;

  [SpecialName]
  internal static unsafe std.gb* ConstructGuidAllocator(std.gb* allocator, std.gb* other) => allocator;

  /// <summary>
  /// Same limit, zero case and failure path as the other AllocateGuids overload.
  /// </summary>
  internal static unsafe _GUID* AllocateGuids(std.gb* allocator, uint _Count)
  {
    void* p = null;
    if (_Count != 0U)
    {
      if (268435455U >= _Count)
        p = @new(_Count * 16U);
      if (p == null)
      {
        ekj();
        return null;
      }
    }
    return (_GUID*) p;
  }

  /// <summary>
  /// Every max-size query here returns the same 268435455 limit as GuidVectorMaxSize.
  /// </summary>
  internal static unsafe uint GuidAllocatorMaxSize(std.gd* allocator) => 268435455U;

  internal static unsafe uint GuidAllocatorMaxSize(std.gb* _Al) => 268435455U;

  internal static unsafe uint GuidAllocatorLimit(std.gb* allocator) => 268435455U;

  /// <summary>
  /// Allocators hold no state, so any two are interchangeable: AllocatorsDiffer always returns
  /// false and AllocatorsEqual always returns true. Memory from one may be released through
  /// another.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool AllocatorsDiffer(std.gd* _Left, std.gd* _Right) => false;

  internal static unsafe void DestroyGuidRange(_GUID* _First, _GUID* _Last, std.gd* _Al)
  {
  }

  /// <summary>
  /// Overload that ignores hint. It has the same limit and failure path as the other AllocateGuids
  /// overloads.
  /// </summary>
  internal static unsafe _GUID* AllocateGuids(uint _Count, _GUID* hint)
  {
    void* p = null;
    if (_Count != 0U)
    {
      if (268435455U >= _Count)
        p = @new(_Count * 16U);
      if (p == null)
      {
        ekj();
        return null;
      }
    }
    return (_GUID*) p;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool AllocatorsEqual(std.gd* _Left, std.gd* _Right) => true;

  /// <summary>
  /// Returns the tag that beg and bef take as their category argument.
  /// </summary>
  internal static unsafe std._Nonscalar_ptr_iterator_tag GetGuidIteratorCategory(_GUID* first, _GUID* last) => new std._Nonscalar_ptr_iterator_tag();

  /// <summary>
  /// Hands [_First, _Last) and the raw destination to beg along with the tag, and returns whatever
  /// beg returns.
  /// </summary>
  internal static unsafe _GUID* UninitializedMoveGuids(_GUID* _First, _GUID* _Last, _GUID* _Dest, std.gd* _Al)
  {
    std._Nonscalar_ptr_iterator_tag category = new std._Nonscalar_ptr_iterator_tag();
    return beg(_First, _Last, _Dest, _Al, category);
  }

  internal static unsafe void DestroyGuidRange(_GUID* _First, _GUID* _Last, std.gd* _Al, std._Nonscalar_ptr_iterator_tag category)
  {
  }

  internal static unsafe _GUID* ForwardGuidPointer(_GUID* _Src) => _Src;

  /// <summary>
  /// Copy counterpart of UninitializedMoveGuids, routed through bef instead of beg.
  /// </summary>
  internal static unsafe _GUID* UninitializedCopyGuids(_GUID* _First, _GUID* _Last, _GUID* _Dest, std.gd* _Al)
  {
    std._Nonscalar_ptr_iterator_tag category = new std._Nonscalar_ptr_iterator_tag();
    return bef(_First, _Last, _Dest, _Al, category);
  }

  /// <summary>
  /// Writes the 32-bit address of _Src into *_Dest and returns _Dest.
  /// </summary>
  internal static unsafe _GUID** AssignGuidPointer(_GUID** _Dest, _GUID* _Src)
  {
    *(int*) _Dest = (int) _Src;
    return _Dest;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool AllocatorsEqual(std.gb* left, std.gb* right) => true;

  /// <summary>
  /// Takes the same beg path as UninitializedMoveGuids.
  /// </summary>
  internal static unsafe _GUID* MoveGuidsUnchecked(_GUID* _First, _GUID* _Last, _GUID* _Dest, std.gd* _Al)
  {
    std._Nonscalar_ptr_iterator_tag category = new std._Nonscalar_ptr_iterator_tag();
    return beg(_First, _Last, _Dest, _Al, category);
  }

  internal static unsafe void DestroyGuid(std.gd* allocator, _GUID* _Ptr)
  {
  }

  /// <summary>
  /// Reads back the element address stored in the iterator.
  /// </summary>
  internal static unsafe _GUID* DereferenceGuidIterator(std.fy* iterator) => (_GUID*) *(int*) iterator;

  internal static unsafe std._Nonscalar_ptr_iterator_tag GetGuidCopyCategory(_GUID* first, _GUID* last)
  {
    std._Nonscalar_ptr_iterator_tag category = new std._Nonscalar_ptr_iterator_tag();
    return category;
  }

  internal static unsafe void DestroyGuidWithAllocator(std.gb* _Al, _GUID* _Ptr)
  {
  }

  internal static unsafe void DestroyGuidInAllocator(std.gb* allocator, _GUID* _Ptr)
  {
  }

  /// <summary>
  /// Forward and move are identity functions that return the GUID pointer unchanged.
  /// </summary>
  internal static unsafe _GUID* ForwardGuidArgument(_GUID* _Arg) => _Arg;

  internal static unsafe _GUID* MoveGuidArgument(_GUID* _Arg) => _Arg;

  /// <summary>
  /// Compares _Count bytes as unsigned values and returns -1, 0 or 1 at the first difference. A
  /// zero count gives 0. For "abc" against "abd" with count 3, the first two bytes match, then 'c'
  /// &lt; 'd' ends the loop and -1 is returned.
  /// </summary>
  internal static unsafe int CompareChars(sbyte* _First1, sbyte* _First2, uint _Count)
  {
    if (_Count == 0U)
      return 0;
    uint remaining = _Count;
    sbyte* current = _First2;
    byte left = *(byte*) _First1;
    byte right = *(byte*) _First2;
    // Only current advances along the second buffer. This fixed distance reaches the matching byte
    // of the first buffer from it.
    int offset = (int) (_First1 - _First2);
    // The loop runs while left >= right. Leaving it means left < right, which is why -1 follows
    // the loop.
    while (left >= right)
    {
      if (left > right)
        return 1;
      // This check comes before the cursor advances, so no byte past _Count is read.
      if (remaining == 1U)
        return 0;
      --remaining;
      current = current + 1;
      left = *(byte*) (current + offset);
      right = *(byte*) current;
    }
    return -1;
  }

  /// <summary>
  /// Copies only the fields at offsets 4 and 8. The first four bytes of instance keep their own
  /// value.
  /// </summary>
  internal static unsafe DataBuffer* CopyDataBuffer(DataBuffer* instance, DataBuffer* that)
  {
    *(int*) ((byte*) instance + 4) = *(int*) ((byte*) that + 4);
    *(int*) ((byte*) instance + 8) = *(int*) ((byte*) that + 8);
    return instance;
  }

  /// <summary>
  /// Same teardown-then-optional-free pattern, with byz as the teardown step.
  /// </summary>
  internal static unsafe void* DeleteDataBuffer(DataBuffer* instance, uint flags)
  {
    byz(instance);
    if ((flags & 1U) != 0U)
      delete((void*) instance);
    return (void*) instance;
  }

  /// <summary>
  /// Same pattern, with dnw as the teardown step.
  /// </summary>
  internal static unsafe void* DeleteProxy(Proxy* instance, uint flags)
  {
    dnw(instance);
    if ((flags & 1U) != 0U)
      delete((void*) instance);
    return (void*) instance;
  }

  /// <summary>
  /// Same pattern, with dnn as the teardown step.
  /// </summary>
  internal static unsafe void* DeleteProtocol(Protocol* instance, uint flags)
  {
    dnn(instance);
    if ((flags & 1U) != 0U)
      delete((void*) instance);
    return (void*) instance;
  }

  internal static unsafe std._Ignore* ConstructIgnore(std._Ignore* instance) => instance;

  internal static unsafe std.gv* ConstructStringAllocator(std.gv* allocator) => allocator;

  [SpecialName]
  internal static unsafe std.gv* ConstructStringAllocator(std.gv* allocator, std.gv* other) => allocator;

  /// <summary>
  /// Copies the Protocol base part through bha first, then the member at offset 24 through bol.
  /// </summary>
  internal static unsafe PartnerProtocol* CopyPartnerProtocol(PartnerProtocol* instance, PartnerProtocol* that)
  {
    bha((Protocol*) instance, (Protocol*) that);
    bol((std.gz*) ((byte*) instance + 24), (std.gz*) ((byte*) that + 24));
    return instance;
  }

  /// <summary>
  /// Same pattern, with din as the teardown step.
  /// </summary>
  internal static unsafe void* DeletePartner(Partner* instance, uint flags)
  {
    din(instance);
    if ((flags & 1U) != 0U)
      delete((void*) instance);
    return (void*) instance;
  }

  /// <summary>
  /// Same pattern, with cbr as the teardown step.
  /// </summary>
  internal static unsafe void* DeleteFileInformation(FileInformation* instance, uint flags)
  {
    cbr(instance);
    if ((flags & 1U) != 0U)
      delete((void*) instance);
    return (void*) instance;
  }

  /// <summary>
  /// Same pattern, with bzm as the teardown step.
  /// </summary>
  internal static unsafe void* DeleteDirectNetContract(DirectNetContract* instance, uint flags)
  {
    bzm(instance);
    if ((flags & 1U) != 0U)
      delete((void*) instance);
    return (void*) instance;
  }

  /// <summary>
  /// Same pattern, with cca as the teardown step.
  /// </summary>
  internal static unsafe void* DeleteFinnovaStandardContract(FinnovaStandardContract* instance, uint flags)
  {
    cca(instance);
    if ((flags & 1U) != 0U)
      delete((void*) instance);
    return (void*) instance;
  }

  /// <summary>
  /// Same pattern, with ccc as the teardown step.
  /// </summary>
  internal static unsafe void* DeleteFinnovaSoftCertContract(FinnovaSoftCertContract* instance, uint flags)
  {
    ccc(instance);
    if ((flags & 1U) != 0U)
      delete((void*) instance);
    return (void*) instance;
  }

  /// <summary>
  /// Same pattern, with cdk as the teardown step.
  /// </summary>
  internal static unsafe void* DeleteMbsipContract(MbsipContract* instance, uint flags)
  {
    cdk(instance);
    if ((flags & 1U) != 0U)
      delete((void*) instance);
    return (void*) instance;
  }

  /// <summary>
  /// Copies through axt, which works only on the Contract base part.
  /// </summary>
  internal static unsafe BriritorOfxContract* CopyBriritorOfxContract(
    BriritorOfxContract* instance,
    BriritorOfxContract* that)
  {
    axt((Contract*) instance, (Contract*) that);
    return instance;
  }

  /// <summary>
  /// Same pattern, with dqd as the teardown step.
  /// </summary>
  internal static unsafe void* DeleteBriritorOfxContract(BriritorOfxContract* instance, uint flags)
  {
    dqd(instance);
    if ((flags & 1U) != 0U)
      delete((void*) instance);
    return (void*) instance;
  }

  /// <summary>
  /// Returns the number of wide chars needed for _count source bytes, plus one for a terminator. A
  /// null output buffer with size 0 makes MultiByteToWideChar report the length instead of writing.
  /// An empty input returns 1. A zero result for non-empty input throws.
  /// </summary>
  internal static unsafe uint GetWideCharLength(sbyte* _str, uint _count)
  {
    // The count is passed on as an int, so values above int.MaxValue are rejected first.
    if (_count > 2147483647U)
      throw new ArgumentOutOfRangeException("Size of string exceeds INT_MAX.");
    uint length = (uint) MultiByteToWideChar(3U, 0U, _str, (int) _count, null, 0);
    if (length == 0U && _count != 0U)
      throw new ArgumentException("Conversion from MultiByte to WideChar failed.  Please check the content of the string and/or locale settings.");
    return length + 1U;
  }

  /// <summary>
  /// Converts into _dest, which holds _size chars, and null-terminates the result. Both sizes are
  /// capped at int.MaxValue because the call takes them as int.
  /// </summary>
  internal static unsafe void ConvertToWideChars(char* _dest, uint _size, sbyte* _src, uint _count)
  {
    if (_size <= 2147483647U && _count <= 2147483647U)
    {
      uint length = (uint) MultiByteToWideChar(3U, 0U, _src, (int) _count, _dest, (int) _size);
      // The terminator needs a free slot, so length must be below _size. Zero converted chars is
      // accepted only when _size is 1, where only the terminator fits. Example: five single-byte
      // characters into a 6-char buffer convert to 5 chars, and '\0' goes at index 5.
      if (length < _size && (length != 0U || _size == 1U))
      {
        _dest[length] = '\0';
        return;
      }
      throw new ArgumentException("Conversion from MultiByte to WideChar failed.  Please check the content of the string and/or locale settings.");
    }
    throw new ArgumentOutOfRangeException("Size of string exceeds INT_MAX.");
  }

  /// <summary>
  /// A null pointer and an empty string both give null, never an empty managed string. Only
  /// non-empty input reaches bsq.
  /// </summary>
  internal static unsafe string ToManagedString(sbyte* source)
  {
    if (source == null)
      return null;
    if (*source == 0)
      return null;
    return bsq(source);
  }

  /// <summary>
  /// Reads the native layout field by field: one 4-byte value, two 2-byte values and eight single
  /// bytes. This is the order the Guid constructor takes, so the managed value matches the native
  /// GUID.
  /// </summary>
  internal static unsafe Guid ToGuid(_GUID* source)
  {
    return new Guid((uint) *(int*) source, *(ushort*) ((byte*) source + 4), *(ushort*) ((byte*) source + 6), *((byte*) source + 8), *((byte*) source + 9), *((byte*) source + 10), *((byte*) source + 11), *((byte*) source + 12), *((byte*) source + 13), *((byte*) source + 14), *((byte*) source + 15));
  }

  /// <summary>
  /// Treats *source as seconds since 1970-01-01 UTC and returns local time. For example, 86400
  /// gives 1970-01-02 00:00 UTC, then shifted to the local zone. The count passes through double,
  /// which holds whole seconds exactly up to 2^53.
  /// </summary>
  internal static unsafe DateTime ToDateTime(long* source)
  {
    DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    return epoch.AddSeconds((double) *source).ToLocalTime();
  }

  /// <summary>
  /// Allocates 12 bytes for a DataBuffer, constructs it through bgn, then fills it from source
  /// through bja. The returned pointer is not freed here.
  /// </summary>
  internal static unsafe DataBuffer* ToDataBuffer(byte[] source)
  {
    DataBuffer* allocated = (DataBuffer*) @new(12U);
    DataBuffer* buffer;
    bool constructed = false;
    try
    {
      if (allocated != null)
      {
        buffer = bgn(allocated);
        constructed = true;
      }
      else
      {
        buffer = null;
        constructed = true;
      }
    }
    finally
    {
      // Frees the raw block only if bgn threw before the flag was set, so a failed construction
      // does not leak it.
      if (!constructed)
        delete((void*) allocated);
    }
    bja(source, buffer);
    return buffer;
  }

  /// <summary>
  /// Accept dispatches to the per-type visit on the from-DTO visitor, and the native result is read
  /// only after that dispatch. bjc then receives the DTO's Contract member and the result before
  /// the result is returned.
  /// </summary>
  internal static unsafe Contract* ContractFromDto(Sellaza.Epayment.Ftx.InternalContracts.ContractBaseDTO contract)
  {
    Converter.ContractFromDTO visitor = new Converter.ContractFromDTO();
    contract.Accept<int>((Sellaza.Epayment.Ftx.InternalContracts.IContractVisitor<int>) visitor);
    Contract* result = visitor.GetResult();
    bjc(contract.Contract, result);
    return result;
  }

  /// <summary>
  /// Both directions share the name bje: this overload goes from DTO into the native BatchLog, the
  /// one below from native into DTO. The argument order picks the overload.
  /// </summary>
  internal static unsafe void CopyBatchLog(Sellaza.Epayment.Ftx.DataContracts.BatchLogDTO source, BatchLog* target)
  {
    bje(source, target);
  }

  internal static unsafe void CopyBatchLog(BatchLog* source, Sellaza.Epayment.Ftx.DataContracts.BatchLogDTO target)
  {
    bje(source, target);
  }

  /// <summary>
  /// Calls aye on the member at offset 4 with true and 0.
  /// </summary>
  internal static unsafe void ResetContainer(std.gx* container)
  {
    aye((std.bk*) ((byte*) container + 4), true, 0U);
  }

  /// <summary>
  /// Reads the DTO handle that the VisitToDto overloads store at offset 4 of the visitor.
  /// </summary>
  internal static unsafe Sellaza.Epayment.Ftx.InternalContracts.ContractBaseDTO GetDtoResult(Converter.ContractToDTO* visitor)
  {
    return bpo((hw*) ((byte*) visitor + 4));
  }

  /// <summary>
  /// Every VisitToDto overload has this shape. A null contract leaves the visitor's stored result
  /// unchanged. Otherwise a new DTO of the matching type is filled by a per-type helper (here bkh)
  /// and stored at offset 4 through brg, replacing any earlier result.
  /// </summary>
  internal static unsafe void VisitToDto(Converter.ContractToDTO* visitor, AlvierContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.AlvierContractDTO dto = new Sellaza.Epayment.Ftx.InternalContracts.AlvierContractDTO();
      bkh(visitor, contract, dto);
      brg((msclr.hd*) ((byte*) visitor + 4), dto);
    }
  }

  /// <summary>
  /// bki fills this DTO before it is stored.
  /// </summary>
  internal static unsafe void VisitToDto(Converter.ContractToDTO* visitor, AvaloqContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.AvaloqContractDTO dto = new Sellaza.Epayment.Ftx.InternalContracts.AvaloqContractDTO();
      bki(visitor, contract, dto);
      brg((msclr.hd*) ((byte*) visitor + 4), dto);
    }
  }

  /// <summary>
  /// bkj fills this DTO, and the copy visitor below reuses it for the same type.
  /// </summary>
  internal static unsafe void VisitToDto(Converter.ContractToDTO* visitor, EvvizaNetContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.EvvizaNetContractDTO dto = new Sellaza.Epayment.Ftx.InternalContracts.EvvizaNetContractDTO();
      bkj(visitor, contract, dto);
      brg((msclr.hd*) ((byte*) visitor + 4), dto);
    }
  }

  /// <summary>
  /// bkk fills this DTO and also the two DTO types that follow, except the token one, so a change
  /// to bkk reaches all three.
  /// </summary>
  internal static unsafe void VisitToDto(
    Converter.ContractToDTO* visitor,
    SellazaEBankingSoftCertContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.SellazaEBankingSoftCertContractDTO dto = new Sellaza.Epayment.Ftx.InternalContracts.SellazaEBankingSoftCertContractDTO();
      bkk(visitor, contract, dto);
      brg((msclr.hd*) ((byte*) visitor + 4), dto);
    }
  }

  internal static unsafe void VisitToDto(
    Converter.ContractToDTO* visitor,
    SellazaEBankingEMatrixContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.SellazaEBankingEMatrixContractDTO dto = new Sellaza.Epayment.Ftx.InternalContracts.SellazaEBankingEMatrixContractDTO();
      bkk(visitor, contract, dto);
      brg((msclr.hd*) ((byte*) visitor + 4), dto);
    }
  }

  /// <summary>
  /// No field helper runs for this type, so a non-null contract stores a fresh DTO with default
  /// values.
  /// </summary>
  internal static unsafe void VisitToDto(
    Converter.ContractToDTO* visitor,
    SellazaEBankingHwTokenContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.SellazaEBankingHwTokenContractDTO dto = new Sellaza.Epayment.Ftx.InternalContracts.SellazaEBankingHwTokenContractDTO();
      brg((msclr.hd*) ((byte*) visitor + 4), dto);
    }
  }

  internal static unsafe void VisitToDto(
    Converter.ContractToDTO* visitor,
    SellazaEBankingStandardContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.SellazaEBankingStandardContractDTO dto = new Sellaza.Epayment.Ftx.InternalContracts.SellazaEBankingStandardContractDTO();
      bkk(visitor, contract, dto);
      brg((msclr.hd*) ((byte*) visitor + 4), dto);
    }
  }

  /// <summary>
  /// bkl fills this DTO.
  /// </summary>
  internal static unsafe void VisitToDto(Converter.ContractToDTO* visitor, CyberIbisContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.CyberIbisContractDTO dto = new Sellaza.Epayment.Ftx.InternalContracts.CyberIbisContractDTO();
      bkl(visitor, contract, dto);
      brg((msclr.hd*) ((byte*) visitor + 4), dto);
    }
  }

  /// <summary>
  /// bkm fills this DTO.
  /// </summary>
  internal static unsafe void VisitToDto(Converter.ContractToDTO* visitor, DataLinkContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.DataLinkContractDTO dto = new Sellaza.Epayment.Ftx.InternalContracts.DataLinkContractDTO();
      bkm(visitor, contract, dto);
      brg((msclr.hd*) ((byte*) visitor + 4), dto);
    }
  }

  /// <summary>
  /// bkn fills this DTO.
  /// </summary>
  internal static unsafe void VisitToDto(Converter.ContractToDTO* visitor, DirectNetContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.DirectNetContractDTO dto = new Sellaza.Epayment.Ftx.InternalContracts.DirectNetContractDTO();
      bkn(visitor, contract, dto);
      brg((msclr.hd*) ((byte*) visitor + 4), dto);
    }
  }

  /// <summary>
  /// bkp fills both this DTO and the certificate variant below.
  /// </summary>
  internal static unsafe void VisitToDto(
    Converter.ContractToDTO* visitor,
    EbicsStandardContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.EbicsStandardContractDTO dto = new Sellaza.Epayment.Ftx.InternalContracts.EbicsStandardContractDTO();
      bkp(visitor, contract, dto);
      brg((msclr.hd*) ((byte*) visitor + 4), dto);
    }
  }

  internal static unsafe void VisitToDto(
    Converter.ContractToDTO* visitor,
    EbicsCertificateContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.EbicsCertificateContractDTO dto = new Sellaza.Epayment.Ftx.InternalContracts.EbicsCertificateContractDTO();
      bkp(visitor, contract, dto);
      brg((msclr.hd*) ((byte*) visitor + 4), dto);
    }
  }

  /// <summary>
  /// bkq fills this DTO.
  /// </summary>
  internal static unsafe void VisitToDto(Converter.ContractToDTO* visitor, EFinanceContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.EFinanceContractDTO dto = new Sellaza.Epayment.Ftx.InternalContracts.EFinanceContractDTO();
      bkq(visitor, contract, dto);
      brg((msclr.hd*) ((byte*) visitor + 4), dto);
    }
  }

  /// <summary>
  /// bkr fills both this DTO and the soft-cert variant below.
  /// </summary>
  internal static unsafe void VisitToDto(
    Converter.ContractToDTO* visitor,
    FinnovaStandardContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.FinnovaStandardContractDTO dto = new Sellaza.Epayment.Ftx.InternalContracts.FinnovaStandardContractDTO();
      bkr(visitor, contract, dto);
      brg((msclr.hd*) ((byte*) visitor + 4), dto);
    }
  }

  internal static unsafe void VisitToDto(
    Converter.ContractToDTO* visitor,
    FinnovaSoftCertContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.FinnovaSoftCertContractDTO dto = new Sellaza.Epayment.Ftx.InternalContracts.FinnovaSoftCertContractDTO();
      bkr(visitor, contract, dto);
      brg((msclr.hd*) ((byte*) visitor + 4), dto);
    }
  }

  /// <summary>
  /// bks fills this DTO.
  /// </summary>
  internal static unsafe void VisitToDto(Converter.ContractToDTO* visitor, AlsariaContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.AlsariaContractDTO dto = new Sellaza.Epayment.Ftx.InternalContracts.AlsariaContractDTO();
      bks(visitor, contract, dto);
      brg((msclr.hd*) ((byte*) visitor + 4), dto);
    }
  }

  /// <summary>
  /// bkt fills this DTO.
  /// </summary>
  internal static unsafe void VisitToDto(Converter.ContractToDTO* visitor, InterSysContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.InterSysContractDTO dto = new Sellaza.Epayment.Ftx.InternalContracts.InterSysContractDTO();
      bkt(visitor, contract, dto);
      brg((msclr.hd*) ((byte*) visitor + 4), dto);
    }
  }

  /// <summary>
  /// bku fills this DTO.
  /// </summary>
  internal static unsafe void VisitToDto(Converter.ContractToDTO* visitor, MbsipContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.MbsipContractDTO dto = new Sellaza.Epayment.Ftx.InternalContracts.MbsipContractDTO();
      bku(visitor, contract, dto);
      brg((msclr.hd*) ((byte*) visitor + 4), dto);
    }
  }

  /// <summary>
  /// bkv fills this DTO.
  /// </summary>
  internal static unsafe void VisitToDto(Converter.ContractToDTO* visitor, OnbaContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.OnbaContractDTO dto = new Sellaza.Epayment.Ftx.InternalContracts.OnbaContractDTO();
      bkv(visitor, contract, dto);
      brg((msclr.hd*) ((byte*) visitor + 4), dto);
    }
  }

  /// <summary>
  /// bkw fills this DTO.
  /// </summary>
  internal static unsafe void VisitToDto(Converter.ContractToDTO* visitor, PayNetContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.PayNetContractDTO dto = new Sellaza.Epayment.Ftx.InternalContracts.PayNetContractDTO();
      bkw(visitor, contract, dto);
      brg((msclr.hd*) ((byte*) visitor + 4), dto);
    }
  }

  /// <summary>
  /// bkx fills this DTO.
  /// </summary>
  internal static unsafe void VisitToDto(Converter.ContractToDTO* visitor, Sbs5Contract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.Sbs5ContractDTO dto = new Sellaza.Epayment.Ftx.InternalContracts.Sbs5ContractDTO();
      bkx(visitor, contract, dto);
      brg((msclr.hd*) ((byte*) visitor + 4), dto);
    }
  }

  /// <summary>
  /// bky fills this DTO.
  /// </summary>
  internal static unsafe void VisitToDto(Converter.ContractToDTO* visitor, SobacoContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.SobacoContractDTO dto = new Sellaza.Epayment.Ftx.InternalContracts.SobacoContractDTO();
      bky(visitor, contract, dto);
      brg((msclr.hd*) ((byte*) visitor + 4), dto);
    }
  }

  /// <summary>
  /// This overload has no null check and no field helper: it always stores a fresh default DTO,
  /// whatever contract holds.
  /// </summary>
  internal static unsafe void VisitToDto(Converter.ContractToDTO* visitor, BriritorOfxContract* contract)
  {
    Sellaza.Epayment.Ftx.InternalContracts.BriritorOfxContractDTO dto = new Sellaza.Epayment.Ftx.InternalContracts.BriritorOfxContractDTO();
    brg((msclr.hd*) ((byte*) visitor + 4), dto);
  }

  /// <summary>
  /// bkz fills this DTO.
  /// </summary>
  internal static unsafe void VisitToDto(Converter.ContractToDTO* visitor, YellowBillContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.YellowBillContractDTO dto = new Sellaza.Epayment.Ftx.InternalContracts.YellowBillContractDTO();
      bkz(visitor, contract, dto);
      brg((msclr.hd*) ((byte*) visitor + 4), dto);
    }
  }

  /// <summary>
  /// Copy visitors create no DTO. Each takes the DTO held at offset 8, casts it to the type
  /// matching the contract, and fills it in place through the same helper as VisitToDto, passing
  /// the visitor as a ContractToDTO. A held DTO of another type makes the cast throw
  /// InvalidCastException, and a null contract does nothing.
  /// </summary>
  internal static unsafe void VisitCopyToDto(Converter.CopyContractToDTO* visitor, AlvierContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.AlvierContractDTO dto = (Sellaza.Epayment.Ftx.InternalContracts.AlvierContractDTO) bpo((hw*) ((byte*) visitor + 8));
      bkh((Converter.ContractToDTO*) visitor, contract, dto);
    }
  }

  internal static unsafe void VisitCopyToDto(Converter.CopyContractToDTO* visitor, EvvizaNetContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.EvvizaNetContractDTO dto = (Sellaza.Epayment.Ftx.InternalContracts.EvvizaNetContractDTO) bpo((hw*) ((byte*) visitor + 8));
      bkj((Converter.ContractToDTO*) visitor, contract, dto);
    }
  }

  internal static unsafe void VisitCopyToDto(
    Converter.CopyContractToDTO* visitor,
    SellazaEBankingSoftCertContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.SellazaEBankingSoftCertContractDTO dto = (Sellaza.Epayment.Ftx.InternalContracts.SellazaEBankingSoftCertContractDTO) bpo((hw*) ((byte*) visitor + 8));
      bkk((Converter.ContractToDTO*) visitor, contract, dto);
    }
  }

  internal static unsafe void VisitCopyToDto(
    Converter.CopyContractToDTO* visitor,
    SellazaEBankingEMatrixContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.SellazaEBankingEMatrixContractDTO dto = (Sellaza.Epayment.Ftx.InternalContracts.SellazaEBankingEMatrixContractDTO) bpo((hw*) ((byte*) visitor + 8));
      bkk((Converter.ContractToDTO*) visitor, contract, dto);
    }
  }

  /// <summary>
  /// Empty, so the held DTO stays unchanged for this contract type.
  /// </summary>
  internal static unsafe void VisitCopyToDto(
    Converter.CopyContractToDTO* visitor,
    SellazaEBankingHwTokenContract* contract)
  {
  }

  /// <summary>
  /// Shares bkk with the soft-cert and e-matrix copy overloads.
  /// </summary>
  internal static unsafe void VisitCopyToDto(
    Converter.CopyContractToDTO* visitor,
    SellazaEBankingStandardContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.SellazaEBankingStandardContractDTO dto = (Sellaza.Epayment.Ftx.InternalContracts.SellazaEBankingStandardContractDTO) bpo((hw*) ((byte*) visitor + 8));
      bkk((Converter.ContractToDTO*) visitor, contract, dto);
    }
  }

  /// <summary>
  /// Fills through bkl, as the matching VisitToDto does.
  /// </summary>
  internal static unsafe void VisitCopyToDto(
    Converter.CopyContractToDTO* visitor,
    CyberIbisContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.CyberIbisContractDTO dto = (Sellaza.Epayment.Ftx.InternalContracts.CyberIbisContractDTO) bpo((hw*) ((byte*) visitor + 8));
      bkl((Converter.ContractToDTO*) visitor, contract, dto);
    }
  }

  /// <summary>
  /// Fills through bkm, as the matching VisitToDto does.
  /// </summary>
  internal static unsafe void VisitCopyToDto(
    Converter.CopyContractToDTO* visitor,
    DataLinkContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.DataLinkContractDTO dto = (Sellaza.Epayment.Ftx.InternalContracts.DataLinkContractDTO) bpo((hw*) ((byte*) visitor + 8));
      bkm((Converter.ContractToDTO*) visitor, contract, dto);
    }
  }

  /// <summary>
  /// Fills through bkn, as the matching VisitToDto does.
  /// </summary>
  internal static unsafe void VisitCopyToDto(
    Converter.CopyContractToDTO* visitor,
    DirectNetContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.DirectNetContractDTO dto = (Sellaza.Epayment.Ftx.InternalContracts.DirectNetContractDTO) bpo((hw*) ((byte*) visitor + 8));
      bkn((Converter.ContractToDTO*) visitor, contract, dto);
    }
  }

  /// <summary>
  /// Fills through bkp, the helper shared with the certificate DTO in VisitToDto.
  /// </summary>
  internal static unsafe void VisitCopyToDto(
    Converter.CopyContractToDTO* visitor,
    EbicsStandardContract* contract)
  {
    if (contract != null)
    {
      Sellaza.Epayment.Ftx.InternalContracts.EbicsStandardContractDTO dto = (Sellaza.Epayment.Ftx.InternalContracts.EbicsStandardContractDTO) bpo((hw*) ((byte*) visitor + 8));
      bkp((Converter.ContractToDTO*) visitor, contract, dto);
    }
  }
}
