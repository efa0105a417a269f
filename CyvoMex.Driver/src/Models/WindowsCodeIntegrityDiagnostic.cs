/*
 * Code-integrity state from one query: its status, the raw option bits, and flags for enforcement,
 * test signing, user-mode integrity and hypervisor-protected kernel-mode integrity, including
 * audit and strict modes.
 */
namespace CyvoMex.Driver.Models;

public sealed class WindowsCodeIntegrityDiagnostic
{
    public int QueryStatus { get; internal set; }

    public uint Options { get; internal set; }

    public bool Enabled { get; internal set; }

    public bool TestSigningEnabled { get; internal set; }

    public bool UmciEnabled { get; internal set; }

    public bool HvciKernelModeEnabled { get; internal set; }

    public bool HvciKernelModeAuditEnabled { get; internal set; }

    public bool HvciStrictModeEnabled { get; internal set; }
}
