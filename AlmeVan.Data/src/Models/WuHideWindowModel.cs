/*
 * One Windows Update row of the hide/unhide window: what the update search returned, and the live
 * COM update object that hiding acts on. Only IsHidden raises change notification, since it is
 * the one value that changes while the row is shown.
 */
using System.ComponentModel;

namespace AlmeVan.Data.Models
{
    public class WuHideWindowModel : INotifyPropertyChanged
    {
        private bool _isHidden;

        public string Title { get; set; } = string.Empty;
        public string KBArticle { get; set; } = string.Empty;
        public string Category { get; set; } = string.Empty;
        public string UpdateId { get; set; } = string.Empty;
        public string DriverHardwareID { get; set; } = string.Empty;

        /// <summary>The IUpdate COM object; released and set to null when the window closes or reloads.</summary>
        public object? ComUpdate { get; set; }

        public bool IsHidden
        {
            get => _isHidden;
            set
            {
                if (_isHidden == value) return;
                _isHidden = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsHidden)));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
