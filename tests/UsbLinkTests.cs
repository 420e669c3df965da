/*
 * Tests usbHidCommunication against a BoardProcess that serves a socket file unique to this test
 * process; the path reaches the link through Module1.UsbDevicePath before findDevice runs. Each
 * test gets a fresh board, started with four input words, and a fresh link stored in MG.usbHid.
 * Dispose undoes both and deletes the socket file. Status writes command 1 in a 65-byte report and
 * reads the reply into the same buffer, and several tests check bytes of that reply.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

namespace TELVATIX.Tests
{
    /// <summary>The USB link against the board stand-in's device socket, as the start opens it.</summary>
    public unsafe class UsbLinkTests : IDisposable
    {
        /// <summary>
        /// Naming the file by process id keeps two test processes from sharing one socket.
        /// </summary>
        private static readonly string DevicePath = Path.Combine(Path.GetTempPath(), $"telvatix-usb-{Process.GetCurrentProcess().Id}.sock");

        private BoardProcess board;

        private readonly usbHidCommunication usb;

        public UsbLinkTests()
        {
            // The four --inputs values are the words that InpOutStatus is expected to read back as
            // INPA to INPD.
            board = new BoardProcess($"--inputs 4660,22136,39612,57072 --usb {DevicePath}");
            Module1.UsbDevicePath = DevicePath;
            usb = new usbHidCommunication();
            MG.usbHid = usb;
            // findDevice runs in the constructor, so every test starts with the link attached.
            usb.findDevice();
        }

        public void Dispose()
        {
            usb.Dispose();
            MG.usbHid = null;
            Module1.UsbDevicePath = null;
            // board is null here when a test has already disposed it itself.
            board?.Dispose();
            File.Delete(DevicePath);
        }

        /// <summary>A status request (command 1) written and its reply read through the link.</summary>
        private byte[] Status()
        {
            byte[] report = new byte[65];
            // Byte 0 stays 0 and byte 1 holds the command, the same layout the write-read test
            // puts into outputBuffer.
            report[1] = 1;
            fixed (byte* p = report)
            {
                Assert.True(usb.WriteUSB(p));
                Assert.True(usb.ReadUSB(p));
            }
            return report;
        }

        [Fact]
        public void FindDeviceAttachesTheBoardAndNoDeviceLeavesItDetached()
        {
            Assert.True(usb.isDeviceAttached());
            // A handle of -1 means it is not open. Both handles are valid while attached, and both
            // return to -1 after a failed search.
            Assert.True(usb.WriteHandle != (void*)(-1) && usb.ReadHandle != (void*)(-1));

            // Pointing the path at a file that does not exist makes the next search fail.
            Module1.UsbDevicePath = DevicePath + ".none";
            usb.findDevice();
            Assert.False(usb.isDeviceAttached());
            Assert.True(usb.WriteHandle == (void*)(-1) && usb.ReadHandle == (void*)(-1));
        }

        [Fact]
        public void InpOutStatusReadsTheBoardsWordsThroughWriteAndReadUsb()
        {
            Module1.USBconnect = true;
            Module1.MBNUM = 0;
            Module1.InpOutStatus();
            // OutS1 is expected to be 0, since the board was given only input words.
            Assert.Equal(new[] { 4660, 22136, 39612, 57072, 0 }, new[] { Module1.INPA, Module1.INPB, Module1.INPC, Module1.INPD, Module1.OutS1 });
        }

        [Fact]
        public void SendUsbCommandWriteReadFillsTheInputBuffer()
        {
            usb.outputBuffer[0] = 0;
            usb.outputBuffer[1] = 1;
            Assert.True(usb.sendUsbCommandWriteRead());
            // The reply carries the input words high byte first, starting at index 2: 4660 is
            // 0x1234 and gives 0x12, 0x34, and so on up to 57072 as 0xDE, 0xF0. Index 9 is
            // therefore the last low byte.
            Assert.Equal(0x12, usb.readFromTheInputBuffer(2));
            Assert.Equal(0xF0, usb.readFromTheInputBuffer(9));
        }

        [Fact]
        public void BufferIndicesBelowTwoAndAboveSixtyFourAreRefused()
        {
            // Indices 1 and 65 are refused without a write, so outputBuffer[1] still reads 0xFF.
            Assert.False(usb.writeToTheOutputBuffer(1, 7));
            Assert.False(usb.writeToTheOutputBuffer(65, 7));
            Assert.True(usb.writeToTheOutputBuffer(64, 7));
            Assert.Equal(0xFF, usb.outputBuffer[1]);
            usb.inputBuffer[1] = 7;
            // Reading outside 2 to 64 returns 0xFF, even where the buffer holds 7.
            Assert.Equal(0xFF, usb.readFromTheInputBuffer(1));
            Assert.Equal(0xFF, usb.readFromTheInputBuffer(65));
        }

        [Fact]
        public void DeviceChangeMessagesRescanWhenTheDeviceGoesAndComesBack()
        {
            Module1.UCRstatus = 1;
            Module1.Reconnect = 0;
            // The board is killed so that its socket is gone before the removal message arrives.
            // 0x8004 is the standard DBT_DEVICEREMOVECOMPLETE code.
            board.Dispose();
            board = null;
            Message removed = Message.Create(IntPtr.Zero, usbHidCommunication.WM_DEVICECHANGE, (IntPtr)0x8004, IntPtr.Zero);
            usb.handleDeviceChangeMessages(ref removed);
            Assert.False(usb.isDeviceAttached());
            Assert.False(Module1.ConnectedUSB);
            // Removal clears ConnectedUSB and UCRstatus and sets Reconnect to 1.
            Assert.Equal(0, Module1.UCRstatus);
            Assert.Equal(1, Module1.Reconnect);

            board = new BoardProcess($"--inputs 1,2,3,4 --usb {DevicePath}");
            Module1.Reconnect = 0;
            // The demo dialog forwards its window messages to the link.
            using (var window = new Window())
            {
                // 0x219 is WM_DEVICECHANGE and 0x8000 is DBT_DEVICEARRIVAL. The dialog's WndProc
                // forwards the message, and the link rescans and attaches to the new board.
                window.Deliver(Message.Create(window.Handle, 0x219, (IntPtr)0x8000, IntPtr.Zero));
            }
            Assert.True(usb.isDeviceAttached());
            Assert.True(Module1.ConnectedUSB);
            Assert.Equal(1, Module1.UCRstatus);
            Assert.Equal(1, Module1.Reconnect);
            // Byte 9 is the low byte of the fourth word, so 4 is a value only the restarted board
            // reports.
            Assert.Equal(4, Status()[9]);
        }

        private sealed class Window : XYZDemoDialog
        {
            /// <summary>
            /// WndProc is protected, so this subclass exposes it to deliver a message by hand.
            /// </summary>
            internal void Deliver(Message m) => WndProc(ref m);
        }

        [Fact]
        public void AStalledWorkerIsRestartedAndTheCallFails()
        {
            // The worker is kept so the test can show that the failed read replaced it.
            var worker = usb.the_usbWorkerThread;
            byte[] report = new byte[65];
            fixed (byte* p = report)
            {
                // Nothing was asked, so the board never answers the read.
                Assert.False(usb.ReadUSB(p));
            }
            Assert.NotSame(worker, usb.the_usbWorkerThread);
            Assert.True(usb.isDeviceAttached());
            // The link still answers afterwards: byte 3 is 0x34, the low byte of 4660.
            Assert.Equal(0x34, Status()[3]);
        }

        [Fact]
        public void DetachingSetsTheFlagsAndTheReconnectState()
        {
            Module1.UCRstatus = 1;
            Module1.Reconnect = 0;
            // A plain detach clears the attached flag, the broken flag and ConnectedUSB, and
            // leaves Reconnect at 0.
            usb.detachUsbDevice();
            Assert.False(usb.isDeviceAttached() || usb.isDeviceBroken() || Module1.ConnectedUSB);
            Assert.Equal(0, Module1.Reconnect);

            usb.findDevice();
            // A broken detach also raises the broken flag, clears UCRstatus and sets Reconnect to
            // 1.
            usb.detachBrokenUsbDevice();
            Assert.False(usb.isDeviceAttached() || Module1.ConnectedUSB);
            Assert.True(usb.isDeviceBroken());
            Assert.Equal(0, Module1.UCRstatus);
            Assert.Equal(1, Module1.Reconnect);

            usb.findDevice();
            // With UCRstatus at 10, a broken detach leaves it unchanged and sets USBInitPending
            // instead.
            Module1.UCRstatus = 10;
            Module1.USBInitPending = false;
            usb.detachBrokenUsbDevice();
            Assert.Equal(10, Module1.UCRstatus);
            Assert.True(Module1.USBInitPending);
        }

        [Fact]
        public void PiStopPlugSendsTheStopCommandToTheBoard()
        {
            Blocks.Reset();
            // The name points to a path with no profile file behind it. The ANSI copy is freed
            // only after piStopPlug has returned.
            IntPtr name = Marshal.StringToHGlobalAnsi(Path.Combine(Path.GetTempPath(), "telvatix-usb-no-profile"));
            Module1.ProfileName = (sbyte*)name;
            Module1.piStopPlug();
            Module1.ProfileName = null;
            Marshal.FreeHGlobal(name);
            // Byte 16 of the status reply is expected to be 6 once piStopPlug has sent its stop
            // command.
            Assert.Equal(6, Status()[16]);
        }
    }
}
