/*
 * Holds one shared scale multiplier limited to 1.0 to 2.0 and applies it to every open window
 * except the overlay, as a LayoutTransform on the window's root content element. Setting Scale or
 * Percent clamps the value, pushes it to all windows through ApplyAll and notifies both
 * properties. Restore only seeds the value, so a later Apply or ApplyAll is needed for it to show.
 * Percent reads and writes labels in the same "125 %" format as AvailableScales.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace AlmeVan.Data.Theming
{
    // Whole-interface display scale (100/110/125/150 %). Scales each window's content
    // element via a LayoutTransform; the overlay window is skipped.
    public sealed class UiScale : INotifyPropertyChanged
    {
        /// <summary>
        /// Preset percentages used only to build the labels; Scale itself accepts any value in the
        /// clamp range.
        /// </summary>
        private static readonly int[] Steps = { 100, 110, 125, 150 };

        public static UiScale Instance { get; } = new();

        public static void Apply(Window window)
        {
            try
            {
                if (window == null || window is AlmeVan.Data.Views.OverlayWpfView) return; // overlay: skip
                // Windows whose content is not a FrameworkElement, such as a plain string, are
                // left unscaled.
                if (window.Content is not FrameworkElement content) return;
                var scale = Instance._scale;
                // A scale within 0.001 of 1.0 sets the identity transform, which also clears an
                // earlier scaling when going back to 100 %.
                content.LayoutTransform = Math.Abs(scale - 1.0) < 0.001
                    ? Transform.Identity
                    : new ScaleTransform(scale, scale);
            }
            catch (Exception) { // best-effort; never crash over scaling
            }
        }

        public static void ApplyAll()
        {
            try
            {
                if (Application.Current == null) return;
                foreach (Window win in Application.Current.Windows) Apply(win);
            }
            catch (Exception) { }
        }

        // Seeds the scale without applying it to open windows.
        public static void Restore(double scale) => Instance._scale = Math.Clamp(scale <= 0 ? 1.0 : scale, 1.0, 2.0);

        public event PropertyChangedEventHandler PropertyChanged;

        public IReadOnlyList<string> AvailableScales { get; } = BuildLabels();

        private UiScale() { }

        static IReadOnlyList<string> BuildLabels()
        {
            var list = new List<string>(Steps.Length);
            foreach (var s in Steps) list.Add(s.ToString(CultureInfo.InvariantCulture) + " %");
            return list;
        }

        private double _scale = 1.0;

        // Raw multiplier (1.0 .. 2.0).
        public double Scale
        {
            get => _scale;
            set
            {
                // Out-of-range values are clamped first, e.g. 2.5 becomes 2.0, and changes under
                // 0.001 return early with no window pass or notification.
                var clamped = Math.Clamp(value, 1.0, 2.0);
                if (Math.Abs(clamped - _scale) < 0.001) return;
                _scale = clamped;
                ApplyAll();
                Notify(nameof(Scale));
                Notify(nameof(Percent));
            }
        }

        // Percentage label — round-trips through Label()/Parse().
        public string Percent
        {
            get => Label(_scale);
            set => Scale = Parse(value);
        }

        /// <summary>
        /// Rounds to the nearest whole percent, e.g. 1.25 gives "125 %".
        /// </summary>
        private static string Label(double scale) => ((int)Math.Round(scale * 100)).ToString(CultureInfo.InvariantCulture) + " %";

        private static double Parse(string label)
        {
            if (string.IsNullOrEmpty(label)) return 1.0;
            // The percent sign is removed before parsing, so "150 %" and "150" both give 1.5; text
            // that does not parse gives 1.0, i.e. 100 %.
            if (!int.TryParse(label.Replace("%", string.Empty).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var pct)) return 1.0;
            return pct / 100.0;
        }

        private void Notify([CallerMemberName] string name = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
