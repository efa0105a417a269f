using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AlmeVan.Views;

namespace AlmeVan
{
    public class UpdateCheck
    {
        // The source of truth for updates is version.json: latest_version decides
        // whether an update is offered, and download_url points at the release zip.
        // A staged release is unpacked into this folder and installed on a later launch
        // instead of over the running build.
        internal const string StagingFolderName = "Update";
        private const string StagingManifestName = "update.json";

        // Outcome of a budgeted online check. DllHasUpdate means a newer release zip is
        // available for download.
        public sealed class OnlineCheck
        {
            public bool MainHasUpdate { get; init; }
            public bool DllHasUpdate { get; init; }
            public string DownloadUrl { get; init; } = string.Empty;
            public string ReleaseNotesUrl { get; init; } = string.Empty;
            public string LatestVersion { get; init; } = string.Empty;
        }

        // The one-shot staging folder's own manifest (not to be confused with version.json).
        private sealed class StagingManifest
        {
            public string LatestVersion { get; set; } = string.Empty;
            public string ReleaseNotesUrl { get; set; } = string.Empty;
        }

        // How long an online check may delay app startup before the app proceeds without it.
        public static readonly TimeSpan OnlineCheckBudget = TimeSpan.FromMilliseconds(1500);

        #region UpdateInfos
        internal class UpdateInfos
        {
            public string LatestVersion { get; set; } = string.Empty;
            public string ReleaseDate { get; set; } = string.Empty;
            public string DownloadUrl { get; set; } = string.Empty;
            public string ReleaseNotesUrl { get; set; } = string.Empty;
            public string MinimumSupportedVersion { get; set; } = string.Empty;
        }

        // Only the two flags are needed from options.cfg at this point.
        class PartialOptions
        {
            public bool AutoUpdate { get; set; }
            public bool ManualUpdate { get; set; }
        }
        #endregion

        // Fetches version.json; returns null on any error or timeout.
        static async Task<UpdateInfos?> GetVersionInfoAsync(HttpClient client)
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));

            try
            {
                var versionJsonUrl = "https://www.updates.example/api/almevan/version.json";
                var versionContent = await client.GetStringAsync(versionJsonUrl, cts.Token);
                return JsonSerializer.Deserialize<UpdateInfos>(versionContent,
                    new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower });
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static async Task<bool> DownloadUpdate(HttpClient client, string url,
            IProgress<double>? progress = null, string? targetFolder = null, bool silent = false, CancellationToken token = default)
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(token);
            cts.CancelAfter(TimeSpan.FromMinutes(5));

            try
            {
                // Null => application base folder (in-place). Non-null => that folder is used
                // as-is (e.g. <AppContext.BaseDirectory>\Update\ staging folder).
                if (targetFolder == null)
                    targetFolder = AppContext.BaseDirectory;
                // Call GetAsync with Headers only to get Content-Length and avoid loading the entire file immediately
                using (HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cts.Token))
                {
                    response.EnsureSuccessStatusCode();

                    var contentLength = response.Content.Headers.ContentLength;

                    // Impossible to show exact % without size information
                    if (contentLength == null)
                    {
                        // Fallback: download everything without a distinct progress bar
                        using (var msFallback = new MemoryStream())
                        {
                            await response.Content.CopyToAsync(msFallback, cts.Token);
                            msFallback.Seek(0, SeekOrigin.Begin);
                            await DecompressUpdate(msFallback, targetFolder, progress, startPercent: 0, endPercent: 100);
                            return true;
                        }
                    }

                    long totalRead = 0;
                    var buffer = new byte[8192];

                    using (var stream = await response.Content.ReadAsStreamAsync(cts.Token))
                    using (var ms = new MemoryStream())
                    {
                        // Download stream: 0% to 50%
                        while (totalRead < contentLength.Value)
                        {
                            int toRead = (int)Math.Min(buffer.Length, contentLength.Value - totalRead);
                            await stream.ReadExactlyAsync(buffer.AsMemory(0, toRead), cts.Token);
                            ms.Write(buffer, 0, toRead);
                            totalRead += toRead;

                            // Report progress scaled to 50%
                            double percentage = ((double)totalRead / contentLength.Value) * 50.0;
                            progress?.Report(percentage);
                        }

                        ms.Seek(0, SeekOrigin.Begin);
                        // Extract stream: 50% to 100%
                        await DecompressUpdate(ms, targetFolder, progress, startPercent: 50, endPercent: 100);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Silent callers handle the failure themselves, without a message box.
                if (silent)
                    return false;

                MessageBox.Show("Download/Decompress error: " + ex.Message);
                return false;
            }
        }

        private static async Task DecompressUpdate(Stream zipStream, string targetFolder,
            IProgress<double>? progress = null, double startPercent = 0, double endPercent = 100)
        {
            // ZipArchive needs a seekable stream to read the central directory
            using var archive = new ZipArchive(zipStream, ZipArchiveMode.Read);

            // Make sure the base folder path ends with a directory separator for security validation
            var baseFolder = Path.GetFullPath(targetFolder);
            if (!baseFolder.EndsWith(Path.DirectorySeparatorChar))
                baseFolder += Path.DirectorySeparatorChar;

            int totalEntries = archive.Entries.Count;
            int processed = 0;

            foreach (var entry in archive.Entries)
            {
                if (!string.IsNullOrEmpty(entry.Name))
                {
                    var destination = Path.GetFullPath(Path.Combine(baseFolder, entry.FullName));

                    // Prevent Zip Path Traversal (Zip Slip) vulnerability
                    if (!destination.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException($"Zip entry outside target directory: {entry.FullName}");
                    }

                    // Ensure subdirectory exists
                    Directory.CreateDirectory(Path.GetDirectoryName(destination)!);

                    // Extract file, overwriting any existing one
                    entry.ExtractToFile(destination, overwrite: true);

                    processed++;
                    if (progress != null && totalEntries > 0)
                    {
                        double extractedPercent = (double)processed / totalEntries; // 0.0 to 1.0
                        double reportedPercent = startPercent + (extractedPercent * (endPercent - startPercent));
                        progress.Report(reportedPercent);
                    }

                    // Keeps the UI responsive while extracting
                    await Task.Yield();
                }
            }

            progress?.Report(endPercent);
        }

        // Reads options.cfg directly (just the two update flags). A missing file defaults
        // to checking; an unreadable one disables it.
        private static bool AutoUpdate()
        {
            var optionsPath = Path.Combine(AppContext.BaseDirectory, "settings", "options.cfg");
            if (!File.Exists(optionsPath))
                return true;
            try
            {
                var partialOptions = JsonSerializer.Deserialize<PartialOptions>(File.ReadAllText(optionsPath));
                if (partialOptions != null)
                {
                    if (partialOptions.AutoUpdate || partialOptions.ManualUpdate)
                        return true;
                    else
                        return false;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        // Budgeted, non-UI check (decision only). Returns null on any error/timeout or when
        // updates are disabled; the caller proceeds with the already-running version.
        // Does NOT download anything itself. A manual check (the Home tab's button) runs whatever
        // the automatic-check setting says.
        public static async Task<OnlineCheck?> CheckAsync(string dllPath, string mainVersion, bool manual = false)
        {
            if (!manual && !AutoUpdate())
                return null;

            try
            {
                using var client = new HttpClient();
                // GetVersionInfoAsync carries its own internal 5s CancellationTokenSource
                // for the HTTP call.
                client.DefaultRequestHeaders.UserAgent.ParseAdd($@"AlmeVan/{mainVersion} (Peldetix Tools)");

                var onlineVersion = await GetVersionInfoAsync(client);
                if (onlineVersion == null)
                    return null;

                return Evaluate(onlineVersion, dllPath, mainVersion);
            }
            catch (Exception)
            {
                return null;
            }
        }

        // The decision CheckAsync takes on a fetched version.json.
        internal static OnlineCheck Evaluate(UpdateInfos onlineVersion, string dllPath, string mainVersion)
        {
            bool mainHasUpdate = Version.TryParse(mainVersion, out var current)
                                 && Version.TryParse(onlineVersion.MinimumSupportedVersion, out var minimumSupported)
                                 && current < minimumSupported;

            // Only flag a dll update when the main exe is still supported and the dll file
            // exists but reports an older FileVersion than the remote latest_version.
            bool dllHasUpdate = false;
            if (!mainHasUpdate && File.Exists(dllPath))
            {
                // Version.TryParse returns false for "" / null, so no extra null-guard
                // is needed here beyond the TryParse calls below.
                if (Version.TryParse(FileVersionInfo.GetVersionInfo(dllPath).FileVersion?.Trim(), out var localDllVersion)
                    && Version.TryParse(onlineVersion.LatestVersion, out var latestVersion)
                    && localDllVersion < latestVersion)
                    dllHasUpdate = true;
            }

            return new OnlineCheck
            {
                MainHasUpdate = mainHasUpdate,
                DllHasUpdate = dllHasUpdate,
                DownloadUrl = onlineVersion.DownloadUrl,
                ReleaseNotesUrl = onlineVersion.ReleaseNotesUrl,
                LatestVersion = onlineVersion.LatestVersion
            };
        }

        // Downloads and installs the update in place right away, showing a progress window.
        // MainHasUpdate is carried through unchanged; the release notes URL is returned when
        // the update was applied.
        public static async Task<(bool mainHasUpdate, bool appliedNow, string releaseNotesUrlToOpen)> ApplyNowAsync(
            OnlineCheck check, string mainVersion)
        {
            if (!check.DllHasUpdate)
                return (check.MainHasUpdate, false, string.Empty);

            using var client = new HttpClient();
            client.DefaultRequestHeaders.UserAgent.ParseAdd($@"AlmeVan/{mainVersion} (Peldetix Tools)");

            var updateWindow = new UpdateWindowView();
            updateWindow.Show();
            var dialog = new Progress<double>((double p) => updateWindow.progress.Value = p);

            bool applied = await DownloadUpdate(client, check.DownloadUrl, dialog, silent: true);

            updateWindow.Close();

            return applied
                ? (check.MainHasUpdate, true, check.ReleaseNotesUrl)
                : (true, false, string.Empty); // A failed apply reports an update so the
            // caller restarts and the next
            // launch retries with a fresh
            // check.
        }

        // Downloads the update into the staging folder without any window or MessageBox;
        // clears any partial staging content on failure.
        public static async Task<bool> StageAsync(OnlineCheck check, string mainVersion,
            IProgress<double>? progress = null, CancellationToken token = default)
        {
            if (!check.DllHasUpdate)
                return true; // nothing to stage; caller decides based on MainHasUpdate alone

            var staging = Path.Combine(AppContext.BaseDirectory, StagingFolderName);

            try
            {
                if (Directory.Exists(staging))
                    Directory.Delete(staging, recursive: true);
                Directory.CreateDirectory(staging);

                using var client = new HttpClient();
                client.DefaultRequestHeaders.UserAgent.ParseAdd($@"AlmeVan/{mainVersion} (Peldetix Tools)");

                var ok = await DownloadUpdate(client, check.DownloadUrl, progress, targetFolder: staging, silent: true, token: token);
                if (!ok)
                {
                    Directory.Delete(staging, recursive: true);
                    return false;
                }

                var manifest = new StagingManifest { LatestVersion = check.LatestVersion, ReleaseNotesUrl = check.ReleaseNotesUrl };
                File.WriteAllText(Path.Combine(staging, StagingManifestName), JsonSerializer.Serialize(manifest));
                return true;
            }
            catch (Exception)
            {
                try
                {
                    if (Directory.Exists(staging))
                        Directory.Delete(staging, recursive: true);
                }
                catch (Exception) { }
                return false;
            }
        }

        // Moves a previously staged update into the application folder.
        // Returns the release notes URL captured in the staging manifest
        // (the caller is responsible for opening it in a browser once the UI can handle it),
        // or null if nothing was applied.
        // Each file it replaces is renamed to name.old first (Windows refuses to overwrite a running
        // or loaded image, but lets it be renamed); the next start deletes those.
        public static string? TryApplyStaged()
        {
            foreach (var old in Directory.EnumerateFiles(AppContext.BaseDirectory, "*.old", SearchOption.AllDirectories))
                try { File.Delete(old); } catch (Exception) { } // still loaded: the next start retries

            var staging = Path.Combine(AppContext.BaseDirectory, StagingFolderName);
            if (!Directory.Exists(staging))
                return null;

            try
            {
                var manifestPath = Path.Combine(staging, StagingManifestName);
                if (!File.Exists(manifestPath))
                {
                    // Incomplete/interrupted staging (folder exists but no manifest) — discard it.
                    Directory.Delete(staging, recursive: true);
                    return null;
                }

                var manifest = JsonSerializer.Deserialize<StagingManifest>(File.ReadAllText(manifestPath));

                var baseFolder = Path.GetFullPath(AppContext.BaseDirectory);
                foreach (var file in Directory.EnumerateFiles(staging, "*", SearchOption.AllDirectories))
                {
                    if (string.Equals(file, manifestPath, StringComparison.OrdinalIgnoreCase))
                        continue;

                    var relative = Path.GetRelativePath(staging, file);
                    var destination = Path.GetFullPath(Path.Combine(baseFolder, relative));

                    // Same Zip Slip guard the archive decompression path applies.
                    if (!destination.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                        continue;

                    Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
                    if (File.Exists(destination))
                        File.Move(destination, destination + ".old", overwrite: true);
                    File.Move(file, destination, overwrite: true);
                }

                File.Delete(manifestPath);
                Directory.Delete(staging, recursive: true);
                return manifest?.ReleaseNotesUrl ?? string.Empty;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Vérifie les mises à jour de AlmeVan (version de l'exe principal + mise à jour
        /// en place des assemblies).
        /// Retourne (mainHasUpdate, dllHasUpdate, releaseNotesUrl non-vide si une mise à
        /// jour vient d'être installée).
        /// </summary>
        public static async Task<(bool mainHasUpdate, bool dllHasUpdate, string releaseNotesUrl)> VersionCheck(string dllPath, string mainVersion)
        {
            bool mainHasUpdate = false;
            bool dllHasUpdate = false;
            string releaseNotesUrl = string.Empty;

            if (!AutoUpdate())
                return (mainHasUpdate, dllHasUpdate, releaseNotesUrl);

            using var client = new HttpClient();
            client.DefaultRequestHeaders.UserAgent.ParseAdd($@"AlmeVan/{mainVersion} (Peldetix Tools)");

            var onlineVersion = await GetVersionInfoAsync(client);

            if (onlineVersion == null)
                return (mainHasUpdate, dllHasUpdate, releaseNotesUrl);

            // Vérifie si l'exe principal est encore supporté
            if (Version.TryParse(mainVersion, out var current)
                && Version.TryParse(onlineVersion.MinimumSupportedVersion, out var minimumSupported)
                && current < minimumSupported)
            {
                mainHasUpdate = true;
            }
            var folder = Path.Combine(AppContext.BaseDirectory, "Assemblies");
            // Assemblies or the dll is missing: re-fetch the release, since the checks
            // below depend on reading the dll's FileVersion.
            if (!Directory.Exists(folder) || !File.Exists(dllPath))
            {
                var updateWindow = new UpdateWindowView();
                updateWindow.Show();
                var dialog = new Progress<double>((double p) => updateWindow.progress.Value = p);
                dllHasUpdate = await DownloadUpdate(client, onlineVersion.DownloadUrl, dialog);
                updateWindow.Close();
            }

            // Met à jour la dll si une mise à jour est disponible
            // Si la dll ou le main a déjà une mise à jour en cours, inutile de tester ici
            if (!dllHasUpdate && !mainHasUpdate)
            {
                if (File.Exists(dllPath))
                {
                    // Version.TryParse returns false for "" / null, no extra null-guard needed.
                    if (Version.TryParse(FileVersionInfo.GetVersionInfo(dllPath).FileVersion?.Trim(), out var localDllVersion)
                    && Version.TryParse(onlineVersion.LatestVersion, out var latestVersion)
                    && localDllVersion < latestVersion)
                    {
                        var updateWindow = new UpdateWindowView();
                        updateWindow.Show();
                        var dialog = new Progress<double>((double p) => updateWindow.progress.Value = p);
                        dllHasUpdate = await DownloadUpdate(client, onlineVersion.DownloadUrl, dialog);
                        updateWindow.Close();
                        if (dllHasUpdate)
                            releaseNotesUrl = onlineVersion.ReleaseNotesUrl;
                    }
                }
            }

            if (!Directory.Exists(folder) || !File.Exists(dllPath))
            {
                MessageBox.Show("Important files are missing.", "AlmeVan", MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
            }

            return (mainHasUpdate, dllHasUpdate, releaseNotesUrl);
        }
    }
}
