namespace CyvoMex.Core.Converters.Enums;

/// <summary>
/// Data size units: KB as the kernel reports it (1024 bytes), MebiByte, GibiByte.
/// </summary>
public enum DataUnit
{
    Byte,
    KB,
    MebiByte,
    GibiByte
}
