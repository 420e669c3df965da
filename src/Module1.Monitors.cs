using System;
using System.Windows.Forms;
using TELVATIX;

internal partial class Module1
{
	/// <summary>
	/// Bit (word*16 + bit, words OutS1 to OutS3) of output numbers 1 to 41, the layout
	/// UpdateDefaultOutput reads from the board's output words.
	/// </summary>
	private static readonly byte[] OutBits = { 29, 28, 27, 1, 25, 26, 10, 24, 16, 9, 18, 17, 20, 19, 0, 21, 23, 22, 5, 37, 36, 45, 44, 7, 34, 33, 41, 15, 6, 35, 32, 42, 31, 30, 47, 46, 2, 43, 4, 3, 14 };

	/// <summary>
	/// The state of input number n (1 to 54) in INPA to INPD, laid out as GetInp reads port 1 pins
	/// 1 to 54 of the default board: 1-12 INPA (bits 4, 5, 10 and 11 unused), 13-28 INPC, 29-44
	/// INPB, 45-46 INPD bits 0-1, 47-51 INPD bits 11-15, 52-54 INPD bits 2-4.
	/// </summary>
	internal static bool InputBit(int n)
	{
		if (n < 13)
		{
			return (INPA >> (n - 1 + (n > 4 ? 2 : 0) + (n > 8 ? 2 : 0)) & 1) != 0;
		}
		if (n < 29)
		{
			return (INPC >> (n - 13) & 1) != 0;
		}
		if (n < 45)
		{
			return (INPB >> (n - 29) & 1) != 0;
		}
		return (INPD >> (n < 47 ? n - 45 : n < 52 ? n - 36 : n - 50) & 1) != 0;
	}

	/// <summary>
	/// The state of output number n (1 to 41) in OutS1 to OutS3.
	/// </summary>
	internal static bool OutputBit(int n)
	{
		int b = OutBits[n - 1];
		return ((b < 16 ? OutS1 : b < 32 ? OutS2 : OutS3) >> (b & 15) & 1) != 0;
	}

	internal static void NormalWindows()
	{
		PinMonitor(MG.xyzDemoDialog, MG.xyzDemoDialog?.monitorGrid, 1, 54, KonvInp, KonvOut);
	}

	internal static void LPTWindows()
	{
		// PPToL is nonzero only for the pins the 5-port board reads.
		PinMonitor(MG.UC3005lpt, MG.UC3005lpt?.monitorGrid, 5, 17, (Pin, Port) => PPToL(Pin, Port) == 0 ? 0 : LPTKonvInp(Pin, Port), LPTKonvOut);
	}

	internal static void MK44Windows()
	{
		PinMonitor(MG.MK44A, MG.MK44A?.monitorGrid, 5, 33, MK44KonvInp, MK44KonvOut);
	}

	internal static void StepperWindows()
	{
		PinMonitor(MG.UC300stepperio, MG.UC300stepperio?.monitorGrid, 1, 8, (Pin, Port) => StepperKonvInp(Pin), (Pin, Port) => StepperKonvOut(Pin));
	}

	/// <summary>
	/// Fills the grid once with a row a mapped pin (inputs, then outputs, the number kept in the
	/// row's Tag, negative for an output), then only refreshes the state column, on the window's
	/// own thread once its handle exists.
	/// </summary>
	private static void PinMonitor(Form window, DataGridView grid, int ports, int pins, Func<int, int, int> inp, Func<int, int, int> outp)
	{
		if (window == null || grid == null || window.IsDisposed)
		{
			return;
		}
		if (window.IsHandleCreated && window.InvokeRequired)
		{
			window.BeginInvoke((Action)(() => PinMonitor(window, grid, ports, pins, inp, outp)));
			return;
		}
		if (grid.Rows.Count == 0)
		{
			grid.Columns.Add("Port", "Port");
			grid.Columns.Add("Pin", "Pin");
			grid.Columns.Add("Dir", "Dir");
			grid.Columns.Add("State", "State");
			for (int kind = 0; kind < 2; kind++)
			{
				for (int port = 1; port <= ports; port++)
				{
					for (int pin = 1; pin <= pins; pin++)
					{
						int n = (kind == 0 ? inp : outp)(pin, port);
						if (n != 0)
						{
							grid.Rows[grid.Rows.Add(port, pin, kind == 0 ? "In" : "Out", "")].Tag = kind == 0 ? n : -n;
						}
					}
				}
			}
		}
		foreach (DataGridViewRow row in grid.Rows)
		{
			int n = (int)row.Tag;
			string state = (n > 0 ? InputBit(n) : OutputBit(-n)) ? "1" : "0";
			if (!state.Equals(row.Cells[3].Value))
			{
				row.Cells[3].Value = state;
			}
		}
	}
}
