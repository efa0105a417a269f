/*
 * Carries SMBus traffic for memory modules over the driver's SMBus IOCTLs. It lists controllers
 * and does receive-byte, read and write transfers on them. Each transfer fills a fixed-size
 * transfer packet, sends it to the device, and turns any native error code or driver failure into
 * a MemoryAccessError. Controller descriptors from the driver are mapped into memory-layer models,
 * including their type, name and enable state. Exclusive access is a separate global lease that no
 * method here takes on its own, so callers must hold it around a sequence of transfers.
 */
using System;

namespace CyvoMex.Hardware.Memory.Access;

using System.Collections.Generic;
using System.Linq;
using System.Text;
using CyvoMex.Driver.Devices;
using CyvoMex.Driver.Interop;
using CyvoMex.Driver.Interop.Enums;
using CyvoMex.Driver.Interop.Structures;
using CyvoMex.Driver.Models;
using CyvoMex.Driver.Synchronization;
using CyvoMex.Hardware.Memory.Enums;
using CyvoMex.Hardware.Memory.Models;
using DriverMemorySMBusController = CyvoMex.Hardware.Memory.Models.MemorySMBusController;
using DriverSMBusIdentificationResult = CyvoMex.Driver.Interop.Structures.SMBusIdentificationResult;

/// <summary>
/// Provides SMBus transport access backed by CyvoMex driver SMBus IOCTLs.
/// </summary>
public sealed class DriverMemorySMBusTransport
    : IMemorySMBusTransport, IMemorySMBusReceiveByteTransport
{
    /// <summary>
    /// The only state; every transfer and enumeration goes through this device.
    /// </summary>
    private readonly DriverDevice _device;

    /// <summary>
    /// Initializes a driver-backed SMBus transport.
    /// </summary>
    /// <param name="device">Opened driver device that provides SMBus IOCTLs.</param>
    public DriverMemorySMBusTransport(DriverDevice device)
    {
        _device = device ?? throw new ArgumentNullException(nameof(device));
    }

    /// <summary>
    /// Disposable lease for the global SMBus hardware mutex.
    /// </summary>
    public IDisposable AcquireExclusiveAccess()
    {
        // The lease comes from a process-wide mutex helper rather than from this instance, so all
        // transports share the same lock.
        return DriverHardwareAccessMutexes.AcquireSMBusAccess();
    }

    /// <summary>
    /// Attempts to enumerate Intel/AMD SMBus controllers known to the driver.
    /// </summary>
    public bool TryGetSMBusControllers(out IReadOnlyList<DriverMemorySMBusController> controllers, out DriverIoctlFailure? failure)
    {
        // Set before the call so a failed enumeration still returns an empty, non-null list.
        controllers = Array.Empty<DriverMemorySMBusController>();

        if (!_device.TryGetSMBusIdentificationResults(out IReadOnlyList<DriverSMBusIdentificationResult> discoveredControllers, out failure))
        {
            return false;
        }

        // The mapped controllers are copied into an array, so the result doesn't depend on the
        // driver's list afterwards.
        controllers = discoveredControllers.Select(MapController).ToArray();
        return true;
    }

    /// <summary>
    /// Attempts to receive one byte from an SMBus device.
    /// </summary>
    public bool TryReceiveByte(
        uint controllerIndex,
        ushort address,
        out byte value,
        out MemoryAccessError error)
    {
        // A receive-byte transfer sends no command; Length 1 asks for exactly one byte.
        SMBusTransferPacket packet = new()
        {
            Index = controllerIndex,
            Address = address,
            Length = 1,
            AccessKind = SMBusTransferAccessKind.ReceiveByte
        };

        value = 0;

        if (!_device.TryReadSMBus(ref packet, out int nativeError, out DriverIoctlFailure? failure))
        {
            error = MapError(nativeError, failure);
            return false;
        }

        // The driver call can succeed yet report a different length; that counts as a transport
        // failure with native code 0, and value stays 0.
        if (packet.Length != 1)
        {
            error = new MemoryAccessError(MemoryAccessErrorKind.TransportFailure, 0);
            return false;
        }

        value = packet.Data[0];
        error = MemoryAccessError.None;
        return true;
    }

    /// <summary>
    /// Attempts to read data from an SMBus device.
    /// </summary>
    public bool TryRead(
        uint controllerIndex,
        ushort address,
        ushort command,
        ushort length,
        MemorySMBusTransferFlags flags,
        out byte[] data,
        out MemoryAccessError error)
    {
        // Both outputs start empty and None, so the success path only has to fill data.
        data = [];
        error = MemoryAccessError.None;

        SMBusTransferPacket packet = new()
        {
            Index = controllerIndex,
            Address = address,
            Command = command,
            Length = length,
            AccessKind = SMBusTransferAccessKind.Default,
            Flags = MapFlags(flags)
        };

        if (!_device.TryReadSMBus(ref packet, out var nativeError, out DriverIoctlFailure? failure))
        {
            error = MapError(nativeError, failure);
            return false;
        }

        // The result is sized from the length the driver writes back, not from the requested
        // length, so a shorter reply gives a shorter array.
        data = new byte[packet.Length];
        Array.Copy(packet.Data, 0, data, 0, data.Length);
        return true;
    }

    /// <summary>
    /// Attempts to write data to an SMBus device.
    /// </summary>
    public bool TryWrite(
        uint controllerIndex,
        ushort address,
        ushort command,
        byte[] data,
        MemorySMBusTransferAccessKind accessKind,
        MemorySMBusTransferFlags flags,
        out MemoryAccessError error)
    {
        error = MemoryAccessError.None;

        // Accepts 1 to 32 bytes, matching the MaximumTransferLength reported for each controller;
        // null, empty or 33+ byte data is rejected as InvalidRequest before the device is touched.
        if (data == null || data.Length == 0 || data.Length > InteropConstants.SMBUS_TRANSFER_MAX_LENGTH)
        {
            error = new MemoryAccessError(MemoryAccessErrorKind.InvalidRequest, 0);
            return false;
        }

        // Only ProcessCallRead is kept as its own access kind; every other requested kind is sent
        // as a plain Write.
        SMBusTransferPacket packet = new()
        {
            Index = controllerIndex,
            Address = address,
            Command = command,
            Length = (ushort)data.Length,
            AccessKind = accessKind == MemorySMBusTransferAccessKind.ProcessCallRead
                ? SMBusTransferAccessKind.ProcessCallRead
                : SMBusTransferAccessKind.Default,
            Flags = MapFlags(flags)
        };
        Array.Copy(data, 0, packet.Data, 0, data.Length);

        if (!_device.TryWriteSMBus(packet, out int nativeError, out DriverIoctlFailure? failure))
        {
            error = MapError(nativeError, failure);
            return false;
        }

        return true;
    }

    /// <summary>
    /// IsEnabled is forced true for the Skylake IMC type whatever the I/O-enable bit says; every
    /// controller reports a 32-byte maximum transfer.
    /// </summary>
    private static DriverMemorySMBusController MapController(DriverSMBusIdentificationResult controller)
    {
        return new DriverMemorySMBusController
        {
            Index = controller.DriverIndex,
            Type = MapControllerType(controller.Descriptor.Type),
            IsExperimental = controller.Descriptor.Type is SMBusType.I801_Experimental or SMBusType.Piix4_Experimental,
            Name = DecodeName(controller.Descriptor.Name),
            PCIAddress = controller.PCIAddress,
            VendorID = controller.Descriptor.VendorID,
            DeviceID = controller.Descriptor.DeviceID,
            IsEnabled = controller.Descriptor.Type == SMBusType.SkylakeIMC || controller.IsIOEnabled,
            HasSPDWriteProtection = controller.HasSPDWriteProtection,
            SMBusBaseAddress = controller.SMBusBaseAddress,
            MaximumTransferLength = InteropConstants.SMBUS_TRANSFER_MAX_LENGTH
        };
    }

    /// <summary>
    /// Numeric ranges are checked before the named cases. For example, type 998 falls in 11..998
    /// and maps to IntelI801, and 1998 falls in 1001..1998 and maps to AmdPiix4 (both are also
    /// flagged experimental above). Values of 10 or less, 999, 1000 and 1999 fall through to the
    /// switch.
    /// </summary>
    private static MemorySMBusControllerType MapControllerType(SMBusType type)
    {
        if (type is > SMBusType.I801_Start and < SMBusType.I801_End)
            return MemorySMBusControllerType.IntelI801;

        if (type is > SMBusType.Piix4_Start and < SMBusType.Piix4_End)
            return MemorySMBusControllerType.AmdPiix4;

        return type switch
        {
            SMBusType.SkylakeIMC => MemorySMBusControllerType.IntelSkylakeIMC,
            SMBusType.NuvotonNct679x => MemorySMBusControllerType.NuvotonNct679x,
            _ => MemorySMBusControllerType.Unknown
        };
    }

    /// <summary>
    /// Only a value exactly equal to WordSwap maps to the driver's WordSwap; any other value,
    /// combinations included, maps to None.
    /// </summary>
    private static SMBusTransferFlags MapFlags(MemorySMBusTransferFlags flags)
    {
        return flags == MemorySMBusTransferFlags.WordSwap
            ? SMBusTransferFlags.WordSwap
            : SMBusTransferFlags.None;
    }

    /// <summary>
    /// Reads the name as ASCII up to the first zero byte, or the whole array if there is none; for
    /// example, bytes A, B, 0, C give "AB". Null or empty input gives an empty string.
    /// </summary>
    private static string DecodeName(byte[] name)
    {
        if (name is null || name.Length == 0)
            return string.Empty;

        int terminator = Array.IndexOf(name, (byte)0);
        if (terminator < 0)
            terminator = name.Length;

        return Encoding.ASCII.GetString(name, 0, terminator);
    }

    /// <summary>
    /// None is returned only when there is neither a native error nor a driver failure. A driver
    /// failure with native code 0 therefore becomes TransportFailure, since 0 is not among the
    /// no-device codes.
    /// </summary>
    private static MemoryAccessError MapError(int nativeError, DriverIoctlFailure? driverFailure)
    {
        if (nativeError == 0 && driverFailure is null)
            return MemoryAccessError.None;

        // The codes for an address that no device answers depend on the operating system; any
        // other code is reported as a transport failure, and the native code and failure are kept
        // in the error.
        bool isDeviceMissing = CyvoMex.Core.Platform.OperatingSystem.IsLinux()
            ? nativeError is 19 or 6 or 121
            : nativeError == 433;

        MemoryAccessErrorKind kind = isDeviceMissing
            ? MemoryAccessErrorKind.DeviceMissing
            : MemoryAccessErrorKind.TransportFailure;

        return new MemoryAccessError(kind, nativeError, driverFailure);
    }
}
