// Stand-in for the Windows SDK types that the plug-in's Windows API declarations name. Only
// pointers to them are passed, so each is an empty struct.
#pragma warning disable CS8981
internal struct HWND__ { }
internal struct HINSTANCE__ { }
internal struct HKEY__ { }
internal struct HMENU__ { }
internal struct HRSRC__ { }
internal struct IUnknown { }
internal struct IBindStatusCallback { }
internal struct sockaddr { }
internal struct fd_set { }
internal struct timeval { }
internal struct WSAData { }
internal struct _WSAPROTOCOL_INFOA { }
internal struct _LARGE_INTEGER { }
internal struct _SECURITY_ATTRIBUTES { }
internal struct _RTL_CRITICAL_SECTION { }
internal struct tagMENUITEMINFOA { }
internal struct _EXCEPTION_POINTERS { }
internal struct _s__ThrowInfo { }
