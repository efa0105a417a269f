/*
 * Decides which folders the user may add for custom cleaning, whose files the scan lists and the
 * delete removes (the scheduled clean does so as SYSTEM). A folder must be a full path to an
 * existing, real folder (no junction or symbolic link), and may be neither a drive root, nor hold
 * or lie in the system, program and AlmeVan folders, nor hold the user's profile.
 */
namespace AlmeVan.Data;

internal static class CustomFolderRules
{
    /// <summary>Null when the folder is accepted, else the Loc key of the reason.</summary>
    public static string? Validate(string folder)
    {
        if (string.IsNullOrWhiteSpace(folder) || !Path.IsPathFullyQualified(folder)) return "File_CustomErr_Invalid";
        string full = Normalize(folder);
        var info = new DirectoryInfo(full);
        if (!info.Exists) return "File_CustomErr_Missing";
        if (info.LinkTarget != null || info.Attributes.HasFlag(FileAttributes.ReparsePoint)) return "File_CustomErr_Link";
        if (string.Equals(full, Path.GetPathRoot(full), StringComparison.OrdinalIgnoreCase)) return "File_CustomErr_Protected";

        // Neither these folders nor anything inside them may be cleaned.
        foreach (var sealedFolder in new[]
                 {
                     Special(Environment.SpecialFolder.Windows), Special(Environment.SpecialFolder.System),
                     Special(Environment.SpecialFolder.SystemX86), Special(Environment.SpecialFolder.ProgramFiles),
                     Special(Environment.SpecialFolder.ProgramFilesX86), Special(Environment.SpecialFolder.CommonApplicationData),
                     Normalize(AppContext.BaseDirectory)
                 })
        {
            if (sealedFolder.Length == 0) continue;
            if (IsSameOrInside(full, sealedFolder) || IsSameOrInside(sealedFolder, full)) return "File_CustomErr_Protected";
        }

        // The profile's own subfolders may be cleaned, but not the profile or a folder holding it.
        string profile = Special(Environment.SpecialFolder.UserProfile);
        if (profile.Length != 0 && IsSameOrInside(profile, full)) return "File_CustomErr_Protected";
        return null;
    }

    public static bool IsAllowed(string folder) => Validate(folder) == null;

    private static string Special(Environment.SpecialFolder folder)
    {
        string path = Environment.GetFolderPath(folder);
        return path.Length == 0 ? path : Normalize(path);
    }

    private static string Normalize(string path) => Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));

    private static bool IsSameOrInside(string path, string folder)
    {
        string prefix = Path.EndsInDirectorySeparator(folder) ? folder : folder + Path.DirectorySeparatorChar;
        return string.Equals(path, folder, StringComparison.OrdinalIgnoreCase)
               || path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
    }
}
