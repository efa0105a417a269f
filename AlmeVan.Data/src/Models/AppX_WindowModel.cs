/*
 * Wraps one app package row for a selection list. It derives whether the row can be picked, and
 * which status badge resource to show, from its removal status, and raises change notification
 * only for the selection flag.
 */
using System.ComponentModel;

namespace AlmeVan.Data.Models
{
    /// <summary>
    /// Represents an AppX item with selection state for XAML binding.
    /// An item is selectable only when its removal is not protected.
    /// </summary>
    public class AppX_WindowModel : INotifyPropertyChanged
    {
        private bool _isSelected;

        public string Name { get; set; }
        public string Path { get; set; }
        public string Description { get; set; }
        public string Version { get; set; }
        public string PublisherDisplayName { get; set; }
        /// <summary>
        /// Plain property with no change notification, so CanRemove and StatusKey, which derive
        /// from it, are not re-announced when it changes.
        /// </summary>
        public AppXRemovalStatus Status { get; set; }

        /// <summary>Only protected packages cannot be selected.</summary>
        public bool CanRemove => Status != AppXRemovalStatus.Protected;

        /// <summary>Resource key of the status badge text.</summary>
        public string StatusKey => Status switch
        {
            AppXRemovalStatus.Protected => "AppX_Status_Protected",
            AppXRemovalStatus.Risky => "AppX_Status_Risky",
            AppXRemovalStatus.Optional => "AppX_Status_Optional",
            _ => string.Empty
        };

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Clearing the selection is always accepted; only setting it to true is refused,
                // silently and without raising PropertyChanged.
                if (value && !CanRemove) return; // protected packages can never be selected
                if (_isSelected != value)
                {
                    _isSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
