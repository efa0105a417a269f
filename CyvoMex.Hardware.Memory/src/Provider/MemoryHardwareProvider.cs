/*
 * Finds memory modules over SMBus and returns one hardware item per occupied slot. It reuses items
 * from the previous scan where it can, so a slot is reread only when its earlier item needs
 * replacing. Each scan starts by locating slots, then reads each module's SPD or keeps the old
 * item. It then decides what happens to slots that went missing, based on whether the bus scan was
 * complete. Timing measurements from the scan are collected through the diagnostic base class, and
 * the final list goes to the change tracker, which drives HardwareChanged.
 */
using CyvoMex.Driver.Devices;
using CyvoMex.Hardware.Abstractions;
using CyvoMex.Hardware.Abstractions.Events;
using CyvoMex.Hardware.Abstractions.Logging;
using CyvoMex.Hardware.Abstractions.Monitoring;
using CyvoMex.Hardware.Abstractions.Interfaces;
using CyvoMex.Hardware.Memory.Access;
using CyvoMex.Hardware.Memory.Hardware;
using CyvoMex.Hardware.Memory.Models;
using CyvoMex.Hardware.Memory.Reading;

namespace CyvoMex.Hardware.Memory.Provider;

/// <summary>
/// Discovers SPD-backed memory module hardware snapshots and exposes them through the generic hardware provider interface.
/// </summary>
public sealed class MemoryHardwareProvider : HardwarePerformanceDiagnosticProviderBase, IHardwareProvider, IHardwareChangeNotifier<MemoryHardware>, IPeriodicHardwareRediscoveryProvider
{
    /// <summary>
    /// Null when the IMemoryHardwareAccess container had no SMBus; module discovery is then skipped
    /// with a warning and yields no modules.
    /// </summary>
    private readonly IMemorySMBusAccess? _access;
    /// <summary>
    /// Owned copy made by Clone in the constructor, so later changes to the caller's options object
    /// do not reach this provider.
    /// </summary>
    private readonly MemoryHardwareProviderOptions _options;

    #region Constructors

    /// <summary>
    /// Initializes a new memory hardware provider.
    /// </summary>
    /// <param name="device">The opened driver device used for SMBus access.</param>
    public MemoryHardwareProvider(DriverDevice device)
        : this(new DriverSMBusAccess(device), new MemoryHardwareProviderOptions())
    {
    }

    /// <summary>
    /// Initializes a new memory hardware provider.
    /// </summary>
    /// <param name="device">The opened driver device used for SMBus access.</param>
    /// <param name="options">The provider options.</param>
    public MemoryHardwareProvider(DriverDevice device, MemoryHardwareProviderOptions options)
        : this(new DriverSMBusAccess(device), options)
    {
    }

    /// <summary>
    /// Initializes a new memory hardware provider.
    /// </summary>
    /// <param name="transport">The SMBus transport implementation.</param>
    public MemoryHardwareProvider(IMemorySMBusTransport transport)
        : this(new MemorySMBusAccess(transport), new MemoryHardwareProviderOptions())
    {
    }

    /// <summary>
    /// Initializes a new memory hardware provider.
    /// </summary>
    /// <param name="transport">The SMBus transport implementation.</param>
    /// <param name="options">The provider options.</param>
    public MemoryHardwareProvider(IMemorySMBusTransport transport, MemoryHardwareProviderOptions options)
        : this(new MemorySMBusAccess(transport), options)
    {
    }

    /// <summary>
    /// Initializes a new memory hardware provider.
    /// </summary>
    /// <param name="hardwareAccess">The generic memory hardware access container supplied by the generic memory provider.</param>
    public MemoryHardwareProvider(IMemoryHardwareAccess hardwareAccess)
        : this(hardwareAccess, new MemoryHardwareProviderOptions())
    {
    }

    /// <summary>
    /// Initializes a new memory hardware provider.
    /// </summary>
    /// <param name="hardwareAccess">The generic memory hardware access container supplied by the generic memory provider.</param>
    /// <param name="options">The memory hardware provider options.</param>
    public MemoryHardwareProvider(IMemoryHardwareAccess hardwareAccess, MemoryHardwareProviderOptions options)
    {
        if (hardwareAccess == null)
        {
            throw new ArgumentNullException(nameof(hardwareAccess));
        }

        // A missing SMBus is not an error here: the provider is built without module access
        // instead of throwing.
        _access = hardwareAccess.SMBus == null ? null : new MemorySMBusAccess(hardwareAccess.SMBus);
        // A null options argument becomes defaults before cloning, so _options is never null.
        _options = (options ?? new MemoryHardwareProviderOptions()).Clone();
        // The log path is set through a static call keyed by this provider type, not stored on the
        // instance.
        HardwareAssemblyLog<MemoryHardwareProvider>.ConfigureFilePath(_options.LogFilePath);
    }

    /// <summary>
    /// Initializes a new memory hardware provider.
    /// </summary>
    /// <param name="access">SMBus access implementation.</param>
    public MemoryHardwareProvider(IMemorySMBusAccess access)
        : this(access, new MemoryHardwareProviderOptions())
    {
    }

    /// <summary>
    /// Initializes a new memory hardware provider.
    /// </summary>
    /// <param name="access">SMBus access implementation.</param>
    /// <param name="options">Provider options.</param>
    public MemoryHardwareProvider(IMemorySMBusAccess access, MemoryHardwareProviderOptions options)
    {
        // This path requires an access object, unlike the IMemoryHardwareAccess constructor, which
        // tolerates a missing SMBus.
        _access = access ?? throw new ArgumentNullException(nameof(access));
        _options = (options ?? new MemoryHardwareProviderOptions()).Clone();
        HardwareAssemblyLog<MemoryHardwareProvider>.ConfigureFilePath(_options.LogFilePath);
    }

    #endregion Constructors

    /// <summary>
    /// Gets the last discovered memory hardware snapshot.
    /// </summary>
    public IReadOnlyList<MemoryHardware> Hardware => _hardwareChangeTracker.Hardware;

    /// <summary>
    /// Raised when memory hardware inventory changes after discovery.
    /// </summary>
    public event EventHandler<HardwareChangedEventArgs<MemoryHardware>>? HardwareChanged;

    /// <summary>
    /// Holds the previous scan's items; DiscoverMemoryHardware reads it to decide which slots can
    /// be retained or marked not present.
    /// </summary>
    private readonly HardwareChangeTracker<MemoryHardware> _hardwareChangeTracker = new();

    /// <summary>
    /// Discovers memory module hardware as generic hardware items.
    /// </summary>
    public IReadOnlyList<IHardware> DiscoverHardware()
    {
        return DiscoverMemoryHardware();
    }

    /// <summary>
    /// Rediscovers memory module hardware as generic hardware items.
    /// </summary>
    public IReadOnlyList<IHardware> RediscoverHardware()
    {
        // Rediscovery runs the same incremental scan as DiscoverHardware, including retention of
        // unchanged slots.
        return DiscoverHardware();
    }

    /// <summary>
    /// Discovers memory module hardware.
    /// </summary>
    public IReadOnlyList<MemoryHardware> DiscoverMemoryHardware()
    {
        // Measurements are cleared first so the ones collected afterwards belong to this scan
        // only.
        ClearPerformanceMeasurements();
        List<MemoryHardware> discoveredHardware = new();

        // Modules need both the option and an SMBus access; if either is missing, the tracker
        // still receives an empty list at the end.
        if (_options.IncludeMemoryModules && _access != null)
        {
            // The reader is created per scan and passed to every new MemoryHardware built in this
            // pass.
            MemoryReader reader = new(_access, _options.ReaderOptions, _options.ProbeUnknownSMBusControllers);
            // Slot discovery is wrapped in a named measurement so its duration appears among this
            // provider's performance measurements.
            MemoryModuleDiscoveryResult discovery = MeasurePerformance(
                "DiscoverModuleLocations",
                reader.DiscoverModuleLocations);
            HardwareAssemblyLog<MemoryHardwareProvider>.Debug(
                $"Memory module discovery: slots={discovery.Locations.Count}, type={discovery.MemoryType}, complete={discovery.IsComplete}, unknownSMBusProbe={_options.ProbeUnknownSMBusControllers}.");

            // Keyed by ID with case-insensitive comparison. ToDictionary throws ArgumentException
            // if the tracker ever held two items whose IDs differ only by case.
            Dictionary<string, MemoryHardware> existingBySlot = _hardwareChangeTracker.Hardware
                .ToDictionary(
                    item => item.ID,
                    StringComparer.OrdinalIgnoreCase);
            // Collects every slot ID seen in this scan, even slots whose SPD read fails, so the
            // missing-slot loop below skips them.
            HashSet<string> discoveredIDs = new(StringComparer.OrdinalIgnoreCase);

            foreach (MemoryModuleLocation location in discovery.Locations)
            {
                // The ID is derived from the location alone, which lets an item from the previous
                // scan match the same slot.
                string slotId = MemoryHardware.CreateHardwareID(location);
                discoveredIDs.Add(slotId);

                // An existing item is kept without rereading SPD unless ShouldReplace asks for a
                // fresh one; this avoids bus traffic for unchanged slots.
                if (existingBySlot.TryGetValue(slotId, out MemoryHardware? retainableHardware)
                    && !HardwareRefreshStatusUtilities.ShouldReplace(retainableHardware))
                {
                    discoveredHardware.Add(retainableHardware);
                    continue;
                }

                // Reached for new slots and for existing ones flagged for replacement; the memory
                // type comes from the discovery pass, not from each module.
                MemoryModuleSnapshot? snapshot = reader.ReadModule(location, discovery.MemoryType);
                if (snapshot == null)
                {
                    // A failed reread keeps the old item, so a slot does not vanish from the list
                    // because of one bad read; a new slot with a failed read is left out.
                    if (retainableHardware != null)
                    {
                        discoveredHardware.Add(retainableHardware);
                        HardwareAssemblyLog<MemoryHardwareProvider>.Warn(
                            $"SPD could not be reread for slot '{slotId}'; retaining its previous snapshot.");
                    }
                    else
                    {
                        HardwareAssemblyLog<MemoryHardwareProvider>.Warn(
                            $"SPD read returned no module snapshot for discovered slot '{slotId}'.");
                    }

                    continue;
                }

                // The new item replaces any previous one for this slot.
                discoveredHardware.Add(new MemoryHardware(
                    snapshot,
                    reader,
                    _options.SensorLifecycleOptions));
            }

            // Handles slots the tracker knew about that this scan did not report.
            foreach (MemoryHardware existingHardware in existingBySlot.Values)
            {
                if (discoveredIDs.Contains(existingHardware.ID))
                {
                    continue;
                }

                // For example, if slots A and B were known and the scan found only A, a complete
                // scan marks B not present and drops it from the list, while an incomplete scan
                // keeps B unchanged.
                if (discovery.IsComplete)
                {
                    existingHardware.MarkNotPresent();
                    HardwareAssemblyLog<MemoryHardwareProvider>.Info($"Memory slot '{existingHardware.ID}' was absent from a complete SMBus scan.");
                }
                else
                {
                    discoveredHardware.Add(existingHardware);
                    HardwareAssemblyLog<MemoryHardwareProvider>.Debug($"Memory slot '{existingHardware.ID}' was retained because the SMBus scan was incomplete.");
                }
            }

            // The reader's own measurements are merged in after the slots are processed, so reads
            // done in the loop are included.
            AddPerformanceMeasurements(reader.GetPerformanceMeasurements());
        }
        else if (_options.IncludeMemoryModules)
        {
            // This case only logs; the empty list still reaches the tracker below.
            HardwareAssemblyLog<MemoryHardwareProvider>.Warn("Memory modules were enabled, but no SMBus access is available.");
        }

        // The tracker is updated before changes are raised, so handlers that read Hardware see
        // this scan's list.
        IReadOnlyList<HardwareChangedEventArgs<MemoryHardware>> changes = _hardwareChangeTracker.Update(discoveredHardware);
        HardwareChangeTracker<MemoryHardware>.RaiseChanges(this, HardwareChanged, changes);
        return discoveredHardware;
    }
}
