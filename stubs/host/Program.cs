// Stand-in for the CNC host program that loads the plug-in: it maps the Engine and MainPlanner
// blocks, sets up the error text, writes a profile pointing the board at this machine when none
// exists, calls the plug-in's start, calls piUpdate ten times a second, runs the windows' message
// loop, and takes typed commands that call the plug-in's pi* entries and print what a host shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace TELVATIX.Host
{
    internal static unsafe class Program
    {
        private static readonly Dictionary<short, double> dros = new Dictionary<short, double>();
        private static Form host;

        /// <summary>Arguments: profile name, board UDP port and USB device path for a new profile.</summary>
        [STAThread]
        private static void Main(string[] args)
        {
            string profile = args.Length > 0 ? args[0] : "TELVATIX";
            if (!File.Exists(profile + ".xml"))
            {
                string port = args.Length > 1 ? args[1] : "20010";
                string device = args.Length > 2 ? args[2] : "/tmp/telvatix-board.sock";
                File.WriteAllText(profile + ".xml", "<profile><" + Module1.ProfileSection + "><BoardAddress>127.0.0.1</BoardAddress><BoardPort>" + port + "</BoardPort><UsbDevicePath>" + device + "</UsbDevicePath></" + Module1.ProfileSection + "></profile>");
            }
            HostMemory.MapBlocks();
            HostMemory.SetUpErrorString();
            ConfigureMachine();
            host = new Form();
            IntPtr handle = host.Handle;
            // The plug-in keeps the profile name for piStopPlug, so it lives in unmanaged memory.
            sbyte* name = (sbyte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(profile);
            Module1.piInitControl(name, HostMemory.Engine, HostMemory.Planner, dro => dros.TryGetValue(dro, out double value) ? value : 0.0, (dro, value) => dros[dro] = value);
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) => Module1.piUpdate();
            timer.Start();
            new Thread(ReadCommands) { IsBackground = true }.Start();
            Console.WriteLine("started; type a command (show, update, notify ID, menu, dwell T, reset, jogon AXIS DIR SPEED, jogoff AXIS, purge FLAGS, probe, home AXIS, stop, error TEXT, dro N [VALUE], quit)");
            Application.Run();
        }

        /// <summary>The machine set up in the host: three axes, five inputs and four outputs on port 1.</summary>
        private static void ConfigureMachine()
        {
            byte* engine = HostMemory.Engine;
            for (int axis = 0; axis < 3; axis++)
            {
                engine[163955 + axis * 96] = 1;
                engine[163930 + axis * 96] = 1;
                engine[163931 + axis * 96] = 1;
                engine[163928 + axis * 96] = (byte)(2 + axis * 2);
                engine[163929 + axis * 96] = (byte)(3 + axis * 2);
                *(double*)(HostMemory.Planner + 586904 + axis * 8) = 1000.0;
            }
            byte[] inputs = { 10, 11, 12, 13, 15 };
            for (int slot = 0; slot < inputs.Length; slot++)
            {
                engine[164592 + slot * 16] = 1;
                engine[164593 + slot * 16] = inputs[slot];
                engine[164594 + slot * 16] = 1;
            }
            byte[] outputs = { 1, 14, 16, 17 };
            for (int i = 0; i < outputs.Length; i++)
            {
                engine[165440 + (7 + i) * 5] = 1;
                engine[165441 + (7 + i) * 5] = outputs[i];
                engine[165442 + (7 + i) * 5] = 1;
            }
        }

        private static void ReadCommands()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string command = line;
                host.Invoke((MethodInvoker)(() => Run(command)));
            }
            host.Invoke((MethodInvoker)(() => Run("quit")));
        }

        private static void Run(string line)
        {
            string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
            {
                return;
            }
            try
            {
                switch (w[0])
                {
                    case "update": Module1.piUpdate(); break;
                    case "notify": Module1.piNotify(int.Parse(w[1])); break;
                    case "menu": Module1.piNotify(Module1.menuStart); break;
                    case "dwell": Module1.piDoDwell(double.Parse(w[1])); break;
                    case "reset": Module1.piReset(); break;
                    case "jogon": Module1.piJogOn(short.Parse(w[1]), short.Parse(w[2]), double.Parse(w[3])); break;
                    case "jogoff": Module1.piJogOff(short.Parse(w[1])); break;
                    case "purge": Module1.piPurge(short.Parse(w[1])); break;
                    case "probe": Module1.piProbe(); break;
                    case "home": Module1.piHome(short.Parse(w[1])); break;
                    case "stop": Module1.piNotify(10); break;
                    case "error":
                        fixed (byte* text = Encoding.ASCII.GetBytes(line.Substring(5).Trim() + "\0"))
                        {
                            Module1.SetMachError((sbyte*)text);
                        }
                        break;
                    case "dro":
                        if (w.Length > 2)
                        {
                            dros[short.Parse(w[1])] = double.Parse(w[2]);
                        }
                        Console.WriteLine("DRO " + w[1] + " = " + (dros.TryGetValue(short.Parse(w[1]), out double value) ? value : 0.0));
                        break;
                    case "show": Show(); break;
                    case "quit":
                        Module1.piStopPlug();
                        Console.WriteLine("profile saved; bye");
                        Environment.Exit(0);
                        break;
                    default: Console.WriteLine("unknown command: " + w[0]); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                Console.WriteLine("bad arguments: " + line);
            }
        }

        private static void Show()
        {
            byte* engine = HostMemory.Engine;
            var text = new StringBuilder();
            for (int axis = 0; axis < 6; axis++)
            {
                text.AppendFormat("axis {0}: position {1} homed {2} jog {3} homing {4}\n", "XYZABC"[axis], *(int*)(engine + 163920 + axis * 96), engine[166553 + axis], engine[163956 + axis * 96], engine[163964 + axis * 96]);
            }
            for (int slot = 0; slot < 52; slot++)
            {
                if (engine[164592 + slot * 16] != 0)
                {
                    text.AppendFormat("input {0} (port {1} pin {2}): {3}\n", slot, engine[164594 + slot * 16], engine[164593 + slot * 16], engine[164596 + slot * 16]);
                }
            }
            for (int output = 0; output < 64; output++)
            {
                if (engine[165440 + output * 5] != 0)
                {
                    text.AppendFormat("output {0} (port {1} pin {2}): {3}\n", output, engine[165442 + output * 5], engine[165441 + output * 5], engine[165444 + output * 5]);
                }
            }
            text.AppendFormat("dwell {0}\n", *(int*)(engine + 166476));
            foreach (KeyValuePair<short, double> dro in dros)
            {
                text.AppendFormat("DRO {0} = {1}\n", dro.Key, dro.Value);
            }
            text.AppendFormat("error: {0}", HostMemory.ErrorText());
            Console.WriteLine(text);
        }
    }
}
