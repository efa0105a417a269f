/*
 * Describes where one memory module sits on the system bus: the SMBus controller index, slot, SPD
 * address, optional thermal sensor and SPD hub addresses, and its PMIC locations, plus probe
 * results for the thermal sensor. Outside code cannot change an instance. WithThermalSensorProbe
 * and WithPMICProbe each return a new copy carrying the probe results. Both copy SlotName and
 * AccessPath through object initializers, because those two are not constructor parameters and
 * have private setters. The internal constructor builds a location from a slot name, an access
 * path and volatile data.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyvoMex.Hardware.Memory.Models;

public sealed class MemoryModuleLocation
{
    public MemoryModuleLocation(
        uint SMBusControllerIndex,
        int slotIndex,
        ushort SPDAddress,
        ushort? thermalSensorAddress,
        ushort? SPDHubAddress,
        IReadOnlyList<MemoryPMICLocation>? PMICLocations = null,
        bool? hasThermalSensor = null,
        bool? thermalSensorEnabled = null)
    {
        this.SMBusControllerIndex = SMBusControllerIndex;
        SlotIndex = slotIndex;
        this.SPDAddress = SPDAddress;
        ThermalSensorAddress = thermalSensorAddress;
        this.SPDHubAddress = SPDHubAddress;
        // ToArray takes a copy, so later changes to the caller's list do not show through; a null
        // list becomes empty.
        this.PMICLocations = PMICLocations is not null
            ? PMICLocations.ToArray()
            : [];
        HasThermalSensor = hasThermalSensor;
        ThermalSensorEnabled = thermalSensorEnabled;
    }

    /// <summary>
    /// The controller index is always 0 here, there is no thermal sensor address, and the hub
    /// address equals the SPD address. thermalData is dereferenced, so it must not be null.
    /// </summary>
    internal MemoryModuleLocation(
        int slotIndex,
        string slotName,
        string accessPath,
        ushort SPDAddress,
        MemoryVolatileData thermalData)
        : this(
            SMBusControllerIndex: 0,
            slotIndex,
            SPDAddress,
            thermalSensorAddress: null,
            SPDHubAddress: SPDAddress,
            hasThermalSensor: thermalData.HasThermalSensor,
            thermalSensorEnabled: thermalData.ThermalSensorEnabled)
    {
        SlotName = slotName;
        AccessPath = accessPath;
    }

    public uint SMBusControllerIndex { get; }
    public int SlotIndex { get; }
    /// <summary>
    /// Only the internal constructor and the With methods set these two, so an instance built
    /// through the public constructor leaves them null.
    /// </summary>
    public string SlotName { get; private set; }
    internal string AccessPath { get; private set; }
    public ushort SPDAddress { get; }
    public ushort? ThermalSensorAddress { get; }
    public ushort? SPDHubAddress { get; }
    public IReadOnlyList<MemoryPMICLocation> PMICLocations { get; }
    public bool? HasThermalSensor { get; }
    public bool? ThermalSensorEnabled { get; }

    public MemoryModuleLocation WithThermalSensorProbe(
        MemoryVolatileData? probeData)
    {
        // For example, null probe data gives false and false and drops the thermal address; a
        // sensor that is present with ThermalSensorEnabled null counts as enabled.
        var hasThermalSensor = probeData?.HasThermalSensor == true;
        var thermalSensorEnabled = hasThermalSensor &&
                                   (probeData?.ThermalSensorEnabled ?? true);

        return new MemoryModuleLocation(
            SMBusControllerIndex,
            SlotIndex,
            SPDAddress,
            hasThermalSensor ? ThermalSensorAddress : null,
            SPDHubAddress,
            PMICLocations,
            hasThermalSensor,
            thermalSensorEnabled)
        {
            SlotName = SlotName,
            AccessPath = AccessPath
        };
    }

    /// <summary>
    /// Replaces the whole PMIC list, which the constructor copies again, and keeps both thermal
    /// flags.
    /// </summary>
    public MemoryModuleLocation WithPMICProbe(
        IReadOnlyList<MemoryPMICLocation> PMICLocations)
        => new(
            SMBusControllerIndex,
            SlotIndex,
            SPDAddress,
            ThermalSensorAddress,
            SPDHubAddress,
            PMICLocations,
            HasThermalSensor,
            ThermalSensorEnabled)
        {
            SlotName = SlotName,
            AccessPath = AccessPath
        };
}
