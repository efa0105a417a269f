/*
 * The log viewer window: the saved log files, the one picked, and the live log of this session in
 * LogCurrent, which the window service scrolls to the end as entries arrive.
 */
using System.Windows;
using System.Windows.Input;
using AlmeVan.Data.Interfaces;

namespace AlmeVan.Data.Views;

public partial class LogsViewerView : Window
{
    public LogsViewerView(ILogViewerViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();
}
