/*
 * Manages growable arrays of Session, FileInformation, MetaDataPage, BatchLog and BatchLogItem
 * pointers. Each array header is three 32-bit words: the first element, one past the last element,
 * and one past the allocated storage. Slots are 4 bytes, so element counts come from byte
 * differences shifted right by 2. Allocation helpers request count*4 bytes through @new and call
 * ekj when the count is over 1073741823 or @new returns null. Release helpers call eks, free the
 * buffer through delete and zero all three words, and range copies go through the imported
 * memmove.
 */
using System;
using System.Diagnostics.Contracts;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.ServiceModel;
using Sellaza.Epayment.Ftx.DataContracts._1_0;
using Sellaza.Epayment.Ftx.DataContracts._1_4;
using Sellaza.Epayment.Ftx.DataContracts._1_5;
using Sellaza.Epayment.Ftx.DataContracts._1_5.Ak;
using Sellaza.Epayment.Ftx.DataContracts._1_6;
using Sellaza.Epayment.Ftx.DataContracts._1_7.Gl;
using Sellaza.Epayment.Ftx.EntityContracts._1_0;
using Sellaza.Epayment.Ftx.EntityContracts._1_4;
using Sellaza.Epayment.Ftx.EntityContracts._1_5;
using Sellaza.Epayment.Ftx.EntityContracts._1_5.Ak;
using Sellaza.Epayment.Ftx.EntityContracts._1_6;
using Sellaza.Epayment.Ftx.EntityContracts._1_7;
using Sellaza.Epayment.Ftx.EntityContracts._1_7.Gl;
using Sellaza.Epayment.Ftx.InternalContracts._1_0;
using Sellaza.Epayment.Ftx.ServiceContracts;
using Sellaza.Epayment.Ftx.ServiceContracts._1_10;
using Sellaza.Epayment.Ftx.ServiceContracts._1_11;
using Sellaza.Epayment.Ftx.ServiceContracts._1_13;
using Sellaza.Epayment.Ftx.ServiceContracts._1_14;
using Sellaza.Epayment.Ftx.ServiceContracts._1_15;
using Sellaza.Epayment.Ftx.ServiceContracts._1_16;
using Sellaza.Epayment.Ftx.ServiceContracts._1_2;
using Sellaza.Epayment.Ftx.ServiceContracts._1_3;
using Sellaza.Epayment.Ftx.ServiceContracts._1_5;
using Sellaza.Epayment.Ftx.ServiceContracts._1_7;
using Sellaza.Epayment.Ftx.ServiceContracts._1_9;
using Sellaza.Epayment.Ftx.ServiceContracts._1_9.Event;
using epayment.ftx.database;
using epayment.ftx.database.DbEntities;
using ftx.sdk;
using Microsoft.Win32;

internal partial class Module1
{
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void ekj();

	/// <summary>
	/// The range-copy helpers add the byte count to this call's return value to get one past the
	/// last written slot, so they rely on it returning the destination pointer.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* memmove(void* p0, void* p1, uint p2);

	/// <summary>
	/// Frees a buffer whose address is an array's first-element word; the per-type release helpers
	/// free whole blocks through it.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void delete(void* p0);

	/// <summary>
	/// Called on an array header before its buffer is freed (dtq, dua) or before the array is
	/// emptied (dtz).
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void eks(std._Container_base0* p0);

	/// <summary>
	/// Releases a Session pointer array's storage. The first-element word is nonzero only while a
	/// buffer is owned, so a header that is already zeroed is left untouched. Only the pointer
	/// slots are freed, not the Session objects they point to.
	/// </summary>
	internal unsafe static void dtq(std.mj* c)
	{
		if (*(int*)c != 0)
		{
			eks((std._Container_base0*)c);
			// After the free, all three words are zeroed so a later release or growth never reads
			// or frees the old buffer again.
			delete((void*)(*(int*)c));
			*(int*)c = 0;
			*(int*)((nint)c + 4) = 0;
			*(int*)((nint)c + 8) = 0;
		}
	}

	/// <summary>
	/// Returns its argument unchanged and touches no state.
	/// </summary>
	internal unsafe static std.ms* dtr(std.ms* c)
	{
		return c;
	}

	/// <summary>
	/// Puts a new header in the empty state, with first, last and end all 0, which the release
	/// helpers read as "owns no buffer". A_0 is not read.
	/// </summary>
	internal unsafe static std.mt* dts(std.mt* c, std.ms* A_0)
	{
		*(int*)c = 0;
		*(int*)((nint)c + 4) = 0;
		*(int*)((nint)c + 8) = 0;
		return c;
	}

	/// <summary>
	/// Builds a Session iterator whose only word is the slot address _Parg; _Pvector is not stored.
	/// The int cast keeps 32 bits of the address, matching the 4-byte slots used throughout.
	/// </summary>
	internal unsafe static std.mk* drz(std.mk* c, Session** _Parg, std._Container_base0* _Pvector)
	{
		*(int*)c = (int)_Parg;
		return c;
	}

	/// <summary>
	/// A null iterator: its word is 0.
	/// </summary>
	internal unsafe static std.ml* dtt(std.ml* c)
	{
		*(int*)c = 0;
		return c;
	}

	/// <summary>
	/// Yields the slot address held by the iterator, not the Session pointer stored in it.
	/// </summary>
	internal unsafe static Session** dtu(std.ml* c)
	{
		return (Session**)(*(int*)c);
	}

	/// <summary>
	/// Steps one 4-byte slot forward, for example from 0x1000 to 0x1004.
	/// </summary>
	internal unsafe static std.ml* dtv(std.ml* c)
	{
		*(int*)c = *(int*)c + 4;
		return c;
	}

	/// <summary>
	/// Two iterators are equal when their slot addresses match; walking from the first slot stops
	/// when this matches the end iterator.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool dtw(std.ml* c, std.ml* _Right)
	{
		return (byte)((*(int*)c == *(int*)_Right) ? 1 : 0) != 0;
	}

	/// <summary>
	/// Appends the FileInformation pointer read from _Val, growing through dvc when the array is
	/// full, then moves last forward by 4. When _Val points into the array's own storage, the
	/// position is kept as an element index. The source is then found again from the first-element
	/// word after dvc runs, in case that word changed.
	/// </summary>
	internal unsafe static void dty(std.mm* c, FileInformation** _Val)
	{
		// Captures last before any growth. It is used both for the inside test and for the full
		// test (last == end).
		uint oldLast = (uint)(*(int*)((nint)c + 4));
		FileInformation** slot;
		int inside;
		// Inside means first <= _Val < last. A pointer equal to last is outside because no element
		// lives there yet.
		if ((nuint)_Val < oldLast && (uint)(*(int*)c) <= (nuint)_Val)
		{
			inside = 1;
		}
		else
		{
			inside = 0;
		}
		if ((byte)inside != 0)
		{
			// For example, first 0x2000 and _Val 0x200C give (0xC) >> 2 = index 3.
			nint index = (nint)_Val - *(int*)c >> 2;
			// When last equals end, no free slot remains, so room for one more element is
			// requested first.
			if ((int)oldLast == *(int*)((nint)c + 8))
			{
				dvc(c, 1u);
			}
			// Recomputes the source from the current first word, so index 3 reads the slot at
			// first + 12 even if first changed.
			FileInformation** source = (FileInformation**)(index * 4 + *(int*)c);
			slot = (FileInformation**)(*(int*)((nint)c + 4));
			FileInformation** slotCopy = slot;
			bool constructed = false;
			try
			{
				// The slot is written only when it is non-null.
				if (slot != null)
				{
					*(int*)slot = *(int*)source;
				}
				// The flag is set only after the slot write completes, so the finally cleanup runs
				// only if that write did not finish.
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					delete((void*)slotCopy, (void*)slot);
				}
			}
			*(int*)((nint)c + 4) = *(int*)((nint)c + 4) + 4;
			return;
		}
		// _Val lies outside the array, so its address is read directly after any growth.
		if ((int)oldLast == *(int*)((nint)c + 8))
		{
			dvc(c, 1u);
		}
		// The new element goes at the current last word, re-read after dvc.
		slot = (FileInformation**)(*(int*)((nint)c + 4));
		if (slot != null)
		{
			*(int*)slot = *(int*)_Val;
		}
		*(int*)((nint)c + 4) = *(int*)((nint)c + 4) + 4;
	}

	/// <summary>
	/// Empties the FileInformation array without freeing it: last is set back to first, so the
	/// count becomes 0 while capacity (end - first) is kept.
	/// </summary>
	internal unsafe static void dtz(std.mm* c)
	{
		eks((std._Container_base0*)c);
		*(int*)((nint)c + 4) = *(int*)c;
	}

	/// <summary>
	/// Same release as dtq, but for the FileInformation array. A zero first word means there is
	/// nothing to free.
	/// </summary>
	internal unsafe static void dua(std.mm* c)
	{
		if (*(int*)c != 0)
		{
			eks((std._Container_base0*)c);
			delete((void*)(*(int*)c));
			*(int*)c = 0;
			*(int*)((nint)c + 4) = 0;
			*(int*)((nint)c + 8) = 0;
		}
	}

	/// <summary>
	/// Returns its argument unchanged.
	/// </summary>
	internal unsafe static std.mu* dub(std.mu* c)
	{
		return c;
	}

	/// <summary>
	/// Zeroes all three header words; A_0 is not read.
	/// </summary>
	internal unsafe static std.mv* duc(std.mv* c, std.mu* A_0)
	{
		*(int*)c = 0;
		*(int*)((nint)c + 4) = 0;
		*(int*)((nint)c + 8) = 0;
		return c;
	}

	/// <summary>
	/// FileInformation iterator holding the slot address _Parg; _Pvector is not stored.
	/// </summary>
	internal unsafe static std.mn* dso(std.mn* c, FileInformation** _Parg, std._Container_base0* _Pvector)
	{
		*(int*)c = (int)_Parg;
		return c;
	}

	/// <summary>
	/// Null FileInformation iterator.
	/// </summary>
	internal unsafe static std.mo* dud(std.mo* c)
	{
		*(int*)c = 0;
		return c;
	}

	/// <summary>
	/// Returns the slot address the iterator holds.
	/// </summary>
	internal unsafe static FileInformation** due(std.mo* c)
	{
		return (FileInformation**)(*(int*)c);
	}

	/// <summary>
	/// Advances the iterator by one 4-byte slot.
	/// </summary>
	internal unsafe static std.mo* duf(std.mo* c)
	{
		*(int*)c = *(int*)c + 4;
		return c;
	}

	/// <summary>
	/// Compares slot addresses for equality.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool dug(std.mo* c, std.mo* _Right)
	{
		return (byte)((*(int*)c == *(int*)_Right) ? 1 : 0) != 0;
	}

	/// <summary>
	/// The body is empty, so the range is left as it is.
	/// </summary>
	internal unsafe static void dui(std.mg* c, MetaDataPage** _First, MetaDataPage** _Last)
	{
	}

	/// <summary>
	/// True when _Ptr lies in [first, last) of the MetaDataPage array. For example, first 0x100 and
	/// last 0x10C: 0x108 is inside, while 0x10C is outside.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool duj(std.mg* c, MetaDataPage** _Ptr)
	{
		int result;
		if ((nuint)_Ptr < (uint)(*(int*)((nint)c + 4)) && (uint)(*(int*)c) <= (nuint)_Ptr)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return (byte)result != 0;
	}

	/// <summary>
	/// The body is empty; both arguments are ignored.
	/// </summary>
	internal unsafe static void dum(std.mg* c, MetaDataPage** A_0, MetaDataPage** A_1)
	{
	}

	/// <summary>
	/// Returns k unchanged; c is not read.
	/// </summary>
	internal unsafe static std.mw* dun(std.mr* c, std.mw* k)
	{
		return k;
	}

	/// <summary>
	/// Frees the whole block at _Ptr; _Count is not used.
	/// </summary>
	internal unsafe static void duo(std.mw* c, MetaDataPage** _Ptr, uint _Count)
	{
		delete((void*)_Ptr);
	}

	/// <summary>
	/// Zeroes the three header words.
	/// </summary>
	internal unsafe static std.na* dup(std.na* c)
	{
		*(int*)c = 0;
		*(int*)((nint)c + 4) = 0;
		*(int*)((nint)c + 8) = 0;
		return c;
	}

	/// <summary>
	/// MetaDataPage iterator holding the slot address _Parg.
	/// </summary>
	internal unsafe static std.mi* dtj(std.mi* c, MetaDataPage** _Parg, std._Container_base0* _Pvector)
	{
		*(int*)c = (int)_Parg;
		return c;
	}

	/// <summary>
	/// The body is empty.
	/// </summary>
	internal unsafe static void duq(std.mi* c, std.mi* A_0)
	{
	}

	/// <summary>
	/// The body is empty; the range is not touched.
	/// </summary>
	internal unsafe static void dur(std.mj* c, Session** _First, Session** _Last)
	{
	}

	/// <summary>
	/// Same [first, last) membership test as duj, for the Session array.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool dus(std.mj* c, Session** _Ptr)
	{
		int result;
		if ((nuint)_Ptr < (uint)(*(int*)((nint)c + 4)) && (uint)(*(int*)c) <= (nuint)_Ptr)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return (byte)result != 0;
	}

	/// <summary>
	/// The body is empty.
	/// </summary>
	internal unsafe static void duv(std.mj* c, Session** A_0, Session** A_1)
	{
	}

	/// <summary>
	/// Returns k unchanged.
	/// </summary>
	internal unsafe static std.nb* duw(std.mt* c, std.nb* k)
	{
		return k;
	}

	/// <summary>
	/// Frees the block at _Ptr; the count is ignored.
	/// </summary>
	internal unsafe static void dux(std.nb* c, Session** _Ptr, uint _Count)
	{
		delete((void*)_Ptr);
	}

	/// <summary>
	/// Zeroes the three header words.
	/// </summary>
	internal unsafe static std.ne* duy(std.ne* c)
	{
		*(int*)c = 0;
		*(int*)((nint)c + 4) = 0;
		*(int*)((nint)c + 8) = 0;
		return c;
	}

	/// <summary>
	/// Session iterator holding the slot address _Parg; the overload without arguments sets the
	/// word to 0 instead.
	/// </summary>
	internal unsafe static std.ml* dtt(std.ml* c, Session** _Parg, std._Container_base0* _Pvector)
	{
		*(int*)c = (int)_Parg;
		return c;
	}

	/// <summary>
	/// The body is empty.
	/// </summary>
	internal unsafe static void duz(std.ml* c, std.ml* A_0)
	{
	}

	/// <summary>
	/// The body is empty.
	/// </summary>
	internal unsafe static void dva(std.mm* c, FileInformation** _First, FileInformation** _Last)
	{
	}

	/// <summary>
	/// Same [first, last) membership test, for the FileInformation array.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool dvb(std.mm* c, FileInformation** _Ptr)
	{
		int result;
		if ((nuint)_Ptr < (uint)(*(int*)((nint)c + 4)) && (uint)(*(int*)c) <= (nuint)_Ptr)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return (byte)result != 0;
	}

	/// <summary>
	/// The body is empty.
	/// </summary>
	internal unsafe static void dve(std.mm* c, FileInformation** A_0, FileInformation** A_1)
	{
	}

	/// <summary>
	/// Returns k unchanged.
	/// </summary>
	internal unsafe static std.nf* dvf(std.mv* c, std.nf* k)
	{
		return k;
	}

	/// <summary>
	/// Frees the block at _Ptr; the count is ignored.
	/// </summary>
	internal unsafe static void dvg(std.nf* c, FileInformation** _Ptr, uint _Count)
	{
		delete((void*)_Ptr);
	}

	/// <summary>
	/// Zeroes the three header words.
	/// </summary>
	internal unsafe static std.ni* dvh(std.ni* c)
	{
		*(int*)c = 0;
		*(int*)((nint)c + 4) = 0;
		*(int*)((nint)c + 8) = 0;
		return c;
	}

	/// <summary>
	/// FileInformation iterator holding the slot address _Parg.
	/// </summary>
	internal unsafe static std.mo* dud(std.mo* c, FileInformation** _Parg, std._Container_base0* _Pvector)
	{
		*(int*)c = (int)_Parg;
		return c;
	}

	/// <summary>
	/// The body is empty.
	/// </summary>
	internal unsafe static void dvi(std.mo* c, std.mo* A_0)
	{
	}

	/// <summary>
	/// Free slots left: (end - last) / 4. For example, last 0x120 and end 0x130 give 4.
	/// </summary>
	internal unsafe static uint dvj(std.mg* c)
	{
		return (uint)(*(int*)((nint)c + 8) - *(int*)((nint)c + 4) >> 2);
	}

	/// <summary>
	/// The largest element count, 0x3FFFFFFF, whose byte size still fits in 32 bits: 0x3FFFFFFF * 4
	/// = 0xFFFFFFFC.
	/// </summary>
	internal unsafe static uint dvk(std.mg* c)
	{
		return 1073741823u;
	}

	/// <summary>
	/// Picks a new capacity for a MetaDataPage array that needs at least _Count slots: capacity +
	/// capacity/2, or _Count if that is larger. For example, capacity 10 grows to 15; _Count 12
	/// keeps 15, while _Count 20 gives 20. Capacity 0 grows to 0, so the first growth takes exactly
	/// _Count.
	/// </summary>
	internal unsafe static uint dvl(std.mg* c, uint _Count)
	{
		uint result = 0u;
		uint capacity = (uint)(*(int*)((nint)c + 8) - *(int*)c >> 2);
		uint half = capacity >> 1;
		uint grown;
		// The limit test is done by subtraction, so the sum is never formed when it would pass
		// 1073741823. In that case the growth term becomes 0 and _Count wins.
		if (1073741823u - half < capacity)
		{
			grown = 0u;
		}
		else
		{
			grown = half + capacity;
		}
		result = grown;
		uint chosen;
		// Takes the larger of the grown size and the requested count.
		if (grown >= _Count)
		{
			chosen = result;
		}
		else
		{
			chosen = _Count;
		}
		result = chosen;
		return result;
	}

	/// <summary>
	/// Frees the block at _Ptr; the unnamed count is not read.
	/// </summary>
	internal unsafe static void dvo(std.mq* c, MetaDataPage** _Ptr, uint __unnamed001)
	{
		delete((void*)_Ptr);
	}

	/// <summary>
	/// Returns its argument unchanged.
	/// </summary>
	internal unsafe static std.mw* dvp(std.mw* c)
	{
		return c;
	}

	/// <summary>
	/// Free Session slots: (end - last) / 4.
	/// </summary>
	internal unsafe static uint dvq(std.mj* c)
	{
		return (uint)(*(int*)((nint)c + 8) - *(int*)((nint)c + 4) >> 2);
	}

	/// <summary>
	/// Same 1073741823 element limit.
	/// </summary>
	internal unsafe static uint dvr(std.mj* c)
	{
		return 1073741823u;
	}

	/// <summary>
	/// Same 1.5x growth rule and limit handling as dvl, for the Session array.
	/// </summary>
	internal unsafe static uint dvs(std.mj* c, uint _Count)
	{
		uint result = 0u;
		uint capacity = (uint)(*(int*)((nint)c + 8) - *(int*)c >> 2);
		uint half = capacity >> 1;
		uint grown;
		if (1073741823u - half < capacity)
		{
			grown = 0u;
		}
		else
		{
			grown = half + capacity;
		}
		result = grown;
		uint chosen;
		if (grown >= _Count)
		{
			chosen = result;
		}
		else
		{
			chosen = _Count;
		}
		result = chosen;
		return result;
	}

	/// <summary>
	/// Frees the block at _Ptr.
	/// </summary>
	internal unsafe static void dvv(std.ms* c, Session** _Ptr, uint __unnamed001)
	{
		delete((void*)_Ptr);
	}

	/// <summary>
	/// Returns its argument unchanged.
	/// </summary>
	internal unsafe static std.nb* dvw(std.nb* c)
	{
		return c;
	}

	/// <summary>
	/// Free FileInformation slots: (end - last) / 4.
	/// </summary>
	internal unsafe static uint dvx(std.mm* c)
	{
		return (uint)(*(int*)((nint)c + 8) - *(int*)((nint)c + 4) >> 2);
	}

	/// <summary>
	/// Same 1073741823 element limit.
	/// </summary>
	internal unsafe static uint dvy(std.mm* c)
	{
		return 1073741823u;
	}

	/// <summary>
	/// Same 1.5x growth rule as dvl, for the FileInformation array.
	/// </summary>
	internal unsafe static uint dvz(std.mm* c, uint _Count)
	{
		uint result = 0u;
		uint capacity = (uint)(*(int*)((nint)c + 8) - *(int*)c >> 2);
		uint half = capacity >> 1;
		uint grown;
		if (1073741823u - half < capacity)
		{
			grown = 0u;
		}
		else
		{
			grown = half + capacity;
		}
		result = grown;
		uint chosen;
		if (grown >= _Count)
		{
			chosen = result;
		}
		else
		{
			chosen = _Count;
		}
		result = chosen;
		return result;
	}

	/// <summary>
	/// Frees the block at _Ptr.
	/// </summary>
	internal unsafe static void dwc(std.mu* c, FileInformation** _Ptr, uint __unnamed001)
	{
		delete((void*)_Ptr);
	}

	/// <summary>
	/// Returns its argument unchanged.
	/// </summary>
	internal unsafe static std.nf* dwd(std.nf* c)
	{
		return c;
	}

	/// <summary>
	/// Total capacity, (end - first) / 4. dvj subtracts last instead and so counts only the unused
	/// slots.
	/// </summary>
	internal unsafe static uint dwe(std.mg* c)
	{
		return (uint)(*(int*)((nint)c + 8) - *(int*)c >> 2);
	}

	internal unsafe static MetaDataPage** dwf(std.mw* c, uint _Count)
	{
		void* memory = null;
		if (_Count != 0u)
		{
			// The bound keeps _Count << 2 from wrapping: 0x40000000 << 2 is 0 in 32 bits. Counts
			// above the bound skip @new, so memory stays null.
			if (1073741823u >= _Count)
			{
				memory = @new(_Count << 2);
			}
			if (memory == null)
			{
				ekj();
				return null;
			}
		}
		return (MetaDataPage**)memory;
	}

	/// <summary>
	/// Same element limit.
	/// </summary>
	internal unsafe static uint dwg(std.mw* c)
	{
		return 1073741823u;
	}

	/// <summary>
	/// Total Session capacity, (end - first) / 4.
	/// </summary>
	internal unsafe static uint dwh(std.mj* c)
	{
		return (uint)(*(int*)((nint)c + 8) - *(int*)c >> 2);
	}

	/// <summary>
	/// Same allocation rules as dwf, for Session slots.
	/// </summary>
	internal unsafe static Session** dwi(std.nb* c, uint _Count)
	{
		void* memory = null;
		if (_Count != 0u)
		{
			if (1073741823u >= _Count)
			{
				memory = @new(_Count << 2);
			}
			if (memory == null)
			{
				ekj();
				return null;
			}
		}
		return (Session**)memory;
	}

	/// <summary>
	/// Same element limit.
	/// </summary>
	internal unsafe static uint dwj(std.nb* c)
	{
		return 1073741823u;
	}

	/// <summary>
	/// Total FileInformation capacity.
	/// </summary>
	internal unsafe static uint dwk(std.mm* c)
	{
		return (uint)(*(int*)((nint)c + 8) - *(int*)c >> 2);
	}

	/// <summary>
	/// Same allocation rules as dwf, for FileInformation slots.
	/// </summary>
	internal unsafe static FileInformation** dwl(std.nf* c, uint _Count)
	{
		void* memory = null;
		if (_Count != 0u)
		{
			if (1073741823u >= _Count)
			{
				memory = @new(_Count << 2);
			}
			if (memory == null)
			{
				ekj();
				return null;
			}
		}
		return (FileInformation**)memory;
	}

	/// <summary>
	/// Same element limit.
	/// </summary>
	internal unsafe static uint dwm(std.nf* c)
	{
		return 1073741823u;
	}

	/// <summary>
	/// Same allocation rules as dwf.
	/// </summary>
	internal unsafe static MetaDataPage** dwn(std.mq* c, uint _Count)
	{
		void* memory = null;
		if (_Count != 0u)
		{
			if (1073741823u >= _Count)
			{
				memory = @new(_Count << 2);
			}
			if (memory == null)
			{
				ekj();
				return null;
			}
		}
		return (MetaDataPage**)memory;
	}

	/// <summary>
	/// Same element limit.
	/// </summary>
	internal unsafe static uint dwo(std.mq* _Al)
	{
		return 1073741823u;
	}

	/// <summary>
	/// Same allocation rules as dwf, for Session slots.
	/// </summary>
	internal unsafe static Session** dwp(std.ms* c, uint _Count)
	{
		void* memory = null;
		if (_Count != 0u)
		{
			if (1073741823u >= _Count)
			{
				memory = @new(_Count << 2);
			}
			if (memory == null)
			{
				ekj();
				return null;
			}
		}
		return (Session**)memory;
	}

	/// <summary>
	/// Same element limit.
	/// </summary>
	internal unsafe static uint dwq(std.ms* _Al)
	{
		return 1073741823u;
	}

	/// <summary>
	/// Same allocation rules as dwf, for FileInformation slots.
	/// </summary>
	internal unsafe static FileInformation** dwr(std.mu* c, uint _Count)
	{
		void* memory = null;
		if (_Count != 0u)
		{
			if (1073741823u >= _Count)
			{
				memory = @new(_Count << 2);
			}
			if (memory == null)
			{
				ekj();
				return null;
			}
		}
		return (FileInformation**)memory;
	}

	/// <summary>
	/// Same element limit.
	/// </summary>
	internal unsafe static uint dws(std.mu* _Al)
	{
		return 1073741823u;
	}

	/// <summary>
	/// Same element limit.
	/// </summary>
	internal unsafe static uint dwt(std.mq* c)
	{
		return 1073741823u;
	}

	/// <summary>
	/// Same element limit.
	/// </summary>
	internal unsafe static uint dwu(std.ms* c)
	{
		return 1073741823u;
	}

	/// <summary>
	/// Same element limit.
	/// </summary>
	internal unsafe static uint dwv(std.mu* c)
	{
		return 1073741823u;
	}

	/// <summary>
	/// Returns the GUID pointer unchanged.
	/// </summary>
	internal unsafe static _GUID* dwz(_GUID* _Val)
	{
		return _Val;
	}

	/// <summary>
	/// Returns the pointer unchanged.
	/// </summary>
	internal unsafe static MetaDataPage** dxa(MetaDataPage** _Val)
	{
		return _Val;
	}

	/// <summary>
	/// Stores the MetaDataPage pointer held at k into slot _Ptr, skipping a null slot. The flag is
	/// set once the store finishes, so the finally block acts only if the store did not complete.
	/// </summary>
	internal unsafe static void dxb(std.mw* c, MetaDataPage** _Ptr, MetaDataPage** k)
	{
		MetaDataPage** target = _Ptr;
		bool constructed = false;
		try
		{
			if (_Ptr != null)
			{
				*(int*)_Ptr = *(int*)k;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete((void*)target, (void*)_Ptr);
			}
		}
	}

	/// <summary>
	/// Same store as dxb, without the completion guard.
	/// </summary>
	internal unsafe static void dxc(std.mw* c, MetaDataPage** _Ptr, MetaDataPage** k)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)k;
		}
	}

	/// <summary>
	/// Returns the pointer unchanged.
	/// </summary>
	internal unsafe static Session** dxd(Session** _Val)
	{
		return _Val;
	}

	/// <summary>
	/// Guarded store of the Session pointer at k into slot _Ptr, following the dxb pattern.
	/// </summary>
	internal unsafe static void dxe(std.nb* c, Session** _Ptr, Session** k)
	{
		Session** target = _Ptr;
		bool constructed = false;
		try
		{
			if (_Ptr != null)
			{
				*(int*)_Ptr = *(int*)k;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete((void*)target, (void*)_Ptr);
			}
		}
	}

	/// <summary>
	/// Unguarded store into a non-null slot.
	/// </summary>
	internal unsafe static void dxf(std.nb* c, Session** _Ptr, Session** k)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)k;
		}
	}

	/// <summary>
	/// Returns the pointer unchanged.
	/// </summary>
	internal unsafe static FileInformation** dxg(FileInformation** _Val)
	{
		return _Val;
	}

	/// <summary>
	/// Guarded store for FileInformation slots, following the dxb pattern.
	/// </summary>
	internal unsafe static void dxh(std.nf* c, FileInformation** _Ptr, FileInformation** k)
	{
		FileInformation** target = _Ptr;
		bool constructed = false;
		try
		{
			if (_Ptr != null)
			{
				*(int*)_Ptr = *(int*)k;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete((void*)target, (void*)_Ptr);
			}
		}
	}

	/// <summary>
	/// Unguarded store into a non-null slot.
	/// </summary>
	internal unsafe static void dxi(std.nf* c, FileInformation** _Ptr, FileInformation** k)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)k;
		}
	}

	/// <summary>
	/// The body is empty, so the range is left unchanged.
	/// </summary>
	internal unsafe static void dxj(MetaDataPage** _First, MetaDataPage** _Last, std.mw* _Al)
	{
	}

	/// <summary>
	/// The body is empty.
	/// </summary>
	internal unsafe static void dxk(Session** _First, Session** _Last, std.nb* _Al)
	{
	}

	/// <summary>
	/// The body is empty.
	/// </summary>
	internal unsafe static void dxl(FileInformation** _First, FileInformation** _Last, std.nf* _Al)
	{
	}

	/// <summary>
	/// Copies [_First, _Last) to _Ptr and returns one past the last written slot. The byte count is
	/// rounded down to whole slots: a 10-byte span gives 2 elements, or 8 bytes. An empty range
	/// copies 0 bytes and returns _Ptr.
	/// </summary>
	internal unsafe static MetaDataPage** dxm(std.mg* c, MetaDataPage** _First, MetaDataPage** _Last, MetaDataPage** _Ptr)
	{
		uint byteCount = (uint)(((nint)_Last - (nint)_First >> 2) * 4);
		return (MetaDataPage**)((nint)memmove((void*)_Ptr, (void*)_First, byteCount) + (int)byteCount);
	}

	/// <summary>
	/// Same range copy, for Session slots.
	/// </summary>
	internal unsafe static Session** dxn(std.mj* c, Session** _First, Session** _Last, Session** _Ptr)
	{
		uint byteCount = (uint)(((nint)_Last - (nint)_First >> 2) * 4);
		return (Session**)((nint)memmove((void*)_Ptr, (void*)_First, byteCount) + (int)byteCount);
	}

	/// <summary>
	/// Same range copy, for FileInformation slots.
	/// </summary>
	internal unsafe static FileInformation** dxo(std.mm* c, FileInformation** _First, FileInformation** _Last, FileInformation** _Ptr)
	{
		uint byteCount = (uint)(((nint)_Last - (nint)_First >> 2) * 4);
		return (FileInformation**)((nint)memmove((void*)_Ptr, (void*)_First, byteCount) + (int)byteCount);
	}

	/// <summary>
	/// Same allocation rules as dwf. The second parameter is not read and only fixes the result
	/// type.
	/// </summary>
	internal unsafe static MetaDataPage** dxp(uint _Count, MetaDataPage** __unnamed001)
	{
		void* memory = null;
		if (_Count != 0u)
		{
			if (1073741823u >= _Count)
			{
				memory = @new(_Count << 2);
			}
			if (memory == null)
			{
				ekj();
				return null;
			}
		}
		return (MetaDataPage**)memory;
	}

	/// <summary>
	/// Same allocation rules, for Session slots.
	/// </summary>
	internal unsafe static Session** dxq(uint _Count, Session** __unnamed001)
	{
		void* memory = null;
		if (_Count != 0u)
		{
			if (1073741823u >= _Count)
			{
				memory = @new(_Count << 2);
			}
			if (memory == null)
			{
				ekj();
				return null;
			}
		}
		return (Session**)memory;
	}

	/// <summary>
	/// Same allocation rules, for FileInformation slots.
	/// </summary>
	internal unsafe static FileInformation** dxr(uint _Count, FileInformation** __unnamed001)
	{
		void* memory = null;
		if (_Count != 0u)
		{
			if (1073741823u >= _Count)
			{
				memory = @new(_Count << 2);
			}
			if (memory == null)
			{
				ekj();
				return null;
			}
		}
		return (FileInformation**)memory;
	}

	/// <summary>
	/// Returns the pointer unchanged.
	/// </summary>
	internal unsafe static MetaDataPage** dxx(MetaDataPage** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Guarded store of the pointer at c into slot _Ptr, following the dxb pattern.
	/// </summary>
	internal unsafe static void dxy(std.mq* _Al, MetaDataPage** _Ptr, MetaDataPage** c)
	{
		MetaDataPage** target = _Ptr;
		bool constructed = false;
		try
		{
			if (_Ptr != null)
			{
				*(int*)_Ptr = *(int*)c;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete((void*)target, (void*)_Ptr);
			}
		}
	}

	/// <summary>
	/// Returns the pointer unchanged.
	/// </summary>
	internal unsafe static MetaDataPage** dxz(MetaDataPage** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Unguarded store into a non-null slot.
	/// </summary>
	internal unsafe static void dya(std.mq* _Al, MetaDataPage** _Ptr, MetaDataPage** c)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)c;
		}
	}

	/// <summary>
	/// Returns the pointer unchanged.
	/// </summary>
	internal unsafe static Session** dyb(Session** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Guarded Session store.
	/// </summary>
	internal unsafe static void dyc(std.ms* _Al, Session** _Ptr, Session** c)
	{
		Session** target = _Ptr;
		bool constructed = false;
		try
		{
			if (_Ptr != null)
			{
				*(int*)_Ptr = *(int*)c;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete((void*)target, (void*)_Ptr);
			}
		}
	}

	/// <summary>
	/// Returns the pointer unchanged.
	/// </summary>
	internal unsafe static Session** dyd(Session** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Unguarded Session store.
	/// </summary>
	internal unsafe static void dye(std.ms* _Al, Session** _Ptr, Session** c)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)c;
		}
	}

	/// <summary>
	/// Returns the pointer unchanged.
	/// </summary>
	internal unsafe static FileInformation** dyf(FileInformation** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Guarded FileInformation store.
	/// </summary>
	internal unsafe static void dyg(std.mu* _Al, FileInformation** _Ptr, FileInformation** c)
	{
		FileInformation** target = _Ptr;
		bool constructed = false;
		try
		{
			if (_Ptr != null)
			{
				*(int*)_Ptr = *(int*)c;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete((void*)target, (void*)_Ptr);
			}
		}
	}

	/// <summary>
	/// Returns the pointer unchanged.
	/// </summary>
	internal unsafe static FileInformation** dyh(FileInformation** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Unguarded FileInformation store.
	/// </summary>
	internal unsafe static void dyi(std.mu* _Al, FileInformation** _Ptr, FileInformation** c)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)c;
		}
	}

	/// <summary>
	/// Returns a default tag value; the four-argument dxj overload accepts this tag type.
	/// </summary>
	internal unsafe static std._Scalar_ptr_iterator_tag dyj(MetaDataPage** A_0, MetaDataPage** A_1)
	{
		std._Scalar_ptr_iterator_tag result = default(std._Scalar_ptr_iterator_tag);
		return result;
	}

	/// <summary>
	/// The body is empty; the tag only selects this overload.
	/// </summary>
	internal unsafe static void dxj(MetaDataPage** _First, MetaDataPage** _Last, std.mw* _Al, std._Scalar_ptr_iterator_tag __unnamed003)
	{
	}

	/// <summary>
	/// Returns a default tag value for Session ranges.
	/// </summary>
	internal unsafe static std._Scalar_ptr_iterator_tag dyk(Session** A_0, Session** A_1)
	{
		std._Scalar_ptr_iterator_tag result = default(std._Scalar_ptr_iterator_tag);
		return result;
	}

	/// <summary>
	/// The body is empty.
	/// </summary>
	internal unsafe static void dxk(Session** _First, Session** _Last, std.nb* _Al, std._Scalar_ptr_iterator_tag __unnamed003)
	{
	}

	/// <summary>
	/// Returns a default tag value for FileInformation ranges.
	/// </summary>
	internal unsafe static std._Scalar_ptr_iterator_tag dyl(FileInformation** A_0, FileInformation** A_1)
	{
		std._Scalar_ptr_iterator_tag result = default(std._Scalar_ptr_iterator_tag);
		return result;
	}

	/// <summary>
	/// The body is empty.
	/// </summary>
	internal unsafe static void dxl(FileInformation** _First, FileInformation** _Last, std.nf* _Al, std._Scalar_ptr_iterator_tag __unnamed003)
	{
	}

	/// <summary>
	/// Same whole-slot range copy as dxm, writing to _Dest; _Al is not read.
	/// </summary>
	internal unsafe static MetaDataPage** dym(MetaDataPage** _First, MetaDataPage** _Last, MetaDataPage** _Dest, std.mw* _Al)
	{
		uint byteCount = (uint)(((nint)_Last - (nint)_First >> 2) * 4);
		return (MetaDataPage**)((nint)memmove((void*)_Dest, (void*)_First, byteCount) + (int)byteCount);
	}

	/// <summary>
	/// Same range copy, for Session slots.
	/// </summary>
	internal unsafe static Session** dyn(Session** _First, Session** _Last, Session** _Dest, std.nb* _Al)
	{
		uint byteCount = (uint)(((nint)_Last - (nint)_First >> 2) * 4);
		return (Session**)((nint)memmove((void*)_Dest, (void*)_First, byteCount) + (int)byteCount);
	}

	/// <summary>
	/// Same range copy, for FileInformation slots.
	/// </summary>
	internal unsafe static FileInformation** dyo(FileInformation** _First, FileInformation** _Last, FileInformation** _Dest, std.nf* _Al)
	{
		uint byteCount = (uint)(((nint)_Last - (nint)_First >> 2) * 4);
		return (FileInformation**)((nint)memmove((void*)_Dest, (void*)_First, byteCount) + (int)byteCount);
	}

	/// <summary>
	/// Writes the pointer at _Val into _Ptr unless _Ptr is null.
	/// </summary>
	internal unsafe static void dyp(std.mq* c, MetaDataPage** _Ptr, MetaDataPage** _Val)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)_Val;
		}
	}

	/// <summary>
	/// Same null-checked store, for Session slots.
	/// </summary>
	internal unsafe static void dyq(std.ms* c, Session** _Ptr, Session** _Val)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)_Val;
		}
	}

	/// <summary>
	/// Same null-checked store, for FileInformation slots.
	/// </summary>
	internal unsafe static void dyr(std.mu* c, FileInformation** _Ptr, FileInformation** _Val)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)_Val;
		}
	}

	/// <summary>
	/// Guarded MetaDataPage store, following the dxb pattern.
	/// </summary>
	internal unsafe static void dys(std.mq* c, MetaDataPage** _Ptr, MetaDataPage** k)
	{
		MetaDataPage** target = _Ptr;
		bool constructed = false;
		try
		{
			if (_Ptr != null)
			{
				*(int*)_Ptr = *(int*)k;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete((void*)target, (void*)_Ptr);
			}
		}
	}

	/// <summary>
	/// Guarded Session store.
	/// </summary>
	internal unsafe static void dyt(std.ms* c, Session** _Ptr, Session** k)
	{
		Session** target = _Ptr;
		bool constructed = false;
		try
		{
			if (_Ptr != null)
			{
				*(int*)_Ptr = *(int*)k;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete((void*)target, (void*)_Ptr);
			}
		}
	}

	/// <summary>
	/// Guarded FileInformation store.
	/// </summary>
	internal unsafe static void dyu(std.mu* c, FileInformation** _Ptr, FileInformation** k)
	{
		FileInformation** target = _Ptr;
		bool constructed = false;
		try
		{
			if (_Ptr != null)
			{
				*(int*)_Ptr = *(int*)k;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete((void*)target, (void*)_Ptr);
			}
		}
	}

	/// <summary>
	/// Returns the pointer unchanged.
	/// </summary>
	internal unsafe static MetaDataPage** dyv(MetaDataPage** _Src)
	{
		return _Src;
	}

	/// <summary>
	/// Same range copy; _Al is not read.
	/// </summary>
	internal unsafe static MetaDataPage** dyw(MetaDataPage** _First, MetaDataPage** _Last, MetaDataPage** _Dest, std.mw* _Al)
	{
		uint byteCount = (uint)(((nint)_Last - (nint)_First >> 2) * 4);
		return (MetaDataPage**)((nint)memmove((void*)_Dest, (void*)_First, byteCount) + (int)byteCount);
	}

	/// <summary>
	/// Writes the address _Src into the word at _Dest and returns _Dest.
	/// </summary>
	internal unsafe static MetaDataPage*** dyx(MetaDataPage*** _Dest, MetaDataPage** _Src)
	{
		*(int*)_Dest = (int)_Src;
		return _Dest;
	}

	/// <summary>
	/// Returns the pointer unchanged.
	/// </summary>
	internal unsafe static Session** dyy(Session** _Src)
	{
		return _Src;
	}

	/// <summary>
	/// Same range copy, for Session slots.
	/// </summary>
	internal unsafe static Session** dyz(Session** _First, Session** _Last, Session** _Dest, std.nb* _Al)
	{
		uint byteCount = (uint)(((nint)_Last - (nint)_First >> 2) * 4);
		return (Session**)((nint)memmove((void*)_Dest, (void*)_First, byteCount) + (int)byteCount);
	}

	/// <summary>
	/// Writes the address _Src into _Dest and returns _Dest.
	/// </summary>
	internal unsafe static Session*** dza(Session*** _Dest, Session** _Src)
	{
		*(int*)_Dest = (int)_Src;
		return _Dest;
	}

	/// <summary>
	/// Returns the pointer unchanged.
	/// </summary>
	internal unsafe static FileInformation** dzb(FileInformation** _Src)
	{
		return _Src;
	}

	/// <summary>
	/// Same range copy, for FileInformation slots.
	/// </summary>
	internal unsafe static FileInformation** dzc(FileInformation** _First, FileInformation** _Last, FileInformation** _Dest, std.nf* _Al)
	{
		uint byteCount = (uint)(((nint)_Last - (nint)_First >> 2) * 4);
		return (FileInformation**)((nint)memmove((void*)_Dest, (void*)_First, byteCount) + (int)byteCount);
	}

	/// <summary>
	/// Writes the address _Src into _Dest and returns _Dest.
	/// </summary>
	internal unsafe static FileInformation*** dzd(FileInformation*** _Dest, FileInformation** _Src)
	{
		*(int*)_Dest = (int)_Src;
		return _Dest;
	}

	/// <summary>
	/// Ignores A_0 and returns null in every case.
	/// </summary>
	internal unsafe static MetaDataPage** dze(MetaDataPage** A_0)
	{
		return null;
	}

	/// <summary>
	/// Same whole-slot range copy; the last three parameters are not read.
	/// </summary>
	internal unsafe static MetaDataPage** dzf(MetaDataPage** _First, MetaDataPage** _Last, MetaDataPage** _Dest, std.mw* __unnamed003, MetaDataPage** __unnamed004, std._Scalar_ptr_iterator_tag __unnamed005)
	{
		uint byteCount = (uint)(((nint)_Last - (nint)_First >> 2) * 4);
		return (MetaDataPage**)((nint)memmove((void*)_Dest, (void*)_First, byteCount) + (int)byteCount);
	}

	/// <summary>
	/// Ignores A_0 and returns null.
	/// </summary>
	internal unsafe static Session** dzg(Session** A_0)
	{
		return null;
	}

	/// <summary>
	/// Same range copy, for Session slots; the extra parameters are unread.
	/// </summary>
	internal unsafe static Session** dzh(Session** _First, Session** _Last, Session** _Dest, std.nb* __unnamed003, Session** __unnamed004, std._Scalar_ptr_iterator_tag __unnamed005)
	{
		uint byteCount = (uint)(((nint)_Last - (nint)_First >> 2) * 4);
		return (Session**)((nint)memmove((void*)_Dest, (void*)_First, byteCount) + (int)byteCount);
	}

	/// <summary>
	/// Ignores A_0 and returns null.
	/// </summary>
	internal unsafe static FileInformation** dzi(FileInformation** A_0)
	{
		return null;
	}

	/// <summary>
	/// Same range copy, for FileInformation slots.
	/// </summary>
	internal unsafe static FileInformation** dzj(FileInformation** _First, FileInformation** _Last, FileInformation** _Dest, std.nf* __unnamed003, FileInformation** __unnamed004, std._Scalar_ptr_iterator_tag __unnamed005)
	{
		uint byteCount = (uint)(((nint)_Last - (nint)_First >> 2) * 4);
		return (FileInformation**)((nint)memmove((void*)_Dest, (void*)_First, byteCount) + (int)byteCount);
	}

	/// <summary>
	/// Sets up an empty BatchLog pointer array with all three header words set to 0.
	/// </summary>
	internal unsafe static std.np* dzm(std.np* c)
	{
		*(int*)c = 0;
		*(int*)((nint)c + 4) = 0;
		*(int*)((nint)c + 8) = 0;
		return c;
	}

	internal unsafe static void dzn(std.np* c)
	{
		eat(c);
	}

	/// <summary>
	/// Begin iterator: copies the first-element word into k.
	/// </summary>
	internal unsafe static std.nq* dzo(std.np* c, std.nq* k)
	{
		*(int*)k = *(int*)c;
		return k;
	}

	/// <summary>
	/// End iterator: copies the last word into k.
	/// </summary>
	internal unsafe static std.nq* dzp(std.np* c, std.nq* k)
	{
		*(int*)k = *(int*)((nint)c + 4);
		return k;
	}

	/// <summary>
	/// Element count, (last - first) / 4. For example, first 0x400 and last 0x410 give 4.
	/// </summary>
	internal unsafe static uint dzq(std.np* c)
	{
		return (uint)(*(int*)((nint)c + 4) - *(int*)c >> 2);
	}

	/// <summary>
	/// Passes the word stored 4 bytes into c on to eas.
	/// </summary>
	internal unsafe static void dzt(nn* c)
	{
		eas(*(int*)((nint)c + 4));
	}

	/// <summary>
	/// Treats the word 4 bytes into c as a BatchLog array header and returns its element count as a
	/// signed int. An empty array gives 0.
	/// </summary>
	internal unsafe static int dzu(nn* c)
	{
		std.np* vector = (std.np*)(*(int*)((nint)c + 4));
		return *(int*)((nint)vector + 4) - *(int*)vector >> 2;
	}

	/// <summary>
	/// Forwards that same word and item to ear.
	/// </summary>
	internal unsafe static void dzv(nn* c, BatchLog** item)
	{
		ear(*(int*)((nint)c + 4), item);
	}

	/// <summary>
	/// Null BatchLog iterator.
	/// </summary>
	internal unsafe static std.nq* dzx(std.nq* c)
	{
		*(int*)c = 0;
		return c;
	}

	/// <summary>
	/// Returns the slot address the iterator holds.
	/// </summary>
	internal unsafe static BatchLog** dzy(std.nq* c)
	{
		return (BatchLog**)(*(int*)c);
	}

	/// <summary>
	/// Advances the iterator by one 4-byte slot.
	/// </summary>
	internal unsafe static std.nq* dzz(std.nq* c)
	{
		*(int*)c = *(int*)c + 4;
		return c;
	}

	/// <summary>
	/// The negation of the equality test: true while the two words differ. Unlike dtw and dug, it
	/// reports inequality.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool eaa(std.nr* c, std.nr* _Right)
	{
		return (byte)(((byte)((*(int*)c == *(int*)_Right) ? 1 : 0) == 0) ? 1 : 0) != 0;
	}

	/// <summary>
	/// Sets up an empty BatchLogItem pointer array.
	/// </summary>
	internal unsafe static std.ns* eab(std.ns* c)
	{
		*(int*)c = 0;
		*(int*)((nint)c + 4) = 0;
		*(int*)((nint)c + 8) = 0;
		return c;
	}

	internal unsafe static void eac(std.ns* c)
	{
		ebd(c);
	}

	/// <summary>
	/// Begin iterator from the first-element word.
	/// </summary>
	internal unsafe static std.nt* ead(std.ns* c, std.nt* k)
	{
		*(int*)k = *(int*)c;
		return k;
	}

	/// <summary>
	/// End iterator from the last word.
	/// </summary>
	internal unsafe static std.nt* eae(std.ns* c, std.nt* k)
	{
		*(int*)k = *(int*)((nint)c + 4);
		return k;
	}

	/// <summary>
	/// Element count, (last - first) / 4.
	/// </summary>
	internal unsafe static uint eaf(std.ns* c)
	{
		return (uint)(*(int*)((nint)c + 4) - *(int*)c >> 2);
	}

	/// <summary>
	/// Passes the word 4 bytes into c on to ebc.
	/// </summary>
	internal unsafe static void eah(no* c)
	{
		ebc(*(int*)((nint)c + 4));
	}

	/// <summary>
	/// Reads the word 4 bytes into c as a BatchLogItem array header and returns its element count.
	/// </summary>
	internal unsafe static int eai(no* c)
	{
		std.ns* vector = (std.ns*)(*(int*)((nint)c + 4));
		return *(int*)((nint)vector + 4) - *(int*)vector >> 2;
	}

	/// <summary>
	/// Forwards that word and item to ebb.
	/// </summary>
	internal unsafe static void eaj(no* c, BatchLogItem** item)
	{
		ebb(*(int*)((nint)c + 4), item);
	}
}
