/*
 * Register access options that combine; 5 asks for bank selection together with an index byte.
 */
using System;

namespace CyvoMex.Driver.Interop.Enums
{
    [Flags]
    public enum MainboardChipRegisterAccessFlags : ushort
    {
        None = 0,
        UseBank = 1 << 0,
        UseEsioPageMutex = 1 << 1,
        UseIndexByte = 1 << 2,
    }
}
