/*
 * The registry scan's options, one flag per category, saved in options.cfg with the other
 * options. Every category starts enabled, which is also what OptionTrueOrDefault restores.
 */
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data.Models
{
    public class RegistrySettings : ViewModelBase
    {
        private bool _classes = true, _interfaces = true, _folders = true;
        private bool _appPaths = true, _shellbags = true, _firewallRules = true;

        public bool Classes
        {
            get => _classes;
            set { _classes = value; OnPropertyChanged(nameof(Classes)); }
        }

        public bool Interfaces
        {
            get => _interfaces;
            set { _interfaces = value; OnPropertyChanged(nameof(Interfaces)); }
        }

        public bool Folders
        {
            get => _folders;
            set { _folders = value; OnPropertyChanged(nameof(Folders)); }
        }

        public bool AppPaths
        {
            get => _appPaths;
            set { _appPaths = value; OnPropertyChanged(nameof(AppPaths)); }
        }

        public bool Shellbags
        {
            get => _shellbags;
            set { _shellbags = value; OnPropertyChanged(nameof(Shellbags)); }
        }

        public bool FirewallRules
        {
            get => _firewallRules;
            set { _firewallRules = value; OnPropertyChanged(nameof(FirewallRules)); }
        }

        public void OptionAllOn() => SetAll(true);

        public void OptionFalse() => SetAll(false);

        public void OptionTrueOrDefault() => SetAll(true);

        private void SetAll(bool value) =>
            Classes = Interfaces = Folders = AppPaths = Shellbags = FirewallRules = value;
    }
}
