using System;
using System.Windows.Forms;

namespace TELVATIX
{
public unsafe partial class usbHidCommunication
{
    public const int WM_DEVICECHANGE = 0x219;

    public void findDevice()
    {
        throw new NotImplementedException("findDevice: the USB link's issue");
    }

    void usbWorkerThread()
    {
        throw new NotImplementedException("usbWorkerThread: the USB link's issue");
    }
}
}
