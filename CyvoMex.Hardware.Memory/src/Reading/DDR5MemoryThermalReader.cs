/*
 * Reads DDR5 thermal sensor registers through an IDDR5ThermalRegisterAccess and writes what it
 * finds into a MemoryVolatileData. Probe runs first. It checks the capability register and, only
 * if the sensor bit is set, reads the enable flag, the four limits and the status. ReadTemperature
 * reads the live value separately. Each register read can fail on its own, and a failed read
 * leaves its field unchanged, so partial results are normal.
 */
using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Reading;

/// <summary>
/// Reads standard DDR5 SPD thermal sensor registers when a transport exposes indexed SPD access.
/// </summary>
internal static class DDR5MemoryThermalReader
{
    /// <summary>
    /// Thermal sensor capabilities register.
    /// </summary>
    private const byte CapabilityRegister = 0x05;

    /// <summary>
    /// Thermal sensor enable register.
    /// </summary>
    private const byte EnableRegister = 0x1A;

    /// <summary>
    /// High temperature limit register.
    /// </summary>
    private const byte HighLimitRegister = 0x1C;

    /// <summary>
    /// Low temperature limit register.
    /// </summary>
    private const byte LowLimitRegister = 0x1E;

    /// <summary>
    /// Critical high temperature limit register.
    /// </summary>
    private const byte CriticalHighLimitRegister = 0x20;

    /// <summary>
    /// Critical low temperature limit register.
    /// </summary>
    private const byte CriticalLowLimitRegister = 0x22;

    /// <summary>
    /// Thermal sensor temperature register.
    /// </summary>
    private const byte TemperatureRegister = 0x31;

    /// <summary>
    /// Thermal sensor status register.
    /// </summary>
    private const byte StatusRegister = 0x33;

    /// <summary>
    /// Standard DDR5 SPD5118 thermal sensor temperature resolution in degrees Celsius.
    /// </summary>
    internal const double TemperatureResolutionCelsius = 0.25;

    /// <summary>
    /// Probes or enriches volatile thermal data through standard DDR5 SPD registers.
    /// </summary>
    internal static void Probe(
        MemoryVolatileData result,
        bool? enabledWhenUnreadable,
        IDDR5ThermalRegisterAccess access)
    {
        // If the capability register can't be read, result is left untouched. HasThermalSensor
        // then keeps its previous value, which is null on a fresh object and means unknown rather
        // than absent.
        if (!access.TryReadByte(CapabilityRegister, out byte capability))
            return;

        // Bit 0x02 of the capability byte is taken as the sensor-present flag. When it is clear,
        // the sensor is recorded as absent and disabled, and no other register is read.
        if ((capability & 0x02) == 0)
        {
            result.HasThermalSensor = false;
            result.ThermalSensorEnabled = false;
            return;
        }

        result.HasThermalSensor = true;
        result.TemperatureResolutionCelsius = TemperatureResolutionCelsius;
        // This caller-supplied default stands only when the enable register can't be read; a
        // successful read below overwrites it.
        result.ThermalSensorEnabled = enabledWhenUnreadable;

        // Zero in the enable register counts as enabled, and any nonzero value as disabled.
        if (access.TryReadByte(EnableRegister, out byte enableValue))
            result.ThermalSensorEnabled = enableValue == 0;

        // Each limit is set only if its own read succeeds, and it goes through the same converter
        // as the live temperature.
        if (access.TryReadWord(HighLimitRegister, out ushort highLimit))
            result.ThermalSensorHighLimitCelsius = SPDTemperatureConverter.ConvertTemperature(highLimit);

        if (access.TryReadWord(LowLimitRegister, out ushort lowLimit))
            result.ThermalSensorLowLimitCelsius = SPDTemperatureConverter.ConvertTemperature(lowLimit);

        if (access.TryReadWord(CriticalHighLimitRegister, out ushort criticalHighLimit))
        {
            result.ThermalSensorCriticalHighLimitCelsius =
                SPDTemperatureConverter.ConvertTemperature(criticalHighLimit);
        }

        if (access.TryReadWord(CriticalLowLimitRegister, out ushort criticalLowLimit))
        {
            result.ThermalSensorCriticalLowLimitCelsius =
                SPDTemperatureConverter.ConvertTemperature(criticalLowLimit);
        }

        // The status is stored as the enum member's name, for example "AboveHighLimit".
        if (access.TryReadByte(StatusRegister, out byte status))
            result.ThermalSensorStatus = DecodeThermalSensorStatus(status).ToString();
    }

    /// <summary>
    /// Reads the standard DDR5 thermal sensor temperature value.
    /// </summary>
    internal static void ReadTemperature(MemoryVolatileData result, IDDR5ThermalRegisterAccess access)
    {
        // RawTemperature, TemperatureCelsius and TimestampUtc change together or not at all, so
        // the timestamp always matches the stored reading.
        if (access.TryReadWord(TemperatureRegister, out ushort raw))
        {
            result.RawTemperature = raw;
            result.TemperatureCelsius = SPDTemperatureConverter.ConvertTemperature(raw);
            result.TimestampUtc = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Decodes standard SPD5118 thermal status flags.
    /// </summary>
    internal static Enums.ThermalSensorStatus DecodeThermalSensorStatus(byte status)
    {
        // Bits are checked in a fixed order: critical high, critical low, high, then low. When
        // several bits are set, the first match wins, so 0x05 (bits 0x04 and 0x01) gives
        // AboveCriticalHighLimit. Other bits are ignored, so a byte with none of these four bits
        // set gives Good.
        if ((status & 0x04) != 0)
            return Enums.ThermalSensorStatus.AboveCriticalHighLimit;

        if ((status & 0x08) != 0)
            return Enums.ThermalSensorStatus.BelowCriticalLowLimit;

        if ((status & 0x01) != 0)
            return Enums.ThermalSensorStatus.AboveHighLimit;

        if ((status & 0x02) != 0)
            return Enums.ThermalSensorStatus.BelowLowLimit;

        return Enums.ThermalSensorStatus.Good;
    }
}
