/*
 * One row of the registry cleaner's list: what the scan found (Name, Path) and where deletion acts.
 * RootKey\PathToClean is the parent key; KeyToClean names the subkey tree to delete, or, when it is
 * null, ValueToClean names the value to delete. Only Check raises PropertyChanged.
 */
using Microsoft.Win32;
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data.Models
{
    public class RegistryTabModel : ViewModelBase
    {
        private bool _check;

        public bool Check
        {
            get => _check;
            set { _check = value; OnPropertyChanged(nameof(Check)); }
        }

        public string Name { get; set; }
        /// <summary>The full key path shown to the user and opened in regedit.</summary>
        public string Path { get; set; }
        public RegistryKey RootKey { get; set; }
        public string PathToClean { get; set; }
        public string KeyToClean { get; set; }
        public string ValueToClean { get; set; }
    }
}
