/*
 * Result of a code-signing check on a file: the WinVerifyTrust outcome, the signer certificate's
 * subject, issuer, thumbprint and validity window, and the outcome of building its certificate
 * chain.
 */
namespace CyvoMex.Driver.Models;

public sealed class WindowsSignatureDiagnostic
{
    public bool WinVerifyTrustCompleted { get; internal set; }

    public int WinVerifyTrustStatus { get; internal set; }

    public bool IsTrusted { get; internal set; }

    public string SignerSubject { get; internal set; } = string.Empty;

    public string SignerIssuer { get; internal set; } = string.Empty;

    public string SignerThumbprint { get; internal set; } = string.Empty;

    /// <summary>
    /// A null date means none was recorded, which keeps it apart from a real date.
    /// </summary>
    public DateTime? SignerNotBeforeUtc { get; internal set; }

    public DateTime? SignerNotAfterUtc { get; internal set; }

    public bool ChainBuildSucceeded { get; internal set; }

    public IReadOnlyList<string> ChainStatus { get; internal set; } = Array.Empty<string>();

    public IReadOnlyList<string> ChainElements { get; internal set; } = Array.Empty<string>();
}
