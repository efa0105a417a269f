/*
 * Holds cached PMIC telemetry for a module: one total-power reading, voltage readings keyed by a
 * selector byte, and the next selector index.
 */
using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Reading;

internal sealed class PMICTelemetryCache
{
    public MemoryPMICTelemetryData? TotalPowerTelemetry { get; set; }

    public int NextVoltageSelectorIndex { get; set; }

    public Dictionary<byte, MemoryPMICTelemetryData> VoltageTelemetry { get; } = new Dictionary<byte, MemoryPMICTelemetryData>();
}
