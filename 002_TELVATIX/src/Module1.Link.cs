using System;

internal partial class Module1
{
	internal static void MegszRutin()
	{
		throw new NotImplementedException("MegszRutin: the board link's issue");
	}

	internal static void JogOnAxis(short axis, short dir, double speed)
	{
		throw new NotImplementedException("JogOnAxis: the board link's issue");
	}

	internal static void ETHJogOff(short axis)
	{
		throw new NotImplementedException("ETHJogOff: the board link's issue");
	}

	internal static void ETHHomeOn()
	{
		throw new NotImplementedException("ETHHomeOn: the board link's issue");
	}

	internal static void ETHCoord()
	{
		throw new NotImplementedException("ETHCoord: the board link's issue");
	}

	internal static void ETHSzLimitLoad()
	{
		throw new NotImplementedException("ETHSzLimitLoad: the board link's issue");
	}
}
