/*
 * Tells whether an access error is of kind DeviceMissing, which callers use to stop retrying
 * early.
 */
using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Reading;

internal static class SMBusErrorCodeUtilities
{
    public static bool IsDeviceMissing(this MemoryAccessError error)
    {
        return error.Kind == Memory.Enums.MemoryAccessErrorKind.DeviceMissing;
    }
}
