namespace CyvoMex.Core.Extensions;

public static class TimeSpanExtensions
{
    /// <summary>
    /// Whole milliseconds of the duration, fractions cut off.
    /// </summary>
    public static long ToDurationMilliseconds(this TimeSpan duration)
        => duration.Ticks / TimeSpan.TicksPerMillisecond;
}
