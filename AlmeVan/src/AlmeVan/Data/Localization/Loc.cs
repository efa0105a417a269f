using System.ComponentModel;
using System.Globalization;

namespace AlmeVan.Data.Localization;

public sealed partial class Loc : INotifyPropertyChanged
{
    /// <summary>Set by the static constructor beside the table, once Codes holds the table's languages.</summary>
    public static Loc Instance { get; }

    public IReadOnlyList<LanguageOption> AvailableLanguages { get; } = new[]
    {
        new LanguageOption { Code = "en", Name = "English" },
        new LanguageOption { Code = "fr", Name = "Fran\u00e7ais" },
        new LanguageOption { Code = "es", Name = "Espa\u00f1ol" },
        new LanguageOption { Code = "de", Name = "Deutsch" },
        new LanguageOption { Code = "pt", Name = "Portugu\u00eas" },
        new LanguageOption { Code = "it", Name = "Italiano" },
        new LanguageOption { Code = "tr", Name = "T\u00fcrk\u00e7e" },
        new LanguageOption { Code = "ru", Name = "\u0420\u0443\u0441\u0441\u043a\u0438\u0439" },
        new LanguageOption { Code = "zh", Name = "\u4e2d\u6587" },
        new LanguageOption { Code = "ja", Name = "\u65e5\u672c\u8a9e" },
        new LanguageOption { Code = "ko", Name = "\ud55c\uad6d\uc5b4" },
    }.Where(o => Codes.Contains(o.Code)).ToArray();

    /// <summary>
    /// Indexes into each translation array, so the order must match the argument order of A.
    /// </summary>
    private static readonly string[] Codes =
        ["en", "fr", "es", "de", "pt", "it", "tr", "ru", "zh", "ja", "ko"];
    private static readonly Dictionary<string, string[]> _table = [];
    private int _lang;

    public event PropertyChangedEventHandler? PropertyChanged;

    private Loc()
    {
        var code = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant();
        var idx = Array.IndexOf(Codes, code);
        // An unlisted system language such as "nl" falls back to English.
        _lang = idx >= 0 ? idx : 0;
    }

    public string CurrentLanguage
    {
        get => Codes[_lang];
        set
        {
            var idx = Array.IndexOf(Codes, value);
            // Unknown codes and the current language raise no events.
            if (idx < 0 || idx == _lang) return;
            _lang = idx;
            // "Item[]" tells bindings on the indexer to refresh, so every bound text updates when
            // the language changes.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentLanguage)));
        }
    }

    public string this[string key] => Translate(key);

    public static string T(string key, params object[] args)
    {
        var text = Instance.Translate(key);
        return args.Length > 0 ? string.Format(CultureInfo.CurrentCulture, text, args) : text;
    }

    /// <summary>
    /// Uses the current language's entry if the array is long enough and it is non-null, else
    /// English at index 0, else the key. Unknown keys return the key.
    /// </summary>
    private string Translate(string key) =>
        _table.TryGetValue(key, out var arr)
            ? (_lang < arr.Length ? arr[_lang] : null) ?? arr[0] ?? key
            : key;

    // en, fr, es, de, pt, it, tr, ru, zh, ja, ko
    static void A(string key, params string[] v) => _table[key] = v;
}
