/*
 * Hosts the VRAM screen as a tab. The costly MainViewModel is built on a worker thread and handed
 * back on the UI thread, and a loading indicator shows until it arrives or its construction fails.
 * The screen is resumed only while this tab is selected and paused otherwise, and it is disposed
 * when the application closes.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Vram.ViewModels;

namespace AlmeVan.Data.ViewModels
{
    /// <summary>
    /// Onglet VRAM : héberge l'écran principal du système VRAM embarqué tel quel dans la fenêtre principale.
    /// </summary>
    public class VramTabViewModel : ViewModelBase, IVramTabViewModel
    {
        private MainViewModel? _vram;
        private bool _failed;
        private bool _selected;
        private bool _disposed;

        public MainViewModel? Vram
        {
            get { return _vram; }
            private set
            {
                // LoadingVisibility depends on Vram, so it is re-notified whenever Vram actually
                // changes.
                if (SetProperty(ref _vram, value))
                    OnPropertyChanged(nameof(LoadingVisibility));
            }
        }

        /// <summary>Visible tant que l'écran VRAM est en cours d'initialisation.</summary>
        public Visibility LoadingVisibility => Vram == null && !_failed ? Visibility.Visible : Visibility.Collapsed;

        public string HeaderImageSource { get; } = "pack://application:,,,/AlmeVan;component/Ressources/Vram.png";
        public string HeaderText { get; } = "Nav_Vram";

        /// <summary>
        /// Skipped in the designer, so no worker thread or subscription starts there. The
        /// continuation runs on the constructing thread's context, and _selected and _disposed, set
        /// by events while the build was running, decide whether the new instance is resumed,
        /// paused or disposed at once.
        /// </summary>
        public VramTabViewModel()
        {
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return;

            Messenger.Instance.TabChanged += OnTabChanged;
            Messenger.Instance.AppClosing += OnAppClosing;

            _ = Task.Run(() => new MainViewModel())
                .ContinueWith(t =>
                {
                    if (t.Status != TaskStatus.RanToCompletion)
                    {
                        // Initialisation impossible : l'onglet reste affiché tel quel
                        _failed = true;
                        OnPropertyChanged(nameof(LoadingVisibility));
                        return;
                    }

                    var vram = t.Result;
                    if (_disposed)
                    {
                        vram.Dispose();
                        return;
                    }

                    if (_selected)
                        vram.Resume();
                    else
                        vram.Pause();
                    Vram = vram;
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void OnTabChanged(object selectedTab)
        {
            // Recorded even before Vram exists so that the constructor's continuation can apply
            // the latest selection.
            _selected = selectedTab is VramTabViewModel;
            if (Vram == null) return;
            if (_selected)
                Vram.Resume();
            else
                Vram.Pause();
        }

        private void OnAppClosing()
        {
            // Setting _disposed first makes a construction still in progress dispose its own
            // result instead of installing it.
            _disposed = true;
            Messenger.Instance.TabChanged -= OnTabChanged;
            Vram?.Dispose();
        }
    }
}
