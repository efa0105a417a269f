/*
 * One folder dropdown entry that pairs a display name and icon with a category number; each setter
 * raises PropertyChanged even when the value is unchanged.
 */
using System.Windows.Media.Imaging;
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data.Models
{
    /// <summary>
    /// One entry of the File Info card's folder dropdown.
    /// </summary>
    public class ComboFileCleanItem : ViewModelBase
    {
        private string _name;
        private BitmapImage _img;
        private int _type;

        /// <summary>
        /// Display name (e.g. "Windows / Dump files").
        /// </summary>
        public string Name { get => _name; set { _name = value; OnPropertyChanged(nameof(Name)); } }
        /// <summary>
        /// Category icon for the dropdown.
        /// </summary>
        public BitmapImage Img { get => _img; set { _img = value; OnPropertyChanged(nameof(Img)); } }
        /// <summary>
        /// Category type, matching <c>FileTabModel.Type</c>.
        /// </summary>
        public int Type { get => _type; set { _type = value; OnPropertyChanged(nameof(Type)); } }
    }
}
