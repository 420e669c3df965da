// Part of the stand-ins: memory below 2 GiB. The plug-in's code narrows pointers to 32 bits, as the
// 32-bit host it was written for allows, so the blocks and strings it reads that way live here.
using System;
using System.Runtime.InteropServices;

internal static class LowMemory
{
	/// <summary>Maps size bytes at the first free place from hint up that lies below 2 GiB.</summary>
	internal unsafe static void* Map(int size, long hint)
	{
		for (long at = hint; at + size <= int.MaxValue; at += 0x100000)
		{
			// PROT_READ | PROT_WRITE; MAP_PRIVATE | MAP_ANONYMOUS. The hint is taken when free.
			IntPtr block = mmap(new IntPtr(at), (UIntPtr)(uint)size, 3, 0x22, -1, IntPtr.Zero);
			if ((long)block == at)
			{
				return (void*)block;
			}
			if ((long)block != -1)
			{
				munmap(block, (UIntPtr)(uint)size);
			}
		}
		throw new OutOfMemoryException("no room for " + size + " bytes below 2 GiB");
	}

	[DllImport("libc", SetLastError = true)]
	private static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

	[DllImport("libc", SetLastError = true)]
	private static extern int munmap(IntPtr addr, UIntPtr length);
}
