/*
 * Secure Boot state with its source, plus the WDAC query status, lockdown state and mode; a null
 * Secure Boot value means none was recorded.
 */
namespace CyvoMex.Driver.Models;

public sealed class WindowsSecurityPolicyDiagnostic
{
    public bool? SecureBootEnabled { get; internal set; }

    public string SecureBootSource { get; internal set; } = string.Empty;

    public int WdacQueryStatus { get; internal set; }

    public uint WdacLockdownState { get; internal set; }

    public string WdacMode { get; internal set; } = string.Empty;
}
