/*
 * Holds one immutable reading of memory-related clocks, ratios and gear mode. Every numeric value
 * is nullable, so a value that was not read stays null instead of becoming zero. HasAnyData is
 * true when at least one of these values is present; Source and TimestampUtc are not counted. For
 * example, a snapshot with only GearMode set to 2 reports HasAnyData as true. A clock stored as
 * 0.0 also counts, because only HasValue is tested.
 */
namespace CyvoMex.Hardware.Memory.Models;

/// <summary>
/// Describes SMU-related clocks currently applied to the memory subsystem.
/// </summary>
public sealed class MemoryControllerSnapshot
{
    /// <summary>
    /// Initializes a new memory-controller snapshot.
    /// </summary>
    /// <param name="memoryClockHz">The DRAM clock in Hertz.</param>
    /// <param name="memoryEffectiveClockHz">The effective DRAM clock in Hertz.</param>
    /// <param name="memoryClockRatio">The DRAM/reference clock ratio.</param>
    /// <param name="memoryReferenceClockHz">The DRAM reference clock in Hertz.</param>
    /// <param name="memoryControllerClockHz">The UMC clock in Hertz.</param>
    /// <param name="memoryControllerClockRatio">The UMC clock ratio.</param>
    /// <param name="memoryControllerReferenceClockHz">The UMC reference clock in Hertz.</param>
    /// <param name="infinityFabricClockHz">The Infinity Fabric clock in Hertz.</param>
    /// <param name="uncoreClockHz">The UCLK/FCLK clock in Hertz.</param>
    /// <param name="gearMode">The memory gear mode.</param>
    /// <param name="source">The diagnostic source.</param>
    /// <param name="timestampUtc">The measurement timestamp in UTC.</param>
    public MemoryControllerSnapshot(
        double? memoryClockHz,
        double? memoryEffectiveClockHz,
        double? memoryClockRatio,
        double? memoryReferenceClockHz,
        double? memoryControllerClockHz,
        double? memoryControllerClockRatio,
        double? memoryControllerReferenceClockHz,
        double? infinityFabricClockHz,
        double? uncoreClockHz,
        int? gearMode,
        string source,
        DateTime timestampUtc)
    {
        // Values are kept exactly as passed: there is no unit conversion, range check or
        // cross-check that a clock equals its ratio times its reference clock.
        MemoryClockHz = memoryClockHz;
        MemoryEffectiveClockHz = memoryEffectiveClockHz;
        MemoryClockRatio = memoryClockRatio;
        MemoryReferenceClockHz = memoryReferenceClockHz;
        MemoryControllerClockHz = memoryControllerClockHz;
        MemoryControllerClockRatio = memoryControllerClockRatio;
        MemoryControllerReferenceClockHz = memoryControllerReferenceClockHz;
        InfinityFabricClockHz = infinityFabricClockHz;
        UncoreClockHz = uncoreClockHz;
        GearMode = gearMode;
        // A null source becomes an empty string, so Source is never null.
        Source = source ?? string.Empty;
        // Stored without checking DateTime.Kind, so a local time is kept as it is.
        TimestampUtc = timestampUtc;
    }

    /// <summary>
    /// Gets the DRAM clock in Hertz.
    /// </summary>
    public double? MemoryClockHz { get; }

    /// <summary>
    /// Gets the effective DRAM clock in Hertz.
    /// </summary>
    public double? MemoryEffectiveClockHz { get; }

    /// <summary>
    /// Gets the DRAM/reference clock ratio.
    /// </summary>
    public double? MemoryClockRatio { get; }

    /// <summary>
    /// Gets the DRAM reference clock in Hertz.
    /// </summary>
    public double? MemoryReferenceClockHz { get; }

    /// <summary>
    /// Gets the UMC clock in Hertz.
    /// </summary>
    public double? MemoryControllerClockHz { get; }

    /// <summary>
    /// Gets the UMC/reference clock ratio.
    /// </summary>
    public double? MemoryControllerClockRatio { get; }

    /// <summary>
    /// Gets the UMC reference clock in Hertz.
    /// </summary>
    public double? MemoryControllerReferenceClockHz { get; }

    /// <summary>
    /// Gets the Infinity Fabric clock in Hertz.
    /// </summary>
    public double? InfinityFabricClockHz { get; }

    /// <summary>
    /// Gets the UCLK/FCLK clock in Hertz.
    /// </summary>
    public double? UncoreClockHz { get; }

    /// <summary>
    /// Gets the memory gear mode.
    /// </summary>
    public int? GearMode { get; }

    /// <summary>
    /// Gets the diagnostic source.
    /// </summary>
    public string Source { get; }

    /// <summary>
    /// Gets the measurement timestamp in UTC.
    /// </summary>
    public DateTime TimestampUtc { get; }

    /// <summary>
    /// Gets a value indicating whether this snapshot contains any values.
    /// </summary>
    public bool HasAnyData =>
        MemoryClockHz.HasValue ||
        MemoryEffectiveClockHz.HasValue ||
        MemoryClockRatio.HasValue ||
        MemoryReferenceClockHz.HasValue ||
        MemoryControllerClockHz.HasValue ||
        MemoryControllerClockRatio.HasValue ||
        MemoryControllerReferenceClockHz.HasValue ||
        InfinityFabricClockHz.HasValue ||
        UncoreClockHz.HasValue ||
        GearMode.HasValue;
}
