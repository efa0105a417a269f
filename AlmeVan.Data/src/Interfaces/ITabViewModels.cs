namespace AlmeVan.Data.Interfaces;

// The main window and its tabs, as the DI container hands them to MainWindowViewModel.
public interface IMainWindowViewModel;
public interface IHomeTabViewModel;
public interface IRegistryTabViewModel;
public interface IFileTabViewModel;
public interface IRepairTabViewModel;
public interface IToolsTabViewModel;
public interface IOptimizerTabViewModel;
public interface IVramTabViewModel;
public interface IOverlayTabViewModel;
public interface IAboutTabViewModel;

/// <summary>Stops its sampling when the program closes.</summary>
public interface IMonitoringTabViewModel
{
    Task OnAppClosingAsync();
}

/// <summary>Stops its trace session when the program closes.</summary>
public interface IDpcMonitoringTabViewModel
{
    Task OnAppClosingAsync();
}
