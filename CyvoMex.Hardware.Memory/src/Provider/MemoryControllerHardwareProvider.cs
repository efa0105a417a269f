/*
 * Publishes the processor's memory-controller clocks as one hardware item, or as none when they
 * cannot be read. Each constructor settles the access object once, and that object may be null.
 * Each call to DiscoverMemoryControllerHardware builds a fresh reader and hardware item from it.
 * The result, even an empty one, is handed to the change tracker, and any returned changes are
 * raised on HardwareChanged with this provider as sender. Hardware returns whatever the tracker
 * holds after the last discovery.
 */
using CyvoMex.Driver.Devices;
using CyvoMex.Hardware.Abstractions;
using CyvoMex.Hardware.Abstractions.Events;
using CyvoMex.Hardware.Abstractions.Monitoring;
using CyvoMex.Hardware.Abstractions.Interfaces;
using CyvoMex.Hardware.Abstractions.Models;
using CyvoMex.Hardware.Memory.Access;
using CyvoMex.Hardware.Memory.Hardware;
using CyvoMex.Hardware.Memory.Reading;

namespace CyvoMex.Hardware.Memory.Provider;

/// <summary>
/// Provides one SMU-backed memory-controller hardware item from a CyvoMex driver device.
/// </summary>
public sealed class MemoryControllerHardwareProvider : IHardwareProvider, IHardwareChangeNotifier<MemoryControllerHardware>
{
    /// <summary>
    /// Null only when the IMemoryHardwareAccess constructor found no memory-controller access; it
    /// is readonly, so every discovery on this instance then returns an empty list.
    /// </summary>
    private readonly IMemoryControllerAccess? _access;
    private readonly SensorLifecycleOptions _sensorLifecycleOptions;
    /// <summary>
    /// Shared by Hardware and both discovery methods; it takes each discovered list and returns the
    /// change event args to raise.
    /// </summary>
    private readonly HardwareChangeTracker<MemoryControllerHardware> _hardwareChangeTracker = new();

    #region Constructors

    /// <summary>
    /// Initializes a new memory-controller hardware provider.
    /// </summary>
    /// <param name="device">The opened driver device used for memory-controller access.</param>
    public MemoryControllerHardwareProvider(DriverDevice device)
        : this(new DriverMemoryControllerAccess(device), null)
    {
    }

    /// <summary>
    /// Initializes a new memory-controller hardware provider.
    /// </summary>
    /// <param name="device">The opened driver device used for memory-controller access.</param>
    /// <param name="sensorLifecycleOptions">The runtime lifecycle options applied to memory-controller sensors.</param>
    public MemoryControllerHardwareProvider(DriverDevice device, SensorLifecycleOptions? sensorLifecycleOptions)
        : this(new DriverMemoryControllerAccess(device), sensorLifecycleOptions)
    {
    }

    /// <summary>
    /// Initializes a new memory-controller hardware provider.
    /// </summary>
    /// <param name="access">The SMU/device access implementation.</param>
    /// <param name="sensorLifecycleOptions">The runtime lifecycle options applied to memory-controller sensors.</param>
    public MemoryControllerHardwareProvider(IMemoryControllerAccess access, SensorLifecycleOptions? sensorLifecycleOptions = null)
    {
        // Unlike the IMemoryHardwareAccess constructor, this one refuses a null access instead of
        // falling back to no support.
        _access = access ?? throw new ArgumentNullException(nameof(access));
        // A null argument falls back to a default SensorLifecycleOptions; otherwise the provider
        // keeps the result of Clone and not the caller's instance.
        _sensorLifecycleOptions = sensorLifecycleOptions?.Clone() ?? new SensorLifecycleOptions();
    }

    /// <summary>
    /// Initializes a new memory-controller hardware provider.
    /// </summary>
    /// <param name="hardwareAccess">The generic memory hardware access container supplied by the generic memory provider.</param>
    /// <param name="sensorLifecycleOptions">The runtime lifecycle options applied to memory-controller sensors.</param>
    public MemoryControllerHardwareProvider(
        IMemoryHardwareAccess hardwareAccess,
        SensorLifecycleOptions? sensorLifecycleOptions = null)
    {
        // Only the container itself must be non-null; a container without memory-controller access
        // is accepted.
        if (hardwareAccess == null)
        {
            throw new ArgumentNullException(nameof(hardwareAccess));
        }

        // The bool result is ignored, and the out value is stored as it is, so a container that
        // reports no access leaves _access null instead of throwing.
        hardwareAccess.TryGetMemoryControllerAccess(out IMemoryControllerAccess? memoryControllerAccess);
        _access = memoryControllerAccess;
        _sensorLifecycleOptions = sensorLifecycleOptions?.Clone() ?? new SensorLifecycleOptions();
    }

    #endregion Constructors

    /// <summary>
    /// Gets the currently discovered memory-controller hardware snapshot.
    /// </summary>
    public IReadOnlyList<MemoryControllerHardware> Hardware => _hardwareChangeTracker.Hardware;

    /// <summary>
    /// Raised when memory-controller hardware inventory changes after discovery.
    /// </summary>
    public event EventHandler<HardwareChangedEventArgs<MemoryControllerHardware>>? HardwareChanged;

    /// <summary>
    /// Discovers memory-controller hardware as generic hardware items.
    /// </summary>
    public IReadOnlyList<IHardware> DiscoverHardware()
    {
        return DiscoverMemoryControllerHardware().Cast<IHardware>().ToArray();
    }

    /// <summary>
    /// Discovers SMU-backed memory-controller hardware.
    /// </summary>
    public IReadOnlyList<MemoryControllerHardware> DiscoverMemoryControllerHardware()
    {
        // This branch still goes through the tracker with an empty list, so Hardware and listeners
        // see the same outcome as a scan that found nothing.
        if (_access == null)
        {
            IReadOnlyList<HardwareChangedEventArgs<MemoryControllerHardware>> noSupportChanges =
                _hardwareChangeTracker.Update(Array.Empty<MemoryControllerHardware>());
            HardwareChangeTracker<MemoryControllerHardware>.RaiseChanges(this, HardwareChanged, noSupportChanges);

            return Array.Empty<MemoryControllerHardware>();
        }

        // A new reader and hardware item are built on every call; no item from an earlier call is
        // reused.
        MemoryControllerReader reader = new(_access);
        MemoryControllerHardware hardware = new(reader, _sensorLifecycleOptions);
        // A hardware item with zero sensors counts as unsupported. For example, if the reader
        // yields no usable clock, Sensors.Count is 0, and the result is an empty array instead of
        // a one-item list.
        MemoryControllerHardware[] discoveredHardware = hardware.Sensors.Count == 0
            ? Array.Empty<MemoryControllerHardware>()
            : new[] { hardware };
        // The tracker is updated before the event is raised, so handlers that read Hardware see
        // the new list.
        IReadOnlyList<HardwareChangedEventArgs<MemoryControllerHardware>> changes = _hardwareChangeTracker.Update(discoveredHardware);
        HardwareChangeTracker<MemoryControllerHardware>.RaiseChanges(this, HardwareChanged, changes);

        return discoveredHardware;
    }
}
