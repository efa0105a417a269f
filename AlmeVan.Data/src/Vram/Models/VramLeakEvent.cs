/*
 * Carries one leak report's process, growth rate and current dedicated memory, and builds its
 * localized message from name, rate and current size in that order.
 */
using AlmeVan.Data.Localization;

namespace AlmeVan.Data.Vram.Models;

/// <summary>A process whose dedicated video memory kept rising.</summary>
public sealed class VramLeakEvent : EventArgs
{
    public int ProcessId { get; init; }
    public string ProcessName { get; init; } = string.Empty;
    public double GrowthMbPerMinute { get; init; }
    public double CurrentMb { get; init; }
    public string Message => Loc.T("Leak_Message", ProcessName, GrowthMbPerMinute, CurrentMb);
}
