/*
 * SMBus controller family; I801 and Piix4 each own a numeric band bounded by Start and End
 * members, so the check 10 ≤ type ≤ 999 accepts every I801 variant.
 */
namespace CyvoMex.Driver.Interop.Enums
{
    public enum SMBusType : ushort
    {
        Unknown = 0,
        Unsupported = 1,

        I801_Start = 10,
        I801_Any = 11,
        I801_Experimental = 998,
        I801_End = 999,

        Piix4_Start = 1000,
        Piix4_Any = 1001,
        Piix4_Experimental = 1998,
        Piix4_End = 1999,

        SkylakeIMC = 2000,

        NuvotonNct679x = 3000,
    }
}
