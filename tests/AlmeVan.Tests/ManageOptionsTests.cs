using AlmeVan.Data;
using AlmeVan.Data.Models;
using AlmeVan.Data.Theming;

namespace AlmeVan.Tests;

// ManageOptions works beside the test assembly (AppContext.BaseDirectory): settings/options.cfg and logs/.
[Collection("Options")]
public class ManageOptionsTests
{
    [Fact]
    public void SavedOptionsLoadBack()
    {
        var saved = new Options { Language = "de", Theme = "light", MaxLogFiles = 7, UiScale = 1.25 };
        saved.Registry.Shellbags = false;
        saved.FileClean.CookieWhitelist.Add("example.com|sid");
        saved.Overlay.Corner = OverlayCorner.BottomRight;
        saved.WindowPlacement["Main"] = new WindowRect { Left = 10, Top = 20, Width = 800, Height = 600 };
        Data.App.AppData.Options = saved;
        ManageOptions.CheckFolder();
        ManageOptions.SaveAll(false);

        Data.App.AppData.Options = new Options();
        ManageOptions.CheckFolder();

        var loaded = Data.App.AppData.Options;
        Assert.NotSame(saved, loaded);
        Assert.Equal(("de", "light", 7, 1.25), (loaded.Language, loaded.Theme, loaded.MaxLogFiles, loaded.UiScale));
        Assert.False(loaded.Registry.Shellbags);
        Assert.True(loaded.Registry.Classes);
        Assert.Equal(["example.com|sid"], loaded.FileClean.CookieWhitelist);
        Assert.Equal(OverlayCorner.BottomRight, loaded.Overlay.Corner);
        Assert.Equal(600, loaded.WindowPlacement["Main"].Height);

        // As at the start: the saved scale is restored, and both pickers list the saved choices.
        UiScale.Restore(loaded.UiScale);
        Assert.Contains(UiScale.Instance.Percent, UiScale.Instance.AvailableScales);
        Assert.Contains(loaded.Theme, Theme.Instance.AvailableThemes);
    }

    [Fact]
    public void PruneLogsKeepsTheNewestMaxLogFiles()
    {
        var logs = Path.Combine(AppContext.BaseDirectory, "logs");
        Directory.CreateDirectory(logs);
        foreach (var old in Directory.GetFiles(logs, "*_AlmeVan.log")) File.Delete(old);
        var other = Path.Combine(logs, "notes.txt");
        File.WriteAllText(other, "");
        var start = DateTime.UtcNow.AddHours(-1);
        for (var i = 0; i < 5; i++)
        {
            var file = Path.Combine(logs, $"log{i}_AlmeVan.log");
            File.WriteAllText(file, "[]");
            File.SetLastWriteTimeUtc(file, start.AddMinutes(i));
        }

        Data.App.AppData.Options = new Options { MaxLogFiles = 3 };
        ManageOptions.PruneLogs();

        var left = Directory.GetFiles(logs, "*_AlmeVan.log").Select(Path.GetFileName).Order();
        Assert.Equal(["log2_AlmeVan.log", "log3_AlmeVan.log", "log4_AlmeVan.log"], left);
        Assert.True(File.Exists(other));

        Data.App.AppData.Options = new Options { MaxLogFiles = 0 };
        ManageOptions.PruneLogs();
        Assert.Equal(3, Directory.GetFiles(logs, "*_AlmeVan.log").Length);
    }
}
