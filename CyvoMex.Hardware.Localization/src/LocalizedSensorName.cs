/*
 * Holds a sensor name as either a SensorNameKey with format arguments or a plain default text, and
 * translates only when Text is read, so one instance follows later culture changes. The key path
 * translates nested keys and localized names among the arguments, then formats through
 * SensorNameTranslation.GetText. The text path hands the string to
 * SensorNameTranslation.GetTextByDefaultText.
 */
namespace CyvoMex.Hardware.Localization;

/// <summary>
/// Represents sensor text that can be translated when rendered.
/// </summary>
/// <remarks>
/// The default-text constructor is intended for sensor names that are generated
/// or supplied by thirdparty code without an embedded resource key. Inline resource
/// references are useful for complete sensor names and visible sensor-name lookups.
/// </remarks>
public sealed class LocalizedSensorName
{
    private readonly string? _defaultText;
    private readonly object?[] _formatArguments;
    /// <summary>
    /// A null key marks an instance built from default text; each constructor sets either this
    /// field or the default text, never both.
    /// </summary>
    private readonly SensorNameKey? _key;

    /// <summary>
    /// Initializes a new localized representation from an embedded sensor-name resource.
    /// </summary>
    /// <param name="key">The sensor-name resource key.</param>
    /// <param name="formatArguments">The optional format arguments.</param>
    public LocalizedSensorName(SensorNameKey key, params object?[] formatArguments)
    {
        _key = key;
        // An explicit null array becomes empty, so the Text getter can always read Count.
        _formatArguments = formatArguments ?? [];
    }

    private LocalizedSensorName(string defaultText)
    {
        // A null string, which can also arrive through the implicit string conversion, is stored
        // as empty and renders as an empty string.
        _defaultText = defaultText ?? string.Empty;
        _formatArguments = [];
    }

    /// <summary>
    /// Gets the translated text using the current UI culture.
    /// </summary>
    public string Text
    {
        get
        {
            if (!_key.HasValue)
            {
                return SensorNameTranslation.GetTextByDefaultText(_defaultText ?? string.Empty);
            }

            return SensorNameTranslation.GetText(
                _key.Value, ResolveFormatArguments(_formatArguments));
        }
    }

    /// <summary>
    /// Converts a generated sensor-name resource key to a localized sensor text.
    /// </summary>
    /// <param name="key">The sensor-name resource key.</param>
    public static implicit operator LocalizedSensorName(SensorNameKey key)
    {
        return new LocalizedSensorName(key);
    }

    /// <summary>
    /// Converts English default text supplied by thirdparty code to a localized
    /// sensor text.
    /// </summary>
    /// <param name="defaultText">The English default text.</param>
    public static implicit operator LocalizedSensorName(string defaultText)
    {
        return FromDefaultText(defaultText);
    }

    /// <summary>
    /// Creates localized sensor text from supplier-provided English default text.
    /// </summary>
    /// <param name="defaultText">The English default text.</param>
    /// <returns>A localized representation of the supplied default text.</returns>
    public static LocalizedSensorName FromDefaultText(string defaultText)
    {
        return new LocalizedSensorName(defaultText);
    }

    /// <summary>
    /// Returns the translated text using the current UI culture.
    /// </summary>
    public override string ToString()
    {
        return Text;
    }

    private static object?[] ResolveFormatArguments(IReadOnlyList<object?> arguments)
    {
        // Results go into a new array, so the stored arguments stay unresolved and are translated
        // again, in whatever culture is current, on each read.
        object?[] resolvedArguments = new object?[arguments.Count];

        for (int i = 0; i < arguments.Count; i++)
        {
            switch (arguments[i])
            {
                case LocalizedSensorName localizedArgument:
                    resolvedArguments[i] = localizedArgument.Text;
                    break;

                case SensorNameKey keyArgument:
                    // A bare key argument is translated without arguments of its own, so its
                    // resource text comes back unformatted.
                    resolvedArguments[i] = SensorNameTranslation.GetText(keyArgument);
                    break;

                default:
                    // Numbers and other values pass through unchanged and are formatted by
                    // string.Format with the current culture.
                    resolvedArguments[i] = arguments[i];
                    break;
            }
        }

        return resolvedArguments;
    }
}
