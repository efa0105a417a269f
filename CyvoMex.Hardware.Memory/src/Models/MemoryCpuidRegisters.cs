/*
 * Holds the four raw register values returned by one CPUID query, with no interpretation of their
 * bits.
 */
namespace CyvoMex.Hardware.Memory.Models;

/// <summary>
/// Represents raw CPUID registers.
/// </summary>
public readonly struct MemoryCpuidRegisters
{
    /// <summary>
    /// Initializes a register snapshot.
    /// </summary>
    /// <param name="eax">EAX value.</param>
    /// <param name="ebx">EBX value.</param>
    /// <param name="ecx">ECX value.</param>
    /// <param name="edx">EDX value.</param>
    public MemoryCpuidRegisters(
        uint eax,
        uint ebx,
        uint ecx,
        uint edx)
    {
        // Each value is stored unchanged; the struct only groups the four registers.
        Eax = eax;
        Ebx = ebx;
        Ecx = ecx;
        Edx = edx;
    }

    /// <summary>
    /// Gets EAX.
    /// </summary>
    public uint Eax { get; }

    /// <summary>
    /// Gets EBX.
    /// </summary>
    public uint Ebx { get; }

    /// <summary>
    /// Gets ECX.
    /// </summary>
    public uint Ecx { get; }

    /// <summary>
    /// Gets EDX.
    /// </summary>
    public uint Edx { get; }
}
