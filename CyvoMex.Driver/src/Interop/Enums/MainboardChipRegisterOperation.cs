/*
 * Read or write direction for a mainboard chip register, held in one byte.
 */
namespace CyvoMex.Driver.Interop.Enums
{
    public enum MainboardChipRegisterOperation : byte
    {
        Read = 0,
        Write = 1,
    }
}
