/*
 * Publishes the memory controller as one hardware node whose sensors are rebuilt from each
 * snapshot that MemoryControllerReader returns. The base class's Refresh calls ReadSnapshot, then
 * AddSensors maps each snapshot field to a sensor cached by its ID suffix. HasAnyData decides
 * whether that refresh counts as successful.
 */
using System;
using System.Collections.Generic;
using CyvoMex.Hardware.Abstractions;
using CyvoMex.Hardware.Abstractions.Enums;
using CyvoMex.Hardware.Abstractions.Interfaces;
using CyvoMex.Hardware.Abstractions.Models;
using CyvoMex.Hardware.Localization;
using CyvoMex.Hardware.Memory.Models;
using CyvoMex.Hardware.Memory.Reading;
using CyvoMex.Hardware.Memory.Reporting;

namespace CyvoMex.Hardware.Memory.Hardware;

public sealed class MemoryControllerHardware : MemoryHardwareBase<MemoryControllerSnapshot>, IHardwareReportProvider
{
    private readonly MemoryControllerReader _reader;

    internal MemoryControllerHardware(MemoryControllerReader reader)
        : this(reader, null)
    {
    }

    internal MemoryControllerHardware(
        MemoryControllerReader reader,
        SensorLifecycleOptions? sensorLifecycleOptions)
        : base(sensorLifecycleOptions)
    {
        _reader = reader ?? throw new ArgumentNullException(nameof(reader));
        // Refresh must run after _reader is assigned, because ReadSnapshot uses it. Run earlier,
        // the first read would fail inside the base class's catch, leaving a failed status and no
        // sensors.
        Refresh();
    }

    /// <summary>
    /// AddSensor in the base class joins this ID with each suffix, so changing it changes every
    /// sensor ID of the controller.
    /// </summary>
    public override string ID => HardwareIDUtilities.CombineSegments("Memory", "Controller");

    public override string Name => SensorNameTranslation.GetText(SensorNameKey.MemoryController);

    public MemoryControllerSnapshot? Snapshot => CurrentSnapshot;

    public string GetReport() => MemoryControllerHardwareReportBuilder.Build(Snapshot);

    /// <summary>
    /// Every sensor is offered on every refresh, even when its value is null. Suffixes must stay
    /// distinct: the base cache matches them case-insensitively, so a repeated suffix would reuse
    /// one sensor and add it twice. Ratios are typed as Timing with unit "x", not as Clock.
    /// </summary>
    protected override void AddSensors(MemoryControllerSnapshot snapshot, ICollection<ISensor> sensors)
    {
        AddSensor(
            sensors,
            "Clock/Memory",
            SensorNameKey.MemoryClock,
            SensorType.Clock,
            snapshot.MemoryClockHz,
            "Hz");
        AddSensor(
            sensors,
            "Clock/MemoryEffective",
            SensorNameKey.MemoryEffectiveClock,
            SensorType.Clock,
            snapshot.MemoryEffectiveClockHz,
            "Hz");
        AddSensor(
            sensors,
            "Clock/MemoryRatio",
            SensorNameKey.MemoryRatio,
            SensorType.Timing,
            snapshot.MemoryClockRatio,
            "x");
        AddSensor(
            sensors,
            "Clock/MemoryReference",
            SensorNameKey.MemoryReferenceClock,
            SensorType.Clock,
            snapshot.MemoryReferenceClockHz,
            "Hz");
        AddSensor(
            sensors,
            "Clock/InfinityFabric",
            SensorNameKey.InfinityFabricClock,
            SensorType.Clock,
            snapshot.InfinityFabricClockHz,
            "Hz");
        AddSensor(
            sensors,
            "Clock/MemoryControllerReference",
            SensorNameKey.MemoryControllerReferenceClock,
            SensorType.Clock,
            snapshot.MemoryControllerReferenceClockHz,
            "Hz");
        AddSensor(
            sensors,
            "Clock/MemoryControllerRatio",
            SensorNameKey.MemoryControllerRatio,
            SensorType.Timing,
            snapshot.MemoryControllerClockRatio,
            "x");
        AddSensor(
            sensors,
            "Clock/MemoryController",
            SensorNameKey.MemoryControllerClock,
            SensorType.Clock,
            snapshot.MemoryControllerClockHz,
            "Hz");
        AddSensor(
            sensors,
            "Clock/Uncore",
            SensorNameKey.UncoreClock,
            SensorType.Clock,
            snapshot.UncoreClockHz,
            "Hz");
        // The conditional passes a missing gear mode through as null and otherwise converts the
        // value to double. The empty unit reflects that a gear number has no unit.
        AddSensor(
            sensors,
            HardwareSensorID.Mode("Gear"),
            SensorNameKey.GearMode,
            SensorType.Timing,
            snapshot.GearMode is null ? null : snapshot.GearMode.Value,
            "");
    }

    /// <summary>
    /// A snapshot that holds no data still has its sensors synchronized, but the refresh is
    /// reported as failed.
    /// </summary>
    protected override bool HasAnyData(MemoryControllerSnapshot snapshot) => snapshot.HasAnyData;

    protected override MemoryControllerSnapshot? ReadSnapshot() => _reader.Read();
}
