/*
 * Decodes the Comet Lake memory clock status register (MCHBAR 0x5918): bits 0-6 hold the memory
 * clock ratio and bit 7 picks the reference clock, 100 MHz when set and 133.33 MHz when clear.
 * The raw values 0 and 0x7F mean no ratio was set.
 */
namespace CyvoMex.Hardware.Abstractions.Decoding;

public static class IntelCometLakeClockStatus
{
    private const uint RatioMask = 0x7Fu;
    private const uint ReferenceSelectBit = 0x80u;
    private const double StandardReferenceClockHz = 100_000_000.0;
    private const double AlternateReferenceClockHz = 400_000_000.0 / 3.0;

    /// <summary>
    /// Example: 0x0A gives ratio 10 at 133.33 MHz (1333 MHz memory clock), 0x90 ratio 16 at 100
    /// MHz.
    /// </summary>
    public static bool TryDecodeMemoryClockRatio(uint value, out double ratio, out double referenceClockHz)
    {
        uint rawRatio = value & RatioMask;
        if (rawRatio == 0 || rawRatio == RatioMask)
        {
            ratio = 0;
            referenceClockHz = 0;
            return false;
        }

        ratio = rawRatio;
        referenceClockHz = (value & ReferenceSelectBit) != 0 ? StandardReferenceClockHz : AlternateReferenceClockHz;
        return true;
    }
}
