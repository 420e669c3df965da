using System;
using System.Net;
using System.Net.Sockets;

internal partial class Module1
{
	internal delegate double GetDroCallback(short dro);

	internal delegate void SetDroCallback(short dro, double value);

	/// <summary>
	/// The host's DRO get and set, handed over by the start. While they are null no DRO is read or
	/// written.
	/// </summary>
	internal static GetDroCallback GetDro;

	internal static SetDroCallback SetDro;

	/// <summary>
	/// The board's address and UDP port, from the profile. ETHConnect opens the link from them.
	/// </summary>
	internal static string BoardAddress;

	internal static int BoardPort;

	internal static UdpClient ETHLink;

	/// <summary>
	/// The length of every status reply: header 6, answer code 2, status 60, checksum 2.
	/// </summary>
	internal const int StatusLength = 70;

	/// <summary>
	/// The length of the parameter table the parameter load sends: step and dir of 6 axes, 52
	/// inputs, 30 outputs, step rate 1, index prescaler 2, encoder 4, pin table 54 + 54.
	/// </summary>
	internal const int ParamLength = 209;

	internal static void ETHConnect()
	{
		if (ETHLink != null)
		{
			ETHLink.Close();
		}
		ETHLink = new UdpClient();
		// A silent board costs the host at most this long per packet.
		ETHLink.Client.ReceiveTimeout = 50;
		ETHLink.Connect(BoardAddress, BoardPort);
	}

	/// <summary>
	/// A packet as the board reads it: the header, the command, the packet ID big-endian, the
	/// payload and the 16-bit sum of all before it, big-endian; then encoded with the keystream
	/// seeded by the ID over bytes 0 to 3 and 6 to the end, in the order CodeKi takes it off.
	/// </summary>
	internal static byte[] ETHPacket(int Command, ushort id, byte[] Payload)
	{
		byte[] packet = new byte[Payload.Length + 8];
		packet[0] = 35;
		packet[1] = 45;
		packet[2] = 62;
		packet[3] = (byte)Command;
		packet[4] = (byte)(id >> 8);
		packet[5] = (byte)id;
		Payload.CopyTo(packet, 6);
		ushort sum = 0;
		for (int index = 0; index < packet.Length - 2; index++)
		{
			sum = (ushort)(packet[index] + sum);
		}
		packet[packet.Length - 2] = (byte)(sum >> 8);
		packet[packet.Length - 1] = (byte)sum;
		SetKey(id);
		for (int index = 0; index < packet.Length; index++)
		{
			if (index != 4 && index != 5)
			{
				packet[index] += GetCode();
			}
		}
		return packet;
	}

	/// <summary>
	/// Sends one command packet and returns the board's reply, or null when no reply came, it
	/// failed CodeKi, or its answer code (bytes 6-7) is not the one CommCheck gives for the
	/// command. The packet ID is the key; bytes 4 and 5 go plain.
	/// </summary>
	internal unsafe static byte[] ETHSend(int Command, byte[] Payload)
	{
		if (ETHLink == null)
		{
			return null;
		}
		PacketID++;
		byte[] packet = ETHPacket(Command, PacketID, Payload);
		try
		{
			IPEndPoint remote = null;
			// A reply that came after its wait ran out is dropped, so it cannot pass for this one.
			while (ETHLink.Available > 0)
			{
				ETHLink.Receive(ref remote);
			}
			ETHLink.Send(packet, packet.Length);
			byte[] reply = ETHLink.Receive(ref remote);
			if (reply.Length < 8)
			{
				return null;
			}
			fixed (byte* data = reply)
			{
				if (!CodeKi(data, reply.Length))
				{
					return null;
				}
			}
			if (CommCheck(reply[6] << 8 | reply[7]) != Command)
			{
				return null;
			}
			return reply;
		}
		catch (SocketException)
		{
			// Timed out or refused: the fields keep what they had.
			return null;
		}
	}

	internal static void Put16(byte[] Data, int At, int Value)
	{
		Data[At] = (byte)(Value >> 8);
		Data[At + 1] = (byte)Value;
	}

	internal static void Put32(byte[] Data, int At, int Value)
	{
		Data[At] = (byte)(Value >> 24);
		Data[At + 1] = (byte)(Value >> 16);
		Data[At + 2] = (byte)(Value >> 8);
		Data[At + 3] = (byte)Value;
	}

	internal static void Put64(byte[] Data, int At, double Value)
	{
		long bits = BitConverter.DoubleToInt64Bits(Value);
		Put32(Data, At, (int)(bits >> 32));
		Put32(Data, At + 4, (int)bits);
	}

	internal static int Get16(byte[] Data, int At)
	{
		return Data[At] << 8 | Data[At + 1];
	}

	internal static int Get32(byte[] Data, int At)
	{
		return Data[At] << 24 | Data[At + 1] << 16 | Data[At + 2] << 8 | Data[At + 3];
	}

	/// <summary>
	/// The periodic exchange, run by piUpdate under write_mutex. Every flag raised since the last
	/// cycle goes out as a bit of the command word of this cycle's one packet (command 1) and is
	/// cleared; the packet also carries the spindle direction and speed, PWM1 to PWM4 and, on
	/// ParamLoad, the parameter table. The board answers with its status.
	/// Command word: 1 Stop, 2 ParamLoad, 4 Probe, 8 ProbeEnd, 16 SpindleOn, 32 SpindleOff,
	/// 64 SpindleSpeed, 128 Rew, 256 PRGRUN, 512 PRGNRUN.
	/// </summary>
	internal unsafe static void MegszRutin()
	{
		// Reconnect = 1: the link to the board came back, so it gets its parameters again.
		if (Reconnect == 1)
		{
			ParamLoad = true;
			Reconnect = 0;
		}
		int commands = 0;
		if (Stop)
		{
			commands |= 1;
			Stop = false;
		}
		if (ParamLoad)
		{
			commands |= 2;
			ParamLoad = false;
		}
		if (Probe)
		{
			commands |= 4;
			Probe = false;
		}
		int probeDecLoad = ProbeDecLoad;
		if (ProbeEnd || ProbeDecLoad != 0)
		{
			commands |= 8;
			ProbeEnd = false;
			ProbeDecLoad = 0;
			ProbeJB = false;
		}
		if (SpindleOn)
		{
			commands |= 16;
			SpindleOn = false;
		}
		if (SpindleOff)
		{
			commands |= 32;
			SpindleOff = false;
		}
		if (SpindleSpeed)
		{
			commands |= 64;
			SpindleSpeed = false;
		}
		if (Rew)
		{
			commands |= 128;
			Rew = false;
		}
		if (PRGRUN)
		{
			commands |= 256;
			PRGRUN = false;
		}
		int prgNRun = PRGNRUN;
		if (PRGNRUN != 0)
		{
			commands |= 512;
			PRGNRUN = 0;
		}
		if (GetDro != null)
		{
			PWM1 = (int)GetDro((short)UserDROAnOut1);
			PWM2 = (int)GetDro((short)UserDROAnOut2);
			PWM3 = (int)GetDro((short)UserDROAnOut3);
			PWM4 = (int)GetDro((short)UserDROAnOut4);
		}
		byte[] payload = new byte[((commands & 2) != 0) ? (21 + ParamLength) : 21];
		Put16(payload, 0, commands);
		payload[2] = (byte)probeDecLoad;
		payload[3] = (byte)prgNRun;
		// The spindle: the direction as piNotify reads it, the speed piStopPlug zeroes.
		payload[4] = (byte)((*(int*)((int)MainPlanner + 1176604) != 0) ? 1 : 0);
		Put64(payload, 5, *(double*)((int)MainPlanner + 1176624));
		Put16(payload, 13, PWM1);
		Put16(payload, 15, PWM2);
		Put16(payload, 17, PWM3);
		Put16(payload, 19, PWM4);
		if ((commands & 2) != 0)
		{
			ParamTable().CopyTo(payload, 21);
		}
		byte[] reply = ETHSend(1, payload);
		if (reply != null && reply.Length == StatusLength)
		{
			ETHStatus(reply);
		}
		// The dwell piDoDwell started ends once its time has passed.
		if (*(int*)((int)Engine + 166476) != 0 && (int)GetTickCount() - DwellStartTime > DwellTime)
		{
			*(int*)((int)Engine + 166476) = 0;
		}
		GetInp();
		OutStateCheck();
		InOutMonitor();
	}

	/// <summary>
	/// Reads a status reply into the fields: 8 board type; 9 INPA to INPD; 17 OutS1 to OutS3;
	/// 23 OUTBe1 to OUTBe3; 29 OUTKi1 to OUTKi3 (16 bits each); 35 the six positions (32 bits);
	/// 59 flags (1 HRUN, 2 probing, 4 spindle on, 8 spindle reverse, 16 homing done, 32 connected);
	/// 60 the four analog inputs, high byte then low.
	/// </summary>
	internal unsafe static void ETHStatus(byte[] Reply)
	{
		// The pin rules depend on the board type, so parameters computed for another type are
		// sent again.
		if (MBNUM != Reply[8])
		{
			ParamLoad = true;
		}
		MBNUM = Reply[8];
		INPA = Get16(Reply, 9);
		INPB = Get16(Reply, 11);
		INPC = Get16(Reply, 13);
		INPD = Get16(Reply, 15);
		OutS1 = Get16(Reply, 17);
		OutS2 = Get16(Reply, 19);
		OutS3 = Get16(Reply, 21);
		OUTBe1 = Get16(Reply, 23);
		OUTBe2 = Get16(Reply, 25);
		OUTBe3 = Get16(Reply, 27);
		OUTKi1 = Get16(Reply, 29);
		OUTKi2 = Get16(Reply, 31);
		OUTKi3 = Get16(Reply, 33);
		for (int axis = 0; axis < 6; axis++)
		{
			*(int*)((int)Engine + 163920 + 96 * axis) = Get32(Reply, 35 + axis * 4);
		}
		int flags = Reply[59];
		HRUN = (flags & 1) != 0;
		ProbeJB = (flags & 2) != 0;
		SPon = (flags & 4) != 0;
		SpindleDir = ((flags & 8) != 0) ? 1 : 0;
		USBconnect = (flags & 32) != 0;
		AnalogToDro(UserDROAnIn1, Reply[60], Reply[61]);
		AnalogToDro(UserDROAnIn2, Reply[62], Reply[63]);
		AnalogToDro(UserDROAnIn3, Reply[64], Reply[65]);
		AnalogToDro(UserDROAnIn4, Reply[66], Reply[67]);
		// A homing run the board reports done: the axis is homed and its homing flags drop. Axes
		// A, B and C slaved to it, whose homed flags piHome cleared, are homed with it.
		if (HomeRun && (flags & 16) != 0)
		{
			*(sbyte*)((int)Engine + (int)HomeAxis + 166553) = 1;
			*(sbyte*)((int)Engine + (int)HomeAxis * 96 + 163964) = 0;
			*(sbyte*)((int)Engine + 166784) = 0;
			for (int axis = 3; axis < 6; axis++)
			{
				if (*(byte*)((int)Engine + axis * 96 + 164009) != 0 && *(int*)((int)Engine + axis * 96 + 164012) == (int)HomeAxis)
				{
					*(sbyte*)((int)Engine + axis + 166553) = 1;
				}
			}
			HomeRun = false;
		}
	}

	/// <summary>
	/// An analog input into its DRO. A DRO number of 0 is one OemDroChange refused, so it gets none.
	/// </summary>
	private static void AnalogToDro(int Dro, int Hi, int Lo)
	{
		if (SetDro != null && Dro != 0)
		{
			SetDro((short)Dro, AnalKonv(Hi, Lo));
		}
	}

	private static int PinOut(int Pin, int Port)
	{
		return (MBNUM == 5) ? StepperKonvOut(Pin) : KonvOut(Pin, Port);
	}

	private static int PinInp(int Pin, int Port)
	{
		return (MBNUM == 5) ? StepperKonvInp(Pin) : KonvInp(Pin, Port);
	}

	/// <summary>
	/// The parameter table: each axis's step and dir output, each input slot's input and each
	/// output record's output as the board numbers them, 0 where the pin rules refuse the pin;
	/// then MaxStepRate, IndexPrescale (16 bits), the encoder setting and the pin grid's negate
	/// flags and functions.
	/// </summary>
	internal unsafe static byte[] ParamTable()
	{
		byte[] table = new byte[ParamLength];
		for (int axis = 0; axis < 6; axis++)
		{
			if (StepCheck((sbyte)axis))
			{
				table[axis * 2] = (byte)PinOut(*(sbyte*)((int)Engine + axis * 96 + 163928), *(sbyte*)((int)Engine + axis * 96 + 163930));
			}
			if (DirCheck((sbyte)axis))
			{
				table[axis * 2 + 1] = (byte)PinOut(*(sbyte*)((int)Engine + axis * 96 + 163929), *(sbyte*)((int)Engine + axis * 96 + 163931));
			}
		}
		for (int input = 0; input < 52; input++)
		{
			if (InpCheck((sbyte)input))
			{
				table[12 + input] = (byte)PinInp(*(sbyte*)((int)Engine + 164593 + input * 16), *(sbyte*)((int)Engine + 164594 + input * 16));
			}
		}
		// The output records OutStateCheck scans, 0 to 29.
		for (int output = 0; output < 30; output++)
		{
			if (OutCheck((sbyte)output))
			{
				table[64 + output] = (byte)PinOut(*(sbyte*)((int)Engine + 165441 + output * 5), *(sbyte*)((int)Engine + 165442 + output * 5));
			}
		}
		table[94] = (byte)MaxStepRate;
		Put16(table, 95, IndexPrescale);
		table[97] = (byte)(EncEnable ? 1 : 0);
		table[98] = (byte)EncPortA;
		table[99] = (byte)EncPortB;
		table[100] = (byte)EncIndexPin;
		for (int pin = 0; pin < 54; pin++)
		{
			table[101 + pin] = (byte)(PinNegate[pin] ? 1 : 0);
			table[155 + pin] = (byte)PinFunction[pin];
		}
		return table;
	}

	/// <summary>
	/// Command 2: jog an axis (6 = all) in a direction at a speed. piJogOn does not hold
	/// write_mutex, so this takes it.
	/// </summary>
	internal unsafe static void JogOnAxis(short axis, short dir, double speed)
	{
		WaitForSingleObject(write_mutex, uint.MaxValue);
		*(sbyte*)((int)Engine + axis * 96 + 163956) = 1;
		injog = true;
		byte[] payload = new byte[10];
		payload[0] = (byte)axis;
		payload[1] = (byte)dir;
		Put64(payload, 2, speed);
		ETHSend(2, payload);
		ReleaseMutex(write_mutex);
	}

	/// <summary>
	/// Command 3: stop jogging an axis. The callers hold write_mutex.
	/// </summary>
	internal static void ETHJogOff(short axis)
	{
		ETHSend(3, new byte[1] { (byte)axis });
	}

	/// <summary>
	/// Command 4: home HomeAxis at HomeSpeed. piHome holds write_mutex.
	/// </summary>
	internal static void ETHHomeOn()
	{
		byte[] payload = new byte[9];
		payload[0] = (byte)HomeAxis;
		Put64(payload, 1, HomeSpeed);
		ETHSend(4, payload);
	}

	/// <summary>
	/// Command 5: the six positions CoordLoad set. piPurge holds write_mutex.
	/// </summary>
	internal static void ETHCoord()
	{
		byte[] payload = new byte[24];
		Put32(payload, 0, Xp16);
		Put32(payload, 4, Yp16);
		Put32(payload, 8, Zp16);
		Put32(payload, 12, Ap16);
		Put32(payload, 16, Bp16);
		Put32(payload, 20, Cp16);
		ETHSend(5, payload);
	}

	/// <summary>
	/// Command 6: the offsets CoordLoad keeps, in steps and in units. piPurge holds write_mutex.
	/// </summary>
	internal static void ETHSzLimitLoad()
	{
		byte[] payload = new byte[72];
		Put32(payload, 0, Xoffi);
		Put32(payload, 4, Yoffi);
		Put32(payload, 8, Zoffi);
		Put32(payload, 12, Aoffi);
		Put32(payload, 16, Boffi);
		Put32(payload, 20, Coffi);
		Put64(payload, 24, Xoffd);
		Put64(payload, 32, Yoffd);
		Put64(payload, 40, Zoffd);
		Put64(payload, 48, Aoffd);
		Put64(payload, 56, Boffd);
		Put64(payload, 64, Coffd);
		ETHSend(6, payload);
	}
}
