/*
 * Optional provider settings; LogFilePath sets the assembly log file when the provider is
 * constructed.
 */
namespace CyvoMex.Hardware.Chipset.Provider;

public sealed class ChipsetHardwareProviderOptions
{
    public string? LogFilePath { get; set; }
}
