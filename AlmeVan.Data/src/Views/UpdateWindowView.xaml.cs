/*
 * Code-behind for the draggable update prompt window. The constructor sets the injected view model
 * as the DataContext. The hyperlink opens its target through the shell, and a left press anywhere
 * drags the window.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using AlmeVan.Data.Interfaces;

namespace AlmeVan.Data.Views
{
    public partial class UpdateWindowView : Window
    {
        public UpdateWindowView(IUpdateWindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Marking the event handled stops WPF from also trying to navigate to the URI itself.
            e.Handled = true;
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri)
            {
                UseShellExecute = true
            });
        }

        private void UpdateWindowView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
