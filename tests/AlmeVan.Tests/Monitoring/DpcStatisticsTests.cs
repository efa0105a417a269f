using AlmeVan.Data;
using AlmeVan.Data.Models;

namespace AlmeVan.Tests.Monitoring;

// The statistics that the DPC tab reads from DpcMonitor, fed directly (ETW itself needs Windows).
public class DpcStatisticsTests
{
    [Fact]
    public void ThresholdRecordCountsWarningsAndCriticalsAndKeepsCriticalPeak()
    {
        var info = new EventInfo(600, "a.sys", 0, 0x10, 0x10, "N/A", 0, isCritical: false, isWarning: true);
        info.Update(1200, isCritical: true, isWarning: false);
        info.Update(1100, isCritical: true, isWarning: false);
        info.Update(700, isCritical: false, isWarning: true);

        Assert.Equal(700, info.Duration);
        Assert.Equal(1200, info.MaxCriticalDuration);
        Assert.Equal(2, info.CriticalCount);
        Assert.Equal(2, info.WarningCount);
        Assert.Equal(4, info.TotalCount);
    }

    [Fact]
    public void HistoryPeakLooksOnlyAtTheChosenWindow()
    {
        var history = new LatencyHistory();
        history.Append([0, 900, 0, 0]);
        for (var i = 0; i < 60; i++) history.Append([10, 20, 30, 40]);

        Assert.Equal(40, history.Peak(60));
        Assert.Equal(900, history.Peak(300));
        Assert.Equal(900, history.Value(LatencyHistory.IndexOf("DPC"), 60));
    }

    [Fact]
    public void HistoryRingDropsTheOldestSampleWhenFull()
    {
        var history = new LatencyHistory();
        history.Append([500, 0, 0, 0]);
        for (var i = 0; i < LatencyHistory.Capacity; i++) history.Append([1, 1, 1, 1]);

        Assert.Equal(LatencyHistory.Capacity, history.Count);
        Assert.Equal(1, history.Peak(LatencyHistory.Capacity));
        history.Append([1, 2, 3]);
        Assert.Equal(LatencyHistory.Capacity + 1, history.Revision);
    }

    [Fact]
    public void ADisposedSessionServiceStartsNoSession()
    {
        var service = new AlmeVan.Data.Services.TraceEventSessionService("AlmeVanTest");
        service.Dispose();
        Assert.Throws<ObjectDisposedException>(service.StartProcessing);
    }
}
