namespace TELVATIX
{
    using System.Windows.Forms;

    public partial class XYZDemoDialog
    {
        /// <summary>
        /// The dialog's window messages also go to the USB link, which rescans for the device on
        /// WM_DEVICECHANGE.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (MG.usbHid != null)
            {
                MG.usbHid.handleDeviceChangeMessages(ref m);
            }
            base.WndProc(ref m);
        }
    }
}
