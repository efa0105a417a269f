/*
 * The processor pop-out of the monitoring tab: a borderless window over the same
 * MonitoringTabViewModel, opened by the tab's pop button. Closing it clears CpuPop and sends
 * MenuIndex.CPU through the messenger, so the tab shows the section again and may stop the loop.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data.Views;

public partial class CpuTabView : Window
{
    public CpuTabView(object dataContext)
    {
        DataContext = dataContext;
        InitializeComponent();
    }

    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();

    private void BntX_Click(object sender, RoutedEventArgs e) => Close();

    private void View_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && sender is ListView view)
            Clipboard.SetDataObject(MonitoringTabViewModel.GetClipboard(view));
    }

    private void Window_Closing(object? sender, CancelEventArgs e)
    {
        if (DataContext is MonitoringTabViewModel model)
        {
            model.CpuPop = false;
            model.CpuHitVis = true;
        }
        Messenger.Instance.OnClosedPop(MenuIndex.CPU);
    }
}
