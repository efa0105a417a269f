/*
 * Collects Firefox profile directories from two sources: the Path entries in profiles.ini, read
 * section by section, and the subfolders of the Profiles folder. Both feed one case-insensitive
 * set, so repeated entries collapse, and only those that exist as directories at the end are
 * returned. File and path errors are swallowed, so callers get a possibly empty list instead of an
 * exception.
 */
using System.IO;

namespace AlmeVan.Data;

/// <summary>
/// Finds the Firefox profile directories under %AppData%\Mozilla\Firefox.
/// `profiles.ini` is read for listed profiles, and the Profiles\ directory is
/// scanned as well; only directories that exist are returned.
/// </summary>
internal static class FirefoxProfiles
{
    /// <summary>Every Firefox profile directory found under the roaming root.</summary>
    public static List<string> GetDirectories()
    {
        HashSet<string> found = new(StringComparer.OrdinalIgnoreCase);
        string root = Root();

        // An unset AppData makes the root empty, so nothing is gathered and an empty list is
        // returned.
        if (!string.IsNullOrEmpty(root))
        {
            AddFromIni(Path.Combine(root, "profiles.ini"), root, found);

            // profiles.ini may be missing or incomplete — scan Profiles\ too.
            try
            {
                string fallback = Path.Combine(root, "Profiles");
                if (Directory.Exists(fallback))
                    foreach (string dir in Directory.EnumerateDirectories(fallback))
                        found.Add(dir);
            }
            catch (Exception)
            {
            }
        }

        // This final existence check drops ini entries that point at folders that are gone.
        List<string> result = new(found.Count);
        foreach (string dir in found)
        {
            try
            {
                if (Directory.Exists(dir))
                    result.Add(dir);
            }
            catch (Exception)
            {
            }
        }

        return result;
    }

    public static string Root()
    {
        string? appData = Environment.GetEnvironmentVariable("AppData");
        return string.IsNullOrEmpty(appData)
            ? string.Empty
            : Path.Combine(appData, "Mozilla", "Firefox");
    }

    private static void AddFromIni(string iniPath, string root, HashSet<string> found)
    {
        try
        {
            if (!File.Exists(iniPath)) return;

            string[] lines = File.ReadAllLines(iniPath);

            string? path = null;
            string? isRelative = null;

            foreach (string raw in lines)
            {
                string line = raw.Trim();

                // A section header ends the previous section, so its Path is recorded before both
                // values reset.
                if (line.StartsWith("[", StringComparison.Ordinal))
                {
                    Flush(path, isRelative, root, found);
                    path = null;
                    isRelative = null;
                    continue;
                }

                int eq = line.IndexOf('=');
                // Skips lines with no '=' or an empty key, such as comments.
                if (eq <= 0) continue;

                string key = line[..eq].Trim();
                string val = line[(eq + 1)..].Trim();

                if (key.Equals("Path", StringComparison.OrdinalIgnoreCase))
                    path = val;
                else if (key.Equals("IsRelative", StringComparison.OrdinalIgnoreCase))
                    isRelative = val;
            }

            // The last section has no header after it, so it is flushed here.
            Flush(path, isRelative, root, found);
        }
        catch (Exception)
        {
        }
    }

    private static void Flush(string? path, string? isRelative, string root, HashSet<string> found)
    {
        if (string.IsNullOrWhiteSpace(path)) return;

        try
        {
            string p = path.Replace('/', Path.DirectorySeparatorChar);
            // With IsRelative=1 and Path=Profiles/x.default, p is not rooted, so it becomes
            // root\Profiles\x.default; IsRelative=0 or a rooted path is used as written.
            bool relative = isRelative == "0" || Path.IsPathRooted(p);
            found.Add(relative ? Path.GetFullPath(p) : Path.GetFullPath(Path.Combine(root, p)));
        }
        catch (Exception)
        {
        }
    }
}
