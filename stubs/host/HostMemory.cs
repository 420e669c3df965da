// Stand-in for the CNC host program: the memory blocks it hands the plug-in.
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

        internal static byte* Engine;
        internal static byte* Planner;

        internal static void MapBlocks()
        {
            Engine = (byte*)LowMemory.Map(EngineSize, 0x10000000);
            Planner = (byte*)LowMemory.Map(PlannerSize, 0x20000000);
        }

        /// <summary>
        /// The host's error text at MainPlanner + 1161996: a 32-bit pointer to the characters, after
        /// a 16-byte header of string manager, length, allocated length and reference count.
        /// </summary>
        internal static void SetUpErrorString()
        {
            int* header = (int*)LowMemory.Map(16 + 33, 0x28000000);
            header[2] = 32;
            header[3] = 1;
            *(int*)(Planner + 1161996) = (int)header + 16;
        }

        internal static string ErrorText()
        {
            sbyte* chars = (sbyte*)*(int*)(Planner + 1161996);
            return new string(chars, 0, *(int*)(chars - 12));
        }
    }
}
