/*
 * Accepts four controller types for SPD reads and rejects all others; MemoryReader also requires
 * the ones that aren't IMC to be enabled.
 */
using CyvoMex.Hardware.Memory.Enums;

namespace CyvoMex.Hardware.Memory.Reading;

internal static class MemorySMBusControllerFilter
{
    public static bool IsSPDReadable(MemorySMBusControllerType type)
    {
        return type == MemorySMBusControllerType.IntelSkylakeIMC ||
               type == MemorySMBusControllerType.NuvotonNct679x ||
               type == MemorySMBusControllerType.IntelI801 ||
               type == MemorySMBusControllerType.AmdPiix4;
    }
}
