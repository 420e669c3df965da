using System;

internal partial class Module1
{
	internal static void USBout(int cmd)
	{
		throw new NotImplementedException("USBout: the USB link's issue");
	}

	internal static void InpOutStatus()
	{
		throw new NotImplementedException("InpOutStatus: the USB link's issue");
	}
}
