/*
 * Checks CustomFolderRules' error keys for chosen folders, CleanupEngineFiles' size text, and its
 * minimum-age filter over scan rows. The xUnit "Options" collection keeps these tests from running
 * in parallel with others in that collection.
 */
using System.Collections.Concurrent;
using AlmeVan.Data;
using AlmeVan.Data.Models;

namespace AlmeVan.Tests.FileRegistry;

[Collection("Options")]
public class FileRegistryTests
{
    [Fact]
    public void CustomFolderRulesAcceptARealFolderAndRefuseTheRest()
    {
        var root = Directory.CreateTempSubdirectory("almevan-custom").FullName;
        var real = Directory.CreateDirectory(Path.Combine(root, "cache")).FullName;
        var link = Path.Combine(root, "link");
        // The link targets the real folder, so the only reason it is refused is that it is a link.
        Directory.CreateSymbolicLink(link, real);

        Assert.Null(CustomFolderRules.Validate(real));
        Assert.True(CustomFolderRules.IsAllowed(real + Path.DirectorySeparatorChar));
        Assert.Equal("File_CustomErr_Invalid", CustomFolderRules.Validate("cache"));
        Assert.Equal("File_CustomErr_Missing", CustomFolderRules.Validate(Path.Combine(root, "gone")));
        Assert.Equal("File_CustomErr_Link", CustomFolderRules.Validate(link));
        // The drive root, the user profile and the program's own folder all exist and are real
        // folders, yet each is refused as protected.
        Assert.Equal("File_CustomErr_Protected", CustomFolderRules.Validate(Path.GetPathRoot(real)!));
        Assert.Equal("File_CustomErr_Protected", CustomFolderRules.Validate(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)));
        Assert.Equal("File_CustomErr_Protected", CustomFolderRules.Validate(AppContext.BaseDirectory));
        Directory.Delete(root, true);
    }

    [Fact]
    public void ScanSizesAreShownInTheLargestWholeUnit()
    {
        Assert.Equal("1023 Byte", CleanupEngineFiles.SetSize(1023));
        Assert.Equal("2 KB", CleanupEngineFiles.SetSize(2048));
        Assert.Equal("5 MB", CleanupEngineFiles.SetSize(5 * 1024 * 1024));
        // Units step by 1024, so 2048 is 2 KB and 1023 stays in bytes. The m suffix makes 3 ×
        // 1024⁴ a decimal, so the value, which is past int's range, does not overflow.
        Assert.Equal("3 TB", CleanupEngineFiles.SetSize(3m * 1024 * 1024 * 1024 * 1024));
    }

    [Fact]
    public void MinimumAgeDropsFreshFilesAndKeepsHistoryAndUnreadableRows()
    {
        var dir = Directory.CreateTempSubdirectory("almevan-age").FullName + Path.DirectorySeparatorChar;
        File.WriteAllText(dir + "fresh.tmp", "x");
        var fresh = new FileTabModel { Type = 1, Path = dir, Name = "fresh.tmp" };
        var gone = new FileTabModel { Type = 5, Path = dir, Name = "gone.tmp" };
        var history = new FileTabModel { Type = 12, Path = dir, Name = "fresh.tmp" };
        var files = new ConcurrentBag<FileTabModel>([fresh, gone, history]);

        // An age of zero hands back the same bag, unfiltered.
        Assert.Same(files, CleanupEngineFiles.ApplyMinAge(files, 0));
        // At 24 hours the just-written file is too fresh and drops out. The missing file's row and
        // the Type 12 row naming the same file both stay, so 3 rows become 2.
        var kept = CleanupEngineFiles.ApplyMinAge(files, 24);
        Assert.Equal(2, kept.Count);
        Assert.DoesNotContain(fresh, kept);
        Directory.Delete(dir, true);
    }
}
