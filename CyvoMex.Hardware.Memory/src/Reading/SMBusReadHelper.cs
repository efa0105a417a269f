/*
 * Wraps reads through IMemorySMBusAccess with retries and the configured I/O delay. The short
 * TryRead overload discards the error and never retries a missing device, and
 * TryReadUInt16LittleEndian builds on it for two-byte values.
 */
using CyvoMex.Core.Extensions;
using CyvoMex.Hardware.Memory.Access;
using CyvoMex.Hardware.Memory.Enums;
using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Reading;

internal static class SMBusReadHelper
{
    public static bool TryRead(
        IMemorySMBusAccess access,
        MemoryReaderOptions options,
        uint controllerIndex,
        ushort address,
        ushort command,
        ushort length,
        MemorySMBusAccessKind accessKind,
        MemorySMBusTransferFlags flags,
        int retries,
        out byte[] data)
    {
        return TryRead(access, options, controllerIndex, address, command, length, accessKind, flags, retries, false, out data, out MemoryAccessError _);
    }

    public static bool TryRead(
        IMemorySMBusAccess access,
        MemoryReaderOptions options,
        uint controllerIndex,
        ushort address,
        ushort command,
        ushort length,
        MemorySMBusAccessKind accessKind,
        MemorySMBusTransferFlags flags,
        int retries,
        bool retryMissingDevice,
        out byte[] data,
        out MemoryAccessError error)
    {
        // Makes at least one attempt even when retries is 0 or less.
        int attempts = Math.Max(1, retries);
        error = MemoryAccessError.None;

        for (int attempt = 0; attempt < attempts; attempt++)
        {
            if (TryReadOnce(
                    access,
                    controllerIndex,
                    address,
                    command,
                    length,
                    accessKind,
                    flags,
                    out data,
                    out MemoryAccessError currentError))
            {
                // Success clears any error left by earlier attempts and still applies the delay
                // before returning, so reads that follow each other are spaced apart.
                error = MemoryAccessError.None;
                ApplyDelay(options);
                return true;
            }

            error = currentError;

            // A missing device normally ends the loop without the delay; pass retryMissingDevice
            // as true to keep trying.
            if (!retryMissingDevice && error.IsDeviceMissing())
            {
                break;
            }

            ApplyDelay(options);
        }

        // On failure callers always get an empty array, whatever the last attempt wrote, and error
        // holds that attempt's error.
        data = Array.Empty<byte>();
        return false;
    }

    public static bool TryReadUInt16LittleEndian(
        IMemorySMBusAccess access,
        MemoryReaderOptions options,
        uint controllerIndex,
        ushort address,
        ushort command,
        MemorySMBusAccessKind accessKind,
        MemorySMBusTransferFlags flags,
        int retries,
        out ushort value)
    {
        // Value stays 0 on any failure, including a read that succeeded but returned fewer than
        // two bytes.
        value = 0;

        if (!TryRead(
                access,
                options,
                controllerIndex,
                address,
                command,
                2,
                accessKind,
                flags,
                retries,
                out byte[] data) || data.Length < 2)
        {
            return false;
        }

        // Low byte first: the bytes 0x34, 0x12 give 0x1234.
        value = data.ToUInt16LittleEndian(0);
        return true;
    }

    private static bool TryReadOnce(
        IMemorySMBusAccess access,
        uint controllerIndex,
        ushort address,
        ushort command,
        ushort length,
        MemorySMBusAccessKind accessKind,
        MemorySMBusTransferFlags flags,
        out byte[] data,
        out MemoryAccessError error)
    {
        return access.TryReadSMBus(controllerIndex, address, command, length, accessKind, flags, out data, out error);
    }
    private static void ApplyDelay(MemoryReaderOptions options)
    {
        // Null options mean no delay.
        int delay = options?.IOReadDelayMilliseconds ?? 0;

        if (delay > 0)
        {
            System.Threading.Thread.Sleep(delay);
        }
    }
}
