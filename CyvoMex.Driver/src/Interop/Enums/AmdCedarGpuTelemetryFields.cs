/*
 * Bit mask of which AMD Cedar GPU telemetry readings are present; each field owns one bit, so 5
 * means DispIO temperature plus engine clock.
 */
using System;

namespace CyvoMex.Driver.Interop.Enums
{
    [Flags]
    internal enum AmdCedarGpuTelemetryFields : uint
    {
        None = 0,
        DispIOTemperature = 1 << 0,
        ThermalDiodeTemperature = 1 << 1,
        EngineClock = 1 << 2,
        MemoryClock = 1 << 3,
        FanPWM = 1 << 4,
    }
}
