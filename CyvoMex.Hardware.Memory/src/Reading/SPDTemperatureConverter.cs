/*
 * Turns raw SPD thermal sensor words into degrees Celsius, after the status bits around the
 * temperature field are masked off by the DDR3 or DDR4 helper.
 */
namespace CyvoMex.Hardware.Memory.Reading;

internal static class SPDTemperatureConverter
{
    /// <summary>
    /// Converts a TSE2004 temperature around 0C.
    /// bit 12 is the sign, used values are in 0.0625C steps.
    /// </summary>
    public static double ConvertTemperature(ushort rawTemperature)
    {
        // Bits 13 to 15 are not cleared here, so callers strip them first. Example: 0x1FF0 has bit
        // 12 set, clears to 0x0FF0 = 4080, and 4080 × 0.0625 − 256 = −1.0°C, while 0x0190 = 400
        // gives 25.0°C.
        if ((rawTemperature & 0x1000) != 0)
        {
            rawTemperature &= unchecked((ushort)~0x1000);
            return (rawTemperature * 0.0625) - 256.0;
        }

        return rawTemperature * 0.0625;
    }

    /// <summary>
    /// DDR3 SPD registers overlay status bits over the 13-bit temperature field.
    /// bits 15 to 13 and bit 0 are the bits to strip.
    /// 0x1FFE is the mask to strip.
    /// </summary>
    public static ushort StripDDR3StatusBits(ushort rawTemperature)
    {
        // Example: 0xE191 keeps bits 12 to 1 and becomes 0x0190, which is 25.0°C.
        return (ushort)(rawTemperature & 0x1FFE);
    }

    /// <summary>
    /// DDR4 SPD uses a true 13-bit temperature field.
    /// bits 12 to 0 are the used temperature value.
    /// 0x1FFF is the mask to strip.
    /// </summary>
    public static ushort StripDDR4StatusBits(ushort rawTemperature)
    {
        return (ushort)(rawTemperature & 0x1FFF);
    }
}
