/*
 * Carries a memory access failure as plain values: a category, a native code and an optional
 * structured IOCTL failure. The None value is the struct's default, so its Kind is the enum's zero
 * value, NativeCode is 0 and IoctlFailure is null.
 */
using CyvoMex.Driver.Models;
using CyvoMex.Hardware.Memory.Enums;

namespace CyvoMex.Hardware.Memory.Models;

/// <summary>
/// Describes a memory access failure without exposing native exceptions to public callers.
/// </summary>
public readonly struct MemoryAccessError
{
    /// <summary>
    /// Initializes a new memory access error.
    /// </summary>
    /// <param name="kind">The failure category.</param>
    /// <param name="nativeCode">The native error code, when one exists.</param>
    /// <param name="ioctlFailure">The structured IOCTL failure, when one exists.</param>
    public MemoryAccessError(
        MemoryAccessErrorKind kind,
        int nativeCode = 0,
        DriverIoctlFailure? ioctlFailure = null)
    {
        // Values are stored unchecked; a kind can be paired with a zero code or a null failure.
        Kind = kind;
        NativeCode = nativeCode;
        IoctlFailure = ioctlFailure;
    }

    /// <summary>
    /// Gets the failure category.
    /// </summary>
    public MemoryAccessErrorKind Kind { get; }

    /// <summary>
    /// Gets the native error code.
    /// </summary>
    public int NativeCode { get; }

    /// <summary>
    /// Gets the structured IOCTL failure.
    /// </summary>
    public DriverIoctlFailure? IoctlFailure { get; }

    /// <summary>
    /// Gets an empty error.
    /// </summary>
    public static MemoryAccessError None => default;
}
