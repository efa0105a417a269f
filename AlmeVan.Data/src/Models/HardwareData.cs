/*
 * Root of the live readings: one mainboard object and lists of CPU and GPU objects, with both
 * lists registered for cross-thread binding. ClearHardwareData empties both lists and fully resets
 * the mainboard, including its name.
 */
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace AlmeVan.Data.Models;

public class HardwareData
{
    private static readonly object _syncLockCpuUsageStats = new();
    private static readonly object _syncLockGpuUsageStats = new();
    public HardwareData()
    {
        BindingOperations.EnableCollectionSynchronization(CpuSensor, _syncLockCpuUsageStats);
        BindingOperations.EnableCollectionSynchronization(GpuSensor, _syncLockGpuUsageStats);
    }

    /// <summary>
    /// The mainboard object is created once and never replaced, so bindings to it stay valid;
    /// clearing only empties its contents.
    /// </summary>
    public Motherboard MotherboardSensor { get; } = new();

    public ObservableCollection<Cpu> CpuSensor { get; } = [];

    public ObservableCollection<Gpu> GpuSensor { get; } = [];

    public void ClearHardwareData()
    {
        CpuSensor.Clear();
        GpuSensor.Clear();
        // The default all=true also blanks the mainboard's Name.
        MotherboardSensor.ClearMotherboardData();
    }
}
