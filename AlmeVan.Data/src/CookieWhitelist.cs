/*
 * Reads Firefox cookie databases and deletes from them according to a keep-list whose entries are
 * a bare domain, optionally joined to one cookie name. Normalize reduces hosts, URLs and origin
 * strings to one lowercase domain form. ParseEntry, BuildEntry and IsProtected all go through it,
 * so entries and cookie hosts compare alike. ScanHosts reads every profile's database read-only
 * and merges rows into per-site, per-name totals with partition sites, while ListCookies returns
 * one database's raw rows. DeleteCookies and CleanFirefox write inside one transaction and then
 * run VACUUM, each on its own unpooled connection.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace AlmeVan.Data;

/// <summary>
/// Reads and edits the Firefox cookie store (<c>cookies.sqlite</c>).
///
/// A whitelist entry is a domain with an optional cookie name:
///
///   "example.com"                keep every cookie under the domain
///   "example.com|sid"            keep only the cookie named "sid"
///
/// Every cookie whose host no entry protects can be deleted at once.
/// </summary>
internal static class CookieWhitelist
{
    /// <summary>
    /// Maximum number of hosts bound into one DELETE statement in CleanFirefox; 1000 candidate
    /// hosts run as batches of 400, 400 and 200, keeping each statement's parameter count well
    /// below SQLite's limit on bound parameters.
    /// </summary>
    private const int DeleteBatch = 400;

    // Pooling=False opens a fresh handle and closes it, keeping every query current and
    // every connection short-lived.
    private const string NoPooling = ";Pooling=False";

    /// <summary>
    /// Separates the domain from the cookie name. A pipe cannot occur in a host name, so the
    /// split is unambiguous and a name never has to be escaped.
    /// </summary>
    public const char EntrySeparator = '|';

    /// <summary>Reads a host, a URL, or an <c>IP:port</c> entry down to a bare domain.</summary>
    public static string? Normalize(string? input)
    {
        if (string.IsNullOrWhiteSpace(input)) return null;
        var s = input.Trim().ToLowerInvariant();

        var scheme = s.IndexOf("://", StringComparison.Ordinal);
        if (scheme >= 0) s = s[(scheme + 3)..];
        var slash = s.IndexOf('/');
        if (slash >= 0) s = s[..slash];
        var colon = s.IndexOf(':');
        if (colon >= 0) s = s[..colon];

        s = s.TrimStart('.');
        if (s.StartsWith("www.", StringComparison.Ordinal)) s = s[4..];

        // A result without a dot is rejected, so "localhost" or a bare "com" returns null and
        // never reaches IsProtected, where "com" would match every host ending in ".com".
        return string.IsNullOrWhiteSpace(s) || !s.Contains('.') ? null : s;
    }

    /// <summary>
    /// Splits an entry into its domain and an optional cookie name. <c>domain|</c> is the
    /// same as <c>domain</c> — protect the whole site.
    /// </summary>
    public static (string? Domain, string? Name) ParseEntry(string? entry)
    {
        if (string.IsNullOrWhiteSpace(entry)) return (null, null);
        // Only the first pipe splits, so later pipes stay in the cookie name; " example.com | sid
        // " gives ("example.com", "sid") because both sides are trimmed.
        var pipe = entry.IndexOf(EntrySeparator);
        if (pipe < 0) return (Normalize(entry), null);
        var name = entry[(pipe + 1)..].Trim();
        return (Normalize(entry[..pipe]), name.Length == 0 ? null : name);
    }

    /// <summary>Canonical form of an entry, or <c>null</c> when it holds no domain.</summary>
    public static string? NormalizeEntry(string? entry)
    {
        var (domain, name) = ParseEntry(entry);
        return domain is null ? null : BuildEntry(domain, name);
    }

    /// <summary>
    /// ScanHosts uses this result as its dictionary key, so scanned keys and saved entries share
    /// one form; an unusable domain gives null.
    /// </summary>
    public static string? BuildEntry(string? domain, string? cookieName)
    {
        var d = Normalize(domain);
        if (d is null) return null;
        return string.IsNullOrWhiteSpace(cookieName) ? d : d + EntrySeparator + cookieName.Trim();
    }

    /// <summary>
    /// Whether a cookie must be kept — its host falls under an entry's domain and, for a
    /// named entry, the cookie carries that name. Without a cookie name, any entry for the
    /// host's domain protects it.
    /// </summary>
    public static bool IsProtected(string? host, string? cookieName, IReadOnlyCollection<string>? entries)
    {
        if (string.IsNullOrWhiteSpace(host) || entries is null || entries.Count == 0) return false;

        var h = host.Trim().ToLowerInvariant().TrimStart('.');
        foreach (var entry in entries)
        {
            var (domain, name) = ParseEntry(entry);
            if (domain is null) continue;

            // Matching is on whole labels: "sub.example.com" falls under "example.com", but
            // "badexample.com" neither equals it nor ends with ".example.com".
            if (!h.Equals(domain, StringComparison.Ordinal) &&
                !h.EndsWith("." + domain, StringComparison.Ordinal))
                continue;

            if (name is null) return true;                          // whole domain
            // With no cookie name given, a named entry protects the host as well; otherwise the
            // names must match exactly and case-sensitively, and a non-matching entry lets the
            // loop try later entries.
            if (cookieName is null || name.Equals(cookieName, StringComparison.Ordinal)) return true;
        }

        return false;
    }

    /// <summary>
    /// CleanFirefox uses this host-only form, so there an entry such as "example.com|sid" keeps
    /// every cookie under example.com.
    /// </summary>
    public static bool IsProtected(string? host, IReadOnlyCollection<string>? entries) =>
        IsProtected(host, null, entries);

    /// <summary>
    /// Pulls the partition <em>site</em> out of a cookie's <c>originAttributes</c> blob
    /// (e.g. <c>^userContextId=2&amp;partitionKey=(https,site.com)</c>). Returns the normalized
    /// site Firefox scoped the cookie to when it was set inside a sub-iframe, or <c>null</c>
    /// for a top-level cookie / anything that doesn't carry a recognisable partition.
    /// </summary>
    public static string? ParsePartitionSite(string? originAttributes)
    {
        if (string.IsNullOrEmpty(originAttributes)) return null;
        var idx = originAttributes.IndexOf("partitionKey=", StringComparison.OrdinalIgnoreCase);
        if (idx < 0) return null;
        // For "^userContextId=2&partitionKey=%28https%2Csite.com%29" this leaves
        // "%28https%2Csite.com%29", cut at the next '&' if any.
        var rest = originAttributes[(idx + "partitionKey=".Length)..];
        var amp = rest.IndexOf('&');
        if (amp >= 0) rest = rest[..amp];
        // A malformed escape makes UnescapeDataString throw, and the catch keeps the undecoded
        // text; the example decodes to "(https,site.com)", and the following Trim strips the
        // parentheses.
        try { rest = Uri.UnescapeDataString(rest); } catch { }
        rest = rest.Trim().Trim('(', ')');
        if (rest.Length == 0) return null;
        // Normally "scheme,site" — the second token is what we want; a bare token is the site itself.
        var parts = rest.Split(',');
        var site = parts.Length >= 2 ? parts[1] : parts[0];
        // If Normalize rejects the site, for instance a dotless host, the trimmed raw token is
        // returned so the partition still shows.
        return Normalize(site) ?? (string.IsNullOrWhiteSpace(site) ? null : site.Trim());
    }

    /// <summary>
    /// One saved cookie, as the add-cookie picker lists it: a site, a cookie name, and the
    /// partition sites it was set under. <see cref="Cookies"/> totals the site's rows under
    /// this name.
    /// </summary>
    public sealed record HostInfo(
        string Key,                              //  "site.com|sid"
        string Label,                            //  "site.com  —  sid"
        int Cookies,
        List<string> PartitionedUnder);          //  partition sites this name was seen set under; empty = always top-level

    /// <summary>
    /// Holds the merged entries, the number of databases visited, including ones that failed, and
    /// an error only when no entries were found.
    /// </summary>
    public sealed record HostScan(List<HostInfo> Entries, int Profiles, string? Error);

    public static HostScan ScanHosts()
    {
        // Keyed by the same string an entry uses.
        var counts = new SortedDictionary<string, int>(StringComparer.Ordinal);
        var labels = new Dictionary<string, string>(StringComparer.Ordinal);

        // Every partition site each cookie name has been seen set under, across all of its rows.
        var partitions = new Dictionary<string, SortedSet<string>>(StringComparer.Ordinal);
        var profileCount = 0;
        // Each catch overwrites this, so it holds the latest failure's message.
        string? firstError = null;
        var paths = new List<string>();

        foreach (var dir in FirefoxProfiles.GetDirectories())
        {
            try
            {
                // Subfolders are searched too; an unreadable directory records its message and the
                // scan continues.
                paths.AddRange(Directory.EnumerateFiles(dir, "cookies.sqlite",
                    SearchOption.AllDirectories));
            }
            catch (Exception ex) { firstError = ex.Message; }
        }

        if (paths.Count == 0)
            return new HostScan(new List<HostInfo>(), 0, firstError);

        foreach (var db in paths)
        {
            profileCount++;
            try
            {
                using var conn = new SqliteConnection($"Data Source={db};Mode=ReadOnly" + NoPooling);
                conn.Open();
                using var cmd = conn.CreateCommand();
                // host x name x partition-site. Grouping by originAttributes keeps a cookie that is
                // both set top-level and inside a frame as two separate findings.
                cmd.CommandText = """
                                  SELECT host, name, originAttributes, COUNT(*) FROM moz_cookies GROUP BY host, name, originAttributes;
                                  """;

                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    if (reader.IsDBNull(0)) continue;

                    var domain = Normalize(reader.GetString(0));
                    var name = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
                    // An entry key needs both a domain and a name, so rows lacking either are
                    // skipped.
                    if (domain is null || name.Length == 0) continue;

                    var key = BuildEntry(domain, name);
                    if (key is null) continue;

                    counts.TryGetValue(key, out var seen);
                    // Adds the group's COUNT(*), or 1 if that is null; a cookie set both top-level
                    // and inside one frame adds 1 + 1 = 2 under one key.
                    counts[key] = seen + (reader.IsDBNull(3) ? 1 : reader.GetInt32(3));
                    labels[key] = domain + "  —  " + name;

                    var partition = reader.IsDBNull(2) ? null : ParsePartitionSite(reader.GetString(2));
                    if (partition is not null)
                    {
                        if (!partitions.TryGetValue(key, out var set))
                        {
                            // Partition sites compare without case, so "Site.com" and "site.com"
                            // are listed once.
                            set = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
                            partitions[key] = set;
                        }
                        set.Add(partition);
                    }
                }
            }
            catch (Exception ex) { firstError = ex.Message; }
        }

        var entries = counts.Select(kv => new HostInfo(
            kv.Key,
            labels.GetValueOrDefault(kv.Key, kv.Key), kv.Value,
            partitions.TryGetValue(kv.Key, out var pset) ? new List<string>(pset) : new List<string>())).ToList();
        // The error is dropped whenever any entries were found, so one unreadable database among
        // readable ones goes unreported.
        return new HostScan(entries, profileCount,
            entries.Count == 0 ? firstError : null);
    }

    /// <summary>
    /// Reduces a storage folder name to a domain: "https+++example.com+8443" keeps
    /// "example.com+8443" after the first "+++", then cuts at '+' to leave "example.com"; a '^'
    /// suffix is removed before that cut.
    /// </summary>
    public static string? ParseStorageOrigin(string? folderName)
    {
        if (string.IsNullOrWhiteSpace(folderName)) return null;

        // Firefox normally stores first-party origins as "scheme+++host" or
        // "userContextId+++scheme+++host". A plain folder name is read as it is.
        var schemeSep = folderName.IndexOf("+++", StringComparison.Ordinal);
        var raw = schemeSep >= 0 ? folderName[(schemeSep + 3)..] : folderName;

        // When state partitioning is enabled, Firefox appends the top-level site
        // to partitioned origins. Example:
        //   https++embed.vimeo.com^partitionKey=%28https,ogs.google.com%29
        // Strip that suffix and keep the embedded first-party origin.
        var originKey = raw.IndexOf('^');
        if (originKey >= 0) raw = raw[..originKey];

        var port = raw.IndexOf('+');
        if (port >= 0) raw = raw[..port];

        return Normalize(raw);
    }

    public static List<CookieRow> ListCookies(string dbPath)
    {
        var rows = new List<CookieRow>();

        // The database is opened read-only, and every row with a non-null host comes back with no
        // whitelist filtering.
        using var conn = new SqliteConnection($"Data Source={dbPath};Mode=ReadOnly" + NoPooling);
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = """
                          SELECT id, host, name, originAttributes,
                                       LENGTH(COALESCE(name,'')) + LENGTH(COALESCE(value,''))
                                FROM moz_cookies;
                          """;

        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            if (reader.IsDBNull(1)) continue;
            var origin = reader.IsDBNull(3) ? string.Empty : reader.GetString(3);

            // A null id becomes -1; Bytes is the length of the name plus the value as SQLite's
            // LENGTH counts text, with null parts counting as zero.
            rows.Add(new CookieRow(
                reader.IsDBNull(0) ? -1 : reader.GetInt64(0),
                reader.GetString(1),
                reader.IsDBNull(2) ? string.Empty : reader.GetString(2),
                origin,
                ParsePartitionSite(origin),
                reader.IsDBNull(4) ? 0 : reader.GetInt64(4)));
        }

        return rows;
    }

    public sealed record CookieRow(
        long Id,
        string Host,
        string Name,
        string OriginAttributes,
        string? PartitionSite,
        long Bytes);

    /// <summary>
    /// Returns the number of rows actually removed; a null or empty collection returns 0 without
    /// opening the database.
    /// </summary>
    public static int DeleteCookies(string dbPath, IReadOnlyCollection<(long Id, string Host, string Name)> rows)
    {
        if (rows is null || rows.Count == 0) return 0;

        using var conn = new SqliteConnection($"Data Source={dbPath}" + NoPooling);
        conn.Open();
        var total = 0;

        using (var trn = conn.BeginTransaction())
        {
            foreach (var row in rows)
            {
                using var del = conn.CreateCommand();
                // Matching on id, host and name together leaves alone a row whose id now belongs
                // to another cookie, so the total can be below rows.Count.
                del.CommandText = "DELETE FROM moz_cookies WHERE id = @i AND host = @h AND name = @n;";
                del.Parameters.AddWithValue("@i", row.Id);
                del.Parameters.AddWithValue("@h", row.Host ?? string.Empty);
                del.Parameters.AddWithValue("@n", row.Name ?? string.Empty);
                total += del.ExecuteNonQuery();
            }

            // If any delete throws, disposing the uncommitted transaction rolls back every delete.
            trn.Commit();
        }

        using (var vac = conn.CreateCommand())
        {
            // VACUUM follows the commit because SQLite refuses to run it inside a transaction; it
            // rewrites the file to reclaim the freed space.
            vac.CommandText = "VACUUM;";
            vac.ExecuteNonQuery();
        }

        conn.Close();
        return total;
    }

    /// <summary>
    /// Deletes every cookie from <paramref name="dbPath"/> NOT protected by
    /// <paramref name="domains"/>. Returns (deleted, protected). If no domains
    /// are protected, deletes every cookie.
    /// </summary>
    public static (int Deleted, int Protected) CleanFirefox(string dbPath, IReadOnlyCollection<string>? domains)
    {
        using var conn = new SqliteConnection($"Data Source={dbPath}" + NoPooling);
        conn.Open();

        var hosts = new List<string>();
        using (var sel = conn.CreateCommand())
        {
            sel.CommandText = "SELECT DISTINCT host FROM moz_cookies;";
            using var reader = sel.ExecuteReader();
            while (reader.Read())
                if (!reader.IsDBNull(0)) hosts.Add(reader.GetString(0));
        }

        // Candidates are raw host strings as stored, so the DELETE matches them exactly rather
        // than by normalized domain.
        var candidates = hosts.Where(h => !IsProtected(h, domains)).ToList();
        // Protected counts distinct hosts, while Deleted counts cookie rows.
        var protectedCount = hosts.Count - candidates.Count;

        // When every host is protected, nothing is written and VACUUM is skipped.
        if (candidates.Count == 0)
            return (0, protectedCount);

        int deleted = 0;
        using (var trn = conn.BeginTransaction())
        {
            for (int i = 0; i < candidates.Count; i += DeleteBatch)
            {
                // Each pass binds up to DeleteBatch hosts as @h0, @h1 and so on, so no host value
                // enters the SQL text.
                var batch = candidates.Skip(i).Take(DeleteBatch).ToList();
                using var del = conn.CreateCommand();
                var placeholders = new List<string>(batch.Count);
                for (int j = 0; j < batch.Count; j++)
                {
                    var p = "@h" + j;
                    placeholders.Add(p);
                    del.Parameters.AddWithValue(p, batch[j]);
                }
                del.CommandText = "DELETE FROM moz_cookies WHERE host IN (" + string.Join(",", placeholders) + ");";
                deleted += del.ExecuteNonQuery();
            }
            // All batches commit together; a failure in any batch rolls back the earlier ones when
            // the transaction is disposed.
            trn.Commit();
        }

        using (var vac = conn.CreateCommand())
        {
            vac.CommandText = "VACUUM;";
            vac.ExecuteNonQuery();
        }

        conn.Close();
        return (deleted, protectedCount);
    }
}
