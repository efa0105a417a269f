/*
 * The warning shown before first use (while Options.FirstLaunch is set): "I understand" goes on,
 * the close button quits the program.
 */
using System.Windows;
using System.Windows.Input;
using AlmeVan.Data.Interfaces;

namespace AlmeVan.Data.Views;

public partial class FirstLaunchView : Window
{
    public FirstLaunchView(IFirstLaunchViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();
}
