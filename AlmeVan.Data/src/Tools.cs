/*
 * Runs each maintenance action the view models ask for, mostly by starting a hidden system tool
 * (DISM, sfc, bcdedit, powercfg, sc) or by editing the registry, WMI or files directly.
 * Long-running tools are run synchronously on a background thread: redirected output lines are
 * parsed into the view model's progress and result text, and log writes are sent to the UI thread
 * through the dispatcher. The WinSxS cleanup shares a view model field between the runner and its
 * output handler, so it is the only instance-level path. TrimAsync and TrayNotification.ShowAsync
 * return tasks, and failures are reported as values or swallowed rather than thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using static System.Environment;
using AlmeVan.Data.Models;
using static AlmeVan.Data.MyRegistry;
using static AlmeVan.Data.Win32.ACL.Priviliges;
using static AlmeVan.Data.Win32Native;
using Process = System.Diagnostics.Process;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;
using SearchOption = System.IO.SearchOption;

namespace AlmeVan.Data;

internal class Tools
{
    /// <summary>
    /// Outcome of a single partition TRIM pass. Distinguishing "filesystem unsupported" from
    /// "got an error back" lets the UI report an accurate status, a missing TRIM is not the
    /// same as a failed TRIM.
    /// </summary>
    public enum TrimResult
    {
        Success,
        /// <summary>
        /// Returned when the drive's format is blank or is anything other than NTFS or ReFS. This
        /// includes drives that are not ready, whose format is read as empty.
        /// </summary>
        UnsupportedFilesystem,
        Failed,
    }

    //DISM restore + SFC repair
    public static void RunRepairProcess(ViewModels.RepairTabViewModel viewModel) {
        // Version 6.2 is Windows 8. Older systems take the SFC-only branch, because DISM is not
        // run there.
        if (!OperatingSystem.IsWindowsVersionAtLeast(6, 2, 0, 0)) {
            // This method blocks on child processes, so it is expected off the UI thread, and
            // every log write is marshalled through Dispatcher.Invoke.
            Application.Current.Dispatcher.Invoke(() =>
            {
                NewLogs.AddMessage(LogEntry.ActionType.Repair, "SFC Repair started, DISM skipped (Windows 7).");
            });

            viewModel.RepairResult = "Skipping Task 1 (Windows 7)." + NewLine;
            SfcTask(viewModel);

            Application.Current.Dispatcher.Invoke(() =>
            {
                NewLogs.AddMessage(LogEntry.ActionType.Repair, "SFC Repair ended.");
            });
            return;
        }

        Application.Current.Dispatcher.Invoke(() =>
        {
            NewLogs.AddMessage(LogEntry.ActionType.Repair, "Started Restore and Repair Tasks (DISM and SFC).");
            NewLogs.AddMessage(LogEntry.ActionType.Repair, "DISM Restore started.");
        });

        viewModel.RepairName = "Running Task : 1 of 2 ...";
        viewModel.RepairResult = "Executing Task 1 of 2 (DISM) please wait ..." + NewLine;

        // With output redirected, the parameterless WaitForExit also waits for the asynchronous
        // output stream to reach end of file. Every DISM line has therefore been handled before
        // the handler is detached and SFC starts.
        using (var process = new Process()) {
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.Verb = "runas";
            process.StartInfo.FileName = "DISM.exe";
            process.StartInfo.Arguments = " /Online /Cleanup-image /Restorehealth";
            process.StartInfo.RedirectStandardOutput = true;

            // The lambda captures the view model so the static handler can update it. It is kept
            // in a variable so the same delegate can be unsubscribed afterwards.
            DataReceivedEventHandler handler = (sender, e) => Dism_OutputDataReceived(viewModel, e);
            process.OutputDataReceived += handler;
            process.Start();
            process.BeginOutputReadLine();
            process.WaitForExit();
            process.CancelOutputRead();
            process.OutputDataReceived -= handler;
        }

        Application.Current.Dispatcher.Invoke(() =>
        {
            NewLogs.AddMessage(LogEntry.ActionType.Repair, "DISM Restore ended.");
            NewLogs.AddMessage(LogEntry.ActionType.Repair, "SFC Repair started.");
        });

        SfcTask(viewModel);
        // SFC's own progress parsing may leave the bar short of the end, so it is forced to 100
        // once both tasks have finished.
        viewModel.ProgressBar = 100;

        Application.Current.Dispatcher.Invoke(() =>
        {
            NewLogs.AddMessage(LogEntry.ActionType.Repair, "SFC Repair ended.");
            NewLogs.AddMessage(LogEntry.ActionType.Repair, "DISM and SFC tasks ended.");
        });
    }

    private static void SfcTask(ViewModels.RepairTabViewModel viewModel) {
        viewModel.RepairName = "Executing Task : 2 of 2 (SFC) please wait ...";
        // Resets the progress bar and the duplicate-line memory in Backup, so earlier DISM output
        // cannot suppress the first SFC line.
        viewModel.ProgressBar = 0;
        viewModel.Backup = string.Empty;
        viewModel.RepairResult += NewLine + "Task 2 of 2 :" + NewLine;

        using (var process = new Process()) {
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.Verb = "runas";
            process.StartInfo.Arguments = " /scannow";
            process.StartInfo.FileName = "sfc.exe";
            process.StartInfo.RedirectStandardOutput = true;

            // .NET only exposes code page 437 after CodePagesEncodingProvider is registered.
            // Registering it again on later calls is harmless.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // sfc output is decoded with code page 437 below Windows 8 and as UTF-16
            // (Encoding.Unicode) from Windows 8 on. With the wrong encoding the lines arrive as
            // garbled text.
            if (!OperatingSystem.IsWindowsVersionAtLeast(6, 2, 0, 0))
                process.StartInfo.StandardOutputEncoding = Encoding.GetEncoding(437);
            else
                process.StartInfo.StandardOutputEncoding = Encoding.Unicode;

            DataReceivedEventHandler handler = (sender, e) => Sfc_OutputDataReceived(viewModel, e);
            process.OutputDataReceived += handler;
            process.Start();
            process.BeginOutputReadLine();
            process.WaitForExit();
            process.CancelOutputRead();
            process.OutputDataReceived -= handler;
        }

        viewModel.RepairName = "Completed";
    }

    /// <summary>
    /// Any line containing a percent sign drives the progress bar and is never added to the result
    /// text. For example, "[=====  25.3%  ]" yields the first digit run "25", so the bar shows 25.
    /// </summary>
    private static void Dism_OutputDataReceived(ViewModels.RepairTabViewModel viewModel, DataReceivedEventArgs e) {
        if (string.IsNullOrEmpty(e.Data))
            return;

        if (e.Data.Contains('%')) {
            viewModel.ProgressBar = int.Parse(System.Text.RegularExpressions.Regex.Match(e.Data, @"\d+").Value);
            viewModel.RepairName = "Running Task : 1 of 2 ... " + viewModel.ProgressBar + "%";
        }

        // The final 100.0% line is the only percentage line kept in the result, followed by the
        // DISM log folder path.
        if (e.Data.Contains("100.0%"))
            viewModel.RepairResult += e.Data + NewLine + "DISM logs are located in " +
                GetFolderPath(SpecialFolder.Windows) + @"\Logs\DISM" + NewLine;

        if (!e.Data.Contains('%'))
            viewModel.RepairResult += e.Data + NewLine;
    }

    /// <summary>
    /// The handler strips every non-digit from a percent line and keeps the last two digits. For
    /// example, "Verification 45% complete." becomes "45", which gives 45.
    /// </summary>
    private static void Sfc_OutputDataReceived(ViewModels.RepairTabViewModel viewModel, DataReceivedEventArgs e) {
        if (string.IsNullOrEmpty(e.Data))
            return;

        if (e.Data.Contains('%')) {
            string digits = System.Text.RegularExpressions.Regex.Replace(e.Data, @"\D", "");
            int percent = Convert.ToInt32(digits.Substring(Math.Max(0, digits.Length - 2)));
            viewModel.ProgressBar = percent;
            viewModel.RepairName = "Running Task : 2 of 2 ... " + viewModel.ProgressBar + "%";
        }

        // sfc repeats identical lines, so a line is processed only when it differs from the
        // previous one stored in Backup.
        if (e.Data != viewModel.Backup) {
            if (e.Data.Contains("100%"))
                viewModel.RepairResult += e.Data + NewLine;

            if (!e.Data.Contains('%'))
                viewModel.RepairResult += e.Data + NewLine;

            viewModel.Backup = e.Data;
        }
    }

    /// <summary>
    /// Runs synchronously inside the Task.Run started by WinsxsCleanup. It stores the view model in
    /// a field because the output handler has the standard event signature and cannot receive it as
    /// a parameter.
    /// </summary>
    private void RunWinsxsProcess(ViewModels.ToolsTabViewModel viewModel) {
        _toolsTabViewModel = viewModel;
        viewModel.WinsxsResult = string.Empty;

        var process = new Process
        {
            StartInfo = {
                UseShellExecute = false,
                CreateNoWindow = true,
                Verb = "runas",
                FileName = "DISM.exe",
                Arguments = " /online /Cleanup-Image /StartComponentCleanup /ResetBase",
                RedirectStandardOutput = true
            }
        };

        process.OutputDataReceived += DismWinsxs_OutputDataReceived;
        process.Start();
        process.BeginOutputReadLine();
        process.WaitForExit();
        process.CancelOutputRead();
        process.OutputDataReceived -= DismWinsxs_OutputDataReceived;
        process.Close();

        // Every appended line ends with NewLine, so the trailing break is trimmed before the text
        // is written to the log file.
        viewModel.WinsxsResult = viewModel.WinsxsResult.TrimEnd();
        viewModel.ProgressBarWinsxs = 100;
        viewModel.WinsxsName = "Completed";

        // Runs on a worker thread, so this log write goes through the dispatcher. The "started"
        // message in WinsxsCleanup is written directly on the calling thread.
        Application.Current.Dispatcher.Invoke(() =>
        {
            NewLogs.AddMessage(LogEntry.ActionType.Tools, "DISM WinSxS Folder Cleanup ended.");
        });

        process.Dispose();
    }

    /// <summary>
    /// Follows the same parsing rules as the DISM repair handler: the first digit run of a percent
    /// line sets progress, and only lines without a percent sign reach WinsxsResult.
    /// </summary>
    private void DismWinsxs_OutputDataReceived(object sender, DataReceivedEventArgs e) {
        if (string.IsNullOrEmpty(e.Data))
            return;

        if (e.Data.Contains('%')) {
            _toolsTabViewModel.ProgressBarWinsxs = int.Parse(System.Text.RegularExpressions.Regex.Match(e.Data, @"\d+").Value);
            _toolsTabViewModel.WinsxsName = "Running Task ... " + _toolsTabViewModel.ProgressBarWinsxs + "%";
        }

        if (!e.Data.Contains('%'))
            _toolsTabViewModel.WinsxsResult += e.Data + NewLine;
    }

    public static void EmptyStandbyList() {
        var win32Native = new Win32_NtSetSystemInformation();
        // The privilege is added to the process token before the standby cache call. Without it,
        // that system call is refused.
        AddPriviliges("SeProfileSingleProcessPrivilege");
        win32Native.ClearStandbyCache();
        NewLogs.AddMessage(LogEntry.ActionType.Tools, "(Standby List) memory cleared.");
        MessageBox.Show("Standby List memory has been cleared.");
    }

    public static void SetBcdDefault() {
        string[] commands =
        [
            "/deletevalue disabledynamictick",
            "/deletevalue useplatformclock",
            "/deletevalue useplatformtick",
            "/deletevalue tscsyncpolicy"
        ];

        // Each value is deleted by its own bcdedit run. An exception on one command is swallowed
        // so the remaining values are still attempted. Exit codes are not checked.
        foreach (string cmd in commands) {
            try {
                using Process proc = new();
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.FileName = "bcdedit.exe";
                proc.StartInfo.Arguments = cmd;
                proc.Start();
                proc.WaitForExit();
            } catch { /* Ignore if value already deleted or locked */ }
        }

        NewLogs.AddMessage(LogEntry.ActionType.Tools, "BCD Timers and Recovery restored to defaults.");
        MessageBox.Show("BCD settings and System Timers have been restored to defaults.\n\nA reboot is required for changes to take effect.");
    }

    /// <summary>
    /// powercfg -h on/off switches hibernation, which Fast Startup relies on. The call blocks until
    /// powercfg exits.
    /// </summary>
    public static void FastStartup(bool enable) {
        string stateArg, state;

        if (enable) {
            stateArg = "on";
            state = "Enabled.";
        } else {
            stateArg = "off";
            state = "Disabled.";
        }

        Process oProcess = new() {
            StartInfo = {
                UseShellExecute = false,
                CreateNoWindow = true,
                Verb = "runas",
                FileName = "powercfg.exe",
                Arguments = " -h " + stateArg
            }
        };

        oProcess.Start();
        oProcess.WaitForExit();
        oProcess.Close();

        NewLogs.AddMessage(LogEntry.ActionType.Tools, "Fast Startup (Hibernation) has been " + state);
        MessageBox.Show("Fast Startup (Hibernation) has been " + state);
        oProcess.Dispose();
    }

    /// <summary>
    /// True when <paramref name="text"/> contains any of the given terms (case-insensitive unless
    /// <paramref name="ignoreCase"/> is false). Null/empty <paramref name="text"/> or no terms → false.
    /// </summary>
    public static bool StrContainsAny(string text, bool ignoreCase, params string[] str)
    {
        if (string.IsNullOrWhiteSpace(text) || str == null || str.Length == 0)
            return false;

        // Matching is ordinal: with ignoreCase true, text "Windows Defender" with terms "",
        // "defender" returns true on the second term. Blank terms are skipped rather than matching
        // everything.
        var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

        foreach (var term in str)
        {
            if (!string.IsNullOrWhiteSpace(term) && text.IndexOf(term, comparison) != -1)
                return true;
        }

        return false;
    }

    /// <summary>
    /// True when the OS is 1809+ AND <c>PackageManager.DeprovisionPackageForAllUsersAsync</c>
    /// is actually resolvable.
    /// </summary>
    public static bool CanDeprovisionPackageForAllUsersAsync()
    {
        // Build 17763 is version 1809. Below it the check stops before touching the Windows
        // Runtime PackageManager type.
        if (!OperatingSystem.IsWindowsVersionAtLeast(10, 0, 17763)) //Windows 10 (1809)+
            return false;

        var packageManager = new Windows.Management.Deployment.PackageManager();
        // Reflection looks for a public method with this exact name on the projected type, so the
        // result follows what the loaded projection exposes.
        return packageManager.GetType().GetMethod("DeprovisionPackageForAllUsersAsync") != null;
    }

    //manage context menu for win 11
    public static void Win11Context(bool state) {
        // The key is opened writable under HKCU only, so the change affects only the current user.
        // If it cannot be opened, the null-conditional calls do nothing.
        using (RegistryKey? hkcu = OpenSubKey(Registry.CurrentUser, @"Software\Classes\CLSID\", true))
            try {
                if (state) {
                    // Enabling builds the key, then its InprocServer32 subkey, then writes an
                    // empty default value. The order matters because each OpenSubKey needs the
                    // previous key to exist.
                    hkcu?.CreateSubKey("{86ca1aa0-34aa-4e8b-a509-50c905bae2a2}");
                    hkcu?.OpenSubKey(@"{86ca1aa0-34aa-4e8b-a509-50c905bae2a2}", true).
                        CreateSubKey("InprocServer32");
                    hkcu?.OpenSubKey(@"{86ca1aa0-34aa-4e8b-a509-50c905bae2a2}\InprocServer32", true).
                        SetValue("", @"");
                } else
                    hkcu?.DeleteSubKeyTree(@"{86ca1aa0-34aa-4e8b-a509-50c905bae2a2}");
            } catch (Exception ex) {
                string action = "remove"; if (state) action = "create";
                NewLogs.AddCritical(LogEntry.ActionType.Tools, 
                    ex.Message + $" Fail to {action} key for context menu (Win 11).");
            }

        // The log entry and message box run whether or not the registry step threw. Errors only go
        // to the critical log.
        string a = "Enabled"; if (!state) a = "Disabled";
        NewLogs.AddMessage(LogEntry.ActionType.Tools, $"Windows 11 full menu context {a}.");
        MessageBox.Show($"Windows 11 full menu context has been {a}." + 
            Environment.NewLine + 
            "You need to log out or reboot for changes to take effect.");
    }

    //manage system protection
    public static void SystemProtection(bool state, ViewModels.ToolsTabViewModel viewModel) {
        string on_off = (state) ? "Enable" : "Disable";
        // The view model's button states and status text are updated before the WMI call, so the
        // UI changes even if that call then fails.
        if (state) {
            viewModel.RestoreOnEnable = false;
            viewModel.RestoreOffEnable = true;
            viewModel.RestoreStatus = "Status_Enabled";
        } else {
            viewModel.RestoreOffEnable = false;
            viewModel.RestoreOnEnable = true;
            viewModel.RestoreStatus = "Status_Disabled";
        }

        // The root of the system directory is used as the drive, for example "C:\Windows\system32"
        // gives "C:\".
        string? sysDrive = Path.GetPathRoot(SystemDirectory);
        // The WMI SystemRestore class in root\default has Enable and Disable methods. The method
        // name chosen above is used both to fetch the parameter object and to invoke the method.
        ManagementScope oManagementScope = new("\\\\localhost\\root\\default");
        ManagementPath oManagementPath = new("SystemRestore");
        ObjectGetOptions oGetOption = new();
        using ManagementClass objckass = new(oManagementScope, oManagementPath, oGetOption);
        using ManagementBaseObject inputparams = objckass.GetMethodParameters(on_off);
        // WaitTillEnabled exists only on Enable's parameters, so it is set only in that branch.
        if (state)
            inputparams["WaitTillEnabled"] = true;
        inputparams["Drive"] = sysDrive;
        objckass.InvokeMethod(on_off, inputparams, null);
        NewLogs.AddMessage(LogEntry.ActionType.Tools, 
            "System Protection for '" + App.AppData.MainDrive + "' drive has been " + 
            (state ? "Enabled" : "Disabled") + ".");
    }

    /// <summary>
    /// Holds the view model for the handler during a WinSxS run. Each call overwrites it, so only
    /// one cleanup per Tools instance should run at a time.
    /// </summary>
    private ViewModels.ToolsTabViewModel _toolsTabViewModel = null;

    /// <summary>
    /// Run the DISM WinSxS component store cleanup and write its output to a log file.
    /// </summary>
    public async Task WinsxsCleanup(ViewModels.ToolsTabViewModel viewModel)
    {
        viewModel.ProgressBarWinsxs = 0;
        viewModel.VisibleProgressWinsxs = Visibility.Visible;
        viewModel.WinsxsVisibleBlock = Visibility.Visible;
        viewModel.WinsxsVisibleBTN = Visibility.Collapsed;
        viewModel.WinsxsVisibleAnime = Visibility.Visible;

        // Semicolons replace colons in the time part because Windows file names cannot contain
        // colons.
        string logPath = Path.Combine(AppContext.BaseDirectory, "logs", "AlmeVan WinSxS Cleanup " +
            DateTime.Now.ToString("yyyy-dd-M HH;mm;ss") + ".txt");

        NewLogs.AddMessage(LogEntry.ActionType.Tools, "Started WinSxS Folder Cleanup.");

        // DISM is waited on synchronously inside RunWinsxsProcess. Task.Run keeps that wait off
        // the UI thread while this method awaits it.
        await Task.Run(() =>
        {
            RunWinsxsProcess(viewModel);
        });

        //log to file
        Logs.RepairLogs(logPath, viewModel);
        //stop progress bar
        viewModel.WinsxsVisibleAnime = Visibility.Collapsed;
        viewModel.WinsxsVisibleBTN = Visibility.Visible;
    }

    //manage trim 
    public static Task<TrimResult> TrimAsync(Drives data)
    {
        //bring into local
        string root = data.Letter;
        // Drive values are copied into locals before Task.Run, so the background work does not
        // read the Drives object.
        int val = data.TrimValue;
        string info = data.DisplayTrim;

        // Dividing by 100m keeps the arithmetic decimal, whereas the integer division 50 / 100
        // would give 0. For example, 200,000,000,000 free bytes at TrimValue 50 gives an offset of
        // 100,000,000,000.
        decimal fileSize = data.FreeSpace * (val / 100m);
        string path = root + "TrimFile.dat";

        return Task.Run(() =>
        {
            //TRIM only works on NTFS / ReFS volumes, other filesystems are reported as "unsupported"
            //instead of attempting (and failing) TRIM.
            string fmt = GetDriveFormatSafe(root);
            if (!IsTrimSupportedFilesystem(fmt))
            {
                NewLogs.AddWarning(LogEntry.ActionType.Tools,
                    $"TRIM skipped for {root} : filesystem '{fmt}' not supported (NTFS/ReFS only).");
                return TrimResult.UnsupportedFilesystem;
            }

            try
            {
                // CreateNew throws if TrimFile.dat already exists, which ends in the Failed result
                // rather than overwriting it. Seeking to fileSize and writing one byte makes the
                // file fileSize + 1 bytes long before it is deleted.
                using (var fileStream = new FileStream(path, FileMode.CreateNew))
                {
                    fileStream.Seek((long)fileSize, SeekOrigin.Begin);
                    fileStream.WriteByte(0x00);
                }
                File.Delete(path);
                NewLogs.AddMessage(LogEntry.ActionType.Tools, root + " Trimmed " + info + ".");
                return TrimResult.Success;
            }
            catch (Exception ex)
            {
                NewLogs.AddCritical(LogEntry.ActionType.Tools,
                    $"Trimming Error ({root} {info}){Environment.NewLine}{ex.Message}");
                // Cleanup of a partial file is best effort. A failure here is ignored so Failed is
                // still returned.
                try { if (File.Exists(path)) File.Delete(path); } catch { }
                return TrimResult.Failed;
            }
        });
    }

    /// <summary>Best-effort filesystem label for a drive root (e.g. "NTFS"). Empty when unavailable.</summary>
    private static string GetDriveFormatSafe(string root)
    {
        try
        {
            var di = new DriveInfo(root);
            // A drive that is not ready returns an empty format instead of throwing, and an empty
            // format then counts as unsupported.
            return di.IsReady ? di.DriveFormat : string.Empty;
        }
        catch { return string.Empty; }
    }

    private static bool IsTrimSupportedFilesystem(string fmt)
        => string.Equals(fmt, "NTFS", StringComparison.OrdinalIgnoreCase)
           || string.Equals(fmt, "ReFS", StringComparison.OrdinalIgnoreCase);

    //manage windows update reboot trigger
    public static void AutoReboot(bool state) {
        if (state) AutoRebootON();
        else AutoRebootOFF();
    }

    private static void AutoRebootON() {
        // Both this method and AutoRebootOFF work on the Reboot* entries in this
        // UpdateOrchestrator task folder, and each undoes what the other does. Build 10240 is the
        // first Windows 10 release.
        string dir = Path.Combine(GetFolderPath(SpecialFolder.Windows),
            "System32\\Tasks\\Microsoft\\Windows\\UpdateOrchestrator");
        // Main tabs are disabled while the task folder is changed and enabled again afterwards.
        Messenger.Instance.EnableMainTabs(false);

        if (OperatingSystem.IsWindowsVersionAtLeast(10, 0, 10240, 0) && Directory.Exists(dir)) {
            //delete reboot directories
            foreach (var directory in
                Directory.EnumerateDirectories(dir, "Reboot*", SearchOption.TopDirectoryOnly))
                Directory.Delete(directory);

            //rename ".old" reboot tasks
            foreach (var file in Directory.EnumerateFiles(dir, "Reboot*", SearchOption.TopDirectoryOnly)) {
                // Stripping the last extension restores the name, so "Reboot.old" is moved back to
                // "Reboot".
                if (file.Contains(".old"))
                    File.Move(file, Path.Combine(dir, Path.GetFileNameWithoutExtension(file)));
            }
        }

        Messenger.Instance.EnableMainTabs(true);
        NewLogs.AddMessage(LogEntry.ActionType.Tools, "Windows Update auto Reboot is now Enabled.");
    }

    private static void AutoRebootOFF() {
        string dir = Path.Combine(GetFolderPath(SpecialFolder.Windows),
            @"System32\Tasks\Microsoft\Windows\UpdateOrchestrator");
        Messenger.Instance.EnableMainTabs(false);

        if (OperatingSystem.IsWindowsVersionAtLeast(10, 0, 10240, 0) && Directory.Exists(dir)) {
            //check if reboot updates exists
            if (Directory.EnumerateDirectories(dir, "Reboot*",
                SearchOption.TopDirectoryOnly).Any()) {
                Messenger.Instance.EnableMainTabs(true);
                NewLogs.AddMessage(LogEntry.ActionType.Tools, "Windows Update auto Reboot is now Disabled.");
                return;
            }

            //rename reboot tasks
            foreach (var file in Directory.EnumerateFiles(dir, "Reboot*",
                SearchOption.TopDirectoryOnly)) {
                // Each task file is renamed with a ".old" suffix, and a directory then takes its
                // original name.
                File.Move(file, file + ".old");
                Directory.CreateDirectory(file);
            }
        }

        Messenger.Instance.EnableMainTabs(true);
        NewLogs.AddMessage(LogEntry.ActionType.Tools, "Windows Update auto Reboot is now Disabled.");
    }

    //manage update service
    public static void WindowsUpdate(bool state) {
        // The start type "demand" means manual start and "disabled" blocks starting. sc requires
        // the space after "start=".
        Messenger.Instance.EnableMainTabs(false);
        string startType = "disabled";
        string state2 = "disabled";
        if (state) {
            startType = "demand";
            state2 = "enabled";
        }

        // With UseShellExecute false, Process.Start starts a new process and returns it, which the
        // null-forgiving operator relies on.
        using (var process = Process.Start(new ProcessStartInfo {
            UseShellExecute = false,
            Verb = "runas",
            FileName = "sc.exe",
            CreateNoWindow = true,
            WindowStyle = ProcessWindowStyle.Hidden,
            Arguments = " config \"wuauserv\" start= " + startType
        })!) {
            process.WaitForExit();
        }

        Messenger.Instance.EnableMainTabs(true);
        NewLogs.AddMessage(LogEntry.ActionType.Tools, 
            "Windows Update Service is now " + state2 + ".");
    }

    //global timer resolution 
    public static void GlobalTimerResolution(bool state) {
        try {
#pragma warning disable CA1416
            using RegistryKey? subKey = OpenSubKey(Registry.LocalMachine,
                @"SYSTEM\CurrentControlSet\Control\Session Manager\kernel", true);

            if (state) {
                // Both branches act on the kernel key that was opened writable. The registry write
                // needs HKLM write access, and any exception is shown in a message box instead of
                // propagating.
                // Writes GlobalTimerResolutionRequests as DWORD 1, the value
                // VerifyGlobalTimerResolution compares against.
                subKey?.SetValue("GlobalTimerResolutionRequests", 1, RegistryValueKind.DWord);
            } else
                subKey?.DeleteValue("GlobalTimerResolutionRequests", false);

#pragma warning restore CA1416
        } catch (Exception ex) {
            MessageBox.Show(ex.Message);
        }
    }

    public static bool IsServiceDisabled(string serviceName) {
        try {
            // Builds SYSTEM\CurrentControlSet\Services\<name>. A missing service key leaves the
            // result false.
            string serviceKeyPath = Path.Combine(@"SYSTEM\CurrentControlSet\Services\", serviceName);
            using RegistryKey? serviceKey = Registry.LocalMachine.OpenSubKey(serviceKeyPath);
            if (serviceKey is not null) {
                object startValue = serviceKey.GetValue("Start");

                //if the 'Start' value equals '4' the service is disabled
                if (startValue is not null && (int)startValue == 4) return true;
            }
        } catch (Exception ex) { Console.WriteLine("Error checking service status: " + ex.Message); }

        return false;
    }

    public static bool VerifyGlobalTimerResolution() {
        try {
#pragma warning disable CA1416
            using RegistryKey? subKey = OpenSubKey(Registry.LocalMachine,
                @"SYSTEM\CurrentControlSet\Control\Session Manager\kernel", false);

            if (subKey is not null) {
                // The value is compared as text, so a missing value reads as an empty string and
                // returns false. A DWORD 1 reads as "1" and passes.
                string regValue = subKey.GetValue("GlobalTimerResolutionRequests", string.Empty).ToString();
                if (string.IsNullOrWhiteSpace(regValue)) return false;
                if (regValue != "1") return false;
            } else return false;
        } catch (Exception ex) { MessageBox.Show(ex.Message); }

        return true;
    }
}

/// <summary>
/// Minimal system notification: a transient tray balloon shown through shell32, owned by a
/// temporary hidden window.
/// </summary>
internal static class TrayNotification
{
    /// <summary>
    /// Declares the shell and user32 entry points for adding and removing the tray icon and for
    /// obtaining and releasing its icon handle.
    /// </summary>
    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    static extern bool Shell_NotifyIcon(uint message, ref NOTIFYICONDATA data);

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    static extern nint ExtractIcon(nint hInst, string exeFileName, int iconIndex);

    [DllImport("user32.dll")]
    static extern bool DestroyIcon(nint hIcon);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    static extern nint LoadIcon(nint hInstance, nint iconName);

    /// <summary>
    /// The field order and fixed string sizes follow the shell's NOTIFYICONDATAW layout. CbSize
    /// tells the shell which layout size was passed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct NOTIFYICONDATA
    {
        public int CbSize;
        public nint HWnd;
        public uint UID;
        public uint UFlags;
        public uint UCallbackMessage;
        public nint HIcon;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string SzTip;
        public uint DwState;
        public uint DwStateMask;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string SzInfo;
        public uint UTimeoutOrVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string SzInfoTitle;
        public uint DwInfoFlags;
        public Guid GuidItem;
        public nint HBalloonIcon;
    }

    /// <summary>
    /// Combined, the flags NIF_INFO | NIF_TIP | NIF_ICON give 0x16, marking the balloon text,
    /// tooltip and icon fields as valid.
    /// </summary>
    const uint NIM_ADD = 0x00;
    const uint NIM_DELETE = 0x02;
    const uint NIF_ICON = 0x02;
    const uint NIF_TIP = 0x04;
    const uint NIF_INFO = 0x10;
    const uint NIIF_INFO = 0x01;
    const int IDI_APPLICATION = 32512;

    /// <summary>
    /// Cuts strings to one character below each fixed buffer size (128, 64, 256), leaving room for
    /// the terminating null. A null input becomes empty.
    /// </summary>
    static string Truncate(string value, int max)
    {
        value ??= string.Empty;
        return value.Length > max ? value[..max] : value;
    }

    /// <summary>Show a ~6 s tray balloon. Failures are swallowed.</summary>
    public static async Task ShowAsync(string title, string message)
    {
        System.Windows.Interop.HwndSource? ownerWindow = null;
        nint hIcon = nint.Zero;
        bool ownsIcon = false;
        NOTIFYICONDATA data = default;
        bool added = false;

        try
        {
            // A 1x1 hidden window owns the notification, because the shell needs a window handle
            // for the icon's HWnd.
            ownerWindow = new System.Windows.Interop.HwndSource(0, 0, 0, 0, 0, 1, 1, "AlmeVanNotify", nint.Zero);
            hIcon = ExtractIcon(nint.Zero, Environment.ProcessPath ?? string.Empty, 0);
            // ExtractIcon returns 1 when the file holds no icons and zero on failure. Only a real
            // extracted handle is owned and destroyed later. The fallback from LoadIcon is a
            // shared icon and is never destroyed.
            ownsIcon = hIcon != nint.Zero && hIcon != 1;
            if (!ownsIcon)
                hIcon = LoadIcon(nint.Zero, IDI_APPLICATION);

            // The uID of 1 together with the owner window identifies the icon, so the same data is
            // reused for NIM_DELETE.
            data = new NOTIFYICONDATA
            {
                CbSize = Marshal.SizeOf<NOTIFYICONDATA>(),
                HWnd = ownerWindow.Handle,
                UID = 1u,
                UFlags = NIF_INFO | NIF_TIP | (hIcon != nint.Zero ? NIF_ICON : 0u),
                HIcon = hIcon,
                SzTip = Truncate(title, 127),
                SzInfoTitle = Truncate(title, 63),
                SzInfo = Truncate(message, 255),
                DwInfoFlags = NIIF_INFO
            };

            // The delay runs only when the icon was added. Otherwise the method goes straight to
            // teardown.
            added = Shell_NotifyIcon(NIM_ADD, ref data);
            if (added)
                await Task.Delay(TimeSpan.FromSeconds(6)); //hold the balloon open for 6 s
        }
        catch (Exception)
        {
            //a failed notification is cosmetic and must never propagate
        }
        finally
        {
            //Teardown order: remove the icon, free any extracted handle, then dispose the owner window last.
            try
            {
                // Only an icon that was actually added is deleted. Each cleanup step is skipped
                // when the state flags show there is nothing to undo.
                if (added)
                    Shell_NotifyIcon(NIM_DELETE, ref data);
                if (ownsIcon)
                    DestroyIcon(hIcon);
                ownerWindow?.Dispose();
            }
            catch (Exception)
            {
            }
        }
    }
}
