/*
 * Reads one DDR5 module's configuration dump, hub thermal sensor and PMIC telemetry over SMBus and
 * assembles them into a snapshot. ReadModule drives the sequence. It dumps and decodes the SPD
 * data, probes the thermal sensor, optionally probes the PMICs, then optionally takes a volatile
 * reading. Each probe result is folded back into the module location so that later reads know what
 * exists. Every step uses the shared SMBus access and a private clone of the options, and each
 * step is timed through the optional performance collector. PMIC readings are kept in per-PMIC
 * caches under one lock, so a refresh that reads only some rails, or has a failed read, still
 * reports the last valid values.
 */
using CyvoMex.Hardware.Abstractions;
using CyvoMex.Hardware.Localization;
using CyvoMex.Hardware.Memory;
using CyvoMex.Hardware.Memory.Access;
using CyvoMex.Hardware.Memory.Decoding;
using CyvoMex.Hardware.Memory.Enums;
using CyvoMex.Hardware.Memory.Models;
using CyvoMex.Hardware.Abstractions.Enums;

namespace CyvoMex.Hardware.Memory.Reading;

public sealed partial class DDR5MemoryModuleReader
{
    private readonly IMemorySMBusAccess _access;
    private readonly MemoryReaderOptions _options;
    /// <summary>
    /// Built with the same access, cloned options and collector, so SPD dumps use the same bus
    /// settings as the telemetry reads.
    /// </summary>
    private readonly SPDDumpReader _dumpReader;
    private readonly CyvoMex.Hardware.Abstractions.HardwarePerformanceMeasurementCollector? _performanceMeasurements;

    public DDR5MemoryModuleReader(IMemorySMBusAccess access)
        : this(access, new MemoryReaderOptions())
    {
    }

    public DDR5MemoryModuleReader(IMemorySMBusAccess access, MemoryReaderOptions options)
        : this(access, options, null)
    {
    }

    /// <summary>
    /// A null access throws at once, and null options fall back to defaults. The options are cloned
    /// so that later changes made by the caller reach neither this reader nor its dump reader. The
    /// performance collector may be null.
    /// </summary>
    internal DDR5MemoryModuleReader(
        IMemorySMBusAccess access,
        MemoryReaderOptions options,
        CyvoMex.Hardware.Abstractions.HardwarePerformanceMeasurementCollector? performanceMeasurements)
    {
        _access = access ?? throw new ArgumentNullException(nameof(access));
        _options = (options ?? new MemoryReaderOptions()).Clone();
        _performanceMeasurements = performanceMeasurements;
        _dumpReader = new SPDDumpReader(_access, _options, _performanceMeasurements);
    }

    /// <summary>
    /// Reads the SPD in two passes. The first pass reads 1024 bytes, and the length decoded from
    /// them decides whether a second pass is needed. The page reset in the finally block runs after
    /// success and after an exception alike.
    /// </summary>
    public byte[] DumpSPD(MemoryModuleLocation location)
    {
        try
        {
            string prefix = MemoryModuleMeasurementUtilities.CreatePrefix(location);
            byte[] spd = _performanceMeasurements.MeasureOptional(
                prefix + " DumpMinimumSPD",
                () => _dumpReader.DumpSPD(location, 1024));
            int spdLength = _performanceMeasurements.MeasureOptional(
                prefix + " DecodeSPDLength",
                () => DDR5SPDDecoder.DecodeSPDLength(spd));

            // For example, a decoded length of 2048 triggers a second read of 2048 bytes that
            // replaces the first buffer. A decoded length of 1024 or less returns the first buffer
            // as it is, without trimming it.
            if (spdLength > spd.Length)
            {
                spd = _performanceMeasurements.MeasureOptional(
                    prefix + " DumpFullSPD",
                    () => _dumpReader.DumpSPD(location, spdLength));
            }

            return spd;
        }
        finally
        {
            _performanceMeasurements.MeasureOptional(
                MemoryModuleMeasurementUtilities.CreatePrefix(location) + " TryResetSPDHubPage",
                () => TryResetSPDHubPage(location));
        }
    }

    /// <summary>
    /// Returns null when the dumped base section does not look plausible, and no probing happens in
    /// that case. Exceptions from the dump are not caught here.
    /// </summary>
    public MemoryModuleSnapshot? ReadModule(MemoryModuleLocation location)
    {
        string prefix = MemoryModuleMeasurementUtilities.CreatePrefix(location);
        byte[] spd = _performanceMeasurements.MeasureOptional(
            prefix + " DumpSPD",
            () => DumpSPD(location));

        if (!DDR5SPDDecoder.IsBaseSectionPlausible(spd))
            return null;

        MemoryStaticData staticData = _performanceMeasurements.MeasureOptional(
            prefix + " DecodeSPD",
            () => DDR5SPDDecoder.Decode(spd));
        // The probe runs against the original location. Its result is stored in probedLocation so
        // that the PMIC probe and the volatile read see the sensor state.
        MemoryVolatileData thermalSensorProbe = _performanceMeasurements.MeasureOptional(
            prefix + " ProbeThermalSensor",
            () => ProbeThermalSensor(location));
        MemoryModuleLocation probedLocation = location.WithThermalSensorProbe(thermalSensorProbe);
        if (_options.PMICTelemetryAccessMode != MemoryPMICTelemetryAccessMode.Disabled)
        {
            // The lambda reads probedLocation when it runs, which is the thermal-probed location.
            // The PMIC probe result then replaces it.
            probedLocation = _performanceMeasurements.MeasureOptional(
                prefix + " ProbePMICs",
                () => probedLocation.WithPMICProbe(ProbePMICs(probedLocation)));
        }

        // ReadVolatileData receives the probed location, so when a sensor was found it takes the
        // direct temperature path instead of probing again. When volatile reads are off, the probe
        // result itself is reported as the volatile data.
        MemoryVolatileData volatileData = _options.ReadVolatileData
            ? _performanceMeasurements.MeasureOptional(
                prefix + " ReadVolatileData",
                () => MemoryVolatileDataMerger.MergeProbeAndRefresh(
                    thermalSensorProbe,
                    ReadVolatileData(probedLocation)))
            : thermalSensorProbe;

        // A positive probe overrides the decoded flag. A negative probe leaves the decoded value
        // unchanged.
        if (thermalSensorProbe.HasThermalSensor == true)
            staticData.HasThermalSensor = true;

        return new MemoryModuleSnapshot(
            probedLocation,
            MemoryType.DDR5,
            staticData,
            volatileData,
            spd);
    }

    /// <summary>
    /// Starts from a disabled, no-sensor result with 0.25 °C resolution, which
    /// DDR5MemoryThermalReader.Probe fills in. Without a hub address, the default is returned with
    /// no bus access. Probing uses the configuration retry count, unlike regular temperature reads.
    /// </summary>
    public MemoryVolatileData ProbeThermalSensor(MemoryModuleLocation location)
    {
        var result = new MemoryVolatileData
        {
            HasThermalSensor = false,
            ThermalSensorEnabled = false,
            TemperatureResolutionCelsius = 0.25,
            TemperatureSource = "SPD5118 Hub"
        };

        if (location?.SPDHubAddress == null)
            return result;

        var registers = new ThermalRegisterAccess(
            _access,
            _options,
            location,
            _options.SPDConfigurationRetries);
        DDR5MemoryThermalReader.Probe(result, true, registers);
        return result;
    }

    /// <summary>
    /// A null location yields the flags-only result with no bus access. The initial flags are
    /// copied from the location, so a location already marked as having a sensor reports it even
    /// when the temperature read fails.
    /// </summary>
    public MemoryVolatileData? ReadVolatileData(MemoryModuleLocation location)
    {
        var result = new MemoryVolatileData
        {
            HasThermalSensor = location?.HasThermalSensor == true,
            ThermalSensorEnabled = location?.ThermalSensorEnabled,
            TemperatureResolutionCelsius = 0.25,
            TemperatureSource = "SPD5118 Hub"
        };

        if (location == null)
            return result;

        // This branch is taken only while the sensor state is unknown (HasThermalSensor is null)
        // and the sensor is not disabled. If the probe finds a sensor, the method calls itself
        // once with the probed location. That location now has HasThermalSensor true, so the inner
        // call takes the direct branch below and does not recurse again. The inner call also reads
        // PMIC telemetry, which is why this path returns before the PMIC read further down.
        if (location.SPDHubAddress != null
            && location.HasThermalSensor != false
            && location.ThermalSensorEnabled != false
            && location.HasThermalSensor != true)
        {
            MemoryVolatileData discovered = ProbeThermalSensor(location);
            if (discovered.HasThermalSensor == true)
            {
                return MemoryVolatileDataMerger.MergeProbeAndRefresh(
                    discovered,
                    ReadVolatileData(location.WithThermalSensorProbe(discovered)));
            }

            // No sensor was found, so the probe outcome is recorded and PMIC telemetry is still
            // read below.
            result.HasThermalSensor = discovered.HasThermalSensor;
            result.ThermalSensorEnabled = discovered.ThermalSensorEnabled;
        }
        else if (location.SPDHubAddress != null
            && location.HasThermalSensor == true
            && location.ThermalSensorEnabled != false)
        {
            // A known sensor that is not disabled is read directly, using the thermal-sensor retry
            // count.
            result.HasThermalSensor = true;
            result.ThermalSensorEnabled = true;
            var registers = new ThermalRegisterAccess(
                _access,
                _options,
                location,
                _options.SPDThermalSensorRetries);
            DDR5MemoryThermalReader.ReadTemperature(result, registers);
        }

        // Values come from the per-PMIC caches, so the list can include readings taken on earlier
        // calls. The timestamp is set only when at least one PMIC reading exists.
        IReadOnlyList<MemoryPMICTelemetryData> PMICTelemetry = ReadPMICTelemetry(location);
        if (PMICTelemetry.Count > 0)
        {
            result.PMICTelemetry = PMICTelemetry;
            result.TimestampUtc = DateTime.UtcNow;
        }

        return result;
    }

    internal static ThermalSensorStatus DecodeThermalSensorStatus(byte status)
    {
        return DDR5MemoryThermalReader.DecodeThermalSensorStatus(status);
    }

    /// <summary>
    /// Keeps only the PMICs that answer a revision read, so a PMIC that does not respond is dropped
    /// from the returned list. The vendor ID bytes are optional and stay null when their reads
    /// fail. Probing only reads and never writes.
    /// </summary>
    private IReadOnlyList<MemoryPMICLocation> ProbePMICs(MemoryModuleLocation location)
    {
        var result = new List<MemoryPMICLocation>();
        if (location?.PMICLocations == null)
            return result;

        foreach (MemoryPMICLocation PMICLocation in location.PMICLocations)
        {
            if (!TryReadPMICByte(location, PMICLocation.Address, PMICRevisionIDRegister, _options.PMICProbeRetries, out byte revision))
                continue;

            byte? vendor0 = null;
            if (TryReadPMICByte(location, PMICLocation.Address, PMICVendorID0Register, _options.PMICProbeRetries, out byte vendorLow))
                vendor0 = vendorLow;

            byte? vendor1 = null;
            if (TryReadPMICByte(location, PMICLocation.Address, PMICVendorID1Register, _options.PMICProbeRetries, out byte vendorHigh))
                vendor1 = vendorHigh;

            result.Add(PMICLocation.WithProbeData(
                revision,
                vendor0,
                vendor1));
        }

        return result;
    }

    /// <summary>
    /// For each present PMIC, refreshes the voltage and total-power caches and then copies the
    /// cached values out. Each PMIC's voltages therefore come before its total power. The list is
    /// empty when telemetry is disabled or no PMICs are known.
    /// </summary>
    private IReadOnlyList<MemoryPMICTelemetryData> ReadPMICTelemetry(MemoryModuleLocation location)
    {
        var result = new List<MemoryPMICTelemetryData>();
        if (_options.PMICTelemetryAccessMode == MemoryPMICTelemetryAccessMode.Disabled || location?.PMICLocations == null)
            return result;

        foreach (MemoryPMICLocation PMICLocation in location.PMICLocations)
        {
            if (!PMICLocation.IsPresent)
                continue;

            PMICTelemetryCache cache = GetPMICTelemetryCache(location, PMICLocation);
            ReadPMICVoltageTelemetry(location, PMICLocation, cache);
            AppendCachedPMICVoltageTelemetry(cache, result);

            ReadPMICTotalPowerTelemetry(location, PMICLocation, cache);
            AppendCachedPMICTotalPowerTelemetry(cache, result);
        }

        return result;
    }

    /// <summary>
    /// Active mode needs both the option and an access object that can write. Otherwise, even when
    /// active mode is selected, only the ADC channel that is already selected is read back.
    /// </summary>
    private void ReadPMICVoltageTelemetry(MemoryModuleLocation location, MemoryPMICLocation PMICLocation, PMICTelemetryCache cache)
    {
        if (_options.PMICTelemetryAccessMode == MemoryPMICTelemetryAccessMode.ActiveTelemetry
            && _access is IMemorySMBusWriteAccess writeAccess)
        {
            ReadActivePMICVoltageTelemetry(location, PMICLocation, writeAccess, cache);
            return;
        }

        if (!TryReadPMICByte(location, PMICLocation.Address, PMICADCConfigurationRegister, _options.PMICTelemetryRetries, out byte configuration))
            return;

        // If the ADC enable bit is clear, nothing is read and the cache stays as it was.
        if ((configuration & PMICADCEnableMask) == 0)
            return;

        // Bits 3 to 6 hold the selector. For example, configuration 0xA8 masked with 0x78 gives
        // 0x28, and shifting right by 3 gives selector 5 (VIN).
        byte selector = (byte)((configuration & PMICADCSelectorMask) >> 3);
        if (!TryReadPMICByte(location, PMICLocation.Address, PMICADCReadRegister, _options.PMICTelemetryRetries, out byte rawValue))
            return;

        UpdateCachedPMICVoltageTelemetry(PMICLocation, cache, selector, rawValue);
    }

    /// <summary>
    /// For each selector in this cycle, writes the ADC configuration, waits the configured delay,
    /// then reads the result. A failed write stops the remaining selectors for this PMIC. A failed
    /// read skips only that selector and keeps its cached value.
    /// </summary>
    private void ReadActivePMICVoltageTelemetry(
        MemoryModuleLocation location,
        MemoryPMICLocation PMICLocation,
        IMemorySMBusWriteAccess writeAccess,
        PMICTelemetryCache cache)
    {
        foreach (byte selector in GetVoltageSelectorsForCurrentCycle(cache))
        {
            byte configuration = CreatePMICADCConfiguration(selector);
            if (!TryWritePMICByte(
                writeAccess,
                location,
                PMICLocation.Address,
                PMICADCConfigurationRegister,
                configuration))
            {
                break;
            }

            if (_options.PMICADCSelectionDelayMilliseconds > 0)
                Thread.Sleep(_options.PMICADCSelectionDelayMilliseconds);

            if (TryReadPMICByte(
                location,
                PMICLocation.Address,
                PMICADCReadRegister,
                _options.PMICTelemetryRetries,
                out byte rawValue))
            {
                UpdateCachedPMICVoltageTelemetry(PMICLocation, cache, selector, rawValue);
            }
        }
    }

    /// <summary>
    /// Passive mode reads total power only when both select bits are already set, and it writes
    /// nothing.
    /// </summary>
    private void ReadPMICTotalPowerTelemetry(MemoryModuleLocation location, MemoryPMICLocation PMICLocation, PMICTelemetryCache cache)
    {
        if (_options.PMICTelemetryAccessMode == MemoryPMICTelemetryAccessMode.ActiveTelemetry
            && _access is IMemorySMBusWriteAccess writeAccess)
        {
            ReadActivePMICTotalPowerTelemetry(location, PMICLocation, writeAccess, cache);
            return;
        }

        if (!TryReadPMICByte(location, PMICLocation.Address, PMICCurrentOrPowerMeterSelectRegister, _options.PMICTelemetryRetries, out byte currentOrPowerSelect))
            return;

        if ((currentOrPowerSelect & PMICPowerMeterSelectMask) == 0)
            return;

        if (!TryReadPMICByte(location, PMICLocation.Address, PMICPowerSelectRegister, _options.PMICTelemetryRetries, out byte powerSelect))
            return;

        if ((powerSelect & PMICTotalPowerSelectMask) == 0)
            return;

        if (!TryReadPMICByte(location, PMICLocation.Address, PMICTotalPowerMeasurementRegister, _options.PMICTelemetryRetries, out byte rawPower))
            return;

        UpdateCachedPMICTotalPowerTelemetry(PMICLocation, cache, rawPower);
    }

    /// <summary>
    /// Sets the power meter and total power select bits by read-modify-write, so an OR keeps the
    /// other bits of each register. A wait follows only the writes that actually happen, and bits
    /// already set cause no write and no wait. Any failed read or write ends the attempt and leaves
    /// the cached value unchanged.
    /// </summary>
    private void ReadActivePMICTotalPowerTelemetry(
        MemoryModuleLocation location,
        MemoryPMICLocation PMICLocation,
        IMemorySMBusWriteAccess writeAccess,
        PMICTelemetryCache cache)
    {
        if (!TryReadPMICByte(location, PMICLocation.Address, PMICCurrentOrPowerMeterSelectRegister, _options.PMICTelemetryRetries, out byte currentOrPowerSelect))
            return;

        if ((currentOrPowerSelect & PMICPowerMeterSelectMask) == 0)
        {
            if (!TryWritePMICByte(
                writeAccess,
                location,
                PMICLocation.Address,
                PMICCurrentOrPowerMeterSelectRegister,
                (byte)(currentOrPowerSelect | PMICPowerMeterSelectMask)))
            {
                return;
            }

            if (_options.PMICTotalPowerSelectionDelayMilliseconds > 0)
                Thread.Sleep(_options.PMICTotalPowerSelectionDelayMilliseconds);
        }

        if (!TryReadPMICByte(location, PMICLocation.Address, PMICPowerSelectRegister, _options.PMICTelemetryRetries, out byte powerSelect))
            return;

        if ((powerSelect & PMICTotalPowerSelectMask) == 0)
        {
            if (!TryWritePMICByte(
                writeAccess,
                location,
                PMICLocation.Address,
                PMICPowerSelectRegister,
                (byte)(powerSelect | PMICTotalPowerSelectMask)))
            {
                return;
            }

            if (_options.PMICTotalPowerSelectionDelayMilliseconds > 0)
                Thread.Sleep(_options.PMICTotalPowerSelectionDelayMilliseconds);
        }

        if (!TryReadPMICByte(location, PMICLocation.Address, PMICTotalPowerMeasurementRegister, _options.PMICTelemetryRetries, out byte rawPower))
            return;

        UpdateCachedPMICTotalPowerTelemetry(PMICLocation, cache, rawPower);
    }

    /// <summary>
    /// Reads one byte from the PMIC with the given retry count. Returns false with value 0 when the
    /// read fails or returns no data.
    /// </summary>
    private bool TryReadPMICByte(MemoryModuleLocation location, ushort PMICAddress, ushort register, int retries, out byte value)
    {
        value = 0;
        if (!SMBusReadHelper.TryRead(
            _access,
            _options,
            location.SMBusControllerIndex,
            PMICAddress,
            register,
            1,
            MemorySMBusAccessKind.Default,
            MemorySMBusTransferFlags.None,
            retries,
            out byte[] data)
            || data.Length < 1)
        {
            return false;
        }

        value = data[0];
        return true;
    }

    /// <summary>
    /// Writes a single byte without retries. Returns false when the writer or the location is null
    /// or the write fails. The write's extra output is discarded.
    /// </summary>
    private bool TryWritePMICByte(IMemorySMBusWriteAccess writeAccess, MemoryModuleLocation location, ushort PMICAddress, ushort register, byte value)
    {
        return writeAccess != null
            && location != null
            && writeAccess.TryWriteSMBus(
                location.SMBusControllerIndex,
                PMICAddress,
                register,
                new[] { value },
                MemorySMBusAccessKind.Default,
                MemorySMBusTransferFlags.None,
                out _);
    }

    /// <summary>
    /// Issues a one-byte read of hub register 0 as an SPD hub register access, with one retry. The
    /// result and any failure are ignored.
    /// </summary>
    private void TryResetSPDHubPage(MemoryModuleLocation location)
    {
        if (location?.SPDHubAddress == null)
            return;

        SMBusReadHelper.TryRead(
            _access,
            _options,
            location.SMBusControllerIndex,
            location.SPDHubAddress.Value,
            0,
            1,
            MemorySMBusAccessKind.SPDHubRegister,
            MemorySMBusTransferFlags.None,
            1,
            out _);
    }

    /// <summary>
    /// Returns the same cache object for the same controller, slot, SPD address and PMIC address on
    /// every call. The cache is created on first use under the lock, so concurrent callers share
    /// one instance.
    /// </summary>
    internal PMICTelemetryCache GetPMICTelemetryCache(MemoryModuleLocation location, MemoryPMICLocation PMICLocation)
    {
        string key = CreatePMICTelemetryCacheKey(location, PMICLocation);
        lock (_PMICTelemetryCacheLock)
        {
            if (!_PMICTelemetryCaches.TryGetValue(key, out PMICTelemetryCache? cache))
            {
                cache = new PMICTelemetryCache();
                _PMICTelemetryCaches.Add(key, cache);
            }

            return cache;
        }
    }

    /// <summary>
    /// AllChannels returns a fresh array of all six selectors on each call. Any other mode returns
    /// one selector per call in round-robin order, with the position stored in the cache. For
    /// example, stored index 5 returns selector 9 and wraps the next index to 0, so six refreshes
    /// cover every rail. An out-of-range stored index restarts at 0.
    /// </summary>
    internal byte[] GetVoltageSelectorsForCurrentCycle(PMICTelemetryCache cache)
    {
        if (_options.PMICVoltageRefreshMode == MemoryPMICVoltageRefreshMode.AllChannels)
            return s_voltageADCSelectors.ToArray();

        lock (_PMICTelemetryCacheLock)
        {
            int index = cache.NextVoltageSelectorIndex;
            if (index < 0 || index >= s_voltageADCSelectors.Length)
                index = 0;

            byte selector = s_voltageADCSelectors[index];
            cache.NextVoltageSelectorIndex = index + 1;
            if (cache.NextVoltageSelectorIndex >= s_voltageADCSelectors.Length)
                cache.NextVoltageSelectorIndex = 0;

            return new[] { selector };
        }
    }

    /// <summary>
    /// Raw values 0 and 255 count as no reading and remove that selector's cached entry. An unknown
    /// selector, such as 1 read back in passive mode, leaves the cache untouched. For example,
    /// selector 2 with raw value 80 caches a VDDQ reading of 1.2 V.
    /// </summary>
    internal void UpdateCachedPMICVoltageTelemetry(
        MemoryPMICLocation PMICLocation,
        PMICTelemetryCache cache,
        byte selector,
        byte rawValue)
    {
        lock (_PMICTelemetryCacheLock)
        {
            if (rawValue == 0 || rawValue == byte.MaxValue)
            {
                cache.VoltageTelemetry.Remove(selector);
                return;
            }

            if (TryCreatePMICVoltageTelemetry(
                PMICLocation,
                selector,
                rawValue,
                out MemoryPMICTelemetryData data))
            {
                cache.VoltageTelemetry[selector] = data;
            }
        }
    }

    /// <summary>
    /// Copies entries in s_voltageADCSelectors order rather than insertion order, so the output
    /// order stays fixed whichever rails were refreshed.
    /// </summary>
    internal void AppendCachedPMICVoltageTelemetry(PMICTelemetryCache cache, List<MemoryPMICTelemetryData> result)
    {
        lock (_PMICTelemetryCacheLock)
        {
            foreach (byte selector in s_voltageADCSelectors)
            {
                if (cache.VoltageTelemetry.TryGetValue(selector, out MemoryPMICTelemetryData? metric))
                    result.Add(metric);
            }
        }
    }

    /// <summary>
    /// Follows the same rule as voltages: raw 0 or 255 clears the cached value. For example, a raw
    /// value of 40 gives 40 × 0.125 = 5 W.
    /// </summary>
    internal void UpdateCachedPMICTotalPowerTelemetry(MemoryPMICLocation PMICLocation, PMICTelemetryCache cache, byte rawPower)
    {
        lock (_PMICTelemetryCacheLock)
        {
            if (rawPower == 0 || rawPower == byte.MaxValue)
            {
                cache.TotalPowerTelemetry = null;
                return;
            }

            cache.TotalPowerTelemetry = CreatePMICTotalPowerTelemetry(PMICLocation, rawPower);
        }
    }

    internal void AppendCachedPMICTotalPowerTelemetry(PMICTelemetryCache cache, List<MemoryPMICTelemetryData> result)
    {
        lock (_PMICTelemetryCacheLock)
        {
            if (cache.TotalPowerTelemetry != null)
                result.Add(cache.TotalPowerTelemetry);
        }
    }

    /// <summary>
    /// Selector 5 gives 5 &lt;&lt; 3 = 0x28, which passes the 0x78 mask unchanged and is ORed with
    /// 0x80 to make 0xA8. Selectors above 15 lose their high bits in the mask.
    /// </summary>
    internal static byte CreatePMICADCConfiguration(byte selector)
    {
        return (byte)(PMICADCEnableMask | ((selector << 3) & PMICADCSelectorMask));
    }

    /// <summary>
    /// Maps the six known selectors to a rail name and a volts-per-count scale. For example, raw
    /// value 100 gives 7 V on VIN (0.07 V per count) and 1.5 V on SWA (0.015 V per count). Unknown
    /// selectors return false with null data.
    /// </summary>
    internal static bool TryCreatePMICVoltageTelemetry(MemoryPMICLocation PMICLocation, byte selector, byte rawValue, out MemoryPMICTelemetryData data)
    {
        LocalizedSensorName? name;
        double scale;
        switch (selector)
        {
            case 0:
                name = CreatePMICVoltageName("VDD (SWA)");
                scale = 0.015;
                break;
            case 2:
                name = CreatePMICVoltageName("VDDQ (SWB)");
                scale = 0.015;
                break;
            case 3:
                name = CreatePMICVoltageName("VPP (SWC)");
                scale = 0.015;
                break;
            case 5:
                name = CreatePMICVoltageName("VIN");
                scale = 0.07;
                break;
            case 8:
                name = CreatePMICVoltageName("1.8V VOUT");
                scale = 0.015;
                break;
            case 9:
                name = CreatePMICVoltageName("1.0V VOUT");
                scale = 0.015;
                break;
            default:
                data = null!;
                return false;
        }

        data = new MemoryPMICTelemetryData(
            CreatePMICTelemetryName(PMICLocation, name),
            SensorType.Voltage,
            rawValue * scale,
            "V",
            PMICLocation.Address,
            PMICADCReadRegister,
            selector,
            rawValue,
            CreatePMICSource(PMICLocation, "R31 ADC readout"));
        return true;
    }

    internal static MemoryPMICTelemetryData CreatePMICTotalPowerTelemetry(MemoryPMICLocation PMICLocation, byte rawPower)
    {
        return new MemoryPMICTelemetryData(
            CreatePMICTelemetryName(
                PMICLocation,
                new LocalizedSensorName(SensorNameKey.TotalPower)),
            SensorType.Power,
            rawPower * 0.125,
            "W",
            PMICLocation.Address,
            PMICTotalPowerMeasurementRegister,
            null,
            rawPower,
            CreatePMICSource(PMICLocation, "R0C total power"));
    }

    /// <summary>
    /// Uses invariant culture and two-digit hex for the addresses, so the same physical PMIC always
    /// maps to the same key, even across different location instances.
    /// </summary>
    internal static string CreatePMICTelemetryCacheKey(MemoryModuleLocation location, MemoryPMICLocation PMICLocation)
    {
        return HardwareIDUtilities.CombineSegments(
            location.SMBusControllerIndex.ToString(System.Globalization.CultureInfo.InvariantCulture),
            location.SlotIndex.ToString(System.Globalization.CultureInfo.InvariantCulture),
            location.SPDAddress.ToString("X2", System.Globalization.CultureInfo.InvariantCulture),
            PMICLocation.Address.ToString("X2", System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// PMIC 0 keeps the plain name. Any other index wraps the name with a prefix, such as "PMIC1".
    /// </summary>
    internal static LocalizedSensorName CreatePMICTelemetryName(MemoryPMICLocation PMICLocation, LocalizedSensorName name)
    {
        return PMICLocation.Index == 0
            ? name
            : new LocalizedSensorName(
                SensorNameKey.CombinedName,
                "PMIC" + PMICLocation.Index.ToString(System.Globalization.CultureInfo.InvariantCulture),
                name);
    }

    internal static LocalizedSensorName CreatePMICVoltageName(string railName)
    {
        return new LocalizedSensorName(
            SensorNameKey.CombinedName,
            railName,
            new LocalizedSensorName(SensorNameKey.Voltage));
    }

    /// <summary>
    /// For example, Index 1, Address 0x48 and "R0C total power" produce "PMIC1 0x48 R0C total
    /// power".
    /// </summary>
    internal static string CreatePMICSource(MemoryPMICLocation PMICLocation, string source)
    {
        return "PMIC" + PMICLocation.Index + " 0x" + PMICLocation.Address.ToString("X2") + " " + source;
    }
}
