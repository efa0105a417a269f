/*
 * Memory counters in bytes, captured at one instant; the driver open diagnostic keeps one snapshot
 * from before its attempt and one from after.
 */
namespace CyvoMex.Driver.Models;

public sealed class WindowsMemoryDiagnostic
{
    public DateTimeOffset TimestampUtc { get; internal set; }

    public ulong CommitTotalBytes { get; internal set; }

    public ulong CommitLimitBytes { get; internal set; }

    public ulong CommitPeakBytes { get; internal set; }

    public ulong PhysicalAvailableBytes { get; internal set; }

    public ulong KernelPagedBytes { get; internal set; }

    public ulong KernelNonpagedBytes { get; internal set; }
}
