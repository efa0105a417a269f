/*
 * Code-behind for the borderless package-list window: it takes its view model by injection as
 * DataContext, lets a left press outside the list drag the window, and toggles maximize from the
 * title button or a title double-click.
 */
namespace AlmeVan.Data.Views
{
    using System.Windows;
    using System.Windows.Input;
    using AlmeVan.Data.Interfaces;

    /// <summary>
    /// OEMWindowView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class OEMWindowView : Window
    {
        public OEMWindowView(IOEMWindowViewModel viewModel)
        {
            this.InitializeComponent();
            this.DataContext = viewModel;
        }

        private void Maximize_Click(object sender, RoutedEventArgs e)
        {
            // Only Normal and Maximized are handled, so a Minimized window is left as is; the
            // border style switches along with the size state.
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

        private void DoubleClick_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Passing nulls works because Maximize_Click reads neither argument.
            this.Maximize_Click(null, null);
        }

        private void AppXListView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled stops it bubbling to the window's DragMove handler, so
            // clicks in the list select rather than drag.
            e.Handled = true;
        }

        private void AppX_WindowView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
