/*
 * Offers DRAM SMBus reads through the base MemorySMBusAccess, which gets a transport built on the
 * same driver device. It adds one extra operation, activating experimental controllers, which
 * calls that device directly.
 */
using System;
using CyvoMex.Driver.Devices;
using CyvoMex.Driver.Interop.Enums;
using CyvoMex.Driver.Models;
using CyvoMex.Hardware.Memory.Enums;
using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Access;

/// <summary>
/// Provides DRAM SMBus read access through the CyvoMex driver.
/// </summary>
public sealed class DriverSMBusAccess : MemorySMBusAccess, IMemoryExperimentalSMBusAccess
{
    private readonly DriverDevice _device;

    /// <summary>
    /// Initializes a driver-backed DRAM SMBus access service.
    /// </summary>
    /// <param name="device">Opened driver device that provides SMBus IOCTLs.</param>
    public DriverSMBusAccess(DriverDevice device)
        : base(new DriverMemorySMBusTransport(device))
    {
        _device = device ?? throw new ArgumentNullException(nameof(device));
    }

    /// <summary>
    /// Attempts to activate experimental controllers.
    /// </summary>
    public bool TryActivateExperimentalControllers(out DriverIoctlFailure? failure)
    {
        // Returns the driver's result and failure unchanged.
        return _device.TryActivateExperimentalSMBusControllers(out failure);
    }
}
