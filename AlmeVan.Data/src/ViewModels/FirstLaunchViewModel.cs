/*
 * View model for the first-launch warning window. One command closes the window and can clear the
 * first-launch option; the other closes the window and shuts the application down.
 */
using System.Windows.Input;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Localization;

namespace AlmeVan.Data.ViewModels;

public class FirstLaunchViewModel : IFirstLaunchViewModel
{
    private readonly IWindowService _windowService;
    private readonly IApplicationService _applicationService;
    /// <summary>
    /// Set by whichever close command runs first, so a second click or a repeated event does
    /// nothing.
    /// </summary>
    private bool _isClosing;

    public bool Check { get; set; }
    public string TbMessage { get; set; } = Loc.T("FL_WarningBody");

    public FirstLaunchViewModel(IWindowService windowService, IApplicationService applicationService)
    {
        _applicationService = applicationService;
        _windowService = windowService;
        CloseWindowCommand = new RelayCommand(OnCloseWindow);
        CloseExitWindowCommand = new RelayCommand(OnCloseExitWindowAsync);
        _applicationService = applicationService;
    }

    public FirstLaunchViewModel() { }

    public ICommand CloseWindowCommand { get; }
    public ICommand CloseExitWindowCommand { get; }

    private void OnCloseWindow()
    {
        if (_isClosing) return;
        _isClosing = true;
        // FirstLaunch is set to false in the shared options only when Check is ticked; otherwise
        // the options are left unchanged.
        if (Check == true) { App.AppData.Options!.FirstLaunch = false; }
        _windowService.CloseWindow(this);
    }

    private async Task OnCloseExitWindowAsync(object parameter)
    {
        if (_isClosing) return;
        _isClosing = true;
        // With "X" the window is not closed through the service before shutdown; any other string,
        // and null, close it first.
        if ((string)parameter != "X") _windowService.CloseWindow(this);
        await _applicationService.ShutDownAsync();
    }
}
