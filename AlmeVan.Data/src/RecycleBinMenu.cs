/*
 * Manages a per-user shell verb on the recycle bin CLSID that launches the running executable with
 * --clean, along with a scheduled cleaning task from CleaningSchedule. Install writes the label
 * and icon first, then creates or deletes the task based on ConfigTrust and an option, and writes
 * the command value last. IsInstalled checks only that command value, so an install that stopped
 * partway reads as not installed. Every public method returns null on success and an error message
 * otherwise instead of throwing.
 */
using Microsoft.Win32;

namespace AlmeVan.Data;

/// <summary>
///     Adds a cleaning entry to the Recycle Bin desktop context menu by writing a single
///     shell verb under
///     <c>HKCU\Software\Classes\CLSID\{645FF040-5081-101B-9F08-00AA002F954E}\shell\AlmeVanClean</c>.
///     The Recycle Bin CLSID is fixed across Windows versions, so the same key path works on
///     Windows 10 and 11 without resolving anything per user. We use a plain string verb, default
///     action, no COM handler, no submenu children. The command is <c>AlmeVan.exe --clean</c>.
///     When the install location is trusted the on demand cleaning task is registered; when the
///     install location sits on the user write path the task is removed so nothing elevated stays
///     bound to a replaceable binary (CWE-250).
///     No disk files persist after registration, the binary stays in place.
/// </summary>
internal static class RecycleBinMenu {
    private const string RecycleBinClsid = "{645FF040-5081-101B-9F08-00AA002F954E}";
    private const string VerbName = "AlmeVanClean";
    internal const string TaskName = "AlmeVan Cleaning (context menu)";

    /// <summary>
    /// Path relative to HKEY_CURRENT_USER, so writing it needs no elevation and affects only the
    /// current user.
    /// </summary>
    private static string ShellPath =>
        $"Software\\Classes\\CLSID\\{RecycleBinClsid}\\shell\\{VerbName}";

    /// <summary>True when the verb key exists with a populated command under HKCU.</summary>
    public static bool IsInstalled() {
        try {
            using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(ShellPath + "\\command");
            // Reads the unnamed default value of the command subkey, which Install fills with the
            // quoted command line.
            var v = key?.GetValue(null) as string;
            return !string.IsNullOrEmpty(v);
        } catch (Exception) {
            return false;
        }
    }

    /// <summary>Register the verb with the localized label. Returns null on success.</summary>
    public static string? Install(string label) {
        // Reads the bypass flag from the FileClean options, so callers without their own flag
        // follow the saved setting.
        return Install(label, App.AppData.Options.FileClean.ShellMenuNoUac);
    }

    /// <summary>
    ///     Register the verb with the localized label. The command is <c>AlmeVan.exe --clean</c>.
    ///     When the install location is trusted (or the user opts in to the unsafe fallback) the
    ///     on demand cleaning task is created. Otherwise (a per user install on a writable,
    ///     replaceable path) any existing cleaning task is removed.
    /// </summary>
    public static string? Install(string label, bool allowUnsafeBypass) {
        try {
            var exe = Environment.ProcessPath;
            // ProcessPath can be null or empty, and without it neither the icon nor the command
            // can be built.
            if (string.IsNullOrEmpty(exe)) return "Unable to determine the AlmeVan executable path.";

            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(ShellPath)) {
                if (key == null) return "Unable to create the registry key.";

                key.SetValue("MUIVerb", label, RegistryValueKind.String);
                // The ",0" suffix selects the first icon resource in the executable.
                key.SetValue("Icon", exe + ",0", RegistryValueKind.String);
            }

            // Quoting keeps an executable path that contains spaces as one argument, e.g.
            // "C:\Program Files\AlmeVan\AlmeVan.exe" --clean.
            var command = "\"" + exe + "\" --clean";
            // The task is removed only when the install folder is user-writable and the bypass is
            // off; in every other case it is created. The command is registered either way.
            if (ConfigTrust.IsInstallUserWritable(out _) && !allowUnsafeBypass) {
                // Writable install location, keep no task bound to this binary.
                CleaningSchedule.Delete(TaskName);
            } else {
                CleaningSchedule.CreateOnDemand(TaskName);
            }

            // Written after the task step, so an exception earlier leaves no command value and
            // IsInstalled stays false.
            using (var cmdKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(ShellPath + "\\command")) {
                if (cmdKey == null) return "Unable to create the registry key.";

                cmdKey.SetValue(null, command, RegistryValueKind.String);
            }

            return null;
        } catch (Exception ex) {
            return ex.Message;
        }
    }

    /// <summary>Remove the verb if present. No failure when the key is already gone.</summary>
    public static string? Uninstall() {
        try {
            using var bin = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                $"Software\\Classes\\CLSID\\{RecycleBinClsid}\\shell", writable: true);
            // With no shell parent key, the method returns here and does not delete the task.
            if (bin == null) return null;  // Empty parent, nothing to do.

            // DeleteSubKeyTree throws when the subkey is absent, hence the existence check first.
            bool verbExists;
            using (var verbKey = bin.OpenSubKey(VerbName)) verbExists = verbKey != null;
            if (verbExists)
                bin.DeleteSubKeyTree(VerbName);
            // The task is deleted even when the verb key was not there.
            CleaningSchedule.Delete(TaskName);

            return null;
        } catch (Exception ex) {
            return ex.Message;
        }
    }
}
