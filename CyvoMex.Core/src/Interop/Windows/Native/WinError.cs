namespace CyvoMex.Core.Interop.Windows.Native;

/// <summary>
/// Win32 error codes the driver layer compares against.
/// </summary>
public static class WinError
{
    public const int SUCCESS = 0;
    public const int MORE_DATA = 234;
    public const int TIMEOUT = 1460;
}

public static class Constants
{
    public const int ERROR_SERVICE_ALREADY_RUNNING = 1056;
}
