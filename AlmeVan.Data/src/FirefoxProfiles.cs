/*
 * Collects Firefox profile directories from two sources under the AppData Mozilla\Firefox folder:
 * the entries in profiles.ini, parsed section by section, and every subfolder of Profiles. Both
 * sources feed one case-insensitive set, so a profile found both ways appears once. Only folders
 * that still exist are returned. Every file-system or parse error is swallowed, so a missing or
 * unreadable install yields an empty or partial list rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AlmeVan.Data;

/// <summary>Resolves Firefox profile directories for storage and cookie browsing.</summary>
internal static class FirefoxProfiles
{
    /// <summary>Returns profile directories named in profiles.ini plus any found on disk.</summary>
    public static List<string> GetDirectories()
    {
        // Case-insensitive because Windows paths are, so duplicates between the ini entries and
        // the disk scan collapse here.
        var found = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var root = Root();
        // Root() returns empty when AppData is unset, which leaves the returned list empty.
        if (!string.IsNullOrEmpty(root))
        {
            AddFromIni(Path.Combine(root, "profiles.ini"), root, found);
            try
            {
                var profilesDir = Path.Combine(root, "Profiles");
                if (Directory.Exists(profilesDir))
                {
                    foreach (var dir in Directory.EnumerateDirectories(profilesDir))
                    {
                        found.Add(dir);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        // profiles.ini can name folders that no longer exist, so each candidate is checked before
        // it is returned.
        var list = new List<string>(found.Count);
        foreach (var dir in found)
        {
            try
            {
                if (Directory.Exists(dir))
                {
                    list.Add(dir);
                }
            }
            catch (Exception)
            {
            }
        }

        return list;
    }

    public static string Root()
    {
        var appData = Environment.GetEnvironmentVariable("AppData");
        return !string.IsNullOrEmpty(appData)
            ? Path.Combine(appData, "Mozilla", "Firefox")
            : string.Empty;
    }

    /// <summary>Reads profiles.ini, resolving relative paths against the Firefox root.</summary>
    private static void AddFromIni(string iniPath, string root, HashSet<string> found)
    {
        try
        {
            if (!File.Exists(iniPath))
            {
                return;
            }

            // Path and IsRelative are collected per section and only turned into a directory when
            // that section ends.
            string? path = null;
            string? isRelative = null;
            foreach (var raw in File.ReadAllLines(iniPath))
            {
                var line = raw.Trim();
                if (line.StartsWith("[", StringComparison.Ordinal))
                {
                    // A new section begins: close off the previous one.
                    Flush(path, isRelative, root, found);
                    path = null;
                    isRelative = null;
                    continue;
                }

                var equals = line.IndexOf('=');
                // Lines with no '=' (blank lines, comments) or starting with '=' carry no key and
                // are ignored.
                if (equals <= 0)
                {
                    continue;
                }

                var key = line[..equals].Trim();
                var value = line[(equals + 1)..].Trim();
                if (key.Equals("Path", StringComparison.OrdinalIgnoreCase))
                {
                    path = value;
                }
                else if (key.Equals("IsRelative", StringComparison.OrdinalIgnoreCase))
                {
                    isRelative = value;
                }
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
        // Sections without a Path, such as a general settings section, add nothing.
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        try
        {
            var normalized = path.Replace('/', Path.DirectorySeparatorChar);
            // IsRelative=0 or a rooted Path means the value is used as given; otherwise it is
            // resolved under root. Example: Path=Profiles/abc.default with IsRelative=1 becomes
            // root\Profiles\abc.default.
            var isAbsolute = isRelative == "0" || Path.IsPathRooted(normalized);
            found.Add(isAbsolute ? Path.GetFullPath(normalized) : Path.GetFullPath(Path.Combine(root, normalized)));
        }
        catch (Exception)
        {
        }
    }
}
