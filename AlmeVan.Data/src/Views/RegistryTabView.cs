/*
 * Code-behind that marks left-button-down events reaching the list as handled and turns Space into
 * a bulk check toggle over the selected rows. It then reports the new state to the view model.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlmeVan.Data.Models;
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data.Views;

public partial class RegistryTabView : UserControl
{
    public RegistryTabView()
    {
        InitializeComponent();
    }

    // Left clicks on the list are swallowed here.
    private void RegisteryListView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        e.Handled = true;
    }

    // Space flips the Check state of every selected row.
    private void RegisteryListView_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Space
            || sender is not ListView { SelectedItems.Count: > 0 } listBox)
        {
            return;
        }

        var items = listBox.SelectedItems.OfType<RegistryTabModel>().ToArray();
        // If every selected row is already checked they are all cleared; otherwise all are set.
        // Example: two of three checked gives true for all three.
        bool check = !items.All(item => item.Check);
        foreach (var item in items)
        {
            item.Check = check;
        }

        if (DataContext is RegistryTabViewModel viewModel)
        {
            // The view model receives only the new state, after the rows themselves have changed.
            viewModel.CheckCommand.Execute(check);
        }

        // Marking Space as handled keeps it from reaching the list's own key handling.
        e.Handled = true;
    }
}
