/*
 * Reads a memory module's SPD bytes over SMBus into one array, either through a single block read
 * when the access object supports IMemorySPDBlockAccess, or as a series of chunk reads through
 * SMBusReadHelper. Every path takes its retry count, per-transfer size and delay from the reader's
 * options. When a performance collector is supplied, each block read or chunk read runs inside a
 * named measurement built from the controller, slot, offset and length. Any failed or short read
 * fails the whole dump rather than returning a partial array.
 */
using CyvoMex.Core.Numerics;
using CyvoMex.Hardware.Abstractions;
using CyvoMex.Hardware.Abstractions.Logging;
using CyvoMex.Hardware.Memory.Access;
using CyvoMex.Hardware.Memory.Enums;
using CyvoMex.Hardware.Memory.Models;
using CyvoMex.Hardware.Memory.Provider;

namespace CyvoMex.Hardware.Memory.Reading;
internal sealed class SPDDumpReader
{
    /// <summary>
    /// Builds a reader that takes no performance measurements.
    /// </summary>
    public SPDDumpReader(IMemorySMBusAccess access, MemoryReaderOptions options)
        : this(access, options, performanceMeasurements: null)
    {
    }

    /// <summary>
    /// Keeps its own Clone of the options, or of defaults when options is null, and throws only
    /// when access is null.
    /// </summary>
    public SPDDumpReader(
        IMemorySMBusAccess access,
        MemoryReaderOptions options,
        HardwarePerformanceMeasurementCollector? performanceMeasurements
    )
    {
        _access = access ?? throw new ArgumentNullException(nameof(access));
        _options = (options ?? new MemoryReaderOptions()).Clone();
        _performanceMeasurements = performanceMeasurements;
    }

    /// <summary>
    /// Gives an empty array, never null, when the dump fails, so callers test Length instead of
    /// catching an exception.
    /// </summary>
    public byte[] DumpSPD(MemoryModuleLocation location, int length)
    {
        if (TryDumpSPD(location, length, out var spd))
        {
            return spd;
        }

        HardwareAssemblyLog<MemoryHardwareProvider>.Debug(
            $"The complete SPD dump could not be read from SMBus controller {location.SMBusControllerIndex}, " +
            $"address 0x{location.SPDAddress:X2}."
        );

        return [];
    }

    /// <summary>
    /// Throws for a null location or a length of zero or less. On any failure SPD is set to an
    /// empty array and false is returned.
    /// </summary>
    public bool TryDumpSPD(MemoryModuleLocation location, int length, out byte[] SPD)
    {
        ArgumentNullException.ThrowIfNull(location);

        if (length <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(length));
        }

        SPD = new byte[length];

        // The block path replaces the array allocated above with the block reader's own result.
        if (_access is IMemorySPDBlockAccess blockAccess)
        {
            return TryReadBlock(blockAccess, location, length, out SPD);
        }

        var offset = 0;
        // Each chunk is 1 to 32 bytes whatever the option says. For example, a length of 256 with
        // a 32-byte limit gives eight reads at offsets 0, 32, ... 224, and the last chunk is cut
        // to what remains.
        var readLength = MathEx.Clamp(_options.MaximumSMBusReadLength, 1, 32);

        while (offset < SPD.Length)
        {
            var chunkLength = (ushort)Math.Min(readLength, SPD.Length - offset);

            if (!TryReadChunk(
                    location,
                    (ushort)offset,
                    chunkLength,
                    out var chunk
               ))
            {
                SPD = [];
                return false;
            }

            // A short chunk fails the whole dump, so the Math.Min below never limits the copy.
            if (chunk.Length < chunkLength)
            {
                SPD = [];
                return false;
            }

            Array.Copy(chunk, 0, SPD, offset, Math.Min(chunkLength, chunk.Length));
            offset += chunkLength;
        }

        return true;
    }

    /// <summary>
    /// Returns false without reading when length exceeds ushort.MaxValue, because the block call
    /// takes the length as a ushort. On success the returned array is the block reader's data,
    /// which may be longer than length.
    /// </summary>
    private bool TryReadBlock(
        IMemorySPDBlockAccess blockAccess,
        MemoryModuleLocation location,
        int length,
        out byte[] SPD
    )
    {
        if (length > ushort.MaxValue)
        {
            SPD = [];
            return false;
        }

        byte[] data = [];
        // At least one attempt is made even when SPDDataRetries is zero or negative.
        var attempts = Math.Max(1, _options.SPDDataRetries);
        var success = false;

        // A local function that writes to the captured success and data, so the same loop can run
        // with or without the measurement wrapper.
        void ReadBlock()
        {
            for (var attempt = 0; attempt < attempts; attempt++)
            {
                success = blockAccess.TryReadSPDBlock(
                    location.SMBusControllerIndex,
                    location.SPDAddress,
                    offset: 0,
                    (ushort)length,
                    MemorySMBusTransferFlags.None,
                    (ushort)MathEx.Clamp(_options.MaximumSMBusReadLength, 1, 32),
                    _options.IOReadDelayMilliseconds,
                    out data,
                    out _
                );

                if (success)
                {
                    break;
                }

                // The delay also follows the last failed attempt before the loop ends.
                ApplyReadDelay();
            }
        }

        if (_performanceMeasurements is null)
        {
            ReadBlock();
        }
        else
        {
            // One measurement covers the whole retry loop, not each attempt.
            _performanceMeasurements.Measure(
                $"Controller {location.SMBusControllerIndex} Slot {location.SlotIndex} " +
                    $"SPD Block Read Length {length}",
                () => ReadBlock()
            );
        }

        // A successful call that returns too few bytes counts as a failure.
        if (!success || data.Length < length)
        {
            SPD = [];
            return false;
        }

        SPD = data;
        return true;
    }

    private void ApplyReadDelay()
    {
        if (_options.IOReadDelayMilliseconds > 0)
        {
            Thread.Sleep(_options.IOReadDelayMilliseconds);
        }
    }

    private static string CreateChunkMeasurementName(
        MemoryModuleLocation location,
        ushort offset,
        ushort length
    )
    {
        return
            $"Controller {location.SMBusControllerIndex} Slot {location.SlotIndex} " +
            $"SPD Read Offset {offset} Length {length}";
    }

    private bool TryReadChunk(
        MemoryModuleLocation location,
        ushort offset,
        ushort length,
        out byte[] chunk
    )
    {
        // Without a collector the helper writes straight into chunk. With one, the lambda writes
        // into the captured data, which is then copied to chunk.
        if (_performanceMeasurements is null)
        {
            return SMBusReadHelper.TryRead(
                _access,
                _options,
                location.SMBusControllerIndex,
                location.SPDAddress,
                offset,
                length,
                MemorySMBusAccessKind.BlockRead,
                MemorySMBusTransferFlags.None,
                _options.SPDDataRetries,
                out chunk
            );
        }

        byte[] data = [];
        var success = _performanceMeasurements.Measure(
            CreateChunkMeasurementName(location, offset, length),
            () => SMBusReadHelper.TryRead(
                _access,
                _options,
                location.SMBusControllerIndex,
                location.SPDAddress,
                offset,
                length,
                MemorySMBusAccessKind.BlockRead,
                MemorySMBusTransferFlags.None,
                _options.SPDDataRetries,
                out data
            )
        );

        chunk = data;
        return success;
    }

    /// <summary>
    /// The SMBus access object. When it also implements IMemorySPDBlockAccess, TryDumpSPD uses the
    /// block path.
    /// </summary>
    private readonly IMemorySMBusAccess _access;
    private readonly MemoryReaderOptions _options;
    /// <summary>
    /// Null turns off all timing.
    /// </summary>
    private readonly HardwarePerformanceMeasurementCollector? _performanceMeasurements;
}
