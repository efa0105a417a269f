using System.Globalization;

namespace CyvoMex.Hardware.Localization;

/// <summary>
/// Provides helpers for accessing translated non-sensor text.
/// </summary>
public static class HardwareLocalization
{
    /// <summary>
    /// Gets or sets the culture used by <see cref="HardwareLocalization"/>.
    /// </summary>
    /// <remarks>
    /// When the property represents the culture, null uses <see cref="CultureInfo.CurrentUICulture"/>.
    /// </remarks>
    public static CultureInfo? Culture { get; set; }

    /// <summary>
    /// Gets the effective culture used for translation lookup.
    /// </summary>
    public static CultureInfo CurrentCulture => Culture ?? CultureInfo.CurrentUICulture;
}
