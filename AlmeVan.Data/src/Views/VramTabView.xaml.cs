/*
 * Code-behind for a tab control that only loads its markup.
 */
using System.Windows.Controls;

namespace AlmeVan.Data.Views
{
    public partial class VramTabView : UserControl
    {
        public VramTabView()
        {
            InitializeComponent();
        }
    }
}
