/*
 * Picks runtime or configuration registers of a mainboard chip; zero, the default, is Runtime.
 */
namespace CyvoMex.Driver.Interop.Enums
{
    public enum MainboardChipRegisterSpace : byte
    {
        Runtime = 0,
        Configuration = 1,
    }
}
