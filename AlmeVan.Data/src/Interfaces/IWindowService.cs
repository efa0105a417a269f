namespace AlmeVan.Data.Interfaces;

/// <summary>Opens and closes the program's windows; view models reach their windows through it.</summary>
public interface IWindowService
{
    void ShowLogWindow();
    void ShowFirstLaunchWindow();
    void ShowUpdateWindow(AppUpdater.UpdateInfo update);
    void ShowInfoWindow(string message, string changeUrl = "");
    void ShowAppxWindow();
    void ShowProcessWindow();
    void ShowMainWindow();
    void ShowOEMWindow();
    void ShowWuHideWindow();
    void CloseWindow(object windowViewModel);
    void LogScroll(object windowViewModel);
}
