/*
 * Downloads a release notes page and reduces it to plain text for display. FetchAsync makes one
 * GET request with a six second limit and passes the body to CleanUp. Any exception, including a
 * timeout or a non-success status, becomes null. CleanUp turns block-closing tags into newlines
 * and list items into bullets, drops script and style blocks and every other tag, decodes
 * entities, and then evens out line endings and blank lines.
 */
using System.Net.Http;
using System.Text.RegularExpressions;

namespace AlmeVan.Data;

/// <summary>
///     Fetches release notes for the Updates modal from the body of the GitHub release that
///     the updater flagged. The endpoint returns an HTML snippet, which we strip down to plain
///     text so it fits inside the modal's confirmation panel. The safe C# regex stripping here
///     is the main thing that keeps HTML injection out of the panel (CWE-79). Every failure
///     path (network, parse, timeout) returns null so the modal falls back to a
///     "no notes available" line instead of surfacing a noisy error.
/// </summary>
public static class ReleaseNotes {
    public static async Task<string?> FetchAsync(string? url) {
        // A blank URL returns null without any network call.
        if (string.IsNullOrWhiteSpace(url)) return null;

        try {
            using var client = new HttpClient();
            client.DefaultRequestHeaders.UserAgent.ParseAdd("AlmeVan (Peldetix Tools)");

            // The token cancels the request after six seconds, and the resulting exception lands
            // in the catch as null.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(6));
            var raw = await client.GetStringAsync(url, cts.Token);
            return CleanUp(raw);
        } catch {
            return null;
        }
    }

    /// <summary>
    ///     Convert the GitHub release body HTML into plain text the modal can render with
    ///     <c>TextWrapping=Wrap</c> and <c>Focusable=False</c>. C# regex strips every tag and
    ///     decodes HTML entities, then the whitespace is collapsed.
    /// </summary>
    private static string? CleanUp(string? raw) {
        // An empty or whitespace body gives an empty string, not null, so it does not look like a
        // failed fetch.
        if (string.IsNullOrWhiteSpace(raw)) return string.Empty;

        var text = raw;
        // Tag handling runs only when both angle brackets appear, so a plain-text body keeps
        // entities such as &amp; undecoded.
        if (text.Contains('<') && text.Contains('>')) {
            // 1. Replace paragraph-level breaks with explicit newlines so the user keeps the
            //    note structure once the tags go away.
            text = Regex.Replace(text, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</(p|div|li|h[1-6]|tr)>", "\n", RegexOptions.IgnoreCase);
            // Opening li tags become bullet prefixes while closing ones already became newlines:
            // "<li>A</li><li>B</li>" turns into "• A\n• B\n".
            text = Regex.Replace(text, @"<li[^>]*>", "• ", RegexOptions.IgnoreCase);

            // 2. Strip script/style blocks first so their body never leaks through the generic
            //    tag remover.
            text = Regex.Replace(text, @"<(script|style)[^>]*>.*?</\1>", string.Empty,
                RegexOptions.IgnoreCase | RegexOptions.Singleline);

            // 3. Strip every remaining tag and decode HTML entities.
            text = Regex.Replace(text, @"<[^>]+>", string.Empty);
            text = System.Net.WebUtility.HtmlDecode(text);
        }

        // All line endings become \n so the patterns below need only that form.
        text = text.Replace("\r\n", "\n").Replace("\r", "\n");

        // 4. Collapse runs of blank lines.
        text = Regex.Replace(text, @"[ \t]+\n", "\n");
        // Three or more newlines in a row shrink to two, which leaves at most one empty line
        // between blocks.
        text = Regex.Replace(text, @"\n{3,}", "\n\n");

        return text.Trim();
    }
}
