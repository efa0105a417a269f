/*
 * One fixed drive as the Home and Tools tabs list it: its root (e.g. "C:\"), free bytes, whether it
 * is an SSD, and the share of free space (percent) that the Tools tab's TRIM fills and frees.
 */
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data.Models
{
    public class Drives : ViewModelBase
    {
        private int _trimValue = 50;
        private long _freeSpace;

        public string Letter { get; set; } = string.Empty;
        public long FreeSpace
        {
            get => _freeSpace;
            set
            {
                _freeSpace = value;
                OnPropertyChanged(nameof(FreeSpace));
            }
        }
        public bool Ssd { get; set; }

        public int TrimValue
        {
            get => _trimValue;
            set
            {
                _trimValue = value;
                OnPropertyChanged(nameof(TrimValue));
                OnPropertyChanged(nameof(DisplayTrim));
            }
        }

        public string DisplayTrim => TrimValue + " % of free space";
    }
}
