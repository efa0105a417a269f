/*
 * Lets view models signal each other without holding references to one another. One lazily created
 * instance is shared through Instance, and each event has a method that raises it. The raise is
 * skipped when nobody has subscribed. Handlers run synchronously on the caller's thread, and the
 * instance keeps every subscriber reachable until it unsubscribes.
 */
using System;

namespace AlmeVan.Data;

/// <summary>
///     The messenger that is responsible for the communication between the different ViewModels contained within a
///     MainWindow.
///     This class calls events that notify content in the MainWindow to change its current tab.
/// </summary>
public class Messenger
{
    private static Messenger _instance;
    /// <summary>
    /// Created on first access; every caller then gets the same instance, so a subscription made
    /// anywhere is seen by every sender.
    /// </summary>
    public static Messenger Instance => _instance ??= new Messenger();

    public event Action<object> TabChanged;
    public event Action<bool> EnableMain;
    public event Action<int> ClosedPop;
    public event Action<bool> LoadingAnimation;
    public event Action AppClosing;
    public event Action FileBinding;
    public event Action MonitorLoaded;
    public event Action<double> CPUview_SizeChanged;
    public event Action<double, double> Grid_SizeChanged;
    public event Action SelectOverlayTab;

    public void OnClosedPop(int pop)
    {
        // The ?. check makes a raise with no subscribers a no-op; the same holds for every method
        // below.
        ClosedPop?.Invoke(pop);
    }

    public void SendTabChanged(object tab)
    {
        TabChanged?.Invoke(tab);
    }

    /// <summary>Asks the performance overlay to select its Settings tab (used by the tray menu).</summary>
    public void RequestSelectOverlayTab()
    {
        SelectOverlayTab?.Invoke();
    }

    public void SendLoadingAnimation(bool value)
    {
        LoadingAnimation?.Invoke(value);
    }

    public void EnableMainTabs(bool value)
    {
        EnableMain?.Invoke(value);
    }

    public void AppIsClosing()
    {
        AppClosing?.Invoke();
    }

    public void SetFileBinding()
    {
        FileBinding?.Invoke();
    }

    public void MonotorIsLoaded()
    {
        MonitorLoaded?.Invoke();
    }

    public void CPUview_HasSizeChanged(double value)
    {
        CPUview_SizeChanged?.Invoke(value);
    }

    public void Grid_SizeHasChanged(double value, double value2)
    {
        // Both values reach each handler in the order given here.
        Grid_SizeChanged?.Invoke(value, value2);
    }
}
