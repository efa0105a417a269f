/*
 * Read or write direction for an embedded controller command, held in one byte.
 */
namespace CyvoMex.Driver.Interop.Enums
{
    public enum EmbeddedControllerCommandOperation : byte
    {
        Read = 0,
        Write = 1,
    }
}
