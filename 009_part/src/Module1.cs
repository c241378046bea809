/*
 * Module1 gathers module-wide runtime state, declarations of native and Win32 functions, and small
 * helpers that read and write native structures at fixed byte offsets. The error helpers treat
 * std.error_code and std.error_condition as an int value at offset 0 and a category pointer at
 * offset 4. The std.bk string helpers keep the size at offset 16 and the capacity at offset 20,
 * with characters stored inline below capacity 16 and behind a pointer at offset 0 otherwise.
 * Allocation helpers call @new and ThrowBadAlloc; the matching deallocation helpers call delete.
 * FtxString is read as a data pointer at offset 4, a length at 8 and a capacity at 12.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;

internal unsafe partial class Module1
{
    /// <summary>
    /// FixedAddressValueType gives each of these statics a single fixed address, so native code
    /// holding a pointer to one keeps seeing the same storage.
    /// </summary>
    [FixedAddressValueType]
    internal static int Initialized;
    [FixedAddressValueType]
    internal static b.Progress.State InitializedVtables;
    [FixedAddressValueType]
    internal static bool IsDefaultDomain;
    [FixedAddressValueType]
    internal static b.Progress.State InitializedNative;
    [FixedAddressValueType]
    internal static int Uninitialized;
    [FixedAddressValueType]
    internal static b.Progress.State InitializedPerProcess;
    [FixedAddressValueType]
    internal static b.Progress.State InitializedPerAppDomain;
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;
    /// <summary>
    /// Both fields are pointers to slots of parameterless function pointers, and
    /// __exit_list_size_app_domain sits beside them as a uint count.
    /// </summary>
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitbegin_app_domain;
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitend_app_domain;
    [FixedAddressValueType]
    internal static void* ModuleContext;
    [FixedAddressValueType]
    internal static int ModuleState;

    /// <summary>
    /// DecodePointer reverses EncodePointer. A pointer stored in encoded form must be passed
    /// through this before it is called or dereferenced.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern void* DecodePointer(void* Ptr);

    /// <summary>
    /// The ReliabilityContract states that the call does not corrupt state and succeeds, which
    /// permits its use inside constrained execution regions.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern void* EncodePointer(void* Ptr);

    /// <summary>
    /// Externs marked MethodImplOptions.Unmanaged have native bodies elsewhere in the same image;
    /// the runtime calls them directly, with no marshalling stub.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.locale.id* ConstructLocaleId(std.locale.id* p0, uint p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ThrowBadAlloc();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ThrowLengthError(sbyte* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ThrowOutOfRange(sbyte* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* SysErrorMap(int p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* WinErrorMap(int p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* @new(uint p0);

    /// <summary>
    /// PreserveSig keeps the native return value as it is, rather than turning a failure result
    /// into a thrown exception.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* NewArray(uint p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxDetectRethrow(void* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.exception* CopyException(std.exception* p0, std.exception* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DeleteArray(void* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* memmove(void* p0, void* p1, uint p2);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __ExceptionPtrCopy(void* p0, void* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void delete(void* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyException(std.exception* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern double _hypot(double p0, double p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void OrphanAll(std._Container_base0* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void SwapAll(std._Container_base0* p0, std._Container_base0* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int strcpy_s(sbyte* p0, uint p1, sbyte* p2);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int MultiByteToWideChar(uint p0, uint p1, sbyte* p2, int p3, char* p4, int p5);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.exception* ConstructException(std.exception* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int memcpy_s(void* p0, uint p1, void* p2, uint p3);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int fclose(_iobuf* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int fopen_s(_iobuf** p0, sbyte* p1, sbyte* p2);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint GetTickCount();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int strcat_s(sbyte* p0, uint p1, sbyte* p2);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern long _time64(long* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int _localtime64_s(tm* p0, long* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* _getFiberPtrId();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _amsg_exit(int p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();

    internal static Definitions.AuthMode* AssignAuthMode(Definitions.AuthMode* target, Definitions.AuthMode* source)
    {
        return target;
    }

    internal static Definitions.HwTokenDTO* AssignHwToken(Definitions.HwTokenDTO* target, Definitions.HwTokenDTO* source)
    {
        return target;
    }

    internal static Definitions.ContractType* AssignContractType(Definitions.ContractType* target, Definitions.ContractType* source)
    {
        return target;
    }

    internal static Definitions.InitState* AssignInitState(Definitions.InitState* target, Definitions.InitState* source)
    {
        return target;
    }

    internal static Definitions.SessionType* AssignSessionType(Definitions.SessionType* target, Definitions.SessionType* source)
    {
        return target;
    }

    internal static Definitions.SessionGroup* AssignSessionGroup(Definitions.SessionGroup* target, Definitions.SessionGroup* source)
    {
        return target;
    }

    internal static Definitions.ExecState* AssignExecState(Definitions.ExecState* target, Definitions.ExecState* source)
    {
        return target;
    }

    internal static Definitions.ItemExecState* AssignItemExecState(Definitions.ItemExecState* target, Definitions.ItemExecState* source)
    {
        return target;
    }

    internal static Definitions.EbicsVersion* AssignEbicsVersion(Definitions.EbicsVersion* target, Definitions.EbicsVersion* source)
    {
        return target;
    }

    internal static Definitions.AuthenticationVersion* AssignAuthenticationVersion(Definitions.AuthenticationVersion* target, Definitions.AuthenticationVersion* source)
    {
        return target;
    }

    internal static Definitions.CryptoVersion* AssignCryptoVersion(Definitions.CryptoVersion* target, Definitions.CryptoVersion* source)
    {
        return target;
    }

    internal static Definitions.SignatureVersion* AssignSignatureVersion(Definitions.SignatureVersion* target, Definitions.SignatureVersion* source)
    {
        return target;
    }

    internal static Definitions.EbicsInitState* AssignEbicsInitState(Definitions.EbicsInitState* target, Definitions.EbicsInitState* source)
    {
        return target;
    }

    /// <summary>
    /// Forwards both arguments unchanged to the native _hypot and returns its result.
    /// </summary>
    internal static double hypot(double x, double y)
    {
        return _hypot(x, y);
    }

    /// <summary>
    /// Copies through __ExceptionPtrCopy and returns target, so calls can be chained the way an
    /// assignment operator is.
    /// </summary>
    [SpecialName]
    internal static std.exception_ptr* AssignExceptionPtr(std.exception_ptr* target, std.exception_ptr* source)
    {
        __ExceptionPtrCopy(target, source);
        return target;
    }

    /// <summary>
    /// Placement form: nothing is allocated and size is ignored, so the caller owns the storage at
    /// where and must keep it valid.
    /// </summary>
    internal static void* @new(uint size, void* where)
    {
        return where;
    }

    internal static void delete(void* pointer, void* where)
    {
    }

    /// <summary>
    /// Counts the bytes before the first zero byte, so "abc" followed by a zero gives 3. The
    /// do-while advances before it tests, which makes the early check for a zero first byte
    /// necessary to return 0. The input must be zero-terminated or the scan runs past the buffer.
    /// </summary>
    internal static uint StringLength(sbyte* first)
    {
        if (*first == 0)
        {
            return 0u;
        }
        sbyte* current = first;
        do
        {
            current++;
        } while (*current != 0);
        return (uint)(current - first);
    }

    /// <summary>
    /// A count of zero returns destination without calling memmove. memmove handles source and
    /// destination ranges that overlap.
    /// </summary>
    internal static sbyte* MoveChars(sbyte* destination, sbyte* source, uint count)
    {
        if (count == 0u)
        {
            return destination;
        }
        return (sbyte*)memmove(destination, source, count);
    }

    internal static void AssignChar(sbyte* left, sbyte* right)
    {
        *left = *right;
    }

    /// <summary>
    /// A null parent leaves the iterator unchanged. Otherwise the first four bytes of the parent
    /// are copied into the first four bytes of the iterator.
    /// </summary>
    internal static void AdoptParent(std._Iterator_base12* iterator, std._Container_base12* parent)
    {
        if (parent != null)
        {
            *(int*)iterator = *(int*)parent;
        }
    }

    [SpecialName]
    internal static std.bj* AssignBj(std.bj* target, std.bj* source)
    {
        return target;
    }

    internal static void DestroyRuntimeError(std.runtime_error* error)
    {
        DestroyException((std.exception*)error);
    }

    /// <summary>
    /// Categories are compared by address alone, so two distinct category objects never compare
    /// equal.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CategoryEquals(std.error_category* category, std.error_category* right)
    {
        return category == right;
    }

    internal static int ErrorCodeValue(std.error_code* code)
    {
        return *(int*)code;
    }

    internal static std.error_category* ErrorCodeCategory(std.error_code* code)
    {
        // The category pointer is stored at byte offset 4, after the 4-byte value.
        return *(std.error_category**)((byte*)code + 4);
    }

    /// <summary>
    /// Writes the value at offset 0 and the category at offset 4, the same layout the accessors
    /// below read.
    /// </summary>
    internal static std.error_condition* ConstructErrorCondition(std.error_condition* condition, int value, std.error_category* category)
    {
        *(int*)condition = value;
        *(std.error_category**)((byte*)condition + 4) = category;
        return condition;
    }

    internal static int ErrorConditionValue(std.error_condition* condition)
    {
        return *(int*)condition;
    }

    internal static std.error_category* ErrorConditionCategory(std.error_condition* condition)
    {
        return *(std.error_category**)((byte*)condition + 4);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ErrorConditionEquals(std.error_condition* condition, std.error_condition* right)
    {
        // The four bytes at offset 4 (the category slot) are compared first and the value at
        // offset 0 second; both must match.
        return *(int*)((byte*)condition + 4) == *(int*)((byte*)right + 4) && *(int*)condition == *(int*)right;
    }

    /// <summary>
    /// Takes the category first and writes the same value and category layout into the caller's
    /// result buffer, which it returns.
    /// </summary>
    internal static std.error_condition* DefaultErrorCondition(std.error_category* category, std.error_condition* result, int errorValue)
    {
        *(int*)result = errorValue;
        *(std.error_category**)((byte*)result + 4) = category;
        return result;
    }

    /// <summary>
    /// True only when the code's category pointer is this category and its value equals errorValue.
    /// For example, a code holding 5 against errorValue 5 with a different category gives false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CategoryEquivalent(std.error_category* category, std.error_code* code, int errorValue)
    {
        return category == *(std.error_category**)((byte*)code + 4) && *(int*)code == errorValue;
    }

    /// <summary>
    /// Each of these destroy helpers casts to std.exception* and calls DestroyException, so the
    /// exception base must sit at the start of the object.
    /// </summary>
    internal static void DestroySystemErrorBase(std._System_error* error)
    {
        DestroyException((std.exception*)error);
    }

    internal static void DestroySystemError(std.system_error* error)
    {
        DestroyException((std.exception*)error);
    }

    internal static void DestroyIosFailure(std.ios_base.failure* error)
    {
        DestroyException((std.exception*)error);
    }

    /// <summary>
    /// The capacity is read from offset 12, the length from offset 8 and the data pointer from
    /// offset 4; all three reads assume text is not null.
    /// </summary>
    internal static uint GetFtxStringCapacity(FtxString* text)
    {
        return *(uint*)((byte*)text + 12);
    }

    internal static uint GetFtxStringLength(FtxString* text)
    {
        return *(uint*)((byte*)text + 8);
    }

    internal static sbyte* GetFtxStringData(FtxString* text)
    {
        return *(sbyte**)((byte*)text + 4);
    }

    /// <summary>
    /// azv is always called first. The memory is freed only when bit 0 of flags is set: flags 1
    /// calls azv and then delete, while flags 0 calls only azv. The original pointer is returned in
    /// both cases.
    /// </summary>
    internal static void* DeleteAuthenticationMethod(AuthenticationMethod* method, uint flags)
    {
        azv(method);
        if ((flags & 1u) != 0u)
        {
            delete(method);
        }
        return method;
    }

    /// <summary>
    /// Same pattern as DeleteAuthenticationMethod, with bgd called first and delete added only when
    /// bit 0 of flags is set.
    /// </summary>
    internal static void* DeleteContract(Contract* contract, uint flags)
    {
        bgd(contract);
        if ((flags & 1u) != 0u)
        {
            delete(contract);
        }
        return contract;
    }

    /// <summary>
    /// Size (offset 16) and capacity (offset 20) are zeroed before aye and ayc run. ayc receives
    /// right, a start of 0 and uint.MaxValue as the count.
    /// </summary>
    [SpecialName]
    internal static std.bk* ConstructString(std.bk* text, std.bk* right)
    {
        *(int*)((byte*)text + 16) = 0;
        *(int*)((byte*)text + 20) = 0;
        aye(text, false, 0u);
        ayc(text, right, 0u, uint.MaxValue);
        return text;
    }

    /// <summary>
    /// The length passed to ayc comes from StringLength, so pointer must be zero-terminated.
    /// </summary>
    internal static std.bk* ConstructString(std.bk* text, sbyte* pointer)
    {
        *(int*)((byte*)text + 16) = 0;
        *(int*)((byte*)text + 20) = 0;
        aye(text, false, 0u);
        ayc(text, pointer, StringLength(pointer));
        return text;
    }

    internal static void DestroyString(std.bk* text)
    {
        // The string's storage is released through aye with true as its second argument, where the
        // constructors pass false.
        aye(text, true, 0u);
    }

    /// <summary>
    /// The character count is taken from StringLength, so pointer must be zero-terminated.
    /// </summary>
    internal static std.bk* AssignString(std.bk* text, sbyte* pointer)
    {
        return ayc(text, pointer, StringLength(pointer));
    }

    internal static uint GetStringSize(std.bk* text)
    {
        return *(uint*)((byte*)text + 16);
    }

    internal static std.cw* ConstructAllocator(std.cw* allocator)
    {
        return allocator;
    }

    /// <summary>
    /// These zero the same offsets, 16 and 20, that the std.bk helpers read as size and capacity.
    /// </summary>
    internal static std.cx* ConstructStringAlloc(std.cx* value, std.cw* allocator)
    {
        *(int*)((byte*)value + 16) = 0;
        *(int*)((byte*)value + 20) = 0;
        return value;
    }

    /// <summary>
    /// GetAllocator, SelectAllocatorOnCopy and the similar helpers below write nothing and only
    /// return one of their pointer arguments.
    /// </summary>
    internal static std.cy* GetAllocator(std.cx* value, std.cy* result)
    {
        return result;
    }

    internal static std.cy* SelectAllocatorOnCopy(std.cy* allocator, std.cy* result)
    {
        return result;
    }

    /// <summary>
    /// At capacity 16 or more, the data pointer is read from offset 0; below that, for example at
    /// capacity 15, the characters start at the string object itself. The result is true only for a
    /// non-null pointer in the half-open range from data to data plus size, so a pointer at data
    /// plus size gives false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsInside(std.bk* text, sbyte* pointer)
    {
        if (pointer != null)
        {
            uint capacity = *(uint*)((byte*)text + 20);
            sbyte* data = 16u <= capacity ? *(sbyte**)text : (sbyte*)text;
            if (pointer >= data && data + *(int*)((byte*)text + 16) > pointer)
            {
                return true;
            }
        }
        return false;
    }

    internal static std.cy* ConstructWrapAllocator(std.cy* allocator)
    {
        return allocator;
    }

    internal static std.cy* ConstructWrapAllocator(std.cy* allocator, std.cw* right)
    {
        return allocator;
    }

    /// <summary>
    /// count is ignored; the block is released with delete.
    /// </summary>
    internal static void DeallocateWrap(std.cy* allocator, sbyte* pointer, uint count)
    {
        delete(pointer);
    }

    internal static std.cw* CopyAllocator(std.cw* allocator, std.cw* source)
    {
        return allocator;
    }

    internal static std.db* ConstructStringVal(std.db* value)
    {
        *(int*)((byte*)value + 16) = 0;
        *(int*)((byte*)value + 20) = 0;
        return value;
    }

    /// <summary>
    /// 4294967294 is uint.MaxValue minus one.
    /// </summary>
    internal static uint MaxStringSize(std.bk* text)
    {
        return 4294967294u;
    }

    internal static std.cw* SelectOnContainerCopy(std.cw* allocator, std.cw* result)
    {
        return result;
    }

    [SpecialName]
    internal static std.cw* ConstructAllocator(std.cw* allocator, std.cw* source)
    {
        return allocator;
    }

    internal static void DeallocateChars(std.cw* allocator, sbyte* pointer, uint count)
    {
        delete(pointer);
    }

    [SpecialName]
    internal static std.de* AssignDe(std.de* target, std.de* source)
    {
        return target;
    }

    internal static sbyte* AllocateWrap(std.cy* allocator, uint count)
    {
        void* memory = null;
        if (count != 0u)
        {
            memory = @new(count);
            if (memory == null)
            {
                ThrowBadAlloc();
                return null;
            }
        }
        return (sbyte*)memory;
    }

    internal static uint MaxWrapSize(std.cy* allocator)
    {
        return uint.MaxValue;
    }

    internal static sbyte* AllocateChars(std.cw* allocator, uint count)
    {
        void* memory = null;
        if (count != 0u)
        {
            memory = @new(count);
            if (memory == null)
            {
                ThrowBadAlloc();
                return null;
            }
        }
        return (sbyte*)memory;
    }

    /// <summary>
    /// Returns uint.MaxValue whatever allocator is passed in.
    /// </summary>
    internal static uint MaxAllocSize(std.cw* allocator)
    {
        return uint.MaxValue;
    }

    internal static uint MaxCharCount(std.cw* allocator)
    {
        return uint.MaxValue;
    }
}
