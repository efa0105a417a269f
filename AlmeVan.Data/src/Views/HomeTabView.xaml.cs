/*
 * A home tab view whose code only loads its XAML markup.
 */
using System.Windows.Controls;

namespace AlmeVan.Data.Views;

public partial class HomeTabView : UserControl
{
    public HomeTabView()
    {
        InitializeComponent();
    }
}
