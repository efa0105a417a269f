/*
 * Holds one graphics card's name, hardware Identifier and four bindable lists of sensor readings
 * (usage, stats, memory, fan), each with a JSON-ignored string-to-int dictionary. The constructor
 * registers all four lists for cross-thread binding on the UI dispatcher, invoking it when built
 * elsewhere. A JSON-ignored FirstPass flag and a fifth dictionary, DoubleNameMap, are not tied to
 * any one list. Identifier is serialized only as its string form under "Identifier". ClearGpuData
 * empties every list and dictionary, resets FirstPass, and with all=true also clears Name and
 * Identifier.
 */
using LibreHardwareMonitor.Hardware;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Data;
using AlmeVan.Data.Localization;

namespace AlmeVan.Data.Models;

public class Gpu
{
    private static readonly object _syncLockGpuUsage = new();
    private static readonly object _syncLockGpuStats = new();
    private static readonly object _syncLockGpuMemory = new();
    private static readonly object _syncLockGpuFan = new();

    public Gpu()
    {
        // Registration always runs on the dispatcher thread; Invoke makes the constructor wait for
        // it.
        if (Application.Current.Dispatcher.CheckAccess())
        {
            // We are already on the UI thread
            BindingOperations.EnableCollectionSynchronization(GpuUsage, _syncLockGpuUsage);
            BindingOperations.EnableCollectionSynchronization(GpuStats, _syncLockGpuStats);
            BindingOperations.EnableCollectionSynchronization(GpuMemory, _syncLockGpuMemory);
            BindingOperations.EnableCollectionSynchronization(GpuFan, _syncLockGpuFan);
        }
        else
        {
            // Otherwise, invoke on the UI dispatcher
            Application.Current.Dispatcher.Invoke(() =>
            {
                BindingOperations.EnableCollectionSynchronization(GpuUsage, _syncLockGpuUsage);
                BindingOperations.EnableCollectionSynchronization(GpuStats, _syncLockGpuStats);
                BindingOperations.EnableCollectionSynchronization(GpuMemory, _syncLockGpuMemory);
                BindingOperations.EnableCollectionSynchronization(GpuFan, _syncLockGpuFan);
            });
        }
    }

    public ObservableCollection<SensorData> GpuUsage { get; } = [];
    public ObservableCollection<SensorData> GpuStats { get; } = [];
    public ObservableCollection<SensorData> GpuMemory { get; } = [];
    public ObservableCollection<SensorData> GpuFan { get; } = [];

    public string Name { get; set; }


    /// <summary>
    /// FirstPass is not saved to JSON and starts false; ClearGpuData sets it back to false
    /// whichever way all is passed.
    /// </summary>
    [JsonIgnore]
    public bool FirstPass { get; set; }

    [JsonIgnore]
    public Identifier Identifier { get; set; }

    /// <summary>
    /// This stands in for the ignored Identifier, so the JSON key stays "Identifier" while holding
    /// its ToString text.
    /// </summary>
    [JsonPropertyName("Identifier")]
    public string IdentifierForSerialization => Identifier.ToString();

    [JsonIgnore]
    public Dictionary<string, int> GpuUsageMap { get; } = [];
    [JsonIgnore]
    public Dictionary<string, int> GpuStatsMap { get; } = [];
    [JsonIgnore]
    public Dictionary<string, int> GpuMemoryMap { get; } = [];
    [JsonIgnore]
    public Dictionary<string, int> GpuFanMap { get; } = [];


    /// <summary>
    /// DoubleNameMap belongs to no single reading list, but it is cleared along with the other
    /// dictionaries.
    /// </summary>
    [JsonIgnore]
    public Dictionary<string, int> DoubleNameMap { get; } = [];

    /// <summary>
    /// With all=false, Name and Identifier are kept and everything else is reset, so the same card
    /// can be refilled from scratch.
    /// </summary>
    public void ClearGpuData(bool all = true)
    {
        if (all)
            Name = "";
        if (all)
            Identifier = default!;
        FirstPass = false;
        GpuUsage.Clear();
        GpuStats.Clear();
        GpuMemory.Clear();
        GpuFan.Clear();
        GpuUsageMap.Clear();
        GpuStatsMap.Clear();
        GpuMemoryMap.Clear();
        GpuFanMap.Clear();
        DoubleNameMap.Clear();

    }
}
