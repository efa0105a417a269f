/*
 * Decides whether a folder is a Firefox per-site storage folder that may be removed, and measures
 * folder sizes. IsRemovableOrigin walks up from the folder, requiring the names default and then
 * storage, and then a parent equal to one of the supplied profile directories. After that it
 * checks the origin name and the whitelist through CookieWhitelist and refuses reparse points. Any
 * check that fails or throws gives false.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AlmeVan.Data;

/// <summary>Firefox site-storage safety rules: path validation, origin removal safety, and size measurement.</summary>
internal static class FirefoxStorageRules
{
    /// <summary>True when <paramref name="folder"/> is [profile]\storage\default\[origin] for a known profile,
    /// the origin encodes a normal host, it isn't a whitelisted host, and it isn't a reparse point.</summary>
    public static bool IsRemovableOrigin(string folder, IReadOnlyCollection<string> profiles, IReadOnlyCollection<string> whitelist)
    {
        // Without profiles no folder can qualify, so the answer is false before the disk is
        // touched.
        if (string.IsNullOrWhiteSpace(folder) || profiles == null || profiles.Count == 0)
        {
            return false;
        }

        try
        {
            // Trailing separators are trimmed so that GetDirectoryName returns the real parent;
            // for a path ending in a separator it would return the folder itself.
            var fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var parent = Path.GetDirectoryName(fullFolder);
            if (parent == null || !Path.GetFileName(parent).Equals("default", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            var storageDir = Path.GetDirectoryName(parent);
            if (storageDir == null || !Path.GetFileName(storageDir).Equals("storage", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Example: ...\x.default\storage\default\[origin] gives parent default, storageDir
            // storage and profileFolder ...\x.default.
            var profileFolder = Path.GetDirectoryName(storageDir);
            if (profileFolder == null)
            {
                return false;
            }

            // Must sit directly under a known Firefox profile directory.
            var isProfile = false;
            foreach (var profile in profiles)
            {
                try
                {
                    // Each profile is normalized the same way as the folder, so a relative or
                    // separator-terminated profile path still matches; a profile that fails to
                    // normalize is skipped.
                    if (string.Equals(Path.GetFullPath(profile).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), profileFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        isProfile = true;
                        break;
                    }
                }
                catch (Exception)
                {
                }
            }

            if (!isProfile)
            {
                return false;
            }

            // A folder name that CookieWhitelist cannot parse as an origin is refused.
            var origin = CookieWhitelist.ParseStorageOrigin(Path.GetFileName(fullFolder));
            if (origin == null)
            {
                return false;
            }

            if (CookieWhitelist.IsProtected(origin, whitelist))
            {
                return false;
            }

            var info = new DirectoryInfo(fullFolder);
            // A junction or symbolic link is refused so removal never follows it to another
            // location; a folder that vanished since the caller listed it is refused too.
            if (!info.Exists || info.Attributes.HasFlag(FileAttributes.ReparsePoint))
            {
                return false;
            }

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>Total bytes of all files under the folder. Unreadable files are skipped.</summary>
    public static long FolderSize(string folder)
    {
        long size = 0;
        try
        {
            // Recurses into all subfolders. An unreadable file is skipped, while an error from the
            // enumeration itself ends the walk and returns the bytes summed so far, which is zero
            // for a missing folder.
            foreach (var file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
            {
                try
                {
                    size += new FileInfo(file).Length;
                }
                catch (Exception)
                {
                }
            }
        }
        catch (Exception)
        {
        }

        return size;
    }
}
