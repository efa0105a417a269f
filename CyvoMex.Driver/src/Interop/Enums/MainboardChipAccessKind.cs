/*
 * How a detected mainboard chip is reached, from Super I/O ports to ACPI EC, BIOS or SMBus;
 * carried in MainboardChipInfo.AccessKind.
 */
namespace CyvoMex.Driver.Interop.Enums
{
    public enum MainboardChipAccessKind : ushort
    {
        Unknown = 0,
        SuperIoConfigOnly = 1,
        SuperIoIndexedIo = 2,
        SuperIoBankedIndexedIo = 3,
        AcpiEc = 4,
        BiosInterface = 5,
        SMBus = 6,
    }
}
