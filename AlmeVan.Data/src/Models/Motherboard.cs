/*
 * Holds the mainboard's name and four bindable lists of sensor readings (memory, voltage,
 * temperature, fan), each paired with a string-to-int dictionary that is kept out of JSON. Each
 * list gets its own lock registered with WPF collection synchronization, so background code can
 * change a list while the UI is bound to it. The Name setter always raises its change notification
 * on the UI dispatcher. ClearMotherboardData empties every list and dictionary, and also blanks
 * the name unless told to keep it.
 */
using AlmeVan.Data.Localization;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Data;
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data.Models;

public class Motherboard : ViewModelBase
{
    /// <summary>
    /// The locks are static, so all Motherboard instances share these four objects; code that
    /// changes a list from another thread must hold the matching lock.
    /// </summary>
    private static readonly object _syncLockMoboMemory = new();
    private static readonly object _syncLockMoboVolt = new();
    private static readonly object _syncLockMoboTemp = new();
    private static readonly object _syncLockMoboFan = new();

    public Motherboard()
    {
        // After registration, WPF takes the given lock whenever it reads the list for binding.
        BindingOperations.EnableCollectionSynchronization(MotherboardMemory, _syncLockMoboMemory);
        BindingOperations.EnableCollectionSynchronization(MotherboardVolt, _syncLockMoboVolt);
        BindingOperations.EnableCollectionSynchronization(MotherboardTemp, _syncLockMoboTemp);
        BindingOperations.EnableCollectionSynchronization(MotherboardFan, _syncLockMoboFan);
    }

    private string _name = "";

    public string Name
    {
        get => _name;
        set
        {
            // From a background thread the update runs through Invoke, so the caller waits until
            // the field is set and the notification is raised on the UI thread.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                });
            }

        }
    }

    public ObservableCollection<SensorData> MotherboardMemory { get; } = [];

    public ObservableCollection<SensorData> MotherboardVolt { get; } = [];

    public ObservableCollection<SensorData> MotherboardTemp { get; } = [];

    public ObservableCollection<SensorData> MotherboardFan { get; } = [];

    /// <summary>
    /// These dictionaries are excluded from serialization, so only the name and the reading lists
    /// appear in the JSON output.
    /// </summary>
    [JsonIgnore]
    public Dictionary<string, int> MoboMemMap { get; } = [];

    [JsonIgnore]
    public Dictionary<string, int> MoboVoltMap { get; } = [];

    [JsonIgnore]
    public Dictionary<string, int> MoboTempMap { get; } = [];

    [JsonIgnore]
    public Dictionary<string, int> MoboFanMap { get; } = [];

    /// <summary>
    /// With all=false the name survives and only readings and dictionaries are emptied; lists and
    /// dictionaries are always cleared together.
    /// </summary>
    public void ClearMotherboardData(bool all = true)
    {
        if (all)
            Name = "";
        MoboFanMap.Clear();
        MoboVoltMap.Clear();
        MoboTempMap.Clear();
        MoboMemMap.Clear();
        MotherboardTemp.Clear();
        MotherboardMemory.Clear();
        MotherboardVolt.Clear();
        MotherboardFan.Clear();

    }
}
