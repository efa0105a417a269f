/*
 * Resolves a memory manufacturer's name from its continuation count and code byte.
 */
using System.Diagnostics.CodeAnalysis;

namespace CyvoMex.Hardware.Memory.Generated;

[ExcludeFromCodeCoverage]
internal static partial class JEP106ManufacturerMapping
{
    public const string SourceDocumentID = "JEP106BP";
    public const string SourceRevision = "August 31, 2026";

    public static bool TryGetName(byte continuationCount, byte code, out string name)
    {
        // Banks are numbered from one, so count 0 becomes bank 1, and count 255 wraps to 0.
        return TryGetBankName((byte)(continuationCount + 1), code, out name);

    }

}
