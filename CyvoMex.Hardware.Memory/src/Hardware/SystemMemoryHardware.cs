/*
 * Exposes the machine's physical and virtual memory as sensors fed by an ISystemMemoryReader. The
 * base class holds the current snapshot and calls back into ReadSnapshot, HasAnyData and
 * AddSensors, while this class supplies the identity, the localized name and the mapping from
 * snapshot fields to sensors. The constructor calls Refresh as its last step, and the report text
 * is always built from the same current snapshot that the sensors come from.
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

public sealed class SystemMemoryHardware
    : MemoryHardwareBase<SystemMemorySnapshot>,
      IHardwareReportProvider
{
    /// <summary>
    /// Source of every snapshot; it is assigned once in the constructor and is never null
    /// afterwards.
    /// </summary>
    private readonly ISystemMemoryReader _reader;

    /// <summary>
    /// Uses the real SystemMemoryReader and passes null lifecycle options, so the base class
    /// receives no custom sensor lifecycle settings.
    /// </summary>
    public SystemMemoryHardware()
        : this(new SystemMemoryReader(), null)
    {
    }

    internal SystemMemoryHardware(ISystemMemoryReader reader)
        : this(reader, null)
    {
    }

    internal SystemMemoryHardware(
        ISystemMemoryReader reader,
        SensorLifecycleOptions? sensorLifecycleOptions)
        : base(sensorLifecycleOptions)
    {
        // The reader is checked before Refresh runs, so a null reader fails at once with
        // ArgumentNullException.
        _reader = reader ?? throw new ArgumentNullException(nameof(reader));
        Refresh();
    }

    /// <summary>
    /// Built only from fixed segments, so every instance reports the same ID.
    /// </summary>
    public override string ID
        => HardwareIDUtilities.CombineSegments("Memory", "System");

    public override string Name
        => SensorNameTranslation.GetText(SensorNameKey.SystemMemory);

    public SystemMemorySnapshot Snapshot
        => CurrentSnapshot;

    public string GetReport()
        => SystemMemoryHardwareReportBuilder.Build(Snapshot);

    protected override void AddSensors(
        SystemMemorySnapshot snapshot,
        ICollection<ISensor> sensors)
    {
        // Each group of four sensors is added only when its flag is set, yet a single value inside
        // a group can still be null.
        if (snapshot.HasPhysicalMemoryData)
        {
            AddSensor(
                sensors,
                HardwareSensorID.Physical("Total"),
                SensorNameKey.PhysicalTotal,
                SensorType.Data,
                ToNullableDouble(snapshot.PhysicalTotalBytes),
                "B");

            AddSensor(
                sensors,
                HardwareSensorID.Physical("Used"),
                SensorNameKey.PhysicalUsed,
                SensorType.Data,
                ToNullableDouble(snapshot.PhysicalUsedBytes),
                "B");

            AddSensor(
                sensors,
                HardwareSensorID.Physical("Free"),
                SensorNameKey.PhysicalFree,
                SensorType.Data,
                ToNullableDouble(snapshot.PhysicalFreeBytes),
                "B");

            // The load percentage is passed through as it is, with "%" as its unit instead of "B".
            AddSensor(
                sensors,
                HardwareSensorID.Physical("Load"),
                SensorNameKey.PhysicalLoad,
                SensorType.Load,
                snapshot.PhysicalLoadPercent,
                "%");
        }

        if (snapshot.HasVirtualMemoryData)
        {
            AddSensor(
                sensors,
                HardwareSensorID.Virtual("Total"),
                SensorNameKey.VirtualTotal,
                SensorType.Data,
                ToNullableDouble(snapshot.VirtualTotalBytes),
                "B");

            AddSensor(
                sensors,
                HardwareSensorID.Virtual("Used"),
                SensorNameKey.VirtualUsed,
                SensorType.Data,
                ToNullableDouble(snapshot.VirtualUsedBytes),
                "B");

            AddSensor(
                sensors,
                HardwareSensorID.Virtual("Free"),
                SensorNameKey.VirtualFree,
                SensorType.Data,
                ToNullableDouble(snapshot.VirtualFreeBytes),
                "B");

            AddSensor(
                sensors,
                HardwareSensorID.Virtual("Load"),
                SensorNameKey.VirtualLoad,
                SensorType.Load,
                snapshot.VirtualLoadPercent,
                "%");
        }
    }

    /// <summary>
    /// Delegates to the snapshot so that the snapshot's own flags decide whether any data exists.
    /// </summary>
    protected override bool HasAnyData(SystemMemorySnapshot snapshot)
        => snapshot.HasAnyData;

    protected override SystemMemorySnapshot ReadSnapshot()
        => _reader.Read();

    /// <summary>
    /// Keeps a missing reading as null instead of turning it into zero; for example, null stays
    /// null and 8589934592 becomes 8589934592.0.
    /// </summary>
    private static double? ToNullableDouble(ulong? value)
    {
        if (!value.HasValue)
        {
            return null;
        }

        return value.Value;
    }
}
