/*
 * Wraps DXGI through raw COM vtable calls. EnumerateAll creates a factory and turns each adapter
 * into an IDXGIAdapter3 that owns one reference, copying its description once into a managed
 * DxgiAdapterDesc. EnumerateAdapterDescs and Open both build on that list: the first keeps only
 * the descriptions, and the second keeps one adapter open and releases the rest. An open adapter
 * then answers memory budget and driver version queries until Dispose releases its reference.
 */
using System.Runtime.InteropServices;

namespace AlmeVan.Data.Vram.Interop;

/// <summary>DXGI_ADAPTER_DESC1, with the description as a string.</summary>
public sealed class DxgiAdapterDesc
{
    public string? Description { get; init; }
    public uint VendorId { get; init; }
    public uint DeviceId { get; init; }
    public ulong DedicatedVideoMemory { get; init; }
    public LUID AdapterLuid { get; init; }
    public uint Flags { get; init; }
}

/// <summary>
/// An IDXGIAdapter3 (dxgi.dll, COM through its vtable): the adapter list, the driver version and
/// the local memory segment's budget.
/// </summary>
public sealed unsafe class DxgiAdapter3 : IDisposable
{
    private static readonly Guid IID_IDXGIFactory1 = new("770aae78-f26f-4dba-a829-253c83d1b387");
    private static readonly Guid IID_IDXGIAdapter3 = new("645967a4-1392-4310-a798-8053ce3e93fd");
    private static readonly Guid IID_IDXGIDevice = new("54ec77fa-1377-44e6-8c32-88fd5f44c84c");
    private const int DXGI_ERROR_NOT_FOUND = unchecked((int)0x887A0002);

    // vtable slots: IUnknown 0-2, IDXGIObject 3-6, IDXGIFactory 7-11, IDXGIFactory1 12-13;
    // IDXGIAdapter 7-9, IDXGIAdapter1 10, IDXGIAdapter2 11, IDXGIAdapter3 12-17.
    private const int SlotRelease = 2, SlotEnumAdapters1 = 12, SlotCheckInterfaceSupport = 9,
        SlotGetDesc1 = 10, SlotQueryVideoMemoryInfo = 14;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DXGI_ADAPTER_DESC1
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string Description;
        public uint VendorId, DeviceId, SubSysId, Revision;
        /// <summary>
        /// These are pointer-sized fields, matching the native SIZE_T members, so the struct's size
        /// follows the process bitness.
        /// </summary>
        public nuint DedicatedVideoMemory, DedicatedSystemMemory, SharedSystemMemory;
        public LUID AdapterLuid;
        public uint Flags;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VideoMemoryInfo
    {
        public ulong Budget, CurrentUsage, AvailableForReservation, CurrentReservation;
    }

    [DllImport("dxgi.dll")]
    private static extern int CreateDXGIFactory1(in Guid riid, out nint factory);

    private nint _adapter;

    public DxgiAdapterDesc Desc { get; }

    private DxgiAdapter3(nint adapter, DxgiAdapterDesc desc)
    {
        _adapter = adapter;
        Desc = desc;
    }

    /// <summary>
    /// Reads the vtable pointer stored at the start of the COM object and returns the function
    /// pointer at the given index.
    /// </summary>
    private static nint Slot(nint obj, int index) => (*(nint**)obj)[index];

    private static void Release(nint obj)
    {
        // A zero handle is skipped, so Dispose can run more than once after it clears _adapter.
        if (obj != 0) ((delegate* unmanaged[Stdcall]<nint, uint>)Slot(obj, SlotRelease))(obj);
    }

    private static DxgiAdapterDesc GetDesc(nint adapter)
    {
        DXGI_ADAPTER_DESC1 raw;
        // The struct holds an inline string, so it goes through a native buffer.
        var buffer = Marshal.AllocHGlobal(Marshal.SizeOf<DXGI_ADAPTER_DESC1>());
        try
        {
            Marshal.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<nint, nint, int>)Slot(adapter, SlotGetDesc1))(adapter, buffer));
            // Copies the buffer into the managed struct, turning the fixed 128-character field
            // into a string before the buffer is freed.
            raw = Marshal.PtrToStructure<DXGI_ADAPTER_DESC1>(buffer);
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
        return new DxgiAdapterDesc
        {
            Description = raw.Description,
            VendorId = raw.VendorId,
            DeviceId = raw.DeviceId,
            DedicatedVideoMemory = raw.DedicatedVideoMemory,
            AdapterLuid = raw.AdapterLuid,
            Flags = raw.Flags,
        };
    }

    /// <summary>Every adapter of a new factory, in DXGI's order, each as an IDXGIAdapter3.</summary>
    private static List<DxgiAdapter3> EnumerateAll()
    {
        var list = new List<DxgiAdapter3>();
        Marshal.ThrowExceptionForHR(CreateDXGIFactory1(IID_IDXGIFactory1, out var factory));
        try
        {
            var enumAdapters = (delegate* unmanaged[Stdcall]<nint, uint, nint*, int>)Slot(factory, SlotEnumAdapters1);
            for (uint i = 0; ; i++)
            {
                nint adapter1;
                // Asks for the adapter at index i. DXGI_ERROR_NOT_FOUND past the last adapter ends
                // the loop, and any other failing HRESULT throws.
                var hr = enumAdapters(factory, i, &adapter1);
                if (hr == DXGI_ERROR_NOT_FOUND) break;
                Marshal.ThrowExceptionForHR(hr);
                try
                {
                    // Adapters older than IDXGIAdapter3 (before Windows 10) are left out.
                    if (Marshal.QueryInterface(adapter1, in IID_IDXGIAdapter3, out var adapter3) == 0)
                        list.Add(new DxgiAdapter3(adapter3, GetDesc(adapter3)));
                }
                finally
                {
                    // QueryInterface added its own reference to adapter3, so the IDXGIAdapter1
                    // reference from EnumAdapters1 is dropped here in every case.
                    Release(adapter1);
                }
            }
        }
        finally
        {
            // The factory is released even when an HRESULT throws partway through the loop.
            Release(factory);
        }
        return list;
    }

    public static List<DxgiAdapterDesc> EnumerateAdapterDescs()
    {
        var adapters = EnumerateAll();
        var descs = adapters.Select(a => a.Desc).ToList();
        // Each adapter is released after its description was copied, so the returned list holds
        // only plain data and no COM references.
        foreach (var a in adapters) a.Dispose();
        return descs;
    }

    /// <summary>The adapter with this LUID, or the first hardware adapter; null when there is none.</summary>
    public static DxgiAdapter3? Open(LUID? luid)
    {
        DxgiAdapter3? found = null;
        foreach (var a in EnumerateAll())
        {
            // With a LUID the adapter must match it. Without one, adapters with the 2 bit set in
            // Flags are passed over.
            var match = luid.HasValue ? a.Desc.AdapterLuid.Equals(luid.Value) : (a.Desc.Flags & 2u) == 0;
            // Only the first match is kept. Later matches and all non-matching adapters are
            // released, so the caller owns just the returned one.
            if (found is null && match) found = a;
            else a.Dispose();
        }
        // Null when no adapter matched; VramInfoProvider.Query turns that into an
        // InvalidOperationException.
        return found;
    }

    /// <summary>DXGI_MEMORY_SEGMENT_GROUP_LOCAL of node 0: the dedicated memory budget.</summary>
    public VideoMemoryInfo QueryLocalMemory()
    {
        VideoMemoryInfo info;
        // Passes node 0 and segment group 0, the local group named in the summary; a failing
        // HRESULT throws.
        Marshal.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<nint, uint, int, VideoMemoryInfo*, int>)Slot(_adapter, SlotQueryVideoMemoryInfo))(_adapter, 0, 0, &info));
        return info;
    }

    /// <summary>The user-mode driver version, "a.b.c.d"; empty when the driver does not report it.</summary>
    public string GetDriverVersion()
    {
        long umd;
        var iid = IID_IDXGIDevice;
        // CheckInterfaceSupport for IDXGIDevice fills umd with the packed driver version, and a
        // nonzero HRESULT means the version was not reported.
        var hr = ((delegate* unmanaged[Stdcall]<nint, Guid*, long*, int>)Slot(_adapter, SlotCheckInterfaceSupport))(_adapter, &iid, &umd);
        if (hr != 0) return string.Empty;
        return $"{(umd >> 48) & 0xFFFF}.{(umd >> 32) & 0xFFFF}.{(umd >> 16) & 0xFFFF}.{umd & 0xFFFF}";
    }

    public void Dispose()
    {
        Release(_adapter);
        // Zeroed so that a second Dispose finds nothing to release.
        _adapter = 0;
    }
}
