/*
 * Exposes the DDR4 module reader publicly as a thin wrapper. It fixes the memory type to DDR4 and
 * forwards every call to the shared DDR3/DDR4 reader, which then uses 512-byte SPD dumps and DDR4
 * status-bit handling.
 */
namespace CyvoMex.Hardware.Memory.Reading;

using CyvoMex.Hardware.Abstractions;
using CyvoMex.Hardware.Memory.Access;
using CyvoMex.Hardware.Memory.Enums;
using CyvoMex.Hardware.Memory.Models;

public sealed class DDR4MemoryModuleReader
{
    private readonly DDR34MemoryModuleReader _reader;

    public DDR4MemoryModuleReader(IMemorySMBusAccess access)
        : this(access, new MemoryReaderOptions())
    {
    }

    public DDR4MemoryModuleReader(IMemorySMBusAccess access, MemoryReaderOptions? options)
        : this(access, options, null)
    {
    }

    /// <summary>
    /// Both public constructors end here with no performance collector; only code inside the
    /// assembly can pass one to time the read steps.
    /// </summary>
    internal DDR4MemoryModuleReader(IMemorySMBusAccess access, MemoryReaderOptions? options, HardwarePerformanceMeasurementCollector? performanceMeasurements)
    {
        _reader = new DDR34MemoryModuleReader(access, options, performanceMeasurements, MemoryType.DDR4);
    }

    public byte[] DumpSPD(MemoryModuleLocation location)
    {
        return _reader.DumpSPD(location);
    }

    public MemoryModuleSnapshot? ReadModule(MemoryModuleLocation location)
    {
        return _reader.ReadModule(location);
    }

    public MemoryVolatileData ProbeThermalSensor(MemoryModuleLocation location)
    {
        return _reader.ProbeThermalSensor(location);
    }

    public MemoryVolatileData ReadVolatileData(MemoryModuleLocation location)
    {
        return _reader.ReadVolatileData(location);
    }
}
