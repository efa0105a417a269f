/*
 * The installed Store packages of the current user, listed through Windows' PackageManager
 * (Windows.Management.Deployment) and removed for all users, as the AppX window's confirmation says.
 */
using Windows.ApplicationModel;
using Windows.Management.Deployment;

namespace AlmeVan.Data
{
    public static class AppX_Manager
    {
        /// <summary>Every package installed for the current user.</summary>
        public static IEnumerable<Package> ListAppx() => new PackageManager().FindPackagesForUser(string.Empty);

        /// <summary>Removes a package by its full name for all users (needs administrator rights); true when
        /// Windows reports the removal as completed.</summary>
        public static async Task<bool> RemoveAppXAsync(string fullName)
        {
            var result = await new PackageManager().RemovePackageAsync(fullName, RemovalOptions.RemoveForAllUsers);
            if (result.ExtendedErrorCode != null)
                NewLogs.AddWarning(Models.LogEntry.ActionType.Tools, fullName + " : " + result.ErrorText);
            return result.ExtendedErrorCode == null;
        }
    }
}
