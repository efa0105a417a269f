/*
 * Mutable settings holding the two miss thresholds that SensorLifecycleCollection reads once at
 * construction. The defaults are 5 misses before a sensor goes stale and 50 before it is removed.
 * The normalize helpers clamp negative values to zero, which disables the step.
 */
namespace CyvoMex.Hardware.Abstractions.Models;

/// <summary>
/// Controls how long sensors are suppressed from a stable sensor collection after refreshes stop
/// returning them. A value of zero disables suppression.
/// </summary>
public sealed class SensorLifecycleOptions
{
    public const int DefaultMissingSensorValueRemovalThreshold = 50;

    public const int DefaultMissingSensorValueStaleThreshold = 5;

    public int MissingValueRemovalThreshold { get; set; } =
        DefaultMissingSensorValueRemovalThreshold;

    public int MissingValueStaleThreshold { get; set; } =
        DefaultMissingSensorValueStaleThreshold;

    /// <summary>
    /// Copies both thresholds, so editing the copy leaves this instance unchanged.
    /// </summary>
    public SensorLifecycleOptions Clone()
    {
        return new SensorLifecycleOptions
        {
            MissingValueRemovalThreshold = MissingValueRemovalThreshold,
            MissingValueStaleThreshold = MissingValueStaleThreshold
        };
    }

    public static int NormalizeMissingValueRemovalThreshold(int value)
    {
        return NormalizeThreshold(value);
    }

    public static int NormalizeMissingValueStaleThreshold(int value)
    {
        return NormalizeThreshold(value);
    }

    private static int NormalizeThreshold(int value)
    {
        // Example: -3 becomes 0, while 0 and positive values pass through unchanged.
        return value < 0 ? 0 : value;
    }
}
