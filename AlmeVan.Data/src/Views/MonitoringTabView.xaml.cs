/*
 * Moves each of three sensor sections (processor, graphics, motherboard) between this tab and a
 * separate window. A section's pop button clears and collapses its list views, sets that section's
 * Pop and HitVis flags on the view model, and opens a window that gets the same data context.
 * Loaded collapses again any section whose Pop flag is still set. When the messenger's ClosedPop
 * event fires with a section number, that section is rebound and shown. All list views share
 * handlers for copying, clearing the selection and adjusting the right-click menu.
 */
#nullable disable
using System.Windows;
using System.Windows.Controls;
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data.Views;

/// <summary>
/// Interaction logic for MonitoringTabview.xaml
/// </summary>
public partial class MonitoringTabView : UserControl
{
	public MonitoringTabView()
	{
		InitializeComponent();
		// Subscribed once per instance in the constructor. The handler reads DataContext only when
		// the event fires, so it does nothing until a MonitoringTabViewModel is the context.
		Messenger.Instance.ClosedPop += Instance_ClosedPop;
	}

	/// <summary>
	/// Section numbers are 1 for the processor, 2 for graphics and 3 for the motherboard, and any
	/// other value is ignored. Each list gets an ItemsSource only when the matching collection is
	/// non-null, but every list and both header controls of the section are made visible either
	/// way.
	/// </summary>
	private void Instance_ClosedPop(int tab)
	{
		var viewModel = DataContext as MonitoringTabViewModel;

		if (viewModel is null)
			return;

		switch (tab)
		{
			case MenuIndex.CPU:
				var cpu = viewModel.SelectedCpu;

				if (cpu?.CpuStats is not null)
					CPUview.ItemsSource = cpu.CpuStats;

				if (cpu?.CpuUsage is not null)
					CPUusageView.ItemsSource = cpu.CpuUsage;

				CPUview.Visibility = Visibility.Visible;
				CPUusageView.Visibility = Visibility.Visible;
				CpuOnCheck.Visibility = Visibility.Visible;
				img_CpuPop.Visibility = Visibility.Visible;
				break;

			case MenuIndex.GPU:
				var gpu = viewModel.SelectedGpu;

				if (gpu?.GpuFan is not null)
					GPUfanView.ItemsSource = gpu.GpuFan;

				if (gpu?.GpuMemory is not null)
					GPUmemView.ItemsSource = gpu.GpuMemory;

				if (gpu?.GpuUsage is not null)
					GPUusageView.ItemsSource = gpu.GpuUsage;

				if (gpu?.GpuStats is not null)
					GPUview.ItemsSource = gpu.GpuStats;

				GPUfanView.Visibility = Visibility.Visible;
				GPUmemView.Visibility = Visibility.Visible;
				GPUusageView.Visibility = Visibility.Visible;
				GPUview.Visibility = Visibility.Visible;
				GpuOnCheck.Visibility = Visibility.Visible;
				img_GpuPop.Visibility = Visibility.Visible;
				break;

			case MenuIndex.MoboLogger:
				var mobo = viewModel.Hardware.MotherboardSensor;

				if (mobo?.MotherboardFan is not null)
					MoboFanView.ItemsSource = mobo.MotherboardFan;

				if (mobo?.MotherboardMemory is not null)
					MoboMemView.ItemsSource = mobo.MotherboardMemory;

				if (mobo?.MotherboardTemp is not null)
					MoboTempView.ItemsSource = mobo.MotherboardTemp;

				if (mobo?.MotherboardVolt is not null)
					MoboVoltView.ItemsSource = mobo.MotherboardVolt;

				MoboFanView.Visibility = Visibility.Visible;
				MoboMemView.Visibility = Visibility.Visible;
				MoboTempView.Visibility = Visibility.Visible;
				MoboVoltView.Visibility = Visibility.Visible;
				MoboOnCheck.Visibility = Visibility.Visible;
				img_MoboPop.Visibility = Visibility.Visible;
				break;
		}
	}

	/// <summary>
	/// Marking the left-button press handled stops the bubbling event before it reaches the list's
	/// ancestors.
	/// </summary>
	private void View_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) =>
		e.Handled = true;

	/// <summary>
	/// Sends the processor list's new width to the messenger unless the shared BlockEvent flag is
	/// set.
	/// </summary>
	private void CPUview_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
	{
		if (App.AppData.BlockEvent)
			return;

		Messenger.Instance.CPUview_HasSizeChanged(e.NewSize.Width);
	}

	/// <summary>
	/// Sends both processor list widths whenever their shared grid resizes. Unlike
	/// CPUview_SizeChanged, this ignores BlockEvent.
	/// </summary>
	private void Grid_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) =>
		Messenger.Instance.Grid_SizeHasChanged(CPUview.ActualWidth, CPUusageView.ActualWidth);

	/// <summary>
	/// Adjusts the context menu of the selected row's container. With exactly one row selected, the
	/// first item shows and the second and third hide. With several rows selected, this is
	/// reversed. With no selection (SelectedIndex -1), nothing changes. The row's ContextMenu is
	/// expected to hold at least three MenuItem entries.
	/// </summary>
	private void View_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
	{
		var view = sender as ListView;

		if (view is not null && view.SelectedIndex != -1)
		{
			if (view.SelectedItems.Count == 1)
			{
				ContextMenu menu = (view.ItemContainerGenerator.ContainerFromItem(view.SelectedItem) as ListViewItem).ContextMenu;

				if ((menu.Items[0] as MenuItem).Visibility == Visibility.Collapsed)
					(menu.Items[0] as MenuItem).Visibility = Visibility.Visible;

				if ((menu.Items[1] as MenuItem).Visibility == Visibility.Visible)
					(menu.Items[1] as MenuItem).Visibility = Visibility.Collapsed;

				if ((menu.Items[2] as MenuItem).Visibility == Visibility.Visible)
					(menu.Items[2] as MenuItem).Visibility = Visibility.Collapsed;
			}
			else
			{
				ContextMenu menu = (view.ItemContainerGenerator.ContainerFromItem(view.SelectedItem) as ListViewItem)?.ContextMenu;

				if (menu is null)
					return;

				if ((menu.Items[0] as MenuItem).Visibility == Visibility.Visible)
					(menu.Items[0] as MenuItem).Visibility = Visibility.Collapsed;

				if ((menu.Items[1] as MenuItem).Visibility == Visibility.Collapsed)
					(menu.Items[1] as MenuItem).Visibility = Visibility.Visible;

				if ((menu.Items[2] as MenuItem).Visibility == Visibility.Collapsed)
					(menu.Items[2] as MenuItem).Visibility = Visibility.Visible;
			}
		}
	}

	private void View_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
	{
		// The mask test only requires Control to be among the held modifiers, so Ctrl+Shift+C
		// copies too.
		if (e.Key == System.Windows.Input.Key.C && (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control)
		{
			if (sender is not ListView view)
				return;

			// The text is built by the view model from the list that raised the key event.
			System.Windows.Clipboard.SetDataObject(MonitoringTabViewModel.GetClipboard(view));
		}
	}

	/// <summary>
	/// Clears the selection when focus leaves a list, except while the pointer is over the list or
	/// mouse capture is inside it. That way the selection survives clicks within the list.
	/// </summary>
	private void View_LostFocus(object sender, System.Windows.RoutedEventArgs e)
	{
		if (sender is not ListView view)
			return;

		if (view.IsMouseCaptureWithin || view.IsMouseOver)
			return;

		view.UnselectAll();
	}

	/// <summary>
	/// Loaded can run again when the control re-enters the visual tree. Any section still flagged
	/// as popped is emptied and hidden again here, the same way its pop button does it.
	/// </summary>
	private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
	{
		if (DataContext is MonitoringTabViewModel viewModel)
		{
			if (viewModel.CpuPop)
			{
				CPUusageView.ItemsSource = null;
				CPUview.ItemsSource = null;

				viewModel.CpuHitVis = false;

				CPUusageView.Visibility = Visibility.Collapsed;
				CPUview.Visibility = Visibility.Collapsed;
				CpuOnCheck.Visibility = Visibility.Collapsed;
				img_CpuPop.Visibility = Visibility.Collapsed;
			}

			if (viewModel.GpuPop)
			{
				GPUfanView.ItemsSource = null;
				GPUmemView.ItemsSource = null;
				GPUusageView.ItemsSource = null;
				GPUview.ItemsSource = null;

				viewModel.GpuHitVis = false;

				GPUfanView.Visibility = Visibility.Collapsed;
				GPUmemView.Visibility = Visibility.Collapsed;
				GPUusageView.Visibility = Visibility.Collapsed;
				GPUview.Visibility = Visibility.Collapsed;
				GpuOnCheck.Visibility = Visibility.Collapsed;
				img_GpuPop.Visibility = Visibility.Collapsed;
			}

			if (viewModel.MoboPop)
			{
				MoboFanView.ItemsSource = null;
				MoboMemView.ItemsSource = null;
				MoboTempView.ItemsSource = null;
				MoboVoltView.ItemsSource = null;

				viewModel.MoboHitVis = false;

				MoboFanView.Visibility = Visibility.Collapsed;
				MoboMemView.Visibility = Visibility.Collapsed;
				MoboTempView.Visibility = Visibility.Collapsed;
				MoboVoltView.Visibility = Visibility.Collapsed;
				MoboOnCheck.Visibility = Visibility.Collapsed;
				img_MoboPop.Visibility = Visibility.Collapsed;
			}
		}
	}

	/// <summary>
	/// The list sources are cleared and the views collapsed before the flags are set and the window
	/// opens. The new window receives this tab's DataContext object, so both show the same view
	/// model. The section comes back only through ClosedPop with 1.
	/// </summary>
	private void CpuTab_Click(object sender, System.Windows.RoutedEventArgs e)
	{
		e.Handled = true;

		CPUusageView.ItemsSource = null;
		CPUview.ItemsSource = null;

		CPUusageView.Visibility = Visibility.Collapsed;
		CPUview.Visibility = Visibility.Collapsed;
		CpuOnCheck.Visibility = Visibility.Collapsed;
		img_CpuPop.Visibility = Visibility.Collapsed;

		if (DataContext is MonitoringTabViewModel viewModel)
		{
			viewModel.CpuHitVis = false;
			viewModel.CpuPop = true;
		}

		new CpuTabView(DataContext).Show();
	}

	/// <summary>
	/// Same steps as CpuTab_Click for the four graphics lists. ClosedPop with 2 restores them.
	/// </summary>
	private void GpuTab_Click(object sender, System.Windows.RoutedEventArgs e)
	{
		e.Handled = true;

		GPUfanView.ItemsSource = null;
		GPUmemView.ItemsSource = null;
		GPUusageView.ItemsSource = null;
		GPUview.ItemsSource = null;

		GPUfanView.Visibility = Visibility.Collapsed;
		GPUmemView.Visibility = Visibility.Collapsed;
		GPUusageView.Visibility = Visibility.Collapsed;
		GPUview.Visibility = Visibility.Collapsed;
		GpuOnCheck.Visibility = Visibility.Collapsed;
		img_GpuPop.Visibility = Visibility.Collapsed;

		if (DataContext is MonitoringTabViewModel viewModel)
		{
			viewModel.GpuHitVis = false;
			viewModel.GpuPop = true;
		}

		new GpuTabView(DataContext).Show();
	}

	/// <summary>
	/// Same steps for the four motherboard lists. ClosedPop with 3 restores them from
	/// Hardware.MotherboardSensor.
	/// </summary>
	private void MoboTab_Click(object sender, System.Windows.RoutedEventArgs e)
	{
		e.Handled = true;

		MoboFanView.ItemsSource = null;
		MoboMemView.ItemsSource = null;
		MoboTempView.ItemsSource = null;
		MoboVoltView.ItemsSource = null;

		MoboFanView.Visibility = Visibility.Collapsed;
		MoboMemView.Visibility = Visibility.Collapsed;
		MoboTempView.Visibility = Visibility.Collapsed;
		MoboVoltView.Visibility = Visibility.Collapsed;
		MoboOnCheck.Visibility = Visibility.Collapsed;
		img_MoboPop.Visibility = Visibility.Collapsed;

		if (DataContext is MonitoringTabViewModel viewModel)
		{
			viewModel.MoboHitVis = false;
			viewModel.MoboPop = true;
		}

		new MoboTabView(DataContext).Show();
	}
}
