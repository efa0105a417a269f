/*
 * Wraps a VRAM monitor that is built on a thread-pool task and handed back on the constructor's
 * synchronization context. Tab-change messages pause or resume the monitor, and app closing
 * disposes it. The _selected and _disposed flags cover the time while the monitor is still being
 * built: a monitor that arrives late either gets the current tab state or is disposed at once.
 * LoadingVisibility shows a loading indicator until the monitor arrives or its construction fails.
 */
using System.ComponentModel;
using System.Windows;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Vram.ViewModels;

namespace AlmeVan.Data.ViewModels;

/// <summary>
/// Backs the VRAM tab. Wraps the VRAM monitor, which is constructed
/// on a background task.
/// </summary>
public class VramTabViewModel : ViewModelBase, IVramTabViewModel
{
    private MainViewModel? _vram;
    private bool _failed;
    private bool _selected;
    private bool _disposed;

    /// <inheritdoc />
    public MainViewModel? Vram
    {
        get => _vram;
        private set
        {
            // LoadingVisibility is derived from Vram, so its change is raised only when Vram
            // actually changes.
            if (SetProperty(ref _vram, value) == false) return;
            OnPropertyChanged(nameof(LoadingVisibility));
        }
    }

    /// <inheritdoc />
    public Visibility LoadingVisibility
    {
        // The indicator is visible only while the monitor is neither loaded nor failed.
        get => Vram != null || _failed ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <inheritdoc />
    public string HeaderImageSource { get; } = "pack://application:,,,/AlmeVan.Data;component/Ressources/Vram.png";

    /// <inheritdoc />
    public string HeaderText { get; } = "Nav_Vram";

    /// <inheritdoc />
    public VramTabViewModel()
    {
        // In the designer, nothing is subscribed and no monitor is built.
        if (LicenseManager.UsageMode == LicenseUsageMode.Designtime) return;

        Messenger.Instance.TabChanged += OnTabChanged;
        Messenger.Instance.AppClosing += OnAppClosing;

        // The continuation runs on the constructor's context, which must exist, because
        // FromCurrentSynchronizationContext throws when there is none.
        Task.Run(() => new MainViewModel())
            .ContinueWith(task =>
            {
                // A faulted or canceled build leaves Vram null and hides the indicator through
                // _failed.
                if (task.Status != TaskStatus.RanToCompletion)
                {
                    _failed = true;
                    OnPropertyChanged(nameof(LoadingVisibility));
                    return;
                }
                MainViewModel vram = task.Result;
                if (_disposed)
                {
                    vram.Dispose();
                    return;
                }
                // This applies a tab selection that arrived before the monitor existed.
                if (_selected) vram.Resume(); else vram.Pause();
                Vram = vram;
            }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    private void OnTabChanged(object? selectedTab)
    {
        _selected = selectedTab is VramTabViewModel;
        if (Vram == null) return;
        if (_selected) Vram.Resume(); else Vram.Pause();
    }

    private void OnAppClosing()
    {
        _disposed = true;
        Messenger.Instance.TabChanged -= OnTabChanged;
        Vram?.Dispose();
    }
}
