/*
 * Keeps the latest published snapshot in one static field. Volatile reads and writes make other
 * threads see the most recent Publish or Reset.
 */
using System.Threading;
using CyvoMex.Driver.Models;

namespace CyvoMex.Driver.Diagnostics.Windows;

/// <summary>
/// Stores the most recent native driver-open diagnostic snapshot.
/// </summary>
internal static class WindowsDriverDiagnosticStore
{
    private static DriverOpenDiagnostic? s_last;

    internal static DriverOpenDiagnostic? Last
        => Volatile.Read(ref s_last);

    internal static void Reset()
    {
        Volatile.Write(ref s_last, null);
    }

    internal static void Publish(
        DriverOpenDiagnostic diagnostic)
    {
        Volatile.Write(ref s_last, diagnostic);
    }
}
