/*
 * Handles two jobs: loading and unloading the managed module, and driving six axes through fixed
 * offsets in the Engine and MainPlanner memory blocks. Load goes through
 * InitializeLanguageSupport, which raises userCount and runs the initializers while a
 * GCHandle-backed message slot records which phase is running, so a failure can be reported with
 * that phase's text. DomainUnload and CleanupLanguageSupport lower userCount and tear down after
 * the last user, while a reference-counted monitor lock guards the exit lists. The axis routines
 * (jog off, purge, home, coordinate load) read and write per-axis records 96 bytes apart, take
 * write_mutex around shared writes and use ETHBusy so one ETH call never starts inside another.
 * Pin checks and conversion tables accept or map port/pin pairs per MBNUM value (10, 4 or anything
 * else), and CodeKi decodes and checksums incoming packets with the GetCode key stream.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using TELVATIX;

internal partial class Module1
{

	/// <summary>
	/// Starts at 0; the first DomainUnload call swaps it to 1 with Interlocked.Exchange, so the
	/// unload body runs at most once until ResetDomainUnloadStarted writes 0 back.
	/// </summary>
	[FixedAddressValueType]
	internal static int domainUnloadStarted;

	/// <summary>
	/// This and the other Progress.State fields record how far each load phase got; each has a
	/// Reset method below that returns it to default(State).
	/// </summary>
	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress.State vtableState;

	[FixedAddressValueType]
	internal static bool moduleInitialized;

	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress.State nativeState;

	/// <summary>
	/// DomainUnload does nothing while this is 0, so the unload path only runs once something has
	/// set it; ResetUnloadHandlerRegistered clears it again.
	/// </summary>
	[FixedAddressValueType]
	internal static int unloadHandlerRegistered;

	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress.State processState;

	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress.State appDomainState;

	/// <summary>
	/// Capacity of the app-domain exit list in entries. _initatexit_app_domain sets it to 32 for a
	/// 128-byte buffer, which is 4 bytes per entry, matching the 32-bit pointer casts used
	/// throughout this class.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	/// <summary>
	/// Begin and end of the app-domain exit list. Both are set to the same encoded pointer, so the
	/// list starts empty, and they must be decoded with _decode_pointer before use.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_app_domain;

	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Raw GCHandle value for the lock object; GetLock turns it back into a handle and treats null
	/// as no lock. AddLockReference resets it to null before creating a new lock object.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* lockHandle;

	/// <summary>
	/// Count of AddLockReference calls not yet matched by RemoveLockReference; the lock object is
	/// freed when it falls back to 0, so calls must stay paired.
	/// </summary>
	[FixedAddressValueType]
	internal static int lockRefCount;

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* _getFiberPtrId();

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_amsg_exit", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern void _amsg_exit(int p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern void __security_init_cookie();

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ThrowModuleLoadException", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern void ThrowModuleLoadException(string p0, Exception p1);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ThrowModuleLoadException", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern void ThrowModuleLoadException(string p0);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "RaiseModuleLoadError", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern void RaiseModuleLoadError();

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ThrowModuleUnloadException", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern void ThrowModuleUnloadException(Exception p0, Exception p1);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "RegisterModuleUninitializer", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern void RegisterModuleUninitializer(EventHandler p0);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_cexit", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern void _cexit();

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "terminate", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern void terminate();

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "DestroyString", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void DestroyString(std.basic_string* p0);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "GetStringBuffer", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern sbyte* GetStringBuffer(std.basic_string* p0);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "new", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* @new(uint p0);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "delete", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void delete(void* p0);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "DeleteArray", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void DeleteArray(void* p0);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_encode_pointer", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* _encode_pointer(void* p0);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_decode_pointer", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* _decode_pointer(void* p0);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_encoded_null", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* _encoded_null();

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__FrameUnwindFilter", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "CreateString", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.basic_string* CreateString(std.basic_string* p0);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "AssignString", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.basic_string* AssignString(std.basic_string* p0, std.basic_string* p1);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "AssignString", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.basic_string* AssignString(std.basic_string* p0, sbyte* p1);

	[DllImport("shell32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "ShellExecuteA", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern HINSTANCE__* ShellExecuteA(HWND__* p0, sbyte* p1, sbyte* p2, sbyte* p3, sbyte* p4, int p5);

	[DllImport("advapi32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "RegCloseKey", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int RegCloseKey(HKEY__* p0);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "rename", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int rename(sbyte* p0, sbyte* p1);

	[DllImport("urlmon.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "URLDownloadToFileA", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int URLDownloadToFileA(IUnknown* p0, sbyte* p1, sbyte* p2, uint p3, IBindStatusCallback* p4);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ConcatStrings", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.basic_string* ConcatStrings(std.basic_string* p0, std.basic_string* p1, std.basic_string* p2);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ConcatStrings", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.basic_string* ConcatStrings(std.basic_string* p0, sbyte* p1, std.basic_string* p2);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ConcatStrings", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.basic_string* ConcatStrings(std.basic_string* p0, std.basic_string* p1, sbyte* p2);

	[DllImport("advapi32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "RegQueryValueExA", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int RegQueryValueExA(HKEY__* p0, sbyte* p1, uint* p2, uint* p3, byte* p4, uint* p5);

	[DllImport("advapi32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "RegOpenKeyExA", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int RegOpenKeyExA(HKEY__* p0, sbyte* p1, uint p2, uint p3, HKEY__** p4);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "wcstombs_s", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int wcstombs_s(uint* p0, sbyte* p1, uint p2, char* p3, uint p4);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "malloc", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* malloc(uint p0);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "WideCharToMultiByte", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* NewArray(uint p0);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__CxxUnregisterExceptionObject", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__CxxQueryExceptionSize", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern int __CxxQueryExceptionSize();

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__CxxDetectRethrow", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int __CxxDetectRethrow(void* p0);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__CxxRegisterExceptionObject", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__CxxExceptionFilter", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void MYProc(HWND__* p0, uint p1, uint p2, uint p3);

	[DllImport("user32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "KillTimer", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int KillTimer(HWND__* p0, uint p1);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_strdup", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern sbyte* _strdup(sbyte* p0);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "vsprintf_s", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int vsprintf_s(sbyte* p0, uint p1, sbyte* p2, sbyte* p3);

	/// <summary>
	/// Elapsed time in seconds is the difference of two QueryPerformanceCounter readings divided by
	/// the QueryPerformanceFrequency value.
	/// </summary>
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "QueryPerformanceFrequency", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int QueryPerformanceFrequency(_LARGE_INTEGER* p0);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "QueryPerformanceCounter", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int QueryPerformanceCounter(_LARGE_INTEGER* p0);

	/// <summary>
	/// Winsock calls: WSAStartup has to succeed before socket, bind, setsockopt, select, sendto or
	/// recvfrom are used, and each successful WSAStartup is matched by one WSACleanup.
	/// </summary>
	[DllImport("ws2_32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "WSACleanup", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern int WSACleanup();

	[DllImport("ws2_32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "WSASocketA", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern uint WSASocketA(int p0, int p1, int p2, _WSAPROTOCOL_INFOA* p3, uint p4, uint p5);

	[DllImport("ws2_32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "WSAStartup", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int WSAStartup(ushort p0, WSAData* p1);

	[DllImport("ws2_32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "select", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int select(int p0, fd_set* p1, fd_set* p2, fd_set* p3, timeval* p4);

	[DllImport("ws2_32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "bind", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int bind(uint p0, sockaddr* p1, int p2);

	[DllImport("ws2_32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "htonl", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern uint htonl(uint p0);

	[DllImport("ws2_32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "setsockopt", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int setsockopt(uint p0, int p1, int p2, sbyte* p3, int p4);

	[DllImport("ws2_32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "htons", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern ushort htons(ushort p0);

	[DllImport("ws2_32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "socket", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern uint socket(int p0, int p1, int p2);

	[DllImport("ws2_32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "recvfrom", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int recvfrom(uint p0, sbyte* p1, int p2, int p3, sockaddr* p4, int* p5);

	[DllImport("ws2_32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "closesocket", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern int closesocket(uint p0);

	[DllImport("ws2_32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "sendto", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int sendto(uint p0, sbyte* p1, int p2, int p3, sockaddr* p4, int p5);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "rand", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern int rand();

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "ReleaseMutex", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int ReleaseMutex(void* p0);

	/// <summary>
	/// Named mutex creation; the handle it returns is what WaitForSingleObject waits on and
	/// ReleaseMutex releases, and only the owning thread may release it.
	/// </summary>
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "CreateMutexA", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* CreateMutexA(_SECURITY_ATTRIBUTES* p0, int p1, sbyte* p2);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "SetProcessPriorityBoost", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int SetProcessPriorityBoost(void* p0, int p1);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "SetThreadPriority", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int SetThreadPriority(void* p0, int p1);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "GetCurrentProcess", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* GetCurrentProcess();

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "SetPriorityClass", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int SetPriorityClass(void* p0, uint p1);

	[DllImport("user32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InsertMenuA", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int InsertMenuA(HMENU__* p0, uint p1, uint p2, uint p3, sbyte* p4);

	[DllImport("user32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "GetMenuItemInfoA", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int GetMenuItemInfoA(HMENU__* p0, uint p1, int p2, tagMENUITEMINFOA* p3);

	[DllImport("user32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "GetMenuItemCount", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int GetMenuItemCount(HMENU__* p0);

	[DllImport("user32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "GetMenu", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern HMENU__* GetMenu(HWND__* p0);

	[DllImport("user32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "LoadImageA", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* LoadImageA(HINSTANCE__* p0, sbyte* p1, uint p2, int p3, int p4, uint p5);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "GetModuleHandleA", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern HINSTANCE__* GetModuleHandleA(sbyte* p0);

	/// <summary>
	/// Callers in this class pass uint.MaxValue as the timeout, the value WaitForSingleObject
	/// treats as an infinite wait, so they block until write_mutex is free rather than timing out.
	/// </summary>
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "WaitForSingleObject", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern uint WaitForSingleObject(void* p0, uint p1);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InterlockedDecrement", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int InterlockedDecrement(int* p0);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InterlockedIncrement", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int InterlockedIncrement(int* p0);

	/// <summary>
	/// FindResourceA locates a resource, LoadResource loads it, LockResource gives a pointer to its
	/// bytes and SizeofResource their length; each step needs the result of the one before.
	/// </summary>
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "FindResourceA", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern HRSRC__* FindResourceA(HINSTANCE__* p0, sbyte* p1, sbyte* p2);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "SizeofResource", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern uint SizeofResource(HINSTANCE__* p0, HRSRC__* p1);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "LockResource", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* LockResource(void* p0);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "LoadResource", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* LoadResource(HINSTANCE__* p0, HRSRC__* p1);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DeleteCriticalSection", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "memmove_s", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int memmove_s(void* p0, uint p1, void* p2, uint p3);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "_CxxThrowException", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "memcpy_s", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern int memcpy_s(void* p0, uint p1, void* p2, uint p3);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "free", ExactSpelling = false, PreserveSig = true, SetLastError = true), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public unsafe static extern void free(void* p0);

	/// <summary>
	/// Returns false only in one case: __native_vcclrit_reason is still uint.MaxValue and
	/// __native_dllmain_reason is 0 or 1. An unset dllmain reason (uint.MaxValue) or any set
	/// vcclrit reason returns true at once.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsSafeToInitialize()
	{
		if (__native_dllmain_reason == uint.MaxValue)
		{
			return true;
		}
		if (__native_vcclrit_reason != uint.MaxValue)
		{
			return true;
		}
		return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
	}

	/// <summary>
	/// Ignores the cookie and always returns 0; the KeepAlive call has no effect on the result.
	/// </summary>
	internal unsafe static int DefaultDomainCallback(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// True when the current domain still needs setup: the default domain before
	/// defaultDomainInitialized is set, or another domain before otherDomainInitialized is set
	/// while native startup is still uninitialized.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsManagedInitialization()
	{
		return (IsDefaultDomain() && !defaultDomainInitialized) || (IsOtherDomain() && !otherDomainInitialized && __native_startup_state == __enative_startup_state.__uninitialized);
	}

	/// <summary>
	/// Each Reset method returns one piece of load or unload state to its starting value (0, false
	/// or default), so a later load or unload starts from scratch.
	/// </summary>
	internal static void ResetUnloadHandlerRegistered()
	{
		unloadHandlerRegistered = 0;
	}

	internal static void ResetDomainUnloadStarted()
	{
		domainUnloadStarted = 0;
	}

	internal static void ResetModuleInitialized()
	{
		moduleInitialized = false;
	}

	internal static void ResetProcessState()
	{
		processState = default(CrtImplementationDetails.Progress.State);
	}

	internal static void ResetNativeState()
	{
		nativeState = default(CrtImplementationDetails.Progress.State);
	}

	internal static void ResetAppDomainState()
	{
		appDomainState = default(CrtImplementationDetails.Progress.State);
	}

	internal static void ResetVtableState()
	{
		vtableState = default(CrtImplementationDetails.Progress.State);
	}

	/// <summary>
	/// The message is stored before the callback runs, so if RunDefaultDomainCallback throws, the
	/// handle holds this text when InitializeLanguageSupport reads it for the load exception.
	/// </summary>
	internal unsafe static void InitializeDefaultDomain(CrtImplementationDetails.LanguageSupport* _this)
	{
		SetHandleMessage((gcroot*)_this, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		RunDefaultDomainCallback();
	}

	/// <summary>
	/// Stores the failure text for this phase, then hands DomainUnload to
	/// RegisterModuleUninitializer so it runs on unload.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void InitializeUninitializer(CrtImplementationDetails.LanguageSupport* _this)
	{
		SetHandleMessage((gcroot*)_this, "The C++ module failed to load during registration for the unload events.\n");
		RegisterModuleUninitializer(new EventHandler(DomainUnload));
	}

	/// <summary>
	/// Thin wrapper so CleanupLanguageSupport runs the app exit callbacks through a named method.
	/// </summary>
	internal static void RunAppExitCallbacks()
	{
		_app_exit_callback();
	}

	internal unsafe static int DefaultDomainExitCallback(void* cookie)
	{
		_exit_callback();
		// The flags are cleared after the exit callbacks run. Native startup is reset only when it
		// was started here.
		defaultDomainInitialized = false;
		if (nativeStartedHere)
		{
			// _cexit runs before the startup state is reset, so native exit processing happens
			// while the module still counts as started here.
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			nativeStartedHere = false;
		}
		otherDomainInitialized = false;
		return 0;
	}

	/// <summary>
	/// Handles the unload event. Several unload events may arrive, possibly at once;
	/// Interlocked.Exchange returns the old value, so only the caller that swaps 0 for 1 goes on.
	/// </summary>
	[PrePrepareMethod, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void DomainUnload(object source, EventArgs arguments)
	{
		if (unloadHandlerRegistered != 0)
		{
			if (Interlocked.Exchange(ref domainUnloadStarted, 1) == 0)
			{
				// The final teardown runs only for the last user.
				bool flag = Interlocked.Decrement(ref userCount) == 0;
				// The app exit callbacks run for every user, while the decrement result captured
				// above decides only whether the shared teardown follows.
				_app_exit_callback();
				if (flag)
				{
					TeardownLastUser();
				}
			}
		}
	}

	/// <summary>
	/// Undoes one InitializeLanguageSupport: it lowers userCount, runs the app exit callbacks, and
	/// tears down when the count reaches 0. A failure here is rethrown as a module unload exception
	/// carrying both the original load error and the new one.
	/// </summary>
	[DebuggerStepThrough, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void CleanupLanguageSupport(CrtImplementationDetails.LanguageSupport* _this, Exception innerException)
	{
		try
		{
			bool flag = Interlocked.Decrement(ref userCount) == 0;
			RunAppExitCallbacks();
			if (flag)
			{
				TeardownLastUser();
			}
		}
		catch (Exception innerException2)
		{
			ThrowModuleUnloadException(innerException, innerException2);
		}
		catch
		{
			// Untyped catch for thrown objects that are not Exception; there is no second
			// exception to pass on, so null goes in its place.
			ThrowModuleUnloadException(innerException, null);
		}
	}

	/// <summary>
	/// Entry point for loading: it sets the general failure text, raises userCount and runs the
	/// initializers. On any failure it undoes the count and throws a module load exception whose
	/// message is whatever phase text the handle holds at that moment.
	/// </summary>
	[DebuggerStepThrough, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void InitializeLanguageSupport(CrtImplementationDetails.LanguageSupport* _this)
	{
		// Starts false so that, if SetHandleMessage throws before the increment, the catch does
		// not decrement a count it never raised.
		bool flag = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetHandleMessage((gcroot*)_this, "The C++ module failed to load.\n");
			// The increment sits in a finally block so it cannot be cut off partway through. flag
			// is therefore true exactly when userCount was raised, and cleanup can decrement it safely.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref userCount);
				flag = true;
			}
			// Every later phase overwrites the handle message with its own text, so an exception
			// thrown in here is reported with the message of the phase that was running.
			RunInitializers(_this);
		}
		catch (Exception innerException)
		{
			if (flag)
			{
				CleanupLanguageSupport(_this, innerException);
			}
			// If load fails, userCount has already been raised, so it is undone first. Then the stored
			// message is rethrown wrapped around the original error.
			ThrowModuleLoadException(GetHandleMessage((gcroot*)_this), innerException);
		}
		catch
		{
			if (flag)
			{
				CleanupLanguageSupport(_this, null);
			}
			ThrowModuleLoadException(GetHandleMessage((gcroot*)_this), null);
		}
	}

	/// <summary>
	/// Allocates the GCHandle slot at the start of the LanguageSupport block;
	/// DestroyLanguageSupport frees it, and SetHandleMessage or GetHandleMessage fail if called
	/// outside that window.
	/// </summary>
	internal unsafe static CrtImplementationDetails.LanguageSupport* ConstructLanguageSupport(CrtImplementationDetails.LanguageSupport* _this)
	{
		CreateHandle((gcroot*)_this);
		return _this;
	}

	internal unsafe static void DestroyLanguageSupport(CrtImplementationDetails.LanguageSupport* _this)
	{
		FreeHandle((gcroot*)_this);
	}

	/// <summary>
	/// Allocates a GCHandle with a null target and writes its value as a 32-bit int into the first
	/// four bytes of the gcroot; later calls rebuild the handle from those same four bytes.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static gcroot* CreateHandle(gcroot* s)
	{
		IntPtr value = (IntPtr)GCHandle.Alloc(null);
		*(int*)s = (int)((void*)value);
		return s;
	}

	/// <summary>
	/// Rebuilds the handle from the stored int, frees it and writes 0 back, so the slot no longer
	/// names a live handle.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void FreeHandle(gcroot* s)
	{
		IntPtr value = new IntPtr(*(int*)s);
		GCHandle gCHandle = (GCHandle)value;
		gCHandle.Free();
		*(int*)s = 0;
	}

	/// <summary>
	/// Replaces the handle's target with the message and returns the same gcroot pointer, so each
	/// call overwrites the previous phase text rather than keeping a history.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static gcroot* SetHandleMessage(gcroot* s, string message)
	{
		IntPtr value = new IntPtr(*(int*)s);
		GCHandle gCHandle = (GCHandle)value;
		gCHandle.Target = message;
		return s;
	}

	/// <summary>
	/// Returns the current target cast to string: null when no message was stored, and an
	/// InvalidCastException if the target is some other type.
	/// </summary>
	internal unsafe static string GetHandleMessage(gcroot* s)
	{
		IntPtr value = new IntPtr(*(int*)s);
		GCHandle gCHandle = (GCHandle)value;
		return (string)gCHandle.Target;
	}

	/// <summary>
	/// Boxes the GCHandle rebuilt from lockHandle, or returns null when lockHandle is null.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static ValueType GetLock()
	{
		if (lockHandle != null)
		{
			IntPtr value = new IntPtr(lockHandle);
			return (ValueType)GCHandle.FromIntPtr(value);
		}
		return null;
	}

	/// <summary>
	/// A lock exists exactly when GetLockObject returns a non-null object.
	/// </summary>
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLockCreated()
	{
		return GetLockObject() != null;
	}

	/// <summary>
	/// The first call creates a fresh lock object and starts the count at 0; every call then adds
	/// one. Two calls give lockRefCount 2, and two RemoveLockReference calls are needed before the
	/// object is freed.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void AddLockReference()
	{
		if (!IsLockCreated())
		{
			object lockObject = new object();
			lockHandle = null;
			SetLockObject(lockObject);
			lockRefCount = 0;
		}
		lockRefCount++;
	}

	/// <summary>
	/// Enters the monitor only when a lock exists and reports whether it did; a true result must be
	/// matched by ReleaseLock on the same thread.
	/// </summary>
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool AcquireLock()
	{
		bool result = false;
		if (IsLockCreated())
		{
			Monitor.Enter(GetLockObject());
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Exits the monitor when a lock exists; Monitor.Exit throws if the calling thread does not
	/// hold it.
	/// </summary>
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ReleaseLock()
	{
		bool result = false;
		if (IsLockCreated())
		{
			Monitor.Exit(GetLockObject());
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Adds a reference, then reports whether a lock object now exists; both exit-list setup
	/// methods rely on this result.
	/// </summary>
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool InitializeLock()
	{
		AddLockReference();
		return IsLockCreated();
	}

	/// <summary>
	/// Drops one reference and frees the lock object when the count reaches 0. Calling it more
	/// times than AddLockReference drives the count negative and never frees the object.
	/// </summary>
	[DebuggerStepThrough]
	internal static void RemoveLockReference()
	{
		lockRefCount--;
		if (lockRefCount == 0)
		{
			FreeLockObject();
		}
	}

	/// <summary>
	/// Sets up the exit list only when the lock exists: 128 bytes from AllocHGlobal, stored as an
	/// encoded pointer with begin equal to end (empty) and a capacity of 32 entries. Returns 1 on
	/// success and 0 when no lock could be made.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		int result = 0;
		if (InitializeLock())
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			void* ptr = _encode_pointer((void*)intPtr);
			__onexitbegin_m = (delegate*<void>*)ptr;
			__onexitend_m = __onexitbegin_m;
			__exit_list_size = 32u;
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Same setup for the app-domain exit list, except that it returns 1 even when no lock exists,
	/// leaving the list fields unset in that case.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		if (InitializeLock())
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)_encode_pointer((void*)intPtr);
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	/// <summary>
	/// Gets the module that holds the ThisModule type; ResolveMethodPointer resolves tokens against
	/// this module.
	/// </summary>
	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// Treats the pointer value as a 32-bit metadata token, resolves it to a method in this module
	/// and returns that method's native entry point as a function pointer.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		ModuleHandle moduleHandle = GetThisModuleHandle();
		RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)methodToken);
		IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}

	/// <summary>
	/// Reads the pointer held in the first four bytes of the auto_ptr and deletes it only when it
	/// is nonzero; the stored value itself is not cleared.
	/// </summary>
	internal unsafe static void DeletePointer(std.auto_ptr* _this)
	{
		uint pointer = (uint)(*(int*)_this);
		if (pointer != 0u)
		{
			delete((void*)pointer);
		}
	}

	/// <summary>
	/// Adds ExitHandler to the exit list through _atexit_m, which assumes _initatexit_m has already
	/// set the list up.
	/// </summary>
	internal unsafe static void RegisterExitHandler()
	{
		_atexit_m((delegate*<void>)(&ExitHandler));
	}

	/// <summary>
	/// Runs MegszRutin under write_mutex so it never overlaps the other mutex-guarded routines
	/// below.
	/// </summary>
	internal unsafe static void piUpdate()
	{
		WaitForSingleObject(write_mutex, uint.MaxValue);
		MegszRutin();
		ReleaseMutex(write_mutex);
	}

	/// <summary>
	/// Jog-off for one axis, or for all six when axis is 6. It clears the axis flag, recomputes
	/// injog from all six flags and, when none is set, sets the byte at 163910, then sends ETH
	/// jog-off commands under write_mutex.
	/// </summary>
	internal unsafe static void piJogOff(short axis)
	{
		injog = false;
		*(sbyte*)((int)Engine + axis * 96 + 163956) = 0;
		// The six checks read the same flag for axes 0 to 5 (163956 + 96 × k), so injog ends true
		// if any axis still jogs.
		if (*(byte*)((int)Engine + 163956) != 0)
		{
			injog = true;
		}
		if (*(byte*)((int)Engine + 164052) != 0)
		{
			injog = true;
		}
		if (*(byte*)((int)Engine + 164148) != 0)
		{
			injog = true;
		}
		if (*(byte*)((int)Engine + 164244) != 0)
		{
			injog = true;
		}
		if (*(byte*)((int)Engine + 164340) != 0)
		{
			injog = true;
		}
		if (*(byte*)((int)Engine + 164436) != 0)
		{
			injog = true;
		}
		else if (!injog)
		{
			*(sbyte*)((int)Engine + 163910) = 1;
		}
		// The flag scan above runs without the mutex; only the ETH commands below are made under
		// it.
		WaitForSingleObject(write_mutex, uint.MaxValue);
		if (axis == 6)
		{
			ETHJogOff(0);
			ETHJogOff(1);
			ETHJogOff(2);
			ETHJogOff(3);
			ETHJogOff(4);
			ETHJogOff(5);
		}
		else
		{
			ETHJogOff(axis);
		}
		ReleaseMutex(write_mutex);
	}

	/// <summary>
	/// flags is a bit mask with one bit per axis: bit 0 for X through bit 5 for C. flags 5 (bits 0
	/// and 2) purges X and Z and leaves the others alone.
	/// </summary>
	internal unsafe static void piPurge(short flags)
	{
		WaitForSingleObject(write_mutex, uint.MaxValue);
		if ((flags & 1) != 0)
		{
			// When the axis's byte at 166633 + k is set, the value at 167096 + 4 × k is copied
			// into the axis offset slot (163920 + 96 × k) and Xp16; otherwise Xp16 just takes the
			// current slot value.
			if (*(byte*)((int)Engine + 166633) != 0)
			{
				int position = *(int*)((int)Engine + 167096);
				*(int*)((int)Engine + 163920) = position;
				Xp16 = position;
			}
			else
			{
				Xp16 = *(int*)((int)Engine + 163920);
			}
		}
		// Same pattern for Y: flag byte 166634, source 167100, slot 164016.
		if ((flags & 2) != 0)
		{
			if (*(byte*)((int)Engine + 166634) != 0)
			{
				int position = *(int*)((int)Engine + 167100);
				*(int*)((int)Engine + 164016) = position;
				Yp16 = position;
			}
			else
			{
				Yp16 = *(int*)((int)Engine + 164016);
			}
		}
		// Z uses flag 166635, source 167104 and slot 164112.
		if ((flags & 4) != 0)
		{
			if (*(byte*)((int)Engine + 166635) != 0)
			{
				int position = *(int*)((int)Engine + 167104);
				*(int*)((int)Engine + 164112) = position;
				Zp16 = position;
			}
			else
			{
				Zp16 = *(int*)((int)Engine + 164112);
			}
		}
		// A uses flag 166636, source 167108 and slot 164208.
		if ((flags & 8) != 0)
		{
			if (*(byte*)((int)Engine + 166636) != 0)
			{
				int position = *(int*)((int)Engine + 167108);
				*(int*)((int)Engine + 164208) = position;
				Ap16 = position;
			}
			else
			{
				Ap16 = *(int*)((int)Engine + 164208);
			}
		}
		// B uses flag 166637, source 167112 and slot 164304.
		if ((flags & 16) != 0)
		{
			if (*(byte*)((int)Engine + 166637) != 0)
			{
				int position = *(int*)((int)Engine + 167112);
				*(int*)((int)Engine + 164304) = position;
				Bp16 = position;
			}
			else
			{
				Bp16 = *(int*)((int)Engine + 164304);
			}
		}
		// C uses flag 166638, source 167116 and slot 164400.
		if ((flags & 32) != 0)
		{
			if (*(byte*)((int)Engine + 166638) != 0)
			{
				int position = *(int*)((int)Engine + 167116);
				*(int*)((int)Engine + 164400) = position;
				Cp16 = position;
			}
			else
			{
				Cp16 = *(int*)((int)Engine + 164400);
			}
		}
		// CoordLoad rereads every slot into the p16 fields, so the slot write above, not the p16
		// assignment, decides what they end up holding.
		CoordLoad();
		if (!ETHBusy)
		{
			ETHBusy = true;
			ETHSzLimitLoad();
			ETHBusy = false;
		}
		ReleaseMutex(write_mutex);
	}

	/// <summary>
	/// Only raises the Probe flag; whatever reads it acts on it later.
	/// </summary>
	internal static void piProbe()
	{
		Probe = true;
	}

	/// <summary>
	/// Runs only when the int at 163844 equals the int at 163840 and the bytes at 163908 and 167278
	/// are both zero; otherwise the call does nothing. Inside, one path updates another axis's
	/// flags and another starts homing.
	/// </summary>
	internal unsafe static void piHome(short axis)
	{
		if (*(int*)((int)Engine + 163844) == *(int*)((int)Engine + 163840) && *(byte*)((int)Engine + 163908) == 0 && *(byte*)((int)Engine + 167278) == 0)
		{
			int axisOffset = axis * 96;
			TrajBuffer* axisBuffer = (TrajBuffer*)((int)Engine + axisOffset);
			// The byte at 164009 in the axis record (164009 + 96 × axis) selects the first path.
			// That path uses the index stored at 164012 in the same record, copies that index's
			// flag at 166553 onto this axis, and clears the axis's byte at 163964. It does not
			// take write_mutex.
			if (*(byte*)((int)axisBuffer + 164009) != 0)
			{
				if (*(byte*)((int)Engine + *(int*)((int)axisBuffer + 164012) + 166553) != 0)
				{
					*(sbyte*)((int)Engine + axis + 166553) = 1;
				}
				*(sbyte*)((int)axisBuffer + 163964) = 0;
			}
			else
			{
				HomeAxis = (uint)axis;
				WaitForSingleObject(write_mutex, uint.MaxValue);
				// When the MainPlanner byte is set, axis is read as a bit mask instead of an
				// index. axis 5 (bits 0 and 2) sets the flags at 166553 and 166555 and copies
				// 167096 into 163920 and 167104 into 164112.
				if (*(byte*)((int)MainPlanner + 2745206) != 0)
				{
					int index = 0;
					TrajBuffer* offsetSlot = (TrajBuffer*)((int)Engine + 163920);
					TrajBuffer* homeSlot = (TrajBuffer*)((int)Engine + 167096);
					do
					{
						if ((axis >> index & 1) != 0)
						{
							*(sbyte*)(index + (int)Engine + 166553) = 1;
							*(int*)offsetSlot = *(int*)homeSlot;
						}
						index++;
						// The source steps 4 bytes per axis and the destination 96 bytes, one axis
						// record.
						homeSlot = (TrajBuffer*)((int)homeSlot + 4);
						offsetSlot = (TrajBuffer*)((int)offsetSlot + 96);
					}
					while (index < 6);
				}
				else
				{
					// Speed is the axis's int at 801584 + 4 × axis times its double at 586952 + 8
					// × axis, divided by 100. With 2000 and 50.0 the speed is 1000.
					HomeSpeed = *(int*)(axis * 4 + (int)MainPlanner + 801584) * *(double*)(axis * 8 + (int)MainPlanner + 586952) / 100.0;
					// ETHBusy is a reentrancy guard. ETHHomeOn is skipped if another ETH call in this
					// module is already running.
					if (!ETHBusy)
					{
						ETHBusy = true;
						ETHHomeOn();
						ETHBusy = false;
					}
					*(sbyte*)((int)MainPlanner + 2384336) = 0;
					*(sbyte*)((int)Engine + 166784) = 1;
					HomeRun = true;
					*(sbyte*)((int)Engine + axisOffset + 163964) = 1;
					*(sbyte*)((int)Engine + axis + 166553) = 0;
					// 164297, 164393 and 164489 are the byte at 164009 for axes 3, 4 and 5, and
					// the ints beside them are those axes' stored index. An axis among them that
					// points at the axis being homed has its flag (166556 to 166558) cleared.
					if (*(byte*)((int)Engine + 164297) != 0 && *(int*)((int)Engine + 164300) == (int)HomeAxis)
					{
						*(sbyte*)((int)Engine + 166556) = 0;
					}
					if (*(byte*)((int)Engine + 164393) != 0 && *(int*)((int)Engine + 164396) == (int)HomeAxis)
					{
						*(sbyte*)((int)Engine + 166557) = 0;
					}
					if (*(byte*)((int)Engine + 164489) != 0 && *(int*)((int)Engine + 164492) == (int)HomeAxis)
					{
						*(sbyte*)((int)Engine + 166558) = 0;
					}
				}
				ReleaseMutex(write_mutex);
			}
		}
	}

	/// <summary>
	/// Same ETH jog-off step as at the end of piJogOff, without touching any of the jog flags; axis
	/// 6 again means all six axes.
	/// </summary>
	internal unsafe static void JogOffAxis(short axis)
	{
		WaitForSingleObject(write_mutex, uint.MaxValue);
		if (axis == 6)
		{
			ETHJogOff(0);
			ETHJogOff(1);
			ETHJogOff(2);
			ETHJogOff(3);
			ETHJogOff(4);
			ETHJogOff(5);
		}
		else
		{
			ETHJogOff(axis);
		}
		ReleaseMutex(write_mutex);
	}

	/// <summary>
	/// Copies the six axis offset slots (163920 + 96 × k) into the integer fields, the scaled
	/// double fields and the p16 fields, then sends them with ETHCoord. For A, B and C the integer
	/// copy is forced to 0 while that axis's byte at 164009 + 96 × k is set.
	/// </summary>
	internal unsafe static void CoordLoad()
	{
		Xoffi = *(int*)((int)Engine + 163920);
		Yoffi = *(int*)((int)Engine + 164016);
		Zoffi = *(int*)((int)Engine + 164112);
		if (*(byte*)((int)Engine + 164297) != 0)
		{
			Aoffi = 0;
		}
		else
		{
			Aoffi = *(int*)((int)Engine + 164208);
		}
		if (*(byte*)((int)Engine + 164393) != 0)
		{
			Boffi = 0;
		}
		else
		{
			Boffi = *(int*)((int)Engine + 164304);
		}
		if (*(byte*)((int)Engine + 164489) != 0)
		{
			Coffi = 0;
		}
		else
		{
			Coffi = *(int*)((int)Engine + 164400);
		}
		int xOffset = *(int*)((int)Engine + 163920);
		// Each double is the slot divided by that axis's scale, the doubles at 586904 + 8 × k. An
		// offset of 32000 with a scale of 3200 gives Xoffd 10.0. The HomeSpeed doubles at 586952
		// follow straight after these six.
		Xoffd = 1.0 / *(double*)((int)MainPlanner + 586904) * xOffset;
		int yOffset = *(int*)((int)Engine + 164016);
		Yoffd = 1.0 / *(double*)((int)MainPlanner + 586912) * yOffset;
		int zOffset = *(int*)((int)Engine + 164112);
		Zoffd = 1.0 / *(double*)((int)MainPlanner + 586920) * zOffset;
		int aOffset = *(int*)((int)Engine + 164208);
		Aoffd = 1.0 / *(double*)((int)MainPlanner + 586928) * aOffset;
		int bOffset = *(int*)((int)Engine + 164304);
		Boffd = 1.0 / *(double*)((int)MainPlanner + 586936) * bOffset;
		int cOffset = *(int*)((int)Engine + 164400);
		Coffd = 1.0 / *(double*)((int)MainPlanner + 586944) * cOffset;
		Xp16 = xOffset;
		Yp16 = yOffset;
		Zp16 = zOffset;
		Ap16 = aOffset;
		Bp16 = bOffset;
		Cp16 = cOffset;
		// The same ETHBusy guard keeps ETHCoord from running inside another ETH call.
		if (!ETHBusy)
		{
			ETHBusy = true;
			ETHCoord();
			ETHBusy = false;
		}
	}

	/// <summary>
	/// IndexPrescale is always left between 1 and 999. Empty text shows a message and gives 1; text
	/// with non-digits, "0", "1000" or digits too long for int.TryParse gives 1 with no message.
	/// </summary>
	private static void ApplyIndexPrescaler(TextBoxBase textBox, string caption)
	{
		int prescaler = 0;
		if (Regex.IsMatch(textBox.Text, "^[0-9]*$"))
		{
			if (textBox.Text != "")
			{
				int.TryParse(textBox.Text, out prescaler);
			}
			else
			{
				MessageBox.Show("Invalid Index Prescaler number!", caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				textBox.Text = "1";
				prescaler = 1;
			}
		}
		if (prescaler >= 1 && prescaler <= 999)
		{
			IndexPrescale = prescaler;
		}
		else
		{
			IndexPrescale = 1;
			textBox.Text = "1";
		}
	}

	/// <summary>
	/// Pins 1, 14, 16 and 17 are accepted on every port by the MBNUM 10 rules and on ports 1 to 3
	/// by the MBNUM 4 rules.
	/// </summary>
	private static bool IsSharedPin(sbyte pin)
	{
		return pin == 1 || pin == 14 || pin == 16 || pin == 17;
	}

	/// <summary>
	/// Checks the step port and pin of axis Ax, read from its 96-byte record: the enable byte at
	/// 163955, the pin at 163928 and the port at 163930. A disabled axis always fails.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool StepCheck(sbyte Ax)
	{
		TrajBuffer* axisBuffer = (TrajBuffer*)((int)Engine + Ax * 96);
		if (*(byte*)((int)axisBuffer + 163955) == 0)
		{
			return false;
		}
		sbyte port = *(sbyte*)((int)axisBuffer + 163930);
		sbyte pin = *(sbyte*)((int)axisBuffer + 163928);
		// Board 10 allows pins 1, 14, 16 and 17 on every port, plus pins 1 to 9 on ports 2 and
		// 3. Board 4 adds pins 1 to 9 on port 1 and two pin ranges on port 5. Any other board
		// accepts only port 1, pins 1 to 41.
		if (MBNUM == 10)
		{
			if (port == 1 && IsSharedPin(pin))
			{
				return true;
			}
			if (port == 2 && ((pin > 0 && pin < 10) || IsSharedPin(pin)))
			{
				return true;
			}
			if (port == 3 && ((pin > 0 && pin < 10) || IsSharedPin(pin)))
			{
				return true;
			}
			if (port == 4 && IsSharedPin(pin))
			{
				return true;
			}
			if (port == 5 && IsSharedPin(pin))
			{
				return true;
			}
			return false;
		}
		if (MBNUM == 4)
		{
			if (port == 1 && ((pin > 0 && pin < 10) || IsSharedPin(pin)))
			{
				return true;
			}
			if (port == 2 && IsSharedPin(pin))
			{
				return true;
			}
			if (port == 3 && IsSharedPin(pin))
			{
				return true;
			}
			// The two ranges are 5 to 16 and 25 to 33. Port 5 pin 20 fails, and so does any pin on
			// port 4, because no rule covers that port here.
			if (port == 5 && ((pin > 4 && pin < 17) || (pin > 24 && pin < 34)))
			{
				return true;
			}
			return false;
		}
		// For any other MBNUM, port 1 pin 41 passes and pin 42 or pin 0 fails.
		return port == 1 && pin > 0 && pin < 42;
	}

	/// <summary>
	/// Same rules as StepCheck, but the direction pin is read from 163929 and its port from 163930
	/// + 1; a change to one method's rules has to be made in the other too.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DirCheck(sbyte Ax)
	{
		TrajBuffer* axisBuffer = (TrajBuffer*)((int)Engine + Ax * 96);
		if (*(byte*)((int)axisBuffer + 163955) == 0)
		{
			return false;
		}
		sbyte port = *(sbyte*)((int)axisBuffer + 163931);
		sbyte pin = *(sbyte*)((int)axisBuffer + 163929);
		if (MBNUM == 10)
		{
			if (port == 1 && IsSharedPin(pin))
			{
				return true;
			}
			if (port == 2 && ((pin > 0 && pin < 10) || IsSharedPin(pin)))
			{
				return true;
			}
			if (port == 3 && ((pin > 0 && pin < 10) || IsSharedPin(pin)))
			{
				return true;
			}
			if (port == 4 && IsSharedPin(pin))
			{
				return true;
			}
			if (port == 5 && IsSharedPin(pin))
			{
				return true;
			}
			return false;
		}
		if (MBNUM == 4)
		{
			if (port == 1 && ((pin > 0 && pin < 10) || IsSharedPin(pin)))
			{
				return true;
			}
			if (port == 2 && IsSharedPin(pin))
			{
				return true;
			}
			if (port == 3 && IsSharedPin(pin))
			{
				return true;
			}
			if (port == 5 && ((pin > 4 && pin < 17) || (pin > 24 && pin < 34)))
			{
				return true;
			}
			return false;
		}
		return port == 1 && pin > 0 && pin < 42;
	}

	/// <summary>
	/// Input records are 16 bytes each. The pin is at 164593 + 16 × Ax, the port one byte later,
	/// and the enable byte at (Ax + 10287) × 16 = 164592 + 16 × Ax sits right before the pin. A
	/// zero port, zero pin or zero enable fails before the board rules are checked.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool InpCheck(sbyte Ax)
	{
		TrajBuffer* inputBuffer = (TrajBuffer*)((int)Engine + Ax * 16);
		sbyte port = *(sbyte*)((int)inputBuffer + 164594);
		if (port == 0)
		{
			return false;
		}
		sbyte pin = *(sbyte*)((int)inputBuffer + 164593);
		if (pin == 0)
		{
			return false;
		}
		if (*(byte*)((Ax + 10287) * 16 + (int)Engine) == 0)
		{
			return false;
		}
		if (MBNUM == 10)
		{
			// Under MBNUM 10, ports 1, 4 and 5 take pins 2 to 13 plus 15, and ports 2 and 3 take
			// only 10 to 13 plus 15. These are exactly the pairs KonvInp maps for MBNUM 10.
			if (port == 1 && ((pin > 1 && pin < 14) || pin == 15))
			{
				return true;
			}
			if (port == 2 && ((pin >= 10 && pin <= 13) || pin == 15))
			{
				return true;
			}
			if (port == 3 && ((pin >= 10 && pin <= 13) || pin == 15))
			{
				return true;
			}
			if (port == 4 && ((pin > 1 && pin < 14) || pin == 15))
			{
				return true;
			}
			if (port == 5 && ((pin > 1 && pin < 14) || pin == 15))
			{
				return true;
			}
			return false;
		}
		if (MBNUM == 4)
		{
			// Under MBNUM 4 the pattern moves: port 1 is the narrow one, and port 4 takes 5 to 16
			// and 25 to 33. Port 5 fails here.
			if (port == 1 && ((pin > 9 && pin < 14) || pin == 15))
			{
				return true;
			}
			if (port == 2 && ((pin > 1 && pin < 14) || pin == 15))
			{
				return true;
			}
			if (port == 3 && ((pin > 1 && pin < 14) || pin == 15))
			{
				return true;
			}
			if (port == 4 && ((pin > 4 && pin < 17) || (pin > 24 && pin < 34)))
			{
				return true;
			}
			return false;
		}
		// The default accepts port 1 pins 1 to 54, the same range KonvInp passes through
		// unchanged.
		return port == 1 && (pin > 0 && pin < 55);
	}

	/// <summary>
	/// Output records are 5 bytes each: the enable byte at (Ax + 33088) × 5 = 165440 + 5 × Ax, the
	/// pin at +1, the port at +2 and the state byte (written by ApplyOutputState) at +4. Output 7
	/// has its enable at 165475 and its pin at 165476.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool OutCheck(sbyte Ax)
	{
		if (*(byte*)((Ax + 33088) * 5 + (int)Engine) == 0)
		{
			return false;
		}
		TrajBuffer* outputBuffer = (TrajBuffer*)((int)Engine + Ax * 5);
		sbyte port = *(sbyte*)((int)outputBuffer + 165442);
		sbyte pin = *(sbyte*)((int)outputBuffer + 165441);
		if (MBNUM == 10)
		{
			if (port == 1 && IsSharedPin(pin))
			{
				return true;
			}
			if (port == 2 && ((pin > 0 && pin < 10) || IsSharedPin(pin)))
			{
				return true;
			}
			if (port == 3 && ((pin > 0 && pin < 10) || IsSharedPin(pin)))
			{
				return true;
			}
			if (port == 4 && IsSharedPin(pin))
			{
				return true;
			}
			if (port == 5 && IsSharedPin(pin))
			{
				return true;
			}
			return false;
		}
		if (MBNUM == 4)
		{
			// Pins 1 to 9 plus 14, 16 and 17 — the same set as the step and direction rules for
			// MBNUM 4 port 1, written out rather than through IsSharedPin.
			if (port == 1 && ((pin > 0 && pin < 10) || pin == 14 || pin == 16 || pin == 17))
			{
				return true;
			}
			if (port == 2 && IsSharedPin(pin))
			{
				return true;
			}
			if (port == 3 && IsSharedPin(pin))
			{
				return true;
			}
			if (port == 5 && ((pin > 4 && pin < 17) || (pin > 24 && pin < 34)))
			{
				return true;
			}
			return false;
		}
		return port == 1 && pin > 0 && pin < 42;
	}

	/// <summary>
	/// Writes the output's state byte at +4: 1 when setBits has the mask bit, then 0 when clearBits
	/// has it. The clear is applied second, so with mask 4, setBits 4 and clearBits 4 the state
	/// ends at 0; with neither bit set the state is left unchanged.
	/// </summary>
	private unsafe static void ApplyOutputState(TrajBuffer* output, int setBits, int clearBits, int mask)
	{
		if ((setBits & mask) > 0)
		{
			*(sbyte*)((int)output + 165444) = 1;
		}
		if ((clearBits & mask) > 0)
		{
			*(sbyte*)((int)output + 165444) = 0;
		}
	}

	/// <summary>
	/// Copies the bits of OUTBe1–3 and OUTKi1–3 into the state bytes of the enabled outputs. When
	/// all six words are zero it returns at once, since no state byte could change.
	/// </summary>
	internal unsafe static void OutStateCheck()
	{
		if (OUTBe1 == 0 && OUTBe2 == 0 && OUTBe3 == 0 && OUTKi1 == 0 && OUTKi2 == 0 && OUTKi3 == 0)
		{
			return;
		}
		if (MBNUM == 10)
		{
			// MBNUM 10 scans outputs 7 to 29, while the other boards scan 7 to 19; outputs 13 to
			// 15 are always skipped by TryGetActiveOutput.
			for (int output = 7; output < 30; output++)
			{
				TrajBuffer* outputBuffer;
				sbyte pin;
				if (TryGetActiveOutput(output, out outputBuffer, out pin))
				{
					UpdateBoard10Output(outputBuffer, *(sbyte*)((int)outputBuffer + 165442), pin);
				}
			}
		}
		else if (MBNUM == 4)
		{
			for (int output = 7; output < 20; output++)
			{
				TrajBuffer* outputBuffer;
				sbyte pin;
				if (TryGetActiveOutput(output, out outputBuffer, out pin))
				{
					UpdateBoard4Output(outputBuffer, *(sbyte*)((int)outputBuffer + 165442), pin);
				}
			}
		}
		else
		{
			for (int output = 7; output < 20; output++)
			{
				TrajBuffer* outputBuffer;
				sbyte pin;
				// For the default board only outputs on port 1 are updated; an output with any
				// other port keeps its state.
				if (TryGetActiveOutput(output, out outputBuffer, out pin) && *(sbyte*)((int)outputBuffer + 165442) == 1)
				{
					UpdateDefaultOutput(outputBuffer, pin);
				}
			}
		}
	}

	/// <summary>
	/// Yields the output's record and pin only when the output is not 13, 14 or 15, its enable byte
	/// is set and its pin is nonzero. Output 20 reads its enable byte at 165540.
	/// </summary>
	private unsafe static bool TryGetActiveOutput(int output, out TrajBuffer* outputBuffer, out sbyte pin)
	{
		outputBuffer = null;
		pin = 0;
		if (output == 13 || output == 14 || output == 15)
		{
			return false;
		}
		if (*(byte*)((output + 33088) * 5 + (int)Engine) == 0)
		{
			return false;
		}
		outputBuffer = (TrajBuffer*)((int)Engine + output * 5);
		pin = *(sbyte*)((int)outputBuffer + 165441);
		return pin != 0;
	}

	/// <summary>
	/// Picks one word pair (OUTBe1/OUTKi1, 2 or 3) and one bit per port and pin. Port 2 pin 3 uses
	/// pair 1 with bit 1024: the output turns on when OUTBe1 has bit 1024 and off when OUTKi1 has
	/// it. Its cases cover every pair OutCheck accepts for MBNUM 10, and any other pin leaves the
	/// state as it is.
	/// </summary>
	private unsafe static void UpdateBoard10Output(TrajBuffer* output, sbyte port, sbyte pin)
	{
		if (port == 1)
		{
			switch (pin)
			{
			case 1: ApplyOutputState(output, OUTBe3, OUTKi3, 16384); break;
			case 14: ApplyOutputState(output, OUTBe1, OUTKi1, 4); break;
			case 16: ApplyOutputState(output, OUTBe3, OUTKi3, 32768); break;
			case 17: ApplyOutputState(output, OUTBe2, OUTKi2, 16384); break;
			}
		}
		else if (port == 2)
		{
			switch (pin)
			{
			case 1: ApplyOutputState(output, OUTBe1, OUTKi1, 512); break;
			case 2: ApplyOutputState(output, OUTBe2, OUTKi2, 1); break;
			case 3: ApplyOutputState(output, OUTBe1, OUTKi1, 1024); break;
			case 4: ApplyOutputState(output, OUTBe1, OUTKi1, 2); break;
			case 5: ApplyOutputState(output, OUTBe2, OUTKi2, 4096); break;
			case 6: ApplyOutputState(output, OUTBe2, OUTKi2, 8192); break;
			case 7: ApplyOutputState(output, OUTBe2, OUTKi2, 2048); break;
			case 8: ApplyOutputState(output, OUTBe2, OUTKi2, 512); break;
			case 9: ApplyOutputState(output, OUTBe2, OUTKi2, 32768); break;
			case 14: ApplyOutputState(output, OUTBe2, OUTKi2, 4); break;
			case 16: ApplyOutputState(output, OUTBe2, OUTKi2, 256); break;
			case 17: ApplyOutputState(output, OUTBe2, OUTKi2, 1024); break;
			}
		}
		else if (port == 3)
		{
			switch (pin)
			{
			case 1: ApplyOutputState(output, OUTBe3, OUTKi3, 4096); break;
			case 2: ApplyOutputState(output, OUTBe3, OUTKi3, 16); break;
			case 3: ApplyOutputState(output, OUTBe3, OUTKi3, 32); break;
			case 4: ApplyOutputState(output, OUTBe2, OUTKi2, 64); break;
			case 5: ApplyOutputState(output, OUTBe2, OUTKi2, 32); break;
			case 6: ApplyOutputState(output, OUTBe1, OUTKi1, 1); break;
			case 7: ApplyOutputState(output, OUTBe2, OUTKi2, 8); break;
			case 8: ApplyOutputState(output, OUTBe2, OUTKi2, 16); break;
			case 9: ApplyOutputState(output, OUTBe2, OUTKi2, 2); break;
			case 14: ApplyOutputState(output, OUTBe3, OUTKi3, 8192); break;
			case 16: ApplyOutputState(output, OUTBe1, OUTKi1, 32); break;
			case 17: ApplyOutputState(output, OUTBe2, OUTKi2, 128); break;
			}
		}
		else if (port == 4)
		{
			switch (pin)
			{
			case 1: ApplyOutputState(output, OUTBe3, OUTKi3, 512); break;
			case 14: ApplyOutputState(output, OUTBe1, OUTKi1, 64); break;
			case 16: ApplyOutputState(output, OUTBe1, OUTKi1, 32768); break;
			case 17: ApplyOutputState(output, OUTBe3, OUTKi3, 4); break;
			}
		}
		else if (port == 5)
		{
			switch (pin)
			{
			case 1: ApplyOutputState(output, OUTBe3, OUTKi3, 2048); break;
			case 14: ApplyOutputState(output, OUTBe1, OUTKi1, 8); break;
			case 16: ApplyOutputState(output, OUTBe1, OUTKi1, 128); break;
			case 17: ApplyOutputState(output, OUTBe3, OUTKi3, 2); break;
			}
		}
	}

	/// <summary>
	/// Same mapping for MBNUM 4, with cases for every pair OutCheck accepts on that board; port 4
	/// has no case. Port 5 pin 25, for example, uses pair 3 with bit 16.
	/// </summary>
	private unsafe static void UpdateBoard4Output(TrajBuffer* output, sbyte port, sbyte pin)
	{
		if (port == 1)
		{
			switch (pin)
			{
			case 1: ApplyOutputState(output, OUTBe2, OUTKi2, 8192); break;
			case 2: ApplyOutputState(output, OUTBe2, OUTKi2, 4096); break;
			case 3: ApplyOutputState(output, OUTBe2, OUTKi2, 2048); break;
			case 4: ApplyOutputState(output, OUTBe1, OUTKi1, 2); break;
			case 5: ApplyOutputState(output, OUTBe2, OUTKi2, 512); break;
			case 6: ApplyOutputState(output, OUTBe2, OUTKi2, 1024); break;
			case 7: ApplyOutputState(output, OUTBe1, OUTKi1, 1024); break;
			case 8: ApplyOutputState(output, OUTBe2, OUTKi2, 256); break;
			case 9: ApplyOutputState(output, OUTBe2, OUTKi2, 1); break;
			case 14: ApplyOutputState(output, OUTBe1, OUTKi1, 512); break;
			case 16: ApplyOutputState(output, OUTBe2, OUTKi2, 4); break;
			case 17: ApplyOutputState(output, OUTBe2, OUTKi2, 2); break;
			}
		}
		else if (port == 2)
		{
			switch (pin)
			{
			case 1: ApplyOutputState(output, OUTBe1, OUTKi1, 16); break;
			case 14: ApplyOutputState(output, OUTBe2, OUTKi2, 16); break;
			case 16: ApplyOutputState(output, OUTBe1, OUTKi1, 8); break;
			case 17: ApplyOutputState(output, OUTBe2, OUTKi2, 8); break;
			}
		}
		else if (port == 3)
		{
			switch (pin)
			{
			case 1: ApplyOutputState(output, OUTBe1, OUTKi1, 16384); break;
			case 14: ApplyOutputState(output, OUTBe1, OUTKi1, 4); break;
			case 16: ApplyOutputState(output, OUTBe3, OUTKi3, 2); break;
			case 17: ApplyOutputState(output, OUTBe3, OUTKi3, 2048); break;
			}
		}
		else if (port == 5)
		{
			switch (pin)
			{
			case 5: ApplyOutputState(output, OUTBe1, OUTKi1, 1); break;
			case 6: ApplyOutputState(output, OUTBe3, OUTKi3, 512); break;
			case 7: ApplyOutputState(output, OUTBe2, OUTKi2, 32); break;
			case 8: ApplyOutputState(output, OUTBe1, OUTKi1, 32768); break;
			case 9: ApplyOutputState(output, OUTBe2, OUTKi2, 128); break;
			case 10: ApplyOutputState(output, OUTBe1, OUTKi1, 64); break;
			case 11: ApplyOutputState(output, OUTBe2, OUTKi2, 64); break;
			case 12: ApplyOutputState(output, OUTBe3, OUTKi3, 8); break;
			case 13: ApplyOutputState(output, OUTBe1, OUTKi1, 32); break;
			case 14: ApplyOutputState(output, OUTBe3, OUTKi3, 1); break;
			case 15: ApplyOutputState(output, OUTBe3, OUTKi3, 32); break;
			case 16: ApplyOutputState(output, OUTBe3, OUTKi3, 1024); break;
			case 25: ApplyOutputState(output, OUTBe3, OUTKi3, 16); break;
			case 26: ApplyOutputState(output, OUTBe2, OUTKi2, 32768); break;
			case 27: ApplyOutputState(output, OUTBe3, OUTKi3, 8192); break;
			case 28: ApplyOutputState(output, OUTBe2, OUTKi2, 16384); break;
			case 29: ApplyOutputState(output, OUTBe3, OUTKi3, 4096); break;
			case 30: ApplyOutputState(output, OUTBe3, OUTKi3, 32768); break;
			case 31: ApplyOutputState(output, OUTBe1, OUTKi1, 128); break;
			case 32: ApplyOutputState(output, OUTBe3, OUTKi3, 16384); break;
			case 33: ApplyOutputState(output, OUTBe3, OUTKi3, 4); break;
			}
		}
	}

	/// <summary>
	/// Default-board mapping for port 1 pins 1 to 41, matching OutCheck's range; pin 20 uses pair 3
	/// with bit 32.
	/// </summary>
	private unsafe static void UpdateDefaultOutput(TrajBuffer* output, sbyte pin)
	{
		switch (pin)
		{
		case 1: ApplyOutputState(output, OUTBe2, OUTKi2, 8192); break;
		case 2: ApplyOutputState(output, OUTBe2, OUTKi2, 4096); break;
		case 3: ApplyOutputState(output, OUTBe2, OUTKi2, 2048); break;
		case 4: ApplyOutputState(output, OUTBe1, OUTKi1, 2); break;
		case 5: ApplyOutputState(output, OUTBe2, OUTKi2, 512); break;
		case 6: ApplyOutputState(output, OUTBe2, OUTKi2, 1024); break;
		case 7: ApplyOutputState(output, OUTBe1, OUTKi1, 1024); break;
		case 8: ApplyOutputState(output, OUTBe2, OUTKi2, 256); break;
		case 9: ApplyOutputState(output, OUTBe2, OUTKi2, 1); break;
		case 10: ApplyOutputState(output, OUTBe1, OUTKi1, 512); break;
		case 11: ApplyOutputState(output, OUTBe2, OUTKi2, 4); break;
		case 12: ApplyOutputState(output, OUTBe2, OUTKi2, 2); break;
		case 13: ApplyOutputState(output, OUTBe2, OUTKi2, 16); break;
		case 14: ApplyOutputState(output, OUTBe2, OUTKi2, 8); break;
		case 15: ApplyOutputState(output, OUTBe1, OUTKi1, 1); break;
		case 16: ApplyOutputState(output, OUTBe2, OUTKi2, 32); break;
		case 17: ApplyOutputState(output, OUTBe2, OUTKi2, 128); break;
		case 18: ApplyOutputState(output, OUTBe2, OUTKi2, 64); break;
		case 19: ApplyOutputState(output, OUTBe1, OUTKi1, 32); break;
		case 20: ApplyOutputState(output, OUTBe3, OUTKi3, 32); break;
		case 21: ApplyOutputState(output, OUTBe3, OUTKi3, 16); break;
		case 22: ApplyOutputState(output, OUTBe3, OUTKi3, 8192); break;
		case 23: ApplyOutputState(output, OUTBe3, OUTKi3, 4096); break;
		case 24: ApplyOutputState(output, OUTBe1, OUTKi1, 128); break;
		case 25: ApplyOutputState(output, OUTBe3, OUTKi3, 4); break;
		case 26: ApplyOutputState(output, OUTBe3, OUTKi3, 2); break;
		case 27: ApplyOutputState(output, OUTBe3, OUTKi3, 512); break;
		case 28: ApplyOutputState(output, OUTBe1, OUTKi1, 32768); break;
		case 29: ApplyOutputState(output, OUTBe1, OUTKi1, 64); break;
		case 30: ApplyOutputState(output, OUTBe3, OUTKi3, 8); break;
		case 31: ApplyOutputState(output, OUTBe3, OUTKi3, 1); break;
		case 32: ApplyOutputState(output, OUTBe3, OUTKi3, 1024); break;
		case 33: ApplyOutputState(output, OUTBe2, OUTKi2, 32768); break;
		case 34: ApplyOutputState(output, OUTBe2, OUTKi2, 16384); break;
		case 35: ApplyOutputState(output, OUTBe3, OUTKi3, 32768); break;
		case 36: ApplyOutputState(output, OUTBe3, OUTKi3, 16384); break;
		case 37: ApplyOutputState(output, OUTBe1, OUTKi1, 4); break;
		case 38: ApplyOutputState(output, OUTBe3, OUTKi3, 2048); break;
		case 39: ApplyOutputState(output, OUTBe1, OUTKi1, 16); break;
		case 40: ApplyOutputState(output, OUTBe1, OUTKi1, 8); break;
		case 41: ApplyOutputState(output, OUTBe1, OUTKi1, 16384); break;
		}
	}

	/// <summary>
	/// Maps each listed value to 1 to 40 and anything else to 0. Listed values come in adjacent
	/// pairs (1839 gives 1 and 1840 gives 2), and each pair after the first is 256 above the last,
	/// except that 3120 jumps to 4143.
	/// </summary>
	internal static int CommCheck(int x)
	{
		switch (x)
		{
		case 1839: return 1;
		case 1840: return 2;
		case 2095: return 3;
		case 2096: return 4;
		case 2351: return 5;
		case 2352: return 6;
		case 2607: return 7;
		case 2608: return 8;
		case 2863: return 9;
		case 2864: return 10;
		case 3119: return 11;
		case 3120: return 12;
		case 4143: return 13;
		case 4144: return 14;
		case 4399: return 15;
		case 4400: return 16;
		case 4655: return 17;
		case 4656: return 18;
		case 4911: return 19;
		case 4912: return 20;
		case 5167: return 21;
		case 5168: return 22;
		case 5423: return 23;
		case 5424: return 24;
		case 5679: return 25;
		case 5680: return 26;
		case 5935: return 27;
		case 5936: return 28;
		case 6191: return 29;
		case 6192: return 30;
		case 6447: return 31;
		case 6448: return 32;
		case 6703: return 33;
		case 6704: return 34;
		case 6959: return 35;
		case 6960: return 36;
		case 7215: return 37;
		case 7216: return 38;
		case 7471: return 39;
		case 7472: return 40;
		default: return 0;
		}
	}

	/// <summary>
	/// Seeds CodeKey exactly as CodeKi does for a packet ID equal to Key, and throws away the same
	/// two values, so the next GetCode results match the bytes CodeKi subtracts for that ID.
	/// </summary>
	internal static void SetKey(int Key)
	{
		CodeKey = (uint)(Key + 538181632);
		GetCode();
		GetCode();
	}

	/// <summary>
	/// Decodes a packet in place and checks it. Bytes 4 and 5 carry the packet ID in plain form,
	/// high byte first: 0x01, 0x2C gives 300. The ID seeds the key, and each GetCode value is
	/// subtracted from one data byte, in a fixed order. The buffer must hold at least these six
	/// bytes and the two checksum bytes.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CodeKi(byte* ETHData, int DLenght)
	{
		PacketID = (ushort)((ETHData[4] << 8) + ETHData[5]);
		CodeKey = PacketID + 538181632u;
		GetCode();
		GetCode();
		// Bytes 0 to 2 are decoded first and must come out as 35, 45 and 62. If any differs the
		// method returns false with byte 3 onward still encoded.
		byte first = (byte)(ETHData[0] - GetCode());
		ETHData[0] = first;
		byte second = (byte)(ETHData[1] - GetCode());
		ETHData[1] = second;
		byte third = (byte)(ETHData[2] - GetCode());
		ETHData[2] = third;
		if (first != 35 || second != 45 || third != 62)
		{
			return false;
		}
		// Byte 3 takes the next key value, then bytes 6 to the end take the following ones; bytes
		// 4 and 5 take none. Reordering these steps shifts the key stream and garbles every byte
		// after the change.
		ETHData[3] = (byte)(ETHData[3] - GetCode());
		for (ushort index = 6; index < DLenght; index++)
		{
			ETHData[index] = (byte)(ETHData[index] - GetCode());
		}
		// The checksum is the 16-bit sum, wrapping past 65535, of every byte before the last two,
		// including the plain ID bytes. It must equal the last two decoded bytes read high byte
		// first.
		ushort sum = 0;
		int checkedLength = DLenght - 2;
		for (ushort index = 0; index < checkedLength; index++)
		{
			sum = (ushort)(ETHData[index] + sum);
		}
		return sum == (ushort)((ETHData[DLenght - 2] << 8) + ETHData[DLenght - 1]);
	}

	/// <summary>
	/// Turns a port and pin into a single number, or 0 when the pair is not mapped. For each MBNUM
	/// the mapped pairs are exactly those InpCheck accepts. MBNUM 10 port 4 pin 13 gives 1, and
	/// MBNUM 4 port 4 pin 5 gives 26.
	/// </summary>
	internal static int KonvInp(int Pin, int Port)
	{
		if (MBNUM == 10)
		{
			switch (Port - 1)
			{
			case 0:
				if (Pin == 2)
				{
					return 43;
				}
				if (Pin == 15)
				{
					return 42;
				}
				if (Pin == 3)
				{
					return 45;
				}
				if (Pin == 4)
				{
					return 44;
				}
				if (Pin == 5)
				{
					return 46;
				}
				if (Pin == 6)
				{
					return 47;
				}
				if (Pin == 7)
				{
					return 48;
				}
				if (Pin == 8)
				{
					return 49;
				}
				if (Pin == 9)
				{
					return 50;
				}
				if (Pin == 10)
				{
					return 51;
				}
				if (Pin == 11)
				{
					return 53;
				}
				if (Pin == 12)
				{
					return 52;
				}
				if (Pin == 13)
				{
					return 54;
				}
				return 0;
			case 1:
				if (Pin == 15)
				{
					return 39;
				}
				if (Pin == 10)
				{
					return 36;
				}
				if (Pin == 11)
				{
					return 38;
				}
				if (Pin == 12)
				{
					return 41;
				}
				if (Pin == 13)
				{
					return 40;
				}
				return 0;
			case 2:
				if (Pin == 15)
				{
					return 13;
				}
				if (Pin == 10)
				{
					return 32;
				}
				if (Pin == 11)
				{
					return 35;
				}
				if (Pin == 12)
				{
					return 34;
				}
				if (Pin == 13)
				{
					return 37;
				}
				return 0;
			case 3:
				if (Pin == 2)
				{
					return 9;
				}
				if (Pin == 15)
				{
					return 14;
				}
				if (Pin == 3)
				{
					return 10;
				}
				if (Pin == 4)
				{
					return 11;
				}
				if (Pin == 5)
				{
					return 12;
				}
				if (Pin == 6)
				{
					return 8;
				}
				if (Pin == 7)
				{
					return 7;
				}
				if (Pin == 8)
				{
					return 6;
				}
				if (Pin == 9)
				{
					return 5;
				}
				if (Pin == 10)
				{
					return 4;
				}
				if (Pin == 11)
				{
					return 3;
				}
				if (Pin == 12)
				{
					return 2;
				}
				if (Pin == 13)
				{
					return 1;
				}
				return 0;
			case 4:
				if (Pin == 2)
				{
					return 28;
				}
				if (Pin == 15)
				{
					return 15;
				}
				if (Pin == 3)
				{
					return 27;
				}
				if (Pin == 4)
				{
					return 25;
				}
				if (Pin == 5)
				{
					return 26;
				}
				if (Pin == 6)
				{
					return 23;
				}
				if (Pin == 7)
				{
					return 24;
				}
				if (Pin == 8)
				{
					return 21;
				}
				if (Pin == 9)
				{
					return 22;
				}
				if (Pin == 10)
				{
					return 19;
				}
				if (Pin == 11)
				{
					return 20;
				}
				if (Pin == 12)
				{
					return 17;
				}
				if (Pin == 13)
				{
					return 18;
				}
				return 0;
			}
			return 0;
		}
		if (MBNUM == 4)
		{
			switch (Port - 1)
			{
			case 0:
				if (Pin == 10)
				{
					return 54;
				}
				if (Pin == 11)
				{
					return 52;
				}
				if (Pin == 12)
				{
					return 53;
				}
				if (Pin == 13)
				{
					return 51;
				}
				if (Pin == 15)
				{
					return 50;
				}
				return 0;
			case 1:
				if (Pin == 2)
				{
					return 48;
				}
				if (Pin == 3)
				{
					return 47;
				}
				if (Pin == 4)
				{
					return 46;
				}
				if (Pin == 5)
				{
					return 45;
				}
				if (Pin == 6)
				{
					return 44;
				}
				if (Pin == 7)
				{
					return 43;
				}
				if (Pin == 8)
				{
					return 42;
				}
				if (Pin == 9)
				{
					return 41;
				}
				if (Pin == 10)
				{
					return 40;
				}
				if (Pin == 11)
				{
					return 39;
				}
				if (Pin == 12)
				{
					return 38;
				}
				if (Pin == 13)
				{
					return 37;
				}
				if (Pin == 15)
				{
					return 36;
				}
				return 0;
			case 2:
				if (Pin == 2)
				{
					return 49;
				}
				if (Pin == 3)
				{
					return 35;
				}
				if (Pin == 4)
				{
					return 34;
				}
				if (Pin == 5)
				{
					return 33;
				}
				if (Pin == 6)
				{
					return 32;
				}
				if (Pin == 7)
				{
					return 31;
				}
				if (Pin == 8)
				{
					return 30;
				}
				if (Pin == 9)
				{
					return 29;
				}
				if (Pin == 10)
				{
					return 27;
				}
				if (Pin == 11)
				{
					return 28;
				}
				if (Pin == 12)
				{
					return 4;
				}
				if (Pin == 13)
				{
					return 15;
				}
				if (Pin == 15)
				{
					return 1;
				}
				return 0;
			case 3:
				if (Pin == 5)
				{
					return 26;
				}
				if (Pin == 6)
				{
					return 14;
				}
				if (Pin == 7)
				{
					return 25;
				}
				if (Pin == 8)
				{
					return 13;
				}
				if (Pin == 9)
				{
					return 24;
				}
				if (Pin == 10)
				{
					return 12;
				}
				if (Pin == 11)
				{
					return 23;
				}
				if (Pin == 12)
				{
					return 11;
				}
				if (Pin == 13)
				{
					return 22;
				}
				if (Pin == 14)
				{
					return 10;
				}
				if (Pin == 15)
				{
					return 21;
				}
				if (Pin == 16)
				{
					return 9;
				}
				if (Pin == 25)
				{
					return 20;
				}
				if (Pin == 26)
				{
					return 8;
				}
				if (Pin == 27)
				{
					return 19;
				}
				if (Pin == 28)
				{
					return 7;
				}
				if (Pin == 29)
				{
					return 18;
				}
				if (Pin == 30)
				{
					return 6;
				}
				if (Pin == 31)
				{
					return 17;
				}
				if (Pin == 32)
				{
					return 5;
				}
				if (Pin == 33)
				{
					return 16;
				}
				return 0;
			}
			return 0;
		}
		// Any other MBNUM passes port 1 pins 1 to 54 through unchanged, so pin 30 gives 30.
		if (Port == 1 && Pin >= 1 && Pin <= 54)
		{
			return Pin;
		}
		return 0;
	}

	/// <summary>
	/// Output counterpart of KonvInp. It maps exactly the pairs OutCheck accepts for each MBNUM and
	/// returns 0 for the rest. MBNUM 10 port 2 pin 6 gives 1; MBNUM 4 maps nothing on port 4.
	/// </summary>
	internal static int KonvOut(int Pin, int Port)
	{
		if (MBNUM == 10)
		{
			switch (Port - 1)
			{
			case 0:
				if (Pin == 1)
				{
					return 36;
				}
				if (Pin == 14)
				{
					return 37;
				}
				if (Pin == 16)
				{
					return 35;
				}
				if (Pin == 17)
				{
					return 34;
				}
				return 0;
			case 1:
				if (Pin == 1)
				{
					return 10;
				}
				if (Pin == 14)
				{
					return 11;
				}
				if (Pin == 2)
				{
					return 9;
				}
				if (Pin == 3)
				{
					return 7;
				}
				if (Pin == 16)
				{
					return 8;
				}
				if (Pin == 4)
				{
					return 4;
				}
				if (Pin == 17)
				{
					return 6;
				}
				if (Pin == 5)
				{
					return 2;
				}
				if (Pin == 6)
				{
					return 1;
				}
				if (Pin == 7)
				{
					return 3;
				}
				if (Pin == 8)
				{
					return 5;
				}
				if (Pin == 9)
				{
					return 33;
				}
				return 0;
			case 2:
				if (Pin == 1)
				{
					return 23;
				}
				if (Pin == 14)
				{
					return 22;
				}
				if (Pin == 2)
				{
					return 21;
				}
				if (Pin == 3)
				{
					return 20;
				}
				if (Pin == 16)
				{
					return 19;
				}
				if (Pin == 4)
				{
					return 18;
				}
				if (Pin == 17)
				{
					return 17;
				}
				if (Pin == 5)
				{
					return 16;
				}
				if (Pin == 6)
				{
					return 15;
				}
				if (Pin == 7)
				{
					return 14;
				}
				if (Pin == 8)
				{
					return 13;
				}
				if (Pin == 9)
				{
					return 12;
				}
				return 0;
			case 3:
				if (Pin == 1)
				{
					return 27;
				}
				if (Pin == 14)
				{
					return 29;
				}
				if (Pin == 16)
				{
					return 28;
				}
				if (Pin == 17)
				{
					return 25;
				}
				return 0;
			case 4:
				if (Pin == 1)
				{
					return 38;
				}
				if (Pin == 14)
				{
					return 40;
				}
				if (Pin == 16)
				{
					return 24;
				}
				if (Pin == 17)
				{
					return 26;
				}
				return 0;
			}
			return 0;
		}
		if (MBNUM == 4)
		{
			switch (Port - 1)
			{
			case 0:
				if (Pin == 1)
				{
					return 1;
				}
				if (Pin == 2)
				{
					return 2;
				}
				if (Pin == 3)
				{
					return 3;
				}
				if (Pin == 4)
				{
					return 4;
				}
				if (Pin == 5)
				{
					return 5;
				}
				if (Pin == 6)
				{
					return 6;
				}
				if (Pin == 7)
				{
					return 7;
				}
				if (Pin == 8)
				{
					return 8;
				}
				if (Pin == 9)
				{
					return 9;
				}
				if (Pin == 14)
				{
					return 10;
				}
				if (Pin == 16)
				{
					return 11;
				}
				if (Pin == 17)
				{
					return 12;
				}
				return 0;
			case 1:
				if (Pin == 1)
				{
					return 39;
				}
				if (Pin == 14)
				{
					return 13;
				}
				if (Pin == 16)
				{
					return 40;
				}
				if (Pin == 17)
				{
					return 14;
				}
				return 0;
			case 2:
				if (Pin == 1)
				{
					return 41;
				}
				if (Pin == 14)
				{
					return 37;
				}
				if (Pin == 16)
				{
					return 26;
				}
				if (Pin == 17)
				{
					return 38;
				}
				return 0;
			case 3:
				return 0;
			case 4:
				if (Pin == 5)
				{
					return 15;
				}
				if (Pin == 6)
				{
					return 27;
				}
				if (Pin == 7)
				{
					return 16;
				}
				if (Pin == 8)
				{
					return 28;
				}
				if (Pin == 9)
				{
					return 17;
				}
				if (Pin == 10)
				{
					return 29;
				}
				if (Pin == 11)
				{
					return 18;
				}
				if (Pin == 12)
				{
					return 30;
				}
				if (Pin == 13)
				{
					return 19;
				}
				if (Pin == 14)
				{
					return 31;
				}
				if (Pin == 15)
				{
					return 20;
				}
				if (Pin == 16)
				{
					return 32;
				}
				if (Pin == 25)
				{
					return 21;
				}
				if (Pin == 26)
				{
					return 33;
				}
				if (Pin == 27)
				{
					return 22;
				}
				if (Pin == 28)
				{
					return 34;
				}
				if (Pin == 29)
				{
					return 23;
				}
				if (Pin == 30)
				{
					return 35;
				}
				if (Pin == 31)
				{
					return 24;
				}
				if (Pin == 32)
				{
					return 36;
				}
				if (Pin == 33)
				{
					return 25;
				}
				return 0;
			}
			return 0;
		}
		// Any other MBNUM passes port 1 pins 1 to 41 through unchanged.
		if (Port == 1 && Pin >= 1 && Pin <= 41)
		{
			return Pin;
		}
		return 0;
	}

	/// <summary>
	/// Accepts digits only, with a value from 1000 to 2255. On success the box gets the normal
	/// window color and the value is returned. Otherwise, including empty text or a number too
	/// large for int, the box turns red and 0 is returned. "1500" gives 1500, "999" gives 0.
	/// </summary>
	private static int ReadDroAddress(TextBoxBase textBox)
	{
		if (Regex.IsMatch(textBox.Text, "^[0-9]*$") && textBox.Text != "" && int.TryParse(textBox.Text, out int value) && value > 999 && value < 2256)
		{
			textBox.BackColor = SystemColors.Window;
			return int.Parse(textBox.Text);
		}
		textBox.BackColor = Color.Red;
		return 0;
	}

	/// <summary>
	/// Combines the high and low bytes, takes off 10, clamps negative results to 0, then scales by
	/// 4096/4085 and caps at 4095. Hi 8, Lo 0 gives 2038, which scales to 2043.49 and truncates to
	/// 2043; Hi 15, Lo 255 gives 4085, which scales to 4096 and is capped to 4095.
	/// </summary>
	internal static int AnalKonv(int Hi, int Lo)
	{
		int result = Lo + Hi * 256 - 10;
		if (result < 0)
		{
			return 0;
		}
		double scaled = result / 4085.0 * 4096.0;
		if (scaled > 4095.0)
		{
			scaled = 4095.0;
		}
		return (int)scaled;
	}

	/// <summary>
	/// Numbers pins 1 to 49 across ports 1 to 5, with no MBNUM check. Port 1 pins 2 to 13 and 15
	/// give 1 to 13, ports 2 and 3 pins 10 to 13 and 15 give 14 to 18 and 19 to 23, and ports 4 and
	/// 5 give 24 to 36 and 37 to 49. Pin 1, pin 14, pin 0 and port 0 give 0.
	/// </summary>
	internal static int PPToL(int Pin, int Port)
	{
		if (Port == 0)
		{
			return 0;
		}
		if (Port == 1)
		{
			if (Pin == 0)
			{
				return 0;
			}
			if (Pin == 2)
			{
				return 1;
			}
			if (Pin == 3)
			{
				return 2;
			}
			if (Pin == 4)
			{
				return 3;
			}
			if (Pin == 5)
			{
				return 4;
			}
			if (Pin == 6)
			{
				return 5;
			}
			if (Pin == 7)
			{
				return 6;
			}
			if (Pin == 8)
			{
				return 7;
			}
			if (Pin == 9)
			{
				return 8;
			}
			if (Pin == 10)
			{
				return 9;
			}
			if (Pin == 11)
			{
				return 10;
			}
			if (Pin == 12)
			{
				return 11;
			}
			if (Pin == 13)
			{
				return 12;
			}
			if (Pin == 15)
			{
				return 13;
			}
			return 0;
		}
		else
		{
			if (Port == 2)
			{
				if (Pin == 0)
				{
					return 0;
				}
				if (Pin == 10)
				{
					return 14;
				}
				if (Pin == 11)
				{
					return 15;
				}
				if (Pin == 12)
				{
					return 16;
				}
				if (Pin == 13)
				{
					return 17;
				}
				if (Pin == 15)
				{
					return 18;
				}
				return 0;
			}
			if (Port == 3)
			{
				if (Pin == 0)
				{
					return 0;
				}
				if (Pin == 10)
				{
					return 19;
				}
				if (Pin == 11)
				{
					return 20;
				}
				if (Pin == 12)
				{
					return 21;
				}
				if (Pin == 13)
				{
					return 22;
				}
				if (Pin == 15)
				{
					return 23;
				}
				return 0;
			}
			else
			{
				if (Port == 4)
				{
					if (Pin == 0)
					{
						return 0;
					}
					if (Pin == 2)
					{
						return 24;
					}
					if (Pin == 3)
					{
						return 25;
					}
					if (Pin == 4)
					{
						return 26;
					}
					if (Pin == 5)
					{
						return 27;
					}
					if (Pin == 6)
					{
						return 28;
					}
					if (Pin == 7)
					{
						return 29;
					}
					if (Pin == 8)
					{
						return 30;
					}
					if (Pin == 9)
					{
						return 31;
					}
					if (Pin == 10)
					{
						return 32;
					}
					if (Pin == 11)
					{
						return 33;
					}
					if (Pin == 12)
					{
						return 34;
					}
					if (Pin == 13)
					{
						return 35;
					}
					if (Pin == 15)
					{
						return 36;
					}
					return 0;
				}
				if (Port == 5)
				{
					if (Pin == 0)
					{
						return 0;
					}
					if (Pin == 2)
					{
						return 37;
					}
					if (Pin == 3)
					{
						return 38;
					}
					if (Pin == 4)
					{
						return 39;
					}
					if (Pin == 5)
					{
						return 40;
					}
					if (Pin == 6)
					{
						return 41;
					}
					if (Pin == 7)
					{
						return 42;
					}
					if (Pin == 8)
					{
						return 43;
					}
					if (Pin == 9)
					{
						return 44;
					}
					if (Pin == 10)
					{
						return 45;
					}
					if (Pin == 11)
					{
						return 46;
					}
					if (Pin == 12)
					{
						return 47;
					}
					if (Pin == 13)
					{
						return 48;
					}
					if (Pin == 15)
					{
						return 49;
					}
				}
				return 0;
			}
		}
	}

	/// <summary>
	/// Passes its one fixed error code to AtlThrow.
	/// </summary>
	internal static void ThrowOutOfMemory()
	{
		AtlThrow(-2147024882);
	}

	/// <summary>
	/// Makes the string's buffer uniquely owned and at least nLength long. The header sits 16 bytes
	/// before the character pointer: the length is at +4, the allocated size at +8 and the
	/// reference count at +12. nLength is first raised to the current length if smaller, so the
	/// string's contents always fit.
	/// </summary>
	internal unsafe static void EnsureWritable(ATL.CStringT* str, int nLength)
	{
		ATL.CStringData* data = (ATL.CStringData*)(*(int*)str - 16);
		int length = *(int*)((int)data + 4);
		if (length > nLength)
		{
			nLength = length;
		}
		// A reference count above 1 means the data is shared, so it is forked to the requested
		// size instead of resized in place.
		if (*(int*)((int)data + 12) > 1)
		{
			Fork(str, nLength);
			return;
		}
		int allocated = *(int*)((int)data + 8);
		if (allocated >= nLength)
		{
			return;
		}
		// Growth adds 1024 when the allocated size is above 1024 and doubles it otherwise, then
		// takes nLength if that is larger. Allocated 600 with nLength 700 gives 1200; 2000 with
		// 2500 gives 3024; 100 with 500 gives 500.
		int newLength = allocated;
		if (newLength > 1024)
		{
			newLength += 1024;
		}
		else
		{
			newLength <<= 1;
		}
		if (newLength < nLength)
		{
			newLength = nLength;
		}
		Reallocate(str, newLength);
	}
}
