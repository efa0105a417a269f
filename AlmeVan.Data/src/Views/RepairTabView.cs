/*
 * Code-behind for the read-only repair log box; its only logic runs on each text change.
 */
using System.Windows.Controls;

namespace AlmeVan.Data.Views;

public partial class RepairTabView : UserControl
{
    public RepairTabView()
    {
        InitializeComponent();
    }

    private void TexBox_Repair_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Keep the newest line visible as the repair log grows.
        textBox_Repair.ScrollToEnd();
    }
}
