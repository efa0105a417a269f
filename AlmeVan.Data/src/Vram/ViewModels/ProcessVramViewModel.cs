using AlmeVan.Data.Localization;
using AlmeVan.Data.ViewModels;
using AlmeVan.Data.Vram.Models;

namespace AlmeVan.Data.Vram.ViewModels;

/// <summary>
/// One row of the VRAM process list. The row is rebuilt on every refresh, so it holds fixed
/// values. The tooltip says how to free the memory, or what a Windows process holds it for; those
/// Windows processes cannot be ended.
/// </summary>
public sealed class ProcessVramViewModel
{
    private static readonly string[] ChatApps = { "slack", "teams", "ms-teams", "whatsapp", "signal", "telegram", "element" };
    private static readonly string[] SystemProcesses = { "dwm", "csrss" };

    public ProcessVramViewModel(ProcessVramInfo info, Action<ProcessVramViewModel> kill)
    {
        ProcessId = info.ProcessId;
        ProcessName = info.ProcessName;
        DedicatedMb = info.DedicatedMb;
        SharedMb = info.SharedMb;
        TotalMb = info.TotalMb;
        GpuPercent = info.GpuEnginePercent;
        IsKnownLeaker = info.IsKnownLeaker;
        Tooltip = TooltipFor(info.ProcessName);
        var canKill = !SystemProcesses.Contains(info.ProcessName, StringComparer.OrdinalIgnoreCase);
        KillCommand = new RelayCommand(() => kill(this), () => canKill);
    }

    public int ProcessId { get; }
    public string ProcessName { get; }
    public double? DedicatedMb { get; }
    public double? SharedMb { get; }
    public double? TotalMb { get; }
    public double GpuPercent { get; }
    public bool IsKnownLeaker { get; }
    public string? Tooltip { get; }
    public RelayCommand KillCommand { get; }

    private static string? TooltipFor(string name)
    {
        var n = name.ToLowerInvariant();
        if (n.StartsWith("discord")) return Loc.T("HwTip_Discord");
        if (n is "steam" or "steamwebhelper") return Loc.T("HwTip_Steam");
        if (n == "spotify") return Loc.T("HwTip_Spotify");
        if (ChatApps.Contains(n)) return Loc.T("HwTip_Chat");
        if (n == "dwm") return Loc.T("Tip_Dwm");
        if (n == "csrss") return Loc.T("Tip_Csrss");
        return null;
    }
}
