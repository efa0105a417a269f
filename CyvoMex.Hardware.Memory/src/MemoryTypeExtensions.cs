/*
 * Classifies a memory type by checking it against DDR3, DDR4 and DDR5 through the shared Any
 * extension.
 */
using CyvoMex.Core.Extensions;
using CyvoMex.Hardware.Memory.Enums;

namespace CyvoMex.Hardware.Memory;

internal static class MemoryTypeExtensions
{
    internal static bool IsSPDMemoryType(this MemoryType memoryType)
    {
        return memoryType.Any(MemoryType.DDR3, MemoryType.DDR4, MemoryType.DDR5);
    }
}
