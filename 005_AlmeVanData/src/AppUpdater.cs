namespace AlmeVan.Data;

/// <summary>Checks for and installs a newer release of the program.</summary>
public class AppUpdater
{
    /// <summary>A release newer than the running one.</summary>
    public sealed class UpdateInfo
    {
        public string LatestVersion { get; init; } = string.Empty;
        public string ReleaseNotesUrl { get; init; } = string.Empty;
    }
}
