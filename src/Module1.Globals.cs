/*
 * Holds the plug-in's shared state: the host's Engine and MainPlanner blocks, the board's input
 * and output words, one-shot request flags and the settings the parameter table is built from.
 * Other code raises a flag such as Stop or ParamLoad, and the periodic exchange turns each raised
 * flag into a command bit and clears it. GetCode supplies the keystream that encodes each packet.
 * The pin-grid and encoder handlers store their settings here and raise ParamLoad, so the next
 * exchange resends the parameters.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text.RegularExpressions;
using TELVATIX;

internal partial class Module1
{
	/// <summary>
	/// Set once by piInitControl. The engine's axis, input and output records are read and written
	/// at fixed byte offsets from it.
	/// </summary>
	internal unsafe static void* Engine;

	internal unsafe static void* MainPlanner;

	/// <summary>
	/// Serializes board exchanges; the periodic exchange and the jog command both take it.
	/// </summary>
	internal unsafe static void* write_mutex;

	internal unsafe static sbyte* ProfileName;

	internal static int menuStart;

	/// <summary>
	/// The board type from the last status reply. A change raises ParamLoad, and type 5 selects the
	/// stepper pin rules.
	/// </summary>
	internal static int MBNUM;

	internal static int INPA;

	internal static int INPB;

	internal static int INPC;

	internal static int INPD;

	internal static int OutS1;

	internal static int OutS2;

	internal static int OutS3;

	internal static int OUTBe1;

	internal static int OUTBe2;

	internal static int OUTBe3;

	internal static int OUTKi1;

	internal static int OUTKi2;

	internal static int OUTKi3;

	internal static int PWM1;

	internal static int PWM2;

	internal static int PWM3;

	internal static int PWM4;

	internal static int MaxStepRate;

	internal static int IndexPrescale = 1;

	internal static int UserDROAnIn1;

	internal static int UserDROAnIn2;

	internal static int UserDROAnIn3;

	internal static int UserDROAnIn4;

	internal static int UserDROAnOut1;

	internal static int UserDROAnOut2;

	internal static int UserDROAnOut3;

	internal static int UserDROAnOut4;

	internal static int UnitAnIn1;

	internal static int UnitAnIn2;

	internal static int UnitAnIn3;

	internal static int UnitAnIn4;

	internal static int UnitAnOut1;

	internal static int UnitAnOut2;

	internal static int UnitAnOut3;

	internal static int UnitAnOut4;

	internal static bool WinAlwOnTop;

	internal static bool SROIn;

	internal static bool FROIn;

	internal static bool SpindleAnalogOut;

	internal static bool DereferenceAxisOnEstop;

	internal static bool IPFE;

	internal static bool THCDwellEnable;

	internal static bool ETHBusy;

	internal static bool injog;

	/// <summary>
	/// Raised to send the parameter table with the next exchange, which clears it.
	/// </summary>
	internal static bool ParamLoad;

	internal static bool Stop;

	internal static bool Probe;

	internal static bool ProbeEnd;

	internal static int ProbeDecLoad;

	internal static bool ProbeJB;

	internal static bool SpindleOn;

	internal static bool SpindleOff;

	internal static bool SpindleSpeed;

	internal static bool SPon;

	internal static int SpindleDir;

	internal static bool Rew;

	internal static bool PRGRUN;

	internal static int PRGNRUN;

	internal static bool HRUN;

	internal static bool HomeRun;

	internal static uint HomeAxis;

	internal static double HomeSpeed;

	internal static int DwellTime;

	/// <summary>
	/// The tick count when the dwell began. The exchange ends the dwell once the elapsed ticks
	/// exceed DwellTime.
	/// </summary>
	internal static int DwellStartTime;

	internal static int Xp16;

	internal static int Yp16;

	internal static int Zp16;

	internal static int Ap16;

	internal static int Bp16;

	internal static int Cp16;

	internal static int Xoffi;

	internal static int Yoffi;

	internal static int Zoffi;

	internal static int Aoffi;

	internal static int Boffi;

	internal static int Coffi;

	internal static double Xoffd;

	internal static double Yoffd;

	internal static double Zoffd;

	internal static double Aoffd;

	internal static double Boffd;

	internal static double Coffd;

	/// <summary>
	/// Incremented before each packet, wrapping from 65535 to 0. It seeds the keystream and is sent
	/// unencoded.
	/// </summary>
	internal static ushort PacketID;

	internal static uint CodeKey;

	internal static bool UC300enable;

	internal static bool USBconnect;

	internal static bool ConnectedUSB;

	internal static int UCRstatus;

	internal static bool USBInitPending;

	/// <summary>
	/// Set to 1 when the link comes back. The exchange then raises ParamLoad and resets it to 0.
	/// </summary>
	internal static int Reconnect;

	internal static bool GridEnabledLook = true;

	internal static bool EncEnable;

	internal static int EncPortA;

	internal static int EncPortB;

	internal static int EncIndexPin;

	/// <summary>
	/// The demo dialog's pin grid: a negate flag and a function (its index in the grid's function
	/// list) per pin, sent to the board by the parameter load.
	/// </summary>
	internal static bool[] PinNegate = new bool[54];

	internal static int[] PinFunction = new int[54];

	[SuppressUnmanagedCodeSecurity]
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
	public static extern unsafe int CancelIo([In] void* hFile);

	[SuppressUnmanagedCodeSecurity]
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, SetLastError = true)]
	public static extern unsafe int CloseHandle([In] void* hObject);

	/// <summary>
	/// Steps the packet keystream and returns its next byte.
	/// </summary>
	internal static byte GetCode()
	{
		// A linear congruential step in unsigned 32-bit arithmetic, so the product wraps; the byte
		// returned is bits 16 to 23. From CodeKey 1 the key becomes 1103527590, and the byte is
		// 198.
		CodeKey = CodeKey * 1103515245 + 12345;
		return (byte)(CodeKey >> 16);
	}

	/// <summary>
	/// Sets an engine input slot's state from the masked board bit. The 16-byte slot holds the
	/// enable, pin and port bytes, then the negate flag and the active state, as the output
	/// records do.
	/// </summary>
	internal unsafe static void SetInp(int x, int i)
	{
		byte* slot = (byte*)((int)Engine + 164592 + x * 16);
		// The active state is the board bit XOR the negate flag. With i nonzero and byte 3 set,
		// the slot reads 0; with i zero and byte 3 set, it reads 1.
		slot[4] = (byte)(((i != 0) != (slot[3] != 0)) ? 1 : 0);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CheckNegate(int Row)
	{
		// Flips the pin's flag and raises ParamLoad, so the next exchange resends the whole table.
		// The caller gets the new flag.
		PinNegate[Row] = !PinNegate[Row];
		ParamLoad = true;
		return PinNegate[Row];
	}

	internal static void CellFunctionChange(int Row, int Function)
	{
		// ParamLoad makes the next exchange send the new function index in the pin table.
		PinFunction[Row] = Function;
		ParamLoad = true;
	}

	internal static void EncPortPin()
	{
		XYZDemoDialog dialog = MG.xyzDemoDialog;
		// Without the dialog nothing is read, and ParamLoad stays as it was.
		if (dialog != null)
		{
			EncEnable = dialog.checkBox6.Checked;
			EncPortA = dialog.comboBox11.SelectedIndex;
			EncPortB = dialog.comboBox12.SelectedIndex;
			// Only one or two digits pass; anything else, empty text included, becomes pin 0. For
			// example, "7" gives 7, but "123" or "7a" gives 0.
			EncIndexPin = Regex.IsMatch(dialog.textBox10.Text, "^[0-9]{1,2}$") ? int.Parse(dialog.textBox10.Text) : 0;
			ParamLoad = true;
		}
	}
}
