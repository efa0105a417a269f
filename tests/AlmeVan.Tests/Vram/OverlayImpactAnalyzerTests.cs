/*
 * Runs OverlayImpactAnalyzer.Analyze over process lists and checks which processes are reported as
 * overlays, how same-named ones merge, and which impact label each gets. Expected strings come
 * from Loc.T, so the assertions hold in any language. The Loc collection keeps these tests from
 * running in parallel with other tests in that collection.
 */
using AlmeVan.Data.Localization;
using AlmeVan.Data.Vram.Core;
using static AlmeVan.Tests.Vram.VramFakes;

namespace AlmeVan.Tests.Vram;

[Collection("Loc")]
public class OverlayImpactAnalyzerTests
{
    // Process ids that belong to no running process, so no module scan can find an overlay hook.
    private const int NoPid = int.MaxValue - 10;

    [Fact]
    public void KnownOverlaysAreListedAndDiscordIsFoldedIntoOneEntry()
    {
        var report = new OverlayImpactAnalyzer().Analyze(
        [
            Proc(NoPid, "Discord", 150, gpu: 3, sharedMb: 50),
            Proc(NoPid + 1, "discord", 100, gpu: 7),
            Proc(NoPid + 2, "steamwebhelper", gpu: 2),
            Proc(NoPid + 3, "obs64", 450, sharedMb: 100),
            Proc(NoPid + 4, "notepad", 900),
        ]);

        Assert.Equal(3, report.Overlays.Count);
        // The merged entry is expected first in the list.
        var discord = report.Overlays[0];
        Assert.Equal(Loc.T("Overlay_Discord_Heavy"), discord.OverlayName);
        Assert.False(discord.IsActiveOverlay);
        // 150 + 100 dedicated plus 50 shared gives the expected 300 MB.
        Assert.Equal(300, discord.TotalMb, 6);
        // The merged GPU figure is the higher of 3 and 7, not their sum of 10.
        Assert.Equal(7, discord.GpuPercent);
        Assert.Equal(Loc.T("Impact_Moderate"), discord.ImpactLabel);

        var steam = report.Overlays.Single(o => o.ProcessName == "steamwebhelper");
        Assert.Equal("Steam WebHelper", steam.OverlayName);
        // With neither a dedicated nor a shared reading, the entry has no VRAM data and is
        // labelled by GPU activity instead.
        Assert.False(steam.HasVramData);
        Assert.Equal(Loc.T("Impact_GpuActive"), steam.ImpactLabel);

        var obs = report.Overlays.Single(o => o.ProcessName == "obs64");
        // 450 dedicated plus 100 shared earns the High label, and the report carries a warning.
        Assert.Equal(Loc.T("Impact_High"), obs.ImpactLabel);
        Assert.True(report.HasWarning);
        // None of the pids is running, so no entry can be an active overlay.
        Assert.False(report.HasActiveOverlay);
    }

    [Fact]
    public void NoOverlayMeansAnEmptyReport()
    {
        var report = new OverlayImpactAnalyzer().Analyze([Proc(NoPid, "game", 4000), Proc(NoPid + 1, "explorer", 50)]);

        Assert.Empty(report.Overlays);
        Assert.False(report.HasWarning);
    }
}
