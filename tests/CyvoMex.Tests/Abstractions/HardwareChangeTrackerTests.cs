/*
 * Drives HardwareChangeTracker with lists of TestHardware and checks how it diffs successive
 * snapshots by ID. IDs match regardless of case, and removals are reported before additions. An
 * existing object is kept over a new one with the same ID unless its last refresh failed.
 * RaiseChanges keeps calling handlers after one throws.
 */
using CyvoMex.Hardware.Abstractions.Events;
using CyvoMex.Hardware.Abstractions.Monitoring;

namespace CyvoMex.Tests.Abstractions;

public class HardwareChangeTrackerTests
{
    [Fact]
    public void Update_ReportsRemovedThenAdded_AndKeepsWorkingObjects()
    {
        var tracker = new HardwareChangeTracker<TestHardware>();
        var a = new TestHardware("A");
        var b = new TestHardware("B");
        // The first snapshot returns no changes, so the starting set is not reported as added.
        Assert.Empty(tracker.Update([a, b]));

        var newB = new TestHardware("b");
        var c = new TestHardware("C");
        // "b" matches the tracked "B", so that device is neither removed nor added.
        var changes = tracker.Update([newB, c]);

        Assert.Collection(changes,
            change => { Assert.Same(a, change.Hardware); Assert.Equal(HardwareChangeType.Removed, change.ChangeType); },
            change => { Assert.Same(c, change.Hardware); Assert.Equal(HardwareChangeType.Added, change.ChangeType); });
        // The tracked list keeps the original b object, not newB, and follows the order of the new
        // snapshot.
        Assert.Equal([b, c], tracker.Hardware);
    }

    [Fact]
    public void Update_ReplacesObjectWhoseLastRefreshFailed()
    {
        var tracker = new HardwareChangeTracker<TestHardware>();
        var failed = new TestHardware("A", lastRefreshSucceeded: false);
        tracker.Update([failed]);

        var fresh = new TestHardware("A");
        // A failed last refresh makes the tracker swap in the new object without reporting any
        // change.
        Assert.Empty(tracker.Update([fresh]));
        Assert.Same(fresh, Assert.Single(tracker.Hardware));
    }

    [Fact]
    public void RaiseChanges_ReachesLaterHandlersWhenOneThrows()
    {
        var tracker = new HardwareChangeTracker<TestHardware>();
        // An empty first snapshot makes the next Update report A as added.
        tracker.Update([]);
        var changes = tracker.Update([new TestHardware("A")]);
        var received = new List<HardwareChangedEventArgs<TestHardware>>();
        // The throwing handler is first in the invocation list, so reaching the second one shows
        // that each handler is called on its own.
        EventHandler<HardwareChangedEventArgs<TestHardware>> handlers = (_, _) => throw new InvalidOperationException();
        handlers += (_, e) => received.Add(e);

        HardwareChangeTracker<TestHardware>.RaiseChanges(this, handlers, changes);

        Assert.Equal(changes, received);
    }
}
