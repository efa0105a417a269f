/*
 * Builders for the VRAM model objects used across the Vram tests. Proc takes megabytes and
 * converts them to bytes. Info fills in a system-wide reading for an 8192 MB card, with zero
 * budget and zero reservation unless given.
 */
using AlmeVan.Data.Vram.Models;

namespace AlmeVan.Tests.Vram;

internal static class VramFakes
{
    public const ulong Mb = 1024 * 1024;

    public static ProcessVramInfo Proc(int pid, string name, double? dedicatedMb = null, double gpu = 0, bool leaker = false, double? sharedMb = null) => new()
    {
        ProcessId = pid,
        ProcessName = name,
        DedicatedUsage = dedicatedMb is double d ? (ulong)(d * Mb) : null,
        SharedUsage = sharedMb is double s ? (ulong)(s * Mb) : null,
        GpuEnginePercent = gpu,
        IsKnownLeaker = leaker,
    };

    public static VramInfo Info(double usedMb, double totalMb = 8192, ulong budget = 0, ulong available = 0) => new()
    {
        SystemUsageMb = usedMb,
        TotalVramMb = totalMb,
        BudgetBytes = budget,
        AvailableForReservation = available,
    };
}
