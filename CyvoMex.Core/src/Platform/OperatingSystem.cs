namespace CyvoMex.Core.Platform;

/// <summary>
/// The platform checks the CyvoMex parts branch on.
/// </summary>
public static class OperatingSystem
{
    public static bool IsWindows() => System.OperatingSystem.IsWindows();

    public static bool IsLinux() => System.OperatingSystem.IsLinux();
}
