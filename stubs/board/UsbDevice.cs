// Stand-in for the board's USB HID device: listens on the Unix socket path given with --usb, one
// client at a time (accepting again after a disconnect), in 65-byte reports, byte 0 the report ID 0
// and byte 1 the command. Command 1 asks for the status; the reply has bytes 2-9 the input words,
// 10-15 the output words (16 bits each, high byte first) and byte 16 the last other command
// received. Any other command is carried out (6 stops jogs, homing and probing) and not answered.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TELVATIX.Board
{
    partial class Board
    {
        internal static int LastUsbCommand;

        static partial void StartUsb(string path)
        {
            File.Delete(path);
            var listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
            listener.Bind(new UnixEndPoint(path));
            listener.Listen(1);
            new Thread(() => ServeUsb(listener)) { IsBackground = true }.Start();
        }

        private static void ServeUsb(Socket listener)
        {
            while (true)
            {
                using (Socket client = listener.Accept())
                {
                    byte[] report = new byte[65];
                    while (ReceiveReport(client, report))
                    {
                        byte[] reply;
                        lock (Gate)
                        {
                            reply = UsbAnswer(report);
                        }
                        if (reply != null)
                        {
                            try
                            {
                                client.Send(reply);
                            }
                            catch (SocketException)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        private static bool ReceiveReport(Socket client, byte[] report)
        {
            int got = 0;
            while (got < report.Length)
            {
                int n;
                try
                {
                    n = client.Receive(report, got, report.Length - got, SocketFlags.None);
                }
                catch (SocketException)
                {
                    return false;
                }
                if (n == 0)
                {
                    return false;
                }
                got += n;
            }
            return true;
        }

        private static byte[] UsbAnswer(byte[] report)
        {
            int command = report[1];
            if (command != 1)
            {
                LastUsbCommand = command;
                if (command == 6)
                {
                    Array.Clear(JogDir, 0, 6);
                    HomingAxis = -1;
                    Probing = false;
                }
                return null;
            }
            byte[] reply = new byte[65];
            reply[1] = 1;
            for (int i = 0; i < 4; i++)
            {
                Put16(reply, 2 + i * 2, Inputs[i]);
            }
            for (int i = 0; i < 3; i++)
            {
                Put16(reply, 10 + i * 2, Outputs[i]);
            }
            reply[16] = (byte)LastUsbCommand;
            return reply;
        }

        /// <summary>A Unix socket address (sockaddr_un: the family, then the path ending in a zero).</summary>
        private sealed class UnixEndPoint : EndPoint
        {
            private readonly string path;

            internal UnixEndPoint(string path)
            {
                this.path = path;
            }

            public override AddressFamily AddressFamily => AddressFamily.Unix;

            public override SocketAddress Serialize()
            {
                byte[] name = Encoding.UTF8.GetBytes(path);
                var address = new SocketAddress(AddressFamily.Unix, 2 + name.Length + 1);
                for (int i = 0; i < name.Length; i++)
                {
                    address[2 + i] = name[i];
                }
                return address;
            }

            public override EndPoint Create(SocketAddress address)
            {
                var name = new StringBuilder();
                for (int i = 2; i < address.Size && address[i] != 0; i++)
                {
                    name.Append((char)address[i]);
                }
                return new UnixEndPoint(name.ToString());
            }
        }
    }
}
