/*
 * Opens the shared Computer once and closes it once. EnsureOpen checks the flag, then checks it
 * again under the lock before calling Open. CloseIfOpen clears the flag under the lock but calls
 * Close outside it, so only one caller closes.
 */
using LibreHardwareMonitor.Hardware;

namespace AlmeVan.Data;

/// <summary>
/// Открытие и закрытие общего Computer из LibreHardwareMonitor под одним замком,
/// чтобы Open и Close выполнялись ровно один раз.
/// </summary>
internal static class ComputerGate
{
    private static readonly object Lock = new();
    private static bool _opened;

    public static void EnsureOpen(Computer computer)
    {
        if (_opened)
            return;
        lock (Lock)
        {
            if (_opened)
                return;
            computer.Open();
            _opened = true;
        }
    }

    /// <summary>Закрывает Computer ровно один раз — без повторного Close.</summary>
    public static void CloseIfOpen(Computer computer)
    {
        lock (Lock)
        {
            if (!_opened)
                return;
            _opened = false;
        }
        try { computer.Close(); } catch { }
    }
}
