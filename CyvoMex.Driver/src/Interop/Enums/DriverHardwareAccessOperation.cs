/*
 * Direction of a generic driver hardware access, read or write, in one byte.
 */
namespace CyvoMex.Driver.Interop.Enums
{
    public enum DriverHardwareAccessOperation : byte
    {
        Read = 0,
        Write = 1,
    }
}
