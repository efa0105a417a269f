/*
 * Drives the update prompt. SetUpdate must be called with the release that was found before the
 * window is used; it fills the message and the install button text and starts an optional
 * background load of the changelog. Yes downloads and installs the update with live progress; when
 * the installer starts, it closes the window and shuts the application down. On any other outcome
 * the prompt turns into an offer to open the website. No cancels a running download and closes the
 * window, and _offerWebsite and _download carry the state between the two commands.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows;
using AlmeVan.Data.Interfaces;

namespace AlmeVan.Data.ViewModels
{
    public class UpdateWindowViewModel : ViewModelBase, IUpdateWindowViewModel
    {
        private readonly IWindowService _windowService;
        private readonly IApplicationService _applicationService;

        private AppUpdater.UpdateInfo? _update;
        /// <summary>
        /// Non-null only while a download is being awaited, which lets NoCommand cancel it.
        /// </summary>
        private CancellationTokenSource? _download;
        /// <summary>
        /// Once set after a failed install, Yes takes the website path instead of downloading
        /// again.
        /// </summary>
        private bool _offerWebsite;

        /// <summary>
        /// null! marks these as non-nullable although they stay null until SetUpdate assigns them.
        /// </summary>
        private string _message = null!;
        private string _btnOk = null!;

        private string _changeLog = string.Empty;
        private string _changeLogText = string.Empty;
        private Visibility _changeLogVisibility = Visibility.Collapsed;

        private double _progress;
        private Visibility _progressVisibility = Visibility.Collapsed;
        private string _progressText = string.Empty;

        private bool _canInstall = true;

        public UpdateWindowViewModel(IWindowService windowService, IApplicationService applicationService)
        {
            _applicationService = applicationService;
            _windowService = windowService;
            YesCommand = new RelayCommand(OnYesAsync);
            NoCommand = new RelayCommand(OnNoCommand);
        }

        public ICommand YesCommand { get; }
        public ICommand NoCommand { get; }

        public string Message
        {
            get { return _message; }
            set
            {
                SetProperty(ref _message, value, nameof(Message));
            }
        }

        public string BtnOk
        {
            get { return _btnOk; }
            set
            {
                SetProperty(ref _btnOk, value, nameof(BtnOk));
            }
        }

        public string ChangeLog
        {
            get { return _changeLog; }
            set
            {
                SetProperty(ref _changeLog, value, nameof(ChangeLog));
            }
        }

        public string ChangeLogText
        {
            get { return _changeLogText; }
            set
            {
                SetProperty(ref _changeLogText, value, nameof(ChangeLogText));
            }
        }

        public Visibility ChangeLogVisibility
        {
            get { return _changeLogVisibility; }
            set
            {
                SetProperty(ref _changeLogVisibility, value, nameof(ChangeLogVisibility));
            }
        }

        public Visibility ProgressVisibility
        {
            get { return _progressVisibility; }
            set
            {
                SetProperty(ref _progressVisibility, value, nameof(ProgressVisibility));
            }
        }

        public double Progress
        {
            get { return _progress; }
            set
            {
                SetProperty(ref _progress, value, nameof(Progress));
            }
        }

        public string ProgressText
        {
            get { return _progressText; }
            set
            {
                SetProperty(ref _progressText, value, nameof(ProgressText));
            }
        }

        public bool CanInstall
        {
            get { return _canInstall; }
            set
            {
                SetProperty(ref _canInstall, value, nameof(CanInstall));
            }
        }

        public void SetUpdate(AppUpdater.UpdateInfo update)
        {
            _update = update;
            Message = Localization.Loc.T("Upd_Available", update.LatestVersion);
            BtnOk = Localization.Loc.T("Upd_Install");
            // Without a release-notes URL the changelog area stays collapsed. Otherwise a loading
            // text is shown and the fetch is started without being awaited, so SetUpdate returns
            // at once and the text is replaced when the fetch finishes.
            if (!string.IsNullOrEmpty(update.ReleaseNotesUrl))
            {
                ChangeLog = update.ReleaseNotesUrl;
                ChangeLogVisibility = Visibility.Visible;
                ChangeLogText = Localization.Loc.T("Upd_ChangeLogLoading");
                _ = LoadChangeLogAsync(update.ReleaseNotesUrl);
            }
        }

        private async Task LoadChangeLogAsync(string url)
        {
            string? notes = await ReleaseNotes.FetchAsync(url);
            // A null, empty or whitespace-only result shows the unavailable message instead.
            ChangeLogText = string.IsNullOrWhiteSpace(notes) ? Localization.Loc.T("Upd_ChangeLogUnavailable") : notes!;
        }

        private async Task OnYesAsync()
        {
            // After a failure, or if SetUpdate was never called, Yes opens the website through the
            // shell and closes the window instead of downloading.
            if (_offerWebsite || _update == null)
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = "https://www.vendor.example/",
                    UseShellExecute = true
                });
                _windowService.CloseWindow(this);
                return;
            }

            // CanInstall stays false for the whole download, and the progress text starts at 0.
            CanInstall = false;
            ProgressVisibility = Visibility.Visible;
            Progress = 0;
            ProgressText = Localization.Loc.T("Upd_Downloading", 0);

            _download = new CancellationTokenSource();
            // Progress<T> captures the UI synchronization context when it is created here, so
            // reports raised on other threads update these bound properties on the UI thread. The
            // label truncates the value: p = 42.7 shows 42.
            var progress = new Progress<double>(p =>
            {
                Progress = p;
                ProgressText = Localization.Loc.T("Upd_Downloading", (int)p);
            });

            var result = await AppUpdater.DownloadAndInstallAsync(_update, progress, _download.Token);
            // Disposed and cleared as soon as the call returns, so a later No has nothing to
            // cancel.
            _download.Dispose();
            _download = null;

            switch (result)
            {
                case AppUpdater.InstallResult.Started:
                    ProgressText = Localization.Loc.T("Upd_Installing");
                    _windowService.CloseWindow(this);
                    await _applicationService.ShutDownAsync();
                    return;
                // A cancelled download returns without resetting the view; NoCommand, which
                // triggers the cancellation, also closes the window.
                case AppUpdater.InstallResult.Cancelled:
                    return;
            }

            // Every remaining result is a failure. The message is picked for VerifyFailed, for
            // NotVerifiable or, for anything else, as the download failure, and the button comes
            // back as an open-website action.
            ProgressVisibility = Visibility.Collapsed;
            Message = Localization.Loc.T(result == AppUpdater.InstallResult.VerifyFailed ? "Upd_VerifyFailed"
                : result == AppUpdater.InstallResult.NotVerifiable ? "Upd_NotVerifiable"
                : "Upd_DownloadFailed");
            BtnOk = Localization.Loc.T("Upd_OpenWebsite");
            _offerWebsite = true;
            CanInstall = true;
        }

        private void OnNoCommand()
        {
            _download?.Cancel();
            _windowService.CloseWindow(this);
        }
    }
}
