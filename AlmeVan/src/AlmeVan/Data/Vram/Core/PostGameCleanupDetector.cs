/*
 * Watches system VRAM usage between successive updates. It raises CleanupOpportunityDetected when
 * usage falls by at least 2000 MB from the previous sample, at most once per 30 seconds. The drop
 * is measured against the last sample only, not against a peak.
 */
using AlmeVan.Data.Localization;
using AlmeVan.Data.Vram.Models;

namespace AlmeVan.Data.Vram.Core;

public sealed class PostGameCleanupOpportunity : EventArgs
{
    public double ReleasedMb { get; init; }
    public string Message => Loc.T("Cleanup_Message", ReleasedMb);
}

public sealed class PostGameCleanupDetector
{
    private const double DropThresholdMb = 2000;
    private const double CooldownSeconds = 30;

    private double _lastUsageMb;
    private DateTime _lastFiredAt = DateTime.MinValue;

    public event EventHandler<PostGameCleanupOpportunity>? CleanupOpportunityDetected;

    public void Update(VramInfo current)
    {
        var usage = current.SystemUsageMb;
        // A zero previous value means no baseline, after construction or Reset, so the first
        // update only records usage.
        if (_lastUsageMb > 0)
        {
            var drop = _lastUsageMb - usage;
            // With the MinValue default the elapsed time is huge, so the first qualifying drop
            // fires. For example, 9000 → 6500 MB gives a drop of 2500, which is at least 2000.
            var sinceLast = (DateTime.Now - _lastFiredAt).TotalSeconds;
            if (drop >= DropThresholdMb && sinceLast >= CooldownSeconds)
            {
                _lastFiredAt = DateTime.Now;
                CleanupOpportunityDetected?.Invoke(this, new PostGameCleanupOpportunity { ReleasedMb = drop });
            }
        }
        // The baseline moves every call. A large drop during the cooldown is therefore lost, not
        // deferred.
        _lastUsageMb = usage;
    }

    public void Reset()
    {
        _lastUsageMb = 0;
        _lastFiredAt = DateTime.MinValue;
    }
}
