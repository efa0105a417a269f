using AlmeVan.Data.Vram.Interop;
using AlmeVan.Data.Vram.Models;

namespace AlmeVan.Data.Vram.Core;

/// <summary>
/// Reads one adapter: name, driver and size through DXGI, its budget through IDXGIAdapter3, and
/// the whole system's use of it through the performance counters.
/// </summary>
public sealed class VramInfoProvider : IDisposable
{
    private const double BytesPerMb = 1024.0 * 1024.0;

    private readonly object _lock = new();
    private LUID? _luid;
    private DxgiAdapter3? _adapter;
    private string _driverVersion = string.Empty;

    /// <param name="luid">The adapter to read; null takes the first hardware adapter.</param>
    public VramInfoProvider(LUID? luid) => _luid = luid;

    /// <summary>Switches adapters; the new one is opened by the next Query.</summary>
    public void SetAdapter(LUID luid)
    {
        lock (_lock)
        {
            if (_luid.Equals(luid)) return;
            _luid = luid;
            _adapter?.Dispose();
            _adapter = null;
        }
    }

    public VramInfo Query()
    {
        lock (_lock)
        {
            if (_adapter is null)
            {
                _adapter = DxgiAdapter3.Open(_luid) ?? throw new InvalidOperationException("No DXGI adapter found.");
                _driverVersion = _adapter.GetDriverVersion();
            }
            var desc = _adapter.Desc;
            var memory = _adapter.QueryLocalMemory();
            return new VramInfo
            {
                AdapterName = (desc.Description ?? string.Empty).TrimEnd('\0'),
                DriverVersion = _driverVersion,
                TotalVramMb = desc.DedicatedVideoMemory / BytesPerMb,
                SystemUsageMb = SystemVramReader.GetSystemDedicatedUsageBytes(desc.AdapterLuid) / BytesPerMb,
                SystemSharedMb = SystemVramReader.GetSystemSharedUsageBytes(desc.AdapterLuid) / BytesPerMb,
                BudgetBytes = memory.Budget,
                AvailableForReservation = memory.AvailableForReservation,
            };
        }
    }

    public void Dispose()
    {
        lock (_lock)
        {
            _adapter?.Dispose();
            _adapter = null;
        }
    }
}
