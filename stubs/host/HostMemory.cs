// Stand-in for the CNC host program: the memory blocks it hands the plug-in.
using System;
using System.Runtime.InteropServices;

namespace TELVATIX.Host
{
    /// <summary>
    /// The Engine and MainPlanner blocks. The plug-in narrows their addresses to 32 bits, so they
    /// are mapped below 2 GiB.
    /// </summary>
    internal static unsafe class HostMemory
    {
        internal const int EngineSize = 512 * 1024;
        internal const int PlannerSize = 3 * 1024 * 1024;

        internal static void* MapLow(int size, long hint)
        {
            // PROT_READ | PROT_WRITE; MAP_PRIVATE | MAP_ANONYMOUS | MAP_32BIT.
            IntPtr block = mmap(new IntPtr(hint), (UIntPtr)(uint)size, 3, 0x62, -1, IntPtr.Zero);
            if ((long)block <= 0 || (long)block + size > int.MaxValue)
            {
                throw new OutOfMemoryException("no block of " + size + " bytes below 2 GiB");
            }
            return (void*)block;
        }

        /// <summary>Maps both blocks and hands them to the plug-in.</summary>
        internal static void MapBlocks()
        {
            Module1.Engine = MapLow(EngineSize, 0x10000000);
            Module1.MainPlanner = MapLow(PlannerSize, 0x20000000);
        }

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);
    }
}
