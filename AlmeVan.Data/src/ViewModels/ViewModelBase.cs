/*
 * Base class for view models. SetProperty stores a value and raises PropertyChanged only when
 * Equals reports a difference, and returns whether it did so callers can notify dependent
 * properties.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AlmeVan.Data.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string? propertyName = null)
        {
            if (Equals(storage, value))
                return false;

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
