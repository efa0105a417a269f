/*
 * Chip configuration actions; values start at 1, so a zero field matches no operation.
 */
namespace CyvoMex.Driver.Interop.Enums
{
    public enum MainboardChipConfigurationControlOperation : ushort
    {
        DisableNuvotonHardwareMonitorIoSpaceLock = 1,
        EnableNct6701DHardwareMonitor = 2,
    }
}
