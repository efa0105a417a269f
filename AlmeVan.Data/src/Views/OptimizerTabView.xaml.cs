/*
 * Code-behind for the optimizer tab; its XAML binds everything to OptimizerTabViewModel.
 */
using System.Windows.Controls;

namespace AlmeVan.Data.Views
{
    /// <summary>
    /// OptimizerTabView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class OptimizerTabView : UserControl
    {
        public OptimizerTabView()
        {
            this.InitializeComponent();
        }
    }
}
