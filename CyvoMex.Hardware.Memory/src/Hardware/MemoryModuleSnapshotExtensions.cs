/*
 * Gives each memory module's information rows their ID prefix and picks where its thermal-sensor
 * support comes from.
 */
using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Hardware;

internal static class MemoryModuleSnapshotExtensions
{
    public static string IDPrefix(
        this MemoryModuleSnapshot snapshot)
    {
        return MemoryHardware.CreateHardwareID(snapshot.Location);
    }

    public static bool? GetThermalCapability(
        this MemoryModuleSnapshot snapshot)
    {
        // With no access path only the stored static data is known; otherwise the volatile reading
        // decides.
        return snapshot.Location.AccessPath is null
            ? snapshot.StaticData.HasThermalSensor
            : snapshot.VolatileData.HasThermalSensor;
    }
}
