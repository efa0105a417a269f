/*
 * Code-behind for an overlay tab whose XAML is a bare Grid; it only initializes that markup.
 */
using System.Windows.Controls;

namespace AlmeVan.Data.Views
{
    /// <summary>
    /// OverlayTabView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class OverlayTabView : UserControl
    {
        public OverlayTabView()
        {
            this.InitializeComponent();
        }
    }
}
