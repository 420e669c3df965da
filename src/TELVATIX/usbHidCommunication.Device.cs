using System;
using System.Windows.Forms;
using System.Threading;
using System.Text;

namespace TELVATIX
{
public unsafe partial class usbHidCommunication
{
    public const int WM_DEVICECHANGE = 0x219;

    /// Opens the device at Module1.UsbDevicePath twice, as the write and the read handle, and
    /// starts the worker thread. With no device there it stays detached with both handles at -1.
    /// A rescan first lets go of the connection it had.
    public void findDevice()
    {
        detachUsbDevice();

        deviceAttached = false;
        WriteHandle = (void*)(-1);
        ReadHandle = (void*)(-1);

        if (Module1.UsbDevicePath != null)
        {
            byte[] path = Encoding.ASCII.GetBytes(Module1.UsbDevicePath + "\0");
            fixed (byte* p = path)
            {
                // 0x40000000 GENERIC_WRITE, 0x80000000 GENERIC_READ, 3 FILE_SHARE_READ | FILE_SHARE_WRITE, 3 OPEN_EXISTING
                WriteHandle = Module1.CreateFileA((sbyte*)p, 0x40000000, 3, null, 3, 0, null);
                ReadHandle = Module1.CreateFileA((sbyte*)p, 0x80000000, 3, null, 3, 0, null);
            }
        }

        if (WriteHandle != (void*)(-1) && ReadHandle != (void*)(-1))
        {
            deviceAttached = true;
            deviceAttachedButBroken = false;
            workerThreadState = eWorkerThreadState.idle;

            the_usbWorkerThread = new Thread(usbWorkerThread);
            the_usbWorkerThread.IsBackground = true;
            the_usbWorkerThread.Start();
        }
        else
        {
            // Only one of the two opened: it is closed again.
            if (WriteHandle != (void*)(-1))
            {
                Module1.CloseHandle(WriteHandle);
                WriteHandle = (void*)(-1);
            }
            if (ReadHandle != (void*)(-1))
            {
                Module1.CloseHandle(ReadHandle);
                ReadHandle = (void*)(-1);
            }
        }
    }

    /// The worker carries out the state it is given, one 65-byte report each way, and goes back
    /// to idle. A failed transfer also ends in idle; a read that never completes keeps it busy
    /// until waitForTheWorkerThreadToBeIdle restarts the thread.
    void usbWorkerThread()
    {
        uint done = 0;

        while (true)
        {
            switch (workerThreadState)
            {
                case eWorkerThreadState.write:
                    fixed (byte* p = outputBuffer)
                    {
                        Module1.WriteFile(WriteHandle, p, 65, &done, null);
                    }
                    workerThreadState = eWorkerThreadState.idle;
                    break;

                case eWorkerThreadState.read:
                    fixed (byte* p = inputBuffer)
                    {
                        Module1.ReadFile(ReadHandle, p, 65, &done, null);
                    }
                    workerThreadState = eWorkerThreadState.idle;
                    break;

                case eWorkerThreadState.writeRead:
                    fixed (byte* p = outputBuffer)
                    {
                        Module1.WriteFile(WriteHandle, p, 65, &done, null);
                    }
                    fixed (byte* p = inputBuffer)
                    {
                        Module1.ReadFile(ReadHandle, p, 65, &done, null);
                    }
                    workerThreadState = eWorkerThreadState.idle;
                    break;
            }

            Module1.Sleep(1);
        }
    }
}
}
