/*
 * Holds one hardware sensor's name and latest readings for binding, plus two display flags. Every
 * reading is a nullable float, so a reading the sensor does not provide stays null instead of
 * showing as 0. Each setter raises PropertyChanged on every assignment. ColorTemp and HighLight
 * carry JsonIgnore, so System.Text.Json serialization writes only the name and the readings.
 */
using System;
using System.Text.Json.Serialization;
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data.Models
{
    // ========================================================================
    // Monitoring Models
    // ========================================================================
    /// <summary>
    /// Hardware sensor reader
    /// </summary>
    public class SensorData : ViewModelBase
    {
        private string? _name;
        public string? Name { get => _name; set { _name = value; OnPropertyChanged(nameof(Name)); } }

        private float? _tempCelsius; // Nullable number
        public float? TempCelsius
        {
            get => _tempCelsius;
            set
            {
                _tempCelsius = value; OnPropertyChanged(nameof(TempCelsius));
            }
        }
        /// <summary>
        /// Min and max temperatures are stored as given; nothing in this class updates them from
        /// TempCelsius.
        /// </summary>
        private float? _tempMinCelsius; // Nullable number
        public float? TempMinCelsius
        {
            get => _tempMinCelsius;
            set { _tempMinCelsius = value; OnPropertyChanged(nameof(TempMinCelsius)); }
        }
        private float? _tempMaxCelsius; // Nullable number
        public float? TempMaxCelsius
        {
            get => _tempMaxCelsius;
            set { _tempMaxCelsius = value; OnPropertyChanged(nameof(TempMaxCelsius)); }
        }

        private float? _clock; // Nullable number
        public float? Clock { get => _clock; set { _clock = value; OnPropertyChanged(nameof(Clock)); } }

        private float? _watt; // Nullable number
        public float? Watt { get => _watt; set { _watt = value; OnPropertyChanged(nameof(Watt)); } }

        private float? _volt; // Nullable number
        public float? Volt { get => _volt; set { _volt = value; OnPropertyChanged(nameof(Volt)); } }

        private float? _usage; // Nullable number
        public float? Usage { get => _usage; set { _usage = value; OnPropertyChanged(nameof(Usage)); } }

        private float? _memory; // Nullable number
        public float? Memory { get => _memory; set { _memory = value; OnPropertyChanged(nameof(Memory)); } }

        private float? _fan; // Nullable number
        public float? Fan { get => _fan; set { _fan = value; OnPropertyChanged(nameof(Fan)); } }

        private int _colorTemp;
        /// <summary>
        /// Excluded from JSON, so this value is not written when the object is serialized, and it
        /// stays at its default of 0 on an object read from JSON.
        /// </summary>
        [JsonIgnore]
        public int ColorTemp
        {
            get => _colorTemp;
            set { _colorTemp = value; OnPropertyChanged(nameof(ColorTemp)); }
        }

        private bool _highLight;
        /// <summary>
        /// Also excluded from JSON; it stays false on a deserialized object.
        /// </summary>
        [JsonIgnore]
        public bool HighLight
        {
            get => _highLight;
            set { _highLight = value; OnPropertyChanged(nameof(HighLight)); }
        }
    }
}
