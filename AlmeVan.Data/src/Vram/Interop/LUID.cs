using System.Runtime.InteropServices;

namespace AlmeVan.Data.Vram.Interop;

/// <summary>A locally unique adapter identifier, laid out as the Win32 LUID.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct LUID : IEquatable<LUID>
{
    public uint LowPart;
    public int HighPart;

    public readonly bool Equals(LUID other) => LowPart == other.LowPart && HighPart == other.HighPart;
    public override readonly bool Equals(object? obj) => obj is LUID other && Equals(other);
    public override readonly int GetHashCode() => HashCode.Combine(LowPart, HighPart);
}
