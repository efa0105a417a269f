/*
 * Holds the PMIC register addresses, the bit masks used for probe and telemetry access, the fixed
 * ADC selector list, and the per-reader cache state. Every cache access goes through
 * _PMICTelemetryCacheLock.
 */
using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Reading;

public sealed partial class DDR5MemoryModuleReader
{
    private const ushort PMICTotalPowerMeasurementRegister = 0x0C;
    private const ushort PMICPowerSelectRegister = 0x1A;
    private const ushort PMICCurrentOrPowerMeterSelectRegister = 0x1B;
    private const ushort PMICADCConfigurationRegister = 0x30;
    private const ushort PMICADCReadRegister = 0x31;
    private const ushort PMICRevisionIDRegister = 0x3B;
    private const ushort PMICVendorID0Register = 0x3C;
    private const ushort PMICVendorID1Register = 0x3D;

    private const byte PMICADCEnableMask = 0x80;
    private const byte PMICADCSelectorMask = 0x78;
    private const byte PMICPowerMeterSelectMask = 0x40;
    private const byte PMICTotalPowerSelectMask = 0x02;

    /// <summary>
    /// This order sets both the round-robin refresh order and the order of voltages in the output.
    /// </summary>
    private static readonly byte[] s_voltageADCSelectors = new byte[] { 0, 2, 3, 5, 8, 9 };

    private readonly object _PMICTelemetryCacheLock = new object();
    private readonly Dictionary<string, PMICTelemetryCache> _PMICTelemetryCaches =
        new(StringComparer.Ordinal);
}
