/*
 * Finds removable files, folders, cookie rows and recycle-bin contents in seventeen numbered
 * categories and deletes the rows left checked. ScanFileAsync and RunSilentCleanAsync both call
 * BeginScan. BeginScan starts one pool task per enabled category, and each task adds FileTabModel
 * rows to a shared ConcurrentBag; it then adds recycle-bin rows and applies the age filter. The
 * rows go into the view model's FileCleanView. BeginDelete walks a snapshot of that list, routes
 * each checked row by Type and flags, and takes handled rows off the list. Path plus Name is the
 * target on disk, except for cookie rows (Path is the database file) and recycle-bin rows (Path is
 * a drive root).
 */
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using AlmeVan.Data.Localization;
using AlmeVan.Data.Models;
using AlmeVan.Data.ViewModels;
using AlmeVan.Data.Win32;

namespace AlmeVan.Data
{
	/// <summary>
	/// Holds no instance state: every method is static and receives the view model it works on, so
	/// the interactive and scheduled paths run the same scan and delete code, and SilentMode is the
	/// only mutable static state.
	/// </summary>
	internal class CleanupEngineFiles
	{
        /// <summary>
        /// Read once from this process's environment when the class is first used, so
        /// ScanFileUserTemp and CleanUserTempFolders see the user's TEMP, while ScanFileWinTemp
        /// reads the machine-level value separately.
        /// </summary>
        private static readonly string _appUserTempPath = Environment.GetEnvironmentVariable("TEMP");

        /// <summary>
        /// Type numbers whose rows ApplyMinAge always keeps. 8, 10, 12 and 14 are the history
        /// categories. 16 is a cookie row whose Path is a database file, and 17 is a recycle-bin
        /// row whose Path is a drive root, so for those two Path plus Name is not a file with
        /// readable timestamps.
        /// </summary>
        private static readonly HashSet<int> HistoryTypes = new HashSet<int> { 8, 10, 12, 14, 16, 17 };

        /// <summary>
        /// Rebuilds the category filter combo from the enabled options, one entry per enabled
        /// category carrying its icon and Type number, so the filter can match rows by Type.
        /// </summary>
        private static void SetCombo(FileTabViewModel viewModel)
        {

            viewModel.ComboFileClean.Clear();

            // These Type numbers must stay in step with the Type each scanner stamps on its rows
            // and with the numeric checks in BeginDelete, ApplyMinAge, RunSilentCleanAsync and
            // HistoryTypes; changing one side alone breaks filtering and deletion routing.
            var dict = new Dictionary<string, (BitmapImage Img, int Type, bool Check)>
            {
                { "Windows Temporary Files", (viewModel.ImgSys, 1, App.AppData.Options.FileClean.WinTemp) },
                { "Windows Update Temporary Files", (viewModel.ImgSys, 2, App.AppData.Options.FileClean.WinUpdate)},
                { "Windows Memory Dumps", (viewModel.ImgSys, 3, App.AppData.Options.FileClean.WinDump) },
                { "Previous Windows Installations", (viewModel.ImgSys, 4, App.AppData.Options.FileClean.WinESD)},
                { "Current User Temp Folder", (viewModel.ImgSys, 5, App.AppData.Options.FileClean.UserTemp) },
                { "Current User Crash Dumps", (viewModel.ImgSys, 6, App.AppData.Options.FileClean.UserCrash)},
                { "Internet Explorer Temporary Files", (viewModel.ImgIE, 7, App.AppData.Options.FileClean.IExplorer) },
                { "Internet Explorer Browsing History", (viewModel.ImgIE, 8, App.AppData.Options.FileClean.IExplorerHisto) },
                { "Microsoft Edge Temporary Files", (viewModel.ImgEdge, 9, App.AppData.Options.FileClean.Edge) },
                { "Microsoft Edge Browsing History", (viewModel.ImgEdge, 10, App.AppData.Options.FileClean.EdgeHisto) },
                { "Chrome Temporary Files", (viewModel.ImgChrome, 11, App.AppData.Options.FileClean.Chrome) },
                { "Chrome Browsing History", (viewModel.ImgChrome, 12, App.AppData.Options.FileClean.ChromeHisto) },
                { "FireFox Temporary Files", (viewModel.ImgFire, 13, App.AppData.Options.FileClean.Firefox) },
                { "FireFox Browsing History", (viewModel.ImgFire, 14, App.AppData.Options.FileClean.FirefoxHisto) },
                { "FireFox Cookies", (viewModel.ImgFire, 16, App.AppData.Options.FileClean.FirefoxCookies) },
                { "Recycle Bin", (viewModel.ImgSys, 17, App.AppData.Options.FileClean.RecycleBin) },
                { "Custom Folders", (viewModel.ImgSys, 15, App.AppData.Options.FileClean.Custom) },
            };

            foreach (var (key, (img, type, check)) in dict)
            {
                if (check)
                {
                    viewModel.ComboFileClean.Add(new ComboFileCleanItem() { Name = key, Img = img, Type = type });
                }
            }

            // The "All Results" entry with Type 0 is prepended only when two or more categories
            // are listed; with one category the combo holds just that one.
            if (viewModel.ComboFileClean.Count > 1)
            {
                viewModel.ComboFileClean.Insert(0, new ComboFileCleanItem() { Name = "All Results", Type = 0 });
            }

            // Selects the first entry, which is "All Results" whenever it was inserted.
            viewModel.CbIndex = 0;

        }

        /// <summary>
        /// Set by RunSilentCleanAsync. While it is true, BeginScan refuses custom folders when
        /// ConfigTrust reports user-writable configuration, and BeginDelete logs failures without
        /// showing a message box.
        /// </summary>
        public static bool SilentMode { get; set; }

        /// <summary>
        /// Runs a scan and delete with no prompts and returns (rows removed, bytes removed). It
        /// builds its own view model, logs the options and custom-folder verdicts, scans, checks
        /// every row except whitelist-protected cookies, and deletes them. Both figures are the
        /// drop in FileCleanView across BeginDelete. For example, 120 rows totalling 50 MB before
        /// and 20 rows totalling 10 MB after gives (100, 40 MB expressed in bytes).
        /// </summary>
        public static async Task<(int, long)> RunSilentCleanAsync()
        {
            // Must be set before BeginScan so the custom-folder trust check applies to this run.
            SilentMode = true;
            // The scan fills and the delete empties only this private view model's lists.
            var viewModel = new FileTabViewModel();
            var options = viewModel.Options;

            var summary = $"Options: minAge={options.MinAgeHours}h, custom={options.Custom} " +
                $"({options.CustomFolders.Count} folder(s)), winTemp={options.WinTemp}, userTemp={options.UserTemp}, " +
                $"cookieWhitelist={options.CookieWhitelist.Count}";
            NewLogs.AddMessage(LogEntry.ActionType.FileClean, summary);

            // These verdicts are logged for the record only: a rejected folder stays in the
            // options, and ScanFileCustom applies its own CustomFolderRules.IsAllowed check when
            // scanning.
            foreach (var folder in options.CustomFolders)
            {
                var rejection = CustomFolderRules.Validate(folder);
                NewLogs.AddMessage(LogEntry.ActionType.FileClean, rejection == null
                    ? "Custom folder OK: " + folder
                    : "Custom folder REJECTED (" + rejection + "): " + folder);
            }

            // Awaited directly on the caller's context, unlike ScanFileAsync, which offloads
            // BeginScan to the thread pool.
            var files = await BeginScan(viewModel);
            // Returning (0, 0) here means BeginDelete never runs, so no service or scheduled task
            // is stopped when there is nothing to clean.
            if (files.IsEmpty)
            {
                NewLogs.AddMessage(LogEntry.ActionType.FileClean, "Scheduled cleaning: nothing to remove.");
                return (0, 0L);
            }

            // Type 15 marks rows from custom folders; counting them shows in the log whether the
            // custom-folder gate let any through.
            var customFolderCount = files.Count(f => f.Type == 15);
            var summaryMsg = $"Scan result: {files.Count} file(s) total, {customFolderCount} from custom folder(s).";
            NewLogs.AddMessage(LogEntry.ActionType.FileClean, summaryMsg);

            viewModel.FileCleanView.Clear();
            foreach (var f in files)
            {
                // Every row is selected except cookies kept by the whitelist. BeginDelete also
                // filters out protected cookies by itself, so this is a second guard.
                f.Check = !f.CookieProtected;
                viewModel.FileCleanView.Add(f);
            }

            // BeginDelete takes each handled row off FileCleanView, so the drop in count and in
            // byte total between here and after the call is what the run took off the list.
            int before = viewModel.FileCleanView.Count;
            long spaceBefore = viewModel.FileCleanView.Sum(f => f.SizeByte);

            // Runs synchronously on this thread, and before returning it may stop services, empty
            // recycle bins and edit databases.
            BeginDelete(viewModel);

            int after = viewModel.FileCleanView.Count;
            long spaceAfter = viewModel.FileCleanView.Sum(f => f.SizeByte);
            return (before - after, spaceBefore - spaceAfter);
        }

        /// <summary>
        /// Interactive scan entry point. It refuses to start when no category is enabled, puts the
        /// UI into its busy state and runs BeginScan on the thread pool. It then fills the list and
        /// the summary fields on the UI thread and warns about running browsers.
        /// </summary>
        public static async Task ScanFileAsync(FileTabViewModel viewModel)
		{
            // This test must name every category option; a category left out here would not by
            // itself count as "something selected" even though BeginScan would still scan it.
            if (!(viewModel.Options.WinTemp || viewModel.Options.UserTemp || viewModel.Options.UserCrash ||
                viewModel.Options.Firefox || viewModel.Options.Chrome || viewModel.Options.IExplorer ||
                viewModel.Options.WinUpdate || viewModel.Options.WinDump || viewModel.Options.Edge ||
                viewModel.Options.WinESD || viewModel.Options.IExplorerHisto || viewModel.Options.EdgeHisto ||
                viewModel.Options.ChromeHisto || viewModel.Options.FirefoxHisto || viewModel.Options.Custom ||
                viewModel.Options.FirefoxCookies || viewModel.Options.RecycleBin))
            {
                // Shown through the dispatcher so the owner window is used on its own thread
                // whichever thread called.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MessageBox.Show(Application.Current.MainWindow, "No File Scanning options are selected, you need at least 1 option to do a search.");

                }));
                return;
            }

            // Clearing the custom sort and the list first keeps stale rows and their old ordering
            // from mixing with the new results.
            viewModel.SortFile.CustomSort = null;
            viewModel.FileCleanView.Clear();
            viewModel.TotalFileSize = "0 Byte";
            viewModel.TotalSpace = "0 Byte";
            viewModel.DotColor = viewModel.SearchColor;
            viewModel.AnimationVisibility = Visibility.Visible;
            viewModel.AnimationStart = true;
            // Other tabs stay disabled until the scan ends; both the failure path and the success
            // path below re-enable them.
            Messenger.Instance.EnableMainTabs(false);
            viewModel.Column1 = 90;
            // The combo is rebuilt before scanning so its categories match the rows about to
            // arrive.
            SetCombo(viewModel);

            ConcurrentBag<FileTabModel> temp;
            try
            {
                // BeginScan runs on a pool thread so the UI keeps animating; the bag it returns
                // has already passed the age filter.
                temp = await Task.Run(() => BeginScan(viewModel));
            }
            catch
            {
                // On failure the busy indicators and the tab lock are undone before rethrowing, so
                // the window stays usable although no results are shown.
                viewModel.AnimationStart = false;
                viewModel.AnimationVisibility = Visibility.Hidden;
                viewModel.Column1 = double.NaN;
                Messenger.Instance.EnableMainTabs(true);
                throw;
            }

            // Building the collection and rebinding happen on the UI thread because the list is
            // bound to WPF controls.
            Application.Current.Dispatcher.Invoke(() =>
            {
                viewModel.CreateCollectionAndFilter(temp);
                Messenger.Instance.SetFileBinding();
            });

            // TotalCountFile counts every row, while CountFile below counts only what the current
            // filter of FileItemsView shows.
            viewModel.TotalCountFile = (viewModel.FileCleanView.Count).ToString();
            TotalSize(viewModel);
            viewModel.CountResultFile = Visibility.Visible;
            viewModel.AnimationStart = false;
            viewModel.AnimationVisibility = Visibility.Hidden;
            viewModel.Column1 = double.NaN;
            Messenger.Instance.EnableMainTabs(true);

            // Orange flags that something was found; green that the scan came back empty.
            if (viewModel.TotalCountFile != "0")
            {
                viewModel.IssueColorFile = System.Windows.Media.Brushes.Orange;
            }
            else
            {
                viewModel.IssueColorFile = System.Windows.Media.Brushes.LightGreen;
            }

            viewModel.CountFile = (viewModel.FileItemsView as System.Windows.Data.CollectionView).Count.ToString();

            // Runs after the results are on screen; it only warns, and deletion is still possible
            // with the browsers open.
            CheckProcess(viewModel);
        }

        /// <summary>
        /// For each browser whose cache or history option is on, looks up running processes by
        /// executable name and shows one warning per running browser; it never stops them.
        /// </summary>
        private static void CheckProcess(FileTabViewModel viewModel)
        {
            if (viewModel.Options.IExplorer || viewModel.Options.IExplorerHisto)
            {
                var processes = Process.GetProcessesByName("iexplore");
                if (processes.Length != 0)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        _ = MessageBox.Show(Application.Current.MainWindow, "Internet Explorer is Currently Running." + Environment.NewLine + "Recommended to close the Internet Explorer Browser before deleting Files." + Environment.NewLine + "Keeping the Browser Open may prevent some files to be deleted.");

                    }));
                }
            }


            if (viewModel.Options.Chrome || viewModel.Options.ChromeHisto)
            {
                var processes = Process.GetProcessesByName("chrome");
                if (processes.Length != 0)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        _ = MessageBox.Show(Application.Current.MainWindow, "Google Chrome is Currently Running." + Environment.NewLine + "Recommended to close the Google Chrome Browser before deleting Files." + Environment.NewLine + "Keeping the Browser Open may prevent some files to be deleted.");

                    }));
                }
            }

            if (viewModel.Options.Firefox || viewModel.Options.FirefoxHisto)
            {
                var processes = Process.GetProcessesByName("firefox");
                if (processes.Length != 0)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        _ = MessageBox.Show(Application.Current.MainWindow, "Firefox is Currently Running." + Environment.NewLine + "Recommended to close the Firefox Browser before deleting Files." + Environment.NewLine + "Keeping the Browser Open may prevent some files to be deleted.");

                    }));
                }
            }
        }

        /// <summary>
        /// Interactive delete: shows the busy state, runs BeginDelete on the thread pool, refreshes
        /// the view, then recomputes counts and sizes. The finally block re-enables the tabs even
        /// if BeginDelete throws. The animation flags are reset inside BeginDelete itself.
        /// </summary>
        public static async Task DeleteFiles(FileTabViewModel viewModel)
        {
            viewModel.DotColor = viewModel.FixColor;
            viewModel.AnimationVisibility = Visibility.Visible;
            viewModel.AnimationStart = true;
            Messenger.Instance.EnableMainTabs(false);

            try
            {
                await Task.Run(() => BeginDelete(viewModel));
                // Refresh re-applies filter and sort so rows taken out of FileCleanView disappear
                // from the visible view.
                viewModel.FileItemsView.Refresh();
            }
            finally
            {
                Messenger.Instance.EnableMainTabs(true);
            }

            // Runs after the refresh so its empty-view check sees the count after deletion.
            UpdateSize(viewModel);

            viewModel.TotalCountFile = (viewModel.FileCleanView.Count).ToString();

            // Only the green case is set here; if rows remain, the colour chosen by the scan
            // stays.
            if (viewModel.TotalCountFile == "0")
            {
                viewModel.IssueColorFile = System.Windows.Media.Brushes.LightGreen;
            }
            // CountFile follows the filtered view, so with a category filter active it can be
            // lower than TotalCountFile.
            viewModel.CountFile = (viewModel.FileItemsView as System.Windows.Data.CollectionView).Count.ToString();
            TotalSize(viewModel);
        }

        /// <summary>
        /// When the filtered view shows no rows, clears AllCheckFile and FixFile and zeroes
        /// CountFile; it then always recomputes the selected-size label through AjustSize. The cast
        /// assumes FileItemsView is a ListCollectionView.
        /// </summary>
        public static void UpdateSize(FileTabViewModel viewModel)
        {
            if ((viewModel.FileItemsView as System.Windows.Data.ListCollectionView).Count == 0)
            {
                viewModel.AllCheckFile = false;
                viewModel.FixFile = false;
                viewModel.CountFile = "0";
            }

            AjustSize(viewModel);

        }

        /// <summary>
        /// Run Scan of all Scan Options Selected
        /// </summary>
        private static async Task<ConcurrentBag<FileTabModel>> BeginScan(FileTabViewModel viewModel)
        {
            // Three roots are handed to the scanners: local application data, the profile folder
            // and roaming application data. Each scanner builds its category paths under one of
            // them.
            var userPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var userPath2 = Environment.GetEnvironmentVariable("USERPROFILE");
            var userPath3 = Environment.GetEnvironmentVariable("AppData");
            // Shared by all scanner tasks at once, which is why a ConcurrentBag is used; the
            // scanners only ever add to it.
            ConcurrentBag<FileTabModel> fileCleanList = new();

            // Every scanner task except the recycle bin is started inside this impersonated block,
            // and the block ends only after Task.WhenAll has seen all of them finish.
            await ImpersonateUser.RunImpersonatedSystemAsync(async () =>
            {
                List<Task> tasks = new();

                // Each enabled category gets its own pool task, so categories scan in parallel and
                // one slow folder tree does not hold up the others.
                if (viewModel.Options.WinTemp)
                    tasks.Add(Task.Run(() => ScanFileWinTemp(fileCleanList)));

                if (viewModel.Options.WinUpdate)
                    tasks.Add(Task.Run(() => ScanFileWinUpdate(fileCleanList)));

                if (viewModel.Options.WinDump)
                    tasks.Add(Task.Run(() => ScanFileWinDump(fileCleanList)));

                if (viewModel.Options.WinESD)
                    tasks.Add(Task.Run(() => ScanFileWinESD(fileCleanList)));

                if (viewModel.Options.UserTemp)
                    tasks.Add(Task.Run(() => ScanFileUserTemp(fileCleanList)));

                if (viewModel.Options.UserCrash)
                    tasks.Add(Task.Run(() => ScanFileUserCrash(fileCleanList, userPath)));

                if (viewModel.Options.IExplorer)
                    tasks.Add(Task.Run(() => ScanFileIExplorer(fileCleanList, userPath, userPath2)));

                if (viewModel.Options.IExplorerHisto)
                    tasks.Add(Task.Run(() => ScanFileIExplorerHisto(fileCleanList, userPath)));

                if (viewModel.Options.Edge)
                    tasks.Add(Task.Run(() => ScanFileEdge(fileCleanList, userPath)));

                if (viewModel.Options.EdgeHisto)
                    tasks.Add(Task.Run(() => ScanFileEdgeHisto(fileCleanList, userPath)));

                if (viewModel.Options.Chrome)
                    tasks.Add(Task.Run(() => ScanFileChrome(fileCleanList, userPath)));

                if (viewModel.Options.ChromeHisto)
                    tasks.Add(Task.Run(() => ScanFileChromeHisto(fileCleanList, userPath)));

                if (viewModel.Options.Firefox)
                    tasks.Add(Task.Run(() => ScanFileFireFox(fileCleanList, userPath, userPath3)));

                if (viewModel.Options.FirefoxHisto)
                    tasks.Add(Task.Run(() => ScanFileFireFoxHisto(fileCleanList, userPath3)));

                if (viewModel.Options.FirefoxCookies)
                    tasks.Add(Task.Run(() => ScanFileFireFoxCookies(fileCleanList)));

                if (viewModel.Options.Custom)
                {
                    // An unattended run refuses custom folders while the configuration is user-writable.
                    if (SilentMode && ConfigTrust.IsUserWritable(out var offending))
                    {
                        var refusal = "Custom folders skipped in scheduled cleaning: " + offending
                            + ". Install AlmeVan in a location only administrators can modify to enable them.";
                        NewLogs.AddWarning(LogEntry.ActionType.FileClean, refusal);
                    }
                    else
                    {
                        // The folder list is copied before the task starts, so edits to the
                        // options during the scan cannot change what is scanned.
                        var folders = viewModel.Options.CustomFolders.ToList();
                        tasks.Add(Task.Run(() => ScanFileCustom(fileCleanList, folders)));
                    }
                }

                // An exception that a scanner lets escape surfaces here and propagates out of
                // BeginScan to its caller.
                await Task.WhenAll(tasks);

            });

            // Queried outside the impersonated block, matching BeginDelete, which also empties
            // bins outside it.
            if (viewModel.Options.RecycleBin)
                ScanRecycleBin(fileCleanList);

            // The age filter is applied last, to all categories at once, so each scanner can list
            // everything it finds.
            return ApplyMinAge(fileCleanList, viewModel.Options.MinAgeHours);
        }

        /// <summary>
        /// Adds one row per drive's Recycle Bin rather than one per file. Each row's Path holds the drive root,
        /// which deletion hands to RecycleBin.Empty.
        /// </summary>
        private static void ScanRecycleBin(ConcurrentBag<FileTabModel> fileCleanList)
        {
            // One row per bin returned by RecycleBin.Query: Name shows the drive followed by its
            // item count in parentheses, and SizeByte is that bin's total bytes.
            foreach (var b in RecycleBin.Query())
            {
                fileCleanList.Add(new FileTabModel
                {
                    Type = 17,
                    Name = b.Drive + "  (" + b.Items.ToString() + ")",
                    Size = SetSize(b.Bytes),
                    SizeByte = b.Bytes,
                    Path = b.Drive
                });
            }
        }

        /// <summary>
        /// Keeps only files last modified more than minAgeHours ago. 0 disables the filter.
        /// History, cookie and Recycle Bin rows (HistoryTypes) are never filtered.
        /// Items whose timestamps cannot be read are kept.
        /// </summary>
        internal static ConcurrentBag<FileTabModel> ApplyMinAge(ConcurrentBag<FileTabModel> files, int minAgeHours)
        {
            // Zero or a negative hour count returns the same bag untouched, as does an empty bag.
            if (minAgeHours <= 0 || files.IsEmpty)
            {
                return files;
            }

            // For example, with minAgeHours 24 a file whose newest timestamp is 30 hours old stays
            // in the results, and one touched 3 hours ago is dropped.
            var cutoff = DateTime.UtcNow.AddHours(-minAgeHours);
            var kept = new ConcurrentBag<FileTabModel>();

            foreach (var item in files)
            {
                if (HistoryTypes.Contains(item.Type))
                {
                    kept.Add(item);
                    continue;
                }

                try
                {
                    // Path already ends with a directory separator, so plain concatenation gives
                    // the full path.
                    var fullPath = item.Path + item.Name;
                    // For a path that no longer exists these calls return the earliest file-time
                    // value instead of throwing, so such a row falls before the cutoff and is
                    // kept; read errors that do throw are kept by the catch.
                    var modified = File.GetLastWriteTimeUtc(fullPath);
                    var created = File.GetCreationTimeUtc(fullPath);

                    // The more recent of creation and last-write time counts as the last activity.
                    var lastActivity = created > modified ? created : modified;

                    // Dropping a row only removes it from the results; this filter never touches
                    // the disk. For example, a file created 10 days ago but written 2 hours ago
                    // counts as 2 hours old.
                    if (lastActivity <= cutoff)
                    {
                        kept.Add(item);
                    }
                }
                catch (Exception)
                {
                    kept.Add(item);
                }
            }

            return kept;
        }

        /// <summary>
        /// Recursively enumerates user-chosen folders that CustomFolderRules allows.
        /// </summary>
        private static void ScanFileCustom(ConcurrentBag<FileTabModel> fileCleanList, List<string> folders)
        {
            // IsAllowed is checked at scan time, so a folder accepted when it was saved but
            // rejected now is skipped with a warning.
            foreach (var folder in folders)
            {
                if (!CustomFolderRules.IsAllowed(folder))
                {
                    NewLogs.AddWarning(LogEntry.ActionType.FileClean, "Custom folder skipped (not allowed): " + folder);
                    continue;
                }

                var files = new List<string>();
                try
                {
                    // The listing is materialised before any file is examined, and an exception
                    // while listing one folder ends only that folder's listing; the next folder is
                    // still scanned.
                    files.AddRange(Directory.EnumerateFiles(folder, "*.*", SearchOption.AllDirectories));
                }
                catch (Exception)
                {
                    // Unreadable subtree; the rest of the folder is still worth scanning.
                }

                foreach (var f in files)
                {
                    try
                    {
                        // Each file is examined separately, so a file that vanishes or is locked
                        // loses only its own row.
                        var info = new FileInfo(f);
                        long size = info.Length;
                        // Type 15 ties the row to Custom Folders. Path is the directory plus a
                        // separator, so BeginDelete rebuilds the full path as Path + Name.
                        fileCleanList.Add(new FileTabModel
                        {
                            Type = 15,
                            Name = info.Name,
                            Size = SetSize(size),
                            SizeByte = size,
                            Path = info.DirectoryName + Path.DirectorySeparatorChar
                        });
                    }
                    catch (Exception)
                    {
                        // File vanished or is inaccessible between enumeration and stat.
                    }
                }
            }
        }

        /// <summary>
        /// Lists every file under the TEMP folder named by the machine-level environment, not this
        /// process's own TEMP, as Type 1 rows.
        /// </summary>
        private static void ScanFileWinTemp(ConcurrentBag<FileTabModel> fileCleanList)
        {
            List<string> winTemp = new();
            long size;

            // If the machine value is unset, the path is null, EnumerateFiles throws, the catch
            // swallows it and the category yields no rows.
            var winTempFolder = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine);

            try
            {
                // ToList must finish before anything is added, so an error anywhere in the tree
                // leaves winTemp empty and the category reports nothing rather than a partial
                // list.
                Directory.EnumerateFiles(winTempFolder, "*.*", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                {
                    winTemp.Add(s);

                });
            }
            catch (Exception )
            {
            }

            if (winTemp.Count != 0)
            {
                string name = string.Empty;

                // A file deleted or locked between listing and examination is simply left out.
                foreach (var file in winTemp)
                {
                    try
                    {
                        FileInfo info = new(file);
                        name = info.Name;
                        size = info.Length;
                        fileCleanList.Add(new FileTabModel { Type = 1, Name = name, Size = SetSize(size), SizeByte = size, Path = info.DirectoryName + Path.DirectorySeparatorChar });
                    }
                    catch (Exception )
                    {
                    }
                }
            }
        }

        private static void ScanFileWinUpdate(ConcurrentBag<FileTabModel> fileCleanList)
        {
            List<string> winUpdate = new();
            long size;

            // The update download cache under the Windows folder. Before any checked Type 2 row is
            // deleted, BeginDelete stops the update service.
            var winUpdateFolder = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\SoftwareDistribution\\Download";

            try
            {
                // Same list-then-examine pattern as ScanFileWinTemp: a listing error anywhere
                // leaves no rows for this category.
                Directory.EnumerateFiles(winUpdateFolder, "*.*", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                {
                    winUpdate.Add(s);

                });
            }
            catch (Exception )
            {
            }

            if (winUpdate.Count != 0)
            {
                string name = string.Empty;

                foreach (var file in winUpdate)
                {
                    try
                    {
                        FileInfo info = new(file);
                        name = info.Name;
                        size = info.Length;
                        fileCleanList.Add(new FileTabModel { Type = 2, Name = name, Size = SetSize(size), SizeByte = size, Path = info.DirectoryName + Path.DirectorySeparatorChar });
                    }
                    catch (Exception )
                    {
                    }
                }
            }
        }

        private static void ScanFileWinDump(ConcurrentBag<FileTabModel> fileCleanList)
        {
            List<string> winDump = new();
            long size;
            // LiveKernelReports under the Windows directory; its files become Type 3 rows with the
            // same list-then-examine handling.
            var winDumpFolder = Environment.GetEnvironmentVariable("windir") + "\\LiveKernelReports";

            try
            {
                Directory.EnumerateFiles(winDumpFolder, "*.*", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                {
                    winDump.Add(s);
                });
            }
            catch (Exception )
            {
            }

            if (winDump.Count != 0)
            {
                string name = string.Empty;

                foreach (var file in winDump)
                {
                    try
                    {
                        FileInfo info = new(file);
                        name = info.Name;
                        size = info.Length;
                        fileCleanList.Add(new FileTabModel { Type = 3, Name = name, Size = SetSize(size), SizeByte = size, Path = info.DirectoryName + Path.DirectorySeparatorChar });
                    }
                    catch (Exception )
                    {
                    }
                }
            }
        }

        private static void ScanFileWinESD(ConcurrentBag<FileTabModel> fileCleanList)
        {
            List<string> winESD = new();
            long size;
            // GetPathRoot of the system folder gives the system drive root, so for example
            // C:\Windows\system32 leads to C:\ESD.
            var esd = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)) + "ESD";

            // A missing ESD folder simply yields no rows, without raising and swallowing an
            // exception.
            if (Directory.Exists(esd))
            {
                try
                {
                    Directory.EnumerateFiles(esd, "*.*", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                    {
                        winESD.Add(s);

                    });
                }
                catch (Exception )
                {
                }
            }

            if (winESD.Count != 0)
            {
                string name = string.Empty;

                foreach (var file in winESD)
                {
                    try
                    {
                        FileInfo info = new(file);
                        name = info.Name;
                        size = info.Length;
                        fileCleanList.Add(new FileTabModel { Type = 4, Name = name, Size = SetSize(size), SizeByte = size, Path = info.DirectoryName + Path.DirectorySeparatorChar });
                    }
                    catch (Exception )
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Lists the current user's TEMP tree as Type 5 rows, skipping any path with a .NET
        /// directory component, then adds empty subdirectories so those can be removed too.
        /// </summary>
        private static void ScanFileUserTemp(ConcurrentBag<FileTabModel> fileCleanList)
        {
            try
            {
                foreach (var file in Directory.EnumerateFiles(_appUserTempPath, "*.*", SearchOption.AllDirectories))
                {
                    // Matches the backslash-delimited component case-insensitively, so a folder
                    // named .NET anywhere in the path excludes the file, while a name that merely
                    // contains .NET inside a longer component does not.
                    if (!file.Contains("\\.NET\\", StringComparison.OrdinalIgnoreCase))
                    {
                        FileInfo info = new(file);
                        fileCleanList.Add(new FileTabModel
                        {
                            Type = 5,
                            Name = info.Name,
                            Size = SetSize(info.Length),
                            SizeByte = info.Length,
                            Path = info.DirectoryName + Path.DirectorySeparatorChar
                        });
                    }
                }
                // Sits inside the same try, so it runs only when the file listing finished without
                // an exception.
                AddEmptyDirectories(_appUserTempPath, fileCleanList);
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// Walks the tree depth first and adds a row for each directory with no entries at all. A
        /// directory holding any file or subdirectory is not listed itself, only searched further.
        /// </summary>
        private static void AddEmptyDirectories(string path, ConcurrentBag<FileTabModel> fileCleanList)
        {
            try
            {
                if (!Directory.EnumerateFileSystemEntries(path).Any() && !string.Equals(path, _appUserTempPath, StringComparison.OrdinalIgnoreCase))
                {
                    DirectoryInfo info = new(path);
                    // Empty folders get SizeByte 0 and a text label instead of a size. Path is the
                    // parent plus a separator, so Path + Name points at the folder, which
                    // BeginDelete removes with a non-recursive Directory.Delete.
                    fileCleanList.Add(new FileTabModel
                    {
                        Type = 5,
                        Name = info.Name,
                        Size = "Dossier vide",
                        SizeByte = 0,
                        Path = info.Parent?.FullName + Path.DirectorySeparatorChar ?? ""
                    });
                }
                else
                {
                    foreach (var subDir in Directory.EnumerateDirectories(path))
                    {
                        // The same .NET component exclusion as the file listing, so those subtrees
                        // are never walked.
                        if (!subDir.Contains("\\.NET\\", StringComparison.OrdinalIgnoreCase))
                        {
                            // Each recursive call catches its own errors, so an unreadable
                            // subdirectory does not stop the walk of its siblings.
                            AddEmptyDirectories(subDir, fileCleanList);
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (PathTooLongException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Lists the CrashDumps folder under local application data as Type 6 rows.
        /// </summary>
        private static void ScanFileUserCrash(ConcurrentBag<FileTabModel> fileCleanList, string userPath)
        {
            var userCrash = Path.Combine(userPath, "CrashDumps");

            try
            {
                Directory.EnumerateFiles(userCrash, "*.*", SearchOption.AllDirectories).ToList<string>().ForEach((file) =>
                {
                    FileInfo info = new(file);
                    fileCleanList.Add(new FileTabModel { Type = 6, Name = info.Name, Size = SetSize(info.Length), SizeByte = info.Length, Path = info.DirectoryName + Path.DirectorySeparatorChar });
                    return;

                });
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// Gathers files from four cache locations into one list and adds them as Type 7 rows.
        /// Three locations lie under local application data and one, DOMStore, lies under LocalLow
        /// in the profile folder.
        /// </summary>
        private static void ScanFileIExplorer(ConcurrentBag<FileTabModel> fileCleanList, string userPath, string userPath2)
        {
            List<string> iExTemp = new();
            long size;
            var iEx = userPath + "\\Microsoft\\Windows\\INetCache\\IE";
            var iExLow = userPath + "\\Microsoft\\Windows\\INetCache\\Low\\IE";
            var iExC = userPath + "\\Microsoft\\Windows\\INetCache\\Virtualized";
            var iExCek = userPath2 + "\\AppData\\LocalLow\\Microsoft\\Internet Explorer\\DOMStore";

            // Each location is checked and listed on its own, so a missing or unreadable one does
            // not hide the others.
            if (Directory.Exists(iEx))
            {
                try
                {
                    Directory.EnumerateFiles(iEx, "*.*", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                    {
                        iExTemp.Add(s);

                    });
                }
                catch (Exception )
                {
                }
            }

            if (Directory.Exists(iExLow))
            {
                try
                {
                    Directory.EnumerateFiles(iExLow, "*.*", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                    {
                        iExTemp.Add(s);

                    });
                }
                catch (Exception )
                {
                }
            }

            if (Directory.Exists(iExC))
            {
                try
                {
                    Directory.EnumerateFiles(iExC, "*.*", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                    {
                        iExTemp.Add(s);

                    });
                }
                catch (Exception )
                {
                }
            }

            if (Directory.Exists(iExCek))
            {
                try
                {
                    Directory.EnumerateFiles(iExCek, "*.*", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                    {
                        iExTemp.Add(s);
                    });
                }
                catch (Exception )
                {
                }
            }

            if (iExTemp.Count != 0)
            {
                string name = string.Empty;

                foreach (var file in iExTemp)
                {
                    try
                    {
                        FileInfo info = new(file);
                        name = info.Name;
                        size = info.Length;
                        fileCleanList.Add(new FileTabModel { Type = 7, Name = name, Size = SetSize(size), SizeByte = size, Path = info.DirectoryName + Path.DirectorySeparatorChar });
                    }
                    catch (Exception )
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Lists the WebCache and Recovery folders under local application data as Type 8 history
        /// rows. While this option is on, BeginDelete ends the CacheTask scheduled task before
        /// deleting and starts it again afterwards.
        /// </summary>
        private static void ScanFileIExplorerHisto(ConcurrentBag<FileTabModel> fileCleanList, string userPath)
        {
            List<string> iExTemp = new();

            long size;
            var iExC = userPath + "\\Microsoft\\Windows\\WebCache";
            var iExH = userPath + "\\Microsoft\\Internet Explorer\\Recovery";

            try
            {
                if (Directory.Exists(iExC))
                {
                    Directory.EnumerateFiles(iExC, "*.*", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                    {
                        iExTemp.Add(s);
                    });
                }
            }
            catch (Exception )
            {
            }

            try
            {
                if (Directory.Exists(iExH))
                {
                    Directory.EnumerateFiles(iExH, "*.*", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                    {
                        iExTemp.Add(s);
                    });
                }
            }
            catch (Exception )
            {
            }


            if (iExTemp.Count != 0)
            {
                string name = string.Empty;

                foreach (var file in iExTemp)
                {
                    try
                    {
                        FileInfo info = new(file);
                        name = info.Name;
                        size = info.Length;
                        fileCleanList.Add(new FileTabModel { Type = 8, Name = name, Size = SetSize(size), SizeByte = size, Path = info.DirectoryName + Path.DirectorySeparatorChar });
                    }
                    catch (Exception )
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Finds directories named Cache, Service Worker, GPUCache or IndexedDB anywhere under the
        /// browser's User Data tree. It keeps those that belong to Default or Profile folders or to
        /// ShaderCache, and lists every file below them as Type 9.
        /// </summary>
        private static void ScanFileEdge(ConcurrentBag<FileTabModel> fileCleanList, string userPath)
        {
            List<string> edge = new();
            var dir2 = userPath + "\\Microsoft\\Edge\\User Data";

            try
            {
                // Enumeration errors in this scanner are logged as warnings, whereas most other
                // scanners swallow them silently.
                Directory.EnumerateDirectories(dir2, "Cache", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                {
                    edge.Add(s);

                });
            }
            catch (Exception ex)
            {
                NewLogs.AddWarning(LogEntry.ActionType.FileClean, ex.Message);
            }

            try
            {
                Directory.EnumerateDirectories(dir2, "Cache", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                {
                    if (!edge.Contains(s))
                        edge.Add(s);

                });
            }
            catch (Exception ex)
            {
                NewLogs.AddWarning(LogEntry.ActionType.FileClean, ex.Message);
            }

            try
            {
                Directory.EnumerateDirectories(dir2, "Service Worker", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                {
                    edge.Add(s);

                });
            }
            catch (Exception ex)
            {
                NewLogs.AddWarning(LogEntry.ActionType.FileClean, ex.Message);
            }

            try
            {
                Directory.EnumerateDirectories(dir2, "GPUCache", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                {
                    edge.Add(s);

                });
            }
            catch (Exception ex)
            {
                NewLogs.AddWarning(LogEntry.ActionType.FileClean, ex.Message);
            }

            try
            {
                Directory.EnumerateDirectories(dir2, "IndexedDB", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                {
                    edge.Add(s);
                });
            }
            catch (Exception ex)
            {
                NewLogs.AddWarning(LogEntry.ActionType.FileClean, ex.Message);
            }

            if (edge.Count != 0)
            {
                // One try covers the whole loop, so an error on any listed directory ends
                // collection at that point; rows already added stay in the bag.
                try
                {
                    foreach (var dir in edge)
                    {
                        // These are plain substring tests on the full path. For example, User
                        // Data\Profile 1\Cache qualifies, while a Cache folder under some other
                        // top-level folder of User Data does not unless its path contains
                        // ShaderCache.
                        bool isDefault = dir.Contains("Default") && !dir.Contains("Application Cache");
                        bool isProfi = dir.Contains("Profile") && !dir.Contains("Application Cache");
                        bool isShader = dir.Contains("ShaderCache");

                        if (isDefault || isProfi || isShader)
                        {
                            foreach (var file in Directory.EnumerateFiles(dir, "*.*", SearchOption.AllDirectories))
                            {

                                var info = new FileInfo(file);
                                fileCleanList.Add(new FileTabModel
                                {
                                    Type = 9,
                                    Name = info.Name,
                                    Size = SetSize(info.Length),
                                    SizeByte = info.Length,
                                    Path = info.DirectoryName + Path.DirectorySeparatorChar
                                });
                            }
                        }
                    }
                }
                catch (Exception )
                {
                }
            }
        }

        /// <summary>
        /// Lists every directory under User Data, then searches those whose path contains Default
        /// or Profile for the four history-related file names, adding matches as Type 10.
        /// </summary>
        private static void ScanFileEdgeHisto(ConcurrentBag<FileTabModel> fileCleanList, string userPath)
        {
            List<string> edgeHistory = new();
            long size;
            var dir = userPath + "\\Microsoft\\Edge\\User Data";

            try
            {
                // The *.* pattern matches every directory name, and the listing is recursive, so
                // the whole tree is collected before filtering.
                Directory.EnumerateDirectories(dir, "*.*", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                {
                    edgeHistory.Add(s);

                });
            }
            catch (Exception )
            {
            }

            if (edgeHistory.Count != 0)
            {
                List<string> edgeTemp = new();

                try
                {
                    foreach (var dir2 in edgeHistory)
                    {
                        // Each qualifying directory is searched recursively for exact file names,
                        // so Visited Links, Top Sites, History Provider Cache and Network Action
                        // Predictor are found at any depth below it.
                        if (dir2.Contains("Default"))
                        {
                            Directory.EnumerateFiles(dir2, "Visited Links", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                            {
                                edgeTemp.Add(s);
                            });

                            Directory.EnumerateFiles(dir2, "Top Sites", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                            {
                                edgeTemp.Add(s);
                            });
                            Directory.EnumerateFiles(dir2, "History Provider Cache", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                            {
                                edgeTemp.Add(s);
                            });

                            Directory.EnumerateFiles(dir2, "Network Action Predictor", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                            {
                                edgeTemp.Add(s);
                            });
                        }

                        if (dir2.Contains("Profile"))
                        {
                            Directory.EnumerateFiles(dir2, "Visited Links", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                            {
                                edgeTemp.Add(s);
                            });

                            Directory.EnumerateFiles(dir2, "Top Sites", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                            {
                                edgeTemp.Add(s);
                            });
                            Directory.EnumerateFiles(dir2, "History Provider Cache", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                            {
                                edgeTemp.Add(s);
                            });

                            Directory.EnumerateFiles(dir2, "Network Action Predictor", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                            {
                                edgeTemp.Add(s);
                            });
                        }
                    }
                }
                catch (Exception )
                {
                }

                string name = string.Empty;
                foreach (var file in edgeTemp)
                {
                    try
                    {
                        FileInfo info = new(file);
                        name = info.Name;
                        size = info.Length;
                        fileCleanList.Add(new FileTabModel { Type = 10, Name = name, Size = SetSize(size), SizeByte = size, Path = info.DirectoryName + Path.DirectorySeparatorChar });
                    }
                    catch (Exception )
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Same approach as ScanFileEdge, applied to the other browser's User Data tree, with rows
        /// stored as Type 11. Listing errors here are swallowed rather than logged.
        /// </summary>
        private static void ScanFileChrome(ConcurrentBag<FileTabModel> fileCleanList, string userPath)
        {
            List<string> chrome = new();
            var dir2 = userPath + "\\Google\\Chrome\\User Data";

            try
            {
                Directory.EnumerateDirectories(dir2, "Cache", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                {
                    chrome.Add(s);

                });
            }
            catch (Exception )
            {
            }

            try
            {
                Directory.EnumerateDirectories(dir2, "Service Worker", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                {
                    chrome.Add(s);

                });
            }
            catch (Exception )
            {
            }

            try
            {
                Directory.EnumerateDirectories(dir2, "GPUCache", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                {
                    chrome.Add(s);
                });
            }
            catch (Exception )
            {
            }

            try
            {
                Directory.EnumerateDirectories(dir2, "IndexedDB", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                {
                    chrome.Add(s);

                });
            }
            catch (Exception )
            {
            }


            // The same Default, Profile and ShaderCache path tests as ScanFileEdge decide which
            // found directories have their files listed.
            if (chrome.Count != 0)
            {
                try
                {
                    foreach (var dir in chrome)
                    {
                        bool isDefault = dir.Contains("Default") && !dir.Contains("Application Cache");
                        bool isProfi = dir.Contains("Profile") && !dir.Contains("Application Cache");
                        bool isShader = dir.Contains("ShaderCache");

                        if (isDefault || isProfi || isShader)
                        {
                            foreach (var file in Directory.EnumerateFiles(dir, "*.*", SearchOption.AllDirectories))
                            {
                                var info = new FileInfo(file);
                                fileCleanList.Add(new FileTabModel
                                {
                                    Type = 11,
                                    Name = info.Name,
                                    Size = SetSize(info.Length),
                                    SizeByte = info.Length,
                                    Path = info.DirectoryName + Path.DirectorySeparatorChar
                                });
                            }
                        }
                    }
                }
                catch (Exception )
                {
                }
            }
        }

        /// <summary>
        /// Same history search as ScanFileEdgeHisto, under the other browser's User Data tree, with
        /// rows stored as Type 12.
        /// </summary>
        private static void ScanFileChromeHisto(ConcurrentBag<FileTabModel> fileCleanList, string userPath)
        {
            List<string> chromeHistory = new();
            long size;
            var dir = userPath + "\\Google\\Chrome\\User Data";


            try
            {
                Directory.EnumerateDirectories(dir, "*.*", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                {
                    chromeHistory.Add(s);

                });
            }
            catch (Exception )
            {
            }

            if (chromeHistory.Count != 0)
            {
                List<string> chromeTemp = new();

                try
                {
                    foreach (var dir2 in chromeHistory)
                    {
                        if (dir2.Contains("Default"))
                        {
                            Directory.EnumerateFiles(dir2, "Visited Links", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                            {
                                chromeTemp.Add(s);
                            });

                            Directory.EnumerateFiles(dir2, "Top Sites", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                            {
                                chromeTemp.Add(s);
                            });

                            Directory.EnumerateFiles(dir2, "History Provider Cache", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                            {
                                chromeTemp.Add(s);
                            });

                            Directory.EnumerateFiles(dir2, "Network Action Predictor", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                            {
                                chromeTemp.Add(s);
                            });
                        }

                        if (dir2.Contains("Profile"))
                        {
                            Directory.EnumerateFiles(dir2, "Visited Links", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                            {
                                chromeTemp.Add(s);
                            });

                            Directory.EnumerateFiles(dir2, "Top Sites", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                            {
                                chromeTemp.Add(s);
                            });

                            Directory.EnumerateFiles(dir2, "History Provider Cache", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                            {
                                chromeTemp.Add(s);
                            });

                            Directory.EnumerateFiles(dir2, "Network Action Predictor", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                            {
                                chromeTemp.Add(s);
                            });
                        }
                    }
                }
                catch (Exception )
                {
                }

                string name = string.Empty;
                foreach (var file in chromeTemp)
                {
                    try
                    {
                        FileInfo info = new(file);
                        name = info.Name;
                        size = info.Length;
                        fileCleanList.Add(new FileTabModel { Type = 12, Name = name, Size = SetSize(size), SizeByte = size, Path = info.DirectoryName + Path.DirectorySeparatorChar });
                    }
                    catch (Exception )
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Adds Firefox's cache-like subdirectories (entries/, thumbnails/, jumpListCache/) found anywhere
        /// under the given root into target.
        /// </summary>
        private static void AddCacheDirs(string root, List<string> target)
        {
            // A null, empty or nonexistent root is ignored, so callers can pass paths without
            // checking them first.
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
            {
                return;
            }

            string[] names = { "entries", "thumbnails", "jumpListCache" };

            foreach (var name in names)
            {
                try
                {
                    foreach (var dir in Directory.EnumerateDirectories(root, name, System.IO.SearchOption.AllDirectories))
                    {
                        // The case-insensitive Contains keeps a directory reachable from two
                        // roots, such as a profile lying under the local root, from being listed
                        // twice.
                        if (!target.Contains(dir, StringComparer.OrdinalIgnoreCase))
                        {
                            target.Add(dir);
                        }
                    }
                }
                catch (Exception)
                {
                    // One unreadable profile shouldn't stop the scan of the others.
                }
            }
        }

        /// <summary>
        /// Adds every removable origin folder under each profile's storage\default, as judged by FirefoxStorageRules.
        /// </summary>
        private static void AddStorageOrigins(ConcurrentBag<FileTabModel> fileCleanList, List<string> profiles, List<string> whitelist)
        {
            // Each origin directory under a profile's storage\default becomes one row covering the
            // whole folder, with DeleteFolder set so that BeginDelete removes it recursively.
            foreach (var profile in profiles)
            {
                var storageRoot = Path.Combine(profile, "storage", "default");
                IEnumerable<string> entries;

                try
                {
                    if (!Directory.Exists(storageRoot))
                    {
                        continue;
                    }
                    // ToArray forces the listing inside the try, so an unreadable storage folder
                    // skips that profile instead of throwing in the loop below.
                    entries = Directory.EnumerateDirectories(storageRoot).ToArray();
                }
                catch (Exception)
                {
                    continue;
                }

                foreach (var dir in entries)
                {
                    // Re-checked at delete time by BeginDelete.
                    if (!FirefoxStorageRules.IsRemovableOrigin(dir, profiles, whitelist))
                    {
                        continue;
                    }

                    // The size is computed once, at scan time, for display and totals; it is not
                    // recomputed before deletion.
                    long size = FirefoxStorageRules.FolderSize(dir);
                    fileCleanList.Add(new FileTabModel
                    {
                        Type = 13,
                        Name = Path.GetFileName(dir),
                        Size = SetSize(size),
                        SizeByte = size,
                        Path = storageRoot + Path.DirectorySeparatorChar,
                        DeleteFolder = true
                    });
                }
            }
        }

        /// <summary>
        /// Builds the Type 13 cache rows from three sources: the entries, thumbnails and
        /// jumpListCache folders under the local root and each profile; removable storage origins
        /// through AddStorageOrigins; and shader-cache folders and webappsstore.sql* files from the
        /// roaming tree and the profiles. File paths go into a case-insensitive set, so a file
        /// reached from several directories yields one row.
        /// </summary>
        private static void ScanFileFireFox(ConcurrentBag<FileTabModel> fileCleanList, string userPath, string userPath2)
        {
            List<string> fireFox = new();
            List<string> fireRoaming = new List<string>();
            long size;
            var dir = userPath + "\\Mozilla\\Firefox";
            var dir2 = userPath2 + "\\Mozilla\\Firefox";

            // Every method that reads the whitelist normalises it the same way: each entry passes
            // NormalizeEntry, null results are dropped and duplicates are removed ordinally. This
            // way the scan and BeginDelete judge origins against identical lists.
            var cookieWhitelist = App.AppData.Options.FileClean.CookieWhitelist
                .Select(CookieWhitelist.NormalizeEntry)
                .Where(static d => d != null)
                .Distinct(StringComparer.Ordinal)
                .ToList();

            // The case-insensitive set serves the membership tests below. Each profile is also
            // added to the candidate list explicitly, so it is searched even when it does not lie
            // under dir2.
            var knownProfiles = new HashSet<string>(FirefoxProfiles.GetDirectories(), StringComparer.OrdinalIgnoreCase);
            var profiles = knownProfiles.ToList();

            // Cache folders are looked up under the local root and under every known profile, and
            // AddCacheDirs drops duplicates.
            AddCacheDirs(dir, fireFox);
            foreach (var profile in profiles)
            {
                AddCacheDirs(profile, fireFox);
            }

            // Storage origin rows go straight into the shared bag as folder rows and are not part
            // of the file set built below.
            AddStorageOrigins(fileCleanList, profiles, cookieWhitelist);

            try
            {
                if (Directory.Exists(dir2))
                {
                    // Every directory under the roaming root becomes a candidate; the shader-cache
                    // and Profiles tests below decide which of them are searched.
                    Directory.EnumerateDirectories(dir2, "*.*", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                    {
                        fireRoaming.Add(s);
                    });
                }
            }
            catch (Exception )
            {
            }

            foreach (var profile in profiles)
            {
                // The profile itself joins the list even if listing its subdirectories then fails.
                fireRoaming.Add(profile);
                try
                {
                    fireRoaming.AddRange(Directory.EnumerateDirectories(profile, "*.*", SearchOption.AllDirectories));
                }
                catch (Exception)
                {
                }
            }

            if (fireFox.Count != 0 || fireRoaming.Count != 0)
            {
                HashSet<string> fireFoxTemp = new(StringComparer.OrdinalIgnoreCase);

                string name = string.Empty;

                // One try covers both loops, so a listing error on one directory ends collection
                // at that point; files gathered so far still become rows below.
                try
                {
                    foreach (var dir3 in fireFox)
                    {
                        Directory.EnumerateFiles(dir3, "*.*", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                        {
                            fireFoxTemp.Add(s);
                        });
                    }

                    foreach (var dir3 in fireRoaming)
                    {
                        // HasSegments matches shader-cache only as a whole path component. Because
                        // every subdirectory is also in the list, nested folders are searched
                        // again, and the set absorbs the repeats.
                        if (HasSegments(dir3, "shader-cache"))
                        {
                            Directory.EnumerateFiles(dir3, "*.*", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                            {
                                fireFoxTemp.Add(s);
                            });
                        }

                        // Legacy localStorage database (webappsstore.sqlite) and its sidecar files.
                        if (dir3.Contains("Profiles") || knownProfiles.Contains(dir3))
                        {
                            foreach (var file in Directory.EnumerateFiles(dir3, "webappsstore.sql*", System.IO.SearchOption.AllDirectories))
                            {
                                if (!fireFoxTemp.Contains(file))
                                {
                                    fireFoxTemp.Add(file);
                                }
                            }
                        }
                    }
                }
                catch (Exception )
                {
                }

                // Rows are built only after collection ends, each file examined separately so that
                // a vanished file loses only its own row.
                foreach (var file in fireFoxTemp)
                {
                    try
                    {
                        FileInfo info = new(file);
                        name = info.Name;
                        size = info.Length;
                        fileCleanList.Add(new FileTabModel { Type = 13, Name = name, Size = SetSize(size), SizeByte = size, Path = info.DirectoryName + Path.DirectorySeparatorChar });
                    }
                    catch (Exception )
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Lists every cookie of each Firefox profile. Cookies protected by the whitelist are marked as such
        /// so they are shown but not deleted.
        /// </summary>
        private static void ScanFileFireFoxCookies(ConcurrentBag<FileTabModel> fileCleanList)
        {
            // Normalised the same way as in ScanFileFireFox and BeginDelete, so IsProtected sees
            // the entries that deletion later honours.
            var whitelist = App.AppData.Options.FileClean.CookieWhitelist
                .Select(CookieWhitelist.NormalizeEntry)
                .Where(static d => d != null)
                .Distinct(StringComparer.Ordinal)
                .ToList();

            foreach (var profile in FirefoxProfiles.GetDirectories())
            {
                IEnumerable<string> databases;
                try
                {
                    // Reads every cookies.sqlite at any depth under the profile; ToArray keeps a
                    // listing error inside the try, so only that profile is skipped.
                    databases = Directory.EnumerateFiles(profile, "cookies.sqlite", SearchOption.AllDirectories).ToArray();
                }
                catch (Exception)
                {
                    continue;
                }

                foreach (var dbPath in databases)
                {
                    try
                    {
                        // One row per cookie. Path holds the database file itself, not a
                        // directory, and CookieId, CookieHost and CookieName identify the cookie
                        // so that BeginDelete can remove exactly those rows.
                        foreach (var row in CookieWhitelist.ListCookies(dbPath))
                        {
                            bool isProtected = CookieWhitelist.IsProtected(row.Host, row.Name, whitelist);
                            // For host h and name n the label reads "h  —  n". A partitioned
                            // cookie gets "  ·  " and its partition site appended, and a protected
                            // one gets the localised kept note.
                            var label = row.Host + "  —  " + row.Name;
                            if (row.PartitionSite != null)
                            {
                                label += "  ·  " + row.PartitionSite;
                            }
                            if (isProtected)
                            {
                                label += "  — " + Loc.T("File_CookieKept");
                            }

                            // Protected cookies are still listed so the user can see what the
                            // whitelist keeps; RunSilentCleanAsync leaves them unchecked and
                            // BeginDelete filters them out.
                            fileCleanList.Add(new FileTabModel
                            {
                                Type = 16,
                                Name = label,
                                Size = SetSize(row.Bytes),
                                SizeByte = row.Bytes,
                                Path = dbPath,
                                CookieId = row.Id,
                                CookieHost = row.Host,
                                CookieName = row.Name,
                                CookieProtected = isProtected
                            });
                        }
                    }
                    catch (Exception)
                    {
                        // Locked or corrupt database: skip it, keep scanning the rest.
                    }
                }
            }
        }

        /// <summary>
        /// Collects formhistory.sql* and places.sqlite from the roaming application data tree and
        /// the known profiles as Type 14 history rows. BeginDelete later prunes places.sqlite in
        /// place rather than deleting it, while the formhistory files are deleted.
        /// </summary>
        private static void ScanFileFireFoxHisto(ConcurrentBag<FileTabModel> fileCleanList, string userPath)
        {
            List<string> fireRoaming = new List<string>();
            long size;
            var dir = userPath + "\\Mozilla\\Firefox";

            try
            {
                if (Directory.Exists(dir))
                {
                    Directory.EnumerateDirectories(dir, "*.*", SearchOption.AllDirectories).ToList<string>().ForEach((s) =>
                    {
                        fireRoaming.Add(s);
                    });
                }
            }
            catch (Exception )
            {
            }

            // Profiles are added explicitly, so they are searched even when their paths do not lie
            // under the roaming root.
            var profiles = FirefoxProfiles.GetDirectories();
            var knownProfiles = new HashSet<string>(profiles, StringComparer.OrdinalIgnoreCase);

            foreach (var profile in knownProfiles)
            {
                fireRoaming.Add(profile);
            }


            if (fireRoaming.Count != 0)
            {
                List<string> fireFoxHistory = new();

                string name = string.Empty;

                try
                {
                    foreach (var dir2 in fireRoaming)
                    {
                        // Only directories whose path contains Profiles, or that are known
                        // profiles, are searched. The List.Contains checks keep a file reached
                        // from both a parent and a child directory from being added twice.
                        if (dir2.Contains("Profiles") || knownProfiles.Contains(dir2))
                        {
                            foreach (var file in Directory.EnumerateFiles(dir2, "formhistory.sql*", System.IO.SearchOption.AllDirectories))
                            {
                                if (!fireFoxHistory.Contains(file))
                                {
                                    fireFoxHistory.Add(file);
                                }
                            }

                            // places.sqlite is matched exactly, so its -wal and -shm files are not
                            // listed, whereas the formhistory pattern also picks up its sidecar
                            // files.
                            foreach (var file in Directory.EnumerateFiles(dir2, "places.sqlite", System.IO.SearchOption.AllDirectories))
                            {
                                if (!fireFoxHistory.Contains(file))
                                {
                                    fireFoxHistory.Add(file);
                                }
                            }
                        }
                    }
                }
                catch (Exception )
                {
                }

                foreach (var file in fireFoxHistory)
                {
                    try
                    {
                        FileInfo info = new(file);
                        name = info.Name;
                        size = info.Length;
                        fileCleanList.Add(new FileTabModel { Type = 14, Name = name, Size = SetSize(size), SizeByte = size, Path = info.DirectoryName + Path.DirectorySeparatorChar });
                    }
                    catch (Exception ex)
                    {
                        NewLogs.AddWarning(LogEntry.ActionType.FileClean, ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Converts bytes to string
        /// </summary>
        public static string SetSize(decimal length)
        {

            // Divides by 1024 while the value is at least 1024, overwriting the label each time,
            // so the last step that applies picks the unit; values are rounded to two decimals.
            // For example, 1023 gives "1023 Byte", 1536 gives "1.5 KB", and 5,242,880 becomes 5120
            // KB and then "5 MB". A thousand terabytes or more stays in TB.
            string vs = string.Empty;
            if (length < new decimal(1024))
            {
                vs = length.ToString() + " Byte";
            }

            if (length >= new decimal(1024))
            {
                length /= new decimal(1024);
                vs = Math.Round(length, 2).ToString() + " KB";
            }
            if (length >= new decimal(1024))
            {
                length /= new decimal(1024);
                vs = Math.Round(length, 2).ToString() + " MB";
            }
            if (length >= new decimal(1024))
            {
                length /= new decimal(1024);
                vs = Math.Round(length, 2).ToString() + " GB";
            }
            if (length >= new decimal(1024))
            {
                length /= new decimal(1024);
                vs = Math.Round(length, 2).ToString() + " TB";
            }
            return vs;
        }

        /// <summary>
        /// Ajust the Selected Checked File sizes and directs the total bytes to the ConvertSize function
        /// </summary>
        public static void AjustSize(FileTabViewModel viewModel)
        {
            // size sums every row and size2 only the unchecked rows, so their difference is the
            // checked total. For example, rows of 300 and 200 checked bytes plus 100 unchecked
            // give 600 - 100 = 500 bytes. The loop runs over a ToArray snapshot of the list.
            ulong size = 0;
            long size2 = 0;

            foreach (var item in viewModel.FileCleanView.ToArray())
            {
                if (!item.Check)
                    size2 += item.SizeByte;

                size += (ulong)item.SizeByte;
            }
            viewModel.TotalFileSize = SetSize(size - (ulong)size2);
        }

        /// <summary>
        /// Ajust Total Size to the Bottom Bar value
        /// </summary>
        private static void TotalSize(FileTabViewModel viewModel)
        {
            // Sums every row regardless of its check state, for the total shown in the bottom bar.
            ulong size = 0;

            foreach (var item in viewModel.FileCleanView.ToArray())
            {
                size += (ulong)item.SizeByte;
            }

            viewModel.TotalSpace = SetSize(size);
        }

        /// <summary>
        /// Deletes Checked Files
        /// </summary>
        /// <param name="viewModel"></param>
        private static void BeginDelete(FileTabViewModel viewModel)
        {
            // Order matters. The cache task and the update service are stopped first and SQLite is
            // loaded. Recycle bins are emptied outside impersonation, and cookies and all other
            // rows are handled inside it. Finally the cache task is restarted and the outcome is
            // logged.
            List<string> deleted = new();
            // deleted and delError gather one line per success and per failure; both are written
            // to the log at the end, and delError also drives the failure message box.
            List<string> delError = new();
            var cookieWhitelist = App.AppData.Options.FileClean.CookieWhitelist
                .Select(CookieWhitelist.NormalizeEntry)
                .Where(static d => d != null)
                .Distinct(StringComparer.Ordinal)
                .ToList();
            // Read once, so every storage-origin recheck below uses the same profile list.
            var firefoxProfiles = FirefoxProfiles.GetDirectories();

            // Decided by the option, not by whether any Type 8 row is checked, so while the option
            // is on the task is ended and restarted on every delete.
            if (App.AppData.Options.FileClean.IExplorerHisto)
                StopCacheTask();

            // The loops iterate this snapshot because handled rows are removed from FileCleanView
            // while they run.
            var files = viewModel.FileCleanView.ToArray();

            // The update service is stopped at most once, and only when at least one Type 2 row is
            // checked; this method does not restart it.
            if (App.AppData.Options.FileClean.WinUpdate)
            {
                foreach (var item in files.Where(x => x.Type == 2))
                {
                    if (item.Check)
                    {
                        StopWinUpdate();
                        break;
                    }
                }
            }

            // Load the SQLite library before impersonation starts.
            WarmUpSqlite(files);

            // Recycle Bin rows are emptied per drive, outside the impersonation block.
            foreach (var item in files.Where(x => x.Check && x.Type == 17))
            {
                // RecycleBin.Empty returns null on success or an error text otherwise. Only a bin
                // that emptied leaves the list, so a failed one stays visible and checked.
                var err = RecycleBin.Empty(item.Path);
                if (err == null)
                {
                    deleted.Add("Recycle Bin " + item.Path + " (" + item.Size + ")");
                    viewModel.FileCleanView.Remove(item);
                }
                else
                {
                    delError.Add("Recycle Bin " + item.Path + " : " + err);
                }
            }

            ImpersonateUser.RunImpersonatedSystem(() =>
            {
                // Cookie rows are deleted per database in one batch each, so the other cookies survive.
                foreach (var group in files.Where(x => x.Check && x.Type == 16 && !x.CookieProtected && !string.IsNullOrEmpty(x.Path))
                    .GroupBy(x => x.Path, StringComparer.OrdinalIgnoreCase))
                {
                    try
                    {
                        // All checked, unprotected cookies of one database go to DeleteCookies in
                        // a single call, and the returned count goes to the log. On an exception
                        // the whole group stays in the list and the loop moves on to the next
                        // database.
                        int removed = CookieWhitelist.DeleteCookies(group.Key, group.Select(x => (x.CookieId, x.CookieHost, x.CookieName)).ToList());
                        deleted.Add(group.Key + " (" + removed.ToString() + " cookie(s) removed)");
                    }
                    catch (Exception ex)
                    {
                        delError.Add(group.Key + " : " + ex.Message);
                        continue;
                    }

                    foreach (var item in group)
                    {
                        viewModel.FileCleanView.Remove(item);
                    }
                }

                // Every remaining checked row other than cookies and recycle bins is routed by
                // name and flags. A row whose target no longer exists skips straight to being
                // removed from the list.
                foreach (var item in files.Where(x => x.Check && x.Type != 16 && x.Type != 17))
                {
                    // Path + Name must name an existing file or folder, and a blank name is never
                    // acted on.
                    if (!string.IsNullOrWhiteSpace(item.Name) && (File.Exists(item.Path + item.Name) || Directory.Exists(item.Path + item.Name)))
                    {
                        // places.sqlite is never deleted; it is pruned so that bookmarks and their
                        // origins survive.
                        if (item.Name.Equals("places.sqlite", StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                // Create a connection to places.sqlite
                                var builder = new SqliteConnectionStringBuilder { DataSource = item.Path + item.Name, Pooling = false };
                                // Pooling is turned off in the builder above, so disposing this
                                // connection releases the file instead of keeping it in a pool.
                                using var connection = new SqliteConnection(builder.ToString());
                                connection.Open();

                                // Identify unbookmarked origins so metadata can be cleaned
                                List<int> unbookmarkedOriginIds = new();
                                using (var command = connection.CreateCommand())
                                {
                                    // Returns the origin of every place that has no bookmark and
                                    // whose origin has no bookmarked place at all. For example, if
                                    // origin A holds place 1 (bookmarked) and place 2, and origin
                                    // B holds place 3, only B's id comes back, so place 2 survives
                                    // alongside its bookmarked sibling. An origin appears once per
                                    // matching place, which the later IN list tolerates.
                                    command.CommandText = @"
										SELECT origin_id 
										FROM moz_places p1 
										WHERE id NOT IN (
											SELECT DISTINCT p.id 
											FROM moz_places p 
											INNER JOIN moz_bookmarks b ON p.id = b.fk
										) 
										AND NOT EXISTS (
											SELECT 1 
											FROM moz_places p2 
											WHERE p2.origin_id = p1.origin_id 
											AND p2.id IN (
												SELECT DISTINCT p.id 
												FROM moz_places p 
												INNER JOIN moz_bookmarks b ON p.id = b.fk
											)
										);
    ";
                                    using var reader = command.ExecuteReader();
                                    while (reader.Read())
                                    {
                                        unbookmarkedOriginIds.Add(reader.GetInt32(0));
                                    }
                                }

                                // The database is changed only when at least one such origin was
                                // found.
                                if (unbookmarkedOriginIds.Count > 0)
                                {
                                    // The four deletes share one transaction, so either all of
                                    // them apply or, if one throws before Commit, none do.
                                    using (var transaction = connection.BeginTransaction())
                                    {
                                        // Delete all visit history
                                        using (var command = connection.CreateCommand())
                                        {
                                            // Removes every visit, including visits to bookmarked
                                            // places; the bookmarks and their places remain.
                                            command.CommandText = @"DELETE FROM moz_historyvisits;";
                                            command.ExecuteNonQuery();

                                            // Delete unbookmarked places
                                            command.CommandText = @"
											DELETE FROM moz_places 
											WHERE id NOT IN (
												SELECT DISTINCT p.id 
												FROM moz_places p 
												INNER JOIN moz_bookmarks b ON p.id = b.fk
											) 
											AND NOT EXISTS (
												SELECT 1 
												FROM moz_places p2 
												WHERE p2.origin_id = moz_places.origin_id 
												AND p2.id IN (
													SELECT DISTINCT p.id 
													FROM moz_places p 
													INNER JOIN moz_bookmarks b ON p.id = b.fk
												)
											);
										";
                                            // Uses the same place filter as the SELECT above, so
                                            // the places removed belong exactly to the origins
                                            // collected earlier.
                                            command.ExecuteNonQuery();

                                            // Delete unbookmarked origins
                                            command.CommandText = "DELETE FROM moz_origins WHERE id IN (" + string.Join(",", unbookmarkedOriginIds) + ");";
                                            // The ids are integers read back from the database and
                                            // joined into the IN list. Origins are deleted after
                                            // their places, so no remaining place still refers to
                                            // them.
                                            command.ExecuteNonQuery();

                                            // Delete autocomplete history
                                            command.CommandText = @"DELETE FROM moz_inputhistory;";
                                            // Typed-input history is cleared entirely, like the
                                            // visits.
                                            command.ExecuteNonQuery();
                                        }

                                        transaction.Commit();
                                    }

                                    // Reclaim deleted space from db
                                    using (var command = connection.CreateCommand())
                                    {
                                        // VACUUM runs after the commit because SQLite refuses it
                                        // inside a transaction; it rewrites the file so the freed
                                        // pages are given back to the disk.
                                        command.CommandText = @"VACUUM;";
                                        command.ExecuteNonQuery();
                                    }
                                }

                                // Close the connection
                                connection.Close();
                            }
                            catch (Exception ex)
                            {
                                // A locked or unreadable database lands here, and the row is still
                                // taken off the list below.
                                delError.Add(ex.Message);
                            }
                        }
                        // With a whitelist, cookies.sqlite is cleaned host by host instead of being deleted.
                        else if (cookieWhitelist.Count > 0 && IsFirefoxCookieDb(item.Name))
                        {
                            try
                            {
                                // With a whitelist, the cookie database is cleaned host by host
                                // and kept; the tuple gives the hosts removed and the hosts kept
                                // for the log line.
                                var (removed, kept) = CookieWhitelist.CleanFirefox(item.Path + item.Name, cookieWhitelist);
                                deleted.Add(item.Path + item.Name + " (" + removed.ToString() + " cookie host(s) removed, " + kept.ToString() + " kept by whitelist)");
                            }
                            catch (Exception ex)
                            {
                                delError.Add(item.Path + item.Name + " : " + ex.Message);
                            }
                        }
                        // Storage origin folders are removed recursively after checking again that they may go.
                        else if (item.DeleteFolder)
                        {
                            var folderPath = item.Path + item.Name;
                            try
                            {
                                // Rechecked against the current profiles and whitelist because a
                                // folder's status can change between scan and delete; a folder
                                // that is no longer removable is reported as skipped.
                                if (FirefoxStorageRules.IsRemovableOrigin(folderPath, firefoxProfiles, cookieWhitelist))
                                {
                                    Directory.Delete(folderPath, recursive: true);
                                    deleted.Add(folderPath);
                                }
                                else
                                {
                                    delError.Add(folderPath + " : skipped (no longer safe to remove)");
                                }
                            }
                            catch (Exception ex)
                            {
                                delError.Add(folderPath + " : " + ex.Message);
                            }
                        }
                        // The -wal/-shm files of a whitelist-cleaned cookie database are left alone.
                        else if (!(cookieWhitelist.Count > 0 && IsFirefoxCookieSidecar(item.Name)))
                        {
                            try
                            {
                                // Files are deleted directly. A directory is removed only when
                                // empty, because Directory.Delete without recursion throws on a
                                // non-empty one, which suits the empty-folder rows from
                                // AddEmptyDirectories.
                                if (File.Exists(item.Path + item.Name))
                                {
                                    File.Delete(item.Path + item.Name);
                                }
                                else if (Directory.Exists(item.Path + item.Name))
                                {
                                    Directory.Delete(item.Path + item.Name);
                                }

                                deleted.Add(item.Path + item.Name);
                            }
                            catch (Exception ex)
                            {
                                delError.Add(ex.Message);
                            }
                        }
                    }
                    // Every routed row leaves the list whether it succeeded, failed or was
                    // skipped. Failures are recorded in delError, and a file that failed to delete
                    // is found again on the next scan.
                    viewModel.FileCleanView.Remove(item);
                }
            });

            // Restarted whenever the option is on, mirroring the earlier StopCacheTask call.
            if (App.AppData.Options.FileClean.IExplorerHisto)
                RunCacheTask();

            // The busy animation is switched off here, so both DeleteFiles and the scheduled path
            // end with it hidden.
            viewModel.AnimationStart = false;
            viewModel.AnimationVisibility = Visibility.Hidden;

            var delCount = deleted.Count;
            var delCountError = delError.Count;

            if (delCount > 0)
            {
                // The header line is inserted after counting, so delCount covers only the item
                // lines.
                deleted.Insert(0, $"{delCount} File(s) Removed:");

                NewLogs.AddMessages(LogEntry.ActionType.FileClean, deleted);
            }

            if (delCountError > 0)
            {
                delError.Insert(0, $"{delCountError} File(s) couldn't be Removed:");

                NewLogs.AddWarnings(LogEntry.ActionType.FileClean, delError);

                // Failures are logged as warnings in every mode, but the message box appears only
                // in interactive runs.
                if (!SilentMode)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        _ = MessageBox.Show(Application.Current.MainWindow, delCountError.ToString() + " File(s) couldn't be Deleted." + Environment.NewLine + "File(s) that failed to be deleted will reappear in the next search.");
                    }));
                }
            }
        }

        /// <summary>
        /// Opens a throwaway in-memory SQLite connection before impersonation starts, when a cookie
        /// whitelist exists or a places.sqlite item is checked.
        /// </summary>
        private static void WarmUpSqlite(IEnumerable<FileTabModel> items)
        {
            // Needed when a whitelist exists, since cookie cleaning then opens SQLite databases,
            // or when a checked row's name starts with places.sqlite, which also matches its -wal
            // and -shm files.
            bool needed = App.AppData.Options.FileClean.CookieWhitelist.Count > 0 ||
                          items.Any(i => i.Check && !string.IsNullOrWhiteSpace(i.Name) && i.Name.StartsWith("places.sqlite", StringComparison.OrdinalIgnoreCase));
            if (!needed)
            {
                return;
            }

            try
            {
                // An in-memory database touches no file, and opening and closing it is enough to
                // load the library. Failures are ignored because the real opens later report their
                // own errors.
                using var connection = new SqliteConnection("Data Source=:memory:");
                connection.Open();
                connection.Close();
            }
            catch (Exception)
            {
                // Best effort only.
            }
        }

        /// <summary>
        /// True when path contains segments[0], segments[1], ... as consecutive path components
        /// (ordinal, case-insensitive). Matches whole directory names, never substrings.
        /// </summary>
        private static bool HasSegments(string path, params string[] segments)
        {
            if (string.IsNullOrEmpty(path) || segments.Length == 0)
            {
                return false;
            }

            // Splits on both separator characters, so mixed slashes work; empty parts from doubled
            // separators simply never match a segment.
            string[] parts = path.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            // Slides a window of segments.Length over the parts. For example,
            // "profile\shader-cache\0" with segment shader-cache matches at index 1, while
            // "profile\old-shader-cache" does not, because only whole components are compared.
            for (int start = 0; start + segments.Length <= parts.Length; start++)
            {
                bool match = true;
                for (int i = 0; i < segments.Length; i++)
                {
                    if (parts[start + i].Equals(segments[i], StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    match = false;
                    break;
                }

                if (match)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True for the main Firefox cookie database file.
        /// </summary>
        private static bool IsFirefoxCookieDb(string name)
        {
            // Exact, case-insensitive match, so the -wal and -shm files are not included here;
            // IsFirefoxCookieSidecar covers them.
            return name.Equals("cookies.sqlite", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True for the -wal/-shm files that belong to the Firefox cookie database.
        /// </summary>
        private static bool IsFirefoxCookieSidecar(string name)
        {
            return name.Equals("cookies.sqlite-wal", StringComparison.OrdinalIgnoreCase) ||
                   name.Equals("cookies.sqlite-shm", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Removes empty directories under the user TEMP folder, deepest first, adding each removal
        /// or error message to the caller's lists.
        /// </summary>
        private static void CleanUserTempFolders(List<string> deleted, List<string> delError)
        {
            // GetDirectories lists the whole tree up front, and sorting by descending path length
            // puts children before parents. For example, temp\a\b is tried before temp\a, so if b
            // was a's only entry, a is empty by its turn and goes too.
            var userTempMainFolder = Directory.GetDirectories(_appUserTempPath, "*", SearchOption.AllDirectories)
                .OrderByDescending(d => d.Length);

            foreach (var current in userTempMainFolder)
            {
                try
                {
                    // Existence is checked again because the list was fixed before any directory
                    // was removed.
                    if (Directory.Exists(current))
                    {
                        if (!Directory.EnumerateFileSystemEntries(current).Any())
                        {
                            Directory.Delete(current);
                            deleted.Add(current);

                        }
                    }
                }
                catch (Exception ex)
                {
                    delError.Add(ex.Message);
                }
            }
        }

        /// <summary>
        /// Stops CacheTask service
        /// </summary>
        private static void StopCacheTask()
        {
            // Ends the CacheTask scheduled task through schtasks /END and waits at most five
            // seconds; if it takes longer, the deletion proceeds anyway.
            var taskname = "\\Microsoft\\Windows\\Wininet\\CacheTask";

            var pStop = new ProcessStartInfo()
            {
                UseShellExecute = false,
                Verb = "runas",
                FileName = "SCHTASKS.exe",
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = " /END /TN " + taskname
            };

            using Process process = Process.Start(pStop);
            process.WaitForExit(5000);
        }

        /// <summary>
        /// Starts CacheTask service
        /// </summary>
        private static void RunCacheTask()
        {
            // Starts the same task again through schtasks /RUN, without waiting for schtasks to
            // exit.
            var taskname = "\\Microsoft\\Windows\\Wininet\\CacheTask";

            var pRun = new ProcessStartInfo()
            {
                UseShellExecute = false,
                Verb = "runas",
                FileName = "SCHTASKS.exe",
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = " /RUN /TN " + taskname
            };

            Process.Start(pRun)?.Dispose();
        }

        /// <summary>
        /// Stops Windows Update service
        /// </summary>
        private static void StopWinUpdate()
        {

            // Stops the wuauserv service with net stop and waits at most ten seconds before the
            // deletes continue; nothing in this class starts it again.
            var pStop = new ProcessStartInfo()
            {
                UseShellExecute = false,
                Verb = "runas",
                FileName = "net.exe",
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = " stop wuauserv"
            };

            using Process process = Process.Start(pStop);
            process.WaitForExit(10000);
        }
    }
}
