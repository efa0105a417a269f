/*
 * Code-behind for the borderless app-package window (OEMWindowView is its sibling): the injected
 * view model becomes the DataContext, a left press outside the list drags the window, and the
 * title button or a title double-click toggles maximize.
 */
using System.Windows;
using System.Windows.Input;
using AlmeVan.Data.Interfaces;

namespace AlmeVan.Data.Views
{
    public partial class AppX_WindowView : Window
    {
        public AppX_WindowView(IAppX_WindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void Maximize_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Normal)
            {
                WindowStyle = WindowStyle.SingleBorderWindow;
                WindowState = WindowState.Maximized;
            }
            else if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
                WindowStyle = WindowStyle.None;
            }
        }

        private void DoubleClick_MouseDoubleClick(object sender, MouseButtonEventArgs e) => Maximize_Click(this, e);

        // Handled here so a press in the list selects instead of dragging the window.
        private void AppXListView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => e.Handled = true;

        private void AppX_WindowView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();
    }
}
