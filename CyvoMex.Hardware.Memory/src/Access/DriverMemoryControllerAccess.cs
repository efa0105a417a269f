/*
 * Wraps one opened driver device so that memory-layer callers can run processor and
 * memory-controller requests and get back this layer's own models. Each method turns its arguments
 * into a driver packet or processor target, makes one device call, and copies the driver's output
 * into a memory-layer model. Every method follows the same pattern: on success it returns true
 * with the output filled. On failure it returns false with the output set to default or null and
 * the driver's failure passed back. No state is kept between calls except the device itself, so
 * the methods can be called in any order.
 */
using CyvoMex.Driver.Devices;
using CyvoMex.Driver.Interop.Enums;
using CyvoMex.Driver.Interop.Structures;
using CyvoMex.Driver.Models;
using CyvoMex.Hardware.Memory.Enums;
using CyvoMex.Hardware.Memory.Models;
using System;
using System.Linq;
using MemoryAmdPmtTable = CyvoMex.Hardware.Memory.Models.MemoryAmdPmtTable;
using DriverCPUCpuidPacket = CyvoMex.Driver.Interop.Structures.CPUCpuidPacket;

namespace CyvoMex.Hardware.Memory.Access;

/// <summary>
/// Provides a driver-backed transport for privileged processor controller transactions.
/// </summary>
public sealed class DriverMemoryControllerAccess : IMemoryControllerAccess
{
    /// <summary>
    /// The single device shared by every request; all methods forward to it and never replace it.
    /// </summary>
    private readonly DriverDevice _device;

    /// <summary>
    /// Initializes a driver-backed memory controller access component.
    /// </summary>
    /// <param name="device">Opened driver device that executes controller IOCTLs.</param>
    /// <exception cref="ArgumentNullException"><paramref name="device"/> is <see langword="null"/>.</exception>
    public DriverMemoryControllerAccess(DriverDevice device)
    {
        _device = device ?? throw new ArgumentNullException(nameof(device));
    }

    /// <summary>
    /// Attempts to request CPUID leaf data from a bound logical processor.
    /// </summary>
    /// <param name="target">Logical processor targeted by the request.</param>
    /// <param name="leaf">CPUID leaf.</param>
    /// <param name="subleaf">CPUID subleaf.</param>
    /// <param name="registers">Returns the CPUID register result when the request succeeds.</param>
    /// <param name="failure">Returns a normalized device-driver IOCTL failure when the request fails.</param>
    /// <returns><see langword="true"/> when the request succeeds; otherwise <see langword="false"/>.</returns>
    public bool TryExecuteCPUID(
        MemoryProcessorTarget target,
        uint leaf,
        uint subleaf,
        out MemoryCpuidRegisters registers,
        out DriverIoctlFailure? failure)
    {
        // The driver fills this packet through the out argument; only
        // its four register fields are read back.
        DriverCPUCpuidPacket driverRegisters;

        // The memory-layer target is turned into the driver's group/number pair before the call;
        // the failure output comes straight from the device call.
        if (_device.TryExecuteCPUID(MapTarget(target), leaf, subleaf, out driverRegisters, out failure))
        {
            registers = new MemoryCpuidRegisters(
                driverRegisters.Eax,
                driverRegisters.Ebx,
                driverRegisters.Ecx,
                driverRegisters.Edx);

            return true;
        }

        // On failure the registers are zeroed so callers never see partly filled data.
        registers = default;
        return false;
    }

    /// <summary>
    /// Attempts to request one MSR value from a bound logical processor.
    /// </summary>
    /// <param name="target">Logical processor targeted by the request.</param>
    /// <param name="register">MSR address.</param>
    /// <param name="value">Contains the MSR value when the request succeeds.</param>
    /// <param name="failure">Returns a normalized device-driver IOCTL failure when the request fails.</param>
    /// <returns><see langword="true"/> when the request succeeds; otherwise <see langword="false"/>.</returns>
    public bool TryReadMSR(
        MemoryProcessorTarget target,
        uint register,
        out ulong value,
        out DriverIoctlFailure? failure)
    {
        // A pure pass-through: value and failure are whatever the device call sets, with only the
        // target translated.
        return _device.TryReadMSR(MapTarget(target), register, out value, out failure);
    }

    /// <summary>
    /// Attempts to measure high-resolution CPU clock data from a bound logical processor.
    /// </summary>
    /// <param name="target">Logical processor targeted by the request.</param>
    /// <param name="kind">Clock-measurement implementation requested from the driver.</param>
    /// <param name="durationMicroseconds">Requested comparison duration in microseconds.</param>
    /// <param name="measurement">Returns the measurement data when the request succeeds.</param>
    /// <param name="failure">Returns a normalized device-driver IOCTL failure when the request fails.</param>
    /// <returns><see langword="true"/> when the request succeeds; otherwise <see langword="false"/>.</returns>
    public bool TryMeasureClock(
        MemoryProcessorTarget target,
        MemoryClockMeasurementKind kind,
        uint durationMicroseconds,
        out MemoryClockMeasurement measurement,
        out DriverIoctlFailure? failure)
    {
        // Set before the call so the early return below still leaves a defined, zeroed
        // measurement.
        measurement = default;
        CPUClockMeasurementPacket packet;

        // The kind is converted by a numeric cast, so it relies on both enums sharing the same
        // underlying values; no range check happens here, and the duration is passed through
        // unchanged.
        if (!_device.TryMeasureCPUClock(
                MapTarget(target),
                (CPUClockMeasurementKind)kind,
                durationMicroseconds,
                out packet,
                out failure))
        {
            return false;
        }

        // Only the start and end timestamps and the elapsed nanoseconds are kept from the packet.
        measurement = new MemoryClockMeasurement(
            packet.TimestampStart,
            packet.TimestampEnd,
            packet.ElapsedNanoseconds);

        return true;
    }

    /// <summary>
    /// Attempts to query AMD PMT configuration discovered from a targeted host bridge.
    /// </summary>
    /// <param name="hostBridgeIndex">Zero-based PCI host bridge index.</param>
    /// <param name="configuration">Returns the discovered PMT configuration when the request succeeds.</param>
    /// <param name="failure">Returns a normalized device-driver IOCTL failure when the request fails.</param>
    /// <returns><see langword="true"/> when the request succeeds; otherwise <see langword="false"/>.</returns>
    public bool TryGetAmdPMTConfiguration(
        uint hostBridgeIndex,
        out MemoryAmdPmtConfiguration? configuration,
        out DriverIoctlFailure? failure)
    {
        CPUAmdPmtConfigurationPacket driverConfiguration;

        if (_device.TryGetAmdPMTConfiguration(hostBridgeIndex, out driverConfiguration, out failure))
        {
            // The argument-register array is cloned, so the returned configuration never shares
            // its array with the driver packet; a null array becomes an empty one, so callers can
            // always enumerate it.
            configuration = new MemoryAmdPmtConfiguration
            {
                Bus = driverConfiguration.Bus,
                Device = driverConfiguration.Device,
                Function = driverConfiguration.Function,
                MessageRegister = driverConfiguration.MessageRegister,
                ResponseRegister = driverConfiguration.ResponseRegister,
                ArgumentRegisters =
                    driverConfiguration.ArgumentRegisters == null
                        ? []
                        : (uint[])driverConfiguration.ArgumentRegisters.Clone()
            };

            return true;
        }

        // Failure leaves configuration null, and the driver's failure is already set by the device
        // call.
        configuration = null;
        return false;
    }

    /// <summary>
    /// Attempts to perform an AMD PMT configure-set-read sequence.
    /// </summary>
    /// <param name="request">PMT request containing the device configuration and register protocol values.</param>
    /// <param name="table">Returns the raw PMT table when the request succeeds.</param>
    /// <param name="failure">Returns a normalized device-driver IOCTL failure when the request fails.</param>
    /// <returns><see langword="true"/> when the request succeeds; otherwise <see langword="false"/>.</returns>
    public bool TryReadAmdPMT(
        MemoryAmdPmtRequest request,
        out MemoryAmdPmtTable? table,
        out DriverIoctlFailure? failure)
    {
        // Both outputs are cleared first, so the null-request exit below reports false with no
        // driver failure; this lets callers tell bad input apart from an IOCTL failure.
        table = null;
        failure = null;

        if (request?.Configuration == null)
            return false;

        var config = request.Configuration;
        // ToArray copies the caller's argument registers, so the packet never aliases the
        // request's collection; a null collection is passed on as null.
        var driverRequest = CPUAmdPmtReadPacket.Create(
            config.Bus,
            config.Device,
            config.Function,
            config.MessageRegister,
            config.ResponseRegister,
            config.ArgumentRegisters?.ToArray(),
            request.EnableMessage,
            request.VersionMessage,
            request.TransferMessage,
            request.TransferArgument,
            request.SetMessage,
            request.SetArgument,
            request.AddressMessage,
            request.AddressArgument);

        // Passed as out, so the driver supplies the buffer for the table bytes.
        byte[]? rawData;

        if (!_device.TryReadAmdPMT(ref driverRequest, out rawData, out failure))
            return false;

        // The version is read from the request packet because the driver writes it back into that
        // same ref packet; a null buffer becomes an empty table.
        table = new MemoryAmdPmtTable
        {
            Version = driverRequest.TableVersion,
            Data = rawData ?? []
        };

        return true;
    }

    /// <summary>
    /// Attempts to read an AMD SMN register through a targeted host bridge.
    /// </summary>
    /// <param name="hostBridgeIndex">Zero-based PCI host bridge index.</param>
    /// <param name="register">SMN register address.</param>
    /// <param name="value">Returns the SMN register value when the request succeeds.</param>
    /// <param name="failure">Returns a normalized device-driver IOCTL failure when the request fails.</param>
    /// <returns><see langword="true"/> when the request succeeds; otherwise <see langword="false"/>.</returns>
    public bool TryReadAmdSMN(uint hostBridgeIndex, uint register, out uint value, out DriverIoctlFailure? failure)
    {
        // Pass-through to the device; the host bridge index selects which bridge performs the SMN
        // access.
        return _device.TryReadAmdSMN(hostBridgeIndex, register, out value, out failure);
    }

    /// <summary>
    /// Reads AMD PCI configuration space.
    /// </summary>
    /// <param name="bus">PCI bus number.</param>
    /// <param name="device">PCI device number.</param>
    /// <param name="function">PCI function number.</param>
    /// <param name="offset">PCIe configuration-space offset.</param>
    /// <param name="width">Requested access width; supported widths are 1, 2, and 4 bytes.</param>
    /// <param name="value">Returns the read value when the request succeeds.</param>
    /// <param name="failure">Returns a normalized device-driver IOCTL failure when the request fails.</param>
    /// <returns><see langword="true"/> when the request succeeds; otherwise <see langword="false"/>.</returns>
    public bool TryReadAmdPciConfiguration(byte bus, byte device, byte function, ushort offset, byte width, out uint value, out DriverIoctlFailure? failure)
    {
        // Takes an explicit bus/device/function triple, unlike the packed-address PCI read below,
        // and returns a 32-bit value.
        return _device.TryReadAmdPciConfig(bus, device, function, offset, width, out value, out failure);
    }

    /// <summary>
    /// Reads PCI configuration space through the driver-backed memory controller access.
    /// </summary>
    /// <param name="address">Packed PCI address in the device-logic address encoding.</param>
    /// <param name="offset">Configuration-space offset.</param>
    /// <param name="width">Requested access width; supported widths are 1, 2, and 4 bytes.</param>
    /// <param name="value">Returns the read value when the request succeeds.</param>
    /// <param name="failure">Returns a normalized device-driver IOCTL failure when the request fails.</param>
    /// <returns><see langword="true"/> when the request succeeds; otherwise <see langword="false"/>.</returns>
    public bool TryReadPciConfiguration(uint address, uint offset, byte width, out ulong value, out DriverIoctlFailure? failure)
    {
        // Uses the driver's generic hardware-access read with the PCI space selected, so the
        // address must already be packed and the result is widened to 64 bits.
        return _device.TryReadHardwareAccessValue(
            DriverHardwareAccessSpace.PciConfiguration,
            address,
            offset,
            width,
            out value,
            out failure);
    }

    /// <summary>
    /// Attempts to enumerate Intel/AMD SMBus controllers known to the driver.
    /// </summary>
    /// <param name="controllers">Returns enumerated SMBus controllers when the request succeeds.</param>
    /// <param name="failure">Returns a normalized device-driver IOCTL failure when the request fails.</param>
    /// <returns><see langword="true"/> when the request succeeds; otherwise <see langword="false"/>.</returns>
    public bool TryGetSMBusControllers(out System.Collections.Generic.IReadOnlyList<MemorySMBusController> controllers, out DriverIoctlFailure? failure)
    {
        // A fresh transport over the same device is built on each call; it holds only the device,
        // so it keeps nothing between calls.
        var transport = new DriverMemorySMBusTransport(_device);
        return transport.TryGetSMBusControllers(out controllers, out failure);
    }

    /// <summary>
    /// Reads one aperture-relative Intel MCHBAR register.
    /// </summary>
    /// <param name="segment">PCI segment group containing the host bridge.</param>
    /// <param name="bus">Host-bridge PCI bus number.</param>
    /// <param name="device">Host-bridge PCI device number.</param>
    /// <param name="function">Host-bridge PCI function number.</param>
    /// <param name="barRegister">Host-bridge configuration offset containing the MCHBAR address.</param>
    /// <param name="width">Register width in bytes; must be 1, 2, or 4.</param>
    /// <param name="registerOffset">Byte offset within the resolved MCHBAR aperture.</param>
    /// <param name="value">Contains the requested register value when the request succeeds.</param>
    /// <param name="failure">Returns a normalized device-driver IOCTL failure when the request fails.</param>
    /// <returns><see langword="true"/> when the request succeeds; otherwise <see langword="false"/>.</returns>
    public bool TryReadIntelMCHBAR(
        ushort segment,
        byte bus,
        byte device,
        byte function,
        byte barRegister,
        byte width,
        uint registerOffset,
        out ulong value,
        out DriverIoctlFailure? failure)
    {
        // Bundles the host-bridge location, the configuration offset that holds the MCHBAR
        // address, and the in-aperture offset; the driver resolves the aperture base itself.
        CPUIntelMchbarReadPacket request = CPUIntelMchbarReadPacket.Create(
            segment,
            bus,
            device,
            function,
            barRegister,
            width,
            registerOffset);

        return _device.TryReadIntelMCHBAR(request, out value, out failure);
    }

    /// <summary>
    /// Copies the group and number one-to-one into the driver's target type.
    /// </summary>
    private static CPULogicalProcessorTarget MapTarget(MemoryProcessorTarget target)
    {
        return new CPULogicalProcessorTarget(target.Group, target.Number);
    }
}
