namespace CyvoMex.Core.Converters.Enums;

/// <summary>
/// Units of a data size: KB as the kernel reports it (1024 bytes) and MebiByte.
/// </summary>
public enum DataUnit
{
    KB,
    MebiByte
}
