// Kept as UpdateWindowView; the file is named apart from Views/UpdateWindowView.xaml because WPF generates both into one flat obj folder.
using System.Windows;
using System.Windows.Input;

namespace AlmeVan.Views
{
    public partial class UpdateWindowView : Window
    {
        public UpdateWindowView()
        {
            InitializeComponent();
        }

        private void UpdateWindowView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held, which this event guarantees.
            DragMove();
        }
    }
}
