/*
 * Checks one license feature and drives this module's start-up and shutdown. AcquireLicense takes
 * a feature name from a buffer of native strings inside a LicenseHandle, creates a job, checks the
 * feature out and back in, then frees the job. The buffer code keeps three pointers (storage
 * start, end of constructed entries, end of storage) and steps through entries 28 bytes at a time;
 * its iterators carry their container, and any out-of-range use aborts the process. Small helpers
 * copy or hand over ATL-style holders for BSTRs, VARIANTs and raw pointers, and raise failures
 * through ThrowForHResult. InitializeGuarded counts initializations, and two fixed-size tables of
 * exit functions run last-in first-out, table B only when that count falls to zero.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Resources;
using System.Diagnostics;
using System.Security;
using System.Threading;
using flex_licensing;

internal partial class Module1
{
	/// <summary>
	/// FixedAddressValueType keeps each of these statics at one address for the domain's lifetime,
	/// so native pointers to them stay valid. OnUnloadEvent sets this guard to 1 with
	/// Interlocked.Exchange, so only the first unload event after ResetShutdownGuard runs the exit
	/// tables.
	/// </summary>
	[FixedAddressValueType]
	internal static int shutdownGuard;
	[FixedAddressValueType]
	internal static kb.a.kr recordA;
	[FixedAddressValueType]
	internal static bool isRegistered;
	[FixedAddressValueType]
	internal static kb.a.kr recordB;
	/// <summary>
	/// OnUnloadEvent does nothing while this is 0, the value ResetUnloadArmed leaves.
	/// </summary>
	[FixedAddressValueType]
	internal static int unloadArmed;
	[FixedAddressValueType]
	internal static kb.a.kr recordC;
	[FixedAddressValueType]
	internal static kb.a.kr recordD;
	/// <summary>
	/// Capacity of table B in entries, 32 after InitTableB. RunTableB walks only from tableBPointer
	/// to tableBEnd.
	/// </summary>
	[FixedAddressValueType]
	internal static uint tableBSize;
	/// <summary>
	/// Holds the GCHandle value of the object made by CreateManagedObject. A non-null value is what
	/// HasManagedObject and EnsureLoaded test.
	/// </summary>
	[FixedAddressValueType]
	internal static kb.c managedHandle;
	/// <summary>
	/// Start of table B's block from Marshal.AllocHGlobal. tableBEnd is one past the last added
	/// function, so equal pointers mean an empty table.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe delegate*<void>* tableBPointer;
	[FixedAddressValueType]
	internal static unsafe delegate*<void>* tableBEnd;

	/// <summary>
	/// Byte stride between entries in a FeatureBuffer. Every count, offset and allocation size in
	/// the buffer code uses it, so it must match the native entry size. For example, 3 entries span
	/// 84 bytes.
	/// </summary>
	private const int EntrySize = 28;

	/// <summary>
	/// Each ThisCall import takes the native object as its first argument, in the place of the this
	/// pointer of a C++ member call.
	/// </summary>
	[DllImport("libstdc++.so.6", EntryPoint = "_ZNSsC1Ev", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.basic_string* ConstructString(std.basic_string* value);
	
	[DllImport("libstdc++.so.6", EntryPoint = "_ZNSsC1ERKSs", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.basic_string* CopyConstructString(std.basic_string* value, std.basic_string* source);
	
	[DllImport("libstdc++.so.6", EntryPoint = "_ZNSsC1EPKcRKSaIcE", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.basic_string* InitStringFrom(std.basic_string* value, sbyte* text);
	
	[DllImport("libstdc++.so.6", EntryPoint = "_ZNSsD1Ev", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void DestroyString(std.basic_string* value);
	
	[DllImport("libstdc++.so.6", EntryPoint = "_ZNKSs5c_strEv", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* GetCString(std.basic_string* value);
	
	[DllImport("__Internal", EntryPoint = "Assign", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.NativeStructA* Assign(std.NativeStructA* target, std.NativeStructA* source);
	
	[DllImport("__Internal", EntryPoint = "Assign", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.NativeStructM* Assign(std.NativeStructM* target, std.NativeStructM* source);
	
	[DllImport("libstdc++.so.6", EntryPoint = "_ZNSsaSERKSs", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.basic_string* AssignString(std.basic_string* target, std.basic_string* source);
	
	[DllImport("libstdc++.so.6", EntryPoint = "_ZNSs4swapERSs", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void TransferString(std.basic_string* target, std.basic_string* source);
	
	/// <summary>
	/// AllocateBlock and AllocateMemory both call libc malloc. Their memory goes back through
	/// FreeMemory (libc free), as ReleaseAt and ReleaseEntry do.
	/// </summary>
	[DllImport("libc", EntryPoint = "malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* AllocateBlock(uint size);
	
	[DllImport("__Internal", EntryPoint = "GetNativeStatus", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int GetNativeStatus();
	
	[DllImport("__Internal", EntryPoint = "CloseNative", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int CloseNative(void* pointer);
	
	[DllImport("__Internal", EntryPoint = "QueryJob", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int QueryJob(cs* job);
	
	[DllImport("kernel32.dll", EntryPoint = "DeleteCriticalSection", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void DeleteLock(CRITICAL_SECTION* section);
	
	[DllImport("oleaut32.dll", EntryPoint = "SysStringByteLen", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint StringByteLength(ushort* text);
	
	[DllImport("__Internal", EntryPoint = "InitNativeObject", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void InitNativeObject(void* target, br* source);
	
	/// <summary>
	/// CheckInFeature calls this with flags 0 on the job in slot 7.
	/// </summary>
	[DllImport("lmgr", EntryPoint = "lc_checkin", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void ReturnFeature(cs* job, sbyte* feature, int flags);
	
	[DllImport("lmgr", EntryPoint = "lc_get_attr", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int GetAttribute(cs* job, int attribute, sbyte* value);
	
	[DllImport("__Internal", EntryPoint = "ReleaseBlock", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void ReleaseBlock(void* pointer, int size);
	
	[DllImport("libc", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void FreeMemory(void* pointer);
	
	[DllImport("__Internal", EntryPoint = "CallNative", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int CallNative(void* first, void* second, int value, void* third);
	
	[DllImport("lmgr", EntryPoint = "lc_free_job", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void FreeJob(cs* job);
	
	[DllImport("__Internal", EntryPoint = "ReleaseNative", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void ReleaseNative(void* pointer);
	
	/// <summary>
	/// Bound to libc abort, so every range or container check that calls this ends the process
	/// instead of returning.
	/// </summary>
	[DllImport("libc", EntryPoint = "abort", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ReportInvalidParameter();
	
	/// <summary>
	/// Returns nonzero on failure. CheckOutFeature then reads the error number from the first int
	/// of GetErrorInfo's result.
	/// </summary>
	[DllImport("lmgr", EntryPoint = "lc_checkout", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int CheckOut(cs* job, sbyte* feature, sbyte* version, int count, int flags, bz* code, int duplicateGroup);
	
	[DllImport("lmgr", EntryPoint = "lc_err_info", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe @as* GetErrorInfo(cs* job);
	
	/// <summary>
	/// GetBufferOrNull pairs this with StringByteLength, so the copy has the source's exact byte
	/// length.
	/// </summary>
	[DllImport("oleaut32.dll", EntryPoint = "SysAllocStringByteLen", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe ushort* AllocStringByteLen(sbyte* text, uint length);
	
	[DllImport("__Internal", EntryPoint = "CompareNative", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int CompareNative(void* left, void* right);
	
	/// <summary>
	/// VariantCopy releases the target's old contents before copying, which is why
	/// CopyFromCComVariant clears the target's type field first.
	/// </summary>
	[DllImport("oleaut32.dll", EntryPoint = "VariantCopy", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int CopyVariant(VARIANT* target, VARIANT* source);
	
	[DllImport("libc", EntryPoint = "strcpy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* CopyCString(sbyte* target, sbyte* source);
	
	[DllImport("libc", EntryPoint = "strlen", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint CStringLength(sbyte* text);
	
	[DllImport("libc", EntryPoint = "malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* AllocateMemory(uint size);
	
	[DllImport("lmgr", EntryPoint = "lc_set_attr", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int SetAttribute(cs* job, int attribute, sbyte* value);

	/// <summary>
	/// d calls this to create the job into slot 7 from the block in slot 8.
	/// </summary>
	[DllImport("lmgr", EntryPoint = "lc_new_job", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int NewJob(bz* code, cs** job);
	
	[DllImport("__Internal", EntryPoint = "CopyRecord", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.a5* CopyRecord(std.a5* target, std.a5* source);
	
	[DllImport("__Internal", EntryPoint = "InitRecord", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.a5* InitRecord(std.a5* target, sbyte** text);
	
	[DllImport("__Internal", EntryPoint = "ConstructRecord", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.a5* ConstructRecord(std.a5* target);
	
	[DllImport("__Internal", EntryPoint = "DestroyRecord", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void DestroyRecord(std.a5* target);
	
	[DllImport("__Internal", EntryPoint = "QueryJobValues", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int QueryJobValues(cs* job, int* values, int count);
	
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe bx* GetNativeContext();
	
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int GetFirstNativeValue();
	
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int GetSecondNativeValue();
	
	/// <summary>
	/// StoreSlot and CompareExchangeSlot pass pointer slots through these 32-bit interlocked calls.
	/// </summary>
	[DllImport("kernel32.dll", EntryPoint = "InterlockedExchange", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int ExchangeValue(int* target, int value);
	
	[DllImport("__Internal", EntryPoint = "WideStringLength", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint WideStringLength(ushort* text);
	
	[DllImport("kernel32.dll", EntryPoint = "WideCharToMultiByte", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int WideToMultiByte(uint codePage, uint flags, ushort* source, int sourceLength, sbyte* target, int targetLength, sbyte* defaultChar, int* usedDefault);
	
	[DllImport("kernel32.dll", EntryPoint = "InterlockedCompareExchange", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int CompareExchangeValue(int* target, int value, int comparand);
	
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* GetNativePointer();
	
	[DllImport("__Internal", EntryPoint = "ReportNativeError", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ReportNativeError(int code);
	
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void TerminateNative();
	
	[DllImport("__Internal", EntryPoint = "SignalError", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void SignalError(uint code);
	
	[DllImport("__Internal", EntryPoint = "ReportLoadFailure", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ReportLoadFailure(string message, Exception inner);
	
	[DllImport("__Internal", EntryPoint = "ReportMessage", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ReportMessage(string message);
	
	[DllImport("__Internal", EntryPoint = "RunCleanup", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void RunCleanup();
	
	[DllImport("__Internal", EntryPoint = "ReportNestedFailure", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ReportNestedFailure(Exception original, Exception nested);
	
	[DllImport("__Internal", EntryPoint = "RegisterUnloadHandler", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void RegisterUnloadHandler(EventHandler handler);
	
	[DllImport("__Internal", EntryPoint = "UninitializeNative", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void UninitializeNative();
	
	[DllImport("__Internal", EntryPoint = "RegisterNative", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int RegisterNative(cf* entry);

	[DllImport("__Internal", EntryPoint = "InitializeNative", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void InitializeNative();

	/// <summary>
	/// Clears only the first 4 bytes, whatever the size of the value. ResetIteratorBase uses it on
	/// an iterator before InitIterator fills it in.
	/// </summary>
	internal static unsafe std.ag* ZeroInit(std.ag* value)
	{
		*(int*)value = 0;
		return value;
	}

	/// <summary>
	/// size is ignored and the pointer comes back unchanged, so nothing is allocated.
	/// </summary>
	internal unsafe static void* PassThroughPointer(uint size, void* pointer)
	{
		return pointer;
	}

	internal unsafe static void DoNothing(void* first, void* second)
	{
	}

	/// <summary>
	/// The native string sits 12 bytes into the record. The result points into that string's own
	/// buffer and stays valid only while the record and its string are unchanged.
	/// </summary>
	internal unsafe static sbyte* GetStringFromA2(std.a2* record)
	{
		return GetCString((std.basic_string*)((byte*)record + 12));
	}

	/// <summary>
	/// Same 12-byte offset as GetStringFromA2, for a std.w record.
	/// </summary>
	internal unsafe static sbyte* GetStringFromW(std.w* record)
	{
		return GetCString((std.basic_string*)((byte*)record + 12));
	}

	/// <summary>
	/// Writes value into the first 4 bytes and returns the same pointer, so calls can be chained.
	/// </summary>
	internal unsafe static ATL.bg* SetValue(ATL.bg* target, int value)
	{
		*(int*)target = value;
		return target;
	}

	/// <summary>
	/// Deletes the critical section in place and always returns 0. The section must not be entered
	/// again afterwards.
	/// </summary>
	internal unsafe static int ReleaseCriticalSection(ATL.CComCriticalSection* section)
	{
		DeleteLock((CRITICAL_SECTION*)section);
		return 0;
	}

	/// <summary>
	/// Copies only the first int of source, through StoreValue. Any later bytes of target keep
	/// their old values.
	/// </summary>
	[SpecialName]
	internal unsafe static ATL.c* CopyFromC(ATL.c* target, ATL.c* source)
	{
		StoreValue((ATL.l*)target, *(int*)source);
		return target;
	}

	/// <summary>
	/// Same one-int copy as CopyFromC, written through the ATL.o overload.
	/// </summary>
	[SpecialName]
	internal unsafe static ATL.z* CopyFromZ(ATL.z* target, ATL.z* source)
	{
		StoreValue((ATL.o*)target, *(int*)source);
		return target;
	}

	/// <summary>
	/// Nulls the held pointer without releasing what it pointed at.
	/// </summary>
	internal unsafe static void ReleaseO(ATL.o* value)
	{
		ClearPointer((ATL.ag*)value);
	}

	/// <summary>
	/// Makes an independent copy of the source BSTR. A null source gives a null target with no
	/// error. A non-null source whose copy comes back null is raised through ThrowForHResult, so
	/// the caller never gets an empty copy without notice.
	/// </summary>
	[SpecialName]
	internal unsafe static ATL.CComBSTR* CopyFromCComBSTR(ATL.CComBSTR* target, ATL.CComBSTR* source)
	{
		*(ushort**)target = GetBufferOrNull(source);
		if (!IsEmpty(source) && IsEmpty(target))
		{
			ThrowForHResult(-2147024882);
		}
		return target;
	}

	/// <summary>
	/// Copies by byte length, not by characters, so embedded nulls and odd byte counts survive. For
	/// example, a 3-character BSTR measures 6 bytes, and all 6 are copied. The caller owns the
	/// returned BSTR.
	/// </summary>
	internal unsafe static ushort* GetBufferOrNull(ATL.CComBSTR* text)
	{
		if (IsEmpty(text))
		{
			return null;
		}
		ushort* buffer = *(ushort**)text;
		return AllocStringByteLen((sbyte*)buffer, StringByteLength(buffer));
	}

	/// <summary>
	/// Tests only the stored pointer, so a non-null BSTR of length zero counts as not empty.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsEmpty(ATL.CComBSTR* text)
	{
		return *(ushort**)text == null;
	}

	/// <summary>
	/// The type field is cleared first because VariantCopy releases whatever the target held.
	/// Without it, leftover bytes would be treated as a live value. InitCComVariant handles
	/// failures.
	/// </summary>
	[SpecialName]
	internal unsafe static ATL.CComVariant* CopyFromCComVariant(ATL.CComVariant* target, ATL.CComVariant* source)
	{
		*(short*)target = 0;
		InitCComVariant(target, (VARIANT*)source);
		return target;
	}

	/// <summary>
	/// Returns VariantCopy's HRESULT without throwing.
	/// </summary>
	internal unsafe static int TryInitCComVariant(ATL.CComVariant* target, VARIANT* source)
	{
		return CopyVariant((VARIANT*)target, source);
	}

	/// <summary>
	/// On a negative HRESULT, the type field is set to 10 and the HRESULT is written at byte 8
	/// before throwing. The target then holds the error code rather than a half-copied value. Zero
	/// and positive results return normally.
	/// </summary>
	internal unsafe static void InitCComVariant(ATL.CComVariant* target, VARIANT* source)
	{
		int result = TryInitCComVariant(target, source);
		if (result < 0)
		{
			*(short*)target = 10;
			*(int*)((byte*)target + 8) = result;
			ThrowForHResult(result);
		}
	}

	/// <summary>
	/// Hands over ownership: the pointer moves to target and source is left null, so only one
	/// holder keeps it.
	/// </summary>
	[SpecialName]
	internal unsafe static ATL.bo* CopyFromBo(ATL.bo* target, ATL.bo* source)
	{
		*(void**)target = null;
		StorePointer(target, TakePointer(source));
		return target;
	}

	internal unsafe static void StorePointer(ATL.bo* holder, void* value)
	{
		*(void**)holder = value;
	}

	/// <summary>
	/// Reads the holder, then nulls it, so a second TakePointer on the same holder returns null.
	/// </summary>
	internal unsafe static void* TakePointer(ATL.bo* holder)
	{
		void* result = *(void**)holder;
		*(void**)holder = null;
		return result;
	}

	internal unsafe static ATL.x* Identity(ATL.x* value)
	{
		return value;
	}

	/// <summary>
	/// Same hand-over as CopyFromBo, for a bq pointer: target receives it and source is left null.
	/// </summary>
	[SpecialName]
	internal unsafe static ATL.bs* CopyFromBs(ATL.bs* target, ATL.bs* source)
	{
		*(bq**)target = null;
		StoreBq(target, TakeBq(source));
		return target;
	}

	internal unsafe static bq* TakeBq(ATL.bs* holder)
	{
		bq* result = *(bq**)holder;
		*(bq**)holder = null;
		return result;
	}

	internal unsafe static void StoreBq(ATL.bs* holder, bq* value)
	{
		*(bq**)holder = value;
	}

	/// <summary>
	/// Each call builds and tears down its own job. An index outside the buffer returns -600 before
	/// any job exists; for example, index 2 fails with 2 entries. Otherwise the job is created, and
	/// the feature is checked out and, only if that succeeded, checked back in. ReleaseLicense runs
	/// on every path past the index check, including a failed NewJob, so no job outlives the call.
	/// </summary>
	internal unsafe static int AcquireLicense(LicenseHandle* license, int index)
	{
		int error = 0;
		sbyte* feature = GetEntryString(license, index);
		if (feature == null)
		{
			return -600;
		}
		error = d(license);
		if (error == 0)
		{
			error = CheckOutFeature(license, feature);
			if (error == 0)
			{
				error = CheckInFeature(license, feature);
			}
		}
		ReleaseLicense(license);
		return error;
	}

	internal unsafe static void ReleaseLicense(LicenseHandle* license)
	{
		// The job pointer sits in slot 7 and is set to null right after it is freed. This makes
		// a second call harmless: a failed CheckOutFeature has already released the job before
		// AcquireLicense calls this again.
		cs** job = (cs**)((byte*)license + 7 * sizeof(void*));
		if (*job != null)
		{
			FreeJob(*job);
			*job = null;
		}
	}

	/// <summary>
	/// Reads the job in slot 7, the host name in slot 6 (set by SetHostName) and the string
	/// in slot 5 (set by SetUserName). It writes into the block at slot 8. With no job it
	/// returns 0 without doing anything.
	/// </summary>
	internal unsafe static int CheckOutFeature(LicenseHandle* license, sbyte* feature)
	{
		int error = 0;
		cs* job = *(cs**)((byte*)license + 7 * sizeof(void*));
		if (job != null)
		{
			error = SetAttribute(job, 56, *(sbyte**)((byte*)license + 6 * sizeof(void*)));
			error = SetAttribute(job, 71, (sbyte*)0);
			if (error == 0)
			{
				error = SetAttribute(job, 64, (sbyte*)1);
				if (error == 0 && CheckOut(job, feature, *(sbyte**)((byte*)license + 5 * sizeof(void*)), 1, 0, (bz*)((byte*)license + 8 * sizeof(void*)), 16384) != 0)
				{
					// The error info must be read before ReleaseLicense frees the job it belongs
					// to. Because the job is freed here, AcquireLicense skips check-in and its
					// later ReleaseLicense finds a null slot.
					@as* info = GetErrorInfo(job);
					error = *(int*)info;
					ReleaseLicense(license);
				}
			}
		}
		return error;
	}

	/// <summary>
	/// Returns the feature to the job and always returns 0, so AcquireLicense cannot see a failed
	/// check-in. With no job it does nothing.
	/// </summary>
	internal unsafe static int CheckInFeature(LicenseHandle* license, sbyte* feature)
	{
		cs* job = *(cs**)((byte*)license + 7 * sizeof(void*));
		if (job != null)
		{
			ReturnFeature(job, feature, 0);
		}
		return 0;
	}

	/// <summary>
	/// The entry buffer starts one pointer into the handle. Its strings are destroyed and its
	/// storage freed, leaving it empty.
	/// </summary>
	internal unsafe static void ClearLicenseEntries(LicenseHandle* license)
	{
		ClearVector((std.FeatureBuffer*)((byte*)license + sizeof(void*)));
	}

	/// <summary>
	/// Allocates length + 1 bytes for the terminator; for example, "abc" takes 4 bytes. name must
	/// not be null. The copy replaces the pointer in slot 6.
	/// </summary>
	internal unsafe static void SetHostName(LicenseHandle* license, sbyte* name)
	{
		sbyte* copy;
		uint length = CStringLength(name);
		copy = (sbyte*)AllocateMemory(length + 1u);
		CopyCString(copy, name);
		*(sbyte**)((byte*)license + 6 * sizeof(void*)) = copy;
	}

	/// <summary>
	/// Same as SetHostName, but it stores the copy in slot 5.
	/// </summary>
	internal unsafe static void SetUserName(LicenseHandle* license, sbyte* name)
	{
		sbyte* copy;
		uint length = CStringLength(name);
		copy = (sbyte*)AllocateMemory(length + 1u);
		CopyCString(copy, name);
		*(sbyte**)((byte*)license + 5 * sizeof(void*)) = copy;
	}

	/// <summary>
	/// The index is checked as a signed int against CountEntries, so negative and too-large values
	/// both return null; with 3 entries, only 0 to 2 are valid. The result points into the entry's
	/// own string storage and must not be freed by the caller.
	/// </summary>
	internal unsafe static sbyte* GetEntryString(LicenseHandle* license, int index)
	{
		std.FeatureBuffer* entries = (std.FeatureBuffer*)((byte*)license + sizeof(void*));
		sbyte* result;
		if (index < 0 || index >= (int)CountEntries(entries))
		{
			result = null;
		}
		else
		{
			result = GetCString(ElementAt(entries, (uint)index));
		}
		return result;
	}

	/// <summary>
	/// Stores source as the held pointer and returns value for chaining.
	/// </summary>
	internal unsafe static ATL.o* InitO(ATL.o* value, ai* source)
	{
		StorePointer((ATL.ag*)value, source);
		return value;
	}

	/// <summary>
	/// Frees all entries and storage. Reserve can set up the buffer again afterwards.
	/// </summary>
	internal unsafe static void ClearVector(std.FeatureBuffer* buffer)
	{
		ReleaseBuffer(buffer);
	}

	/// <summary>
	/// The storage start is in slot 1 and the end of the last constructed entry in slot 2. A null
	/// start means no storage, and the result is 0.
	/// </summary>
	internal unsafe static uint CountEntries(std.FeatureBuffer* buffer)
	{
		int result;
		byte* first = *(byte**)((byte*)buffer + sizeof(void*));
		if (first == null)
		{
			result = 0;
		}
		else
		{
			// Example: with the start at 1000 and the constructed end at 1084, 84 / 28 gives 3
			// entries.
			result = (int)(*(byte**)((byte*)buffer + 2 * sizeof(void*)) - first) / EntrySize;
		}
		return (uint)result;
	}

	/// <summary>
	/// An index at or past CountEntries aborts the process through ReportInvalidParameter. A valid
	/// index gives start + index * 28, so index 2 lies 56 bytes in.
	/// </summary>
	internal unsafe static std.basic_string* ElementAt(std.FeatureBuffer* buffer, uint index)
	{
		if (index >= CountEntries(buffer))
		{
			ReportInvalidParameter();
		}
		return (std.basic_string*)(*(byte**)((byte*)buffer + sizeof(void*)) + (int)(index * (uint)EntrySize));
	}

	/// <summary>
	/// Measures up to the storage end in slot 3, so this gives the reserved capacity rather than
	/// the number of constructed entries.
	/// </summary>
	internal unsafe static uint CountUsedSlots(std.FeatureBuffer* buffer)
	{
		int result;
		byte* first = *(byte**)((byte*)buffer + sizeof(void*));
		if (first == null)
		{
			result = 0;
		}
		else
		{
			result = (int)(*(byte**)((byte*)buffer + 3 * sizeof(void*)) - first) / EntrySize;
		}
		return (uint)result;
	}

	/// <summary>
	/// Builds an iterator at the first entry. For a buffer with no storage the start is null; it
	/// still passes InitIterator's range check because it equals the end.
	/// </summary>
	internal unsafe static std.iterator* CopyBeginTo(std.FeatureBuffer* buffer, std.iterator* iterator)
	{
		InitIterator(iterator, *(std.basic_string**)((byte*)buffer + sizeof(void*)), buffer);
		return iterator;
	}

	/// <summary>
	/// Builds an iterator one past the last constructed entry, not at the storage end.
	/// </summary>
	internal unsafe static std.iterator* CopyEndTo(std.FeatureBuffer* buffer, std.iterator* iterator)
	{
		InitIterator(iterator, *(std.basic_string**)((byte*)buffer + 2 * sizeof(void*)), buffer);
		return iterator;
	}

	/// <summary>
	/// Sets up storage for count entries with none constructed yet. Start and end point to the new
	/// block and the storage end to start + count * 28, so count 4 gives a 112-byte block. The
	/// three pointers are overwritten first without releasing anything, so the buffer must own no
	/// storage. Count 0 leaves them null and returns false. A count over GetMaxCount throws through
	/// ThrowTooLong.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Reserve(std.FeatureBuffer* buffer, uint count)
	{
		*(byte**)((byte*)buffer + sizeof(void*)) = null;
		*(byte**)((byte*)buffer + 2 * sizeof(void*)) = null;
		*(byte**)((byte*)buffer + 3 * sizeof(void*)) = null;
		bool result;
		if (count == 0u)
		{
			result = false;
		}
		else
		{
			if (GetMaxCount(buffer) < count)
			{
				ThrowTooLong();
			}
			else
			{
				byte* first = (byte*)AllocateElements((std.allocator*)buffer, count);
				*(byte**)((byte*)buffer + sizeof(void*)) = first;
				*(byte**)((byte*)buffer + 2 * sizeof(void*)) = first;
				*(byte**)((byte*)buffer + 3 * sizeof(void*)) = first + (int)count * EntrySize;
			}
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Destroys the constructed entries, then frees the block; the capacity passed to ReleaseAt
	/// comes from the storage end. All three pointers end null. A buffer with a null start only has
	/// its pointers cleared, so a second call does no harm.
	/// </summary>
	internal unsafe static void ReleaseBuffer(std.FeatureBuffer* buffer)
	{
		std.basic_string* first = *(std.basic_string**)((byte*)buffer + sizeof(void*));
		if (first != null)
		{
			DestroyRange(buffer, first, *(std.basic_string**)((byte*)buffer + 2 * sizeof(void*)));
			ReleaseAt((std.allocator*)buffer, first, (uint)((int)(*(byte**)((byte*)buffer + 3 * sizeof(void*)) - (byte*)first) / EntrySize));
		}
		*(byte**)((byte*)buffer + sizeof(void*)) = null;
		*(byte**)((byte*)buffer + 2 * sizeof(void*)) = null;
		*(byte**)((byte*)buffer + 3 * sizeof(void*)) = null;
	}

	/// <summary>
	/// Copy-constructs count copies of value at destination and returns the first position past
	/// them, for example destination + 84 for count 3. value is copied, not moved, and destination
	/// must be unconstructed memory.
	/// </summary>
	internal unsafe static std.basic_string* MoveElements(std.FeatureBuffer* buffer, std.basic_string* destination, uint count, std.basic_string* value)
	{
		ConstructCopies(destination, count, value, (std.allocator*)buffer);
		return (std.basic_string*)((byte*)destination + (int)(count * (uint)EntrySize));
	}

	/// <summary>
	/// CopyAllocator copies nothing, so the allocator carries no state; this only returns target.
	/// </summary>
	internal unsafe static std.aj* InitAjFrom(std.aj* target, std.allocator* source)
	{
		CopyAllocator((std.allocator*)target, source);
		return target;
	}

	internal unsafe static std.allocator* PassThroughAllocator(std.allocator* value)
	{
		return value;
	}

	[SpecialName]
	internal unsafe static std.allocator* CopyAllocator(std.allocator* target, std.allocator* source)
	{
		return target;
	}

	/// <summary>
	/// The limit comes from GetDefaultCapacity and does not depend on the buffer.
	/// </summary>
	internal unsafe static uint GetMaxCount(std.FeatureBuffer* buffer)
	{
		return GetDefaultCapacity((std.allocator*)buffer);
	}

	/// <summary>
	/// RelocateForward destroys each entry in [first, last) in place. The storage itself is freed
	/// separately by ReleaseAt.
	/// </summary>
	internal unsafe static void DestroyRange(std.FeatureBuffer* buffer, std.basic_string* first, std.basic_string* last)
	{
		RelocateForward(first, last, (std.allocator*)buffer, default(std.a7));
	}

	/// <summary>
	/// count is ignored. The whole block goes back to libc free, matching the malloc in
	/// AllocateElements.
	/// </summary>
	internal unsafe static void ReleaseAt(std.allocator* allocator, std.basic_string* pointer, uint count)
	{
		FreeMemory(pointer);
	}

	/// <summary>
	/// Asks malloc for count * 28 bytes, for example 112 bytes for 4 entries. The memory is raw, so
	/// entries must be constructed before use. GetMaxCount keeps the product within 32 bits.
	/// </summary>
	internal unsafe static std.basic_string* AllocateElements(std.allocator* allocator, uint count)
	{
		return (std.basic_string*)AllocateBlock(count * (uint)EntrySize);
	}

	/// <summary>
	/// Fills the iterator through the const_iterator overload, which checks that position lies in
	/// the container.
	/// </summary>
	internal unsafe static std.iterator* InitIterator(std.iterator* iterator, std.basic_string* position, std.FeatureBuffer* container)
	{
		InitIterator((std.const_iterator*)iterator, position, container);
		return iterator;
	}

	/// <summary>
	/// Gives iterator minus other in entries, so the result is positive when iterator is further
	/// on.
	/// </summary>
	internal unsafe static int CountBetween(std.iterator* iterator, std.const_iterator* other)
	{
		return DistanceBetween((std.const_iterator*)iterator, other);
	}

	/// <summary>
	/// Aborts through IsEqual if the two iterators belong to different containers.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsNotEqual(std.const_iterator* left, std.const_iterator* right)
	{
		return !IsEqual(left, right);
	}

	/// <summary>
	/// 153391689 times 28 is 4294967292, so any count up to this keeps the byte size within a
	/// 32-bit unsigned value.
	/// </summary>
	internal unsafe static uint GetDefaultCapacity(std.allocator* allocator)
	{
		return 153391689u;
	}

	/// <summary>
	/// Moves the iterator in place and returns it. The const overload runs the range check again at
	/// the new position.
	/// </summary>
	internal unsafe static std.iterator* Advance(std.iterator* iterator, int offset)
	{
		Advance((std.const_iterator*)iterator, offset);
		return iterator;
	}

	/// <summary>
	/// position may run from the start to the constructed end inclusive. One past the last entry is
	/// allowed so end iterators work. A null container or a position outside that range aborts the
	/// process. Slot 0 holds the container and slot 1 the position.
	/// </summary>
	internal unsafe static std.const_iterator* InitIterator(std.const_iterator* iterator, std.basic_string* position, std.FeatureBuffer* container)
	{
		ResetIteratorBase((std.iterator_base*)iterator);
		if (container == null || *(std.basic_string**)((byte*)container + sizeof(void*)) > position || position > *(std.basic_string**)((byte*)container + 2 * sizeof(void*)))
		{
			ReportInvalidParameter();
		}
		*(std.FeatureBuffer**)iterator = container;
		*(std.basic_string**)((byte*)iterator + sizeof(void*)) = position;
		return iterator;
	}

	/// <summary>
	/// Both iterators must name the same non-null container, or the process aborts. The result is
	/// (left - right) / 28, so a left at start + 56 and a right at start give 2.
	/// </summary>
	internal unsafe static int DistanceBetween(std.const_iterator* left, std.const_iterator* right)
	{
		std.FeatureBuffer* container = *(std.FeatureBuffer**)left;
		if (container == null || container != *(std.FeatureBuffer**)right)
		{
			ReportInvalidParameter();
		}
		return (int)(*(byte**)((byte*)left + sizeof(void*)) - *(byte**)((byte*)right + sizeof(void*))) / EntrySize;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsEqual(std.const_iterator* left, std.const_iterator* right)
	{
		std.FeatureBuffer* container = *(std.FeatureBuffer**)left;
		if (container == null || container != *(std.FeatureBuffer**)right)
		{
			ReportInvalidParameter();
		}
		return *(std.basic_string**)((byte*)left + sizeof(void*)) == *(std.basic_string**)((byte*)right + sizeof(void*));
	}

	/// <summary>
	/// Clears only the first 4 bytes, through ZeroInit.
	/// </summary>
	internal unsafe static std.iterator_base* ResetIteratorBase(std.iterator_base* value)
	{
		ZeroInit((std.ag*)value);
		return value;
	}

	/// <summary>
	/// Copies rather than moves: CopyConstructRange leaves the source entries intact and returns
	/// one past the last entry written.
	/// </summary>
	internal unsafe static std.basic_string* MoveRangeTo(std.FeatureBuffer* buffer, std.basic_string* first, std.basic_string* last, std.basic_string* destination)
	{
		return CopyConstructRange(first, last, destination, (std.allocator*)buffer);
	}

	/// <summary>
	/// Loads the pointer through LoadPointer; the tag argument is unused.
	/// </summary>
	internal unsafe static std.basic_string* GetFirstElement(std.basic_string** pointer)
	{
		return LoadPointer(pointer, default(std.o));
	}

	/// <summary>
	/// Returns result unchanged and ignores both pointers.
	/// </summary>
	internal unsafe static std.ar* ReturnAr(std.ar* result, std.basic_string** first, std.basic_string** second)
	{
		return result;
	}

	/// <summary>
	/// Always returns a default std.a7, whatever the pointers.
	/// </summary>
	internal unsafe static std.a7 PickA7(std.basic_string** first, std.basic_string** second)
	{
		return default(std.a7);
	}

	/// <summary>
	/// Calls DestroyElement on each 28-byte entry from first up to last. last itself is not
	/// touched, and first == last does nothing.
	/// </summary>
	internal unsafe static void RelocateForward(std.basic_string* first, std.basic_string* last, std.allocator* allocator, std.a7 tag)
	{
		while (first != last)
		{
			DestroyElement(allocator, first);
			first = (std.basic_string*)((byte*)first + EntrySize);
		}
	}

	/// <summary>
	/// Assigns value into each entry of [first, last). The entries must already be constructed,
	/// since AssignString works on live strings.
	/// </summary>
	internal unsafe static void RelocateElements(std.basic_string* first, std.basic_string* last, std.basic_string* value)
	{
		while (first != last)
		{
			AssignString(first, value);
			first = (std.basic_string*)((byte*)first + EntrySize);
		}
	}

	/// <summary>
	/// Returns a default std.be; the pointer is unused.
	/// </summary>
	internal unsafe static std.be GetBe(std.basic_string** pointer)
	{
		return default(std.be);
	}

	/// <summary>
	/// Copy-constructs into destination, which must be raw, unconstructed memory. The allocator is
	/// unused.
	/// </summary>
	internal unsafe static void CopyElement(std.allocator* allocator, std.basic_string* destination, std.basic_string* source)
	{
		CopyConstructString(destination, source);
	}

	/// <summary>
	/// The allocator is unused, and the entry's memory stays allocated.
	/// </summary>
	internal unsafe static void DestroyElement(std.allocator* allocator, std.basic_string* value)
	{
		DestroyEntry(value);
	}

	internal unsafe static std.basic_string* LoadPointer(std.basic_string** pointer, std.o tag)
	{
		return *pointer;
	}

	/// <summary>
	/// Assigns entry by entry from the front and returns one past the last entry assigned. The tag
	/// arguments are unused.
	/// </summary>
	internal unsafe static std.basic_string* RelocateRangeForward(std.basic_string* first, std.basic_string* last, std.basic_string* destination, std.bb category, std.a7 tag, std.z kind)
	{
		while (first != last)
		{
			AssignString(destination, first);
			destination = (std.basic_string*)((byte*)destination + EntrySize);
			first = (std.basic_string*)((byte*)first + EntrySize);
		}
		return destination;
	}

	/// <summary>
	/// Walks both ranges from the back; destination starts one past the end of the target range,
	/// and its new start is returned. Working from the back fills a destination that lies after an
	/// overlapping source before those source entries are reached. The tag arguments are unused.
	/// </summary>
	internal unsafe static std.basic_string* RelocateRangeBackward(std.basic_string* first, std.basic_string* last, std.basic_string* destination, std.bb category, std.be tag, std.z kind)
	{
		while (first != last)
		{
			last = (std.basic_string*)((byte*)last - EntrySize);
			destination = (std.basic_string*)((byte*)destination - EntrySize);
			MoveElement(destination, last);
		}
		return destination;
	}

	/// <summary>
	/// Passing 0 destroys the string but keeps its memory, which belongs to the buffer's block.
	/// </summary>
	internal unsafe static void DestroyEntry(std.basic_string* value)
	{
		ReleaseEntry(value, 0u);
	}

	/// <summary>
	/// Bit 1 of flags also frees the entry's memory. DestroyEntry passes 0, so only the string
	/// contents are destroyed.
	/// </summary>
	internal unsafe static void* ReleaseEntry(std.basic_string* value, uint flags)
	{
		DestroyString(value);
		if ((flags & 1u) != 0u)
		{
			FreeMemory(value);
		}
		return value;
	}

	/// <summary>
	/// Hands both strings to TransferString; both must be constructed.
	/// </summary>
	internal unsafe static void MoveElement(std.basic_string* destination, std.basic_string* source)
	{
		TransferString(destination, source);
	}

	/// <summary>
	/// Pointers are narrowed to int, which relies on 4-byte pointers.
	/// </summary>
	internal unsafe static void* CompareExchangeSlot(void** slot, void* value, void* comparand)
	{
		return (void*)CompareExchangeValue((int*)slot, (int)value, (int)comparand);
	}

	/// <summary>
	/// Returns the slot's earlier value. Like CompareExchangeSlot, it narrows the pointers to 32
	/// bits.
	/// </summary>
	internal unsafe static void* StoreSlot(void** slot, void* value)
	{
		return (void*)ExchangeValue((int*)slot, (int)value);
	}

	/// <summary>
	/// Ignores its arguments and always returns 1.
	/// </summary>
	internal unsafe static int InitBs(bs* holder, uint size, void* pointer)
	{
		return 1;
	}

	/// <summary>
	/// False while startupState keeps its initial value, uint.MaxValue.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsNotMaxState()
	{
		return startupState != uint.MaxValue;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsStateOne()
	{
		return startupState == 1u;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsStateZero()
	{
		return startupState == 0u;
	}

	/// <summary>
	/// jq starts at uint.MaxValue, where this is false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsJqSet()
	{
		return jq != uint.MaxValue;
	}

	/// <summary>
	/// True when startupState is uint.MaxValue, when jq is set, or when startupState is neither 0 nor 1.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsIdleState()
	{
		if (startupState == uint.MaxValue)
		{
			return true;
		}
		if (jq != uint.MaxValue)
		{
			return true;
		}
		return startupState != 1u && startupState != 0u;
	}

	/// <summary>
	/// context is unused and the result is always 0. The value kept alive is a boxed int.MaxValue,
	/// not context.
	/// </summary>
	internal unsafe static int KeepAliveAndReturnZero(void* context)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// al and ak both return false, so this is false whatever i0, i2 and jw hold.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ShouldRetry()
	{
		return al() && !i0 || ak() && !i2 && jw == default(ac);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsFlagOne()
	{
		return i1;
	}

	/// <summary>
	/// This and the Reset methods below each return one static to its default. With unloadArmed at
	/// 0, OnUnloadEvent ignores unload events.
	/// </summary>
	internal static void ResetUnloadArmed()
	{
		unloadArmed = 0;
	}

	/// <summary>
	/// With shutdownGuard back at 0, the next armed OnUnloadEvent may run the exit tables again.
	/// </summary>
	internal static void ResetShutdownGuard()
	{
		shutdownGuard = 0;
	}

	internal static void ResetIsRegistered()
	{
		isRegistered = false;
	}

	internal static void ResetRecordC()
	{
		recordC = default(kb.a.kr);
	}

	internal static void ResetRecordB()
	{
		recordB = default(kb.a.kr);
	}

	internal static void ResetRecordD()
	{
		recordD = default(kb.a.kr);
	}

	internal static void ResetRecordA()
	{
		recordA = default(kb.a.kr);
	}

	/// <summary>
	/// The message is stored first, so that if the next step throws, the failure report names this
	/// stage. support's handle must already exist from AllocHandleFor.
	/// </summary>
	internal unsafe static void OnInitFailed(kb.e* support)
	{
		SetHandleTarget((gcroot*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		InitializeDefaultDomain();
	}

	/// <summary>
	/// Same message-then-act order as OnInitFailed. OnUnloadEvent is what the registered handler
	/// runs.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void RegisterUnloadEvents(kb.e* support)
	{
		SetHandleTarget((gcroot*)support, "The C++ module failed to load during registration for the unload events.\n");
		RegisterUnloadHandler(new EventHandler(OnUnloadEvent));
	}

	/// <summary>
	/// Runs only table A. Table B is left for whoever brings initializationCount to zero.
	/// </summary>
	internal static void ShutdownAll()
	{
		RunTableA();
	}

	/// <summary>
	/// Steps run in a fixed order: o, then clearing i0, then a one-time native uninitialize with jw
	/// reset, then clearing i2. Always returns 0; context is unused.
	/// </summary>
	internal unsafe static int OnDomainUnload(void* context)
	{
		o();
		i0 = false;
		if (nativeInitialized)
		{
			// Guarded by nativeInitialized, so UninitializeNative runs once per initialization even if this
			// handler is reached again.
			UninitializeNative();
			jw = default(ac);
			nativeInitialized = false;
		}
		i2 = false;
		return 0;
	}

	/// <summary>
	/// Needs both a nonzero unloadArmed and a first-time exchange of shutdownGuard, so repeated
	/// unload events run the tables at most once until the guard is reset.
	/// </summary>
	[PrePrepareMethod]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void OnUnloadEvent(object sender, EventArgs args)
	{
		if (unloadArmed != 0 && Interlocked.Exchange(ref shutdownGuard, 1) == 0)
		{
			// Only the caller that brings initializationCount to zero calls RunTableB. Earlier callers run RunTableA alone.
			bool flag = Interlocked.Decrement(ref initializationCount) == 0;
			RunTableA();
			if (flag)
			{
				RunTableB();
			}
		}
	}

	/// <summary>
	/// Undoes one count from InitializeGuarded. An exception from the exit functions is caught and
	/// passed to ReportNestedFailure with the original exception, so it does not replace the
	/// failure being reported.
	/// </summary>
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void SafeShutdown(kb.e* support, Exception exception)
	{
		try
		{
			bool flag = Interlocked.Decrement(ref initializationCount) == 0;
			ShutdownAll();
			if (flag)
			{
				RunTableB();
			}
		}
		catch (Exception ex)
		{
			ReportNestedFailure(exception, ex);
		}
	}

	/// <summary>
	/// Stores the generic failure message, counts the initialization, then runs InitializeModule.
	/// On any exception it shuts down what the count covers and reports the stored message with the
	/// exception. support must already hold a handle from AllocHandleFor.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal unsafe static void InitializeGuarded(kb.e* support)
	{
		bool flag = false;
		// The increment is inside a finally block of a constrained region, so it cannot be cut off
		// between the increment and setting flag. flag is true exactly when initializationCount was raised, so
		// SafeShutdown undoes only a real increment.
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetHandleTarget((gcroot*)support, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref initializationCount);
				flag = true;
			}
			InitializeModule(support);
		}
		catch (Exception ex)
		{
			if (flag)
			{
				SafeShutdown(support, ex);
			}
			// GetHandleTarget reads the latest stored message, which is this method's unless
			// InitializeModule replaced it.
			ReportLoadFailure(GetHandleTarget((gcroot*)support), ex);
		}
	}

	/// <summary>
	/// Gives support a new GC handle; pair it with FreeHandleFor once the messages are no longer
	/// needed.
	/// </summary>
	internal unsafe static kb.e* AllocHandleFor(kb.e* support)
	{
		AllocGCHandle((gcroot*)support);
		return support;
	}

	internal unsafe static void FreeHandleFor(kb.e* support)
	{
		FreeGCHandle((gcroot*)support);
	}

	/// <summary>
	/// The handle starts with a null target, which SetHandleTarget fills later. Only the handle
	/// value goes into the native holder, so the target is reached only through it.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static gcroot* AllocGCHandle(gcroot* holder)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(void**)holder = intPtr.ToPointer();
		return holder;
	}

	/// <summary>
	/// Frees the handle and nulls the holder. Call it once per AllocGCHandle, since a null holder
	/// cannot be turned back into a handle.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void FreeGCHandle(gcroot* holder)
	{
		IntPtr intPtr = new IntPtr(*(void**)holder);
		GCHandle gcHandle = (GCHandle)intPtr;
		gcHandle.Free();
		*(void**)holder = null;
	}

	/// <summary>
	/// The holder must contain a live handle; converting a zero value to a GCHandle throws
	/// InvalidOperationException.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static gcroot* SetHandleTarget(gcroot* holder, string message)
	{
		IntPtr intPtr = new IntPtr(*(void**)holder);
		GCHandle gcHandle = (GCHandle)intPtr;
		gcHandle.Target = message;
		return holder;
	}

	/// <summary>
	/// The cast expects the target to be a string or null, as SetHandleTarget stores.
	/// </summary>
	internal unsafe static string GetHandleTarget(gcroot* holder)
	{
		IntPtr intPtr = new IntPtr(*(void**)holder);
		GCHandle gcHandle = (GCHandle)intPtr;
		return (string)gcHandle.Target;
	}

	/// <summary>
	/// Adds s to table A. If table A is not set up or already holds tableASize functions, the call
	/// is dropped without notice.
	/// </summary>
	internal static unsafe void RegisterCallback()
	{
		AddToTableA((delegate*<void>)(&s));
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool EnsureLoaded()
	{
		// CreateManagedObject runs only when HasManagedObject is false. HasManagedObject is then
		// asked again, so the result shows the state after CreateManagedObject.
		if (!HasManagedObject())
		{
			CreateManagedObject();
		}
		return HasManagedObject();
	}

	/// <summary>
	/// Returns 1 only when EnsureLoaded succeeds. Otherwise table A stays unallocated, and
	/// AddToTableA drops every function because start and end are both null.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static int InitTableA()
	{
		bool flag = true;
		int result = 0;
		if (EnsureLoaded() == flag)
		{
			// 128 bytes hold 32 four-byte function pointers, which matches tableASize.
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			tableAPointer = (delegate*<void>*)intPtr.ToPointer();
			tableAEnd = tableAPointer;
			tableASize = 32u;
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Unlike InitTableA, this returns 1 even when EnsureLoaded fails and the table is not
	/// allocated.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static int InitTableB()
	{
		bool flag = true;
		if (EnsureLoaded() == flag)
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			tableBPointer = (delegate*<void>*)intPtr.ToPointer();
			tableBEnd = tableBPointer;
			tableBSize = 32u;
		}
		return 1;
	}

	/// <summary>
	/// Clears the holder, then stores a new handle to value. Any handle it held before is
	/// overwritten, not freed.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void SetManagedObject(kb.c* holder, object value)
	{
		*(void**)holder = null;
		AllocGCHandle(holder, value);
	}

	/// <summary>
	/// Reads only the low 32 bits of the holder as the handle value. 0 gives null; anything else
	/// gives a boxed GCHandle.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static ValueType GetManagedObject(kb.c* holder)
	{
		uint handle = *(uint*)holder;
		if (handle != 0u)
		{
			IntPtr intPtr = new IntPtr(handle);
			return GCHandle.FromIntPtr(intPtr);
		}
		return null;
	}

	/// <summary>
	/// The module of type kb.b is the scope in which method tokens are resolved.
	/// </summary>
	[DebuggerStepThrough]
	internal static ModuleHandle GetModuleHandle()
	{
		return typeof(kb.b).Module.ModuleHandle;
	}

	/// <summary>
	/// The incoming pointer value is treated as a metadata token of this module. Its runtime method
	/// handle then yields the native entry point.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveFunctionPointer(delegate*<void*> method)
	{
		ModuleHandle moduleHandle = GetModuleHandle();
		RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)(void*)method);
		IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}

	/// <summary>
	/// Creates the job in slot 7 with the vendor-code block in slot 8; 0 on success.
	/// </summary>
	internal unsafe static int d(LicenseHandle* license)
	{
		return NewJob((bz*)((byte*)license + 8 * sizeof(void*)), (cs**)((byte*)license + 7 * sizeof(void*)));
	}

	/// <summary>
	/// Copy-constructs the entries of [first, last) at destination and returns one past the last
	/// entry written.
	/// </summary>
	internal unsafe static std.basic_string* CopyConstructRange(std.basic_string* first, std.basic_string* last, std.basic_string* destination, std.allocator* allocator)
	{
		while (first != last)
		{
			CopyElement(allocator, destination, first);
			destination = (std.basic_string*)((byte*)destination + EntrySize);
			first = (std.basic_string*)((byte*)first + EntrySize);
		}
		return destination;
	}

	/// <summary>
	/// Copy-constructs count copies of value from destination on.
	/// </summary>
	internal unsafe static void ConstructCopies(std.basic_string* destination, uint count, std.basic_string* value, std.allocator* allocator)
	{
		// Entry i goes at destination + i * 28; count 0 writes nothing.
		for (uint i = 0u; i < count; i++)
		{
			CopyElement(allocator, (std.basic_string*)((byte*)destination + (int)(i * (uint)EntrySize)), value);
		}
	}

	/// <summary>
	/// Moves the iterator by offset entries; leaving its container is reported as InitIterator does.
	/// </summary>
	internal unsafe static void Advance(std.const_iterator* iterator, int offset)
	{
		InitIterator(iterator, *(std.basic_string**)((byte*)iterator + sizeof(void*)) + offset, *(std.FeatureBuffer**)iterator);
	}

	/// <summary>
	/// The buffer cannot hold more than GetMaxCount entries.
	/// </summary>
	internal static void ThrowTooLong()
	{
		throw new InvalidOperationException("vector<T> too long");
	}

	/// <summary>
	/// Writes value into the first 4 bytes of the target.
	/// </summary>
	internal unsafe static void StoreValue(ATL.l* target, int value)
	{
		*(int*)target = value;
	}

	internal unsafe static void StoreValue(ATL.o* target, int value)
	{
		*(int*)target = value;
	}

	internal unsafe static void StorePointer(ATL.ag* target, ai* value)
	{
		*(ai**)target = value;
	}

	internal unsafe static void ClearPointer(ATL.ag* target)
	{
		*(void**)target = null;
	}

	/// <summary>
	/// Throws the exception that a failing HRESULT stands for.
	/// </summary>
	internal static void ThrowForHResult(int hr)
	{
		// Zero and positive codes return without throwing.
		Marshal.ThrowExceptionForHR(hr);
	}

	// The module's start-up state. Nothing starts this code.
	internal static uint startupState = uint.MaxValue;
	internal static uint jq = uint.MaxValue;
	internal static bool i0;
	internal static bool i1;
	internal static bool i2;
	/// <summary>
	/// OnDomainUnload calls UninitializeNative only while this is true, then clears it.
	/// </summary>
	internal static bool nativeInitialized;
	/// <summary>
	/// Number of open initializations. InitializeGuarded raises it, SafeShutdown and OnUnloadEvent
	/// lower it, and whoever brings it to 0 runs table B.
	/// </summary>
	internal static int initializationCount;
	internal static ac jw;
	/// <summary>
	/// Capacity of table A in entries, set to 32 by InitTableA. AddToTableA refuses entries beyond
	/// it.
	/// </summary>
	internal static uint tableASize;
	/// <summary>
	/// One past the last function added to table A; RunTableA walks it back to tableAPointer.
	/// </summary>
	internal static unsafe delegate*<void>* tableAEnd;
	internal static unsafe delegate*<void>* tableAPointer;

	/// <summary>
	/// fixed takes the static's address. The handle is only tested for null, never dereferenced.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasManagedObject()
	{
		fixed (kb.c* holder = &managedHandle)
		{
			return *(void**)holder != null;
		}
	}

	/// <summary>
	/// The handle stored in managedHandle keeps the new object alive until that handle is freed.
	/// </summary>
	internal unsafe static void CreateManagedObject()
	{
		fixed (kb.c* holder = &managedHandle)
		{
			SetManagedObject(holder, new object());
		}
	}

	/// <summary>
	/// Stores the handle's IntPtr value in the holder. The handle must later be freed for value to
	/// be collected.
	/// </summary>
	internal unsafe static void AllocGCHandle(kb.c* holder, object value)
	{
		*(IntPtr*)holder = GCHandle.ToIntPtr(GCHandle.Alloc(value));
	}

	/// <summary>
	/// Appends a function to exit table A, which holds tableASize of them.
	/// </summary>
	internal unsafe static void AddToTableA(delegate*<void> function)
	{
		// A full table drops the function without error; with tableASize 32, the 33rd call is
		// ignored.
		if (tableAEnd < tableAPointer + tableASize)
		{
			*tableAEnd++ = function;
		}
	}

	/// <summary>
	/// Runs exit table A, last added first.
	/// </summary>
	internal unsafe static void RunTableA()
	{
		// tableAEnd moves down before each call, so each function runs once. If one throws, it is
		// already removed and the rest wait for the next call.
		while (tableAEnd > tableAPointer)
		{
			(*--tableAEnd)();
		}
	}

	/// <summary>
	/// Runs exit table B, last added first.
	/// </summary>
	internal unsafe static void RunTableB()
	{
		// Same order and one-time removal as RunTableA.
		while (tableBEnd > tableBPointer)
		{
			(*--tableBEnd)();
		}
	}

	// Start-up steps that have nothing to do here.
	internal static void o()
	{
	}

	internal static void InitializeDefaultDomain()
	{
	}

	internal static void s()
	{
	}

	internal unsafe static void InitializeModule(kb.e* support)
	{
	}

	/// <summary>
	/// al and ak always return false, which makes ShouldRetry false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool al()
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ak()
	{
		return false;
	}
}
