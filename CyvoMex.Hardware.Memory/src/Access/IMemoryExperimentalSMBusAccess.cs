using CyvoMex.Driver.Models;

namespace CyvoMex.Hardware.Memory.Access;

/// <summary>
/// Represents explicit caller opt-in for SMBus hosts whose sideband ownership
/// must be changed before probing may resume.
/// </summary>
public interface IMemoryExperimentalSMBusAccess
{
    /// <summary>
    /// Activates all registered experimental SMBus controllers.
    /// </summary>
    bool TryActivateExperimentalControllers(out DriverIoctlFailure? failure);
}
