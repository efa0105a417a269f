/*
 * Address space a generic hardware access targets; Unknown, the zero default, names no space.
 */
namespace CyvoMex.Driver.Interop.Enums
{
    public enum DriverHardwareAccessSpace : ushort
    {
        Unknown = 0,
        IoPort = 1,
        PciConfiguration = 2,
        PhysicalMemory = 3,
        IndexedIoPort = 4,
        SmiCall = 5,
    }
}
