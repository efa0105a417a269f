namespace CyvoMex.Hardware.Memory.Enums;

using System;

/// <summary>
/// Represents SPD extension profile kind.
/// </summary>
public enum MemoryExtensionProfileKind
{
    /// <summary>
    /// Unknown timing extension.
    /// </summary>
    Unknown,

    /// <summary>
    /// JEDEC timing extension.
    /// </summary>
    JEDEC,

    /// <summary>
    /// XMP timing extension.
    /// </summary>
    XMP,

    /// <summary>
    /// EXPO timing extension.
    /// </summary>
    EXPO
}
