/*
 * Exposes operating-system memory use as exactly one hardware item. Every discovery creates a new
 * item from the shared reader and the lifecycle options, and passes it through the change tracker.
 * The tracker's returned changes are raised on HardwareChanged, and Hardware reflects what the
 * tracker holds afterwards.
 */
using CyvoMex.Hardware.Abstractions;
using CyvoMex.Hardware.Abstractions.Events;
using CyvoMex.Hardware.Abstractions.Monitoring;
using CyvoMex.Hardware.Abstractions.Interfaces;
using CyvoMex.Hardware.Abstractions.Models;
using CyvoMex.Hardware.Memory.Hardware;
using CyvoMex.Hardware.Memory.Reading;

namespace CyvoMex.Hardware.Memory.Provider;

/// <summary>
/// Provides operating-system visible system memory utilization as a generic hardware item.
/// </summary>
public sealed class SystemMemoryHardwareProvider : IHardwareProvider, IHardwareChangeNotifier<SystemMemoryHardware>
{
    /// <summary>
    /// Shared by every hardware item created by this provider across discoveries.
    /// </summary>
    private readonly ISystemMemoryReader _reader;
    private readonly SensorLifecycleOptions _sensorLifecycleOptions;
    private readonly HardwareChangeTracker<SystemMemoryHardware> _hardwareChangeTracker = new();

    /// <summary>
    /// Initializes a new system memory hardware provider.
    /// </summary>
    public SystemMemoryHardwareProvider()
        : this(new SystemMemoryReader(), null)
    {
    }

    /// <summary>
    /// Initializes a new system memory hardware provider.
    /// </summary>
    /// <param name="sensorLifecycleOptions">The runtime lifecycle options applied to system memory sensors.</param>
    public SystemMemoryHardwareProvider(SensorLifecycleOptions? sensorLifecycleOptions)
        : this(new SystemMemoryReader(), sensorLifecycleOptions)
    {
    }

    /// <summary>
    /// Internal so a different ISystemMemoryReader can be supplied within the assembly; the public
    /// constructors always use SystemMemoryReader.
    /// </summary>
    internal SystemMemoryHardwareProvider(ISystemMemoryReader reader, SensorLifecycleOptions? sensorLifecycleOptions)
    {
        // A null reader is rejected, and null lifecycle options become defaults; otherwise the
        // provider keeps the result of Clone.
        _reader = reader ?? throw new ArgumentNullException(nameof(reader));
        _sensorLifecycleOptions = sensorLifecycleOptions?.Clone() ?? new SensorLifecycleOptions();
    }

    /// <summary>
    /// Gets the currently discovered system memory hardware snapshot.
    /// </summary>
    public IReadOnlyList<SystemMemoryHardware> Hardware => _hardwareChangeTracker.Hardware;

    /// <summary>
    /// Raised when system memory hardware inventory changes after discovery.
    /// </summary>
    public event EventHandler<HardwareChangedEventArgs<SystemMemoryHardware>>? HardwareChanged;

    /// <summary>
    /// Discovers system memory hardware as generic hardware items.
    /// </summary>
    public IReadOnlyList<IHardware> DiscoverHardware()
    {
        return DiscoverSystemMemoryHardware().Cast<IHardware>().ToArray();
    }

    /// <summary>
    /// Discovers system memory utilization hardware.
    /// </summary>
    public IReadOnlyList<SystemMemoryHardware> DiscoverSystemMemoryHardware()
    {
        // Unlike the other memory providers, there is no support check here: the result always
        // holds exactly one new item.
        SystemMemoryHardware[] discoveredHardware =
        {
            new(_reader, _sensorLifecycleOptions)
        };

        // Even though the list always has one item, it is a new object each call, and the tracker
        // decides which changes, if any, are raised.
        IReadOnlyList<HardwareChangedEventArgs<SystemMemoryHardware>> changes = _hardwareChangeTracker.Update(discoveredHardware);
        HardwareChangeTracker<SystemMemoryHardware>.RaiseChanges(this, HardwareChanged, changes);
        return discoveredHardware;
    }
}
