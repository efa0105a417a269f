/*
 * Checks how SensorLifecycleCollection keeps sensors across refreshes. Synchronize matches
 * incoming sensors by ID regardless of case and keeps the first object it listed. A missing value
 * counts as a miss, and MarkAllMissing adds a miss to every sensor. The configured thresholds
 * decide when a sensor turns stale and when it is dropped.
 */
using CyvoMex.Hardware.Abstractions.Interfaces;
using CyvoMex.Hardware.Abstractions.Models;

namespace CyvoMex.Tests.Abstractions;

public class SensorLifecycleCollectionTests
{
    [Fact]
    public void Synchronize_MarksStaleThenRemovesAfterConfiguredMisses()
    {
        var collection = new SensorLifecycleCollection(new SensorLifecycleOptions { MissingValueStaleThreshold = 2, MissingValueRemovalThreshold = 3 });
        collection.Synchronize([new TestSensor("T", 40)]);
        ISensor sensor = Assert.Single(collection.Sensors);

        // A null value is the first miss, one of the two needed for stale. The current value
        // clears, but the last valid 40 is kept.
        collection.Synchronize([new TestSensor("t", null)]);
        var state = (ISensorLifecycleState)sensor;
        Assert.False(state.IsStale);
        Assert.Null(sensor.Value);
        Assert.Equal(40, state.LastValidValue);

        // The second miss reaches the stale threshold of 2, and the same object stays listed.
        collection.MarkAllMissing();
        Assert.Same(sensor, Assert.Single(collection.Sensors));
        Assert.True(state.IsStale);

        // The third miss reaches the removal threshold of 3.
        collection.MarkAllMissing();
        Assert.Empty(collection.Sensors);
    }

    [Fact]
    public void Synchronize_KeepsSensorHiddenUntilItHasAValidValue_AndValueResetsMisses()
    {
        var collection = new SensorLifecycleCollection(new SensorLifecycleOptions { MissingValueStaleThreshold = 1, MissingValueRemovalThreshold = 2 });
        // NaN is not a valid value, so A is never listed.
        collection.Synchronize([new TestSensor("A", double.NaN), new TestSensor("B", 1)]);
        Assert.Equal(["B"], collection.Sensors.Select(sensor => sensor.ID));

        collection.MarkAllMissing();
        // A valid value resets B's misses to zero. Without that, the next MarkAllMissing would be
        // its second miss and would remove it.
        collection.Synchronize([new TestSensor("B", 2)]);
        collection.MarkAllMissing();

        ISensor b = Assert.Single(collection.Sensors);
        Assert.True(((ISensorLifecycleState)b).IsStale);
    }

    [Fact]
    public void Synchronize_SkippedSensorGainsNoMiss()
    {
        var collection = new SensorLifecycleCollection(new SensorLifecycleOptions { MissingValueStaleThreshold = 0, MissingValueRemovalThreshold = 1 });
        collection.Synchronize([new TestSensor("A", 5)]);

        // The third argument lists IDs to skip. A is missing from the batch but gains no miss,
        // where a single miss would remove it under threshold 1.
        collection.Synchronize([], null, new HashSet<string> { "A" });

        Assert.Equal(5, Assert.Single(collection.Sensors).Value);
    }
}
