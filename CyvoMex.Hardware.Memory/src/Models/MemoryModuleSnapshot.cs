/*
 * Bundles a module's location, memory type, decoded static data, live volatile data and a raw SPD
 * dump. After construction only the volatile data changes, and it changes through a merge.
 */
using System;

namespace CyvoMex.Hardware.Memory.Models;

public sealed class MemoryModuleSnapshot
{
    /// <summary>
    /// Cloned on the way in and on the way out, so no caller ever holds the internal array.
    /// </summary>
    private readonly byte[] _SPDDump;

    public MemoryModuleSnapshot(
        MemoryModuleLocation location,
        Enums.MemoryType memoryType,
        MemoryStaticData staticData,
        MemoryVolatileData volatileData,
        byte[]? SPDDump)
    {
        Location = location ?? throw new ArgumentNullException(nameof(location));
        MemoryType = memoryType;
        StaticData = staticData ?? throw new ArgumentNullException(nameof(staticData));
        // Null volatile data is replaced by an empty instance, so VolatileData is never null.
        VolatileData = volatileData ?? new MemoryVolatileData();
        _SPDDump = SPDDump is not null
            ? (byte[])SPDDump.Clone()
            : Array.Empty<byte>();
    }

    public MemoryModuleLocation Location { get; }
    public Enums.MemoryType MemoryType { get; }
    public MemoryStaticData StaticData { get; }
    public MemoryVolatileData VolatileData { get; private set; }

    public byte[] DumpSPD()
        => (byte[])_SPDDump.Clone();

    /// <summary>
    /// The current data acts as the probe side, so sensor flags, limits and status persist when the
    /// new reading leaves them out.
    /// </summary>
    public void UpdateVolatileData(MemoryVolatileData volatileData)
    {
        VolatileData = MemoryVolatileDataMerger.MergeProbeAndRefresh(
            VolatileData,
            volatileData);
    }
}
