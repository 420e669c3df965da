// Stand-in for the C++ compiler's module start-up runtime and ATL's string code that the plug-in's
// Module1 calls: plain bodies that do what each name stands for, in managed code.
using System;
using System.Runtime.InteropServices;

#pragma warning disable CS8981
internal enum __enative_startup_state
{
	__uninitialized,
	__initializing,
	__initialized
}

internal struct gcroot
{
	internal int handle;
}

namespace CrtImplementationDetails
{
	internal static class Progress
	{
		internal enum State
		{
			NotStarted,
			Started,
			Finished
		}
	}

	internal struct LanguageSupport
	{
		internal int handle;
	}

	internal class ThisModule
	{
	}
}

namespace std
{
	internal struct basic_string
	{
	}

	internal struct auto_ptr
	{
	}
}

namespace ATL
{
	/// <summary>A CString: its one 32-bit field points at the characters, just past the header.</summary>
	internal struct CStringT
	{
		internal int pszData;
	}

	/// <summary>The 16-byte header before the characters: manager, length, allocated size, references.</summary>
	internal struct CStringData
	{
		internal int pStringMgr;
		internal int nDataLength;
		internal int nAllocLength;
		internal int nRefs;
	}
}

internal partial class Module1
{
	internal static uint __native_dllmain_reason = uint.MaxValue;

	internal static uint __native_vcclrit_reason = uint.MaxValue;

	internal static __enative_startup_state __native_startup_state;

	internal static bool defaultDomainInitialized;

	internal static bool otherDomainInitialized;

	internal static bool nativeStartedHere;

	internal static int userCount;

	internal unsafe static delegate*<void>* __onexitbegin_m;

	internal unsafe static delegate*<void>* __onexitend_m;

	internal static uint __exit_list_size;

	/// <summary>Whether the module runs in the default application domain.</summary>
	internal static bool IsDefaultDomain()
	{
		return AppDomain.CurrentDomain.IsDefaultAppDomain();
	}

	/// <summary>Whether the module runs in another application domain.</summary>
	internal static bool IsOtherDomain()
	{
		return !AppDomain.CurrentDomain.IsDefaultAppDomain();
	}

	/// <summary>Initialises the default domain.</summary>
	internal unsafe static void RunDefaultDomainCallback()
	{
		DefaultDomainCallback(null);
	}

	/// <summary>The language support's initialisation: default domain, then the unload handler.</summary>
	internal unsafe static void RunInitializers(CrtImplementationDetails.LanguageSupport* _this)
	{
		InitializeDefaultDomain(_this);
		InitializeUninitializer(_this);
		defaultDomainInitialized = true;
		otherDomainInitialized = true;
	}

	/// <summary>The last user's teardown: the lock reference taken at start-up is dropped.</summary>
	internal static void TeardownLastUser()
	{
		RemoveLockReference();
	}

	internal unsafe static object GetLockObject()
	{
		return lockHandle == null ? null : GCHandle.FromIntPtr(new IntPtr(lockHandle)).Target;
	}

	internal unsafe static void SetLockObject(object lockObject)
	{
		lockHandle = (void*)GCHandle.ToIntPtr(GCHandle.Alloc(lockObject));
	}

	internal unsafe static void FreeLockObject()
	{
		GCHandle.FromIntPtr(new IntPtr(lockHandle)).Free();
		lockHandle = null;
	}

	/// <summary>The exit handler: runs the process exit list.</summary>
	internal static void ExitHandler()
	{
		_exit_callback();
	}

	internal unsafe static int _atexit_m(delegate*<void> func)
	{
		if (__onexitbegin_m == null || __onexitend_m - __onexitbegin_m >= __exit_list_size)
		{
			return -1;
		}
		*__onexitend_m = func;
		__onexitend_m++;
		return 0;
	}

	internal unsafe static void _exit_callback()
	{
		RunExitList(__onexitbegin_m, __onexitend_m);
		__onexitend_m = __onexitbegin_m;
	}

	internal unsafe static void _app_exit_callback()
	{
		RunExitList(__onexitbegin_app_domain, __onexitend_app_domain);
		__onexitend_app_domain = __onexitbegin_app_domain;
	}

	private unsafe static void RunExitList(delegate*<void>* begin, delegate*<void>* end)
	{
		while (begin != null && end > begin)
		{
			end--;
			(*end)();
		}
	}

	/// <summary>AtlThrow: raises the exception for an HRESULT.</summary>
	internal static void AtlThrow(int hr)
	{
		Marshal.ThrowExceptionForHR(hr);
	}

	/// <summary>CString Fork: a private copy of a shared buffer, the old one losing a reference.</summary>
	internal unsafe static void Fork(ATL.CStringT* str, int nLength)
	{
		ATL.CStringData* old = (ATL.CStringData*)(str->pszData - 16);
		CopyStringData(str, nLength);
		old->nRefs--;
	}

	/// <summary>CString Reallocate: the buffer grows to hold nLength characters.</summary>
	internal unsafe static void Reallocate(ATL.CStringT* str, int nLength)
	{
		CopyStringData(str, nLength);
	}

	/// <summary>CString SetString: the first nLength characters of pszSrc become the text.</summary>
	internal unsafe static void SetString(ATL.CStringT* str, sbyte* pszSrc, int nLength)
	{
		EnsureWritable(str, nLength);
		sbyte* chars = (sbyte*)str->pszData;
		for (int i = 0; i < nLength; i++)
		{
			chars[i] = pszSrc[i];
		}
		chars[nLength] = 0;
		((ATL.CStringData*)(str->pszData - 16))->nDataLength = nLength;
	}

	private unsafe static void CopyStringData(ATL.CStringT* str, int nLength)
	{
		ATL.CStringData* old = (ATL.CStringData*)(str->pszData - 16);
		// The string is read through 32-bit pointers, so its new buffer lies below 2 GiB.
		ATL.CStringData* data = (ATL.CStringData*)LowMemory.Map(nLength + 17, 0x30000000);
		int length = Math.Min(old->nDataLength, nLength);
		Buffer.MemoryCopy((byte*)old + 16, (byte*)data + 16, nLength + 1, length);
		*((byte*)data + 16 + length) = 0;
		data->pStringMgr = old->pStringMgr;
		data->nDataLength = length;
		data->nAllocLength = nLength;
		data->nRefs = 1;
		str->pszData = (int)data + 16;
	}
}
