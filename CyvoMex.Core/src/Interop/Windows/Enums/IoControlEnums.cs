namespace CyvoMex.Core.Interop.Windows.Enums;

/// <summary>
/// Transfer method bits of a device control code.
/// </summary>
public enum IoControlMethod : uint
{
    Buffered = 0,
    InDirect = 1,
    OutDirect = 2,
    Neither = 3
}

/// <summary>
/// Access bits of a device control code.
/// </summary>
public enum IoControlAccess : uint
{
    Any = 0,
    Read = 1,
    Write = 2,
    ReadWrite = 3
}
