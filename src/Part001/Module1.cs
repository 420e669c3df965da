/*
 * Declares native Win32, Winsock and C runtime imports and implements static entry points that
 * read and write fixed byte offsets inside the Engine and MainPlanner memory blocks. Jog, home,
 * purge and coordinate calls work on six per-axis records spaced 96 bytes apart, and piUpdate,
 * piPurge, piHome and JogOffAxis hold write_mutex while they change shared state, with ETH
 * routines called only while the ETHBusy flag is clear. Pin helpers check and translate port and
 * pin numbers according to the board type in MBNUM (10, 4, or any other value), and OutStateCheck
 * runs OutputState results into SetOut. UI helpers copy dialog text boxes into IndexPrescale and
 * the user DRO fields, while CodeKi decodes a received packet in place with the GetCode sequence
 * seeded from its packet ID and then verifies its checksum.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using static Module1;

namespace Part001;

internal partial class Module1
{
    /// <summary>
    /// SuppressUnmanagedCodeSecurity skips the runtime's permission stack walk on each call. Every
    /// import here sets SetLastError, so a caller can read the Win32 error through
    /// Marshal.GetLastWin32Error right after a failed call. The A-suffixed entries take ANSI
    /// strings as sbyte pointers, so those buffers must be null-terminated single-byte text.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern void Sleep(uint dwMilliseconds);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("shell32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe HINSTANCE__* ShellExecuteA(HWND__* param0, sbyte* param1, sbyte* param2, sbyte* param3, sbyte* param4, int param5);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("advapi32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int RegCloseKey(HKEY__* param0);

    /// <summary>
    /// The msvcrt entries use the Cdecl convention because C runtime functions clean their own
    /// arguments off the stack that way, unlike the Winapi entries from kernel32, user32 and
    /// advapi32.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int rename(sbyte* param0, sbyte* param1);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("urlmon.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int URLDownloadToFileA(IUnknown* param0, sbyte* param1, sbyte* param2, uint param3, IBindStatusCallback* param4);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("advapi32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int RegQueryValueExA([In] HKEY__* param0, [In] sbyte* param1, [Optional][In] uint* param2, [Out][Optional] uint* param3, [Out][Optional] byte* param4, [In] [Out][Optional] uint* param5);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("advapi32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int RegOpenKeyExA([In] HKEY__* param0, [In] sbyte* param1, [Optional][In] uint param2, [In] uint param3, [Out] HKEY__** param4);

    /// <summary>
    /// The secure C runtime copies such as wcstombs_s, memmove_s and memcpy_s take the destination
    /// size as their own argument and fail rather than write past it, so that size must describe
    /// the real buffer.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int wcstombs_s(uint* param0, sbyte* param1, uint param2, char* param3, uint param4);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe void* malloc(uint size);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int WideCharToMultiByte(uint CodePage, uint dwFlags, char* lpWideCharStr, int cchWideChar, sbyte* lpMultiByteStr, int cbMultiByte, sbyte* lpDefaultChar, int* lpUsedDefaultChar);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("user32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int KillTimer([Optional][In] HWND__* param0, [In] uint param1);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe sbyte* _strdup(sbyte* strSource);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int vsprintf_s(sbyte* param0, uint param1, sbyte* param2, sbyte* param3);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int QueryPerformanceFrequency(_LARGE_INTEGER* param0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int QueryPerformanceCounter(_LARGE_INTEGER* param0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("ws2_32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern int WSACleanup();

    [SuppressUnmanagedCodeSecurity]
    [DllImport("ws2_32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe uint WSASocketA(int param0, int param1, int param2, [Optional][In] _WSAPROTOCOL_INFOA* param3, [In] uint param4, [In] uint param5);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("ws2_32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int WSAStartup(ushort param0, [Optional][Out] WSAData* param1);

    /// <summary>
    /// Winsock ignores the first argument of select; it is kept only for compatibility with the
    /// Berkeley signature.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("ws2_32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int select([In] int param0, [Optional][In][Out] fd_set* param1, [Optional][In][Out] fd_set* param2, [Optional][In][Out] fd_set* param3, [Optional][In] timeval* param4);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("ws2_32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int bind(uint param0, [In] sockaddr* param1, int param2);

    /// <summary>
    /// htonl and htons convert host values to network byte order, which the sockaddr fields passed
    /// to bind and sendto expect.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("ws2_32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern uint htonl(uint param0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("ws2_32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int setsockopt(uint param0, int param1, int param2, [In][Optional] sbyte* param3, int param4);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("ws2_32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern ushort htons(ushort param0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("ws2_32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern uint socket(int param0, int param1, int param2);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("ws2_32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int recvfrom([In] uint param0, sbyte* param1, [In] int param2, [In] int param3, [Optional][Out] sockaddr* param4, [Optional][In][Out] int* param5);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("ws2_32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern int closesocket(uint param0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("ws2_32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int sendto(uint param0, [In][Optional] sbyte* param1, int param2, int param3, [In] sockaddr* param4, int param5);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, SetLastError = true)]
    public static extern int rand();

    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern uint GetTickCount();

    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int ReleaseMutex([Optional] void* param0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe void* CreateMutexA([Optional] _SECURITY_ATTRIBUTES* lpMutexAttributes, int bInitialOwner, [Optional][In] sbyte* lpName);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int SetProcessPriorityBoost([Optional] void* param0, int param1);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int SetThreadPriority([In] void* param0, int param1);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe void* GetCurrentProcess();

    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int SetPriorityClass([In] void* param0, uint param1);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("user32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int InsertMenuA([Optional] HMENU__* param0, uint param1, uint param2, [Optional][In] uint param3, [Optional][In] sbyte* param4);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("user32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int GetMenuItemInfoA([In] HMENU__* param0, uint param1, int param2, [In] [Out] tagMENUITEMINFOA* param3);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("user32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int GetMenuItemCount([Optional] HMENU__* param0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("user32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe HMENU__* GetMenu([In] HWND__* param0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("user32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe void* LoadImageA([Optional][In] HINSTANCE__* param0, [Optional][In] sbyte* param1, [In] uint param2, int param3, int param4, [In] uint param5);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe HINSTANCE__* GetModuleHandleA([Optional][In] sbyte* param0);

    /// <summary>
    /// Callers below pass uint.MaxValue, the INFINITE wait value, so the calling thread blocks
    /// until write_mutex is free, with no timeout.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe uint WaitForSingleObject([In] void* param0, uint param1);

    /// <summary>
    /// The interlocked calls change the int through its address, so that memory must stay fixed for
    /// the call: unmanaged memory or a pinned location.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int InterlockedDecrement([In] [Out] int* param0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int InterlockedIncrement([In] [Out] int* param0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe HRSRC__* FindResourceA([Optional][In] HINSTANCE__* param0, [Optional][In] sbyte* param1, [Optional][In] sbyte* param2);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe uint SizeofResource([Optional][In] HINSTANCE__* param0, [Optional][In] HRSRC__* param1);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe void* LockResource([Optional] void* param0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe void* LoadResource([Optional][In] HINSTANCE__* param0, [Optional][In] HRSRC__* param1);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe void DeleteCriticalSection([Out] _RTL_CRITICAL_SECTION* param0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int memmove_s([In] void* param0, uint param1, [In] void* param2, uint param3);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe int memcpy_s(void* param0, uint param1, void* param2, uint param3);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, SetLastError = true)]
    public static extern unsafe void free(void* block);

    /// <summary>
    /// MegszRutin runs entirely inside write_mutex, so it cannot overlap purge, home or jog-off
    /// calls that take the same mutex.
    /// </summary>
    internal static unsafe void piUpdate()
    {
        WaitForSingleObject(write_mutex, uint.MaxValue);
        MegszRutin();
        ReleaseMutex(write_mutex);
    }

    /// <summary>
    /// The planner flag chooses the unit of time: when it is zero the value is read as seconds and
    /// scaled to milliseconds; otherwise it is used as given.
    /// </summary>
    internal static unsafe void piDoDwell(double time)
    {
        if (*((byte*)MainPlanner + 1171517) == 0)
        {
            time = time * 1000d;
        }
        // 200 ms is taken off the request and the result clamped at zero. Example: 1.5 s becomes
        // 1500 then 1300; 0.1 s becomes 100, then -100, then 0. The int cast truncates, so 1.2345
        // s gives 1234 and then 1034.
        DwellTime = (int)time - 200;
        if (DwellTime < 0)
        {
            DwellTime = 0;
        }
        // The start tick is recorded so elapsed time can be measured against DwellTime, and the
        // same dwell length is copied into the engine block.
        DwellStartTime = (int)GetTickCount();
        *(int*)((byte*)Engine + 166476) = DwellTime;
    }

    /// <summary>
    /// Only raises the ParamLoad and Stop flags; no reset work happens here.
    /// </summary>
    internal static void piReset()
    {
        ParamLoad = true;
        Stop = true;
    }

    internal static void piJogOn(short axis, short dir, double speed)
    {
        JogOnAxis(axis, dir, speed);
    }

    /// <summary>
    /// Clears the jog byte in this axis's 96-byte record, then scans all six records. If no axis is
    /// still jogging, the engine byte at 163910 is set. The per-axis stop is then sent through
    /// JogOffAxis.
    /// </summary>
    internal static unsafe void piJogOff(short axis)
    {
        byte* engine = (byte*)Engine;
        injog = false;
        engine[163956 + axis * 96] = 0;
        for (int a = 0; a < 6; a++)
        {
            if (engine[163956 + a * 96] != 0)
            {
                injog = true;
            }
        }
        if (!injog)
        {
            engine[163910] = 1;
        }
        JogOffAxis(axis);
    }

    /// <summary>
    /// Each flag bit selects one axis, from bit 0 for X up to bit 5 for C. Example: flags 5
    /// refreshes X and Z only. The whole body runs under write_mutex.
    /// </summary>
    internal static unsafe void piPurge(short flags)
    {
        WaitForSingleObject(write_mutex, uint.MaxValue);
        if ((flags & 1) != 0)
        {
            Xp16 = PurgeAxisPosition(0);
        }
        if ((flags & 2) != 0)
        {
            Yp16 = PurgeAxisPosition(1);
        }
        if ((flags & 4) != 0)
        {
            Zp16 = PurgeAxisPosition(2);
        }
        if ((flags & 8) != 0)
        {
            Ap16 = PurgeAxisPosition(3);
        }
        if ((flags & 16) != 0)
        {
            Bp16 = PurgeAxisPosition(4);
        }
        if ((flags & 32) != 0)
        {
            Cp16 = PurgeAxisPosition(5);
        }
        // CoordLoad rereads all six position words and rewrites every offset and every *p16 field.
        // Purged axes therefore get the same values assigned just above, and unpurged axes get
        // their current engine positions.
        CoordLoad();
        // The ETHBusy guard keeps the ETH calls from running again if they come back into this code; it
        // is set only around the call.
        if (!ETHBusy)
        {
            ETHBusy = true;
            ETHSzLimitLoad();
            ETHBusy = false;
        }
        ReleaseMutex(write_mutex);
    }

    /// <summary>
    /// When the engine flag for this axis at 166633 is set, the axis position word is overwritten
    /// from the matching 4-byte entry of the table at 167096. Either way the function returns the
    /// position word as it stands afterwards.
    /// </summary>
    private static unsafe int PurgeAxisPosition(int axis)
    {
        byte* engine = (byte*)Engine;
        int* position = (int*)(engine + 163920 + axis * 96);
        if (engine[166633 + axis] != 0)
        {
            *position = *(int*)(engine + 167096 + axis * 4);
        }
        return *position;
    }

    /// <summary>
    /// Only raises the Probe flag; the probing itself is not started here.
    /// </summary>
    internal static void piProbe()
    {
        Probe = true;
    }

    /// <summary>
    /// Homing is refused silently unless the two ints at 163844 and 163840 are equal and both guard
    /// bytes at 163908 and 167278 are zero.
    /// </summary>
    internal static unsafe void piHome(short axis)
    {
        byte* engine = (byte*)Engine;
        if (*(int*)(engine + 163844) != *(int*)(engine + 163840) || engine[163908] != 0 || engine[167278] != 0)
        {
            return;
        }
        // axisData points at this axis's 96-byte record, so adding a base offset such as 164009
        // reads that field for the chosen axis.
        byte* axisData = engine + axis * 96;
        // When the record's byte at 164009 is set, the axis is not homed itself. If the entry at
        // 166553 indexed by the record's int at 164012 is set, the axis's own entry in that array
        // is set as well. The record's byte at 163964 is cleared and the function returns before
        // the mutex is taken.
        if (axisData[164009] != 0)
        {
            if (engine[*(int*)(axisData + 164012) + 166553] != 0)
            {
                engine[axis + 166553] = 1;
            }
            axisData[163964] = 0;
            return;
        }
        HomeAxis = (uint)axis;
        WaitForSingleObject(write_mutex, uint.MaxValue);
        byte* planner = (byte*)MainPlanner;
        // With the planner byte at 2745206 set, axis is read as a bit mask rather than an index.
        // Example: axis 5 sets bits 0 and 2, so axes 0 and 2 get their flag set and their position
        // word copied from the table at 167096.
        if (planner[2745206] != 0)
        {
            for (int i = 0; i < 6; i++)
            {
                if (((axis >> i) & 1) != 0)
                {
                    engine[166553 + i] = 1;
                    *(int*)(engine + 163920 + i * 96) = *(int*)(engine + 167096 + i * 4);
                }
            }
        }
        else
        {
            // The speed is the per-axis int times the per-axis double, divided by 100. Example: 50
            // times 2000.0 gives 1000.
            HomeSpeed = *(int*)(planner + 801584 + axis * 4) * *(double*)(planner + 586952 + axis * 8) / 100d;
            if (!ETHBusy)
            {
                ETHBusy = true;
                ETHHomeOn();
                ETHBusy = false;
            }
            // The home run is started: the planner and engine flags are set, HomeRun is raised,
            // the record is marked at 163964, and this axis's entry at 166553 is cleared.
            planner[2384336] = 0;
            engine[166784] = 1;
            HomeRun = true;
            axisData[163964] = 1;
            engine[166553 + axis] = 0;
            // These three tests read the fields at 164009 and 164012 in the records of axes 3, 4
            // and 5. Any of those axes whose flag is set and whose stored index equals HomeAxis
            // gets its entry at 166553 cleared as well, matching the early-return branch above.
            if (engine[164297] != 0 && *(int*)(engine + 164300) == (int)HomeAxis)
            {
                engine[166556] = 0;
            }
            if (engine[164393] != 0 && *(int*)(engine + 164396) == (int)HomeAxis)
            {
                engine[166557] = 0;
            }
            if (engine[164489] != 0 && *(int*)(engine + 164492) == (int)HomeAxis)
            {
                engine[166558] = 0;
            }
        }
        ReleaseMutex(write_mutex);
    }

    /// <summary>
    /// Axis 6 stands for all axes and sends ETHJogOff for indexes 0 through 5. Any other value is
    /// passed on unchanged. Both paths run under write_mutex.
    /// </summary>
    internal static unsafe void JogOffAxis(short axis)
    {
        WaitForSingleObject(write_mutex, uint.MaxValue);
        if (axis == 6)
        {
            for (short a = 0; a < 6; a++)
            {
                ETHJogOff(a);
            }
        }
        else
        {
            ETHJogOff(axis);
        }
        ReleaseMutex(write_mutex);
    }

    /// <summary>
    /// The message length is counted up to the first zero byte, and a null msg is passed to
    /// SetString with length 0. The target is the string object embedded in MainPlanner at 1161996.
    /// </summary>
    internal static unsafe void SetMachError(sbyte* msg)
    {
        void* errorText = (byte*)MainPlanner + 1161996;
        if (errorText == null)
        {
            return;
        }
        int length = 0;
        if (msg != null)
        {
            while (msg[length] != 0)
            {
                length++;
            }
        }
        SetString((ATL.CStringT*)errorText, msg, length);
    }

    /// <summary>
    /// The six axis positions are read from the per-axis records: 163920 plus 96 for each axis, so
    /// X at 163920 through C at 164400.
    /// </summary>
    internal static unsafe void CoordLoad()
    {
        byte* engine = (byte*)Engine;
        byte* planner = (byte*)MainPlanner;
        int x = *(int*)(engine + 163920);
        int y = *(int*)(engine + 164016);
        int z = *(int*)(engine + 164112);
        int a = *(int*)(engine + 164208);
        int b = *(int*)(engine + 164304);
        int c = *(int*)(engine + 164400);
        Xoffi = x;
        Yoffi = y;
        Zoffi = z;
        // The integer offsets of A, B and C are forced to 0 when the record's byte at 164009 is
        // set, the same field piHome tests. The double offsets below still use the raw position.
        Aoffi = engine[164297] != 0 ? 0 : a;
        Boffi = engine[164393] != 0 ? 0 : b;
        Coffi = engine[164489] != 0 ? 0 : c;
        // Each double offset is the raw position divided by that axis's double at 586904 plus 8
        // per axis. Example: 1600 with a divisor of 800 gives 2.0. A zero divisor yields an
        // infinite or NaN value, not an exception.
        Xoffd = 1d / *(double*)(planner + 586904) * x;
        Yoffd = 1d / *(double*)(planner + 586912) * y;
        Zoffd = 1d / *(double*)(planner + 586920) * z;
        Aoffd = 1d / *(double*)(planner + 586928) * a;
        Boffd = 1d / *(double*)(planner + 586936) * b;
        Coffd = 1d / *(double*)(planner + 586944) * c;
        // The *p16 fields are set to the raw positions for all six axes, whatever the A/B/C flags
        // hold.
        Xp16 = x;
        Yp16 = y;
        Zp16 = z;
        Ap16 = a;
        Bp16 = b;
        Cp16 = c;
        if (!ETHBusy)
        {
            ETHBusy = true;
            ETHCoord();
            ETHBusy = false;
        }
    }

    /// <summary>
    /// Each IndexChange variant handles one dialog: it returns when that dialog is null and
    /// otherwise validates the dialog's textBox1 under its own caption.
    /// </summary>
    internal static void IndexChange()
    {
        if (TELVATIX.MG.xyzDemoDialog != null)
        {
            ApplyIndexPrescale(TELVATIX.MG.xyzDemoDialog.textBox1, "UC300ETH CNC motion controller");
        }
    }

    internal static void IndexChange3()
    {
        if (TELVATIX.MG.MK44A != null)
        {
            ApplyIndexPrescale(TELVATIX.MG.MK44A.textBox1, "UC300 CNC motion controller");
        }
    }

    internal static void IndexChange1()
    {
        if (TELVATIX.MG.UC3005lpt != null)
        {
            ApplyIndexPrescale(TELVATIX.MG.UC3005lpt.textBox1, "UC300 CNC motion controller");
        }
    }

    /// <summary>
    /// The digits-only pattern also matches empty text. Empty text alone shows a message box before
    /// IndexPrescale and the box are reset to 1.
    /// </summary>
    private static void ApplyIndexPrescale(TextBox box, string caption)
    {
        int value = 0;
        if (Regex.IsMatch(box.Text, "^[0-9]*$"))
        {
            if (box.Text == "")
            {
                MessageBox.Show("Invalid Index Prescaler number!", caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                box.Text = "1";
                IndexPrescale = 1;
                return;
            }
            // A digit string too large for an int fails TryParse and becomes 0, so it falls into
            // the silent reset below.
            if (!int.TryParse(box.Text, out value))
            {
                value = 0;
            }
        }
        // Only 1 through 999 are kept. Text with non-digits leaves value at 0 and is reset to 1
        // without a message. Example: "1000" resets to 1; "042" sets 42 and the box keeps "042".
        if (value < 1 || value > 999)
        {
            IndexPrescale = 1;
            box.Text = "1";
        }
        else
        {
            IndexPrescale = value;
        }
    }

    /// <summary>
    /// StepCheck and DirCheck read the same enable byte at 163955 in the axis's 96-byte record, but
    /// different port and pin bytes.
    /// </summary>
    internal static unsafe bool StepCheck(sbyte Ax)
    {
        return CheckPinAssignment((byte*)Engine + Ax * 96, 163955, 163930, 163928);
    }

    internal static unsafe bool DirCheck(sbyte Ax)
    {
        return CheckPinAssignment((byte*)Engine + Ax * 96, 163955, 163931, 163929);
    }

    /// <summary>
    /// Output records are 5 bytes apart, unlike the 96-byte axis records, with the enable byte at
    /// 165440, pin at 165441 and port at 165442, the same layout OutStateCheck and SetOut use.
    /// </summary>
    internal static unsafe bool OutCheck(sbyte Ax)
    {
        return CheckPinAssignment((byte*)Engine + Ax * 5, 165440, 165442, 165441);
    }

    /// <summary>
    /// Returns false when the enable byte is zero. Otherwise the port and pin are checked against
    /// the board type in MBNUM. Pins 1, 14, 16 and 17 count as control pins.
    /// </summary>
    private static unsafe bool CheckPinAssignment(byte* record, int enabledOffset, int portOffset, int pinOffset)
    {
        if (record[enabledOffset] == 0)
        {
            return false;
        }
        sbyte port = (sbyte)record[portOffset];
        sbyte pin = (sbyte)record[pinOffset];
        bool controlPin = pin == 1 || pin == 14 || pin == 16 || pin == 17;
        // Board 10: ports 1, 4 and 5 accept only control pins; ports 2 and 3 also accept pins 1
        // through 9. Any other port is rejected.
        if (MBNUM == 10)
        {
            switch (port)
            {
                case 1:
                case 4:
                case 5:
                    return controlPin;
                case 2:
                case 3:
                    return (pin > 0 && pin < 10) || controlPin;
                default:
                    return false;
            }
        }
        // Board 4: port 1 accepts pins 1 through 9 and control pins, ports 2 and 3 accept only
        // control pins, and port 5 accepts 5 through 16 or 25 through 33. Example: port 5, pin 20
        // returns false.
        if (MBNUM == 4)
        {
            switch (port)
            {
                case 1:
                    return (pin > 0 && pin < 10) || controlPin;
                case 2:
                case 3:
                    return controlPin;
                case 5:
                    return (pin > 4 && pin < 17) || (pin > 24 && pin < 34);
                default:
                    return false;
            }
        }
        // Any other board value accepts only port 1 with pins 1 through 40.
        return port == 1 && pin > 0 && pin < 41;
    }

    /// <summary>
    /// Input records are 16 bytes apart. A zero port, a zero pin or a clear enable byte returns
    /// false before the board type is looked at.
    /// </summary>
    internal static unsafe bool InpCheck(sbyte Ax)
    {
        byte* record = (byte*)Engine + Ax * 16;
        sbyte port = (sbyte)record[164594];
        sbyte pin = (sbyte)record[164593];
        if (port == 0 || pin == 0 || record[164592] == 0)
        {
            return false;
        }
        // commonRange covers pins 2 through 13 plus pin 15.
        bool commonRange = (pin > 1 && pin < 14) || pin == 15;
        // Board 10: ports 1, 4 and 5 take commonRange, while ports 2 and 3 take only 10 through 13
        // or 15.
        if (MBNUM == 10)
        {
            switch (port)
            {
                case 1:
                case 4:
                case 5:
                    return commonRange;
                case 2:
                case 3:
                    return (pin >= 10 && pin <= 13) || pin == 15;
                default:
                    return false;
            }
        }
        // Board 4: port 1 takes 10 through 13 or 15, ports 2 and 3 take commonRange, and port 4
        // takes 5 through 16 or 25 through 33.
        if (MBNUM == 4)
        {
            switch (port)
            {
                case 1:
                    return (pin > 9 && pin < 14) || pin == 15;
                case 2:
                case 3:
                    return commonRange;
                case 4:
                    return (pin > 4 && pin < 17) || (pin > 24 && pin < 34);
                default:
                    return false;
            }
        }
        return port == 1 && pin > 0 && pin < 41;
    }

    /// <summary>
    /// Walks output records 7 through 19 but skips 13 through 15, so ten outputs are refreshed.
    /// Disabled records and pin 0 are skipped. Unlike OutCheck, the port is not tested here; an
    /// unmapped port or pin makes OutputState return -1, which leaves that output untouched.
    /// </summary>
    internal static unsafe void OutStateCheck()
    {
        byte* engine = (byte*)Engine;
        for (int output = 7; output < 20; output++)
        {
            if (output >= 13 && output <= 15)
            {
                continue;
            }
            byte* record = engine + output * 5;
            if (record[165440] == 0)
            {
                continue;
            }
            sbyte pin = (sbyte)record[165441];
            if (pin == 0)
            {
                continue;
            }
            int state = OutputState((sbyte)record[165442], pin);
            if (state >= 0)
            {
                SetOut(output, state);
            }
        }
    }

    /// <summary>
    /// Returns the masked bit of OutS1, OutS2 or OutS3 for the board, port and pin, so an active
    /// bit comes back as its weight, not as 1. Example: board 10, port 2, pin 5 gives OutS2 &amp;
    /// 4096, which is 4096 or 0. Unmapped combinations return -1, which callers must tell apart
    /// from 0.
    /// </summary>
    private static int OutputState(int port, int pin)
    {
        if (MBNUM == 10)
        {
            switch (port)
            {
                case 1:
                    switch (pin)
                    {
                        case 1: return OutS3 & 16384;
                        case 14: return OutS1 & 4;
                        case 16: return OutS3 & 32768;
                        case 17: return OutS2 & 16384;
                    }
                    break;
                case 2:
                    switch (pin)
                    {
                        case 1: return OutS1 & 512;
                        case 2: return OutS2 & 1;
                        case 3: return OutS1 & 1024;
                        case 4: return OutS1 & 2;
                        case 5: return OutS2 & 4096;
                        case 6: return OutS2 & 8192;
                        case 7: return OutS2 & 2048;
                        case 8: return OutS2 & 512;
                        case 9: return OutS2 & 32768;
                        case 14: return OutS2 & 4;
                        case 16: return OutS2 & 256;
                        case 17: return OutS2 & 1024;
                    }
                    break;
                case 3:
                    switch (pin)
                    {
                        case 1: return OutS3 & 4096;
                        case 2: return OutS3 & 16;
                        case 3: return OutS3 & 32;
                        case 4: return OutS2 & 64;
                        case 5: return OutS2 & 32;
                        case 6: return OutS1 & 1;
                        case 7: return OutS2 & 8;
                        case 8: return OutS2 & 16;
                        case 9: return OutS2 & 2;
                        case 14: return OutS3 & 8192;
                        case 16: return OutS1 & 32;
                        case 17: return OutS3 & 4;
                    }
                    break;
                case 4:
                    switch (pin)
                    {
                        case 1: return OutS3 & 512;
                        case 14: return OutS1 & 64;
                        case 16: return OutS1 & 32768;
                        case 17: return OutS3 & 4;
                    }
                    break;
                case 5:
                    switch (pin)
                    {
                        case 1: return OutS3 & 2048;
                        case 14: return OutS1 & 8;
                        case 16: return OutS1 & 128;
                        case 17: return OutS3 & 2;
                    }
                    break;
            }
            return -1;
        }
        // Board 4 maps ports 1, 2, 3 and 5; port 5 covers pins 5 through 16 and 25 through 33.
        if (MBNUM == 4)
        {
            switch (port)
            {
                case 1:
                    switch (pin)
                    {
                        case 1: return OutS2 & 8192;
                        case 2: return OutS2 & 4096;
                        case 3: return OutS2 & 2048;
                        case 4: return OutS1 & 2;
                        case 5: return OutS2 & 512;
                        case 6: return OutS2 & 1024;
                        case 7: return OutS1 & 1024;
                        case 8: return OutS2 & 256;
                        case 9: return OutS2 & 1;
                        case 14: return OutS1 & 512;
                        case 16: return OutS2 & 4;
                        case 17: return OutS2 & 2;
                    }
                    break;
                case 2:
                    switch (pin)
                    {
                        case 1: return OutS1 & 16;
                        case 14: return OutS2 & 16;
                        case 16: return OutS1 & 8;
                        case 17: return OutS2 & 8;
                    }
                    break;
                case 3:
                    switch (pin)
                    {
                        case 1: return OutS1 & 16384;
                        case 14: return OutS1 & 4;
                        case 16: return OutS3 & 2;
                        case 17: return OutS3 & 2048;
                    }
                    break;
                case 5:
                    switch (pin)
                    {
                        case 5: return OutS1 & 1;
                        case 6: return OutS3 & 512;
                        case 7: return OutS2 & 32;
                        case 8: return OutS1 & 32768;
                        case 9: return OutS2 & 128;
                        case 10: return OutS1 & 64;
                        case 11: return OutS2 & 64;
                        case 12: return OutS3 & 8;
                        case 13: return OutS1 & 32;
                        case 14: return OutS3 & 1;
                        case 15: return OutS3 & 32;
                        case 16: return OutS3 & 1024;
                        case 25: return OutS3 & 16;
                        case 26: return OutS2 & 32768;
                        case 27: return OutS3 & 8192;
                        case 28: return OutS2 & 16384;
                        case 29: return OutS3 & 4096;
                        case 30: return OutS3 & 32768;
                        case 31: return OutS1 & 128;
                        case 32: return OutS3 & 16384;
                        case 33: return OutS3 & 4;
                    }
                    break;
            }
            return -1;
        }
        // Any other board value maps only port 1, pins 1 through 41, onto the three state words.
        if (port != 1)
        {
            return -1;
        }
        switch (pin)
        {
            case 1: return OutS2 & 8192;
            case 2: return OutS2 & 4096;
            case 3: return OutS2 & 2048;
            case 4: return OutS1 & 2;
            case 5: return OutS2 & 512;
            case 6: return OutS2 & 1024;
            case 7: return OutS1 & 1024;
            case 8: return OutS2 & 256;
            case 9: return OutS2 & 1;
            case 10: return OutS1 & 512;
            case 11: return OutS2 & 4;
            case 12: return OutS2 & 2;
            case 13: return OutS2 & 16;
            case 14: return OutS2 & 8;
            case 15: return OutS1 & 1;
            case 16: return OutS2 & 32;
            case 17: return OutS2 & 128;
            case 18: return OutS2 & 64;
            case 19: return OutS1 & 32;
            case 20: return OutS3 & 32;
            case 21: return OutS3 & 16;
            case 22: return OutS3 & 8192;
            case 23: return OutS3 & 4096;
            case 24: return OutS1 & 128;
            case 25: return OutS3 & 4;
            case 26: return OutS3 & 2;
            case 27: return OutS3 & 512;
            case 28: return OutS1 & 32768;
            case 29: return OutS1 & 64;
            case 30: return OutS3 & 8;
            case 31: return OutS3 & 1;
            case 32: return OutS3 & 1024;
            case 33: return OutS2 & 32768;
            case 34: return OutS2 & 16384;
            case 35: return OutS3 & 32768;
            case 36: return OutS3 & 16384;
            case 37: return OutS1 & 4;
            case 38: return OutS3 & 2048;
            case 39: return OutS1 & 16;
            case 40: return OutS1 & 8;
            case 41: return OutS1 & 16384;
        }
        return -1;
    }

    /// <summary>
    /// Writes the output's state byte at 165444 in its 5-byte record, taking the inversion byte at
    /// 165443 into account. Any board type other than 10 or 4 writes nothing.
    /// </summary>
    internal static unsafe void SetOut(int x, int i)
    {
        byte* record = (byte*)Engine + x * 5;
        bool inverted;
        if (MBNUM == 10)
        {
            inverted = record[165443] != 0;
            // Board 10 stores 1 when the active state equals the inversion flag. Example: i
            // nonzero and inversion off stores 0.
            record[165444] = (byte)((i != 0) == inverted ? 1 : 0);
        }
        else if (MBNUM == 4)
        {
            inverted = record[165443] != 0;
            // Board 4 uses the opposite sense, an exclusive or. Example: i nonzero and inversion
            // off stores 1; with inversion on it stores 0.
            record[165444] = (byte)((i != 0) != inverted ? 1 : 0);
        }
    }

    /// <summary>
    /// Maps exactly twenty input codes to 1 through 20, in ascending order of code. Any other
    /// value, including 0, returns 0. Example: 2096 returns 4.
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
            default: return 0;
        }
    }

    /// <summary>
    /// Seeds CodeKey from Key plus a fixed constant, then calls GetCode twice and discards both
    /// results. This is the same warm-up CodeKi performs before decoding.
    /// </summary>
    internal static void SetKey(int Key)
    {
        CodeKey = (uint)(Key + 538181632);
        GetCode();
        GetCode();
    }

    /// <summary>
    /// The packet ID is read big-endian from bytes 4 and 5 and seeds the key stream. Those two
    /// bytes are never decoded, because the ID must be readable before the key is known.
    /// </summary>
    internal static unsafe bool CodeKi(byte* ETHData, int DLenght)
    {
        PacketID = (ushort)((ETHData[4] << 8) + ETHData[5]);
        CodeKey = PacketID + 538181632u;
        GetCode();
        GetCode();
        // Each decoded byte takes the next GetCode value in turn, so the order of bytes 0, 1, 2, 3
        // and then 6 onward cannot change without changing every later result. Byte subtraction
        // wraps modulo 256.
        ETHData[0] = (byte)(ETHData[0] - GetCode());
        ETHData[1] = (byte)(ETHData[1] - GetCode());
        ETHData[2] = (byte)(ETHData[2] - GetCode());
        // If the three header bytes do not match after decoding, the method returns false with
        // bytes 3 and 6 onward still encoded.
        if (ETHData[0] != 35 || ETHData[1] != 45 || ETHData[2] != 62)
        {
            return false;
        }
        ETHData[3] = (byte)(ETHData[3] - GetCode());
        // The buffer must hold at least DLenght bytes. The trailing two checksum bytes are decoded
        // along with the payload.
        for (ushort i = 6; i < DLenght; i++)
        {
            ETHData[i] = (byte)(ETHData[i] - GetCode());
        }
        // The checksum is the 16-bit wrapping sum of every byte before the last two, including the
        // plain ID bytes. It is compared with the last two bytes read big-endian. Example: final
        // bytes 0x01 and 0x2C require a sum of 300.
        ushort sum = 0;
        for (ushort i = 0; i < DLenght - 2; i++)
        {
            sum = (ushort)(sum + ETHData[i]);
        }
        return sum == (ushort)((ETHData[DLenght - 2] << 8) + ETHData[DLenght - 1]);
    }

    /// <summary>
    /// Translates an input's port and pin into a flat input number for the board type in MBNUM,
    /// returning 0 for any unmapped pair. Example: board 10, port 4, pin 13 gives 1.
    /// </summary>
    internal static int KonvInp(int Pin, int Port)
    {
        if (MBNUM == 10)
        {
            switch (Port)
            {
                case 1:
                    switch (Pin)
                    {
                        case 2: return 43;
                        case 15: return 42;
                        case 3: return 45;
                        case 4: return 44;
                        case 5: return 46;
                        case 6: return 47;
                        case 7: return 48;
                        case 8: return 49;
                        case 9: return 50;
                        case 10: return 51;
                        case 11: return 53;
                        case 12: return 52;
                        case 13: return 54;
                    }
                    return 0;
                case 2:
                    switch (Pin)
                    {
                        case 15: return 39;
                        case 10: return 36;
                        case 11: return 38;
                        case 12: return 41;
                        case 13: return 40;
                    }
                    return 0;
                case 3:
                    switch (Pin)
                    {
                        case 15: return 13;
                        case 10: return 32;
                        case 11: return 35;
                        case 12: return 34;
                        case 13: return 37;
                    }
                    return 0;
                case 4:
                    switch (Pin)
                    {
                        case 2: return 9;
                        case 15: return 14;
                        case 3: return 10;
                        case 4: return 11;
                        case 5: return 12;
                        case 6: return 8;
                        case 7: return 7;
                        case 8: return 6;
                        case 9: return 5;
                        case 10: return 4;
                        case 11: return 3;
                        case 12: return 2;
                        case 13: return 1;
                    }
                    return 0;
                case 5:
                    switch (Pin)
                    {
                        case 2: return 28;
                        case 15: return 15;
                        case 3: return 27;
                        case 4: return 25;
                        case 5: return 26;
                        case 6: return 23;
                        case 7: return 24;
                        case 8: return 21;
                        case 9: return 22;
                        case 10: return 19;
                        case 11: return 20;
                        case 12: return 17;
                        case 13: return 18;
                    }
                    return 0;
                default:
                    return 0;
            }
        }
        if (MBNUM == 4)
        {
            switch (Port)
            {
                case 1:
                    switch (Pin)
                    {
                        case 10: return 54;
                        case 11: return 52;
                        case 12: return 53;
                        case 13: return 51;
                        case 15: return 50;
                    }
                    return 0;
                case 2:
                    switch (Pin)
                    {
                        case 2: return 48;
                        case 3: return 47;
                        case 4: return 46;
                        case 5: return 45;
                        case 6: return 44;
                        case 7: return 43;
                        case 8: return 42;
                        case 9: return 41;
                        case 10: return 40;
                        case 11: return 39;
                        case 12: return 38;
                        case 13: return 37;
                        case 15: return 36;
                    }
                    return 0;
                case 3:
                    switch (Pin)
                    {
                        case 2: return 49;
                        case 3: return 35;
                        case 4: return 34;
                        case 5: return 33;
                        case 6: return 32;
                        case 7: return 31;
                        case 8: return 30;
                        case 9: return 29;
                        case 10: return 27;
                        case 11: return 28;
                        case 12: return 4;
                        case 13: return 15;
                        case 15: return 1;
                    }
                    return 0;
                case 4:
                    switch (Pin)
                    {
                        case 5: return 26;
                        case 6: return 14;
                        case 7: return 25;
                        case 8: return 13;
                        case 9: return 24;
                        case 10: return 12;
                        case 11: return 23;
                        case 12: return 11;
                        case 13: return 22;
                        case 14: return 10;
                        case 15: return 21;
                        case 16: return 9;
                        case 25: return 20;
                        case 26: return 8;
                        case 27: return 19;
                        case 28: return 7;
                        case 29: return 18;
                        case 30: return 6;
                        case 31: return 17;
                        case 32: return 5;
                        case 33: return 16;
                    }
                    return 0;
                default:
                    return 0;
            }
        }
        // For any other board value, port 1 pins 1 through 54 pass through unchanged, and
        // everything else is 0.
        if (Port == 1 && Pin >= 1 && Pin <= 54)
        {
            return Pin;
        }
        return 0;
    }

    /// <summary>
    /// Translates an output's port and pin into a flat output number for the board type, returning
    /// 0 when unmapped. Example: board 10, port 2, pin 6 gives 1.
    /// </summary>
    internal static int KonvOut(int Pin, int Port)
    {
        if (MBNUM == 10)
        {
            switch (Port)
            {
                case 1:
                    switch (Pin)
                    {
                        case 1: return 36;
                        case 14: return 37;
                        case 16: return 35;
                        case 17: return 34;
                    }
                    return 0;
                case 2:
                    switch (Pin)
                    {
                        case 1: return 10;
                        case 14: return 11;
                        case 2: return 9;
                        case 3: return 7;
                        case 16: return 8;
                        case 4: return 4;
                        case 17: return 6;
                        case 5: return 2;
                        case 6: return 1;
                        case 7: return 3;
                        case 8: return 5;
                        case 9: return 33;
                    }
                    return 0;
                case 3:
                    switch (Pin)
                    {
                        case 1: return 23;
                        case 14: return 22;
                        case 2: return 21;
                        case 3: return 20;
                        case 16: return 19;
                        case 4: return 18;
                        case 17: return 17;
                        case 5: return 16;
                        case 6: return 15;
                        case 7: return 14;
                        case 8: return 13;
                        case 9: return 12;
                    }
                    return 0;
                case 4:
                    switch (Pin)
                    {
                        case 1: return 27;
                        case 14: return 29;
                        case 16: return 28;
                        case 17: return 25;
                    }
                    return 0;
                case 5:
                    switch (Pin)
                    {
                        case 1: return 38;
                        case 14: return 40;
                        case 16: return 24;
                        case 17: return 26;
                    }
                    return 0;
                default:
                    return 0;
            }
        }
        if (MBNUM == 4)
        {
            switch (Port)
            {
                case 1:
                    // On board 4, port 1 pins 1 through 9 map to themselves, and pins 14, 16 and
                    // 17 continue the numbering at 10, 11 and 12.
                    if (Pin >= 1 && Pin <= 9)
                    {
                        return Pin;
                    }
                    switch (Pin)
                    {
                        case 14: return 10;
                        case 16: return 11;
                        case 17: return 12;
                    }
                    return 0;
                case 2:
                    switch (Pin)
                    {
                        case 1: return 39;
                        case 14: return 13;
                        case 16: return 40;
                        case 17: return 14;
                    }
                    return 0;
                case 3:
                    switch (Pin)
                    {
                        case 1: return 41;
                        case 14: return 37;
                        case 16: return 26;
                        case 17: return 38;
                    }
                    return 0;
                case 5:
                    switch (Pin)
                    {
                        case 5: return 15;
                        case 6: return 27;
                        case 7: return 16;
                        case 8: return 28;
                        case 9: return 17;
                        case 10: return 29;
                        case 11: return 18;
                        case 12: return 30;
                        case 13: return 19;
                        case 14: return 31;
                        case 15: return 20;
                        case 16: return 32;
                        case 25: return 21;
                        case 26: return 33;
                        case 27: return 22;
                        case 28: return 34;
                        case 29: return 23;
                        case 30: return 35;
                        case 31: return 24;
                        case 32: return 36;
                        case 33: return 25;
                    }
                    return 0;
                default:
                    return 0;
            }
        }
        // Any other board value passes port 1 pins 1 through 41 through unchanged.
        if (Port == 1 && Pin >= 1 && Pin <= 41)
        {
            return Pin;
        }
        return 0;
    }

    /// <summary>
    /// Ablak picks the dialog (0, 1 or 3) and Sorsz picks the DRO field. Dialog 0 serves indexes 0
    /// through 7; dialogs 1 and 3 serve only 0, 1, 4 and 5, and for 4 and 5 they read textBox4 and
    /// textBox5. Other values or a null dialog change nothing.
    /// </summary>
    internal static void OemDroChange(int Sorsz, int Ablak)
    {
        switch (Ablak)
        {
            case 0:
                TELVATIX.XYZDemoDialog dialog = TELVATIX.MG.xyzDemoDialog;
                if (dialog == null)
                {
                    break;
                }
                switch (Sorsz)
                {
                    case 0: UserDROAnIn1 = ReadDroNumber(dialog.textBox2); break;
                    case 1: UserDROAnIn2 = ReadDroNumber(dialog.textBox3); break;
                    case 2: UserDROAnIn3 = ReadDroNumber(dialog.textBox4); break;
                    case 3: UserDROAnIn4 = ReadDroNumber(dialog.textBox5); break;
                    case 4: UserDROAnOut1 = ReadDroNumber(dialog.textBox6); break;
                    case 5: UserDROAnOut2 = ReadDroNumber(dialog.textBox7); break;
                    case 6: UserDROAnOut3 = ReadDroNumber(dialog.textBox8); break;
                    case 7: UserDROAnOut4 = ReadDroNumber(dialog.textBox9); break;
                }
                break;
            case 1:
                TELVATIX.UC3005LPT lpt = TELVATIX.MG.UC3005lpt;
                if (lpt == null)
                {
                    break;
                }
                switch (Sorsz)
                {
                    case 0: UserDROAnIn1 = ReadDroNumber(lpt.textBox2); break;
                    case 1: UserDROAnIn2 = ReadDroNumber(lpt.textBox3); break;
                    case 4: UserDROAnOut1 = ReadDroNumber(lpt.textBox4); break;
                    case 5: UserDROAnOut2 = ReadDroNumber(lpt.textBox5); break;
                }
                break;
            case 3:
                TELVATIX.MK44 board = TELVATIX.MG.MK44A;
                if (board == null)
                {
                    break;
                }
                switch (Sorsz)
                {
                    case 0: UserDROAnIn1 = ReadDroNumber(board.textBox2); break;
                    case 1: UserDROAnIn2 = ReadDroNumber(board.textBox3); break;
                    case 4: UserDROAnOut1 = ReadDroNumber(board.textBox4); break;
                    case 5: UserDROAnOut2 = ReadDroNumber(board.textBox5); break;
                }
                break;
        }
    }

    /// <summary>
    /// Accepts only digit text whose value is 1000 through 2255 inclusive and restores the normal
    /// window colour. Anything else, including empty text or an int overflow, turns the box red and
    /// returns 0. Example: "2255" is kept and "2256" gives 0.
    /// </summary>
    private static int ReadDroNumber(TextBox box)
    {
        int value;
        if (Regex.IsMatch(box.Text, "^[0-9]*$") && int.TryParse(box.Text, out value) && value > 999 && value < 2256)
        {
            box.BackColor = SystemColors.Window;
            return value;
        }
        box.BackColor = Color.Red;
        return 0;
    }

    /// <summary>
    /// Joins the high and low bytes, subtracts 10, and clamps a negative result to 0. It then
    /// scales by 4096/4085, clamps at 4095 and truncates. Example: Hi 8, Lo 0 gives 2038, then
    /// 2043.49, then 2043. Any raw value of 4085 or more scales to at least 4096 and is clamped to
    /// 4095.
    /// </summary>
    internal static int AnalKonv(int Hi, int Lo)
    {
        int raw = Lo + Hi * 256 - 10;
        if (raw < 0)
        {
            return 0;
        }
        double scaled = raw / 4085d * 4096d;
        if (scaled > 4095d)
        {
            scaled = 4095d;
        }
        return (int)scaled;
    }

    /// <summary>
    /// Numbers input pins across all five ports into one continuous range from 1 to 49, without
    /// regard to MBNUM. Port 1 pins 2 to 13 give 1 to 12 and pin 15 gives 13. Ports 2 and 3
    /// contribute pins 10 to 13 and 15, and ports 4 and 5 contribute pins 2 to 13 and 15. Example:
    /// port 4, pin 2 gives 24. Anything else returns 0.
    /// </summary>
    internal static int PPToL(int Pin, int Port)
    {
        switch (Port)
        {
            case 1:
                if (Pin >= 2 && Pin <= 13)
                {
                    return Pin - 1;
                }
                return Pin == 15 ? 13 : 0;
            case 2:
                if (Pin >= 10 && Pin <= 13)
                {
                    return Pin + 4;
                }
                return Pin == 15 ? 18 : 0;
            case 3:
                if (Pin >= 10 && Pin <= 13)
                {
                    return Pin + 9;
                }
                return Pin == 15 ? 23 : 0;
            case 4:
                if (Pin >= 2 && Pin <= 13)
                {
                    return Pin + 22;
                }
                return Pin == 15 ? 36 : 0;
            case 5:
                if (Pin >= 2 && Pin <= 13)
                {
                    return Pin + 35;
                }
                return Pin == 15 ? 49 : 0;
            default:
                return 0;
        }
    }
}
