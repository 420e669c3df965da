// Stand-in for the motion-control board: answers the plug-in's UDP packets at 127.0.0.1 on the
// port it is given, with its own copy of the packet code, and keeps the board's state (type, input
// and output words, positions, jog, homing, probe, spindle, PWM, the parameter table it was sent).
// Usage: TELVATIX.Board.exe <udpPort> [--type N] [--inputs A,B,C,D] [--usb PATH]
// Typed lines: "inputs A B C D" sets the input words; "badsum on|off" spoils the replies' checksum.
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TELVATIX.Board
{
    partial class Board
    {
        internal static int Type;
        internal static int[] Inputs = new int[4];
        internal static int[] Outputs = new int[3];
        internal static readonly object Gate = new object();

        internal static int[] Positions = new int[6];
        internal static int[] JogDir = new int[6];
        internal static double[] JogSpeed = new double[6];
        internal static int HomingAxis = -1;
        internal static bool HomeDone;
        internal static bool Probing;
        internal static bool SpindleOn;
        internal static int SpindleDir;
        internal static double SpindleSpeed;
        internal static int[] Pwm = new int[4];
        internal static byte[] Parameters = new byte[209];
        internal static int[] Offsets = new int[6];
        internal static double[] OffsetUnits = new double[6];
        internal static bool BadSum;

        // Homing and probing each finish this long after they start.
        private const int RunMs = 300;
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static long lastMove;
        private static long homeEnd;
        private static long probeEnd;

        // The answer code for command n is Codes[n - 1] (the plug-in's CommCheck maps it back to n).
        private static readonly int[] Codes =
        {
            1839, 1840, 2095, 2096, 2351, 2352, 2607, 2608, 2863, 2864, 3119, 3120, 4143, 4144, 4399, 4400, 4655, 4656, 4911, 4912,
            5167, 5168, 5423, 5424, 5679, 5680, 5935, 5936, 6191, 6192, 6447, 6448, 6703, 6704, 6959, 6960, 7215, 7216, 7471, 7472,
        };

        static partial void StartUsb(string path);

        static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            string usb = null;
            for (int i = 1; i < args.Length - 1; i++)
            {
                switch (args[i])
                {
                    case "--type": Type = int.Parse(args[++i]); break;
                    case "--inputs": Inputs = Array.ConvertAll(args[++i].Split(','), int.Parse); break;
                    case "--usb": usb = args[++i]; break;
                }
            }
            var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            if (usb != null)
            {
                StartUsb(usb);
            }
            new Thread(ReadLines) { IsBackground = true }.Start();
            Console.WriteLine("ready");
            while (true)
            {
                IPEndPoint from = null;
                byte[] packet;
                try
                {
                    packet = udp.Receive(ref from);
                }
                catch (SocketException)
                {
                    continue;
                }
                byte[] reply;
                lock (Gate)
                {
                    reply = Answer(packet);
                }
                if (reply != null)
                {
                    udp.Send(reply, reply.Length, from);
                }
            }
        }

        private static void ReadLines()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                lock (Gate)
                {
                    if (words.Length == 5 && words[0] == "inputs")
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            Inputs[i] = int.Parse(words[i + 1]);
                        }
                    }
                    else if (words.Length == 2 && words[0] == "badsum")
                    {
                        BadSum = words[1] == "on";
                    }
                }
            }
        }

        /// <summary>Carries out a decoded command and returns the encoded status reply.</summary>
        private static byte[] Answer(byte[] p)
        {
            if (p.Length < 8 || !Decode(p))
            {
                return null;
            }
            int command = p[3];
            Move();
            switch (command)
            {
                case 1:
                    Cycle(p);
                    break;
                case 2:
                    for (int axis = 0; axis < 6; axis++)
                    {
                        if (p[6] == axis || p[6] == 6)
                        {
                            JogDir[axis] = p[7] == 0 ? 1 : -1;
                            JogSpeed[axis] = GetDouble(p, 8);
                        }
                    }
                    break;
                case 3:
                    for (int axis = 0; axis < 6; axis++)
                    {
                        if (p[6] == axis || p[6] == 6)
                        {
                            JogDir[axis] = 0;
                        }
                    }
                    break;
                case 4:
                    HomingAxis = p[6];
                    HomeDone = false;
                    homeEnd = Clock.ElapsedMilliseconds + RunMs;
                    break;
                case 5:
                    for (int axis = 0; axis < 6; axis++)
                    {
                        Positions[axis] = Get32(p, 6 + axis * 4);
                    }
                    break;
                case 6:
                    for (int axis = 0; axis < 6; axis++)
                    {
                        Offsets[axis] = Get32(p, 6 + axis * 4);
                        OffsetUnits[axis] = GetDouble(p, 30 + axis * 8);
                    }
                    break;
            }
            if (command < 1 || command > 40)
            {
                return null;
            }
            // Command 7 asks what the board holds: the status, then the parameter table and the offsets.
            byte[] reply = new byte[command == 7 ? 70 + Parameters.Length + 24 : 70];
            reply[0] = 35;
            reply[1] = 45;
            reply[2] = 62;
            reply[3] = (byte)command;
            reply[4] = p[4];
            reply[5] = p[5];
            Put16(reply, 6, Codes[command - 1]);
            reply[8] = (byte)Type;
            for (int i = 0; i < 4; i++)
            {
                Put16(reply, 9 + i * 2, Inputs[i]);
            }
            for (int i = 0; i < 3; i++)
            {
                // The output words, and as set and clear words what is on and what is off.
                Put16(reply, 17 + i * 2, Outputs[i]);
                Put16(reply, 23 + i * 2, Outputs[i]);
                Put16(reply, 29 + i * 2, ~Outputs[i] & 0xFFFF);
            }
            bool moving = HomingAxis >= 0;
            for (int axis = 0; axis < 6; axis++)
            {
                Put32(reply, 35 + axis * 4, Positions[axis]);
                moving |= JogDir[axis] != 0;
            }
            reply[59] = (byte)((moving ? 1 : 0) | (Probing ? 2 : 0) | (SpindleOn ? 4 : 0) | (SpindleDir != 0 ? 8 : 0) | (HomeDone ? 16 : 0) | 32);
            for (int i = 0; i < 4; i++)
            {
                // The analog inputs read back the PWM outputs, 12 bits.
                Put16(reply, 60 + i * 2, Math.Max(0, Math.Min(4095, Pwm[i])));
            }
            if (command == 7)
            {
                Parameters.CopyTo(reply, 68);
                for (int axis = 0; axis < 6; axis++)
                {
                    Put32(reply, 68 + Parameters.Length + axis * 4, Offsets[axis]);
                }
            }
            return Encode(reply);
        }

        /// <summary>Command 1: the plug-in's cycle, a command word, the spindle, PWM and maybe the parameter table.</summary>
        private static void Cycle(byte[] p)
        {
            int commands = Get16(p, 6);
            if ((commands & 1) != 0)
            {
                Array.Clear(JogDir, 0, 6);
                HomingAxis = -1;
                Probing = false;
            }
            if ((commands & 2) != 0 && p.Length >= 27 + Parameters.Length + 2)
            {
                Array.Copy(p, 27, Parameters, 0, Parameters.Length);
            }
            if ((commands & 4) != 0)
            {
                Probing = true;
                probeEnd = Clock.ElapsedMilliseconds + RunMs;
            }
            if ((commands & 8) != 0)
            {
                Probing = false;
            }
            if ((commands & 16) != 0)
            {
                SpindleOn = true;
                SpindleDir = p[10];
                SpindleSpeed = GetDouble(p, 11);
            }
            if ((commands & 32) != 0)
            {
                SpindleOn = false;
            }
            if ((commands & 64) != 0)
            {
                SpindleSpeed = GetDouble(p, 11);
            }
            // The spindle relay is output word 1, bit 0.
            Outputs[0] = SpindleOn ? Outputs[0] | 1 : Outputs[0] & ~1;
            for (int i = 0; i < 4; i++)
            {
                Pwm[i] = Get16(p, 19 + i * 2);
            }
        }

        /// <summary>Jogs move 1 count a millisecond per unit of speed (at least 1); homing and probing finish in time.</summary>
        private static void Move()
        {
            long now = Clock.ElapsedMilliseconds;
            for (int axis = 0; axis < 6; axis++)
            {
                Positions[axis] += JogDir[axis] * (int)((now - lastMove) * Math.Max(1.0, JogSpeed[axis]));
            }
            lastMove = now;
            if (HomingAxis >= 0 && now >= homeEnd)
            {
                Positions[HomingAxis] = 0;
                HomingAxis = -1;
                HomeDone = true;
            }
            if (Probing && now >= probeEnd)
            {
                Probing = false;
            }
        }

        private static bool Decode(byte[] p)
        {
            uint key = (uint)((p[4] << 8 | p[5]) + 538181632);
            Code(ref key);
            Code(ref key);
            for (int i = 0; i < p.Length; i++)
            {
                if (i != 4 && i != 5)
                {
                    p[i] -= Code(ref key);
                }
            }
            return p[0] == 35 && p[1] == 45 && p[2] == 62 && Sum(p) == Get16(p, p.Length - 2);
        }

        private static byte[] Encode(byte[] p)
        {
            Put16(p, p.Length - 2, BadSum ? Sum(p) ^ 1 : Sum(p));
            uint key = (uint)((p[4] << 8 | p[5]) + 538181632);
            Code(ref key);
            Code(ref key);
            for (int i = 0; i < p.Length; i++)
            {
                if (i != 4 && i != 5)
                {
                    p[i] += Code(ref key);
                }
            }
            return p;
        }

        private static byte Code(ref uint key)
        {
            key = key * 1103515245 + 12345;
            return (byte)(key >> 16);
        }

        private static int Sum(byte[] p)
        {
            int sum = 0;
            for (int i = 0; i < p.Length - 2; i++)
            {
                sum += p[i];
            }
            return sum & 0xFFFF;
        }

        private static void Put16(byte[] p, int at, int v)
        {
            p[at] = (byte)(v >> 8);
            p[at + 1] = (byte)v;
        }

        private static void Put32(byte[] p, int at, int v)
        {
            Put16(p, at, v >> 16);
            Put16(p, at + 2, v);
        }

        private static int Get16(byte[] p, int at) => p[at] << 8 | p[at + 1];

        private static int Get32(byte[] p, int at) => p[at] << 24 | p[at + 1] << 16 | p[at + 2] << 8 | p[at + 3];

        private static double GetDouble(byte[] p, int at) => BitConverter.Int64BitsToDouble((long)Get32(p, at) << 32 | (uint)Get32(p, at + 4));
    }
}
