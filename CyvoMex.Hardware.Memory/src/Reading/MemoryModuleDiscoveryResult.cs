/*
 * Holds the outcome of one module scan: the system memory type, the module locations found, and
 * whether every probed slot gave a definite answer.
 */
using CyvoMex.Hardware.Memory.Enums;
using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Reading;

internal sealed class MemoryModuleDiscoveryResult
{
    public MemoryModuleDiscoveryResult(MemoryType memoryType, IReadOnlyList<MemoryModuleLocation> locations, bool isComplete)
    {
        MemoryType = memoryType;
        // ToArray copies the list, so later changes to the caller's list don't show here; a null
        // list becomes an empty array.
        Locations = locations?.ToArray() ?? Array.Empty<MemoryModuleLocation>();
        IsComplete = isComplete;
    }

    public bool IsComplete { get; }
    public IReadOnlyList<MemoryModuleLocation> Locations { get; }
    public MemoryType MemoryType { get; }
}
