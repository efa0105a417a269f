/*
 * Persisted monitoring settings: whether CPU, GPU and mainboard readings are enabled, whether they
 * are exported, and the export interval and file path. Each Enable setter raises a change
 * notification, and setting it to true also resets that group's Clear flag. The Clear flags are
 * JSON-ignored, so they always start false after loading.
 */
using System;
using System.IO;
using System.Text.Json.Serialization;
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data.Models;

public class MonitoringSettings : ViewModelBase
{
    private bool _cpuEnable = true;
    private bool _gpuEnable = true;
    private bool _moboEnable = true;
    private bool _export;
    private int _exportInterval = 5;
    /// <summary>
    /// By default the export goes to "Monitoring Export\SensorData.json" under the application's
    /// base directory.
    /// </summary>
    private string _exportPath = Path.Combine(AppContext.BaseDirectory, "Monitoring Export", "SensorData.json");

    [JsonIgnore]
    public bool CpuClear { get; set; }

    [JsonIgnore]
    public bool GpuClear { get; set; }

    [JsonIgnore]
    public bool MoboClear { get; set; }

    public bool CpuEnable
    {
        get => _cpuEnable;
        set
        {
            _cpuEnable = value;
            OnPropertyChanged(nameof(CpuEnable));
            // Only true resets the flag; setting false leaves CpuClear unchanged.
            if (value) CpuClear = false;
        }
    }

    public bool GpuEnable
    {
        get => _gpuEnable;
        set
        {
            _gpuEnable = value;
            OnPropertyChanged(nameof(GpuEnable));
            if (value) GpuClear = false;
        }
    }

    public bool MoboEnable
    {
        get => _moboEnable;
        set
        {
            _moboEnable = value;
            OnPropertyChanged(nameof(MoboEnable));
            if (value) MoboClear = false;
        }
    }

    public bool Export
    {
        get => _export;
        set
        {
            _export = value;
            OnPropertyChanged(nameof(Export));
        }
    }

    [JsonPropertyName("ExportInterval")]
    public int ExportInterval
    {
        get => _exportInterval;
        // Negative input is stored as 0, for example -3 becomes 0; unlike the Enable flags, this
        // setter raises no change notification.
        set => _exportInterval = Math.Max(value, 0);
    }

    public string ExportPath
    {
        get => _exportPath;
        // The path is stored as given, with no check and no change notification.
        set => _exportPath = value;
    }
}
