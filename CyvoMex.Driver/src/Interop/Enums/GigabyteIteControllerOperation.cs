/*
 * Acquire, enable-setting and release actions for the Gigabyte ITE controller, held in one byte.
 */
namespace CyvoMex.Driver.Interop.Enums
{
    public enum GigabyteIteControllerOperation : byte
    {
        Acquire = 0,
        SetEnabled = 1,
        Release = 2,
    }
}
