/*
 * Fixed sizes for ChromeOS embedded-controller temperature reads: sensor count, memory-map span
 * and per-sensor name buffer length.
 */
namespace CyvoMex.Driver.Interop
{
    public static class ChromeOsEcConstants
    {
        public const int TemperatureSensorCount = 24;
        public const int SensorMemoryMapLength = 32;
        public const int TemperatureSensorNameLength = 32;
    }
}
