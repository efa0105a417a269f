/*
 * Code-behind for the About tab; it only loads its markup.
 */
using System.Windows.Controls;

namespace AlmeVan.Data.Views;

public partial class AboutTabView : UserControl
{
    public AboutTabView()
    {
        InitializeComponent();
    }
}
