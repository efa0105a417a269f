/*
 * Builds the label that names a module in timing entries, such as "Controller 0 Slot 3". It uses
 * the same format that MemoryReader builds inline, with invariant culture so the text doesn't vary
 * by locale.
 */
using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Reading;

internal static class MemoryModuleMeasurementUtilities
{
    public static string CreatePrefix(MemoryModuleLocation? location)
    {
        // A null location still gets a label instead of throwing.
        if (location == null)
        {
            return "Unknown Module";
        }

        return "Controller " + location.SMBusControllerIndex.ToString(System.Globalization.CultureInfo.InvariantCulture) +
               " Slot " + location.SlotIndex.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
