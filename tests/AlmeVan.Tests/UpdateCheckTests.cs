/*
 * Evaluate is fed hand-built UpdateInfos and a path to an assembly that exists. TryApplyStaged is
 * run against a real staging folder beside the test binaries. The staging test runs three
 * scenarios in a row in the same folders, and each one starts from what the previous left. The
 * finally block removes the target, its .old copy and the staging folder even when an assertion
 * fails.
 */
using System.Text.Json;

namespace AlmeVan.Tests;

// UpdateCheck's decisions on a version.json and on a staged release, without the network.
public class UpdateCheckTests
{
    /// <summary>
    /// An existing assembly path gives Evaluate a real file. The last case of the
    /// unsupported-version test uses a path that does not exist instead.
    /// </summary>
    private static readonly string Dll = typeof(UpdateCheck).Assembly.Location;

    /// <summary>
    /// Only the two version strings vary between cases; the URL fields are fixed.
    /// </summary>
    private static UpdateCheck.UpdateInfos Online(string latest, string minimum) =>
        new() { LatestVersion = latest, MinimumSupportedVersion = minimum, DownloadUrl = "u", ReleaseNotesUrl = "n" };

    [Fact]
    public void NewerReleaseOffersAnUpdateOfTheAssembly()
    {
        var check = UpdateCheck.Evaluate(Online("999.0.0.0", "0.1"), Dll, "1.0.0.0");
        Assert.True(check.DllHasUpdate);
        Assert.False(check.MainHasUpdate);
        Assert.Equal("999.0.0.0", check.LatestVersion);
    }

    [Fact]
    public void SameOrOlderReleaseOffersNothing()
    {
        var check = UpdateCheck.Evaluate(Online("0.0.0.1", "0.1"), Dll, "1.0.0.0");
        Assert.False(check.DllHasUpdate);
        Assert.False(check.MainHasUpdate);
    }

    [Fact]
    public void UnsupportedMainVersionNeedsTheMainProgramAndSkipsTheAssembly()
    {
        var check = UpdateCheck.Evaluate(Online("999.0.0.0", "2.0"), Dll, "1.5");
        Assert.True(check.MainHasUpdate);
        Assert.False(check.DllHasUpdate);
        // Main 3.0 meets the minimum, yet a path to a missing file still yields no assembly
        // update.
        Assert.False(UpdateCheck.Evaluate(Online("999.0.0.0", "2.0"), Path.Combine(Path.GetTempPath(), "none.dll"), "3.0").DllHasUpdate);
    }

    [Fact]
    public void StagedReleaseMovesIntoPlaceOnlyWithItsManifest()
    {
        // Both paths sit in AppContext.BaseDirectory, which is where TryApplyStaged is expected to
        // look.
        var staging = Path.Combine(AppContext.BaseDirectory, UpdateCheck.StagingFolderName);
        var target = Path.Combine(AppContext.BaseDirectory, "staged-release-file.txt");
        try
        {
            // Interrupted staging (no manifest) is thrown away.
            Directory.CreateDirectory(staging);
            File.WriteAllText(Path.Combine(staging, "staged-release-file.txt"), "half");
            // A staging folder without update.json returns null and is deleted, and its file is
            // not copied to the target.
            Assert.Null(UpdateCheck.TryApplyStaged());
            Assert.False(Directory.Exists(staging));
            Assert.False(File.Exists(target));

            // The file it replaces is moved aside (Windows cannot overwrite a running image) and
            // removed at the next start.
            File.WriteAllText(target, "old");
            Directory.CreateDirectory(staging);
            File.WriteAllText(Path.Combine(staging, "staged-release-file.txt"), "new");
            File.WriteAllText(Path.Combine(staging, "update.json"),
                JsonSerializer.Serialize(new { LatestVersion = "2.0", ReleaseNotesUrl = "http://127.0.0.1/notes" }));
            // When the move succeeds, the manifest's ReleaseNotesUrl is returned.
            Assert.Equal("http://127.0.0.1/notes", UpdateCheck.TryApplyStaged());
            Assert.Equal("new", File.ReadAllText(target));
            Assert.Equal("old", File.ReadAllText(target + ".old"));
            Assert.False(Directory.Exists(staging));
            // A later call with no staging folder returns null and deletes the leftover .old file.
            Assert.Null(UpdateCheck.TryApplyStaged());
            Assert.False(File.Exists(target + ".old"));

            // A move that fails keeps the manifest, so the next start finishes the install.
            File.Delete(target);
            // A directory standing at the target path makes the move fail.
            Directory.CreateDirectory(target);
            Directory.CreateDirectory(staging);
            File.WriteAllText(Path.Combine(staging, "staged-release-file.txt"), "newer");
            File.WriteAllText(Path.Combine(staging, "update.json"), JsonSerializer.Serialize(new { ReleaseNotesUrl = "n" }));
            // The failed move returns null and keeps the staging folder with its manifest.
            Assert.Null(UpdateCheck.TryApplyStaged());
            Directory.Delete(target);
            // Once the directory is gone, the retry completes the move and returns the manifest's
            // URL.
            Assert.Equal("n", UpdateCheck.TryApplyStaged());
            Assert.Equal("newer", File.ReadAllText(target));
        }
        finally
        {
            if (Directory.Exists(target)) Directory.Delete(target);
            File.Delete(target);
            File.Delete(target + ".old");
            if (Directory.Exists(staging)) Directory.Delete(staging, true);
        }
    }
}
