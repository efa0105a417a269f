/*
 * Names the counter or calibration method behind a CPU clock measurement, held as a 16-bit value.
 */
namespace CyvoMex.Driver.Interop.Enums
{
    public enum CPUClockMeasurementKind : ushort
    {
        TimestampCounter = 0,
        AperfMperf = 1,
        IntelFixedCounter = 2,
        AmdPerformanceCounter = 3,
        IntelLastLevelCacheMisses = 4,
        AmdLegacyBusCalibration = 5,
        AmdFamily10EffectiveClock = 6,
    }
}
