/*
 * The Home tab's performance status: a few Windows settings that change latency and frame pacing,
 * each read from where Windows keeps it, with whether it is on.
 */
using Microsoft.Win32;
using AlmeVan.Data.Localization;

namespace AlmeVan.Data;

public sealed class SystemStatusItem
{
    public string Name { get; init; } = "";
    public bool Enabled { get; init; }
    public string Status => Loc.T(Enabled ? "Status_Enabled" : "Status_Disabled");
}

public static class SystemStatusReader
{
    public static List<SystemStatusItem> GetStatus() =>
    [
        // Game Mode is on unless the user turned it off.
        Item("Game Mode", Registry.CurrentUser, @"Software\Microsoft\GameBar", "AutoGameModeEnabled", 1, v => v != 0),
        Item("Hardware-accelerated GPU scheduling", Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\GraphicsDrivers", "HwSchMode", 1, v => v == 2),
        // OverlayTestMode 5 switches multiplane overlay off.
        Item("Multiplane overlay (MPO)", Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\Dwm", "OverlayTestMode", 0, v => v != 5),
        Item("Fast startup", Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\Session Manager\Power", "HiberbootEnabled", 0, v => v == 1),
    ];

    private static SystemStatusItem Item(string name, RegistryKey root, string path, string value, int absent, Func<int, bool> enabled)
    {
        int read = absent;
        try
        {
            using var key = root.OpenSubKey(path);
            if (key?.GetValue(value) is int number) read = number;
        }
        catch (Exception) { }
        return new SystemStatusItem { Name = name, Enabled = enabled(read) };
    }
}
