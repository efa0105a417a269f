/*
 * Holds a motherboard's name and four lists of sensor readings (memory, voltage, temperature and
 * fan) for WPF binding, with a string-to-int map kept beside each list. The constructor registers
 * each list with a lock so WPF can accept changes made off the UI thread. ClearMotherboardData
 * empties every map and list, and can keep the name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using System.Windows.Data;

namespace AlmeVan.Data.Models
{
    public class Motherboard : ViewModels.ViewModelBase
    {
        private string _name = "";
        public string Name
        {
            get => _name;
            // On the UI thread the value is set directly; from any other thread, Invoke blocks
            // until the dispatcher has set it and raised the change notification.
            set
            {
                if (System.Windows.Application.Current.Dispatcher.CheckAccess())
                {
                    _name = value;
                    OnPropertyChanged();
                }
                else System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    _name = value;
                    OnPropertyChanged();
                });
            }
        }

        /// <summary>
        /// Static, so one lock object serves this collection across every Motherboard instance.
        /// </summary>
        private static readonly object _syncLockMoboMemory = new();
        public ObservableCollection<SensorData> MotherboardMemory { get; } = [];

        private static readonly object _syncLockMoboVolt = new();
        public ObservableCollection<SensorData> MotherboardVolt { get; } = [];

        private static readonly object _syncLockMoboTemp = new();
        public ObservableCollection<SensorData> MotherboardTemp { get; } = [];

        private static readonly object _syncLockMoboFan = new();
        public ObservableCollection<SensorData> MotherboardFan { get; } = [];

        /// <summary>
        /// The maps are left out of JSON output, while the reading collections are not.
        /// </summary>
        [JsonIgnore] public Dictionary<string, int> MoboMemMap { get; } = [];
        [JsonIgnore] public Dictionary<string, int> MoboVoltMap { get; } = [];
        [JsonIgnore] public Dictionary<string, int> MoboTempMap { get; } = [];
        [JsonIgnore] public Dictionary<string, int> MoboFanMap { get; } = [];

        public Motherboard()
        {
            BindingOperations.EnableCollectionSynchronization(MotherboardMemory, _syncLockMoboMemory);
            BindingOperations.EnableCollectionSynchronization(MotherboardVolt, _syncLockMoboVolt);
            BindingOperations.EnableCollectionSynchronization(MotherboardTemp, _syncLockMoboTemp);
            BindingOperations.EnableCollectionSynchronization(MotherboardFan, _syncLockMoboFan);
        }

        public void ClearMotherboardData(bool all = true)
        {
            // Passing false keeps the current Name and clears only the maps and readings.
            if (all) Name = "";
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
}
