/*
 * Configuration mode by chip family; zero, the default, is the Winbond, Nuvoton and Fintek mode.
 */
namespace CyvoMex.Driver.Interop.Enums
{
    public enum MainboardChipConfigurationMode : ushort
    {
        WinbondNuvotonFintek = 0,
        IteLegacy = 1,
        Smsc = 2,
    }
}
