/*
 * Tests cookie whitelisting on a throwaway moz_cookies SQLite file. It also tests profile
 * discovery from profiles.ini and the Profiles folder, which then decides whether a storage origin
 * folder may be removed.
 */
using AlmeVan.Data;
using Microsoft.Data.Sqlite;

namespace AlmeVan.Tests;

public sealed class FirefoxTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("almevan-ff").FullName;

    public void Dispose()
    {
        // Pooled connections would keep the database file open, so they are released before the
        // temp folder is deleted.
        SqliteConnection.ClearAllPools();
        Directory.Delete(_root, true);
    }

    [Fact]
    public void CleanFirefoxKeepsWhitelistedHostsAndDeletesTheRest()
    {
        var db = Path.Combine(_root, "cookies.sqlite");
        // Pooling is off so that the setup connection lets go of the file when it is disposed.
        using (var conn = new SqliteConnection($"Data Source={db};Pooling=False"))
        {
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = """
                CREATE TABLE moz_cookies (id INTEGER PRIMARY KEY, originAttributes TEXT, name TEXT, value TEXT, host TEXT);
                INSERT INTO moz_cookies (originAttributes, name, value, host) VALUES
                  ('', 'sid', 'a', '.example.com'), ('', 'pref', 'b', 'shop.example.com'),
                  ('', 'id', 'c', 'tracker.net'), ('', 'id', 'd', 'badexample.com'), ('', 'x', 'e', 'tracker.net');
                """;
            cmd.ExecuteNonQuery();
        }

        var (deleted, kept) = CookieWhitelist.CleanFirefox(db, ["https://www.Example.com/login"]);

        Assert.Equal((3, 2), (deleted, kept));
        Assert.Equal([".example.com", "shop.example.com"], CookieWhitelist.ListCookies(db).Select(r => r.Host).Order());
    }

    [Fact]
    public void ProfilesFromIniAndDiskDecideWhichStorageOriginsGo()
    {
        var firefox = Path.Combine(_root, "Mozilla", "Firefox");
        var relative = Directory.CreateDirectory(Path.Combine(firefox, "Profiles", "abc.default")).FullName;
        var onDiskOnly = Directory.CreateDirectory(Path.Combine(firefox, "Profiles", "disk.only")).FullName;
        var absolute = Directory.CreateDirectory(Path.Combine(_root, "elsewhere", "xyz.work")).FullName;
        File.WriteAllLines(Path.Combine(firefox, "profiles.ini"),
        [
            "[General]", "StartWithLastProfile=1",
            "[Profile0]", "Name=default", "IsRelative=1", "Path=Profiles/abc.default",
            "[Profile1]", "Name=work", "IsRelative=0", "Path=" + absolute,
            "[Profile2]", "Name=gone", "IsRelative=1", "Path=Profiles/gone.default"
        ]);
        // GetDirectories reads AppData, so pointing it at the temp root makes it find
        // Mozilla/Firefox there.
        Environment.SetEnvironmentVariable("AppData", _root);

        var profiles = FirefoxProfiles.GetDirectories();

        // The relative entry resolves under the Firefox folder and the absolute one is taken as
        // written. disk.only is found on disk without an entry, and the missing gone.default is
        // dropped.
        Assert.Equal(new[] { relative, onDiskOnly, absolute }.Order(), profiles.Order());

        string Origin(string profile, string name) =>
            Directory.CreateDirectory(Path.Combine(profile, "storage", "default", name)).FullName;
        string[] whitelist = ["example.com"];
        Assert.True(FirefoxStorageRules.IsRemovableOrigin(Origin(relative, "https+++tracker.net"), profiles, whitelist));
        // A third-party origin partitioned under the whitelisted site is still removable.
        Assert.True(FirefoxStorageRules.IsRemovableOrigin(
            Origin(absolute, "https+++embed.video.net^partitionKey=%28https%2Cexample.com%29"), profiles, whitelist));
        // A whitelisted subdomain with a port is kept and so is extension storage. The same
        // tracker origin is refused outside a known profile, and so is a path that was never
        // created.
        Assert.False(FirefoxStorageRules.IsRemovableOrigin(Origin(relative, "https+++mail.example.com+8443"), profiles, whitelist));
        Assert.False(FirefoxStorageRules.IsRemovableOrigin(Origin(relative, "moz-extension+++1234-abcd"), profiles, whitelist));
        Assert.False(FirefoxStorageRules.IsRemovableOrigin(Origin(_root, "https+++tracker.net"), profiles, whitelist));
        Assert.False(FirefoxStorageRules.IsRemovableOrigin(Path.Combine(relative, "storage", "default", "https+++absent.net"), profiles, whitelist));
    }
}
