/*
 * Attached behaviour that keeps a ListView's GridView column widths in Options.ColumnWidths under
 * the key set in XAML (b:ColumnWidths.Key="..."): the saved widths come back when the list loads,
 * and the current ones are written back when it unloads or when FlushAll runs at shutdown.
 */
using System.Windows;
using System.Windows.Controls;

namespace AlmeVan.Data.Behaviors;

public static class ColumnWidths
{
    private static readonly HashSet<ListView> Live = [];

    public static readonly DependencyProperty KeyProperty = DependencyProperty.RegisterAttached(
        "Key", typeof(string), typeof(ColumnWidths), new PropertyMetadata(null, OnKeyChanged));

    public static string GetKey(DependencyObject element) => (string)element.GetValue(KeyProperty);
    public static void SetKey(DependencyObject element, string value) => element.SetValue(KeyProperty, value);

    private static void OnKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ListView list) return;
        list.Loaded += (_, _) =>
        {
            Live.Add(list);
            if (list.View is GridView grid && App.AppData.Options.ColumnWidths.TryGetValue(GetKey(list), out var widths))
                for (var i = 0; i < grid.Columns.Count && i < widths.Length; i++)
                    grid.Columns[i].Width = widths[i];
        };
        list.Unloaded += (_, _) =>
        {
            Save(list);
            Live.Remove(list);
        };
    }

    private static void Save(ListView list)
    {
        if (list.View is GridView grid)
            App.AppData.Options.ColumnWidths[GetKey(list)] = grid.Columns.Select(c => c.ActualWidth).ToArray();
    }

    public static void FlushAll()
    {
        foreach (var list in Live) Save(list);
    }
}
