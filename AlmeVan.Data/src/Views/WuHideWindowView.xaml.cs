/*
 * Code-behind for a borderless, draggable window that lists updates. The injected view model
 * becomes the DataContext. A title-bar button or a label double-click toggles between a bordered
 * maximized state and a borderless normal state. List selection changes are pushed to the view
 * model as a whole set.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Models;
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data.Views
{
    public partial class WuHideWindowView : Window
    {
        public WuHideWindowView(IWuHideWindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// In any state other than Normal or Maximized, such as Minimized, this does nothing.
        /// </summary>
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

        private void DoubleClick_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The sender and event arguments are not read, so passing nulls is enough to reuse the
            // toggle.
            Maximize_Click(null, null);
        }

        private void UpdatesListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection is forwarded only when the DataContext is this concrete view model type,
            // because SetSelection is not reached through the interface.
            if (DataContext is WuHideWindowViewModel viewModel)
            {
                viewModel.SetSelection(UpdatesListView.SelectedItems.OfType<WuHideWindowModel>());
            }
        }

        private void UpdatesListView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handling the press here keeps a click on the list from reaching the window handler
            // below, which would otherwise start a DragMove.
            e.Handled = true;
        }

        private void WuHideWindowView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
