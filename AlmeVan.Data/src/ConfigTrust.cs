/*
 * Checks whether the settings file, or its folder if the file is absent, grants write, delete,
 * permission-change or ownership rights to any account outside system, administrators, creator
 * owner and services. Both parameterless checks go through the folder overload, which sets detail
 * whenever it returns true.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace AlmeVan.Data
{
    internal static class ConfigTrust
    {
        /// <summary>
        /// A rule is flagged when its rights share any one of these bits; CreateFiles has the same
        /// enum value as WriteData.
        /// </summary>
        private const FileSystemRights DangerousRights =
            FileSystemRights.CreateFiles | FileSystemRights.AppendData |
            FileSystemRights.Delete | FileSystemRights.ChangePermissions |
            FileSystemRights.TakeOwnership;

        public static bool IsUserWritable(out string detail)
        {
            return IsUserWritable(Path.Combine(AppContext.BaseDirectory, "settings"), out detail);
        }

        public static bool IsInstallUserWritable(out string detail)
        {
            return IsUserWritable(AppContext.BaseDirectory, out detail);
        }

        public static bool IsUserWritable(string folder, out string detail)
        {
            string file = Path.Combine(folder, "options.cfg");
            try
            {
                // Used only to name the inspected path in the detail text.
                string target = File.Exists(file) ? file : folder;
                // If neither the file nor the folder exists, the result is writable, not trusted.
                if (!File.Exists(file) && !Directory.Exists(folder))
                {
                    detail = "settings folder not found";
                    return true;
                }

                FileSystemSecurity security = File.Exists(file) ? new FileInfo(file).GetAccessControl()
                                                                : new DirectoryInfo(folder).GetAccessControl();
                // The rules include inherited ones, and identities come back as SIDs so the check
                // in IsAdministrative can test them.
                foreach (object rule in security.GetAccessRules(true, true, typeof(SecurityIdentifier)))
                {
                    FileSystemAccessRule allow = rule as FileSystemAccessRule;
                    // Deny rules are skipped and never offset an allow, so one matching allow
                    // decides the result.
                    if (allow == null || allow.AccessControlType != AccessControlType.Allow) continue;
                    if ((allow.FileSystemRights & DangerousRights) == 0) continue;
                    var sid = allow.IdentityReference as SecurityIdentifier;
                    if (sid == null || IsAdministrative(sid)) continue;

                    // Returns on the first matching rule, so only one account is reported.
                    detail = target + " is writable by " + Describe(sid);
                    return true;
                }

                detail = null;
                return false;
            }
            catch (Exception ex)
            {
                // Any failure while reading the permissions counts as writable.
                detail = "permissions could not be read (" + ex.GetType().Name + ")";
                return true;
            }
        }

        private static bool IsAdministrative(SecurityIdentifier sid)
        {
            return sid.IsWellKnown(WellKnownSidType.LocalSystemSid)
                   || sid.IsWellKnown(WellKnownSidType.BuiltinAdministratorsSid)
                   || sid.IsWellKnown(WellKnownSidType.CreatorOwnerSid)
                   || sid.Value.StartsWith("S-1-5-80-", StringComparison.Ordinal);   // service SIDs
        }

        private static string Describe(SecurityIdentifier sid)
        {
            // Falls back to the raw SID string when the account name cannot be resolved.
            try { return sid.Translate(typeof(NTAccount)).Value; }
            catch (Exception) { return sid.Value; }
        }
    }
}
