/*
 * Low-level helpers over raw 32-bit memory layouts. They size and allocate arrays of 36-byte nodes
 * and 4-byte pointer slots, construct and copy records made of an int followed by an FtxString,
 * move PartnerProtocol pointer ranges with memmove, and copy or clone MetaData objects field by
 * field. Pointers and sizes are read and written as 4-byte ints throughout, so every offset
 * assumes 4-byte pointers. The allocators report oversize or failed requests through ekj and
 * return null, and the limits returned by bsh, bsk, bws, bwu, bwv and bww match the counts those
 * allocators accept. The tree-insert helpers build a node first and then pass the value at node
 * offset 16 to the linking routine.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using C = std;

internal partial class Module1
{
	/// <summary>
	/// Stores zero in the first 4 bytes of self, the slot that the overload below fills with a node
	/// address.
	/// </summary>
	internal unsafe static C.hx* brz(C.hx* self)
	{
		*(int*)self = 0;
		return self;
	}

	/// <summary>
	/// Keeps only the node address in the first 4 bytes; _Plist is not recorded.
	/// </summary>
	internal unsafe static C.hx* brz(C.hx* self, C.ho* _Pnode, C.hq* _Plist)
	{
		*(int*)self = (int)_Pnode;
		return self;
	}

	/// <summary>
	/// Zeroes both 4-byte fields before bsi runs, so bsi sees a cleared object; its result then
	/// becomes the first field.
	/// </summary>
	internal unsafe static C.hp* bsc(C.hp* self, C.hn* other)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		*(int*)self = bsi(self);
		return self;
	}

	internal unsafe static C.ij* bsd(C.ij* self)
	{
		return self;
	}

	/// <summary>
	/// Frees the block at _Ptr with single-argument delete; count plays no part in the release.
	/// </summary>
	internal unsafe static void bse(C.ij* self, C.ho* _Ptr, uint count)
	{
		delete((void*)_Ptr);
	}

	/// <summary>
	/// Address 12 bytes into the node, returned as a byte pointer.
	/// </summary>
	internal unsafe static sbyte* bsf(C.ho* _Pnode)
	{
		return (sbyte*)((nint)_Pnode + 12);
	}

	/// <summary>
	/// Largest count btw accepts: 1073741823 × 4 = 4294967292 still fits in a uint, while one more
	/// slot would wrap.
	/// </summary>
	internal unsafe static uint bsh(C.hr* _Al)
	{
		return 1073741823u;
	}

	/// <summary>
	/// Zeroes both 4-byte fields.
	/// </summary>
	internal unsafe static C.hq* bsj(C.hq* self)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		return self;
	}

	internal unsafe static uint bsk(C.hr* self)
	{
		return 1073741823u;
	}

	internal unsafe static C.ho* bsl(C.hy* self, uint _Count)
	{
		void* result = null;
		if (_Count != 0)
		{
			if (_Count > 119304647u)
			{
				ekj();
				return null;
			}
			result = @new(_Count * 36u);
			if (result == null)
			{
				ekj();
				return null;
			}
		}
		return (C.ho*)result;
	}

	/// <summary>
	/// Same sizing and failure rules as bsl, taking a different allocator type.
	/// </summary>
	internal unsafe static C.ho* bsm(C.ij* self, uint _Count)
	{
		void* result = null;
		if (_Count != 0)
		{
			if (_Count > 119304647u)
			{
				ekj();
				return null;
			}
			result = @new(_Count * 36u);
			if (result == null)
			{
				ekj();
				return null;
			}
		}
		return (C.ho*)result;
	}

	/// <summary>
	/// Converts a zero-terminated byte string, and null input gives null. The loop stops at the
	/// first zero byte, so for "abc" plen is 3 and bin receives the pointer and 3; an empty string
	/// gives length 0.
	/// </summary>
	internal unsafe static string bsq(sbyte* _from_object)
	{
		if (_from_object == null)
		{
			return null;
		}
		sbyte* ptr = _from_object;
		if (*_from_object != 0)
		{
			do
			{
				ptr++;
			}
			while (*ptr != 0);
		}
		int plen = (int)((nint)ptr - (nint)_from_object);
		return bin(_from_object, (uint)plen);
	}

	/// <summary>
	/// True when blz returns 0.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool bsr(C.bk* _Left, sbyte* _Right)
	{
		return blz(_Left, _Right) == 0;
	}

	/// <summary>
	/// Builds a node from _Val with buk, then bul links it using the value at node offset 16. k is
	/// filled by bul and returned.
	/// </summary>
	internal unsafe static C.im* bst(C.gz* self, C.im* k, C.gx* _Val)
	{
		C.ho* node = buk((C.hl*)self, _Val);
		bul(self, k, false, (C.hh*)((nint)node + 16), node);
		return k;
	}

	/// <summary>
	/// Copy-assigns the int at offset 0 and the FtxString at offset 4.
	/// </summary>
	internal unsafe static C.gy* bsu(C.gy* self, C.hh* _Right)
	{
		*(int*)self = *(int*)_Right;
		axd((FtxString*)((nint)self + 4), (FtxString*)((nint)_Right + 4));
		return self;
	}

	internal unsafe static C.bk* bsv(C.bk* _Arg)
	{
		return _Arg;
	}

	internal unsafe static C.ga* bsw(C.ga* _Arg)
	{
		return _Arg;
	}

	internal unsafe static _GUID* bsx(_GUID* _Val)
	{
		return _Val;
	}

	internal unsafe static _GUID* bsy(_GUID* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Returns false whatever the arguments.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool btb(C.ht* _Left, C.ht* _Right)
	{
		return false;
	}

	/// <summary>
	/// Copies the whole 4-byte slots in [_First, _Last) to _Dest and returns the position just past
	/// the copied block. The byte count rounds down to a multiple of 4, so a 12-byte range copies
	/// three pointers and returns _Dest + 12. memmove permits the source and destination to
	/// overlap.
	/// </summary>
	internal unsafe static PartnerProtocol** btc(PartnerProtocol** _First, PartnerProtocol** _Last, PartnerProtocol** _Dest)
	{
		uint num = (uint)(int)(((nint)_Last - (nint)_First >> 2) * 4);
		memmove(_Dest, _First, num);
		return (PartnerProtocol**)((int)num + (nint)_Dest);
	}

	/// <summary>
	/// Same copy as btc, returning memmove's result plus the byte count.
	/// </summary>
	internal unsafe static PartnerProtocol** btd(C.hb* self, PartnerProtocol** _First, PartnerProtocol** _Last, PartnerProtocol** _Ptr)
	{
		uint num = (uint)(int)(((nint)_Last - (nint)_First >> 2) * 4);
		return (PartnerProtocol**)((nint)memmove(_Ptr, _First, num) + (int)num);
	}

	internal unsafe static PartnerProtocol** bte(PartnerProtocol** _Val)
	{
		return _Val;
	}

	/// <summary>
	/// Copies the pointer at _Val into the slot _Ptr, and a null _Ptr does nothing. flag is set
	/// only after the store, so the finally block frees _Ptr if the store threw and leaves it alone
	/// otherwise.
	/// </summary>
	internal unsafe static void btf(C.ht* self, PartnerProtocol** _Ptr, PartnerProtocol** _Val)
	{
		PartnerProtocol** ptr = _Ptr;
		bool flag = false;
		try
		{
			if (_Ptr == null)
			{
				flag = true;
				return;
			}
			*(int*)_Ptr = *(int*)_Val;
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	/// <summary>
	/// Stores *_Val into _Ptr unless _Ptr is null; this version has no cleanup path.
	/// </summary>
	internal unsafe static void btg(C.ht* self, PartnerProtocol** _Ptr, PartnerProtocol** _Val)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)_Val;
		}
	}

	/// <summary>
	/// Stores the address held in _Val1_0 in the first field, not the value it points to.
	/// </summary>
	internal unsafe static C.io* bth(C.io* self, Definitions.AuthMode.Values* _Val1_0)
	{
		*(int*)self = (int)_Val1_0;
		return self;
	}

	/// <summary>
	/// Builds a node from the piecewise arguments with buz, then bva links it at the hint _Where
	/// using the value at node offset 16.
	/// </summary>
	internal unsafe static C.ha* bti(C.gz* self, C.ha* k, C.gp _Where, C.piecewise_construct_t* l, C.io* n, C.gv* s)
	{
		C.ho* node = buz((C.hl*)self, l, n, s);
		bva(self, k, _Where, (C.hh*)((nint)node + 16), node);
		return k;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool btj(C.hy* _Left, C.hy* _Right)
	{
		return false;
	}

	internal unsafe static void btl(PartnerProtocol** _First, PartnerProtocol** _Last, C.ht* _Al)
	{
	}

	/// <summary>
	/// Routes to the four-argument overload, passing a random-access tag.
	/// </summary>
	internal unsafe static void btn(C.ga* self, C.gq _First, C.gq _Last)
	{
		std.forward_iterator_tag _Tag = default(std.random_access_iterator_tag);
		btn(self, _First, _Last, _Tag);
	}

	internal unsafe static C.hh* btp(C.hh* _Val)
	{
		return _Val;
	}

	internal unsafe static C.ho** btr(C.ho** _Val)
	{
		return _Val;
	}

	internal unsafe static void bts(C.hy* self, C.ho** _Ptr)
	{
	}

	internal unsafe static PartnerProtocol** btt(C.hb* self, PartnerProtocol** _First, PartnerProtocol** _Last, PartnerProtocol** _Ptr)
	{
		uint num = (uint)(int)(((nint)_Last - (nint)_First >> 2) * 4);
		return (PartnerProtocol**)((nint)memmove(_Ptr, _First, num) + (int)num);
	}

	/// <summary>
	/// Swaps the two bytes in place.
	/// </summary>
	internal unsafe static void btu(sbyte* _Left, sbyte* _Right)
	{
		sbyte b = *_Left;
		*_Left = *_Right;
		*_Right = b;
	}

	/// <summary>
	/// Reinterprets the record pointer as a pointer to its first field.
	/// </summary>
	internal unsafe static Definitions.AuthMode.Values* btv(C.hh* _Val)
	{
		return (Definitions.AuthMode.Values*)_Val;
	}

	internal unsafe static PartnerProtocol** btw(uint _Count, PartnerProtocol** hint)
	{
		void* result = null;
		if (_Count != 0u)
		{
			if (_Count > 1073741823u)
			{
				ekj();
				return null;
			}
			result = @new(_Count << 2);
			if (result == null)
			{
				ekj();
				return null;
			}
		}
		return (PartnerProtocol**)result;
	}

	/// <summary>
	/// Same guarded slot store as btf, applied to node pointers.
	/// </summary>
	internal unsafe static void btx(C.hy* self, C.ho** _Ptr, C.ho** _Val)
	{
		C.ho** ptr = _Ptr;
		bool flag = false;
		try
		{
			if (_Ptr == null)
			{
				flag = true;
				return;
			}
			*(int*)_Ptr = *(int*)_Val;
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	/// <summary>
	/// Same 36-byte node allocation and limits as bsl, with no allocator argument.
	/// </summary>
	internal unsafe static C.ho* bty(uint _Count, C.ho* hint)
	{
		void* result = null;
		if (_Count != 0u)
		{
			if (_Count > 119304647u)
			{
				ekj();
				return null;
			}
			result = @new(_Count * 36u);
			if (result == null)
			{
				ekj();
				return null;
			}
		}
		return (C.ho*)result;
	}

	/// <summary>
	/// Keeps the address in _This_arg in the first field.
	/// </summary>
	internal unsafe static C.io* buc(C.io* self, Definitions.AuthMode.Values* _This_arg)
	{
		*(int*)self = (int)_This_arg;
		return self;
	}

	internal unsafe static Definitions.AuthMode.Values* buh(Definitions.AuthMode.Values* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Copies the int from _Val1 into the first field, then prepares the object at offset 4. Its
	/// fields at 16 and 20 are zeroed before aye runs on it, and bod then fills it from _Val2.
	/// </summary>
	internal unsafe static C.gx* bui(C.gx* self, Definitions.AuthMode.Values* _Val1, C.bk* _Val2)
	{
		*(int*)self = *(int*)_Val1;
		C.bk* ptr = (C.bk*)((nint)self + 4);
		*(int*)((nint)ptr + 16) = 0;
		*(int*)((nint)ptr + 20) = 0;
		aye(ptr, false, 0u);
		bod(ptr, _Val2);
		return self;
	}

	internal unsafe static C.gx* buj(C.gx* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Returns true whatever the arguments.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool buo(C.ht* _Left, C.ht* _Right)
	{
		return true;
	}

	/// <summary>
	/// Returns an empty tag whose type selects the scalar-copy overloads, such as the btc below.
	/// </summary>
	internal unsafe static C._Scalar_ptr_iterator_tag bup(PartnerProtocol** _Val_0, PartnerProtocol** _Val_1)
	{
		C._Scalar_ptr_iterator_tag result = default(C._Scalar_ptr_iterator_tag);
		return result;
	}

	/// <summary>
	/// Same copy as the three-argument btc; the tag only selects this overload.
	/// </summary>
	internal unsafe static PartnerProtocol** btc(PartnerProtocol** _First, PartnerProtocol** _Last, PartnerProtocol** _Dest, C._Scalar_ptr_iterator_tag tag)
	{
		uint num = (uint)(int)(((nint)_Last - (nint)_First >> 2) * 4);
		memmove(_Dest, _First, num);
		return (PartnerProtocol**)((int)num + (nint)_Dest);
	}

	internal unsafe static PartnerProtocol** buq(PartnerProtocol** _First, PartnerProtocol** _Last, PartnerProtocol** _Dest, C.ht* _Al)
	{
		uint num = (uint)(int)(((nint)_Last - (nint)_First >> 2) * 4);
		return (PartnerProtocol**)((nint)memmove(_Dest, _First, num) + (int)num);
	}

	internal unsafe static PartnerProtocol** bur(PartnerProtocol** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Guarded store into a pointer slot: a null _Ptr does nothing, and _Ptr is freed in the
	/// finally block only if the store did not complete.
	/// </summary>
	internal unsafe static void bus(C.hr* _Al, PartnerProtocol** _Ptr, PartnerProtocol** _Val)
	{
		PartnerProtocol** ptr = _Ptr;
		bool flag = false;
		try
		{
			if (_Ptr == null)
			{
				flag = true;
				return;
			}
			*(int*)_Ptr = *(int*)_Val;
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	internal unsafe static PartnerProtocol** but(PartnerProtocol** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Stores *_Val whenever _Ptr is non-null, with no cleanup path.
	/// </summary>
	internal unsafe static void buu(C.hr* _Al, PartnerProtocol** _Ptr, PartnerProtocol** _Val)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)_Val;
		}
	}

	internal unsafe static Definitions.AuthMode.Values* buv(Definitions.AuthMode.Values* _Arg)
	{
		return _Arg;
	}

	internal unsafe static C.piecewise_construct_t* buw(C.piecewise_construct_t* _Arg)
	{
		return _Arg;
	}

	internal unsafe static C.io* bux(C.io* _Arg)
	{
		return _Arg;
	}

	internal unsafe static C.gv* buy(C.gv* _Arg)
	{
		return _Arg;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool bvb(C.hy* _Left, C.hy* _Right)
	{
		return true;
	}

	internal unsafe static void btl(PartnerProtocol** _First, PartnerProtocol** _Last, C.ht* _Al, C._Scalar_ptr_iterator_tag tag)
	{
	}

	internal unsafe static C.random_access_iterator_tag* bvd(C.random_access_iterator_tag* self, C.gq* iterator)
	{
		return self;
	}

	/// <summary>
	/// Forwards to bxj with a non-scalar tag, so the GUIDs are handled by that routine rather than
	/// by a raw block copy.
	/// </summary>
	internal unsafe static _GUID* bve(_GUID* _First, _GUID* _Last, _GUID* _Dest, C.gd* _Al)
	{
		C._Nonscalar_ptr_iterator_tag tag = default(C._Nonscalar_ptr_iterator_tag);
		return bxj(_First, _Last, _Dest, _Al, 0, tag);
	}

	internal unsafe static void bvg(C.ij* _Al, C.ho** _Ptr)
	{
	}

	internal unsafe static PartnerProtocol** bvh(PartnerProtocol** _First, PartnerProtocol** _Last, PartnerProtocol** _Dest, C.ht* _Al)
	{
		uint num = (uint)(int)(((nint)_Last - (nint)_First >> 2) * 4);
		return (PartnerProtocol**)((nint)memmove(_Dest, _First, num) + (int)num);
	}

	internal unsafe static sbyte* bvi(sbyte* _Arg)
	{
		return _Arg;
	}

	internal unsafe static C.ho** bvj(C.ho** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void bvk(C.ij* _Al, C.ho** _Ptr, C.ho** _Val)
	{
		C.ho** ptr = _Ptr;
		bool flag = false;
		try
		{
			if (_Ptr == null)
			{
				flag = true;
				return;
			}
			*(int*)_Ptr = *(int*)_Val;
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	internal unsafe static C.ir* bvl(C.ir* self, Definitions.AuthMode.Values* _Val1_0)
	{
		*(int*)self = (int)_Val1_0;
		return self;
	}

	/// <summary>
	/// Releases the node with single-argument delete.
	/// </summary>
	internal unsafe static void bvo(C.hl* self, C.ho* _Pnode)
	{
		delete((void*)_Pnode);
	}

	[SpecialName]
	internal unsafe static C.ij* bsd(C.ij* self, C.ij* other)
	{
		return self;
	}

	internal unsafe static void bvp(C.hr* self, PartnerProtocol** _Ptr, PartnerProtocol** _Val)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)_Val;
		}
	}

	/// <summary>
	/// Passes self, reinterpreted as C.hx, to bvs and returns self.
	/// </summary>
	internal unsafe static C.ha* bvq(C.ha* self)
	{
		bvs((C.hx*)self);
		return self;
	}

	internal unsafe static C.gp* bvr(C.gp* self)
	{
		bvs((C.hx*)self);
		return self;
	}

	/// <summary>
	/// Constructs a record at _Ptr from _Val. The int at offset 0 is copied, and axd builds the
	/// FtxString at offset 4 from the source at offset 4. A null _Ptr does nothing; if axd throws,
	/// flag stays false and the finally block frees _Ptr.
	/// </summary>
	internal unsafe static void bvt(C.hy* self, C.hh* _Ptr, C.gx* _Val)
	{
		C.hh* ptr = _Ptr;
		bool flag = false;
		try
		{
			if (_Ptr == null)
			{
				flag = true;
				return;
			}
			*(int*)_Ptr = *(int*)_Val;
			axd((FtxString*)((nint)_Ptr + 4), (C.bk*)((nint)_Val + 4));
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	internal unsafe static C.hh* bvu(C.hh* _Arg)
	{
		return _Arg;
	}

	internal unsafe static PartnerProtocol** bwa(PartnerProtocol** _Src)
	{
		return _Src;
	}

	internal unsafe static PartnerProtocol** bwb(PartnerProtocol** _First, PartnerProtocol** _Last, PartnerProtocol** _Dest, C.ht* _Al)
	{
		uint num = (uint)(int)(((nint)_Last - (nint)_First >> 2) * 4);
		return (PartnerProtocol**)((nint)memmove(_Dest, _First, num) + (int)num);
	}

	/// <summary>
	/// Writes the address _Src into the slot _Dest.
	/// </summary>
	internal unsafe static PartnerProtocol*** bwc(PartnerProtocol*** _Dest, PartnerProtocol** _Src)
	{
		*(int*)_Dest = (int)_Src;
		return _Dest;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool bwd(C.hr* _Val_0, C.hr* _Val_1)
	{
		return true;
	}

	internal unsafe static PartnerProtocol** bwe(PartnerProtocol** _First, PartnerProtocol** _Last, PartnerProtocol** _Dest, C.ht* _Al)
	{
		uint num = (uint)(int)(((nint)_Last - (nint)_First >> 2) * 4);
		return (PartnerProtocol**)((nint)memmove(_Dest, _First, num) + (int)num);
	}

	internal unsafe static void bwf(C.hr* self, PartnerProtocol** _Ptr, PartnerProtocol** _Val)
	{
		PartnerProtocol** ptr = _Ptr;
		bool flag = false;
		try
		{
			if (_Ptr == null)
			{
				flag = true;
				return;
			}
			*(int*)_Ptr = *(int*)_Val;
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	/// <summary>
	/// Delegates construction to bxn, with self viewed as C.ij.
	/// </summary>
	internal unsafe static void bwg(C.hy* self, C.hh* _Ptr, C.piecewise_construct_t* construct, C.io* _Val1, C.gv* _Val2)
	{
		bxn((C.ij*)self, _Ptr, construct, _Val1, _Val2);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool bwh(C.ij* left, C.ij* right)
	{
		return true;
	}

	/// <summary>
	/// Passes the value stored at node offset 16 to bxf and returns the node it yields.
	/// </summary>
	internal unsafe static C.ho* bwi(C.gz* self, C.ho* _Rootnode, C.go tag1, C.gm tag2, C.go tag3, int unused)
	{
		return bxf((C.hl*)self, (C.hh*)((nint)_Rootnode + 16));
	}

	internal unsafe static _GUID* bwl(_GUID* _First, _GUID* _Last, _GUID* _Dest, C.gd* _Al)
	{
		C._Nonscalar_ptr_iterator_tag tag = default(C._Nonscalar_ptr_iterator_tag);
		return bxj(_First, _Last, _Dest, _Al, 0, tag);
	}

	internal unsafe static void bwn(C.ij* self, C.ho** _Ptr)
	{
	}

	internal unsafe static PartnerProtocol** bwo(PartnerProtocol** _First, PartnerProtocol** _Last, PartnerProtocol** _Dest, C.ht* _Al)
	{
		uint num = (uint)(int)(((nint)_Last - (nint)_First >> 2) * 4);
		return (PartnerProtocol**)((nint)memmove(_Dest, _First, num) + (int)num);
	}

	internal unsafe static void bwp(C.ij* self, C.ho** _Ptr, C.ho** _Val)
	{
		C.ho** ptr = _Ptr;
		bool flag = false;
		try
		{
			if (_Ptr == null)
			{
				flag = true;
				return;
			}
			*(int*)_Ptr = *(int*)_Val;
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	/// <summary>
	/// Node-count limit matching the 36-byte allocators: 119304647 × 36 stays within a uint.
	/// </summary>
	internal unsafe static uint bws(C.gz* self)
	{
		return 119304647u;
	}

	/// <summary>
	/// Reads the pointer stored in the first field.
	/// </summary>
	internal unsafe static PartnerProtocol** bwt(C.gn* self)
	{
		return (PartnerProtocol**)*(int*)self;
	}

	internal unsafe static uint bwu(C.hy* self)
	{
		return 119304647u;
	}

	internal unsafe static uint bwv(C.ij* _Al)
	{
		return 119304647u;
	}

	internal unsafe static uint bww(C.ij* self)
	{
		return 119304647u;
	}

	/// <summary>
	/// Same guarded record construction as bvt.
	/// </summary>
	internal unsafe static void bwx(C.ij* _Al, C.hh* _Ptr, C.gx* _Val)
	{
		C.hh* ptr = _Ptr;
		bool flag = false;
		try
		{
			if (_Ptr == null)
			{
				flag = true;
				return;
			}
			*(int*)_Ptr = *(int*)_Val;
			axd((FtxString*)((nint)_Ptr + 4), (C.bk*)((nint)_Val + 4));
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	/// <summary>
	/// Returns _Node unchanged.
	/// </summary>
	internal unsafe static C.ho* bwy(C.gz* self, C.ho* _Node, C.hh* value)
	{
		return _Node;
	}

	internal unsafe static C.ha* bwz(C.ha* _Arg)
	{
		return _Arg;
	}

	internal unsafe static bool* bxa(bool* _Arg)
	{
		return _Arg;
	}

	internal unsafe static C.ha* bxb(C.ha* _Arg)
	{
		return _Arg;
	}

	internal unsafe static C._Scalar_ptr_iterator_tag elu(PartnerProtocol** _Val_0, PartnerProtocol** _Val_1)
	{
		C._Scalar_ptr_iterator_tag result = default(C._Scalar_ptr_iterator_tag);
		return result;
	}

	internal unsafe static PartnerProtocol** bxc(PartnerProtocol** _First, PartnerProtocol** _Last, PartnerProtocol** _Dest, C.ht* allocator, C._Scalar_ptr_iterator_tag tag)
	{
		uint num = (uint)(int)(((nint)_Last - (nint)_First >> 2) * 4);
		return (PartnerProtocol**)((nint)memmove(_Dest, _First, num) + (int)num);
	}

	internal unsafe static PartnerProtocol** bxd(PartnerProtocol** _First, PartnerProtocol** _Last, PartnerProtocol** _Dest, C.ht* allocator, C._Scalar_ptr_iterator_tag tag)
	{
		uint num = (uint)(int)(((nint)_Last - (nint)_First >> 2) * 4);
		return (PartnerProtocol**)((nint)memmove(_Dest, _First, num) + (int)num);
	}

	internal unsafe static void bxe(C.ij* _Al, C.hh* _Ptr, C.piecewise_construct_t* construct, C.io* _Val1, C.gv* _Val2)
	{
		bxn(_Al, _Ptr, construct, _Val1, _Val2);
	}

	/// <summary>
	/// Copies the iterator arguments into locals, then forwards them to bya with a non-scalar tag.
	/// </summary>
	internal unsafe static _GUID* bxh(C.gq _First, C.gq _Last, _GUID* _Dest, C.gd* _Al)
	{
		C._Nonscalar_ptr_iterator_tag tag = default(C._Nonscalar_ptr_iterator_tag);
		C.gq _Last2 = _Last;
		C.gq _First2 = _First;
		return bya(_First2, _Last2, _Dest, _Al, tag);
	}

	/// <summary>
	/// Returns null for any input.
	/// </summary>
	internal unsafe static _GUID* bxi(_GUID* ptr)
	{
		return null;
	}

	internal unsafe static PartnerProtocol** bxk(PartnerProtocol** ptr)
	{
		return null;
	}

	internal unsafe static PartnerProtocol** bxl(PartnerProtocol** _First, PartnerProtocol** _Last, PartnerProtocol** _Dest, C.ht* allocator, PartnerProtocol** hint, C._Scalar_ptr_iterator_tag tag)
	{
		uint num = (uint)(int)(((nint)_Last - (nint)_First >> 2) * 4);
		return (PartnerProtocol**)((nint)memmove(_Dest, _First, num) + (int)num);
	}

	internal unsafe static void bxm(C.ij* self, C.hh* _Ptr, C.gx* _Val)
	{
		C.hh* ptr = _Ptr;
		bool flag = false;
		try
		{
			if (_Ptr == null)
			{
				flag = true;
				return;
			}
			*(int*)_Ptr = *(int*)_Val;
			axd((FtxString*)((nint)_Ptr + 4), (C.bk*)((nint)_Val + 4));
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	/// <summary>
	/// Copy-constructs a record at _Ptr from another record of the same type, copying the int and
	/// the FtxString at offset 4. A null _Ptr does nothing, and a throwing copy frees _Ptr.
	/// </summary>
	internal unsafe static void bxo(C.hy* self, C.hh* _Ptr, C.hh* _Val)
	{
		C.hh* ptr = _Ptr;
		bool flag = false;
		try
		{
			if (_Ptr == null)
			{
				flag = true;
				return;
			}
			*(int*)_Ptr = *(int*)_Val;
			axd((FtxString*)((nint)_Ptr + 4), (FtxString*)((nint)_Val + 4));
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	internal unsafe static _GUID* bxr(C.gq _First, C.gq _Last, _GUID* _Dest, C.gd* _Al)
	{
		C._Nonscalar_ptr_iterator_tag tag = default(C._Nonscalar_ptr_iterator_tag);
		return bya(_First, _Last, _Dest, _Al, tag);
	}

	/// <summary>
	/// Distance in 16-byte elements, since subtraction binds tighter than the shift. For example,
	/// positions 0x1040 and 0x1000 give 64 &gt;&gt; 4 = 4.
	/// </summary>
	internal unsafe static int bxs(C.gr* self, C.fy* _Right)
	{
		return *(int*)self - *(int*)_Right >> 4;
	}

	internal unsafe static int bxu(C.fy* self, C.fy* _Right)
	{
		return *(int*)self - *(int*)_Right >> 4;
	}

	internal unsafe static C.hh* bxv(C.hh* self, C.gx* _Right)
	{
		*(int*)self = *(int*)_Right;
		axd((FtxString*)((nint)self + 4), (C.bk*)((nint)_Right + 4));
		return self;
	}

	internal unsafe static C.io* bxw(C.io* self, C.io* _Right)
	{
		*(int*)self = *(int*)_Right;
		return self;
	}

	/// <summary>
	/// _Val1 holds a pointer to the key. The int it points to becomes the first field, and the
	/// FtxString at offset 4 is default-built by the single-argument axd.
	/// </summary>
	internal unsafe static C.hh* bxx(C.hh* self, C.piecewise_construct_t construct, C.io* _Val1, C.gv* _Val2)
	{
		Definitions.AuthMode.Values* values = (Definitions.AuthMode.Values*)*(int*)_Val1;
		*(int*)self = *(int*)values;
		axd((FtxString*)((nint)self + 4));
		return self;
	}

	internal unsafe static void bxy(C.ij* _Al, C.hh* _Ptr, C.hh* _Val)
	{
		C.hh* ptr = _Ptr;
		bool flag = false;
		try
		{
			if (_Ptr == null)
			{
				flag = true;
				return;
			}
			*(int*)_Ptr = *(int*)_Val;
			axd((FtxString*)((nint)_Ptr + 4), (FtxString*)((nint)_Val + 4));
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	/// <summary>
	/// Returns an empty tag whose type selects the non-scalar copy overloads.
	/// </summary>
	internal unsafe static C._Nonscalar_ptr_iterator_tag bxz(C.gq* iterator, _GUID** ptr)
	{
		return default(C._Nonscalar_ptr_iterator_tag);
	}

	internal unsafe static C.gv* byb(C.io* self)
	{
		return (C.gv*)self;
	}

	/// <summary>
	/// Reads the element pointer held by the iterator.
	/// </summary>
	internal unsafe static _GUID* byc(C.gq* self)
	{
		return (_GUID*)*(int*)self;
	}

	/// <summary>
	/// Advances the stored pointer by one 16-byte element.
	/// </summary>
	internal unsafe static C.gq* byd(C.gq* self)
	{
		*(int*)self = *(int*)self + 16;
		return self;
	}

	/// <summary>
	/// Same construction as bxx, reached through the two tag parameters.
	/// </summary>
	internal unsafe static C.hh* bye(C.hh* self, C.io* _Val1, C.gv* _Val2, C.gu tag1, C.gt tag2)
	{
		Definitions.AuthMode.Values* values = (Definitions.AuthMode.Values*)*(int*)_Val1;
		*(int*)self = *(int*)values;
		axd((FtxString*)((nint)self + 4));
		return self;
	}

	internal unsafe static void byf(C.ij* self, C.hh* _Ptr, C.hh* _Val)
	{
		C.hh* ptr = _Ptr;
		bool flag = false;
		try
		{
			if (_Ptr == null)
			{
				flag = true;
				return;
			}
			*(int*)_Ptr = *(int*)_Val;
			axd((FtxString*)((nint)_Ptr + 4), (FtxString*)((nint)_Val + 4));
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	internal unsafe static _GUID* byh(_GUID* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Copy-assigns the int and the FtxString at offset 4, then returns self.
	/// </summary>
	[SpecialName]
	internal unsafe static C.hh* byi(C.hh* self, C.hh* other)
	{
		*(int*)self = *(int*)other;
		axd((FtxString*)((nint)self + 4), (FtxString*)((nint)other + 4));
		return self;
	}

	internal unsafe static C.io* byj(C.io* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Reads the key pointer stored in the tuple's first field.
	/// </summary>
	internal unsafe static Definitions.AuthMode.Values* byk(C.io* _Tuple)
	{
		return (Definitions.AuthMode.Values*)*(int*)_Tuple;
	}

	/// <summary>
	/// Runs ceo on self, then frees the memory only when the lowest bit of _Flags is set. Flags 0
	/// destroys in place, while flags 1 also deletes. Returns self either way.
	/// </summary>
	internal unsafe static void* cdw(MetaDataBase* self, uint _Flags)
	{
		ceo(self);
		if ((_Flags & 1) != 0)
		{
			delete((void*)self);
		}
		return (void*)self;
	}

	internal unsafe static MetaDataBase* cep(MetaDataBase* self)
	{
		MetaDataBase* ptr = null;
		void* ptr2 = @new(72u);
		bool flag = false;
		try
		{
			if (ptr2 != null)
			{
				ptr = cdu((MetaDataBase*)ptr2);
				flag = true;
			}
			else
			{
				ptr = null;
				flag = true;
			}
		}
		finally
		{
			if (!flag)
			{
				delete(ptr2);
			}
		}
		ceq(self, ptr);
		return ptr;
	}

	/// <summary>
	/// Copies the base part with cdv, then the buffer pointer at 72 and its length at 76, so
	/// afterwards both objects refer to the same buffer.
	/// </summary>
	internal unsafe static MetaDataBinary* cfb(MetaDataBinary* self, MetaDataBinary* source)
	{
		cdv((MetaDataBase*)self, (MetaDataBase*)source);
		*(int*)((nint)self + 72) = *(int*)((nint)source + 72);
		*(int*)((nint)self + 76) = *(int*)((nint)source + 76);
		return self;
	}

	/// <summary>
	/// Copies the base part into tgt with ceq, then duplicates the buffer. A zero pointer at offset
	/// 72 sets tgt's pointer to zero and leaves its length field unchanged. Otherwise tgt gets the
	/// same length, a fresh block of that size from eko, and a memcpy_s of the bytes, so a 20-byte
	/// buffer yields a separate 20-byte copy.
	/// </summary>
	internal unsafe static void cff(MetaDataBinary* self, MetaDataBinary* tgt)
	{
		ceq((MetaDataBase*)self, (MetaDataBase*)tgt);
		if (*(int*)((nint)self + 72) == 0)
		{
			*(int*)((nint)tgt + 72) = 0;
			return;
		}
		*(int*)((nint)tgt + 76) = *(int*)((nint)self + 76);
		uint num = (uint)(*(int*)((nint)self + 76));
		void* value = eko((uint)(*(int*)((nint)self + 76)));
		*(int*)((nint)tgt + 72) = (int)value;
		uint bufSize = num;
		memcpy_s(value, bufSize, (void*)(*(int*)((nint)self + 72)), num);
	}

	/// <summary>
	/// Copies the base part, the int at 72, the byte at 76 and the container at 80 (via cgi), in
	/// that order.
	/// </summary>
	internal unsafe static MetaDataChoice* cfr(MetaDataChoice* self, MetaDataChoice* source)
	{
		cdv((MetaDataBase*)self, (MetaDataBase*)source);
		*(int*)((nint)self + 72) = *(int*)((nint)source + 72);
		*(byte*)((nint)self + 76) = *(byte*)((nint)source + 76);
		cgi((std.jg*)((nint)self + 80), (std.jg*)((nint)source + 80));
		return self;
	}

	/// <summary>
	/// Runs ciu, then deletes self only when the lowest bit of _Flags is set.
	/// </summary>
	internal unsafe static void* cfs(MetaDataChoice* self, uint _Flags)
	{
		ciu(self);
		if ((_Flags & 1) != 0)
		{
			delete((void*)self);
		}
		return (void*)self;
	}

	/// <summary>
	/// Reuses the choice copy cfr for everything up to the container, then copies the two ints at
	/// 92 and 96.
	/// </summary>
	internal unsafe static MetaDataButtons* cfv(MetaDataButtons* self, MetaDataButtons* source)
	{
		cfr((MetaDataChoice*)self, (MetaDataChoice*)source);
		*(int*)((nint)self + 92) = *(int*)((nint)source + 92);
		*(int*)((nint)self + 96) = *(int*)((nint)source + 96);
		return self;
	}

	/// <summary>
	/// Runs cfy, then deletes self only when the lowest bit of _Flags is set.
	/// </summary>
	internal unsafe static void* cfw(MetaDataButtons* self, uint _Flags)
	{
		cfy(self);
		if ((_Flags & 1) != 0)
		{
			delete((void*)self);
		}
		return (void*)self;
	}

	/// <summary>
	/// Default-builds the FtxString at offset 16.
	/// </summary>
	internal unsafe static MetaDataChoice.Item* cgc(MetaDataChoice.Item* self)
	{
		axd((FtxString*)((nint)self + 16));
		return self;
	}

	internal unsafe static void cgh(std.jg* self)
	{
		cgv(self);
	}

	/// <summary>
	/// Writes the pointer at offset 0 into result.
	/// </summary>
	internal unsafe static std.jh* cgj(std.jg* self, std.jh* result)
	{
		*(int*)result = *(int*)self;
		return result;
	}

	/// <summary>
	/// Writes the pointer at offset 4 into result.
	/// </summary>
	internal unsafe static std.jh* cgk(std.jg* self, std.jh* result)
	{
		*(int*)result = *(int*)((nint)self + 4);
		return result;
	}

	/// <summary>
	/// After eks, copies the first pointer into the second, making the range between them empty
	/// while leaving the field at offset 8 untouched.
	/// </summary>
	internal unsafe static void cgl(std.jg* self)
	{
		eks((std._Container_base0*)self);
		*(int*)((nint)self + 4) = *(int*)self;
	}

	internal unsafe static std.jh* cgm(std.jh* self)
	{
		*(int*)self = 0;
		return self;
	}

	internal unsafe static MetaDataChoice.Item** cgn(std.jh* self)
	{
		return (MetaDataChoice.Item**)*(int*)self;
	}

	/// <summary>
	/// Steps to the next 4-byte slot.
	/// </summary>
	internal unsafe static std.jh* cgo(std.jh* self)
	{
		*(int*)self = *(int*)self + 4;
		return self;
	}

	/// <summary>
	/// Compares the stored pointers and is true when they differ.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool cgp(std.jf* self, std.jf* _Right)
	{
		return *(int*)self != *(int*)_Right;
	}

	/// <summary>
	/// Number of 4-byte slots between the pointers at offsets 0 and 8. For example, 0x1000 and
	/// 0x1010 give 16 &gt;&gt; 2 = 4.
	/// </summary>
	internal unsafe static uint cgq(std.jg* self)
	{
		return (uint)(*(int*)((nint)self + 8) - *(int*)self >> 2);
	}

	/// <summary>
	/// Overload of cgj that writes the pointer at offset 0 into a C.jf result.
	/// </summary>
	internal unsafe static std.jf* cgj(std.jg* self, std.jf* result)
	{
		*(int*)result = *(int*)self;
		return result;
	}

	/// <summary>
	/// Overload of cgk that writes the pointer at offset 4 into a C.jf result.
	/// </summary>
	internal unsafe static std.jf* cgk(std.jg* self, std.jf* result)
	{
		*(int*)result = *(int*)((nint)self + 4);
		return result;
	}
}
