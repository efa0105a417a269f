/*
 * Reads one DDR3 or DDR4 module over SMBus: it dumps the SPD contents, decodes them, then talks to
 * the module's thermal sensor at a separate address. ReadModule drives the whole sequence and
 * attaches the probe result to the location. ReadVolatileData then uses it to skip a second probe,
 * or to skip the bus when the sensor is absent or disabled. All sensor registers are read as
 * 16-bit words through TryReadWord. The memory type decides the SPD length, the decoder, the
 * status-bit stripping and the reported temperature source.
 */
using System;

using CyvoMex.Hardware.Abstractions;
using CyvoMex.Hardware.Memory.Access;
using CyvoMex.Hardware.Memory.Decoding;
using CyvoMex.Hardware.Memory.Enums;
using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Reading;

internal sealed class DDR34MemoryModuleReader
{
    private const ushort TSODTemperatureRegister = 0x05;
    private const ushort ThermalSensorCapabilitiesRegister = 0x00;
    private const ushort ThermalSensorConfigurationRegister = 0x01;
    private const ushort ThermalSensorHighLimitRegister = 0x02;
    private const ushort ThermalSensorLowLimitRegister = 0x03;
    private const ushort ThermalSensorCriticalLimitRegister = 0x04;
    private const ushort ThermalSensorManufacturerRegister = 0x06;
    private const ushort ThermalSensorDeviceIDRegister = 0x07;

    private readonly IMemorySMBusAccess _access;
    private readonly MemoryReaderOptions _options;
    private readonly SPDDumpReader _dumpReader;
    private readonly HardwarePerformanceMeasurementCollector? _performanceMeasurements;
    private readonly int _SPDLength;
    private readonly MemoryType _memoryType;
    private readonly string _temperatureSource;

    public DDR34MemoryModuleReader(IMemorySMBusAccess access, MemoryReaderOptions? options, HardwarePerformanceMeasurementCollector? performanceMeasurements, MemoryType memoryType)
    {
        _access = access ?? throw new ArgumentNullException(nameof(access));
        // A null options argument falls back to defaults, and the reader keeps the Clone() result
        // rather than the caller's instance.
        _options = (options ?? new MemoryReaderOptions()).Clone();
        _performanceMeasurements = performanceMeasurements;
        _dumpReader = new SPDDumpReader(_access, _options, _performanceMeasurements);
        _memoryType = memoryType;
        // DDR3 dumps 256 SPD bytes and DDR4 dumps 512; DumpSPD passes this length to the dump
        // reader.
        _SPDLength = memoryType == MemoryType.DDR3 ? 256 : 512;
        _temperatureSource = memoryType == MemoryType.DDR3 ? "TSE2002av" : "TSE2004av";
    }

    public byte[] DumpSPD(MemoryModuleLocation location)
    {
        return _dumpReader.DumpSPD(location, _SPDLength);
    }

    public MemoryModuleSnapshot? ReadModule(MemoryModuleLocation location)
    {
        string measurementPrefix = MemoryModuleMeasurementUtilities.CreatePrefix(location);

        byte[] SPD = _performanceMeasurements.MeasureOptional(measurementPrefix + " DumpSPD", () => DumpSPD(location));

        // An empty dump means no readable module, so the caller gets null and no decoding or
        // sensor traffic happens.
        if (SPD.Length == 0)
        {
            return null;
        }

        MemoryStaticData staticData = _performanceMeasurements.MeasureOptional(measurementPrefix + " DecodeSPD", () => _memoryType == MemoryType.DDR3 ? DDR3SPDDecoder.Decode(SPD) : DDR4SPDDecoder.Decode(SPD))!;
        MemoryVolatileData thermalSensorProbe = _performanceMeasurements.MeasureOptional(measurementPrefix + " ProbeThermalSensor", () => ProbeThermalSensor(location))!;
        MemoryModuleLocation probedLocation = location.WithThermalSensorProbe(thermalSensorProbe);
        // When volatile reads are off, the probe result doubles as the volatile data; otherwise a
        // fresh read is merged on top of the probe.
        MemoryVolatileData volatileData = _options.ReadVolatileData ? _performanceMeasurements.MeasureOptional(measurementPrefix + " ReadVolatileData", () => MemoryVolatileDataMerger.MergeProbeAndRefresh(thermalSensorProbe, ReadVolatileData(probedLocation)))! : thermalSensorProbe;

        // When the probe produced a value for sensor presence, that value overrides whatever the
        // SPD decoder set in the static data.
        if (thermalSensorProbe.HasThermalSensor.HasValue)
        {
            staticData.HasThermalSensor = thermalSensorProbe.HasThermalSensor.Value;
        }

        return new MemoryModuleSnapshot(
            probedLocation,
            _memoryType,
            staticData,
            volatileData,
            SPD);
    }

    public MemoryVolatileData ProbeThermalSensor(MemoryModuleLocation location)
    {
        // Starts from an absent, disabled result so that every early return reports no sensor.
        MemoryVolatileData data = CreateMissingThermalSensorData();

        if (location?.ThermalSensorAddress is null)
        {
            return data;
        }

        // The capabilities register is the presence test: if it cannot be read within the
        // configured retries, the sensor is treated as missing.
        if (!TryReadWord(location, ThermalSensorCapabilitiesRegister, _options.SPDConfigurationRetries, out ushort capabilities))
        {
            return data;
        }

        data.HasThermalSensor = true;
        data.ThermalSensorEnabled = true;
        data.ThermalSensorCapabilitiesRegister = capabilities;
        // Bits 3 and 4 of the capabilities word pick the shift, so 0 gives 0.5, 1 gives 0.25, 2
        // gives 0.125 and 3 gives 0.0625 degrees per step.
        data.TemperatureResolutionCelsius = 0.5 / (1 << ((capabilities & 0x0018) >> 3));

        // The remaining registers are optional; a failed read leaves that field unset without
        // failing the probe.
        if (TryReadWord(location, ThermalSensorConfigurationRegister, _options.SPDConfigurationRetries, out ushort configuration))
        {
            data.ThermalSensorConfigurationRegister = configuration;
        }

        if (TryReadWord(location, ThermalSensorHighLimitRegister, _options.SPDConfigurationRetries, out ushort highLimit))
        {
            // Limits go through the same status-bit stripping as live readings before conversion
            // to Celsius.
            data.ThermalSensorHighLimitCelsius = SPDTemperatureConverter.ConvertTemperature(StripTemperatureStatusBits(highLimit));
        }

        if (TryReadWord(location, ThermalSensorLowLimitRegister, _options.SPDConfigurationRetries, out ushort lowLimit))
        {
            data.ThermalSensorLowLimitCelsius = SPDTemperatureConverter.ConvertTemperature(StripTemperatureStatusBits(lowLimit));
        }

        if (TryReadWord(location, ThermalSensorCriticalLimitRegister, _options.SPDConfigurationRetries, out ushort criticalLimit))
        {
            data.ThermalSensorCriticalLimitCelsius = SPDTemperatureConverter.ConvertTemperature(StripTemperatureStatusBits(criticalLimit));
        }

        if (TryReadWord(location, ThermalSensorManufacturerRegister, _options.SPDConfigurationRetries, out ushort manufacturer))
        {
            data.ThermalSensorManufacturerID = manufacturer;
        }

        if (TryReadWord(location, ThermalSensorDeviceIDRegister, _options.SPDConfigurationRetries, out ushort deviceID))
        {
            data.ThermalSensorDeviceID = deviceID;
        }

        return data;
    }

    public MemoryVolatileData ReadVolatileData(MemoryModuleLocation location)
    {
        MemoryVolatileData data = new MemoryVolatileData
        {
            HasThermalSensor = location?.HasThermalSensor == true,
            ThermalSensorEnabled = location?.ThermalSensorEnabled,
            TemperatureSource = _temperatureSource
        };

        // With no address, or with a location already known to lack or disable its sensor, this
        // returns the baseline without touching the bus.
        if (location?.ThermalSensorAddress is null || location.HasThermalSensor == false || location.ThermalSensorEnabled == false)
        {
            return data;
        }

        // Presence is not yet known, so this probes first. If a sensor answers, it reads again
        // with the location updated by that probe and merges both results.
        if (location.HasThermalSensor != true)
        {
            MemoryVolatileData probe = ProbeThermalSensor(location);

            if (probe.HasThermalSensor != true)
            {
                return probe;
            }

            return MemoryVolatileDataMerger.MergeProbeAndRefresh(probe, ReadVolatileData(location.WithThermalSensorProbe(probe)));
        }

        data.HasThermalSensor = true;
        data.ThermalSensorEnabled = true;

        // The live temperature uses the separate thermal-sensor retry count; on failure the
        // temperature and timestamp stay unset.
        if (TryReadWord(location, TSODTemperatureRegister, _options.SPDThermalSensorRetries, out ushort rawTemperature))
        {
            // Status bits are stripped before storing, so RawTemperature holds only the
            // temperature field that ConvertTemperature receives.
            rawTemperature = StripTemperatureStatusBits(rawTemperature);
            data.RawTemperature = rawTemperature;
            data.TemperatureCelsius = SPDTemperatureConverter.ConvertTemperature(rawTemperature);
            data.TimestampUtc = DateTime.UtcNow;
        }

        return data;
    }

    private ushort StripTemperatureStatusBits(ushort rawTemperature)
    {
        return _memoryType == MemoryType.DDR3
        ? SPDTemperatureConverter.StripDDR3StatusBits(rawTemperature)
        : SPDTemperatureConverter.StripDDR4StatusBits(rawTemperature);
    }

    private MemoryVolatileData CreateMissingThermalSensorData()
    {
        return new MemoryVolatileData
        {
            HasThermalSensor = false,
            ThermalSensorEnabled = false,
            TemperatureSource = _temperatureSource
        };
    }

    /// <summary>
    /// Callers check ThermalSensorAddress for null before calling, and the null-forgiving access
    /// here depends on that check. Reads are little-endian words sent with the WordSwap transfer
    /// flag.
    /// </summary>
    private bool TryReadWord(MemoryModuleLocation location, ushort register, int retries, out ushort value)
    {
        return SMBusReadHelper.TryReadUInt16LittleEndian(
            _access,
            _options,
            location.SMBusControllerIndex,
            location.ThermalSensorAddress!.Value,
            register,
            accessKind: MemorySMBusAccessKind.Default,
            flags: MemorySMBusTransferFlags.WordSwap,
            retries: retries,
            value: out value);
    }
}
