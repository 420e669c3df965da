using System;
using TELVATIX.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TELVATIX.Tests
{
    /// <summary>The host's blocks, as the host stand-in maps them.</summary>
    internal static unsafe class Blocks
    {
        private static bool mapped;

        /// <summary>Maps the blocks on first use, hands them to the plug-in and clears them.</summary>
        internal static void Reset()
        {
            if (!mapped)
            {
                HostMemory.MapBlocks();
                mapped = true;
            }
            Module1.Engine = HostMemory.Engine;
            Module1.MainPlanner = HostMemory.Planner;
            Clear(Engine, HostMemory.EngineSize);
            Clear(Planner, HostMemory.PlannerSize);
        }

        /// <summary>
        /// The plug-in's start as the host calls it, with the profile named, its links pointed at
        /// an address, port and device path where no board answers.
        /// </summary>
        internal static void Start(string profile)
        {
            Reset();
            HostMemory.SetUpErrorString();
            Module1.BoardAddress = "127.0.0.1";
            Module1.BoardPort = 9;
            Module1.UsbDevicePath = profile + ".sock";
            Module1.piInitControl((sbyte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(profile), HostMemory.Engine, HostMemory.Planner, null, null);
        }

        private static void Clear(byte* block, int size)
        {
            for (int i = 0; i < size; i++)
            {
                block[i] = 0;
            }
        }

        internal static byte* Engine => (byte*)Module1.Engine;

        internal static byte* Planner => (byte*)Module1.MainPlanner;

        /// <summary>Input slot x: enable, pin, port.</summary>
        internal static void Input(int x, int port, int pin)
        {
            Engine[164592 + x * 16] = 1;
            Engine[164593 + x * 16] = (byte)pin;
            Engine[164594 + x * 16] = (byte)port;
        }

        /// <summary>Output record x: enable, pin, port.</summary>
        internal static void Output(int x, int port, int pin)
        {
            Engine[165440 + x * 5] = 1;
            Engine[165441 + x * 5] = (byte)pin;
            Engine[165442 + x * 5] = (byte)port;
        }

        /// <summary>Axis record: enabled, step port/pin, dir port/pin.</summary>
        internal static void Axis(int axis, int stepPort, int stepPin, int dirPort, int dirPin)
        {
            byte* a = Engine + axis * 96;
            a[163955] = 1;
            a[163930] = (byte)stepPort;
            a[163928] = (byte)stepPin;
            a[163931] = (byte)dirPort;
            a[163929] = (byte)dirPin;
        }
    }
}
