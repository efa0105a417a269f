/*
 * Attached behaviour that keeps a window's position and size in Options.WindowPlacement under the
 * key set in XAML (b:WindowPlacement.Key="..."): restored when the window is created, written back
 * when it closes or when FlushAll runs at shutdown.
 */
using System.Windows;
using AlmeVan.Data.Models;

namespace AlmeVan.Data.Behaviors;

public static class WindowPlacement
{
    private static readonly HashSet<Window> Live = [];

    public static readonly DependencyProperty KeyProperty = DependencyProperty.RegisterAttached(
        "Key", typeof(string), typeof(WindowPlacement), new PropertyMetadata(null, OnKeyChanged));

    public static string GetKey(DependencyObject element) => (string)element.GetValue(KeyProperty);
    public static void SetKey(DependencyObject element, string value) => element.SetValue(KeyProperty, value);

    private static void OnKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Window window) return;
        window.SourceInitialized += (_, _) =>
        {
            Live.Add(window);
            if (!App.AppData.Options.WindowPlacement.TryGetValue(GetKey(window), out var rect)) return;
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = rect.Left;
            window.Top = rect.Top;
            window.Width = rect.Width;
            window.Height = rect.Height;
        };
        window.Closing += (_, _) =>
        {
            Save(window);
            Live.Remove(window);
        };
    }

    private static void Save(Window window)
    {
        var bounds = window.WindowState == WindowState.Normal ? new Rect(window.Left, window.Top, window.Width, window.Height) : window.RestoreBounds;
        App.AppData.Options.WindowPlacement[GetKey(window)] = new WindowRect { Left = bounds.Left, Top = bounds.Top, Width = bounds.Width, Height = bounds.Height };
    }

    public static void FlushAll()
    {
        foreach (var window in Live.ToList()) Save(window);
    }
}
