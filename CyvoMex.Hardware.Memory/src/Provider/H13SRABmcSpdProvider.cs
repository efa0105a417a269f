/*
 * Finds up to four DDR5 modules on one fixed board layout by reading SPD pages through the board
 * management controller, then wraps each module in MemoryHardware together with a shared thermal
 * reader. Each slot's 1024-byte image is read twice, and both reads must match and pass the DDR5
 * base-section check before it is decoded. Modules are cached per slot, so later discovery calls
 * reuse a module whose SPD is already known and reread only the empty or failed slots. Once a page
 * read fails in a way that rules out further transport use, the remaining slots are skipped for
 * that pass, and every step is written to one trace logged at the end.
 */
using System.Globalization;
using System.Text;
using CyvoMex.Core.Logging;
using CyvoMex.Core.Platform;
using CyvoMex.Core.Utilities;
using CyvoMex.Driver.Devices;
using CyvoMex.Driver.Models;
using CyvoMex.Hardware.Abstractions.Interfaces;
using CyvoMex.Hardware.Abstractions.Logging;
using CyvoMex.Hardware.Memory.Decoding;
using CyvoMex.Hardware.Memory.Hardware;
using CyvoMex.Hardware.Memory.Models;
using CyvoMex.Hardware.Memory.Reading;
using CyvoMex.Hardware.Memory.Reporting;

namespace CyvoMex.Hardware.Memory.Provider;

public sealed class H13SRABmcSpdProvider : IHardwareProvider
{
    /// <summary>
    /// Interface index passed to every page read.
    /// </summary>
    private const uint InterfaceIndex = 0;
    /// <summary>
    /// Eight pages of this size make the 1024-byte image that TryReadImage fills.
    /// </summary>
    private const int PageLength = 128;
    private const int InvalidFunctionError = 1;
    private const int InvalidHandleError = 6;
    private const int SemaphoreTimeoutError = 121;
    private const int BusyError = 170;
    private const int IODeviceError = 1117;
    private const int LinuxTryAgainError = 11;
    private const int LinuxNoDataError = 61;
    private const int LinuxBadMessageError = 74;
    /// <summary>
    /// The array index is the slot number sent to the controller, and its length sets how many
    /// slots are scanned.
    /// </summary>
    private static readonly string[] s_slotNames = ["DIMMA1", "DIMMC1", "DIMME1", "DIMMG1"];

    public H13SRABmcSpdProvider(DriverDevice device)
        : this(device, options: null)
    {
    }

    public H13SRABmcSpdProvider(DriverDevice device, MemoryHardwareProviderOptions? options)
    {
        _device = device ?? throw new ArgumentNullException(nameof(device));
        _options = (options ?? new MemoryHardwareProviderOptions()).Clone();
        // One thermal reader is shared by every module this provider creates.
        _thermalReader = new H13SRABmcSpdThermalReader(_device, _options.ReaderOptions);
        if (!string.IsNullOrWhiteSpace(_options.LogFilePath))
        {
            HardwareAssemblyLog<H13SRABmcSpdProvider>.ConfigureFilePath(_options.LogFilePath);
        }
    }

    public IReadOnlyList<IHardware> DiscoverHardware()
    {
        // Returns no hardware when modules are turned off in the options or on platforms other
        // than Windows and Linux.
        if (!_options.IncludeMemoryModules ||
            (!CyvoMex.Core.Platform.OperatingSystem.IsWindows() && !CyvoMex.Core.Platform.OperatingSystem.IsLinux()))
        {
            return [];
        }

        // The slot cache doubles as the lock object, so concurrent discovery calls run one at a
        // time.
        lock (_modulesBySlot)
        {
            return ReadModules();
        }
    }

    private IReadOnlyList<IHardware> ReadModules()
    {
        var hardware = new List<IHardware>();
        var capture = new StringBuilder();
        var logger = HardwareAssemblyLog<H13SRABmcSpdProvider>.Logger;
        // Full module reports are added to the trace only at Debug level, since they are large.
        var capturePartialReport = logger?.IsEnabled == true && logger.LogLevel == LogLevel.Debug;
        var transportAvailable = true;

        capture.AppendLine("H13SRA-TF BMC SPD");

        for (byte slot = 0; slot < s_slotNames.Length; slot++)
        {
            capture.AppendLine(1, $"{s_slotNames[slot]} (BMC slot {slot.ToString(CultureInfo.InvariantCulture)})");
            _modulesBySlot.TryGetValue(slot, out var existing);
            // A cached module with SPD data is reused without rereading. After a transport
            // failure, any cached module is kept as it stands.
            if (existing is not null && (existing.Snapshot.StaticData.SPDLength > 0 || !transportAvailable))
            {
                hardware.Add(existing);
                capture.AppendLine(2, "Status: Existing DIMM");
                continue;
            }

            if (!transportAvailable)
            {
                capture.AppendLine(2, "Status: Skipped after IPMI transport failure");
                continue;
            }

            // The return value is whether the transport can still be used, not whether this slot
            // produced a module.
            transportAvailable = ReadSlot(capture, slot, out var snapshot);
            // A slot that produced no snapshot, or only a thermal-only one with no SPD, keeps its
            // cached module if there is one rather than replacing it.
            if (snapshot is null || (existing is not null && snapshot.StaticData.SPDLength == 0))
            {
                if (existing is not null)
                {
                    hardware.Add(existing);
                }

                continue;
            }

            var module = new MemoryHardware(
                snapshot,
                _thermalReader,
                _options.SensorLifecycleOptions);
            // The replaced module is marked not present before the new one takes its place in the
            // cache.
            existing?.MarkNotPresent();
            _modulesBySlot[slot] = module;
            hardware.Add(module);
            if (capturePartialReport)
            {
                capture.AppendLine(module.GetReport());
            }
        }

        HardwareAssemblyLog<H13SRABmcSpdProvider>.Trace(capture.ToString());
        return hardware.AsReadOnly();
    }

    private bool ReadSlot(
        StringBuilder trace,
        byte slot,
        out MemoryModuleSnapshot? snapshot
    )
    {
        // Snapshot stays null when the SPD reads failed, or when no SPD was decoded and the
        // thermal probe finds no sensor.
        snapshot = null;
        if (!ReadSPD(trace, slot, out var spd, out var data))
        {
            return false;
        }

        // The thermal hub is probed even when SPD decoding failed, so a module can still be
        // reported for its temperature alone.
        var volatileData = _thermalReader.Probe(slot);
        if (data is null)
        {
            if (!volatileData.HasThermalSensor.GetValueOrDefault())
            {
                return true;
            }

            // With a thermal hub but no decoded SPD, a minimal DDR5 record is made with an empty
            // SPD array, which ReadModules treats as a placeholder.
            data = new MemoryStaticData
            {
                MemoryType = Enums.MemoryType.DDR5,
                SPDMemoryTypeCode = 0x12,
            };
            spd = [];
            trace.AppendLine(2, "Thermal hub available. SPD information unavailable");
        }
        else if (!volatileData.HasThermalSensor.HasValue)
        {
            trace.AppendLine(2, "Thermal hub capability unreadable");
        }

        // An unreadable capability counts as no sensor.
        data.HasThermalSensor = volatileData.HasThermalSensor.GetValueOrDefault();

        // Slots 0 and 1 are on bus 16 and slots 2 and 3 on bus 17, and even slots use address 0x50
        // while odd slots use 0x52. For example, slot 3 (DIMMG1) maps to bus 17 at 0x52.
        var location = new MemoryModuleLocation(
            slot,
            s_slotNames[slot],
            slot < 2 ? "BMC I2C bus 16" : "BMC I2C bus 17",
            (ushort)((slot & 1) == 0 ? 0x50 : 0x52),
            volatileData
        );

        snapshot = new MemoryModuleSnapshot(
            location,
            Enums.MemoryType.DDR5,
            data,
            volatileData,
            spd
        );
        return true;
    }

    /// <summary>
    /// Data is null unless decoding succeeded. The return value only reports whether the transport
    /// is still usable, so every validation failure returns true.
    /// </summary>
    private bool ReadSPD(
        StringBuilder trace,
        byte slot,
        out byte[] SPD,
        out MemoryStaticData? data
    )
    {
        data = null;
        // The second pass runs only when the first succeeds, so error and transportAvailable come
        // from whichever pass failed.
        if (!TryReadImage(slot, 1, out SPD, out var error, out var transportAvailable) ||
            !TryReadImage(slot, 2, out var second, out error, out transportAvailable))
        {
            trace.AppendLine(2, $"Status: {error}");
            return transportAvailable;
        }

        // Reads that differ are rejected, so a single read that was disturbed is never decoded.
        if (!SPD.SequenceEqual(second))
        {
            trace.AppendLine(2, "Status: Complete reads differed");
            return true;
        }

        if (!DDR5SPDDecoder.IsBaseSectionPlausible(SPD))
        {
            AppendInvalidBaseSection(trace, SPD);
            return true;
        }

        var length = DDR5SPDDecoder.DecodeSPDLength(SPD);
        trace.AppendLine(
            2,
            $"DeclaredSPDLength: {length.ToString(CultureInfo.InvariantCulture)}"
        );
        // The declared length can exceed the 1024 captured bytes. The image is then dumped to the
        // trace instead of being decoded.
        if (length > SPD.Length)
        {
            trace.AppendLine(
                2,
                "Status: The declared SPD length exceeds the eight captured pages"
            );
            MemoryHardwareReportBuilder.AppendSPDDump(trace, SPD, 2);
            return true;
        }

        try
        {
            data = DDR5SPDDecoder.Decode(SPD);
        }
        catch (Exception exception)
        {
            trace.AppendLine(2, $"DecodeError: {exception.GetType().Name}: {exception.Message}");
            MemoryHardwareReportBuilder.AppendSPDDump(trace, SPD, 2);
            return true;
        }

        trace.AppendLine(2, "Status: Two matching 1024-byte DDR5 reads, base CRC valid");
        return true;
    }

    /// <summary>
    /// Logs the type byte at offset 2, the stored CRC word at offset 510 and a CRC computed over
    /// bytes 0 to 509, so a failed base-section check can be diagnosed from the trace.
    /// </summary>
    private static void AppendInvalidBaseSection(StringBuilder builder, byte[] SPD)
    {
        var type = SPD[2].ToString("X2", CultureInfo.InvariantCulture);
        var stored = SPDDecoderUtilities.ReadUInt16LittleEndian(SPD, 510).ToString("X4", CultureInfo.InvariantCulture);
        var calculated = SPDDecoderUtilities.CalculateCRC16(SPD, 0, 510).ToString("X4", CultureInfo.InvariantCulture);
        builder.AppendLine(2, "Status: DDR5 type or base section CRC failed validation");
        builder.AppendLine(2, $"SPDMemoryTypeCode: 0x{type}, BaseCRCStored: 0x{stored}, BaseCRCCalculated: 0x{calculated}");
    }

    /// <summary>
    /// Reads eight pages in order and stops at the first problem. A nonzero completion code or a
    /// wrong page length fails the image but leaves transportAvailable true, while an exception
    /// marks the transport unusable.
    /// </summary>
    private bool TryReadImage(
        byte slot,
        int pass,
        out byte[] SPD,
        out string? error,
        out bool transportAvailable
    )
    {
        SPD = new byte[8 * PageLength];
        error = null;
        transportAvailable = true;
        for (byte page = 0; page < SPD.Length / PageLength; page++)
        {
            var phase = $"Pass {pass.ToString(CultureInfo.InvariantCulture)}, page {page.ToString(CultureInfo.InvariantCulture)}";
            try
            {
                if (!_device.TryReadH13SRASpdPage(InterfaceIndex, slot, page, out var completionCode, out var data, out var failure))
                {
                    // Whether later slots are still tried depends on the kind of driver failure.
                    transportAvailable = CanContinueAfterPageFailure(failure);
                    error = $"{phase}: {failure?.ToString() ?? "No IPMI response"}";
                    return false;
                }

                if (completionCode != 0)
                {
                    error = $"{phase}: BMC completion code 0x{completionCode:X2}";
                    return false;
                }

                if (data.Length != PageLength)
                {
                    error = $"{phase}: Invalid length {data.Length.ToString(CultureInfo.InvariantCulture)} bytes";
                    return false;
                }

                Array.Copy(data, 0, SPD, page * PageLength, PageLength);
            }
            catch (Exception exception)
            {
                transportAvailable = false;
                error = $"{phase}: {exception.GetType().Name}: {exception.Message}";
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// With no failure detail it always returns false. On Linux it continues only for an invalid
    /// response or the three listed error codes. On other platforms it continues for every native
    /// code except those in the list.
    /// </summary>
    private static bool CanContinueAfterPageFailure(DriverIoctlFailure? failure)
    {
        if (!failure.HasValue)
        {
            return false;
        }

        if (CyvoMex.Core.Platform.OperatingSystem.IsLinux())
        {
            return failure.Value.IsInvalidResponse ||
                failure.Value.NativeErrorCode is (
                    LinuxTryAgainError or
                    LinuxNoDataError or
                    LinuxBadMessageError
                );
        }

        return failure.Value.NativeErrorCode is not (
            InvalidFunctionError or
            5 or
            InvalidHandleError or
            32 or
            SemaphoreTimeoutError or
            BusyError or
            433 or
            IODeviceError or
            1168 or
            1460
        );
    }

    private readonly DriverDevice _device;
    private readonly MemoryHardwareProviderOptions _options;
    private readonly H13SRABmcSpdThermalReader _thermalReader;
    /// <summary>
    /// Cache of modules by slot number, kept between discovery calls. It is also the lock that
    /// serializes DiscoverHardware.
    /// </summary>
    private readonly Dictionary<byte, MemoryHardware> _modulesBySlot = [];
}
