/*
 * Read, write or clear action on a CPU register, held in one byte.
 */
namespace CyvoMex.Driver.Interop.Enums
{
    public enum CPURegisterOperation : byte
    {
        Read = 0,
        Write = 1,
        Clear = 2,
    }
}
