/*
 * Keeps one shared theme choice as an index into the dark/light code list and swaps the matching
 * XAML resource dictionary into the application's merged dictionaries. Setting Current or IsLight
 * updates the index, loads the dictionary through Apply, then notifies both properties so bound
 * switches follow. Calling Apply directly updates the index but raises no notifications.
 * TokenColor and TokenBrush read from whichever dictionary is merged at the time.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace AlmeVan.Data.Theming
{
    // Theme holder. `Current` selects the theme; IsLight exposed for the switch.
    public sealed class Theme : INotifyPropertyChanged
    {
        public static Theme Instance { get; } = new();

        private const string Dark = "dark";
        private const string Light = "light";

        /// <summary>
        /// Order matters: index 0 is dark and index 1 is light, matching the values Apply writes to
        /// _index.
        /// </summary>
        private static readonly string[] Codes = { Dark, Light };
        /// <summary>
        /// The dictionary last inserted by Apply, kept so the next call replaces it in place rather
        /// than stacking another one.
        /// </summary>
        private static ResourceDictionary _applied;

        public IReadOnlyList<string> AvailableThemes => Codes;

        /// <summary>
        /// Starts at 0, so the instance reports dark until Current or Apply changes it.
        /// </summary>
        private int _index;

        private Theme() { }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Current
        {
            get => Codes[_index];
            set
            {
                var index = System.Array.IndexOf(Codes, value);
                // Unknown codes and the code already selected return early with no reload or
                // notification; this match is case-sensitive, unlike the one in Apply.
                if (index < 0 || index == _index) return;
                _index = index;
                Apply(Codes[_index]);
                Notify(nameof(Current));
                Notify(nameof(IsLight));
            }
        }

        public bool IsLight
        {
            get => Codes[_index] == Light;
            set => Current = value ? Light : Dark;
        }

        public static void Apply(string code)
        {
            try
            {
                if (Application.Current == null) return;
                // Any code other than light, ignoring case, selects dark, e.g. "LIGHT" gives light
                // and "blue" gives dark.
                var light = string.Equals(code, Light, System.StringComparison.OrdinalIgnoreCase);
                Instance._index = light ? 1 : 0;
                var dict = new ResourceDictionary
                {
                    Source = new System.Uri(
                        "pack://application:,,,/AlmeVan;component/XAML/Theme." + (light ? "Light" : "Dark") + ".xaml")
                };
                var merged = Application.Current.Resources.MergedDictionaries;
                var idx = _applied == null ? -1 : merged.IndexOf(_applied);
                // When the earlier dictionary is no longer in the merged list, IndexOf gives -1
                // and the new one is inserted at the front.
                if (idx >= 0) merged[idx] = dict; else merged.Insert(0, dict);
                _applied = dict;
            }
            catch (System.Exception)
            {
                // Theme application is best-effort; never crash the app over it.
            }
        }

        // Resolve a theme token (e.g. "App.Status.Warn") to a color, falling back to `fallback`.
        public static Color TokenColor(string token, Color fallback)
        {
            try
            {
                var any = Application.Current?.TryFindResource(token);
                if (any is SolidColorBrush brush) return brush.Color;
                if (any is Color c) return c;
                // Second lookup tries the key with a .Color suffix, e.g. App.Status.Warn.Color,
                // and accepts only a Color found there.
                var colorRes = Application.Current?.TryFindResource(token + ".Color");
                if (colorRes is Color cc) return cc;
            }
            catch (System.Exception) { }
            return fallback;
        }

        public static SolidColorBrush TokenBrush(string token, Color fallback) =>
            new SolidColorBrush(TokenColor(token, fallback));

        private void Notify([CallerMemberName] string name = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
