/*
 * Copies native contract records into managed DTOs, and provides small in-place helpers for the
 * native strings, optionals, vectors, trees and GC handles this class works with by raw offset.
 * Each CopyToDto overload with a body skips a null contract, takes the DTO from the GC handle slot
 * 8 bytes into the visitor, casts it to the concrete DTO type and passes visitor, contract and DTO
 * to a per-type copier. The other helpers read and write 4-byte fields at fixed offsets. Strings
 * keep a size at +16 and a second field at +20, and vectors keep first, last and end-of-storage
 * pointers at +0, +4 and +8. Trees keep a head node at +0 and a count at +4. Managed objects are
 * reached through GCHandle values stored as integers, so a slot must be filled by GcRootConstruct
 * or GcRootHandleConstruct before it is read, set or freed.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using Sellaza.Epayment.Ftx.InternalContracts;

internal partial class Module1
{
    internal static unsafe void CopyToDto(Converter.CopyContractToDTO* visitor, EbicsCertificateContract* contract)
    {
        // A null contract makes the call a no-op: no handle is read and the copier is not called.
        if (contract != null)
        {
            // The handle slot sits at visitor + 8. The explicit cast throws InvalidCastException
            // if that handle targets a DTO of another class, so the visitor must have been built
            // around a DTO matching this contract type.
            EbicsCertificateContractDTO d = (EbicsCertificateContractDTO)GcRootHandleGet((hw*)((nint)visitor + 8));
            // The same visitor address is passed on as a ContractToDTO pointer, so the copier sees
            // the same object the handle was read from.
            bkp((Converter.ContractToDTO*)visitor, contract, d);
        }
    }

    internal static unsafe void CopyToDto(Converter.CopyContractToDTO* visitor, EFinanceContract* contract)
    {
        if (contract != null)
        {
            EFinanceContractDTO d = (EFinanceContractDTO)GcRootHandleGet((hw*)((nint)visitor + 8));
            bkq((Converter.ContractToDTO*)visitor, contract, d);
        }
    }

    internal static unsafe void CopyToDto(Converter.CopyContractToDTO* visitor, FinnovaStandardContract* contract)
    {
        if (contract != null)
        {
            FinnovaStandardContractDTO d = (FinnovaStandardContractDTO)GcRootHandleGet((hw*)((nint)visitor + 8));
            bkr((Converter.ContractToDTO*)visitor, contract, d);
        }
    }

    internal static unsafe void CopyToDto(Converter.CopyContractToDTO* visitor, FinnovaSoftCertContract* contract)
    {
        if (contract != null)
        {
            FinnovaSoftCertContractDTO d = (FinnovaSoftCertContractDTO)GcRootHandleGet((hw*)((nint)visitor + 8));
            // Calls bkr, the same routine the preceding overload uses, so these two contract kinds
            // share one copier and differ only in the DTO class cast to.
            bkr((Converter.ContractToDTO*)visitor, contract, d);
        }
    }

    internal static unsafe void CopyToDto(Converter.CopyContractToDTO* visitor, AlsariaContract* contract)
    {
        if (contract != null)
        {
            AlsariaContractDTO d = (AlsariaContractDTO)GcRootHandleGet((hw*)((nint)visitor + 8));
            bks((Converter.ContractToDTO*)visitor, contract, d);
        }
    }

    internal static unsafe void CopyToDto(Converter.CopyContractToDTO* visitor, InterSysContract* contract)
    {
        if (contract != null)
        {
            InterSysContractDTO d = (InterSysContractDTO)GcRootHandleGet((hw*)((nint)visitor + 8));
            bkt((Converter.ContractToDTO*)visitor, contract, d);
        }
    }

    internal static unsafe void CopyToDto(Converter.CopyContractToDTO* visitor, MbsipContract* contract)
    {
        if (contract != null)
        {
            MbsipContractDTO d = (MbsipContractDTO)GcRootHandleGet((hw*)((nint)visitor + 8));
            bku((Converter.ContractToDTO*)visitor, contract, d);
        }
    }

    internal static unsafe void CopyToDto(Converter.CopyContractToDTO* visitor, OnbaContract* contract)
    {
        if (contract != null)
        {
            OnbaContractDTO d = (OnbaContractDTO)GcRootHandleGet((hw*)((nint)visitor + 8));
            bkv((Converter.ContractToDTO*)visitor, contract, d);
        }
    }

    internal static unsafe void CopyToDto(Converter.CopyContractToDTO* visitor, PayNetContract* contract)
    {
        if (contract != null)
        {
            PayNetContractDTO d = (PayNetContractDTO)GcRootHandleGet((hw*)((nint)visitor + 8));
            bkw((Converter.ContractToDTO*)visitor, contract, d);
        }
    }

    internal static unsafe void CopyToDto(Converter.CopyContractToDTO* visitor, Sbs5Contract* contract)
    {
        if (contract != null)
        {
            Sbs5ContractDTO d = (Sbs5ContractDTO)GcRootHandleGet((hw*)((nint)visitor + 8));
            bkx((Converter.ContractToDTO*)visitor, contract, d);
        }
    }

    internal static unsafe void CopyToDto(Converter.CopyContractToDTO* visitor, SobacoContract* contract)
    {
        if (contract != null)
        {
            SobacoContractDTO d = (SobacoContractDTO)GcRootHandleGet((hw*)((nint)visitor + 8));
            bky((Converter.ContractToDTO*)visitor, contract, d);
        }
    }

    internal static unsafe void CopyToDto(Converter.CopyContractToDTO* visitor, UbsOfxContract* contract)
    {
    }

    internal static unsafe void CopyToDto(Converter.CopyContractToDTO* visitor, YellowBillContract* contract)
    {
        if (contract != null)
        {
            YellowBillContractDTO d = (YellowBillContractDTO)GcRootHandleGet((hw*)((nint)visitor + 8));
            bkz((Converter.ContractToDTO*)visitor, contract, d);
        }
    }

    /// <summary>
    /// Initializes a string in place. The size at +16 and the field at +20 are both zeroed before
    /// aye runs, so aye always starts from a zero-length state. The same pointer is returned so
    /// calls can be chained.
    /// </summary>
    internal static unsafe std.bk* StringConstruct(std.bk* self)
    {
        *(int*)((nint)self + 16) = 0;
        *(int*)((nint)self + 20) = 0;
        aye(self, false, 0u);
        return self;
    }

    /// <summary>
    /// Builds an empty string first so StringAssignRvalue writes into a known state, then takes
    /// over _Right's contents. _Right is reset by aye as the last step of that assignment.
    /// </summary>
    internal static unsafe std.bk* StringMoveConstruct(std.bk* self, std.bk* _Right)
    {
        *(int*)((nint)self + 16) = 0;
        *(int*)((nint)self + 20) = 0;
        aye(self, false, 0u);
        StringAssignRvalue(self, _Right);
        return self;
    }

    internal static unsafe uint StringSize(std.bk* self)
    {
        // The length comes straight from the +16 field, with no terminator scan.
        return (uint)(*(int*)((nint)self + 16));
    }

    /// <summary>
    /// Measures _Ptr by scanning for its terminator, then passes start offset 0, this string's size
    /// and the measured length to blz, whose result is returned unchanged.
    /// </summary>
    internal static unsafe int StringCompare(std.bk* self, sbyte* _Ptr)
    {
        sbyte* ptr = _Ptr;
        uint num;
        // An empty C string skips the loop and compares with length 0.
        if (*ptr == 0)
        {
            num = 0u;
        }
        else
        {
            do
            {
                ptr = ptr + 1;
            }
            while (*ptr != 0);
            // The byte distance from _Ptr to the terminator is the length without the terminator.
            // Example: for "abc" the loop stops at _Ptr + 3, so num is 3.
            num = (uint)((int)((long)ptr - (long)((ulong)_Ptr)));
        }
        return blz(self, 0u, (uint)(*(int*)((nint)self + 16)), _Ptr, num);
    }

    /// <summary>
    /// The null state only sets the flag byte at +8 to 1. The 8-byte value at +0 is left as it was,
    /// and the dummy argument only picks this overload.
    /// </summary>
    internal static unsafe fx* OptionalConstruct(fx* self, null_type* dummy)
    {
        *(sbyte*)((nint)self + 8) = 1;
        return self;
    }

    /// <summary>
    /// Storing a value clears the flag at +8, so OptionalIsNull returns false afterwards.
    /// </summary>
    internal static unsafe fx* OptionalConstruct(fx* self, long value)
    {
        *(long*)((nint)self + 0) = value;
        *(sbyte*)((nint)self + 8) = 0;
        return self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool OptionalIsNull(fx* self)
    {
        // Any nonzero flag byte counts as null, not only the value 1 written by the null
        // constructor.
        return *(byte*)((nint)self + 8) != 0;
    }

    /// <summary>
    /// Zeroes this vector's three pointers and calls ekt on both objects. It then copies first,
    /// last and end from _Right and zeroes _Right's, so the buffer has one owner and _Right is left
    /// empty.
    /// </summary>
    internal static unsafe std.ga* GuidVectorMoveConstruct(std.ga* self, std.ga* _Right)
    {
        *(int*)((nint)self + 0) = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        ekt((std._Container_base0*)self, (std._Container_base0*)_Right);
        *(int*)((nint)self + 0) = *(int*)((nint)_Right + 0);
        *(int*)((nint)self + 4) = *(int*)((nint)_Right + 4);
        *(int*)((nint)self + 8) = *(int*)((nint)_Right + 8);
        *(int*)((nint)_Right + 0) = 0;
        *(int*)((nint)_Right + 4) = 0;
        *(int*)((nint)_Right + 8) = 0;
        return self;
    }

    /// <summary>
    /// A GUID iterator holds only a raw element pointer, so begin is the +0 pointer copied as is.
    /// </summary>
    internal static unsafe std.gr* GuidVectorBegin(std.ga* self, std.gr* target)
    {
        *(int*)((nint)target + 0) = *(int*)((nint)self + 0);
        return target;
    }

    /// <summary>
    /// End is the +4 pointer, one past the last stored GUID.
    /// </summary>
    internal static unsafe std.gr* GuidVectorEnd(std.ga* self, std.gr* target)
    {
        *(int*)((nint)target + 0) = *(int*)((nint)self + 4);
        return target;
    }

    /// <summary>
    /// The count at +4 is zeroed, and the head slot at +0 is filled with what bsi returns when
    /// given this same object.
    /// </summary>
    internal static unsafe std.gw* MapConstruct(std.gw* self)
    {
        *(int*)((nint)self + 0) = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 0) = bsi((std.hp*)self);
        return self;
    }

    internal static unsafe std.gw* MapMoveConstruct(std.gw* self, std.gw* _Right)
    {
        bol((std.gz*)self, (std.gz*)_Right);
        return self;
    }

    internal static unsafe std.ha* TreeBegin(std.gz* self, std.ha* target)
    {
        *(int*)((nint)target + 0) = *(int*)((nint)self + 0);
        return target;
    }

    /// <summary>
    /// All three pointers start null. ProtocolVectorEmpty then returns true, and ProtocolVectorTidy
    /// leaves the vector alone.
    /// </summary>
    internal static unsafe std.hb* ProtocolVectorConstruct(std.hb* self)
    {
        *(int*)((nint)self + 0) = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        return self;
    }

    internal static unsafe void ProtocolVectorDestruct(std.hb* self)
    {
        // Tidy checks the first pointer, so destroying a vector that never allocated does nothing.
        ProtocolVectorTidy(self);
    }

    internal static unsafe std.hc* ProtocolVectorBegin(std.hb* self, std.hc* target)
    {
        *(int*)((nint)target + 0) = *(int*)((nint)self + 0);
        return target;
    }

    internal static unsafe std.hc* ProtocolVectorEnd(std.hb* self, std.hc* target)
    {
        *(int*)((nint)target + 0) = *(int*)((nint)self + 4);
        return target;
    }

    /// <summary>
    /// Appends one 4-byte element. When _Val points into this vector's own storage, its index is
    /// saved first because bpb, called when the vector is full, may change the buffer. The element
    /// is then re-read at the same index from the current first pointer.
    /// </summary>
    internal static unsafe void ProtocolVectorPushBack(std.hb* self, PartnerProtocol** _Val)
    {
        uint last = (uint)(*(int*)((nint)self + 4));
        // The half-open test first <= _Val < last is the same one ProtocolVectorInside uses.
        bool insideVector = (nuint)(nint)_Val < last && (uint)(*(int*)self) <= (nuint)(nint)_Val;
        if (insideVector)
        {
            // Byte offset divided by 4, the element size. Example: first 0x1000 and _Val 0x1008
            // give index 2.
            nint index = ((nint)_Val - *(int*)self) >> 2;
            // Last equal to end-of-storage means there is no spare slot for the new element.
            if ((int)last == *(int*)((nint)self + 8))
            {
                bpb(self, 1u);
            }

            // Rebuilt from the first pointer read after bpb, so it follows any new buffer. For
            // index 2 this is first + 8.
            PartnerProtocol** source = (PartnerProtocol**)(index * 4 + *(int*)self);
            // The new element is written at the current last pointer, also read after the possible
            // bpb call.
            PartnerProtocol** ptr = (PartnerProtocol**)(*(int*)((nint)self + 4));
            bool constructed = false;
            try
            {
                if (ptr != null)
                {
                    *(int*)ptr = *(int*)source;
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete((void*)ptr, (void*)ptr);
                }
            }

            *(int*)((nint)self + 4) = *(int*)((nint)self + 4) + 4;
        }
        else
        {
            // A value outside the vector is not moved by bpb, so _Val can be read directly after
            // it.
            if ((int)last == *(int*)((nint)self + 8))
            {
                bpb(self, 1u);
            }
            PartnerProtocol** ptr = (PartnerProtocol**)(*(int*)((nint)self + 4));
            if (ptr != null)
            {
                *(int*)ptr = *(int*)_Val;
            }

            *(int*)((nint)self + 4) = *(int*)((nint)self + 4) + 4;
        }
    }

    internal static unsafe msclr.hd* GcRootConstruct(msclr.hd* self, ContractBaseDTO _ptr)
    {
        // GCHandle.Alloc with no type gives a Normal handle, which keeps the DTO reachable until
        // the handle is freed. A null DTO is accepted and gives a handle with a null target.
        IntPtr handle = (IntPtr)GCHandle.Alloc(_ptr);
        *(int*)((nint)self + 0) = (int)handle.ToPointer();
        return self;
    }

    internal static unsafe msclr.hd* GcRootAssign(msclr.hd* self, ContractBaseDTO _right)
    {
        // Goes through AutoGcRootReset, so a different previous target may be disposed before the
        // new one is stored.
        AutoGcRootReset(self, _right);
        return self;
    }

    internal static unsafe ContractBaseDTO GcRootGet(msclr.hd* self)
    {
        // Reads the same +0 handle slot that GcRootConstruct fills.
        return GcRootHandleGet((hw*)self);
    }

    /// <summary>
    /// Requests 2 bytes per character from eko and stores the returned pointer at +0.
    /// </summary>
    internal static unsafe msclr.interop.details.he* WideCharBufferConstruct(msclr.interop.details.he* self, uint _size)
    {
        uint num;
        // Sizes up to 2147483647 double without leaving 32 bits. Example: _size 10 requests 20
        // bytes, while larger sizes request 4294967295 bytes instead of a wrapped value.
        if (_size <= 2147483647u)
        {
            num = _size << 1;
        }
        else
        {
            num = 4294967295u;
        }
        *(int*)((nint)self + 0) = (int)eko(num);
        return self;
    }

    internal static unsafe void WideCharBufferDestruct(msclr.interop.details.he* self)
    {
        // Hands the stored pointer to ekq.
        ekq((void*)(*(int*)((nint)self + 0)));
    }

    internal static unsafe char* WideCharBufferGet(msclr.interop.details.he* self)
    {
        return (char*)(*(int*)((nint)self + 0));
    }

    internal static unsafe msclr.interop.details.hf* CharBufferConstruct(msclr.interop.details.hf* self, uint _size)
    {
        *(int*)((nint)self + 0) = (int)eko(_size);
        return self;
    }

    internal static unsafe void CharBufferDestruct(msclr.interop.details.hf* self)
    {
        ekq((void*)(*(int*)((nint)self + 0)));
    }

    internal static unsafe sbyte* CharBufferGet(msclr.interop.details.hf* self)
    {
        return (sbyte*)(*(int*)((nint)self + 0));
    }

    /// <summary>
    /// Gives the buffer to the caller and zeroes the slot, so a later CharBufferDestruct passes
    /// null to ekq instead of the released buffer.
    /// </summary>
    internal static unsafe sbyte* CharBufferRelease(msclr.interop.details.hf* self)
    {
        sbyte* result = (sbyte*)(*(int*)((nint)self + 0));
        *(int*)((nint)self + 0) = 0;
        return result;
    }

    internal static unsafe void ProtocolListClear(hg* self)
    {
        // The list holds a pointer to its vector at +4. Clearing keeps that vector's storage.
        ProtocolVectorClear((std.hb*)(*(int*)((nint)self + 4)));
    }

    internal static unsafe int ProtocolListCount(hg* self)
    {
        std.hb* vector = (std.hb*)(*(int*)((nint)self + 4));
        // Count is (last - first) / 4. Example: first 0x2000 and last 0x200C give 3 elements.
        return (*(int*)((nint)vector + 4) - *(int*)vector) >> 2;
    }

    internal static unsafe void ProtocolListAdd(hg* self, PartnerProtocol** item)
    {
        // Forwards to ProtocolVectorPushBack, so an item taken from the list itself is handled by
        // its in-vector path.
        ProtocolVectorPushBack((std.hb*)(*(int*)((nint)self + 4)), item);
    }

    internal static unsafe PartnerProtocol** ProtocolIteratorDereference(std.gn* self)
    {
        // Returns the address of the element slot held by the iterator, not the element value.
        return (PartnerProtocol**)(*(int*)self);
    }

    internal static unsafe std.gn* ProtocolIteratorIncrement(std.gn* self)
    {
        *(int*)self = (*(int*)self + 4);
        return self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ProtocolIteratorNotEquals(std.gn* self, std.gn* _Right)
    {
        return ((*(int*)self == *(int*)_Right ? 1 : 0) == 0 ? 1 : 0) != 0;
    }

    internal static unsafe std.hh* TreeIteratorDereference(std.gp* self)
    {
        // A tree node's value starts 16 bytes in, after the links at +0, +4 and +8 and the flag
        // bytes that TreeNodeIsNil points into.
        return (std.hh*)(*(int*)self + 16);
    }

    internal static unsafe std.gp* TreeIteratorIncrement(std.gp* self)
    {
        // Moving to the next node is left to bpv, which gets the iterator's node-pointer field.
        bpv((std.hx*)self);
        return self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool TreeIteratorNotEquals(std.gp* self, std.gp* _Right)
    {
        return ((*(int*)self == *(int*)_Right ? 1 : 0) == 0 ? 1 : 0) != 0;
    }

    internal static unsafe void AuthModeMapClear(hi* self)
    {
        // The map object keeps a pointer to its tree at +4, and bon works on that tree.
        bon((std.gz*)(*(int*)((nint)self + 4)));
    }

    internal static unsafe FtxString* AuthModeMapGet(hi* self, Definitions.AuthMode.Values* key)
    {
        // The lookup is done entirely by boj on the tree at +4, and the string pointer it returns
        // is passed back.
        return boj((std.gw*)(*(int*)((nint)self + 4)), key);
    }

    internal static unsafe std.gr* GuidIteratorConstruct(std.gr* self)
    {
        *(int*)self = 0;
        return self;
    }

    internal static unsafe _GUID* GuidIteratorDereference(std.gr* self)
    {
        return (_GUID*)(*(int*)self);
    }

    internal static unsafe std.gr* GuidIteratorIncrement(std.gr* self)
    {
        *(int*)self = (*(int*)self + 16);
        return self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ConstGuidIteratorNotEquals(std.fy* self, std.fy* _Right)
    {
        return ((*(int*)self == *(int*)_Right ? 1 : 0) == 0 ? 1 : 0) != 0;
    }

    internal static unsafe void NullExceptionDestruct(null_exception* self)
    {
        ekr((std.exception*)self);
    }

    internal static unsafe void TreeValDestruct(std.hk* self)
    {
        // Deletes the node whose pointer is stored at +0.
        delete((void*)(*(int*)self));
    }

    internal static unsafe void TreeAllocDestruct(std.hl* self)
    {
        delete((void*)(*(int*)self));
    }

    /// <summary>
    /// Moves _Right into this string. When _Right's +20 field is below 16 the characters are copied
    /// from inside the object itself. Otherwise only the heap pointer at +0 is taken, and _Right's
    /// pointer is zeroed so the buffer has one owner. Size and +20 are copied last, and _Right is
    /// reset by aye.
    /// </summary>
    internal static unsafe void StringAssignRvalue(std.bk* self, std.bk* _Right)
    {
        if ((uint)(*(int*)((nint)_Right + 20)) < 16u)
        {
            // Copies size + 1 bytes so the terminator comes along. Example: size 5 copies 6 bytes.
            uint _Num = (uint)(*(int*)((nint)_Right + 16) + 1);
            // The sum wraps to 0 only for a stored size of 0xFFFFFFFF, and then nothing is copied.
            if (_Num != 0u)
            {
                memmove((void*)self, (void*)_Right, _Num);
            }
        }
        else
        {
            sbyte** ptr = (sbyte**)self;
            bool constructed = false;

            try
            {
                if (self != null)
                {
                    *(int*)self = *(int*)_Right;
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete((void*)ptr, (void*)self);
                }
            }

            *(int*)((nint)_Right + 0) = 0;
        }

        *(int*)((nint)self + 16) = *(int*)((nint)_Right + 16);
        *(int*)((nint)self + 20) = *(int*)((nint)_Right + 20);
        aye(_Right, false, 0u);
    }

    /// <summary>
    /// Takes _Right's three pointers after calling ekt and leaves _Right empty. The third parameter
    /// only selects this overload, and the other GuidVectorAssignRvalue has the same body.
    /// </summary>
    internal static unsafe void GuidVectorAssignRvalue(std.ga* self, std.ga* _Right, std.gm __unnamed001)
    {
        ekt((std._Container_base0*)self, (std._Container_base0*)_Right);
        *(int*)((nint)self + 0) = *(int*)((nint)_Right + 0);
        *(int*)((nint)self + 4) = *(int*)((nint)_Right + 4);
        *(int*)((nint)self + 8) = *(int*)((nint)_Right + 8);
        *(int*)((nint)_Right + 0) = 0;
        *(int*)((nint)_Right + 4) = 0;
        *(int*)((nint)_Right + 8) = 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GuidVectorInside(std.ga* self, _GUID* _Ptr)
    {
        // Half-open test first <= _Ptr < last. Addresses in spare capacity past last count as
        // outside.
        return (nuint)(nint)_Ptr < (uint)(*(int*)((nint)self + 4)) && (uint)(*(int*)self) <= (nuint)(nint)_Ptr;
    }

    internal static unsafe void GuidVectorOrphanRange(std.ga* self, _GUID* first, _GUID* last)
    {
    }

    /// <summary>
    /// The comparator and allocator arguments are not read. Only the count is zeroed and the head
    /// is set from bsi.
    /// </summary>
    internal static unsafe std.gz* TreeConstruct(std.gz* self, std.hm* _Parg, std.hn* _Al)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)self = bsi((std.hp*)self);
        return self;
    }

    internal static unsafe uint TreeSize(std.gz* self)
    {
        // The count at +4 is the number of stored entries, kept separately so it needs no walk.
        return (uint)(*(int*)((nint)self + 4));
    }

    internal static unsafe std.ho** TreeHead(std.gz* self)
    {
        // The head node pointer at +0 is returned as a node-pointer pointer without any
        // dereference.
        return (std.ho**)(*(int*)self);
    }

    internal static unsafe std.hn* TreeAllocatorSelect(std.hn* self)
    {
        return self;
    }

    internal static unsafe void TreeNodeAllocDestruct(std.hp* self)
    {
        delete((void*)(*(int*)self));
    }

    internal static unsafe std.hh* TreeNodeValue(std.ho* _Pnode)
    {
        // Same +16 value offset as the iterator dereference helpers.
        return (std.hh*)((nint)_Pnode + 16);
    }

    internal static unsafe uint ProtocolVectorCapacity(std.hb* self)
    {
        // Capacity is (end - first) / 4, counting both used and spare slots.
        return (uint)((*(int*)((nint)self + 8) - *(int*)self) >> 2);
    }

    internal static unsafe std.gn* ProtocolVectorBegin(std.hb* self, std.gn* target)
    {
        *(int*)((nint)target + 0) = *(int*)((nint)self + 0);
        return target;
    }

    internal static unsafe std.gn* ProtocolVectorEnd(std.hb* self, std.gn* target)
    {
        *(int*)((nint)target + 0) = *(int*)((nint)self + 4);
        return target;
    }

    internal static unsafe uint ProtocolVectorSize(std.hb* self)
    {
        // Size is (last - first) / 4. Example: 12 bytes apart gives 3.
        return (uint)((*(int*)((nint)self + 4) - *(int*)self) >> 2);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ProtocolVectorEmpty(std.hb* self)
    {
        // Empty exactly when first equals last. A never-allocated vector with both pointers null
        // also counts as empty.
        return (byte)((*(int*)self == *(int*)((nint)self + 4) ? 1 : 0)) != 0;
    }

    internal static unsafe void ProtocolVectorClear(std.hb* self)
    {
        // Calls eks, then moves last back to first. The buffer and end pointer stay, so later
        // pushes reuse the storage.
        eks((std._Container_base0*)self);
        *(int*)((nint)self + 4) = *(int*)((nint)self + 0);
    }

    internal static unsafe void ProtocolVectorDestroy(std.hb* self, PartnerProtocol** _First, PartnerProtocol** _Last)
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ProtocolVectorInside(std.hb* self, PartnerProtocol** _Ptr)
    {
        return (nuint)(nint)_Ptr < (uint)(*(int*)((nint)self + 4)) && (uint)(*(int*)self) <= (nuint)(nint)_Ptr;
    }

    /// <summary>
    /// A null first pointer means no buffer exists, so nothing happens. Otherwise the buffer is
    /// deleted and all three pointers are zeroed, which makes a second call a no-op.
    /// </summary>
    internal static unsafe void ProtocolVectorTidy(std.hb* self)
    {
        if (*(int*)self != 0)
        {
            eks((std._Container_base0*)self);
            delete((void*)(*(int*)self));
            *(int*)((nint)self + 0) = 0;
            *(int*)((nint)self + 4) = 0;
            *(int*)((nint)self + 8) = 0;
        }
    }

    internal static unsafe void ProtocolVectorOrphanRange(std.hb* self, PartnerProtocol** first, PartnerProtocol** last)
    {
    }

    internal static unsafe std.hr* ProtocolAllocatorConstruct(std.hr* self)
    {
        return self;
    }

    internal static unsafe std.hs* VectorValConstruct(std.hs* self, std.hr* allocator)
    {
        *(int*)((nint)self + 0) = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        return self;
    }

    internal static unsafe void VectorValDestroyAllocator(std.hs* self, std.ht* allocator)
    {
    }

    internal static unsafe std.ht* VectorValGetAllocator(std.hs* self, std.ht* target)
    {
        return target;
    }

    internal static unsafe std.ht* WrapAllocatorSelect(std.ht* self, std.ht* target)
    {
        return target;
    }

    internal static unsafe void WrapAllocatorDeallocate(std.ht* self, PartnerProtocol** _Ptr, uint _Count)
    {
        // _Count is not used, because delete releases the whole block from its pointer alone.
        delete((void*)_Ptr);
    }

    internal static unsafe msclr.hd* AutoGcRootConstruct(msclr.hd* self, ContractBaseDTO _right)
    {
        // Starts from whatever is in the slot and goes through AutoGcRootReset, so the handle at
        // +0 must already be valid.
        AutoGcRootReset(self, _right);
        return self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool AutoGcRootIsValid(msclr.hd* self)
    {
        // False whenever the handle's target is null, including a root built around a null DTO or
        // reset to null.
        return (byte)(((object)GcRootHandleGet((hw*)self) == null) ? 0 : 1) != 0;
    }

    internal static unsafe hw* GcRootHandleConstruct(hw* self, ContractBaseDTO t)
    {
        // Same handle allocation as GcRootConstruct, writing the handle value into the +0 slot.
        IntPtr handle = (IntPtr)GCHandle.Alloc(t);
        *(int*)((nint)self + 0) = (int)handle.ToPointer();
        return self;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void GcRootHandleDestruct(hw* self)
    {
        // Rebuilds the GCHandle from the stored integer, frees it and zeroes the slot. Converting
        // a zero value back to a GCHandle throws InvalidOperationException, so a second call on
        // the same slot fails.
        nint value = new IntPtr(*(int*)((nint)self + 0));
        GCHandle handle = (GCHandle)value;
        handle.Free();
        *(int*)((nint)self + 0) = 0;
    }

    [SecuritySafeCritical]
    internal static unsafe ContractBaseDTO GcRootHandleGet(hw* self)
    {
        nint value = new IntPtr(*(int*)((nint)self + 0));
        GCHandle handle = (GCHandle)value;
        // The cast passes a null target through as null. Any other target must be a
        // ContractBaseDTO, or the cast throws.
        return (ContractBaseDTO)handle.Target;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ProtocolIteratorEquals(std.gn* self, std.gn* _Right)
    {
        return ((*(int*)self == *(int*)_Right ? 1 : 0) != 0) ? true : false;
    }

    internal static unsafe std.hc* ProtocolVectorIteratorConstruct(std.hc* self, PartnerProtocol** _Parg, std._Container_base0* _Pvector)
    {
        *(int*)((nint)self + 0) = (int)_Parg;
        return self;
    }

    internal static unsafe std.ha* MapIteratorConstruct(std.ha* self)
    {
        *(int*)self = 0;
        return self;
    }

    internal static unsafe std.ha* MapIteratorConstruct(std.ha* self, std.ho* _Pnode, std.hq* _Plist)
    {
        *(int*)self = (int)_Pnode;
        return self;
    }

    internal static unsafe std.hh* MapIteratorDereference(std.ha* self)
    {
        // Points at the stored pair 16 bytes into the node, the same address TreeNodeValue gives.
        return (std.hh*)(*(int*)self + 16);
    }

    internal static unsafe std.ha* MapIteratorIncrement(std.ha* self)
    {
        // Advances through bpv, like TreeIteratorIncrement.
        bpv((std.hx*)self);
        return self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool TreeIteratorEquals(std.gp* self, std.gp* _Right)
    {
        return ((*(int*)self == *(int*)_Right ? 1 : 0) != 0 ? true : false);
    }

    internal static unsafe std.gr* GuidIteratorConstruct(std.gr* self, _GUID* _Parg, std._Container_base0* _Pvector)
    {
        *(int*)((nint)self + 0) = (int)_Parg;
        return self;
    }

    internal static unsafe std.fy* ConstGuidIteratorConstruct(std.fy* self)
    {
        *(int*)self = 0;
        return self;
    }

    internal static unsafe _GUID* ConstGuidIteratorDereference(std.fy* self)
    {
        return (_GUID*)(*(int*)self);
    }

    internal static unsafe std.fy* ConstGuidIteratorIncrement(std.fy* self)
    {
        *(int*)self = (*(int*)self + 16);
        return self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ConstGuidIteratorEquals(std.fy* self, std.fy* _Right)
    {
        return (byte)(*(int*)self == *(int*)_Right ? 1 : 0) != 0;
    }

    internal static unsafe void GuidVectorAssignRvalue(std.ga* self, std.ga* _Right, std.go __unnamed001)
    {
        ekt((std._Container_base0*)self, (std._Container_base0*)_Right);
        *(int*)((nint)self + 0) = *(int*)((nint)_Right + 0);
        *(int*)((nint)self + 4) = *(int*)((nint)_Right + 4);
        *(int*)((nint)self + 8) = *(int*)((nint)_Right + 8);
        *(int*)((nint)_Right + 0) = 0;
        *(int*)((nint)_Right + 4) = 0;
        *(int*)((nint)_Right + 8) = 0;
    }

    internal static unsafe uint GuidVectorUnusedCapacity(std.ga* self)
    {
        // Spare slots are (end - last) / 16, the number of GUIDs that fit before the vector must
        // grow.
        return (uint)((*(int*)((nint)self + 8) - *(int*)((nint)self + 4)) >> 4);
    }

    /// <summary>
    /// Proposes a new capacity of the current capacity plus half, and returns the larger of that
    /// and _Count. If the sum would pass 268435455 elements, the proposal becomes 0 so _Count
    /// decides. Example: capacity 10 gives 15, and with _Count 20 the result is 20.
    /// </summary>
    internal static unsafe uint GuidVectorGrowTo(std.ga* self, uint _Count)
    {
        uint result;
        uint num;
        uint num2 = (uint)((*(int*)((nint)self + 8) - *(int*)self) >> 4);
        uint num3 = num2 >> 1;
        // Written as limit - half < capacity so the check itself cannot overflow. 268435455 times
        // 16 bytes still fits in 32 bits.
        if (268435455u - num3 < num2)
        {
            num = 0u;
        }
        else
        {
            num = num3 + num2;
        }
        if (num >= _Count)
        {
            result = num;
        }
        else
        {
            result = _Count;
        }
        return result;
    }

    internal static unsafe std.ha* TreeFind(std.gz* self, std.ha* target, Definitions.AuthMode.Values* _Keyval)
    {
        *(int*)((nint)target + 0) = (int)brq(self, _Keyval);
        return target;
    }

    internal static unsafe std.ho** TreeRightmost(std.gz* self)
    {
        // Address of the head node's +8 link.
        return (std.ho**)(*(int*)self + 8);
    }

    internal static unsafe std.ho** TreeRoot(std.gz* self)
    {
        // Address of the head node's +4 link.
        return (std.ho**)(*(int*)self + 4);
    }

    internal static unsafe Definitions.AuthMode.Values* TreeKey(std.gz* self, std.ho* _Pnode)
    {
        // The key is the first member of the stored pair, so it sits at the same +16 offset as the
        // value.
        return (Definitions.AuthMode.Values*)((nint)_Pnode + 16);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool AuthModeLess(std.hm* self, Definitions.AuthMode.Values* _Left, Definitions.AuthMode.Values* _Right)
    {
        // Keys are ordered by their 32-bit integer value. Equal keys compare false both ways, so
        // each key can be told apart by Less alone.
        return ((*(int*)_Left < *(int*)_Right ? 1 : 0) != 0) ? true : false;
    }

    internal static unsafe std.hk* TreeValConstruct(std.hk* self, std.hm* __unnamed000, std.hn* _Al)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)self = bsi((std.hp*)self);
        return self;
    }

    internal static unsafe std.hm* TreeValGetComparator(std.hk* self, std.hm* target)
    {
        return target;
    }

    internal static unsafe void TreeValDestroyComparator(std.hk* self, std.hm* comparator)
    {
    }

    internal static unsafe void TreeNodeAllocDestroyAllocator(std.hp* self, std.hy* allocator)
    {
    }

    internal static unsafe void TreeNodeFree(std.hp* self, std.ho* _Pnode)
    {
        delete((void*)_Pnode);
    }

    internal static unsafe std.hy* TreeNodeGetAllocator(std.hp* self, std.hy* target)
    {
        return target;
    }

    internal static unsafe sbyte* TreeNodeIsNil(std.ho* _Pnode)
    {
        // Returns the address of the byte at +13, not its value, so callers read or write the flag
        // through the pointer.
        return (sbyte*)((nint)_Pnode + 13);
    }

    internal static unsafe std.ho** TreeNodeLeft(std.ho* _Pnode)
    {
        // The left link is the node's first field, at +0.
        return (std.ho**)_Pnode;
    }

    internal static unsafe std.ho** TreeNodeParent(std.ho* _Pnode)
    {
        // The parent link is at +4.
        return (std.ho**)((nint)_Pnode + 4);
    }

    internal static unsafe std.ho** TreeNodeRight(std.ho* _Pnode)
    {
        // The right link is at +8.
        return (std.ho**)((nint)_Pnode + 8);
    }

    internal static unsafe uint ProtocolVectorUnusedCapacity(std.hb* self)
    {
        // Spare slots are (end - last) / 4.
        return (uint)((*(int*)((nint)self + 8) - *(int*)((nint)self + 4)) >> 2);
    }

    internal static unsafe uint ProtocolVectorMaxSize(std.hb* self)
    {
        // 1073741823 four-byte slots make 0xFFFFFFFC bytes, the most that fits in 32 bits.
        return 1073741823u;
    }

    /// <summary>
    /// Same growth rule as GuidVectorGrowTo with 4-byte elements: capacity plus half, else _Count
    /// when larger. Example: capacity 4 proposes 6, and _Count 7 returns 7. A growth that would
    /// pass ProtocolVectorMaxSize proposes 0.
    /// </summary>
    internal static unsafe uint ProtocolVectorGrowTo(std.hb* self, uint _Count)
    {
        uint result;
        uint num;
        uint num2 = (uint)((*(int*)((nint)self + 8) - *(int*)self) >> 2);
        uint num3 = num2 >> 1;
        if (1073741823u - num3 < num2)
        {
            num = 0u;
        }
        else
        {
            num = num3 + num2;
        }
        if (num >= _Count)
        {
            result = num;
        }
        else
        {
            result = _Count;
        }
        return result;
    }

    internal static unsafe void ProtocolAllocatorDeallocate(std.hr* self, PartnerProtocol** _Ptr, uint __unnamed001)
    {
        delete((void*)_Ptr);
    }

    internal static unsafe std.ht* WrapAllocatorConstruct(std.ht* self)
    {
        return self;
    }

    internal static unsafe std.ht* WrapAllocatorConstruct(std.ht* self, std.hr* _Right)
    {
        return self;
    }

    internal static unsafe PartnerProtocol** WrapAllocatorAllocate(std.ht* self, uint _Count)
    {
        void* memory = null;
        if (_Count != 0u)
        {
            // The limit keeps _Count << 2 inside 32 bits. Example: 3 requests 12 bytes.
            if (_Count <= 1073741823u)
            {
                memory = @new(_Count << 2);
            }

            if (memory == null)
            {
                ekj();
                return null;
            }
        }
        return (PartnerProtocol**)memory;
    }

    internal static unsafe std.hr* ProtocolAllocatorCopy(std.hr* self, std.hr* _Al)
    {
        return self;
    }

    /// <summary>
    /// Zeroes three 4-byte fields.
    /// </summary>
    internal static unsafe std.ia* ContainerConstruct(std.ia* self)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        return self;
    }

    /// <summary>
    /// Does nothing when _new_ptr is the object already held. Otherwise a non-null current target
    /// that implements IDisposable is disposed, and then the same handle is pointed at _new_ptr.
    /// The handle is reused rather than freed, and passing null disposes the old target and leaves
    /// the root empty.
    /// </summary>
    internal static unsafe void AutoGcRootReset(msclr.hd* self, ContractBaseDTO _new_ptr)
    {
        if ((object)GcRootHandleGet((hw*)self) != (object)_new_ptr)
        {
            int num;
            if ((object)GcRootHandleGet((hw*)self) == null)
            {
                num = 0;
            }
            else
            {
                num = 1;
            }
            if ((byte)num != 0)
            {
                IDisposable disposable = (object)GcRootHandleGet((hw*)self) as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            GcRootHandleSet((hw*)self, _new_ptr);
        }
    }

    internal static unsafe std.gn* ProtocolIteratorConstruct(std.gn* self, PartnerProtocol** _Parg, std._Container_base0* _Pvector)
    {
        *(int*)((nint)self + 0) = (int)_Parg;
        return self;
    }

    internal static unsafe void ProtocolIteratorCompatible(std.gn* self, std.gn* other)
    {
    }

    internal static unsafe std.hh* MapIteratorArrow(std.ha* self)
    {
        // Same +16 address as MapIteratorDereference, used for member access through the iterator.
        return (std.hh*)(*(int*)self + 16);
    }

    internal static unsafe std.gp* TreeIteratorConstruct(std.gp* self)
    {
        *(int*)self = 0;
        return self;
    }

    internal static unsafe std.gp* TreeIteratorConstruct(std.gp* self, std.ho* _Pnode, std.hq* _Plist)
    {
        *(int*)self = (int)_Pnode;
        return self;
    }

    internal static unsafe std.ho* TreeUnitIteratorNode(std.hx* self)
    {
        // The iterator's only field is its node pointer, returned as is.
        return (std.ho*)(*(int*)self);
    }

    internal static unsafe void ConstGuidIteratorCompatible(std.fy* self, std.fy* other)
    {
    }

    internal static unsafe std.hh* Forward(std.hh* _Val)
    {
        // Returns the pointer unchanged.
        return _Val;
    }

    internal static unsafe std.gb* GuidVectorGetAllocator(std.ga* self, std.gb* target)
    {
        return target;
    }

    internal static unsafe Definitions.AuthMode.Values* TreeKeyOfValue(std.gz* self, std.hh* _Val)
    {
        // The pair begins with its key, so the value address is also the key address.
        return (Definitions.AuthMode.Values*)_Val;
    }

    internal static unsafe std.hl* TreeAllocConstruct(std.hl* self, std.hn* _Al)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)self = bsi((std.hp*)self);
        return self;
    }

    internal static unsafe std.hy* NodeAllocatorConstruct(std.hy* self)
    {
        return self;
    }

    internal static unsafe void NodeAllocatorDeallocate(std.hy* self, std.ho* _Ptr, uint _Count)
    {
        // The count is ignored, and the single node block is deleted.
        delete((void*)_Ptr);
    }

    internal static unsafe std.hr* ProtocolAllocatorSelect(std.hr* self, std.hr* target)
    {
        return target;
    }

    internal static unsafe std.hr* ProtocolAllocatorConstruct(std.hr* self, std.hr* other)
    {
        return self;
    }

    /// <summary>
    /// Same rules as WrapAllocatorAllocate: zero gives null, counts up to 1073741823 request four
    /// bytes each, and failure calls ekj and returns null.
    /// </summary>
    internal static unsafe PartnerProtocol** ProtocolAllocatorAllocate(std.hr* self, uint _Count)
    {
        void* memory = null;
        if (_Count != 0u)
        {
            if (_Count <= 1073741823u)
            {
                memory = @new(_Count << 2);
            }

            if (memory == null)
            {
                ekj();
                return null;
            }
        }
        return (PartnerProtocol**)memory;
    }

    internal static unsafe uint WrapAllocatorMaxSize(std.ht* self)
    {
        // Same limit as ProtocolVectorMaxSize.
        return 1073741823u;
    }

    /// <summary>
    /// Retargets the existing handle in place rather than allocating a new one. The previous target
    /// is only released from this handle and is not disposed here. AutoGcRootReset does the
    /// disposal before calling this.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe hw* GcRootHandleSet(hw* self, ContractBaseDTO t)
    {
        nint value = new IntPtr(*(int*)((nint)self + 0));
        GCHandle handle = (GCHandle)value;
        handle.Target = t;
        return self;
    }
}
