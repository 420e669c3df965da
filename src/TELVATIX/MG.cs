namespace TELVATIX
{
    /// <summary>
    /// The plug-in's windows, created once by the start and shown from the host's menu.
    /// </summary>
    internal static class MG
    {
        internal static XYZDemoDialog xyzDemoDialog;

        internal static UC3005LPT UC3005lpt;

        internal static MK44 MK44A;

        internal static UC300StepperIO UC300stepperio;

        internal static usbHidCommunication usbHid;
    }
}
