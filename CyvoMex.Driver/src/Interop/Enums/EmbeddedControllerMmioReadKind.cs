/*
 * Method used to read embedded controller memory, from PCI BARs to indexed I/O; zero means
 * unknown.
 */
namespace CyvoMex.Driver.Interop.Enums
{
    public enum EmbeddedControllerMmioReadKind : ushort
    {
        Unknown = 0,
        IntelPciBar = 1,
        AmdPciConfigRange = 2,
        IntelFirmwareBar = 3,
        IteH2Ram = 4,
        IntelCs1Gir1IndexedIo = 5,
    }
}
