/*
 * Code-behind for the file cleaning tab. Each scan replaces the view model's FileCleanView, and
 * with it FileItemsView, without a change notification; Messenger.FileBinding then tells this view
 * to read the list's source again.
 */
using System.Windows.Controls;
using System.Windows.Data;

namespace AlmeVan.Data.Views
{
    public partial class FileTabView : UserControl
    {
        public FileTabView()
        {
            InitializeComponent();
            Loaded += (_, _) => Messenger.Instance.FileBinding += RebindList;
            Unloaded += (_, _) => Messenger.Instance.FileBinding -= RebindList;
        }

        private void RebindList()
        {
            BindingOperations.GetBindingExpression(fileListView, ItemsControl.ItemsSourceProperty)?.UpdateTarget();
        }
    }
}
