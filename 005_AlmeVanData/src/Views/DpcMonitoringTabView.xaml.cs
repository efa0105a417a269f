using System.Windows.Controls;

namespace AlmeVan.Data.Views;

public partial class DpcMonitoringTabView : UserControl
{
    public DpcMonitoringTabView()
    {
        InitializeComponent();
    }
}
