/*
 * Returns true only when the hardware reports its refresh status and its last refresh failed. Any
 * other hardware is kept.
 */
namespace CyvoMex.Hardware.Abstractions.Monitoring;

using CyvoMex.Hardware.Abstractions.Interfaces;

public static class HardwareRefreshStatusUtilities
{
    public static bool ShouldReplace(IHardware hardware)
        => hardware is IHardwareRefreshStatus status &&
           !status.LastRefreshSucceeded;
}
