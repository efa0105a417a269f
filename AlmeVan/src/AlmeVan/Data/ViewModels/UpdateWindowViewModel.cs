/*
 * Drives the update prompt window. SetMessage picks localized text for either a main application
 * update or a library update, and when given a change log address it starts loading release notes
 * into ChangeLogText in the background. The Yes command branches on the button label that
 * SetMessage chose. For a main update it opens a web page through the shell and closes the window.
 * Otherwise it flags AppUpdate, closes the window and asks the application service to shut down.
 * No simply closes the window, so SetMessage should run before the window is answered.
 */
using System.Windows;
using System.Windows.Input;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Localization;

namespace AlmeVan.Data.ViewModels;

/// <summary>
/// Logic for updating the app
/// </summary>
public class UpdateWindowViewModel : ViewModelBase, IUpdateWindowViewModel
{
    private readonly IWindowService _windowService;
    private readonly IApplicationService _applicationService;

    /// <inheritdoc />
    public ICommand DragMoveCommand { get; }

    /// <inheritdoc />
    public ICommand RestartCommand { get; }

    /// <inheritdoc />
    public ICommand YesCommand { get; }

    /// <inheritdoc />
    public ICommand NoCommand { get; }
    
    /// <summary>
    /// These texts are read once per instance, and OnYesCommand tells the two modes apart by
    /// comparing BtnOk against these same strings.
    /// </summary>
    private readonly string _mainUpdate = Loc.T("Upd_MainUpdate");
    private readonly string _dllUpdate = Loc.T("Upd_DllUpdate");
    private readonly string _dllUpdateBtn = Loc.T("Upd_Restart");
    private readonly string _mainUpdateBtn = Loc.T("Common_Yes");

    private string _message;
    private string _btnOk;

    /// <inheritdoc />
    public string Message
    {
        get => _message;
        set { _message = value; OnPropertyChanged(nameof(Message)); }
    }

    /// <inheritdoc />
    public string BtnOk
    {
        get => _btnOk;
        set { _btnOk = value; OnPropertyChanged(nameof(BtnOk)); }
    }

    private string _changeLog = "";
    /// <inheritdoc />
    public string ChangeLog
    {
        get { return _changeLog; }
        set { _changeLog = value; OnPropertyChanged(nameof(ChangeLog)); }
    }

    private string _changeLogText = "";
    /// <inheritdoc />
    public string ChangeLogText
    {
        get { return _changeLogText; }
        set { _changeLogText = value; OnPropertyChanged(nameof(ChangeLogText)); }
    }

    private Visibility _changeLogVisibility = Visibility.Hidden;
    /// <inheritdoc />
    public Visibility ChangeLogVisibility
    {
        get { return _changeLogVisibility; }
        set { _changeLogVisibility = value; OnPropertyChanged(nameof(ChangeLogVisibility)); }
    }

    /// <inheritdoc />
    public UpdateWindowViewModel(IWindowService windowService, IApplicationService applicationService)
    {
        _applicationService = applicationService;
        _windowService = windowService;

        YesCommand = new RelayCommand(OnYesCommand);
        NoCommand = new RelayCommand(OnNoCommand);
    }

    /// <inheritdoc />
    public void SetMessage(bool mainUpdate, string changeUrl = "")
    {
        if (mainUpdate)
        {
            Message = _mainUpdate;
            BtnOk = _mainUpdateBtn;
        }
        else
        {
            Message = _dllUpdate;
            BtnOk = _dllUpdateBtn;
            // Only the library update path sets this shared option, and nothing shown here sets it
            // back to false.
            App.AppData.Options.ManualUpdate = true;
        }

        // A null or empty address skips the change log, so ChangeLogVisibility stays Hidden and
        // ChangeLogText stays empty.
        if (!string.IsNullOrEmpty(changeUrl))
        {
            ChangeLog = changeUrl;
            ChangeLogVisibility = Visibility.Visible;
            ChangeLogText = Loc.T("Upd_ChangeLogLoading");
            // The task is not awaited, so SetMessage returns while the loading text shows; when
            // the fetch finishes it overwrites ChangeLogText.
            LoadChangeLogAsync(changeUrl);
        }
    }

    private async Task LoadChangeLogAsync(string url)
    {
        string text = await ReleaseNotes.FetchAsync(url);
        // A null, empty or whitespace-only result is replaced by the localized unavailable
        // message.
        ChangeLogText = string.IsNullOrWhiteSpace(text) ? Loc.T("Upd_ChangeLogUnavailable") : text;
    }

    private void OnYesCommand()
    {
        // If SetMessage was never called, BtnOk is null, the comparison fails and Yes takes the
        // restart path below.
        if (BtnOk == _mainUpdateBtn)
        {
            // UseShellExecute must be true for the shell to open a web address with its default
            // handler instead of treating it as an executable file.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
            {
                FileName = "https://www.vendor-site.example/",
                UseShellExecute = true
            });
            _windowService.CloseWindow(this);
            return;
        }

        // The flag is set before the window closes and shutdown starts.
        App.AppData.AppUpdate = true;
        _windowService.CloseWindow(this);
        _applicationService.ShutDownAsync();
    }

    private void OnNoCommand()
    {
        _windowService.CloseWindow(this);
    }
}
