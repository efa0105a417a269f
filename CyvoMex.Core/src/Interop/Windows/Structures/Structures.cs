using System.Runtime.InteropServices;

namespace CyvoMex.Core.Interop.Windows.Structures;

/// <summary>
/// PERFORMANCE_INFORMATION: memory counters in pages, and the page size in bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct PerformanceInformation
{
    public uint Size;
    public nuint CommitTotal;
    public nuint CommitLimit;
    public nuint CommitPeak;
    public nuint PhysicalTotal;
    public nuint PhysicalAvailable;
    public nuint SystemCache;
    public nuint KernelTotal;
    public nuint KernelPaged;
    public nuint KernelNonpaged;
    public nuint PageSize;
    public uint HandleCount;
    public uint ProcessCount;
    public uint ThreadCount;
}

/// <summary>
/// SYSTEM_CODEINTEGRITY_INFORMATION.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct SystemCodeIntegrityInformation
{
    public uint Length;
    public uint Options;
}

/// <summary>
/// WLDP_HOST_INFORMATION.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct WldpHostInformation
{
    public uint Revision;
    public uint HostID;
    public IntPtr Source;
    public IntPtr FileHandle;
}

/// <summary>
/// WINTRUST_FILE_INFO.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct WinTrustFileInfo
{
    public uint Size;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string FilePath;
    public IntPtr FileHandle;
    public IntPtr KnownSubject;
}

/// <summary>
/// WINTRUST_DATA; File points at a WinTrustFileInfo when UnionChoice selects a file.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct WinTrustData
{
    public uint Size;
    public IntPtr PolicyCallbackData;
    public IntPtr SIPClientData;
    public uint UiChoice;
    public uint RevocationChecks;
    public uint UnionChoice;
    public IntPtr File;
    public uint StateAction;
    public IntPtr StateData;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string? URLReference;
    public uint ProvFlags;
    public uint UIContext;
    public IntPtr SignatureSettings;
}

/// <summary>
/// MEMORYSTATUSEX: memory load in percent and physical, page file and virtual sizes in bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct MemoryStatusEx
{
    public uint Length;
    public uint MemoryLoad;
    public ulong TotalPhysical;
    public ulong AvailablePhysical;
    public ulong TotalPageFile;
    public ulong AvailablePageFile;
    public ulong TotalVirtual;
    public ulong AvailableVirtual;
    public ulong AvailableExtendedVirtual;

    /// <summary>
    /// Sets Length, which GlobalMemoryStatusEx requires before it fills the rest.
    /// </summary>
    public static MemoryStatusEx Create() => new() { Length = (uint)Marshal.SizeOf<MemoryStatusEx>() };
}
