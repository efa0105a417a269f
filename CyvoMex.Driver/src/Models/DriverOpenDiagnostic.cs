/*
 * Records one attempt to open a driver service: timing, outcome, native and service error codes,
 * the expected and actual file hashes, and nested memory, signature, code-integrity and
 * security-policy snapshots. Every setter is internal, so only code in this assembly fills the
 * record and callers can only read it.
 */
using CyvoMex.Driver.Interop.Structures;

namespace CyvoMex.Driver.Models;

/// <summary>
/// Structured diagnostics from one driver service open attempt.
/// </summary>
public sealed class DriverOpenDiagnostic
{
    public DateTimeOffset StartedUtc { get; internal set; }

    public DateTimeOffset CompletedUtc { get; internal set; }

    public string ServiceName { get; internal set; } = string.Empty;

    public bool Succeeded { get; internal set; }

    /// <summary>
    /// A null here means no value was recorded, which a recorded zero could not show.
    /// </summary>
    public int? NativeErrorCode { get; internal set; }

    public uint? ServiceCurrentState { get; internal set; }

    public uint? ServiceWin32ExitCode { get; internal set; }

    public uint? ServiceSpecificExitCode { get; internal set; }

    public int? ServiceStatusQueryErrorCode { get; internal set; }

    public DriverInitializationResult? InitializationResult { get; internal set; }

    public string DriverPath { get; internal set; } = string.Empty;

    public string ExpectedHash { get; internal set; } = string.Empty;

    public string ActualHash { get; internal set; } = string.Empty;

    public string Error { get; internal set; } = string.Empty;

    /// <summary>
    /// Because of default!, these references stay null until they are assigned, even though the
    /// type is declared non-nullable.
    /// </summary>
    public WindowsMemoryDiagnostic MemoryBefore { get; internal set; } = default!;

    public WindowsMemoryDiagnostic MemoryAfter { get; internal set; } = default!;

    public WindowsSignatureDiagnostic Signature { get; internal set; } = default!;

    public WindowsCodeIntegrityDiagnostic CodeIntegrity { get; internal set; } = default!;

    public WindowsSecurityPolicyDiagnostic SecurityPolicy { get; internal set; } = default!;

    /// <summary>
    /// Lists start as empty arrays, so an unfilled record gives no entries rather than null.
    /// </summary>
    public IReadOnlyList<string> CodeIntegrityEvents { get; internal set; } = Array.Empty<string>();

    public IReadOnlyList<string> SystemEvents { get; internal set; } = Array.Empty<string>();

    public IReadOnlyList<string> CollectionErrors { get; internal set; } = Array.Empty<string>();
}
