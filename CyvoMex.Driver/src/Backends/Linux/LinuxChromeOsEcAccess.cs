/*
 * Reads embedded-controller data on Linux by sending fixed-layout byte packets through ioctl, on a
 * descriptor opened for each call. TryReadSensorMemoryMap first asks for 32 bytes of the memory
 * map directly; if that ioctl returns anything else, it sends the read-memory-map command instead.
 * TryReadTemperatureSensorName sends the temperature-info command for one sensor index. Both use
 * TryExecuteCommand for commands, always close the descriptor, and record the latest failure in an
 * AsyncLocal for the current async flow.
 */
using System.Buffers.Binary;
using System.Runtime.InteropServices;
using CyvoMex.Core.Extensions;
using CyvoMex.Driver.Interop;
using CyvoMex.Driver.Logging;
using CyvoMex.Driver.Models;
using System.Threading;

namespace CyvoMex.Driver.Backends.Linux;

/// <summary>
/// Reads safe sensor-discovery data through the Chrome OS EC character device.
/// </summary>
internal sealed class LinuxChromeOsEcAccess
{
    private const uint IoctlType = 0xEC;
    private const uint IoctlReadWrite = 3;
    private const int CommandHeaderLength = 20;
    private const int MemoryMapHeaderLength = 8;
    private const int MaximumMemoryMapLength = 0xFF;
    /// <summary>
    /// An 8-byte header plus up to 255 data bytes plus one, 264 bytes in all; this size is also
    /// encoded in the ioctl number.
    /// </summary>
    private const int MemoryMapPacketLength =
        MemoryMapHeaderLength + MaximumMemoryMapLength + 1;
    private const uint ReadMemoryMapCommand = 0x0007;
    private const uint TemperatureInfoCommand = 0x0070;
    private const int TemperatureInfoResponseLength = 33;

    /// <summary>
    /// CreateIoctl(0x00, 20) gives 0xC014EC00, and CreateIoctl(0x01, 264) gives 0xC108EC01.
    /// </summary>
    private static readonly nuint s_commandIoctl =
        CreateIoctl(0x00, CommandHeaderLength);
    private static readonly nuint s_readMemoryMapIoctl =
        CreateIoctl(0x01, MemoryMapPacketLength);
    private readonly ILinuxChromeOsEcSystemCalls _systemCalls;
    private readonly AsyncLocal<DriverIoctlFailure?> _lastIoctlFailure = new();

    public static LinuxChromeOsEcAccess Shared { get; } =
        new(new LibCLinuxChromeOsEcSystemCalls());

    internal LinuxChromeOsEcAccess(ILinuxChromeOsEcSystemCalls systemCalls) =>
        _systemCalls = systemCalls ??
                       throw new ArgumentNullException(nameof(systemCalls));

    internal DriverIoctlFailure? LastIoctlFailure => _lastIoctlFailure.Value;

    public bool TryReadSensorMemoryMap(
        out byte[] data,
        out DriverIoctlFailure? failure)
    {
        data = [];
        failure = null;
        _lastIoctlFailure.Value = null;
        var descriptor = _systemCalls.Open();
        // A failed open returns false with no failure record and nothing logged.
        if (descriptor < 0)
        {
            return false;
        }

        try
        {
            var packet = new byte[MemoryMapPacketLength];
            // Offset 4 holds the requested byte count, 32; the other header bytes stay zero.
            WriteUInt32(packet, 4, ChromeOsEcConstants.SensorMemoryMapLength);

            var result = _systemCalls.Ioctl(
                descriptor,
                s_readMemoryMapIoctl,
                packet);
            // Success means exactly 32 bytes came back; the data start right after the 8-byte
            // header.
            if (result == ChromeOsEcConstants.SensorMemoryMapLength)
            {
                data = new byte[ChromeOsEcConstants.SensorMemoryMapLength];
                Buffer.BlockCopy(
                    packet,
                    MemoryMapHeaderLength,
                    data,
                    0,
                    data.Length);
                return true;
            }

            // The direct read is logged as a failure before the fallback runs. The fallback then
            // overwrites both failure and the AsyncLocal record, so a fallback that works leaves
            // no failure behind.
            failure = LogFailedIoctl(
                s_readMemoryMapIoctl,
                packet.Length,
                ChromeOsEcConstants.SensorMemoryMapLength,
                result);

            // Sends two parameter bytes, 0 and 32, to the command; 32 matches the expected
            // response length.
            Span<byte> legacyParameters =
            [
                0,
                ChromeOsEcConstants.SensorMemoryMapLength
            ];
            return TryExecuteCommand(
                descriptor,
                ReadMemoryMapCommand,
                legacyParameters,
                ChromeOsEcConstants.SensorMemoryMapLength,
                out data,
                out failure);
        }
        finally
        {
            _systemCalls.Close(descriptor);
        }
    }

    public bool TryReadTemperatureSensorName(
        uint index,
        out byte[] data,
        out DriverIoctlFailure? failure)
    {
        data = [];
        failure = null;
        _lastIoctlFailure.Value = null;
        // Indices 24 and above are refused before the device is opened, again with no failure
        // record.
        if (index >= ChromeOsEcConstants.TemperatureSensorCount)
        {
            return false;
        }

        var descriptor = _systemCalls.Open();
        if (descriptor < 0)
        {
            return false;
        }

        try
        {
            ReadOnlySpan<byte> parameters = [(byte)index];
            if (!TryExecuteCommand(
                    descriptor,
                    TemperatureInfoCommand,
                    parameters,
                    TemperatureInfoResponseLength,
                    out var response,
                    out failure))
            {
                return false;
            }

            // The command returns 33 bytes, and only the first 32 are kept.
            data = new byte[ChromeOsEcConstants.TemperatureSensorNameLength];
            Buffer.BlockCopy(response, 0, data, 0, data.Length);
            return true;
        }
        finally
        {
            _systemCalls.Close(descriptor);
        }
    }

    /// <summary>
    /// Packs direction into bits 30–31, packet size into bits 16–29, type 0xEC into bits 8–15 and
    /// the number into bits 0–7; a size of 20, for example, shifts to 0x00140000.
    /// </summary>
    private static nuint CreateIoctl(uint number, int size) =>
        new((IoctlReadWrite << 30) |
            ((uint)size << 16) |
            (IoctlType << 8) |
            number);

    private bool TryExecuteCommand(
        int descriptor,
        uint command,
        ReadOnlySpan<byte> parameters,
        int responseLength,
        out byte[] data,
        out DriverIoctlFailure? failure)
    {
        data = [];
        failure = null;
        // Sized for the larger of the parameters and the response, because the reply is read from
        // the same offset the parameters were written to. For the temperature command this is 20 +
        // max(1, 33) = 53 bytes.
        var packet = new byte[
            CommandHeaderLength + Math.Max(parameters.Length, responseLength)];
        // Header layout: command at offset 4, parameter length at 8, response length at 12, status
        // read back at 16, and payload from 20; all fields are little-endian.
        WriteUInt32(packet, 4, command);
        WriteUInt32(packet, 8, (uint)parameters.Length);
        WriteUInt32(packet, 12, (uint)responseLength);
        Buffer.BlockCopy(parameters.ToArray(), 0, packet, CommandHeaderLength, parameters.Length);

        var result = _systemCalls.Ioctl(
            descriptor,
            s_commandIoctl,
            packet);
        // A negative result and a short reply both fail here, before the status is read.
        if (result < responseLength)
        {
            failure = LogFailedIoctl(
                s_commandIoctl,
                packet.Length,
                responseLength,
                result);
            return false;
        }

        // The ioctl can succeed even when the relayed command fails.
        var status = ReadUInt32(packet, 16);
        if (status != 0)
        {
            // Recorded with error code 0, the flag true, and the controller status as the extra
            // field.
            failure = new DriverIoctlFailure(
                (uint)s_commandIoctl.ToUInt64(),
                0,
                (uint)packet.Length,
                (uint)responseLength,
                (uint)result,
                true,
                (int)status);
            _lastIoctlFailure.Value = failure;
            DriverLog.LogIoctlFailure(failure.Value);
            return false;
        }

        data = new byte[responseLength];
        Buffer.BlockCopy(packet, CommandHeaderLength, data, 0, responseLength);
        _lastIoctlFailure.Value = null;
        return true;
    }

    /// <summary>
    /// Little-endian: the bytes 01 00 00 00 read as 1.
    /// </summary>
    private static uint ReadUInt32(byte[] buffer, int offset) =>
        buffer[offset] |
        ((uint)buffer[offset + 1] << 8) |
        ((uint)buffer[offset + 2] << 16) |
        ((uint)buffer[offset + 3] << 24);

    internal void ResetIoctlFailure() => _lastIoctlFailure.Value = null;

    private DriverIoctlFailure LogFailedIoctl(
        nuint request,
        int packetLength,
        int expectedLength,
        int result)
    {
        // A negative result takes the last error kept by the marshaller and records 0 bytes. A
        // non-negative short result records error 0, the byte count and the flag true, marking a
        // reply that came back too short.
        var failure = new DriverIoctlFailure(
            (uint)request.ToUInt64(),
            result < 0 ? Marshal.GetLastWin32Error() : 0,
            (uint)packetLength,
            (uint)expectedLength,
            (uint)(result < 0 ? 0 : result),
            result >= 0);
        _lastIoctlFailure.Value = failure;
        DriverLog.LogIoctlFailure(failure);
        return failure;
    }

    /// <summary>
    /// Writes the low byte first, so 32 becomes 20 00 00 00 in hex.
    /// </summary>
    private static void WriteUInt32(byte[] buffer, int offset, uint value)
    {
        buffer[offset] = (byte)value;
        buffer[offset + 1] = (byte)(value >> 8);
        buffer[offset + 2] = (byte)(value >> 16);
        buffer[offset + 3] = (byte)(value >> 24);
    }

}
