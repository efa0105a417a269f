/*
 * An immutable value pair holding a processor group and a processor number, set only through the
 * constructor.
 */
namespace CyvoMex.Hardware.Memory.Models;

/// <summary>
/// Selects a Windows processor group and processor number.
/// </summary>
public readonly struct MemoryProcessorTarget
{
    public MemoryProcessorTarget(ushort group, ushort number)
    {
        Group = group;
        Number = number;
    }

    public ushort Group { get; }
    public ushort Number { get; }
}
