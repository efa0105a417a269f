/*
 * Finds registry entries that point at things no longer present, turns each into a
 * RegistryTabModel row, deletes the rows the user ticks, and can save keys to hive files.
 * SearchRegAsync starts one task per enabled category inside the delegate given to
 * ImpersonateUser.RunImpersonatedSystemAsync and waits for all of them. Several scanners also fan
 * out with Parallel.ForEach, so rows reach the view model from many threads in no fixed order.
 * Every scanner hands rows to AddRegView; RootKey, PathToClean, KeyToClean and ValueToClean on
 * each row later tell DeleteRegistryKeyorValue whether to delete a whole subkey tree or one value.
 * Deletion and backup outcomes go to NewLogs, and exceptions from the reg.exe backup go to
 * App.AppData.RegError.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using AlmeVan.Data.Models;
using AlmeVan.Data.ViewModels;
using AlmeVan.Data.Win32;

namespace AlmeVan.Data
{
    /// <summary>
    /// All members are static and the only shared field is the lock below, so scans and deletion
    /// communicate solely through the RegistryTabModel rows passed to and read from the view model.
    /// </summary>
    internal class CleanupEngine
    {
        #region DLLS

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64EnableWow64FsRedirection(ref IntPtr ptr);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);

        /// <summary>
        /// Writes the key behind hKey, with its subtree, to lpFile as a hive file. The return value
        /// is a Win32 error code where 0 means success, and BackupRegV2 relies on that to choose
        /// its log message.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegSaveKey(IntPtr hKey, string lpFile, IntPtr securityAttributes);

        #endregion

        /// <summary>
        /// Only ScanRegistryHKCR_CLSID takes this lock, to serialise adds to and removals from its
        /// ids_To_Find list across Parallel.ForEach workers, because List&lt;T&gt; cannot take
        /// concurrent writes. The lock is static, so two overlapping runs of that scanner would
        /// also contend on it.
        /// </summary>
        private static readonly Lock _lock = new Lock();

        #region Reg

        /// <summary>
        /// Starts one Task.Run per category switched on in App.AppData.Options.Registry; the
        /// Classes switch starts two scans. All tasks are created and awaited before the
        /// impersonation delegate returns, so the method completes only after the last scan
        /// finishes. An exception from any scan surfaces from Task.WhenAll once the others have
        /// ended. With every switch off, WhenAll gets an empty list and completes at once.
        /// </summary>
        public static async Task SearchRegAsync(RegistryTabViewModel viewModel)
        {
            // Thread Safe
            List<Task> tasks = [];

            bool isSystem = WindowsIdentity.GetCurrent().IsSystem;

            await ImpersonateUser.RunImpersonatedSystemAsync(async () =>
            {
                if (App.AppData.Options.Registry.Classes)
                {
                    // ScanRegistryCLSID checks the server files of each class, while the HKCR scan
                    // checks ProgID-style keys that refer to classes; they share no state, so they
                    // run side by side.
                    tasks.Add(Task.Run(() => ScanRegistryCLSID(viewModel)));

                    tasks.Add(Task.Run(() => ScanRegistryHKCR_CLSID(viewModel)));
                }

                if (App.AppData.Options.Registry.Interfaces)
                {
                    tasks.Add(Task.Run(() => ScanRegistryInterface(viewModel)));
                }

                if (App.AppData.Options.Registry.Folders)
                {
                    tasks.Add(Task.Run(() => Folder(viewModel)));
                }

                if (App.AppData.Options.Registry.AppPaths)
                {
                    tasks.Add(Task.Run(() => ScanAppPaths(viewModel)));
                }

                if (App.AppData.Options.Registry.Shellbags)
                {
                    tasks.Add(Task.Run(() => ScanShellbags(viewModel)));
                }

                if (App.AppData.Options.Registry.FirewallRules)
                {
                    tasks.Add(Task.Run(() => ScanFirewallRules(viewModel)));
                }

                // The tasks list is filled only on this flow before the await, so no lock is
                // needed around it.
                await Task.WhenAll(tasks);
            });
        }

        /// <summary>
        /// Reports HKCR\Interface entries whose proxy/stub class and type library can no longer be
        /// found. It first snapshots the subkey names of CLSID, WOW6432Node\CLSID, TypeLib and
        /// WOW6432Node\TypeLib, then checks every interface in parallel against those snapshots
        /// instead of opening a key per lookup. A row is added only when the interface has at least
        /// one ProxyStubClsid, ProxyStubClsid32 or TypeLib subkey and none of their values matches
        /// a snapshot. The row deletes the whole interface key under HKCR\Interface.
        /// </summary>
        public static void ScanRegistryInterface(RegistryTabViewModel viewModel)
        {
            // A snapshot stays null when its key cannot be opened; the lookups below test for null
            // and then treat every ID as absent from that list.
            List<string> clsidList = null!;
            List<string> clsidSWOW6432 = null!;
            List<string> typeLibs = null!;
            List<string> typeLibsWOW6432 = null!;

            // If found classes or not
            using (RegistryKey? regkey = MyRegistry.OpenSubKey(Registry.ClassesRoot, @"CLSID", IsWriteable: false))
            {
                if (regkey != null)
                {
                    // Copying the names into a list lets the key close at the end of the using
                    // block while the names stay available to the parallel loop.
                    clsidList = new List<string>(regkey.GetSubKeyNames());
                }
            }

            using (RegistryKey? regkey = MyRegistry.OpenSubKey(Registry.ClassesRoot, @"WOW6432Node\CLSID", IsWriteable: false))
            {
                if (regkey != null)
                {
                    clsidSWOW6432 = new List<string>(regkey.GetSubKeyNames());
                }
            }

            using (RegistryKey? regkey = MyRegistry.OpenSubKey(Registry.ClassesRoot, @"TypeLib", IsWriteable: false))
            {
                if (regkey != null)
                {
                    typeLibs = new List<string>(regkey.GetSubKeyNames());
                }
            }

            using (RegistryKey? regkey = MyRegistry.OpenSubKey(Registry.ClassesRoot, @"WOW6432Node\TypeLib", IsWriteable: false))
            {
                if (regkey != null)
                {
                    typeLibsWOW6432 = new List<string>(regkey.GetSubKeyNames());
                }
            }

            // Main
            using (RegistryKey? regkey = MyRegistry.OpenSubKey(Registry.ClassesRoot, @"Interface", IsWriteable: false))
            {
                if (regkey != null)
                {
                    // The snapshot lists are only read inside the loop, so the workers share them
                    // without locking; each worker keeps its own flags and strings.
                    Parallel.ForEach(regkey.GetSubKeyNames(), regkeySubkeyname =>
                    {
                        string proxyStubClsid = string.Empty;
                        string proxyStubClsid32 = string.Empty;
                        string typeLib = string.Empty;

                        if (!string.IsNullOrWhiteSpace(regkeySubkeyname))
                        {
                            using (RegistryKey? regkeyCLSID = MyRegistry.OpenSubKey(regkey, regkeySubkeyname, IsWriteable: false))
                            {
                                if (regkeyCLSID != null)
                                {
                                    // Skip if owner is TRUSTED 
                                    string owner = regkeyCLSID!.GetAccessControl().GetOwner(typeof(SecurityIdentifier))!.Value;

                                    // The owner is read as a SecurityIdentifier and its string
                                    // form is compared exactly; an interface key owned by this SID
                                    // is never reported, whatever its contents.
                                    if (owner == "S-1-5-80-956008885-3418522649-1831038044-1853292631-2271478464")
                                    {
                                        return;
                                    }

                                    // An interface with no subkeys has nothing to resolve and is
                                    // never reported.
                                    if (regkeyCLSID.SubKeyCount == 0)
                                    {
                                        return;
                                    }

                                    // found means a proxy/stub ID exists under HKCR\CLSID, and
                                    // foundCLSID means it exists under WOW6432Node\CLSID. The two
                                    // TypeLib flags mean the same for the type-library snapshots.
                                    // foundUnknownKey records that at least one of the three
                                    // checked subkeys was present.
                                    bool found = false;
                                    bool foundCLSID = false;
                                    bool foundTypeLib = false;
                                    bool foundWOW6432NodeTypeLib = false;
                                    bool foundUnknownKey = false;

                                    // Registry subkey names are unique ignoring case, so each of
                                    // the three name checks below fires at most once per
                                    // interface.
                                    foreach (string subKeyName in regkeyCLSID.GetSubKeyNames())
                                    {
                                        if (!string.IsNullOrWhiteSpace(subKeyName))
                                        {
                                            // Skip Synchronous
                                            if (subKeyName.Contains("synchronous", StringComparison.OrdinalIgnoreCase))
                                            {
                                                // Any subkey whose name contains "synchronous" in
                                                // any case, for example "AsynchronousInterface",
                                                // sets every flag and ends the subkey loop, so such
                                                // an interface is never reported.
                                                found = true;
                                                foundCLSID = true;
                                                foundTypeLib = true;
                                                foundWOW6432NodeTypeLib = true;
                                                break;
                                            }

                                            // Lowering the name makes the match case-insensitive;
                                            // the default value of this subkey is the class ID to
                                            // look up.
                                            if (subKeyName.ToLower().Equals("proxystubclsid"))
                                            {
                                                foundUnknownKey = true;
                                                using (RegistryKey regkeyInProcServer32 = MyRegistry.OpenSubKey(regkeyCLSID, subKeyName, IsWriteable: false)!)
                                                {
                                                    // A missing or non-string default value becomes an
                                                    // empty string, and the whitespace check then skips
                                                    // the lookup, leaving the flags as they were.
                                                    proxyStubClsid = (regkeyInProcServer32?.GetValue(string.Empty, string.Empty) as string)!;

                                                    if (!string.IsNullOrWhiteSpace(proxyStubClsid))
                                                    {
                                                        // Check if CLSID exists
                                                        if (clsidList is not null && clsidList.Count > 0)
                                                        {
                                                            // The OR keeps a true result from an earlier subkey,
                                                            // so one resolvable ID among ProxyStubClsid and
                                                            // ProxyStubClsid32 is enough. Example:
                                                            // ProxyStubClsid = {A} present under CLSID and
                                                            // ProxyStubClsid32 = {B} absent everywhere gives
                                                            // found = true and no row.
                                                            found = found || clsidList.Any(s => s.Equals(proxyStubClsid, StringComparison.OrdinalIgnoreCase));
                                                        }

                                                        // Check if CLSID exists
                                                        if (clsidSWOW6432 is not null && clsidSWOW6432.Count > 0)
                                                        {
                                                            foundCLSID = foundCLSID || clsidSWOW6432.Any(s => s.Equals(proxyStubClsid, StringComparison.OrdinalIgnoreCase));
                                                        }
                                                    }
                                                }
                                            }

                                            if (subKeyName.ToLower().Equals("proxystubclsid32"))
                                            {
                                                foundUnknownKey = true;
                                                using (RegistryKey regkeyInProcServer32 = MyRegistry.OpenSubKey(regkeyCLSID, subKeyName, IsWriteable: false)!)
                                                {
                                                    proxyStubClsid32 = (regkeyInProcServer32?.GetValue(string.Empty, string.Empty) as string)!;

                                                    if (!string.IsNullOrWhiteSpace(proxyStubClsid32))
                                                    {
                                                        // Check if CLSID exists
                                                        if (clsidList is not null && clsidList.Count > 0)
                                                        {
                                                            found = found || clsidList.Any(s => s.Equals(proxyStubClsid32, StringComparison.OrdinalIgnoreCase));
                                                        }

                                                        // Check if CLSID exists
                                                        if (clsidSWOW6432 is not null && clsidSWOW6432.Count > 0)
                                                        {
                                                            foundCLSID = foundCLSID || clsidSWOW6432.Any(s => s.Equals(proxyStubClsid32, StringComparison.OrdinalIgnoreCase));
                                                        }
                                                    }
                                                }
                                            }

                                            if (subKeyName.ToLower().Equals("typelib"))
                                            {
                                                foundUnknownKey = true;
                                                using (RegistryKey regkeyInProcServer32 = MyRegistry.OpenSubKey(regkeyCLSID, subKeyName, IsWriteable: false)!)
                                                {
                                                    typeLib = (regkeyInProcServer32?.GetValue(string.Empty, string.Empty) as string)!;

                                                    if (!string.IsNullOrWhiteSpace(typeLib))
                                                    {
                                                        // Check if TypeLib exists
                                                        foundTypeLib = typeLibs?.Any(s => s.Equals(typeLib, StringComparison.OrdinalIgnoreCase)) ?? false;

                                                        // Check if TypeLib exists in WOW6432NodeTypeLib
                                                        foundWOW6432NodeTypeLib = typeLibsWOW6432?.Any(s => s.Equals(typeLib, StringComparison.OrdinalIgnoreCase)) ?? false;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Interfaces that carry none of the three subkeys are not
                                    // judged at all, even though every flag is then false.
                                    if (foundUnknownKey)
                                    {
                                        if (!found && !foundCLSID && !foundTypeLib && !foundWOW6432NodeTypeLib)
                                        {
                                            // Example: HKCR\Interface\{I} whose only subkey is
                                            // ProxyStubClsid32 naming {C}, with {C} in neither
                                            // CLSID list, gets the Name "{I} (No class or TypeLib
                                            // associated with.)". PathToClean becomes "Interface"
                                            // by stripping "HKEY_CLASSES_ROOT\" from regkey.Name,
                                            // so deletion removes HKCR\Interface\{I} and
                                            // everything under it.
                                            AddRegView(new RegistryTabModel()
                                            {
                                                Name = regkeySubkeyname + " (No class or TypeLib associated with.)",
                                                Path = regkeyCLSID.Name,
                                                RootKey = Registry.ClassesRoot,
                                                PathToClean = regkey.Name.Replace(Registry.ClassesRoot.Name + @"\", string.Empty),
                                                KeyToClean = regkeySubkeyname,
                                            }, viewModel);
                                        }
                                    }
                                }
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Reports top-level HKCR keys whose CLSID subkey names a class found neither under
        /// HKCR\CLSID nor under HKCR\WOW6432Node\CLSID. The first parallel pass collects candidates
        /// into ids_To_Find under _lock. The next two passes strike out every candidate whose ID is
        /// present in either class list, and whatever survives becomes a row. The passes run one
        /// after another, so removal always sees the complete candidate list.
        /// </summary>
        public static void ScanRegistryHKCR_CLSID(RegistryTabViewModel viewModel)
        {
            // Item1 is the class ID in lower case and Item2 is the name of the top-level HKCR key
            // that refers to it.
            List<Tuple<string, string>> ids_To_Find = [];

            // Main
            using (RegistryKey? regkey = Registry.ClassesRoot)
            {
                if (regkey is not null)
                {
                    // Every top-level name under HKCR is visited, so this pass opens a large
                    // number of keys.
                    Parallel.ForEach(regkey.GetSubKeyNames(), regkeySubkeyname =>
                    {
                        if (!string.IsNullOrWhiteSpace(regkeySubkeyname))
                        {
                            // Null-safe for CA2000
                            using (RegistryKey? regkeyKey = MyRegistry.OpenSubKey(regkey, regkeySubkeyname, IsWriteable: false))
                            {
                                // Keys that cannot be opened are skipped without a message.
                                if (regkeyKey is null)
                                {
                                    return;
                                }

                                // Skip if owner is TRUSTED 
                                string owner = regkeyKey!.GetAccessControl().GetOwner(typeof(SecurityIdentifier))!.Value;

                                if (owner == "S-1-5-80-956008885-3418522649-1831038044-1853292631-2271478464")
                                {
                                    return;
                                }

                                // Null-safe for CA2000
                                using (RegistryKey? regkeyKeyCLSID = MyRegistry.OpenSubKey(regkeyKey, "CLSID", IsWriteable: false))
                                {
                                    if (regkeyKeyCLSID is not null)
                                    {
                                        // Skip if owner is TRUSTED 
                                        owner = regkeyKeyCLSID!.GetAccessControl().GetOwner(typeof(SecurityIdentifier))!.Value;

                                        // The CLSID subkey has its own owner check, so a key can
                                        // pass the first test and still be skipped here.
                                        if (owner == "S-1-5-80-956008885-3418522649-1831038044-1853292631-2271478464")
                                        {
                                            return;
                                        }

                                        string? currentclsid;
                                        // The class ID is the default value of the CLSID subkey;
                                        // an empty or non-string value leaves nothing to check.
                                        if (!string.IsNullOrWhiteSpace(currentclsid = regkeyKeyCLSID.GetValue(string.Empty, string.Empty) as string))
                                        {
                                            // Null-safe for CA2000
                                            using (RegistryKey? regkeyKeyShell = MyRegistry.OpenSubKey(regkeyKey, "shell", IsWriteable: false))
                                            {
                                                // Only keys without a shell subkey become
                                                // candidates; a key that has one is left alone even
                                                // when its class is missing.
                                                if (regkeyKeyShell is null)
                                                {
                                                    using (_lock.EnterScope())
                                                    {
                                                        // The return ends only this worker's iteration.
                                                        // Lowering the ID affects the displayed name only,
                                                        // because the removal passes compare ignoring case.
                                                        ids_To_Find.Add(new Tuple<string, string>(currentclsid.ToLower(), regkeySubkeyname));
                                                        return;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    });

                    // Null-safe for CA2000
                    using (RegistryKey? regkeyCLSID = MyRegistry.OpenSubKey(regkey, "CLSID", IsWriteable: false))
                    {
                        if (regkeyCLSID is not null)
                        {
                            // Each class key under HKCR\CLSID removes every candidate that names
                            // it, so several ProgIDs sharing one existing class are all cleared at
                            // once.
                            Parallel.ForEach(regkeyCLSID.GetSubKeyNames(), item =>
                            {
                                if (!string.IsNullOrWhiteSpace(item))
                                {
                                    using (_lock.EnterScope())
                                    {
                                        // RemoveAll walks the whole candidate list for each class
                                        // key, so the cost grows with the number of candidates
                                        // times the number of classes; the lock makes each removal
                                        // atomic with respect to the other workers.
                                        ids_To_Find.RemoveAll(x => x.Item1.Equals(item, StringComparison.OrdinalIgnoreCase));
                                    }
                                }
                            });
                        }

                        // Null-safe for CA2000
                        using (RegistryKey? regkeyCLSIDWOW6432 = MyRegistry.OpenSubKey(regkey, @"WOW6432Node\CLSID", IsWriteable: false))
                        {
                            if (regkeyCLSIDWOW6432 is not null)
                            {
                                // The same removal runs against the 32-bit class registrations, so
                                // a class registered only under WOW6432Node still counts as
                                // existing.
                                Parallel.ForEach(regkeyCLSIDWOW6432.GetSubKeyNames(), item =>
                                {
                                    if (!string.IsNullOrWhiteSpace(item))
                                    {
                                        using (_lock.EnterScope())
                                        {
                                            ids_To_Find.RemoveAll(x => x.Item1.Equals(item, StringComparison.OrdinalIgnoreCase));
                                        }
                                    }
                                });
                            }

                            // This loop runs after both Parallel.ForEach calls have returned, so
                            // the list no longer changes and is read without the lock.
                            foreach (Tuple<string, string> item in ids_To_Find)
                            {
                                // Example: HKCR\Foo.Document\CLSID with default {ABC} and no shell
                                // subkey, where {ABC} is in neither class list, yields the Name
                                // "{abc} (does not exist)". PathToClean is null, so deletion calls
                                // DeleteSubKeyTree("Foo.Document") directly on HKCR and removes
                                // the whole key.
                                AddRegView(new RegistryTabModel()
                                {
                                    Name = item.Item1 + " (does not exist)",
                                    Path = regkey.Name + @"\" + item.Item2,
                                    RootKey = Registry.ClassesRoot,
                                    PathToClean = null!,
                                    KeyToClean = item.Item2,
                                }, viewModel);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports class registrations under HKCR\CLSID, and on a 64-bit OS under
        /// HKCR\WOW6432Node\CLSID, whose InProcServer32 or LocalServer32 default value names a file
        /// that cannot be found. Each server value is cut down to a file name or path and tried
        /// three ways: as given, under %SystemRoot%\system32 and under %SystemRoot%\SysWOW64. A row
        /// is added only when all three miss, and it deletes the whole class key. The two passes
        /// run one after the other, each with its own Parallel.ForEach.
        /// </summary>
        public static void ScanRegistryCLSID(RegistryTabViewModel viewModel)
        {
            // Expanded once and then shared read-only by all workers to build the system32 and
            // SysWOW64 fallbacks.
            string systemRoot = Environment.ExpandEnvironmentVariables("%SystemRoot%");

            // Main
            using (RegistryKey? regkey = MyRegistry.OpenSubKey(Registry.ClassesRoot, @"CLSID", IsWriteable: false))
            {
                if (regkey != null)
                {
                    Parallel.ForEach(regkey.GetSubKeyNames(), regkeySubkeyname =>
                    {
                        // Declared inside the lambda so each parallel worker has its own copy.
                        int index;
                        if (!string.IsNullOrWhiteSpace(regkeySubkeyname))
                        {
                            // Null-safe for CA2000
                            using (RegistryKey? regkeyCLSID = MyRegistry.OpenSubKey(regkey, regkeySubkeyname, IsWriteable: false))
                            {
                                if (regkeyCLSID is null)
                                {
                                    return;
                                }

                                // Skip if owner is TRUSTED 
                                string owner = regkeyCLSID!.GetAccessControl().GetOwner(typeof(SecurityIdentifier))!.Value;
                                if (owner == "S-1-5-80-956008885-3418522649-1831038044-1853292631-2271478464")
                                {
                                    return;
                                }

                                // Null-safe for CA2000
                                using (RegistryKey? regkeyInProcServer32 = MyRegistry.OpenSubKey(regkeyCLSID, @"InProcServer32", IsWriteable: false))
                                using (RegistryKey? regkeyLocalServer32 = MyRegistry.OpenSubKey(regkeyCLSID, @"LocalServer32", IsWriteable: false))
                                {
                                    // InProcServer32 is checked first. When it holds a non-empty
                                    // default value, the iteration returns after that check, so
                                    // LocalServer32 is examined only when InProcServer32 is absent
                                    // or has no usable value.
                                    if (regkeyInProcServer32 is not null)
                                    {
                                        // Skip if owner is TRUSTED 
                                        owner = regkeyInProcServer32!.GetAccessControl().GetOwner(typeof(SecurityIdentifier))!.Value;
                                        if (owner == "S-1-5-80-956008885-3418522649-1831038044-1853292631-2271478464")
                                        {
                                            return;
                                        }

                                        string? currentclsid;
                                        if (!string.IsNullOrWhiteSpace(currentclsid = regkeyInProcServer32.GetValue(string.Empty, string.Empty) as string))
                                        {
                                            // Trim quotes
                                            currentclsid = currentclsid.Trim('"');

                                            // Cut at closing quote
                                            index = currentclsid.IndexOf('"');
                                            if (index != -1)
                                            {
                                                currentclsid = currentclsid.Substring(0, index);
                                            }

                                            // Cut full path if found
                                            index = currentclsid.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                                            if (index != -1)
                                            {
                                                currentclsid = currentclsid.Substring(0, index + 4);
                                            }

                                            // A bare name such as x.dll is normally not found
                                            // relative to the working directory, but it is then
                                            // looked up under system32 and SysWOW64. DLLs
                                            // referenced by name alone are reported only when they
                                            // are in neither folder.
                                            if (!File.Exists(currentclsid))
                                            {
                                                if (!File.Exists(systemRoot + @"\system32\" + currentclsid))
                                                {
                                                    if (!File.Exists(systemRoot + @"\SysWOW64\" + currentclsid))
                                                    {
                                                        // PathToClean becomes "CLSID" after the HKCR prefix
                                                        // is stripped from regkey.Name, and KeyToClean is
                                                        // the class key name, so deletion removes the class
                                                        // with all its server subkeys, not just the server
                                                        // entry.
                                                        AddRegView(new RegistryTabModel()
                                                        {
                                                            Name = currentclsid + " (does not exist)",
                                                            Path = regkeyInProcServer32.Name,
                                                            RootKey = Registry.ClassesRoot,
                                                            PathToClean = regkey.Name.Replace(Registry.ClassesRoot.Name + @"\", string.Empty),
                                                            KeyToClean = regkeySubkeyname,
                                                        }, viewModel);
                                                    }
                                                }
                                            }

                                            // The iteration ends even when the file was found,
                                            // which keeps LocalServer32 from being checked for
                                            // classes that have a usable InProcServer32.
                                            return;
                                        }
                                    }

                                    // The same trimming and three-place lookup are applied here.
                                    // The row's Path shows the LocalServer32 key, but deletion
                                    // still targets the whole class key.
                                    if (regkeyLocalServer32 is not null)
                                    {
                                        // Skip if owner is TRUSTED 
                                        owner = regkeyLocalServer32!.GetAccessControl().GetOwner(typeof(SecurityIdentifier))!.Value;
                                        if (owner == "S-1-5-80-956008885-3418522649-1831038044-1853292631-2271478464")
                                        {
                                            return;
                                        }

                                        string? currentclsid;
                                        if (!string.IsNullOrWhiteSpace(currentclsid = regkeyLocalServer32.GetValue(string.Empty, string.Empty) as string))
                                        {
                                            // Trim quotes
                                            currentclsid = currentclsid.Trim('"');

                                            // Cut at closing quote
                                            index = currentclsid.IndexOf('"');
                                            if (index != -1)
                                            {
                                                currentclsid = currentclsid.Substring(0, index);
                                            }

                                            // Cut full path if found
                                            index = currentclsid.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                                            if (index != -1)
                                            {
                                                currentclsid = currentclsid.Substring(0, index + 4);
                                            }

                                            if (!File.Exists(currentclsid))
                                            {
                                                if (!File.Exists(systemRoot + @"\system32\" + currentclsid))
                                                {
                                                    if (!File.Exists(systemRoot + @"\SysWOW64\" + currentclsid))
                                                    {
                                                        AddRegView(new RegistryTabModel()
                                                        {
                                                            Name = currentclsid + " (does not exist)",
                                                            Path = regkeyLocalServer32.Name,
                                                            RootKey = Registry.ClassesRoot,
                                                            PathToClean = regkey.Name.Replace(Registry.ClassesRoot.Name + @"\", string.Empty),
                                                            KeyToClean = regkeySubkeyname,
                                                        }, viewModel);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    });
                }
            }

            // Second loop for Wow6432Node
            if (Environment.Is64BitOperatingSystem)
            {
                // For 32-bit registrations, the path is first lowered and any c:\windows\syswow64
                // prefix is rewritten to the System folder before the three lookups. If those
                // miss, c:\program files\ is rewritten to the ProgramFilesX86 folder and
                // c:\windows\system32 to the SystemX86 folder, and the three lookups run again; a
                // row is added only when both rounds miss.
                using (RegistryKey? regkey = MyRegistry.OpenSubKey(Registry.ClassesRoot, @"WOW6432Node\CLSID", IsWriteable: false))
                {
                    if (regkey is not null)
                    {
                        Parallel.ForEach(regkey.GetSubKeyNames(), regkeySubkeyname =>
                        {
                            int index;
                            if (!string.IsNullOrWhiteSpace(regkeySubkeyname))
                            {
                                // Null-safe for CA2000
                                using (RegistryKey? regkeyCLSID = MyRegistry.OpenSubKey(regkey, regkeySubkeyname, IsWriteable: false))
                                {
                                    if (regkeyCLSID is null)
                                    {
                                        return;
                                    }

                                    // Skip if owner is TRUSTED 
                                    string owner = regkeyCLSID!.GetAccessControl().GetOwner(typeof(SecurityIdentifier))!.Value;
                                    if (owner == "S-1-5-80-956008885-3418522649-1831038044-1853292631-2271478464")
                                    {
                                        return;
                                    }

                                    // Null-safe for CA2000
                                    using (RegistryKey? regkeyInProcServer32 = MyRegistry.OpenSubKey(regkeyCLSID, @"InProcServer32", IsWriteable: false))
                                    using (RegistryKey? regkeyLocalServer32 = MyRegistry.OpenSubKey(regkeyCLSID, @"LocalServer32", IsWriteable: false))
                                    {
                                        if (regkeyInProcServer32 is not null)
                                        {
                                            // Skip if owner is TRUSTED 
                                            owner = regkeyInProcServer32!.GetAccessControl().GetOwner(typeof(SecurityIdentifier))!.Value;
                                            if (owner == "S-1-5-80-956008885-3418522649-1831038044-1853292631-2271478464")
                                            {
                                                return;
                                            }

                                            string? currentclsid;
                                            if (!string.IsNullOrWhiteSpace(currentclsid = regkeyInProcServer32.GetValue(string.Empty, string.Empty) as string))
                                            {
                                                // Trim quotes
                                                currentclsid = currentclsid.Trim('"');

                                                // Cut at closing quote
                                                index = currentclsid.IndexOf('"');
                                                if (index != -1)
                                                {
                                                    currentclsid = currentclsid.Substring(0, index);
                                                }

                                                // Cut full path if found
                                                index = currentclsid.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                                                if (index != -1)
                                                {
                                                    currentclsid = currentclsid.Substring(0, index + 4);
                                                }

                                                // Replace is case-sensitive, so the ToLower before
                                                // it lets prefixes written in any case match; as a
                                                // result, the Name shown for these rows is in lower
                                                // case.
                                                currentclsid = currentclsid.ToLower().Replace(@"c:\windows\syswow64", Environment.GetFolderPath(Environment.SpecialFolder.System));
                                                if (!File.Exists(currentclsid))
                                                {
                                                    if (!File.Exists(systemRoot + @"\system32\" + currentclsid))
                                                    {
                                                        if (!File.Exists(systemRoot + @"\SysWOW64\" + currentclsid))
                                                        {
                                                            // Example: C:\Program Files\Foo\foo.dll under
                                                            // WOW6432Node becomes c:\program files\foo\foo.dll.
                                                            // If that is missing, it is retried with the prefix
                                                            // replaced by the ProgramFilesX86 folder. It is
                                                            // reported only if that path is also absent, and the
                                                            // Name shows the rewritten path.
                                                            currentclsid = currentclsid.ToLower().Replace(@"c:\program files\", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\");
                                                            currentclsid = currentclsid.ToLower().Replace(@"c:\windows\system32", Environment.GetFolderPath(Environment.SpecialFolder.SystemX86));

                                                            if (!File.Exists(currentclsid))
                                                            {
                                                                if (!File.Exists(systemRoot + @"\system32\" + currentclsid))
                                                                {
                                                                    if (!File.Exists(systemRoot + @"\SysWOW64\" + currentclsid))
                                                                    {
                                                                        AddRegView(new RegistryTabModel()
                                                                        {
                                                                            Name = currentclsid + " (does not exist)",
                                                                            Path = regkeyInProcServer32.Name,
                                                                            RootKey = Registry.ClassesRoot,
                                                                            PathToClean = regkey.Name.Replace(Registry.ClassesRoot.Name + @"\", string.Empty),
                                                                            KeyToClean = regkeySubkeyname,
                                                                        }, viewModel);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                // As in the first pass, a usable InProcServer32
                                                // value ends the iteration whether or not a row was
                                                // added.
                                                return;
                                            }
                                        }

                                        // This branch mirrors the InProcServer32 one above,
                                        // including both rewrite rounds, for classes whose
                                        // InProcServer32 is absent or empty.
                                        if (regkeyLocalServer32 is not null)
                                        {
                                            // Skip if owner is TRUSTED 
                                            owner = regkeyLocalServer32!.GetAccessControl().GetOwner(typeof(SecurityIdentifier))!.Value;
                                            if (owner == "S-1-5-80-956008885-3418522649-1831038044-1853292631-2271478464")
                                            {
                                                return;
                                            }

                                            string? currentclsid;
                                            if (!string.IsNullOrWhiteSpace(currentclsid = regkeyLocalServer32.GetValue(string.Empty, string.Empty) as string))
                                            {
                                                // Trim quotes
                                                currentclsid = currentclsid.Trim('"');

                                                // Cut at closing quote
                                                index = currentclsid.IndexOf('"');
                                                if (index != -1)
                                                {
                                                    currentclsid = currentclsid.Substring(0, index);
                                                }

                                                // Cut full path if found
                                                index = currentclsid.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                                                if (index != -1)
                                                {
                                                    currentclsid = currentclsid.Substring(0, index + 4);
                                                }

                                                currentclsid = currentclsid.ToLower().Replace(@"c:\windows\syswow64", Environment.GetFolderPath(Environment.SpecialFolder.System));
                                                if (!File.Exists(currentclsid))
                                                {
                                                    if (!File.Exists(systemRoot + @"\system32\" + currentclsid))
                                                    {
                                                        if (!File.Exists(systemRoot + @"\SysWOW64\" + currentclsid))
                                                        {
                                                            currentclsid = currentclsid.ToLower().Replace(@"c:\program files\", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\");
                                                            currentclsid = currentclsid.ToLower().Replace(@"c:\windows\system32", Environment.GetFolderPath(Environment.SpecialFolder.SystemX86));

                                                            if (!File.Exists(currentclsid))
                                                            {
                                                                if (!File.Exists(systemRoot + @"\system32\" + currentclsid))
                                                                {
                                                                    if (!File.Exists(systemRoot + @"\SysWOW64\" + currentclsid))
                                                                    {
                                                                        AddRegView(new RegistryTabModel()
                                                                        {
                                                                            Name = currentclsid + " (does not exist)",
                                                                            Path = regkeyLocalServer32.Name,
                                                                            RootKey = Registry.ClassesRoot,
                                                                            PathToClean = regkey.Name.Replace(Registry.ClassesRoot.Name + @"\", string.Empty),
                                                                            KeyToClean = regkeySubkeyname,
                                                                        }, viewModel);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Reports value names under the Windows Installer Folders key that name a directory which
        /// no longer exists. Each value name is itself a folder path, and the row targets just that
        /// value: with KeyToClean null, deletion removes the value and keeps the key. Names
        /// containing config.msi are never reported, whether or not they exist. The values are
        /// checked one after another, without parallelism.
        /// </summary>
        public static void Folder(RegistryTabViewModel viewModel)
        {
            using (RegistryKey? regkey = MyRegistry.OpenSubKey(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\Folders", IsWriteable: false))
            {
                if (regkey != null)
                {
                    foreach (string item in regkey.GetValueNames())
                    {
                        // Example: a value named C:\Program Files\Old\ whose folder was removed
                        // yields the Name "C:\Program Files\Old\ (does not exist)" and a
                        // ValueToClean equal to that same name.
                        if (item is not null && !item.Contains("config.msi", StringComparison.OrdinalIgnoreCase) && !Directory.Exists(item))
                        {
                            AddRegView(new RegistryTabModel()
                            {
                                Name = item + " (does not exist)",
                                Path = regkey.Name,
                                RootKey = Registry.LocalMachine,
                                PathToClean = regkey.Name.Replace(Registry.LocalMachine.Name + @"\", string.Empty),
                                KeyToClean = null,
                                ValueToClean = item,
                            }, viewModel);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every scanner sends its rows to the view model through this method. It is called from
        /// Parallel.ForEach workers and from separate Task.Run threads, so RegistryViewAddItem
        /// receives items from several threads at once.
        /// </summary>
        private static void AddRegView(RegistryTabModel item, RegistryTabViewModel viewModel)
        {
            viewModel.RegistryViewAddItem(item);
        }

        #region Shellbags

        /// <summary>
        /// Offers the whole Bags and BagMRU keys of the chosen user for deletion whenever they
        /// exist, both in the user hive and in its _Classes hive under HKEY_USERS; their contents
        /// are not examined. When the view model has no user SID, nothing is scanned.
        /// </summary>
        private static void ScanShellbags(RegistryTabViewModel viewModel)
        {
            string? sid = viewModel.UserSid;
            if (string.IsNullOrWhiteSpace(sid))
            {
                return;
            }

            // Shellbags in the user hive and in the user classes hive.
            (string subtree, string sub, string prefix)[] paths =
            [
                (sid + @"\Software\Microsoft\Windows\Shell",                 "Bags",    @"HKEY_CURRENT_USER\Software\Microsoft\Windows\Shell\Bags"),
                (sid + @"\Software\Microsoft\Windows\Shell",                 "BagMRU",  @"HKEY_CURRENT_USER\Software\Microsoft\Windows\Shell\BagMRU"),
                (sid + @"_Classes\Local Settings\Software\Microsoft\Windows\Shell", "Bags",   @"HKEY_CURRENT_USER\Software\Classes\Local Settings\Software\Microsoft\Windows\Shell\Bags"),
                (sid + @"_Classes\Local Settings\Software\Microsoft\Windows\Shell", "BagMRU", @"HKEY_CURRENT_USER\Software\Classes\Local Settings\Software\Microsoft\Windows\Shell\BagMRU"),
            ];

            // Each tuple holds the parent path relative to HKEY_USERS, the key to delete, and an
            // HKEY_CURRENT_USER-style path used only for display. Example:
            // sid\Software\Microsoft\Windows\Shell with Bags gives PathToClean
            // sid\Software\Microsoft\Windows\Shell and KeyToClean Bags, so deletion removes that
            // Bags key with its whole tree.
            foreach ((string subtree, string sub, string prefix) in paths)
            {
                bool exists = false;
                // Any failure while opening, such as denied access, leaves exists false, so that
                // key is simply not offered.
                try
                {
                    using (RegistryKey? rk = MyRegistry.OpenSubKey(Registry.Users, subtree + @"\" + sub, IsWriteable: false))
                    {
                        exists = rk is not null;
                    }
                }
                catch (Exception)
                {
                }

                if (exists)
                {
                    AddRegView(new RegistryTabModel()
                    {
                        Name = "Shellbags — " + sub,
                        Path = prefix,
                        RootKey = Registry.Users,
                        PathToClean = subtree,
                        KeyToClean = sub,
                        ValueToClean = null,
                    }, viewModel);
                }
            }
        }

        #endregion

        #region AppPaths

        /// <summary>
        /// Checks App Paths in the machine key, in its WOW6432Node view and in the chosen user's
        /// hive, then the user's Compatibility Assistant Store values, all sequentially. winDir
        /// ends in exactly one backslash, so the prefix test matches only paths inside the Windows
        /// folder: C:\Windows\x.exe is skipped, but C:\WindowsTools\x.exe is not.
        /// </summary>
        private static void ScanAppPaths(RegistryTabViewModel viewModel)
        {
            string winDir = Environment.GetFolderPath(Environment.SpecialFolder.Windows).TrimEnd('\\') + "\\";

            ScanAppPathsKey(Registry.LocalMachine,
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths",
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths",
                winDir, viewModel);
            ScanAppPathsKey(Registry.LocalMachine,
                @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\App Paths",
                @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\App Paths",
                winDir, viewModel);

            // Per-user App Paths
            string? sid = viewModel.UserSid;
            // Without a SID, both per-user scans are skipped; the machine-wide scans above have
            // already run by then.
            if (string.IsNullOrWhiteSpace(sid))
            {
                return;
            }

            ScanAppPathsKey(Registry.Users,
                sid + @"\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths",
                @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths",
                winDir, viewModel);

            // App Compatibility (Compatibility Assistant Store)
            string storeRel = sid + @"\Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Compatibility Assistant\Store";
            // In this key each value name is itself an executable path; the data stored in the
            // values is not read.
            using (RegistryKey? store = MyRegistry.OpenSubKey(Registry.Users, storeRel, IsWriteable: false))
            {
                if (store is null)
                {
                    return;
                }

                // Each value is judged by IsMissingFile alone, without the Windows-folder
                // exclusion used for App Paths, and its row deletes only that value.
                foreach (string valueName in store.GetValueNames())
                {
                    // An exception from one value is swallowed so the remaining values are still
                    // checked.
                    try
                    {
                        if (!IsMissingFile(valueName, out string? path))
                        {
                            continue;
                        }

                        AddRegView(new RegistryTabModel()
                        {
                            Name = path + " (does not exist)",
                            Path = @"HKEY_CURRENT_USER\Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Compatibility Assistant\Store",
                            RootKey = Registry.Users,
                            PathToClean = storeRel,
                            KeyToClean = null,
                            ValueToClean = valueName,
                        }, viewModel);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Scans one App Paths key. Each subkey's default value is taken as the path of its
        /// program, and the subkey is reported when IsMissingFile calls that path stale and it is
        /// not under the Windows folder. root decides both where the key is opened and which hive
        /// the row deletes from; relPath becomes PathToClean, and display serves only the shown
        /// Path. The row deletes the whole subkey.
        /// </summary>
        private static void ScanAppPathsKey(RegistryKey root, string relPath, string display, string winDir, RegistryTabViewModel viewModel)
        {
            using (RegistryKey? appPaths = MyRegistry.OpenSubKey(root, relPath, IsWriteable: false))
            {
                if (appPaths is null)
                {
                    return;
                }

                foreach (string sub in appPaths.GetSubKeyNames())
                {
                    // An exception from one subkey, for example while reading its access control,
                    // is swallowed so the loop goes on with the next.
                    try
                    {
                        if (string.IsNullOrWhiteSpace(sub))
                        {
                            continue;
                        }

                        using (RegistryKey? key = MyRegistry.OpenSubKey(appPaths, sub, IsWriteable: false))
                        {
                            if (key is null)
                            {
                                continue;
                            }

                            // Owner check only for HKLM
                            if (ReferenceEquals(root, Registry.LocalMachine))
                            {
                                string owner = key.GetAccessControl().GetOwner(typeof(SecurityIdentifier))!.Value;
                                if (owner == "S-1-5-80-956008885-3418522649-1831038044-1853292631-2271478464")
                                {
                                    continue;
                                }
                            }

                            // A subkey is skipped when its default value is missing or not a
                            // string, or when its path exists or cannot be judged. After a true
                            // result, path holds the unquoted, expanded file path.
                            if (key.GetValue(string.Empty) is not string raw || !IsMissingFile(raw, out string? path))
                            {
                                continue;
                            }

                            // Example: with winDir C:\Windows\, a target of
                            // C:\Windows\System32\gone.exe is never reported, even though it is
                            // missing.
                            if (path!.StartsWith(winDir, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }

                            // Example: App Paths\foo.exe with default "C:\Tools\foo.exe", where
                            // C:\ exists and the file does not, yields the Name "foo.exe →
                            // C:\Tools\foo.exe (does not exist)".
                            AddRegView(new RegistryTabModel()
                            {
                                Name = sub + " → " + path + " (does not exist)",
                                Path = display + @"\" + sub,
                                RootKey = root,
                                PathToClean = relPath,
                                KeyToClean = sub,
                                ValueToClean = null,
                            }, viewModel);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        // Returns the expanded path; true only when the root exists and the file is gone.
        // Paths without a backslash and UNC paths are left alone.
        private static bool IsMissingFile(string raw, out string? path)
        {
            // path stays null on every false return, so callers read it only after a true result.
            path = null;

            if (string.IsNullOrWhiteSpace(raw))
            {
                return false;
            }

            string p = raw.Trim();
            // Example: "C:\A\b.exe" -run becomes C:\A\b.exe. A value with only an opening quote
            // has close -1 and is simply stripped of quotes. The value "" gives close 1, is
            // trimmed to empty, and then fails the backslash test below.
            if (p.StartsWith('"')) // standard quoted command line: "path" args
            {
                int close = p.IndexOf('"', 1);
                p = close > 1 ? p.Substring(1, close - 1) : p.Trim('"');
            }

            // Expansion happens after unquoting, so %ProgramFiles%\App\app.exe is checked as the
            // real folder path; a variable that is not defined stays as written.
            p = Environment.ExpandEnvironmentVariables(p);

            // This test runs after expansion, so a variable that expands to a network path is left
            // alone as well.
            if (!p.Contains('\\') || p.StartsWith(@"\\", StringComparison.Ordinal)) // UNC/no-path
            {
                return false;
            }

            // Skip roots that are not present
            try
            {
                // Path.GetPathRoot gives C:\ for C:\A\b.exe, while a relative path such as A\b.exe
                // has an empty root and returns false. Example: D:\Games\x.exe with no D: drive
                // returns false rather than stale.
                string? root = Path.GetPathRoot(p);
                if (string.IsNullOrEmpty(root) || !Directory.Exists(root) || File.Exists(p))
                {
                    return false;
                }
            }
            catch
            {
                // Any exception from the root or file checks, for instance from characters that
                // are invalid in a path, counts as not stale.
                return false;
            }

            path = p;
            return true; // root exists, file doesn't → stale
        }

        #endregion

        #region Firewall rules

        /// <summary>
        /// Reports firewall rules, stored as one value per rule under the machine's FirewallRules
        /// key, whose App= program no longer exists. A rule is skipped when it has no App field or
        /// its App is not a path. It is also skipped when it belongs to a packaged app or points to
        /// a device path, a WindowsApps folder or the Windows folder. Finally, it is skipped when
        /// its drive root is absent or the file is present. Every other rule gets a row that
        /// deletes that one value.
        /// </summary>
        private static void ScanFirewallRules(RegistryTabViewModel viewModel)
        {
            string winDir = Environment.GetFolderPath(Environment.SpecialFolder.Windows).TrimEnd('\\') + "\\";

            // Each value name is a rule key; the value is a pipe-delimited rule string with an App=<exe> field.
            using (RegistryKey? rules = MyRegistry.OpenSubKey(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\FirewallRules", IsWriteable: false))
            {
                if (rules is null)
                {
                    return;
                }

                foreach (string valueName in rules.GetValueNames())
                {
                    try
                    {
                        if (string.IsNullOrWhiteSpace(valueName) || rules.GetValue(valueName) is not string blob)
                        {
                            continue;
                        }

                        // App= must start the string or follow a pipe
                        Match m = Regex.Match(blob, @"(?:^|\|)App=([^|]+)", RegexOptions.IgnoreCase);
                        if (!m.Success)
                        {
                            continue;
                        }

                        string raw = m.Groups[1].Value.Trim();
                        // A value without any slash is skipped; unlike IsMissingFile, a path
                        // written only with forward slashes passes this test.
                        if (!raw.Contains('\\') && !raw.Contains('/'))
                        {
                            continue; // not a real path
                        }

                        // Skip packaged app rules
                        if (blob.Contains("|AppPkgId=", StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        // The value is expanded before the prefix checks, so rules written with
                        // environment variables are compared as real paths; for example,
                        // %SystemRoot%\x.exe then falls under the winDir skip.
                        string path = Environment.ExpandEnvironmentVariables(raw);

                        if (path.StartsWith(@"\device\", StringComparison.OrdinalIgnoreCase) || path.Contains(@"\WindowsApps\", StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        if (path.StartsWith(winDir, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        // Skip roots that are not present
                        string? root = Path.GetPathRoot(path);
                        // A rule for a program on a drive letter that is not currently present is
                        // kept rather than reported.
                        if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
                        {
                            continue;
                        }

                        if (File.Exists(path))
                        {
                            continue;
                        }

                        // PathToClean is the FirewallRules path relative to HKLM and ValueToClean
                        // is the rule's value name, so deletion removes that single rule entry;
                        // the Name shows the expanded program path.
                        AddRegView(new RegistryTabModel()
                        {
                            Name = path + " (does not exist)",
                            Path = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\FirewallRules",
                            RootKey = Registry.LocalMachine,
                            PathToClean = @"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\FirewallRules",
                            KeyToClean = null,
                            ValueToClean = valueName,
                        }, viewModel);
                    }
                    catch (Exception)
                    {
                        // Best-effort; never block the scan.
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Saves the key at rootKey\regkeyPath to filepath through RegSaveKey and logs the outcome
        /// through NewLogs. A key that cannot be opened is logged as critical and nothing is
        /// written. The key stays open until the using block ends, so the raw handle passed to
        /// RegSaveKey remains valid for the whole call.
        /// </summary>
        public static void BackupRegV2(RegistryKey rootKey, string regkeyPath, string filepath)
        {
            filepath = filepath.Replace(":", "-"); // Windows doesn't allow ":" in file names, so we replace it with "-"
            using (RegistryKey? regkeyCLSID = MyRegistry.OpenSubKey(rootKey, regkeyPath, IsWriteable: true))
            {
                if (regkeyCLSID is null)
                {
                    NewLogs.AddCritical(LogEntry.ActionType.Registry, regkeyPath + " returned null !!");
                    return;
                }

                // Any non-zero result, for example when the target file already exists, produces
                // only the generic warning; the error code itself is not logged.
                int result = RegSaveKey(regkeyCLSID.Handle.DangerousGetHandle(), filepath, IntPtr.Zero);
                if (result == 0)
                {
                    NewLogs.AddMessage(LogEntry.ActionType.Registry, "The key was saved successfully");
                    return;
                }

                NewLogs.AddWarning(LogEntry.ActionType.Registry, "An error occurred while saving the key");
            }
        }

        /// <summary>
        /// Saves a key by running reg.exe save hidden and without a shell; /y makes it overwrite an
        /// existing file. HKEY_CLASSES_ROOT anywhere in strKey, matched ignoring case, becomes
        /// HKCR, so HKEY_CLASSES_ROOT\CLSID\{X} is passed as HKCR\CLSID\{X}. Only exceptions, for
        /// instance when reg.exe cannot be started, are recorded, each appended as a line to
        /// App.AppData.RegError.
        /// </summary>
        public static void BackupReg(string strKey, string filepath)
        {
            strKey = strKey.Replace("HKEY_CLASSES_ROOT", "HKCR", StringComparison.OrdinalIgnoreCase);
            filepath = filepath.Replace(":", "-");

            // Save registry key to file
            try
            {
                using (System.Diagnostics.Process process = new System.Diagnostics.Process())
                {
                    process.StartInfo.FileName = @"reg.exe";
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.CreateNoWindow = true;
                    // ArgumentList passes each argument separately, so key paths and file paths
                    // containing spaces reach reg.exe intact.
                    process.StartInfo.ArgumentList.Add("save");
                    process.StartInfo.ArgumentList.Add(strKey);
                    process.StartInfo.ArgumentList.Add(filepath);
                    process.StartInfo.ArgumentList.Add("/y");
                    process.Start();

                    string output = process.StandardOutput.ReadToEnd();
                    string err = process.StandardError.ReadToEnd();

                    process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                App.AppData.RegError += ex.Message + Environment.NewLine;
            }
        }

        /// <summary>
        /// Deletes every checked row in registryView. Rows with KeyToClean null delete
        /// ValueToClean, and all other rows delete the KeyToClean subkey tree. The parent is
        /// RootKey itself when PathToClean is empty; otherwise RootKey\PathToClean is opened
        /// writable. Successful rows are removed from the collection; failed ones stay and are
        /// logged as errors. All work is synchronous, and the method returns an already completed
        /// task after logging.
        /// </summary>
        public static Task DeleteRegistryKeyorValue(System.Collections.ObjectModel.ObservableCollection<RegistryTabModel> registryView)
        {
            // The loop walks a ToArray snapshot, so removing rows from registryView inside it does
            // not disturb the enumeration.
            List<string> doneMessages = [];
            List<string> errors = [];

            // Remove selected keys
            foreach (RegistryTabModel checkedItem in registryView.ToArray().Where(x => x.Check))
            {
                // Registry key
                if (checkedItem.KeyToClean is null)
                {
                    // Registry value
                    if (checkedItem.RootKey is not null && !string.IsNullOrWhiteSpace(checkedItem.ValueToClean))
                    {
                        // An empty PathToClean means the value sits directly on the root key
                        // itself.
                        if (checkedItem.PathToClean is null || string.IsNullOrWhiteSpace(checkedItem.PathToClean))
                        {
                            try
                            {
                                // DeleteValue throws when the value is absent, so a value already
                                // removed elsewhere lands in the catch and stays in the view.
                                checkedItem.RootKey.DeleteValue(checkedItem.ValueToClean);
                                doneMessages.Add(checkedItem.RootKey.Name + " ---> " + checkedItem.ValueToClean);

                                registryView.Remove(checkedItem);
                                // The continue after success or failure keeps the row from falling
                                // through to the key-deletion code below.
                                continue;
                            }
                            catch (Exception ex)
                            {
                                errors.Add(checkedItem.RootKey.Name + " ---> " + checkedItem.ValueToClean + " Failed to remove value. (" + ex.Message + ")");
                                continue;
                            }
                        }

                        // When the parent key cannot be opened, for example because it was already
                        // deleted, nothing is logged and the row stays in the view.
                        using (RegistryKey? regkeyReference = MyRegistry.OpenSubKey(checkedItem.RootKey, checkedItem.PathToClean, IsWriteable: true))
                        {
                            if (regkeyReference is not null)
                            {
                                try
                                {
                                    regkeyReference.DeleteValue(checkedItem.ValueToClean);
                                    doneMessages.Add(regkeyReference.Name + " ---> " + checkedItem.ValueToClean);

                                    registryView.Remove(checkedItem);
                                    continue;
                                }
                                catch (Exception ex)
                                {
                                    // The error names only the root, not the full parent path; the
                                    // row stays in the view so it can be tried again.
                                    errors.Add(checkedItem.RootKey.Name + " ---> " + checkedItem.ValueToClean + " Failed to remove value. (" + ex.Message + ")");
                                }
                            }
                        }
                    }
                    // Every value row ends here, including rows without a root or value name,
                    // which are skipped without a message.
                    continue;
                }

                // Registry sub key
                if (checkedItem.RootKey is not null && !string.IsNullOrWhiteSpace(checkedItem.KeyToClean))
                {
                    if (checkedItem.PathToClean is null || string.IsNullOrWhiteSpace(checkedItem.PathToClean))
                    {
                        try
                        {
                            // DeleteSubKeyTree removes the key and all its descendants; rows from
                            // ScanRegistryHKCR_CLSID come here, with KeyToClean set to a top-level
                            // HKCR name.
                            checkedItem.RootKey.DeleteSubKeyTree(checkedItem.KeyToClean);
                            doneMessages.Add(checkedItem.RootKey.Name + " ---> " + checkedItem.KeyToClean);

                            registryView.Remove(checkedItem);
                            continue;
                        }
                        catch (Exception ex)
                        {
                            errors.Add(checkedItem.RootKey.Name + " ---> " + checkedItem.KeyToClean + " Failed to remove value. (" + ex.Message + ")");
                            continue;
                        }
                    }

                    // Example: an Interface row opens HKCR\Interface writable and deletes its
                    // {IID} subkey tree; a Shellbags row opens
                    // HKEY_USERS\sid\Software\Microsoft\Windows\Shell and deletes Bags.
                    using (RegistryKey? regkeyReference = MyRegistry.OpenSubKey(checkedItem.RootKey, checkedItem.PathToClean, IsWriteable: true))
                    {
                        if (regkeyReference is not null)
                        {
                            try
                            {
                                // DeleteSubKeyTree throws when the subkey is absent, so a row
                                // whose key was already removed ends up in errors and stays in the
                                // view.
                                regkeyReference.DeleteSubKeyTree(checkedItem.KeyToClean);
                                doneMessages.Add(regkeyReference.Name + " ---> " + checkedItem.KeyToClean);

                                registryView.Remove(checkedItem);
                                continue;
                            }
                            catch (Exception ex)
                            {
                                errors.Add(regkeyReference.Name + " ---> " + checkedItem.KeyToClean + " Failed to remove value. (" + ex.Message + ")");
                                continue;
                            }
                        }
                    }
                }
            }

            // The counts are taken before the header lines are inserted, so they count entries
            // only. Example: two deletions and one failure log "2 Value(s) removed." followed by
            // two entries, and "1 Value(s) failed to removed." followed by one entry.
            int countDone = doneMessages.Count;
            int countError = errors.Count;

            if (countDone > 0)
            {
                doneMessages.Insert(0, $"{countDone} Value(s) removed.");
                NewLogs.AddMessages(LogEntry.ActionType.Registry, doneMessages);
            }

            if (countError > 0)
            {
                errors.Insert(0, $"{countError} Value(s) failed to removed.");
                NewLogs.AddWarnings(LogEntry.ActionType.Registry, errors);
            }

            // All the work above has already run on the calling thread, so awaiting the returned
            // task only resumes the caller.
            return Task.CompletedTask;
        }

        #endregion
    }
}
