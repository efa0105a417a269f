/*
 * Keeps the last accepted hardware list for a provider and, on each Update, compares the new list
 * against it by case-insensitive ID. The first Update only sets the baseline, and later ones yield
 * Removed events followed by Added events. RaiseChanges delivers those events to the handlers one
 * change at a time. Objects present in both lists are kept from the previous pass unless they need
 * replacing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyvoMex.Core.Extensions;
using CyvoMex.Hardware.Abstractions.Events;
using CyvoMex.Hardware.Abstractions.Interfaces;

namespace CyvoMex.Hardware.Abstractions.Monitoring;

/// <summary>
/// Tracks a provider's current hardware list and returns the changes caused by one discovery pass.
/// </summary>
public sealed class HardwareChangeTracker<THardware>
    where THardware : class, IHardware
{
    private readonly Object _syncRoot = new Object();
    private IReadOnlyList<THardware> _hardware = Array.Empty<THardware>();
    /// <summary>
    /// Stays false until the first Update, which is what makes that call a silent baseline.
    /// </summary>
    private Boolean _initialized;

    /// <summary>
    /// Raises the recorded changes through an invocation list.
    /// </summary>
    public static void RaiseChanges(Object sender, EventHandler<HardwareChangedEventArgs<THardware>> handlers, IReadOnlyList<HardwareChangedEventArgs<THardware>> changes)
    {
        if (handlers == null || changes == null)
            return;

        foreach (HardwareChangedEventArgs<THardware> change in changes)
        {
            // Every change goes through InvokeAllSafely, in list order.
            handlers.InvokeAllSafely(sender, change);
        }
    }

    /// <summary>
    /// Gets the last accepted hardware inventory.
    /// </summary>
    public IReadOnlyList<THardware> Hardware
    {
        get
        {
            lock (_syncRoot)
            {
                // Returns a copy, so callers neither see nor affect later swaps of the inventory.
                return _hardware.ToArray();
            }
        }
    }

    /// <summary>
    /// Applies a new inventory and returns Removed and Added events for its difference from the previous inventory.
    /// The first inventory is accepted as the baseline and produces no events.
    /// </summary>
    public IReadOnlyList<HardwareChangedEventArgs<THardware>> Update(IEnumerable<THardware> hardware)
    {
        if (hardware == null)
            throw new ArgumentNullException(nameof(hardware));

        lock (_syncRoot)
        {
            List<THardware> newHardware = new List<THardware>();
            Dictionary<String, THardware> newByID = new Dictionary<String, THardware>(StringComparer.OrdinalIgnoreCase);
            foreach (THardware item in hardware)
            {
                // Nulls, blank IDs and repeated IDs are skipped. When IDs differ only in case, the
                // first one wins.
                if (item == null || String.IsNullOrWhiteSpace(item.ID) || newByID.ContainsKey(item.ID))
                    continue;

                newHardware.Add(item);
                newByID.Add(item.ID, item);
            }

            if (!_initialized)
            {
                _hardware = newHardware.ToArray();
                _initialized = true;
                return Array.Empty<HardwareChangedEventArgs<THardware>>();
            }

            // The IDs in _hardware are already unique ignoring case, so ToDictionary cannot meet a
            // duplicate key.
            Dictionary<String, THardware> previousByID = _hardware.ToDictionary(item => item.ID, StringComparer.OrdinalIgnoreCase);
            List<HardwareChangedEventArgs<THardware>> changes = new List<HardwareChangedEventArgs<THardware>>();
            foreach (THardware previous in _hardware)
            {
                if (!newByID.ContainsKey(previous.ID))
                    changes.Add(new HardwareChangedEventArgs<THardware>(previous, HardwareChangeType.Removed));
            }

            List<THardware> stableHardware = new List<THardware>();
            foreach (THardware current in newHardware)
            {
                if (!previousByID.TryGetValue(current.ID, out THardware previous))
                {
                    stableHardware.Add(current);
                    changes.Add(new HardwareChangedEventArgs<THardware>(current, HardwareChangeType.Added));
                    continue;
                }

                // Kept items raise no event, and a replacement swaps in the new object silently.
                // For example, previous A and B with new B and C gives Removed A and Added C, and
                // the inventory becomes B (the previous object unless it needs replacing) followed
                // by C.
                stableHardware.Add(HardwareRefreshStatusUtilities.ShouldReplace(previous) ? current : previous);
            }

            _hardware = stableHardware.ToArray();
            return changes;
        }
    }
}
