/*
 * Looks up localized memory text for a MemoryTextKey in the embedded MemoryTexts resources, using
 * the enum member's name as the resource key.
 */
using System.Globalization;
using System.Resources;
using CyvoMex.Core.Extensions;
using CyvoMex.Hardware.Localization;

namespace CyvoMex.Hardware.Memory.Localization;

/// <summary>
/// Retrieves translated memory text for keys.
/// </summary>
public static class MemoryTextTranslation
{
    private static readonly ResourceManager s_resourceManager = new(
        "CyvoMex.Hardware.Memory.Resources.MemoryTexts",
        typeof(MemoryTextTranslation).Assembly);

    public static string GetInvariantText(MemoryTextKey key)
        => GetText(key, CultureInfo.InvariantCulture);

    /// <summary>
    /// HardwareLocalization.Culture, when set, takes precedence over the current UI culture.
    /// </summary>
    public static string GetText(MemoryTextKey key)
        => GetText(key, HardwareLocalization.Culture ?? CultureInfo.CurrentUICulture);

    private static string GetText(MemoryTextKey key, CultureInfo culture)
    {
        // The lookup key is the enum member's name, so renaming a member changes which resource
        // entry it finds.
        var resourceKey = key.ToString();
        return s_resourceManager.GetStringOrKey(resourceKey, culture);
    }
}
