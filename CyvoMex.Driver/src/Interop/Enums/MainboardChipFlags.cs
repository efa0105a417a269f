/*
 * Capability and runtime-state bits reported in MainboardChipInfo.Flags; they combine, so 0x13
 * means config port, runtime I/O and runtime initialized.
 */
using System;

namespace CyvoMex.Driver.Interop.Enums
{
    [Flags]
    public enum MainboardChipFlags : uint
    {
        None = 0,
        HasConfigPort = 1 << 0,
        HasRuntimeIo = 1 << 1,
        HasBankedRuntimeIo = 1 << 2,
        RuntimeBaseInvalid = 1 << 3,
        RuntimeInitialized = 1 << 4,
        RuntimeUsesEsioPageMutex = 1 << 5,
        RuntimeUsesDirectIo = 1 << 6,
    }
}
