/*
 * The DPC latency tab. Besides its bindings it draws the live strip chart: one line per category
 * of the view model's LatencyHistory over the chosen window, scaled to the window's peak, redrawn
 * when HistoryRevision or HistoryPeak changes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using AlmeVan.Data.Models;
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data.Views;

public partial class DpcMonitoringTabView : UserControl
{
    private static readonly Brush[] SeriesBrushes = [Brushes.OrangeRed, Brushes.DodgerBlue, Brushes.Gold, Brushes.MediumSeaGreen];

    public DpcMonitoringTabView()
    {
        InitializeComponent();
        DataContextChanged += (_, e) =>
        {
            if (e.OldValue is INotifyPropertyChanged old) old.PropertyChanged -= OnViewModelChanged;
            if (e.NewValue is INotifyPropertyChanged now) now.PropertyChanged += OnViewModelChanged;
            DrawHistory();
        };
    }

    private void OnViewModelChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(DpcMonitoringTabViewModel.HistoryRevision) or nameof(DpcMonitoringTabViewModel.HistoryPeak))
            DrawHistory();
    }

    private void HistoryChart_SizeChanged(object sender, SizeChangedEventArgs e) => DrawHistory();

    private void DrawHistory()
    {
        HistoryChart.Children.Clear();
        if (DataContext is not DpcMonitoringTabViewModel vm || vm.HistoryPeak <= 0) return;
        double width = HistoryChart.ActualWidth, height = HistoryChart.ActualHeight;
        int window = vm.HistoryWindowSeconds, count = Math.Min(window, vm.History.Count);
        for (var series = 0; series < LatencyHistory.Categories.Length; series++)
        {
            var line = new Polyline { Stroke = SeriesBrushes[series], StrokeThickness = 1 };
            // Age 0 (the newest sample) sits at the right edge.
            for (var age = count - 1; age >= 0; age--)
                line.Points.Add(new Point(width * (window - 1 - age) / Math.Max(window - 1, 1),
                    height - height * vm.History.Value(series, age) / vm.HistoryPeak));
            HistoryChart.Children.Add(line);
        }
    }
}
