/*
 * A borderless dialog that takes its view model as DataContext for bindings, and can be dragged by
 * left-clicking anywhere since it has no title bar.
 */
using System.Windows;
using System.Windows.Input;
using AlmeVan.Data.Interfaces;

namespace AlmeVan.Data.Views
{
    public partial class TimerResolutionView : Window
    {
        public TimerResolutionView(ITimerResolutionViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void TimerResolutionView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
