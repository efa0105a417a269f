using System;

namespace CyvoMex.Hardware.Memory.Enums;

/// <summary>
/// Represents memory access failure kind.
/// </summary>
public enum MemoryAccessErrorKind
{
    /// <summary>
    /// No error.
    /// </summary>
    None,

    /// <summary>
    /// Device missing.
    /// </summary>
    DeviceMissing,

    /// <summary>
    /// Busy.
    /// </summary>
    Busy,

    /// <summary>
    /// Timeout.
    /// </summary>
    Timeout,

    /// <summary>
    /// Access denied.
    /// </summary>
    PermissionDenied,

    /// <summary>
    /// Unsupported operation.
    /// </summary>
    Unsupported,

    /// <summary>
    /// Invalid request.
    /// </summary>
    InvalidRequest,

    /// <summary>
    /// Transport failure.
    /// </summary>
    TransportFailure
}
