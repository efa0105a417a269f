using System.IO;

namespace AlmeVan.Data;

/// <summary>
/// Rules for Firefox's storage\default\{origin} folders.
/// </summary>
internal static class FirefoxStorageRules
{
    /// <summary>
    /// True only when the folder is directly under a known profile's
    /// storage\default, its name parses to an origin, and that origin isn't
    /// whitelisted. Anything else is never offered deletion.
    /// </summary>
    public static bool IsRemovableOrigin(string folder, IReadOnlyCollection<string> profiles,
                                         IReadOnlyCollection<string> whitelist)
    {
        if (string.IsNullOrWhiteSpace(folder) || profiles == null || profiles.Count == 0) return false;

        try
        {
            // Trailing separators are removed so GetDirectoryName climbs from the folder itself
            // rather than returning the folder with its separator stripped.
            string trimmed = Path.GetFullPath(folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            string? storageDefault = Path.GetDirectoryName(trimmed); // must be exactly \default
            if (storageDefault == null ||
                !Path.GetFileName(storageDefault).Equals("default", StringComparison.OrdinalIgnoreCase))
                return false;

            string? storage = Path.GetDirectoryName(storageDefault); // must be exactly \storage
            if (storage == null || !Path.GetFileName(storage).Equals("storage", StringComparison.OrdinalIgnoreCase))
                return false;

            string? profile = Path.GetDirectoryName(storage);
            if (profile == null) return false;

            // The parent chain must belong to one of the known profile folders.
            bool underProfile = profiles.Any(p =>
            {
                try
                {
                    // Profiles are normalised the same way before comparing, so a trailing slash
                    // or relative form still matches; a path that fails to normalise counts as no
                    // match.
                    return string.Equals(Path.GetFullPath(p).TrimEnd(Path.DirectorySeparatorChar,
                                         Path.AltDirectorySeparatorChar), profile,
                                         StringComparison.OrdinalIgnoreCase);
                }
                catch (Exception) { return false; }
            });
            if (!underProfile) return false;

            // A folder name that does not parse to an origin is never removable.
            string? origin = CookieWhitelist.ParseStorageOrigin(Path.GetFileName(trimmed));
            if (origin == null) return false;
            if (CookieWhitelist.IsProtected(origin, whitelist)) return false;

            // Never follow a reparse point out of the profile.
            DirectoryInfo dir = new(trimmed);
            // Checked last and on the folder itself; a link under storage\default is refused even
            // when all name checks pass.
            if (!dir.Exists || dir.Attributes.HasFlag(FileAttributes.ReparsePoint)) return false;

            return true;
        }
        catch (Exception)
        {
            // Any failure, such as a malformed path or denied access, means "not removable".
            return false;
        }
    }

    /// <summary>Total bytes of all files under the folder.</summary>
    public static long FolderSize(string folder)
    {
        long size = 0;
        try
        {
            // Files that vanish or can't be read add nothing; if enumeration itself fails, the
            // size counted so far is returned.
            foreach (string file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
            {
                try { size += new FileInfo(file).Length; }
                catch (Exception) { }
            }
        }
        catch (Exception) { }
        return size;
    }
}
