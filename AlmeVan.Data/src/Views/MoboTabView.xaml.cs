/*
 * Code-behind for a borderless window whose four list views share one context menu and one set of
 * handlers. A window-procedure hook closes the window on one system message. Right-click picks
 * which copy items the shared menu shows, Ctrl+C copies through the view model, and losing focus
 * clears selection. Every close path ends in Window_Closing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data.Views
{
    /// <summary>
    ///     MoboTabView.xaml 的交互逻辑
    /// </summary>
    public partial class MoboTabView
    {
        public MoboTabView(object context)
        {
            // DataContext is set before InitializeComponent so bindings built by the markup
            // resolve against the passed object. Window_Closing later casts it to
            // MonitoringTabViewModel.
            DataContext = context;
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The native window handle exists only from here on, so the hook is attached here
            // rather than in the constructor.
            base.OnSourceInitialized(e);
            (PresentationSource.FromVisual(this) as HwndSource)?.AddHook(WndProc);
        }

        private IntPtr WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
        {
            // Message 274 with wParam 61536 goes through Close so that Window_Closing runs. Since
            // handled stays false, every message still reaches default processing.
            if (msg == 274)
                if ((int)wParam == 61536)
                    Close();
            return IntPtr.Zero;
        }

        #region 右键菜单的功能和View共享同一个ViewModel

        /// <summary>
        /// Handling the click also keeps it from reaching Window_MouseLeftButtonDown, so pressing
        /// inside a list does not start DragMove.
        /// </summary>
        private void View_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true; // 阻止 preview 左键失去焦点
        }

        // 右键菜单
        private void View_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Every row uses the single ItemMenu instance, so this changes the menu for all four
            // lists. One selected row shows only item 0, more rows show items 1 and 2, and no
            // selection changes nothing.
            if (sender is ListView { SelectedIndex: not -1 } view)
                if (view.SelectedItems.Count == 1) // 获取viewModel选中数量，1显示全部菜单，大于1只显示复制菜单
                {
                    var menu = (view.ItemContainerGenerator
                        .ContainerFromItem(view.SelectedItem) as ListViewItem).ContextMenu;
                    if ((menu.Items[0] as MenuItem).Visibility == Visibility.Collapsed)
                        (menu.Items[0] as MenuItem).Visibility = Visibility.Visible;
                    if ((menu.Items[1] as MenuItem).Visibility == Visibility.Visible)
                        (menu.Items[1] as MenuItem).Visibility = Visibility.Collapsed;
                    if ((menu.Items[2] as MenuItem).Visibility == Visibility.Visible)
                        (menu.Items[2] as MenuItem).Visibility = Visibility.Collapsed;
                }
                else
                {
                    var menu = GetRealizedSelectedMenu(view);
                    if (menu == null)
                        return;
                    if ((menu.Items[0] as MenuItem).Visibility == Visibility.Visible)
                        (menu.Items[0] as MenuItem).Visibility = Visibility.Collapsed;
                    if ((menu.Items[1] as MenuItem).Visibility == Visibility.Collapsed)
                        (menu.Items[1] as MenuItem).Visibility = Visibility.Visible;
                    if ((menu.Items[2] as MenuItem).Visibility == Visibility.Collapsed)
                        (menu.Items[2] as MenuItem).Visibility = Visibility.Visible;
                }
        }

        private static ContextMenu GetRealizedSelectedMenu(ListView view)
        {
            foreach (var item in view.SelectedItems)
                if (view.ItemContainerGenerator.ContainerFromItem(item) is ListViewItem row)
                    return row.ContextMenu;
            return null;
        }

        // ctrl + c 复制内容到系统剪贴板
        private void View_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The mask test also accepts extra modifiers, so Ctrl+Shift+C copies too.
            if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (sender is not ListView view)
                    return;
                Clipboard.SetDataObject(MonitoringTabViewModel.GetClipboard(view));
            }
        }

        // 失去焦点，取消选中列表内容
        private void View_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is not ListView view)
                return;
            // Selection is kept while the pointer is over or captured inside the list.
            if (view.IsMouseCaptureWithin || view.IsMouseOver)
                return;
            view.UnselectAll();
        }

        #endregion

        #region 窗口事件

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// This also runs for the close button and the hooked message.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            var model = DataContext as MonitoringTabViewModel;
            model.MoboPop = false;
            model.MoboHitVis = true;
            Messenger.Instance.OnClosedPop(MenuIndex.MoboLogger);
        }

        #endregion

        #region 窗口按钮

        private void BntX_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Maximize_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Normal)
            {
                // SingleBorderWindow is set before maximizing, and None is set only after
                // returning to Normal.
                StackPanel.Margin = new Thickness(0, 5, 5, 0);
                WindowStyle = WindowStyle.SingleBorderWindow; // 使样式边框可用
                WindowState = WindowState.Maximized;
            }
            else if (WindowState == WindowState.Maximized)
            {
                StackPanel.Margin = new Thickness(0);
                WindowState = WindowState.Normal;
                WindowStyle = WindowStyle.None;
            }
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void DoubleClick_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Maximize_Click reads neither argument.
            Maximize_Click(null, null);
        }

        #endregion
    }
}
