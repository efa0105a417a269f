namespace AlmeVan.Data.Interfaces;

// The view models of the windows that WindowService opens, each handed to its view by the DI container.
public interface IAppX_WindowViewModel;
public interface IFirstLaunchViewModel;
public interface ILogViewerViewModel;
public interface IOEMWindowViewModel;
public interface ITimerResolutionViewModel;
public interface IUpdateWindowViewModel;
public interface IWuHideWindowViewModel;
