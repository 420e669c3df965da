using System.Windows.Forms;
using TELVATIX;

internal partial class Module1
{
	/// <summary>
	/// The profile section piStopPlug writes the settings to.
	/// </summary>
	internal const string ProfileSection = "UC300";

	/// <summary>
	/// The plug-in's start, called once by the host with the profile name, its Engine and
	/// MainPlanner blocks and its DRO callbacks. It restores what piStopPlug saved, creates the
	/// windows and opens both board links; the first piUpdate then loads the parameters.
	/// </summary>
	internal unsafe static void piInitControl(sbyte* profileName, void* engine, void* planner, GetDroCallback getDro, SetDroCallback setDro)
	{
		ProfileName = profileName;
		Engine = engine;
		MainPlanner = planner;
		GetDro = getDro;
		SetDro = setDro;
		write_mutex = CreateMutexA(null, 0, null);
		MG.xyzDemoDialog = new XYZDemoDialog();
		MG.UC3005lpt = new UC3005LPT();
		MG.MK44A = new MK44();
		MG.UC300stepperio = new UC300StepperIO();
		XMLNetProfile xMLNetProfile = new XMLNetProfile(new string(ProfileName), ProfileSection, true);
		if (xMLNetProfile.Load())
		{
			// The profile holds MaxStepRate one higher than the combo index.
			MaxStepRate = xMLNetProfile.ReadInt("MaxStepRate", MaxStepRate + 1) - 1;
			IndexPrescale = xMLNetProfile.ReadInt("IndexPrescale", IndexPrescale);
			WinAlwOnTop = xMLNetProfile.ReadBool("WindowsAlwaysOnTop", WinAlwOnTop);
			SROIn = xMLNetProfile.ReadBool("SROIn", SROIn);
			FROIn = xMLNetProfile.ReadBool("FROIn", FROIn);
			SpindleAnalogOut = xMLNetProfile.ReadBool("SPindleAnalogOut", SpindleAnalogOut);
			UnitAnIn1 = xMLNetProfile.ReadInt("UnitAnIn1", UnitAnIn1);
			UnitAnIn2 = xMLNetProfile.ReadInt("UnitAnIn2", UnitAnIn2);
			UnitAnIn3 = xMLNetProfile.ReadInt("UnitAnIn3", UnitAnIn3);
			UnitAnIn4 = xMLNetProfile.ReadInt("UnitAnIn4", UnitAnIn4);
			UnitAnOut1 = xMLNetProfile.ReadInt("UnitAnOut1", UnitAnOut1);
			UnitAnOut2 = xMLNetProfile.ReadInt("UnitAnOut2", UnitAnOut2);
			UnitAnOut3 = xMLNetProfile.ReadInt("UnitAnOut3", UnitAnOut3);
			UnitAnOut4 = xMLNetProfile.ReadInt("UnitAnOut4", UnitAnOut4);
			UserDROAnIn1 = xMLNetProfile.ReadInt("UserDROAnIn1", UserDROAnIn1);
			UserDROAnIn2 = xMLNetProfile.ReadInt("UserDROAnIn2", UserDROAnIn2);
			UserDROAnIn3 = xMLNetProfile.ReadInt("UserDROAnIn3", UserDROAnIn3);
			UserDROAnIn4 = xMLNetProfile.ReadInt("UserDROAnIn4", UserDROAnIn4);
			UserDROAnOut1 = xMLNetProfile.ReadInt("UserDROAnOut1", UserDROAnOut1);
			UserDROAnOut2 = xMLNetProfile.ReadInt("UserDROAnOut2", UserDROAnOut2);
			UserDROAnOut3 = xMLNetProfile.ReadInt("UserDROAnOut3", UserDROAnOut3);
			UserDROAnOut4 = xMLNetProfile.ReadInt("UserDROAnOut4", UserDROAnOut4);
			BoardAddress = xMLNetProfile.ReadString("BoardAddress", BoardAddress);
			BoardPort = xMLNetProfile.ReadInt("BoardPort", BoardPort);
			UsbDevicePath = xMLNetProfile.ReadString("UsbDevicePath", UsbDevicePath);
			UC300StepperIO stepper = MG.UC300stepperio;
			// The motor boxes in the order piStopPlug saves them: a row a motor.
			ComboBox[,] motors = new ComboBox[4, 5]
			{
				{ stepper.comboBox2, stepper.comboBox21, stepper.comboBox3, stepper.comboBox4, stepper.comboBox5 },
				{ stepper.comboBox9, stepper.comboBox20, stepper.comboBox8, stepper.comboBox7, stepper.comboBox6 },
				{ stepper.comboBox13, stepper.comboBox19, stepper.comboBox12, stepper.comboBox11, stepper.comboBox10 },
				{ stepper.comboBox17, stepper.comboBox18, stepper.comboBox16, stepper.comboBox15, stepper.comboBox14 }
			};
			string[] motorKeys = new string[5] { "MotorAxis", "MotorDirNegate", "MotorStepMode", "MotorCurrent", "MotorResting" };
			for (int motor = 0; motor < 4; motor++)
			{
				for (int key = 0; key < 5; key++)
				{
					ComboBox box = motors[motor, key];
					box.SelectedIndex = xMLNetProfile.ReadInt(motorKeys[key] + (motor + 1), box.SelectedIndex);
				}
			}
		}
		XYZDemoDialog dialog = MG.xyzDemoDialog;
		dialog.WindowsAlwaysOnTop.Checked = WinAlwOnTop;
		dialog.checkBox1.Checked = SROIn;
		dialog.checkBox2.Checked = FROIn;
		dialog.checkBox3.Checked = SpindleAnalogOut;
		dialog.comboBox2.SelectedIndex = UnitAnIn1;
		dialog.comboBox3.SelectedIndex = UnitAnIn2;
		dialog.comboBox4.SelectedIndex = UnitAnIn3;
		dialog.comboBox5.SelectedIndex = UnitAnIn4;
		dialog.comboBox6.SelectedIndex = UnitAnOut1;
		dialog.comboBox7.SelectedIndex = UnitAnOut2;
		dialog.comboBox8.SelectedIndex = UnitAnOut3;
		dialog.comboBox9.SelectedIndex = UnitAnOut4;
		SetDroText(dialog.textBox4, UserDROAnIn3);
		SetDroText(dialog.textBox5, UserDROAnIn4);
		SetDroText(dialog.textBox8, UserDROAnOut3);
		SetDroText(dialog.textBox9, UserDROAnOut4);
		// Each window has the step rate, the prescaler and the first two analog DROs each way.
		RestoreBoxes(dialog.comboBox1, dialog.textBox1, dialog.textBox2, dialog.textBox3, dialog.textBox6, dialog.textBox7);
		RestoreBoxes(MG.UC3005lpt.comboBox1, MG.UC3005lpt.textBox1, MG.UC3005lpt.textBox2, MG.UC3005lpt.textBox3, MG.UC3005lpt.textBox4, MG.UC3005lpt.textBox5);
		RestoreBoxes(MG.MK44A.comboBox1, MG.MK44A.textBox1, MG.MK44A.textBox2, MG.MK44A.textBox3, MG.MK44A.textBox4, MG.MK44A.textBox5);
		RestoreBoxes(MG.UC300stepperio.comboBox1, MG.UC300stepperio.textBox1, MG.UC300stepperio.textBox2, MG.UC300stepperio.textBox3, MG.UC300stepperio.textBox4, MG.UC300stepperio.textBox5);
		MG.usbHid = new usbHidCommunication();
		MG.usbHid.findDevice();
		ETHConnect();
		// The menu id piNotify opens the board's window for: one no other notify id uses.
		menuStart = 32500;
		ParamLoad = true;
	}

	private static void RestoreBoxes(ComboBox stepRate, TextBox prescaler, TextBox in1, TextBox in2, TextBox out1, TextBox out2)
	{
		stepRate.SelectedIndex = MaxStepRate;
		prescaler.Text = IndexPrescale.ToString();
		SetDroText(in1, UserDROAnIn1);
		SetDroText(in2, UserDROAnIn2);
		SetDroText(out1, UserDROAnOut1);
		SetDroText(out2, UserDROAnOut2);
	}

	/// <summary>
	/// A DRO number of 0 was never set, so its box stays empty rather than showing a refused value.
	/// </summary>
	private static void SetDroText(TextBox box, int dro)
	{
		if (dro != 0)
		{
			box.Text = dro.ToString();
		}
	}
}
