/*
 * Holds one processor's name, its hardware Identifier and two bindable lists of sensor readings,
 * each with a JSON-ignored string-to-int dictionary. The constructor registers both lists for
 * cross-thread binding on the UI dispatcher, calling Invoke when it is built on another thread. In
 * JSON the Identifier appears only as its string form under the key "Identifier".
 */
using LibreHardwareMonitor.Hardware;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Data;

namespace AlmeVan.Data.Models;

public class Cpu
{
    private static readonly object _syncLockCpuUsage = new();
    private static readonly object _syncLockCpuStats = new();

    public Cpu()
    {
        // The registration is always done on the dispatcher thread; Invoke blocks the constructor
        // until it has finished.
        if (Application.Current.Dispatcher.CheckAccess())
        {
            // We are already on the UI thread
            BindingOperations.EnableCollectionSynchronization(CpuUsage, _syncLockCpuUsage);
            BindingOperations.EnableCollectionSynchronization(CpuStats, _syncLockCpuStats);
        }
        else
        {
            // Otherwise, invoke on the UI dispatcher
            Application.Current.Dispatcher.Invoke(() =>
            {
                BindingOperations.EnableCollectionSynchronization(CpuUsage, _syncLockCpuUsage);
                BindingOperations.EnableCollectionSynchronization(CpuStats, _syncLockCpuStats);
            });
        }

    }
    public ObservableCollection<SensorData> CpuUsage { get; } = [];

    [JsonIgnore]
    public Identifier Identifier { get; set; }

    [JsonPropertyName("Identifier")]
    public string IdentifierForSerialization => Identifier.ToString();

    public ObservableCollection<SensorData> CpuStats { get; } = [];

    public string Name { get; set; }

    [JsonIgnore]
    public Dictionary<string, int> CpuUsageMap { get; } = [];
    [JsonIgnore]
    public Dictionary<string, int> CpuStatsMap { get; } = [];
    /// <summary>
    /// With all=true, Name and Identifier are reset as well; with all=false, the processor keeps
    /// its identity and only the readings and dictionaries are emptied.
    /// </summary>
    public void ClearCpuData(bool all = true)
    {
        if (all)
            Name = "";
        if (all)
            Identifier = default!;
        CpuUsage.Clear();
        CpuStats.Clear();
        CpuUsageMap.Clear();
        CpuStatsMap.Clear();
    }


}
