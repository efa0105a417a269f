/*
 * Outcome of one process run by the Linux DKMS environment: its exit code and captured output.
 */
namespace CyvoMex.Driver.Services.Linux;

internal sealed record LinuxProcessResult(int ExitCode, string StandardOutput, string StandardError);
