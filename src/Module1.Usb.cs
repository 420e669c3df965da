using System;
using System.Runtime.InteropServices;
using System.Security;
using TELVATIX;

internal partial class Module1
{
	/// <summary>
	/// The USB HID device's path, from the profile. findDevice opens it twice, as the write and
	/// the read handle.
	/// </summary>
	internal static string UsbDevicePath;

	[SuppressUnmanagedCodeSecurity]
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
	public static extern unsafe void* CreateFileA([In] sbyte* lpFileName, [In] uint dwDesiredAccess, [In] uint dwShareMode, [Optional][In] _SECURITY_ATTRIBUTES* lpSecurityAttributes, [In] uint dwCreationDisposition, [In] uint dwFlagsAndAttributes, [Optional][In] void* hTemplateFile);

	[SuppressUnmanagedCodeSecurity]
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
	public static extern unsafe int ReadFile([In] void* hFile, [Out] void* lpBuffer, [In] uint nNumberOfBytesToRead, [Out][Optional] uint* lpNumberOfBytesRead, [In][Out][Optional] void* lpOverlapped);

	[SuppressUnmanagedCodeSecurity]
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
	public static extern unsafe int WriteFile([In] void* hFile, [In] void* lpBuffer, [In] uint nNumberOfBytesToWrite, [Out][Optional] uint* lpNumberOfBytesWritten, [In][Out][Optional] void* lpOverlapped);

	/// <summary>
	/// Sends the board a command report: byte 0 the report ID 0, byte 1 the command (6 stops the
	/// board). The rest of the report is zero.
	/// </summary>
	internal unsafe static void USBout(int cmd)
	{
		usbHidCommunication usbHid = MG.usbHid;
		if (usbHid != null)
		{
			byte* ptr = stackalloc byte[65];
			ptr[1] = (byte)cmd;
			usbHid.WriteUSB(ptr);
		}
	}

	/// <summary>
	/// Asks the board for its status (command 1) and reads the reply: bytes 2-9 hold INPA to INPD
	/// and bytes 10-15 OutS1 to OutS3, each a 16-bit word, high byte first. A failed request
	/// leaves the words as they were; InOutMonitor runs either way.
	/// </summary>
	internal unsafe static void InpOutStatus()
	{
		usbHidCommunication usbHid = MG.usbHid;
		if (usbHid != null)
		{
			byte* ptr = stackalloc byte[65];
			ptr[1] = 1;
			if (usbHid.WriteUSB(ptr) && usbHid.ReadUSB(ptr))
			{
				INPA = (ptr[2] << 8) | ptr[3];
				INPB = (ptr[4] << 8) | ptr[5];
				INPC = (ptr[6] << 8) | ptr[7];
				INPD = (ptr[8] << 8) | ptr[9];
				OutS1 = (ptr[10] << 8) | ptr[11];
				OutS2 = (ptr[12] << 8) | ptr[13];
				OutS3 = (ptr[14] << 8) | ptr[15];
			}
		}
		InOutMonitor();
	}
}
