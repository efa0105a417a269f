/*
 * Builds a report of overlay-related processes from a VRAM process snapshot. Every process whose
 * name starts with "discord" is merged into one entry, labelled active or heavy depending on
 * whether a Discord overlay hook is found. Other processes are matched by exact name, in any case,
 * against a fixed table and reported one entry each. Finding the Discord hook means reading
 * loaded-module lists of live processes, so that answer is cached for 15 seconds per analyzer
 * instance.
 */
using System.Diagnostics;
using System.IO;
using AlmeVan.Data.Localization;
using AlmeVan.Data.Vram.Models;

namespace AlmeVan.Data.Vram.Core;

public sealed class OverlayImpactAnalyzer
{
    /// <summary>
    /// Module names looked for inside non-Discord processes, where they indicate an injected
    /// Discord hook.
    /// </summary>
    private static readonly string[] DiscordHookDlls = { "discordhook64.dll", "discordhook.dll", "discordoverlay.dll", "discord_overlay_renderer.dll" };
    /// <summary>
    /// Renderer module names looked for inside Discord's own processes.
    /// </summary>
    private static readonly string[] RendererDlls = { "gameoverlayrenderer64.dll", "gameoverlayrenderer.dll" };

    /// <summary>
    /// Keys are process names without extension, compared case-insensitively. Values are the
    /// display names shown in the report.
    /// </summary>
    private static readonly Dictionary<string, string> KnownOverlays = new(StringComparer.OrdinalIgnoreCase)
    {
        ["steam"] = "Steam",
        ["steamwebhelper"] = "Steam WebHelper",
        ["nvcontainer"] = "NVIDIA Overlay",
        ["gamebar"] = "Xbox Game Bar",
        ["gamebarft"] = "Xbox Game Bar FT",
        ["obs64"] = "OBS Studio",
        ["obs32"] = "OBS Studio (32)",
    };

    /// <summary>
    /// The MinValue expiry forces a real detection on the first call.
    /// </summary>
    private bool _cachedDiscordActive;
    private DateTime _discordCacheExpiry = DateTime.MinValue;

    public OverlayImpactReport Analyze(IReadOnlyList<ProcessVramInfo> processes)
    {
        var entries = new List<OverlayEntry>(4);

        var discordProcs = processes.Where(p => IsDiscordName(p.ProcessName)).ToList();
        if (discordProcs.Count > 0)
            entries.Add(BuildDiscordEntry(processes, discordProcs));

        foreach (var proc in processes)
        {
            // Discord processes were already merged above. Skipping them here keeps them from
            // being reported twice.
            if (IsDiscordName(proc.ProcessName)) continue;
            if (!KnownOverlays.TryGetValue(proc.ProcessName, out var overlayName)) continue;
            // Missing counters are reported as 0 MB, and HasVramData tells whether either counter
            // was actually present.
            entries.Add(new OverlayEntry
            {
                OverlayName = overlayName,
                ProcessName = proc.ProcessName,
                DedicatedMb = proc.DedicatedMb ?? 0,
                SharedMb = proc.SharedMb ?? 0,
                GpuPercent = proc.GpuEnginePercent,
                HasVramData = proc.DedicatedUsage.HasValue || proc.SharedUsage.HasValue,
                IsActiveOverlay = false,
                Tooltip = Loc.T("Overlay_Known_Tip", overlayName),
            });
        }

        return new OverlayImpactReport { Overlays = entries };
    }

    private OverlayEntry BuildDiscordEntry(IReadOnlyList<ProcessVramInfo> allProcs, IReadOnlyList<ProcessVramInfo> discordProcs)
    {
        var isActive = GetCachedDiscordActive(allProcs, discordProcs);
        // Dedicated and shared MB are summed across all Discord processes. GPU percent takes the
        // highest single process instead of a sum.
        var hasVram = discordProcs.Any(p => p.DedicatedUsage.HasValue || p.SharedUsage.HasValue);
        var totalDedicated = discordProcs.Sum(p => p.DedicatedMb ?? 0);
        var totalShared = discordProcs.Sum(p => p.SharedMb ?? 0);
        var maxCore = discordProcs.Count > 0 ? discordProcs.Max(p => p.GpuEnginePercent) : 0;

        return new OverlayEntry
        {
            OverlayName = isActive ? Loc.T("Overlay_Discord_Active") : Loc.T("Overlay_Discord_Heavy"),
            ProcessName = "discord",
            DedicatedMb = totalDedicated,
            SharedMb = totalShared,
            GpuPercent = maxCore,
            HasVramData = hasVram,
            IsActiveOverlay = isActive,
            Tooltip = isActive
                ? Loc.T("Overlay_Discord_Active_Tip")
                : Loc.T("Overlay_Discord_Heavy_Tip"),
        };
    }

    private bool GetCachedDiscordActive(IReadOnlyList<ProcessVramInfo> allProcs, IReadOnlyList<ProcessVramInfo> discordProcs)
    {
        // Within the 15-second window the cached answer is returned whatever the input, so a game
        // launched meanwhile is not re-checked until expiry.
        if (DateTime.Now < _discordCacheExpiry) return _cachedDiscordActive;

        var active = DetectDiscordOverlay(allProcs, discordProcs);
        _cachedDiscordActive = active;
        _discordCacheExpiry = DateTime.Now.AddSeconds(15);
        return active;
    }

    /// <summary>
    /// Checks three places in order and stops at the first hit: busy non-Discord processes for a
    /// hook DLL, Discord processes in the snapshot for the renderer DLL, then live Discord
    /// processes missing from the snapshot for the renderer DLL.
    /// </summary>
    private static bool DetectDiscordOverlay(IReadOnlyList<ProcessVramInfo> allProcs, IReadOnlyList<ProcessVramInfo> discordProcs)
    {
        foreach (var p in allProcs)
        {
            if (IsDiscordName(p.ProcessName)) continue;
            // Only processes with at least 512 MiB (536,870,912 bytes) dedicated or 20% GPU have
            // their modules read. A null dedicated value fails the lifted comparison, so only GPU
            // load can admit those.
            if ((p.DedicatedUsage >= 512 * 1024 * 1024UL || p.GpuEnginePercent >= 20) && ProcessHasDll(p.ProcessId, DiscordHookDlls))
                return true;
        }

        foreach (var p in discordProcs)
            if (ProcessHasDll(p.ProcessId, RendererDlls)) return true;

        try
        {
            // Each Process object is disposed by the using. Any failure of the enumeration itself
            // ends this stage with no match.
            foreach (var proc in Process.GetProcesses())
            using (proc)
            {
                if (!IsDiscordName(proc.ProcessName)) continue;
                if (discordProcs.Any(d => d.ProcessId == proc.Id)) continue;
                if (ProcessHasDll(proc.Id, RendererDlls)) return true;
            }
        }
        catch { }

        return false;
    }

    /// <summary>
    /// Any exception, such as access being denied or the process having gone, yields false instead
    /// of propagating.
    /// </summary>
    private static bool ProcessHasDll(int pid, string[] dlls)
    {
        try
        {
            using var proc = Process.GetProcessById(pid);
            if (proc.HasExited) return false;
            foreach (ProcessModule m in proc.Modules)
            {
                var name = Path.GetFileName(m.FileName);
                foreach (var dll in dlls)
                    if (name.Equals(dll, StringComparison.OrdinalIgnoreCase)) return true;
            }
        }
        catch { }
        return false;
    }

    /// <summary>
    /// A prefix match, so any process name beginning with "discord" in any letter case counts as
    /// Discord.
    /// </summary>
    private static bool IsDiscordName(string name) => name.StartsWith("discord", StringComparison.OrdinalIgnoreCase);
}
