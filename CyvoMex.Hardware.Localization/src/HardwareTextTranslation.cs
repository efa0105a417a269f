/*
 * Looks up hardware description text in the embedded HardwareTexts resources, using an enum
 * member's name as the resource key. The public methods only choose the culture or the key: the
 * shared HardwareLocalization setting, the invariant culture, or one of the two Boolean keys. All
 * of them pass through the private overload that makes the lookup.
 */
using System.Globalization;
using System.Resources;
using CyvoMex.Core.Extensions;

namespace CyvoMex.Hardware.Localization;

/// <summary>
/// Provides access to translated hardware text from embedded resources.
/// </summary>
public static class HardwareTextTranslation
{
    private static readonly ResourceManager s_resourceManager = new(
        "CyvoMex.Hardware.Localization.Resources.HardwareTexts",
        typeof(HardwareTextTranslation).Assembly);

    /// <summary>
    /// Gets a hardware text identified by using the current UI culture.
    /// </summary>
    /// <param name="key">The hardware text resource key.</param>
    /// <returns>
    /// The translated text. If no matching resource exists, the key text is returned.
    /// </returns>
    public static string GetText(HardwareTextKey key)
    {
        // The culture is read on every call, so setting HardwareLocalization.Culture, directly or
        // through SensorNameTranslation.Culture, takes effect on the next lookup.
        return GetText(key, HardwareLocalization.CurrentCulture);
    }

    /// <summary>
    /// Gets an exact invariant-culture hardware text.
    /// </summary>
    /// <param name="key">The hardware text resource key.</param>
    /// <returns>
    /// The invariant-culture text, or the key name when no resource exists.
    /// </returns>
    public static string GetInvariantText(HardwareTextKey key)
    {
        return GetText(key, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Gets the translated representation for a Boolean value.
    /// </summary>
    /// <param name="value">The Boolean value.</param>
    /// <returns>
    /// The translated true or false text using the current UI culture.
    /// </returns>
    public static string GetBoolean(bool value)
    {
        return GetText(value ? HardwareTextKey.BooleanTrue : HardwareTextKey.BooleanFalse);
    }

    private static string GetText(HardwareTextKey key, CultureInfo culture)
    {
        // A defined member gives its name, for example BooleanTrue; a value cast from an integer
        // with no matching member gives its digits, and those digits become the key.
        string resourceKey = key.ToString();

        return s_resourceManager.GetStringOrKey(resourceKey, culture);
    }
}
