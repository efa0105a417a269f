/*
 * Holds the settings for memory discovery: which kinds of hardware to include, whether unknown
 * SMBus controllers are probed, a log path, and the nested reader and sensor lifecycle options.
 * The boolean switches default to true, except probing of unknown controllers, which defaults to
 * false. Providers clone these options when they are constructed, so later changes by the caller
 * do not affect a provider that already exists.
 */
using CyvoMex.Hardware.Abstractions.Models;
using CyvoMex.Hardware.Memory.Reading;

namespace CyvoMex.Hardware.Memory.Provider;

/// <summary>
/// Controls generic memory hardware discovery.
/// </summary>
public sealed class MemoryHardwareProviderOptions
{
    /// <summary>
    /// Gets or sets a value indicating whether system memory utilization hardware should be discovered.
    /// </summary>
    public bool IncludeSystemMemoryHardware { get; set; } = true;

    /// <summary>
    /// Gets or sets a value indicating whether SMU/device-bound memory-controller hardware should be discovered.
    /// </summary>
    public bool IncludeMemoryControllerHardware { get; set; } = true;

    /// <summary>
    /// Gets or sets a value indicating whether SPD-backed memory module hardware should be discovered.
    /// </summary>
    public bool IncludeMemoryModules { get; set; } = true;

    /// <summary>
    /// Gets or sets a value indicating whether unknown SMBus controllers should be probed for SPD hosts.
    /// Disabled by default so no-module systems do not probe unrelated SMBus controllers during environment detection.
    /// </summary>
    public bool ProbeUnknownSMBusControllers { get; set; }

    /// <summary>
    /// Gets or sets the optional diagnostic log file path.
    /// </summary>
    public string? LogFilePath { get; set; }

    /// <summary>
    /// Gets or sets memory reader options.
    /// </summary>
    public MemoryReaderOptions ReaderOptions { get; set; } = new MemoryReaderOptions();

    /// <summary>
    /// Gets or sets memory hardware runtime sensor lifecycle settings.
    /// </summary>
    public SensorLifecycleOptions SensorLifecycleOptions { get; set; } = new SensorLifecycleOptions();

    /// <summary>
    /// Clones these options.
    /// </summary>
    /// <returns>A copy of these options.</returns>
    public MemoryHardwareProviderOptions Clone()
    {
        // Returns a new instance with the flags and log path copied. The nested ReaderOptions and
        // SensorLifecycleOptions go through their own Clone, and either one falls back to a fresh
        // default when it was set to null, so a clone never carries null nested options.
        return new MemoryHardwareProviderOptions
        {
            IncludeSystemMemoryHardware = IncludeSystemMemoryHardware,
            IncludeMemoryControllerHardware = IncludeMemoryControllerHardware,
            IncludeMemoryModules = IncludeMemoryModules,
            ProbeUnknownSMBusControllers = ProbeUnknownSMBusControllers,
            ReaderOptions = ReaderOptions?.Clone() ?? new MemoryReaderOptions(),
            SensorLifecycleOptions = SensorLifecycleOptions?.Clone() ?? new SensorLifecycleOptions(),
            LogFilePath = LogFilePath
        };
    }
}
