/*
 * Translates sensor names from the embedded SensorNames resources in two directions: forward by an
 * enum member's name, optionally formatted with arguments, and backward from default text supplied
 * at runtime. The backward path rests on a map from each invariant-culture resource text to its
 * key, built once when the type is first used. GetTextByDefaultText tries an exact match in that
 * map first. Otherwise it splits a numbered name into prefix, number and trailing fragment and
 * translates the text parts through the same map.
 */
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.Resources;
using System.Text.RegularExpressions;
using CyvoMex.Core.Extensions;

namespace CyvoMex.Hardware.Localization;

/// <summary>
/// Provides access to translated sensor names from embedded resources.
/// </summary>
public static class SensorNameTranslation
{
    /// <summary>
    /// Splits "CPU Core #3 Max" into prefix "CPU Core", separator " #", index "3" and suffix "
    /// Max". The lazy prefix stops at the first whitespace-preceded number, so "GPU Memory 1 Temp
    /// 2" gives prefix "GPU Memory" and suffix " Temp 2". A number followed directly by letters, as
    /// in "Fan 2A", does not match.
    /// </summary>
    private static readonly Regex s_indexedNameExpression = new(
        @"^(?<prefix>.+?)(?<separator>\s+#?)(?<index>\d+)(?<suffix>(?:\s+.*)?)$",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// Covers names with no space before the number, for these two prefixes only: "Core1 Max" gives
    /// prefix "Core", index "1" and suffix " Max". This pattern has no separator group, so the
    /// separator part of the result is empty.
    /// </summary>
    private static readonly Regex s_compactIndexedNameExpression = new(
        @"^(?<prefix>CPU CCD|Core)(?<index>\d+)(?<suffix>.*)$",
        RegexOptions.CultureInvariant);

    private static readonly ResourceManager s_resourceManager = new(
        baseName: "CyvoMex.Hardware.Localization.Resources.SensorNames",
        assembly: typeof(SensorNameTranslation).Assembly);

    /// <summary>
    /// The initializer reads s_resourceManager, so this field has to stay declared after it,
    /// because static fields are initialized in textual order.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> s_resourceKeysByDefaultText =
        CreateResourceKeysByDefaultText();

    /// <summary>
    /// Gets or sets the culture used by <see cref="SensorNameTranslation"/> lookup methods.
    /// </summary>
    /// <remarks>
    /// When the property represents the culture, null uses <see cref="CultureInfo.CurrentUICulture"/>.
    /// </remarks>
    public static CultureInfo? Culture
    {
        // Shares the single setting with HardwareLocalization, so assigning here also changes the
        // culture used by HardwareTextTranslation.
        get => HardwareLocalization.Culture;
        set => HardwareLocalization.Culture = value;
    }

    /// <summary>
    /// Gets a sensor name identified by using the current UI culture.
    /// </summary>
    /// <param name="key">The sensor name resource key.</param>
    /// <param name="formatArguments">The optional format arguments.</param>
    /// <returns>
    /// The translated text. If no matching resource exists, the key text is returned.
    /// </returns>
    public static string GetText(SensorNameKey key, params object?[] formatArguments)
    {
        CultureInfo culture = HardwareLocalization.CurrentCulture;
        string resourceKey = key.ToString();
        string? text = GetResourceText(resourceKey, culture) ?? resourceKey;

        // A caller can pass an explicit null for the params array. With no arguments the text is
        // returned as is, so braces in it need no escaping.
        if (formatArguments is null || formatArguments.Length == 0)
        {
            return text;
        }

        // Text that refers to more arguments than were given makes string.Format throw
        // FormatException; extra arguments are ignored.
        return string.Format(culture, text, formatArguments);
    }

    /// <summary>
    /// Gets an exact invariant-culture text for a concrete sensor name.
    /// </summary>
    /// <param name="key">The concrete sensor name resource key.</param>
    /// <param name="formatArguments">The optional format arguments.</param>
    /// <returns>
    /// The invariant-culture text, or the key name when no resource exists.
    /// </returns>
    public static string GetInvariantText(SensorNameKey key, params object?[] formatArguments)
    {
        string resourceKey = key.ToString();
        CultureInfo culture = CultureInfo.InvariantCulture;
        string? text = GetResourceText(resourceKey, culture) ?? resourceKey;

        if (formatArguments is null || formatArguments.Length == 0)
        {
            return text;
        }

        return string.Format(culture, text, formatArguments);
    }

    /// <summary>
    /// Gets a translation for English default sensor text supplied at runtime.
    /// </summary>
    /// <param name="defaultText">The English default text.</param>
    /// <returns>
    /// The translation for exact generated default text. For indexed names, the
    /// numeric segment is preserved and static parts are translated independently.
    /// The default text is returned when no matching translation exists.
    /// </returns>
    public static string GetTextByDefaultText(string defaultText)
    {
        // Null, empty and whitespace-only input all render as an empty string instead of falling
        // back to the input.
        if (string.IsNullOrWhiteSpace(defaultText))
        {
            return string.Empty;
        }

        CultureInfo culture = HardwareLocalization.CurrentCulture;
        if (s_resourceKeysByDefaultText.TryGetValue(defaultText, out string? resourceKey))
        {
            return GetResourceText(resourceKey, culture) ?? defaultText;
        }

        return GetIndexedText(defaultText, culture) ?? defaultText;
    }

    private static IReadOnlyDictionary<string, string> CreateResourceKeysByDefaultText()
    {
        Dictionary<string, string> resourceKeysByDefaultText =
            new(StringComparer.Ordinal);

        // Only invariant-culture texts feed the map, so the input to the backward lookup has to be
        // the default text, not a translated one.
        ResourceSet? resourceSet = s_resourceManager.GetResourceSet(
            CultureInfo.InvariantCulture, createIfNotExists: true, tryParents: true);
        if (resourceSet is null)
        {
            return resourceKeysByDefaultText;
        }

        // If two resource keys contain the same English text, the last one
        // enumerated becomes the reverse lookup target. Generated metadata
        // should prefer one canonical key per default sensor name.
        foreach (DictionaryEntry entry in resourceSet)
        {
            if (entry.Key is not string resourceKey)
            {
                continue;
            }

            if (entry.Value is not string defaultText ||
                string.IsNullOrWhiteSpace(defaultText))
            {
                continue;
            }

            resourceKeysByDefaultText[defaultText] = resourceKey;
        }

        return resourceKeysByDefaultText;
    }

    private static string? GetIndexedText(string defaultText, CultureInfo culture)
    {
        Match match = s_indexedNameExpression.Match(defaultText);
        if (!match.Success)
        {
            match = s_compactIndexedNameExpression.Match(defaultText);
        }

        if (!match.Success)
        {
            return null;
        }

        string prefix = match.Groups["prefix"].Value;
        string suffix = match.Groups["suffix"].Value;

        string localizedPrefix = GetResourceTextByDefaultText(prefix, culture) ?? prefix;

        // Trimming drops the suffix's trailing whitespace as well as its leading whitespace; the
        // leading part is restored below.
        string fragment = suffix.Trim();
        string localizedFragment = string.IsNullOrEmpty(fragment)
            ? string.Empty
            : GetResourceTextByDefaultText(fragment, culture) ?? fragment;

        // Returning null when neither part found a translation lets the caller return the original
        // text unchanged, trailing whitespace included.
        if (string.Equals(localizedPrefix, prefix, StringComparison.Ordinal) &&
            string.Equals(localizedFragment, fragment, StringComparison.Ordinal))
        {
            return null;
        }

        // For "CPU Core #3 Max" with only the prefix translated to T, the suffix " Max" has one
        // leading space, and the result is T + " #" + "3" + " " + "Max".
        int leadingWhitespaceLength = suffix.Length - suffix.TrimStart().Length;
        string leadingWhitespace = leadingWhitespaceLength == 0
            ? string.Empty
            : suffix[..leadingWhitespaceLength];

        return string.Concat(
            localizedPrefix,
            match.Groups["separator"].Value,
            match.Groups["index"].Value,
            leadingWhitespace,
            localizedFragment);
    }

    private static string? GetResourceText(string key, CultureInfo culture)
    {
        return s_resourceManager.GetString(key, culture);
    }

    private static string? GetResourceTextByDefaultText(
        string defaultText, CultureInfo culture)
    {
        if (!s_resourceKeysByDefaultText.TryGetValue(defaultText, out string? resourceKey))
        {
            return null;
        }

        return GetResourceText(resourceKey, culture);
    }
}
