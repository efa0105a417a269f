/*
 * One selectable row of the cleaning list; only Check raises PropertyChanged, so the checkbox
 * state is the only field a view sees change after binding.
 */
using System.Windows.Controls;
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data.Models
{
    /// <summary>
    /// One row of the cleaning list. Either a removable DIRECTORY (Path)
    /// or a Firefox COOKIE (CookieHost non-null).
    /// </summary>
    public class FileTabModel : ViewModelBase
    {
        private bool _check = false;
        public int Type { get; set; }
        public string Name { get; set; }
        public string Size { get; set; }
        /// <summary>Numeric size.</summary>
        public long SizeByte { get; set; }
        /// <summary>Directory path.</summary>
        public string Path { get; set; }

        /// <summary>Non-null when this row is a Firefox cookie.</summary>
        public string CookieHost { get; set; }
        public string CookieName { get; set; }
        public long CookieId { get; set; }
        /// <summary>Protected cookies cannot be removed.</summary>
        public bool CookieProtected { get; set; }
        /// <summary>
        /// Directory rows leave CookieProtected at its default of false, so they are always
        /// deletable; only a protected cookie row is not.
        /// </summary>
        public bool CanDelete => !CookieProtected;
        public bool DeleteFolder { get; set; }
        public bool Check 
        { 
            get => _check; 
            set { _check = value; OnPropertyChanged(nameof(Check)); } 
        }
    }
}
