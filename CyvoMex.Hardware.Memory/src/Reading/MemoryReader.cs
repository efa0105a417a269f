/*
 * Finds the installed memory modules over SMBus and reads each one, passing the work for each
 * generation to a DDR3, DDR4 or DDR5 reader. ReadModules first calls DiscoverModuleLocations,
 * which reads the system memory type, picks the controllers that can read SPD and probes one SPD
 * address per slot. It then reads every location it found with the type that discovery settled on.
 * All three readers share the cloned options, the access object and one timing collector, which
 * discovery clears at its start. Errors from the access layer are caught and become Missing,
 * Unknown, incomplete or null results instead of exceptions.
 */
using CyvoMex.Hardware.Abstractions;
using CyvoMex.Driver.Devices;
using CyvoMex.Driver.Models;
using CyvoMex.Hardware.Memory.Access;
using CyvoMex.Hardware.Memory.Decoding;
using CyvoMex.Hardware.Memory.Enums;
using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Reading;

/// <summary>
/// Also implements IMemoryVolatileDataReader, so callers can refresh live values for a snapshot
/// they already hold without running discovery again.
/// </summary>
public sealed class MemoryReader : IMemoryVolatileDataReader
{
#region Constructors

    /// <summary>
    /// Every public constructor leads to the internal one with unknown-controller probing off. The
    /// device and transport overloads wrap their argument in an access object, and the overloads
    /// without options use defaults.
    /// </summary>
    public MemoryReader(DriverDevice device)
        : this(new DriverSMBusAccess(device), new MemoryReaderOptions())
    { }

    public MemoryReader(DriverDevice device, MemoryReaderOptions options)
        : this(new DriverSMBusAccess(device), options)
    { }

    public MemoryReader(IMemorySMBusTransport transport)
        : this(new MemorySMBusAccess(transport), new MemoryReaderOptions())
    { }

    public MemoryReader(IMemorySMBusTransport transport, MemoryReaderOptions options)
        : this(new MemorySMBusAccess(transport), options)
    { }

    public MemoryReader(IMemorySMBusAccess access)
        : this(access, new MemoryReaderOptions())
    { }

    public MemoryReader(IMemorySMBusAccess access, MemoryReaderOptions options)
        : this(access, options, false)
    { }

    /// <summary>
    /// Only this constructor can turn on probing of experimental controllers, so that behaviour is
    /// limited to internal callers.
    /// </summary>
    internal MemoryReader(IMemorySMBusAccess access, MemoryReaderOptions options, bool probeUnknownSMBusControllers)
    {
        _access = access ?? throw new ArgumentNullException(nameof(access));
        // Null options fall back to defaults, and the clone means later changes to the caller's
        // options object affect neither this reader nor its sub-readers.
        _options = (options ?? new MemoryReaderOptions()).Clone();
        _probeUnknownSMBusControllers = probeUnknownSMBusControllers;
        // Field initializers have already run at this point, so all three readers receive the same
        // collector instance, and their timings appear in GetPerformanceMeasurements.
        _DDR3Reader = new DDR3MemoryModuleReader(_access, _options, _performanceMeasurements);
        _DDR4Reader = new DDR4MemoryModuleReader(_access, _options, _performanceMeasurements);
        _DDR5Reader = new DDR5MemoryModuleReader(_access, _options, _performanceMeasurements);
    }
    #endregion

    /// <summary>
    /// SPD addresses are assigned one per local slot, starting here; slot n is probed at 0x50 + n,
    /// so slot 3 is at 0x53.
    /// </summary>
    private const ushort SPDAddressBegin = 0x50;
    private const ushort SPDAddressEnd = 0x57;
    /// <summary>
    /// Offset of the SPD byte that presence checks read to learn the module's memory type.
    /// </summary>
    private const ushort SPDMemoryTypeOffset = 2;
    /// <summary>
    /// Base address of the DDR3 and DDR4 thermal sensor; slot n uses 0x18 + n.
    /// </summary>
    private const ushort ThermalSensorAddressBegin = 0x18;
    /// <summary>
    /// DDR5 has three PMIC base addresses, and each one has the local slot index added; slot 2
    /// gives 0x4A, 0x42 and 0x62.
    /// </summary>
    private const ushort DDR5FirstPMICAddressBegin = 0x48;
    private const ushort DDR5SecondPMICAddressBegin = 0x40;
    private const ushort DDR5ThirdPMICAddressBegin = 0x60;
    /// <summary>
    /// Hard limit on slots per controller, applied whatever MaximumSlotCount is set to.
    /// </summary>
    private const int MaximumPhysicalSlotCount = 8;

    private readonly HardwarePerformanceMeasurementCollector _performanceMeasurements = new HardwarePerformanceMeasurementCollector();

    private readonly IMemorySMBusAccess _access;
    private readonly MemoryReaderOptions _options;
    private readonly bool _probeUnknownSMBusControllers;
    /// <summary>
    /// Becomes true once activation of experimental controllers succeeds, so later discoveries skip
    /// the attempt. A failed or throwing attempt leaves it false, and the next discovery tries
    /// again.
    /// </summary>
    private bool _experimentalControllersActivated;
    private readonly DDR3MemoryModuleReader _DDR3Reader;
    private readonly DDR4MemoryModuleReader _DDR4Reader;
    private readonly DDR5MemoryModuleReader _DDR5Reader;

    /// <summary>
    /// Runs a new discovery on every call and then reads each location. Reads that yield null are
    /// left out, so the list can be shorter than the location list. The IsComplete flag is not
    /// passed on to the caller.
    /// </summary>
    public IReadOnlyList<MemoryModuleSnapshot> ReadModules()
    {
        MemoryModuleDiscoveryResult discoveryResult = DiscoverModuleLocations();

        List<MemoryModuleSnapshot> modules = new List<MemoryModuleSnapshot>();

        foreach (MemoryModuleLocation location in discoveryResult.Locations)
        {
            MemoryModuleSnapshot? module = ReadModule(location, discoveryResult.MemoryType);

            if (module != null)
            {
                modules.Add(module);
            }
        }

        return modules;
    }

    /// <summary>
    /// Chooses the reader by memory type. Any other type gets a default-constructed
    /// MemoryVolatileData.
    /// </summary>
    public MemoryVolatileData ReadVolatileData(MemoryModuleLocation location, MemoryType memoryType)
    {
        switch (memoryType)
        {
            case MemoryType.DDR3:
                return _DDR3Reader.ReadVolatileData(location);

            case MemoryType.DDR4:
                return _DDR4Reader.ReadVolatileData(location);

            case MemoryType.DDR5:
                return _DDR5Reader.ReadVolatileData(location);

            default:
                return new MemoryVolatileData();
        }
    }

    internal MemoryModuleDiscoveryResult DiscoverModuleLocations()
    {
        // Clearing first means the timings always describe the latest discovery and the module
        // reads that follow it.
        _performanceMeasurements.Clear();

        List<MemoryModuleLocation> locations = new List<MemoryModuleLocation>();
        MemoryType systemMemoryType = _performanceMeasurements.Measure("ReadSystemMemoryType", ReadSystemMemoryType);

        // ReadSystemMemoryType falls back to Other when no attempt produced an SPD type. A non-SPD
        // type ends discovery here with no locations, marked incomplete.
        if (!systemMemoryType.IsSPDMemoryType())
        {
            return new MemoryModuleDiscoveryResult(systemMemoryType, locations, false);
        }

        IReadOnlyList<MemorySMBusController>? controllers = null;

        // Activation is tried only when probing is on, only until it has succeeded once, and only
        // if the access object supports it. Its exceptions are swallowed so discovery goes on with
        // whatever controllers are already available.
        if (_probeUnknownSMBusControllers &&
            !_experimentalControllersActivated &&
            _access is IMemoryExperimentalSMBusAccess experimentalAccess)
        {
            try
            {
                _experimentalControllersActivated = experimentalAccess.TryActivateExperimentalControllers(out _);
            }
            catch
            { }
        }

        try
        {
            // A false return or an exception while listing controllers ends discovery as
            // incomplete with no locations.
            if (!_performanceMeasurements.Measure("TryGetSMBusControllers", () => _access.TryGetSMBusControllers(out controllers, out _)))
            {
                return new MemoryModuleDiscoveryResult(systemMemoryType, locations, false);
            }
        }
        catch
        {
            return new MemoryModuleDiscoveryResult(systemMemoryType, locations, false);
        }

        // A null list counts as empty. Experimental controllers are kept only when probing is on,
        // and every controller that is kept must also pass IsControllerUsableForSPD.
        MemorySMBusController[] usableControllers = (controllers ?? Array.Empty<MemorySMBusController>())
            .Where(controller => (!controller.IsExperimental || _probeUnknownSMBusControllers) && IsControllerUsableForSPD(controller))
            .ToArray();

        if (usableControllers.Length == 0)
        {
            return new MemoryModuleDiscoveryResult(systemMemoryType, locations, false);
        }

        // Clamped to the range 0 to 8: a MaximumSlotCount of 12 gives 8 and -1 gives 0. With 0 no
        // slot is probed, and the result is still complete.
        int maximumSlotCount = Math.Max(0, Math.Min(_options.MaximumSlotCount, MaximumPhysicalSlotCount));
        bool isComplete = true;

        for (int controllerIndex = 0; controllerIndex < usableControllers.Length; controllerIndex++)
        {
            MemorySMBusController controller = usableControllers[controllerIndex];
            // Global slot numbers come in blocks of maximumSlotCount per controller position. The
            // position is the one in the filtered array, not controller.Index. With 8 slots, local
            // slot 3 on the second usable controller becomes slot 11.
            int slotBase = controllerIndex * maximumSlotCount;

            for (int localSlot = 0; localSlot < maximumSlotCount; localSlot++)
            {
                string measurementPrefix = "Controller " + controller.Index.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                                              " Slot " + localSlot.ToString(System.Globalization.CultureInfo.InvariantCulture);
                ushort spdAddress = (ushort)(SPDAddressBegin + localSlot);
                MemoryModulePresence presence = _performanceMeasurements.Measure(
                    measurementPrefix + " GetPresence",
                    () => GetPresence(controller.Index, spdAddress, systemMemoryType));

                // Missing slots are skipped silently, and only an Unknown slot marks the whole
                // result incomplete.
                if (presence == MemoryModulePresence.Present)
                {
                    locations.Add(CreateLocation(controller.Index, slotBase + localSlot, (byte)localSlot, systemMemoryType));
                }
                else if (presence == MemoryModulePresence.Unknown)
                {
                    isComplete = false;
                }
            }
        }

        return new MemoryModuleDiscoveryResult(systemMemoryType, locations, isComplete);
    }

    /// <summary>
    /// Returns the collector's snapshot of the timings recorded since the last discovery cleared
    /// them.
    /// </summary>
    internal IReadOnlyList<HardwarePerformanceMeasurement> GetPerformanceMeasurements()
    {
        return _performanceMeasurements.Snapshot();
    }

    /// <summary>
    /// The timing name uses the global slot index, such as "Controller 0 Slot 11 TryReadModule",
    /// while the names recorded during discovery use the local slot.
    /// </summary>
    internal MemoryModuleSnapshot? ReadModule(MemoryModuleLocation location, MemoryType memoryType)
    {
        string measurementPrefix = "Controller " + location.SMBusControllerIndex.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                                      " Slot " + location.SlotIndex.ToString(System.Globalization.CultureInfo.InvariantCulture);

        return _performanceMeasurements.Measure(
            measurementPrefix + " TryReadModule",
            () => TryReadModule(location, memoryType));
    }

    /// <summary>
    /// Explicit interface member that reads again from the snapshot's own location and memory type.
    /// </summary>
    MemoryVolatileData IMemoryVolatileDataReader.ReadVolatileData(MemoryModuleSnapshot snapshot)
    {
        return ReadVolatileData(snapshot.Location, snapshot.MemoryType);
    }

    /// <summary>
    /// The controller type must be SPD-readable. IntelSkylakeIMC is accepted even when it is not
    /// enabled; other types only when enabled.
    /// </summary>
    private static bool IsControllerUsableForSPD(MemorySMBusController controller)
    {
        if (!MemorySMBusControllerFilter.IsSPDReadable(controller.Type))
        {
            return false;
        }

        if (controller.Type == MemorySMBusControllerType.IntelSkylakeIMC)
        {
            return true;
        }

        return controller.IsEnabled;
    }

    /// <summary>
    /// Derives every bus address from the local slot. DDR3 and DDR4 get a thermal address and no
    /// PMICs. DDR5 reuses the SPD address as its write-protection address and gets three PMIC
    /// locations. Other types get none of these. For DDR4 local slot 2: SPD 0x52, thermal 0x1A.
    /// </summary>
    private MemoryModuleLocation CreateLocation(uint SMBusControllerIndex, int slotIndex, byte localSlotIndex, MemoryType memoryType)
    {
        ushort spdAddress = (ushort)(SPDAddressBegin + localSlotIndex);
        ushort? thermalAddress = memoryType == MemoryType.DDR3 || memoryType == MemoryType.DDR4 ? (ushort)(ThermalSensorAddressBegin + localSlotIndex) : null;
        ushort? writeProtectionAddress = memoryType == MemoryType.DDR5 ? spdAddress : null;
        IReadOnlyList<MemoryPMICLocation> pmicLocations = memoryType == MemoryType.DDR5 ? CreateDDR5PMICLocations(localSlotIndex) : Array.Empty<MemoryPMICLocation>();

        return new MemoryModuleLocation(
            SMBusControllerIndex,
            slotIndex,
            spdAddress,
            thermalAddress,
            writeProtectionAddress,
            pmicLocations);
    }

    /// <summary>
    /// Builds the three DDR5 PMIC entries, with indexes 0 to 2, each at its base address plus the
    /// local slot.
    /// </summary>
    private static IReadOnlyList<MemoryPMICLocation> CreateDDR5PMICLocations(byte slot)
    {
        return new MemoryPMICLocation[]
        {
                new MemoryPMICLocation(0, (ushort)(DDR5FirstPMICAddressBegin + slot), "PMIC first", false, null, null, null),
                new MemoryPMICLocation(1, (ushort)(DDR5SecondPMICAddressBegin + slot), "PMIC second", false, null, null, null),
                new MemoryPMICLocation(2, (ushort)(DDR5ThirdPMICAddressBegin + slot), "PMIC third", false, null, null, null)
        };
    }

    /// <summary>
    /// A slot is Present only when its SPD type byte names an SPD type equal to the expected type.
    /// A device reported missing gives Missing. A different SPD type, a hub that isn't DDR5, or
    /// reads that keep failing give Unknown.
    /// </summary>
    private MemoryModulePresence GetPresence(uint SMBusControllerIndex, ushort SPDAddress, MemoryType expectedMemoryType)
    {
        // SPDDataRetries below 1 still allows one attempt, and this count limits both loops below.
        int retries = Math.Max(1, _options.SPDDataRetries);

        // For DDR5, when the access object can read the SPD hub's device type, that identity must
        // be confirmed before the type byte is read.
        if (expectedMemoryType == MemoryType.DDR5 &&
            _access is IMemorySPDHubIdentityAccess SPDHubIdentityAccess)
        {
            bool identityRead = false;

            for (int attempt = 0; attempt < retries; attempt++)
            {
                try
                {
                    if (SPDHubIdentityAccess.TryReadDDR5HubDeviceType(
                            SMBusControllerIndex,
                            SPDAddress,
                            out bool isDDR5Module,
                            out MemoryAccessError error))
                    {
                        if (!isDDR5Module)
                        {
                            return MemoryModulePresence.Unknown;
                        }

                        identityRead = true;
                        break;
                    }

                    // A failure that reports a missing device ends the check at once. Other
                    // failures and exceptions go on to the delay and the next attempt.
                    if (error.IsDeviceMissing())
                    {
                        return MemoryModulePresence.Missing;
                    }
                }
                catch
                { }

                // Waits between attempts but not after the last one.
                if (attempt + 1 < retries && _options.IOReadDelayMilliseconds > 0)
                {
                    System.Threading.Thread.Sleep(_options.IOReadDelayMilliseconds);
                }
            }

            // If no identity read succeeded, the slot is Unknown and the SPD byte is never read.
            if (!identityRead)
            {
                return MemoryModulePresence.Unknown;
            }
        }

        for (int attempt = 0; attempt < retries; attempt++)
        {
            // Each outer attempt asks the helper for a single try of one byte with
            // retryMissingDevice off, so a missing-device error returns at once. The helper
            // applies its own delay after each try.
            if (!SMBusReadHelper.TryRead(
                    _access,
                    _options,
                    SMBusControllerIndex,
                    SPDAddress,
                    SPDMemoryTypeOffset,
                    1,
                    MemorySMBusAccessKind.AutoOptimize,
                    MemorySMBusTransferFlags.None,
                    1,
                    false,
                    out byte[] presenceData,
                    out MemoryAccessError presenceError))
            {
                if (presenceError.IsDeviceMissing())
                {
                    return MemoryModulePresence.Missing;
                }

                continue;
            }
            // An empty buffer counts as a failed attempt and is retried.
            if (presenceData.Length == 0)
            {
                continue;
            }

            MemoryType memoryType = presenceData[0].ToPortableMemoryType();

            // A byte that doesn't map to an SPD type is retried; only an SPD type settles the
            // answer.
            if (memoryType.IsSPDMemoryType())
            {
                if (memoryType != expectedMemoryType)
                {
                    return MemoryModulePresence.Unknown;
                }

                return MemoryModulePresence.Present;
            }
        }

        return MemoryModulePresence.Unknown;
    }

    /// <summary>
    /// Asks the access object up to SPDDataRetries times, retrying on non-SPD answers and on
    /// exceptions with IOReadDelayMilliseconds between attempts.
    /// </summary>
    private MemoryType ReadSystemMemoryType()
    {
        int retries = Math.Max(1, _options.SPDDataRetries);

        for (int attempt = 0; attempt < retries; attempt++)
        {
            try
            {
                MemoryType memoryType = _access.GetSystemMemoryType();

                if (memoryType.IsSPDMemoryType())
                {
                    return memoryType;
                }
            }
            catch { }

            if (attempt + 1 < retries && _options.IOReadDelayMilliseconds > 0)
            {
                System.Threading.Thread.Sleep(_options.IOReadDelayMilliseconds);
            }
        }

        return MemoryType.Other;
    }

    /// <summary>
    /// DDR5 falls back to a partial snapshot when the full read returns null or throws. For DDR3
    /// and DDR4 an exception becomes null, and so does any other type.
    /// </summary>
    private MemoryModuleSnapshot? TryReadModule(MemoryModuleLocation location, MemoryType memoryType)
    {
        try
        {
            switch (memoryType)
            {
                case MemoryType.DDR3:
                    return _DDR3Reader.ReadModule(location);

                case MemoryType.DDR4:
                    return _DDR4Reader.ReadModule(location);

                case MemoryType.DDR5:
                    MemoryModuleSnapshot? DDR5Snapshot = _DDR5Reader.ReadModule(location);
                    return DDR5Snapshot ?? TryCreatePartialDDR5Snapshot(location);

                default:
                    return null;
            }
        }
        catch
        {
            if (memoryType == MemoryType.DDR5)
            {
                return TryCreatePartialDDR5Snapshot(location);
            }

            return null;
        }
    }

    /// <summary>
    /// Builds a DDR5 snapshot from the thermal sensor alone. The location takes the probe result,
    /// the live data merges the probe with a fresh read when ReadVolatileData is on, and the SPD
    /// bytes are empty. Any exception gives null, which drops the module from ReadModules.
    /// </summary>
    private MemoryModuleSnapshot? TryCreatePartialDDR5Snapshot(MemoryModuleLocation location)
    {
        try
        {
            MemoryVolatileData probedVolatileData = _DDR5Reader.ProbeThermalSensor(location);
            MemoryModuleLocation probedLocation = location.WithThermalSensorProbe(probedVolatileData);
            MemoryVolatileData volatileData = _options.ReadVolatileData
                ? MemoryVolatileDataMerger.MergeProbeAndRefresh(probedVolatileData, _DDR5Reader.ReadVolatileData(probedLocation))
                : probedVolatileData;

            MemoryStaticData staticData = new MemoryStaticData
            {
                MemoryType = MemoryType.DDR5,
                SPDMemoryTypeCode = 0x12,
                HasThermalSensor = probedVolatileData.HasThermalSensor == true
            };

            return new MemoryModuleSnapshot(
                probedLocation,
                MemoryType.DDR5,
                staticData,
                volatileData,
                Array.Empty<byte>());
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Missing is a definite absence; Unknown is any answer that can't be relied on as present or
    /// absent.
    /// </summary>
    private enum MemoryModulePresence
    {
        Missing,
        Present,
        Unknown
    }

}
