/*
 * The in-app side of updating, built on the start-up updater (AlmeVan.UpdateCheck): the same
 * version.json check, the same download into the Update staging folder that the next launch
 * moves into place, and WinTrust to check that the staged files carry this program's signature.
 * CheckAtStartupAsync applies a staged release and, when automatic checks are on (UpdateCheck
 * reads options.cfg), offers a new one; CheckManuallyAsync is the Home tab's button;
 * DownloadAndInstallAsync is the update prompt's Install button.
 */
using System.Diagnostics;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Localization;
using AlmeVan.Data.Models;
using AlmeVan.Data.Win32;

namespace AlmeVan.Data;

public class AppUpdater
{
    public sealed class UpdateInfo
    {
        internal UpdateInfo(UpdateCheck.OnlineCheck check) => Check = check;
        internal UpdateCheck.OnlineCheck Check { get; }
        public string LatestVersion => Check.LatestVersion;
        public string ReleaseNotesUrl => Check.ReleaseNotesUrl;
    }

    public enum InstallResult { Started, Cancelled, DownloadFailed, VerifyFailed, NotVerifiable }

    private readonly IWindowService _windowService;

    public AppUpdater(IWindowService windowService)
    {
        _windowService = windowService;
    }

    private static string DllPath => typeof(AppUpdater).Assembly.Location;

    /// <summary>
    /// Moves a release staged by the last run into place and says so, then checks for a newer one.
    /// </summary>
    public async Task CheckAtStartupAsync()
    {
        var staging = Path.Combine(AppContext.BaseDirectory, UpdateCheck.StagingFolderName);
        if (Directory.Exists(staging))
        {
            // The restart after an install begins while the old process is still closing.
            using var self = Process.GetCurrentProcess();
            foreach (var old in Process.GetProcessesByName(self.ProcessName).Where(p => p.Id != self.Id))
                old.WaitForExit(10000);
        }
        var notes = UpdateCheck.TryApplyStaged();
        var options = App.AppData.Options;
        if (notes != null && !string.IsNullOrEmpty(options.PendingUpdateVersion))
        {
            NewLogs.AddMessage(LogEntry.ActionType.Version, "Updated to " + options.PendingUpdateVersion);
            _windowService.ShowInfoWindow(Loc.T("Upd_Updated", options.PendingUpdateVersion), notes);
            options.PendingUpdateVersion = null!;
            options.PendingUpdateNotesUrl = null!;
            ManageOptions.SaveAll(false);
        }

        var check = await UpdateCheck.CheckAsync(DllPath, App.AppData.Version);
        if (check is { MainHasUpdate: true } or { DllHasUpdate: true })
            _windowService.ShowUpdateWindow(new UpdateInfo(check));
    }

    public async Task CheckManuallyAsync()
    {
        var check = await UpdateCheck.CheckAsync(DllPath, App.AppData.Version, manual: true);
        if (check == null)
            _windowService.ShowInfoWindow(Loc.T("Upd_CheckFailed"));
        else if (check.MainHasUpdate || check.DllHasUpdate)
            _windowService.ShowUpdateWindow(new UpdateInfo(check));
        else
            _windowService.ShowInfoWindow(Loc.T("Upd_UpToDate"));
    }

    /// <summary>
    /// Stages the release, keeps it only when every program file in it is signed by this
    /// program's publisher, and restarts the program so that the launch applies it. A release that
    /// needs the main program downloaded again cannot be installed from here.
    /// </summary>
    public static async Task<InstallResult> DownloadAndInstallAsync(UpdateInfo update, IProgress<double> progress, CancellationToken token)
    {
        if (!update.Check.DllHasUpdate)
            return InstallResult.DownloadFailed;
        if (!WinTrust.IsRunningExeSigned())
            return InstallResult.NotVerifiable;

        var staged = await UpdateCheck.StageAsync(update.Check, App.AppData.Version, progress, token);
        if (token.IsCancellationRequested)
        {
            DeleteStaging();
            return InstallResult.Cancelled;
        }
        if (!staged)
            return InstallResult.DownloadFailed;

        var staging = Path.Combine(AppContext.BaseDirectory, UpdateCheck.StagingFolderName);
        foreach (var file in Directory.EnumerateFiles(staging, "*", SearchOption.AllDirectories)
                     .Where(f => f.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)))
        {
            if (!WinTrust.IsSignedBySamePublisher(file, out var reason))
            {
                NewLogs.AddWarning(LogEntry.ActionType.Version, $"Update refused, {Path.GetFileName(file)}: {reason}");
                DeleteStaging();
                return InstallResult.VerifyFailed;
            }
        }

        App.AppData.Options.PendingUpdateVersion = update.LatestVersion;
        App.AppData.Options.PendingUpdateNotesUrl = update.ReleaseNotesUrl;
        ManageOptions.SaveAll(false);
        Process.Start(new ProcessStartInfo(Environment.ProcessPath!) { UseShellExecute = true });
        return InstallResult.Started;
    }

    private static void DeleteStaging()
    {
        try { Directory.Delete(Path.Combine(AppContext.BaseDirectory, UpdateCheck.StagingFolderName), true); }
        catch (Exception) { }
    }
}
