/*
 * Flags for configuration reads; only UseLogicalDevice is defined, so other bits have no meaning
 * here.
 */
using System;

namespace CyvoMex.Driver.Interop.Enums
{
    [Flags]
    public enum MainboardChipConfigurationReadFlags : ushort
    {
        None = 0,
        UseLogicalDevice = 1 << 0,
    }
}
