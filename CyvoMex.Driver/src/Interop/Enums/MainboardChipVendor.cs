/*
 * Chip maker stored in 16 bits in MainboardChipInfo.Vendor; NuvotonWinbond is one shared value,
 * and zero means unknown.
 */
namespace CyvoMex.Driver.Interop.Enums
{
    public enum MainboardChipVendor : ushort
    {
        Unknown = 0,
        National = 1,
        Smsc = 2,
        NuvotonWinbond = 3,
        Ite = 4,
        Fintek = 5,
        Via = 6,
        AsusEmbeddedController = 7,
        DellBiosEmbeddedController = 8,
        Aspeed = 9,
        AcpiEmbeddedController = 10,
    }
}
