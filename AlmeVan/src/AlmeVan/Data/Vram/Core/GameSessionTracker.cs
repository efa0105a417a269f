/*
 * Picks at most one "game" process per update and tracks it as a GameSession, raising
 * SessionStarted and SessionEnded when the chosen PID changes or disappears. A process qualifies
 * with at least 1 GiB of dedicated VRAM, or, only when its dedicated usage is unknown, with GPU
 * engine load of at least 40%. A VRAM-qualified candidate beats a GPU-only one. Within each kind,
 * the strictly larger dedicated usage or GPU percent wins, and the first seen wins ties. While the
 * same PID stays chosen, its current VRAM, peak VRAM and stutter count are updated.
 */
using AlmeVan.Data.Vram.Models;

namespace AlmeVan.Data.Vram.Core;

public sealed class GameSession
{
    public string GameName { get; init; } = string.Empty;
    public int GamePid { get; init; }
    public DateTime StartTime { get; init; }
    public DateTime? EndTime { get; set; }
    public double CurrentVramMb { get; set; }
    public double PeakVramMb { get; set; }
    public int StutterCount { get; set; }
    public bool IsActive => EndTime is null;
    /// <summary>
    /// While the session is active, the duration is measured against the current local time.
    /// </summary>
    public TimeSpan Duration => (EndTime ?? DateTime.Now) - StartTime;
}

public sealed class GameSessionTracker
{
    private const ulong GameStartThreshold    = 1_073_741_824UL;
    private const double GameGpuFallback      = 40.0;
    private const double StutterGpuThreshold  = 80.0;

    public GameSession? CurrentSession { get; private set; }

    public event EventHandler<GameSession>? SessionStarted;
    public event EventHandler<GameSession>? SessionEnded;

    public void Update(IReadOnlyList<ProcessVramInfo> processes)
    {
        ProcessVramInfo? gameProcess = null;
        foreach (var p in processes)
        {
            // A process with known dedicated usage below 1 GiB never qualifies by GPU load,
            // because hasGpu requires DedicatedUsage to be null.
            var (hasVram, hasGpu) = (
                p.DedicatedUsage >= GameStartThreshold,
                !p.DedicatedUsage.HasValue && p.GpuEnginePercent >= GameGpuFallback
            );
            if (!hasVram && !hasGpu) continue;
            // Skips p unless it beats the current pick. A VRAM candidate must have strictly more
            // dedicated bytes (null counts as 0, so it always beats a GPU-only pick). A GPU-only
            // candidate can only replace another GPU-only pick with strictly higher GPU percent.
            if (gameProcess is not null
                && (!hasVram || (p.DedicatedUsage ?? 0UL) <= (gameProcess.DedicatedUsage ?? 0UL))
                && (hasVram || gameProcess.DedicatedUsage >= GameStartThreshold
                    || p.GpuEnginePercent <= gameProcess.GpuEnginePercent))
                continue;
            gameProcess = p;
        }

        if (gameProcess is not null)
        {
            // Falls back to total MB, then 0, when dedicated MB is unavailable.
            double gameMb = gameProcess.DedicatedMb ?? gameProcess.TotalMb ?? 0;

            // A new PID ends any active session and starts a fresh one. The return means a
            // session's first sample never counts toward stutters.
            if (CurrentSession is null || CurrentSession.GamePid != gameProcess.ProcessId)
            {
                if (CurrentSession?.IsActive == true)
                {
                    CurrentSession.EndTime = DateTime.Now;
                    SessionEnded?.Invoke(this, CurrentSession);
                }
                var session = new GameSession
                {
                    GameName = gameProcess.ProcessName,
                    GamePid = gameProcess.ProcessId,
                    StartTime = DateTime.Now,
                    CurrentVramMb = gameMb,
                    PeakVramMb = gameMb,
                };
                CurrentSession = session;
                SessionStarted?.Invoke(this, session);
                return;
            }

            CurrentSession.CurrentVramMb = gameMb;
            CurrentSession.PeakVramMb = Math.Max(CurrentSession.PeakVramMb, gameMb);

            // Any process above 80% GPU counts, not only the game, and it adds at most one stutter
            // per update.
            if (processes.Any(p => p.GpuEnginePercent > StutterGpuThreshold))
                CurrentSession.StutterCount++;
        }
        else if (CurrentSession?.IsActive == true)
        {
            // With no qualifying process the session ends and is cleared, so the next qualifying
            // process starts a new session even if it has the old PID.
            CurrentSession.EndTime = DateTime.Now;
            SessionEnded?.Invoke(this, CurrentSession);
            CurrentSession = null;
        }
    }
}
