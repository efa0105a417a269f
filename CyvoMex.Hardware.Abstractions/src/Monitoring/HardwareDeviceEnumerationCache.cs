/*
 * Caches each device enumeration for a short time, so probes that start close together reuse one
 * array instead of enumerating again. Slots are keyed by element type and key. GetOrCreate holds
 * the global lock only long enough to find or add a slot. It then locks that slot while it checks
 * the entry's age and runs the factory, so refreshes for different keys do not wait on each other.
 * Invalidate clears every slot with the given key, whatever its element type, so the next read
 * runs the factory again.
 */
namespace CyvoMex.Hardware.Abstractions.Monitoring;

using System.Diagnostics;

/// <summary>
/// Caches bounded native device enumerations that are shared between short-lived probe instances.
/// </summary>
public static class HardwareDeviceEnumerationCache
{
    public const string HIDDevices = "HID";
    public const string SerialDevices = "Serial";

    private const int DefaultMaximumAgeMilliseconds = 500;
    /// <summary>
    /// Keyed by the element type's full name plus the caller's key, so one key used with two
    /// element types gets two separate slots.
    /// </summary>
    private static readonly Dictionary<string, CacheSlot> s_slots = new(StringComparer.Ordinal);
    private static readonly object s_slotsLock = new();

    /// <summary>
    /// Returns a defensive snapshot while allowing only one caller to refresh a given key at a time.
    /// </summary>
    public static IReadOnlyList<T> GetOrCreate<T>(
        string key,
        Func<IReadOnlyList<T>> factory,
        int maximumAgeMilliseconds = DefaultMaximumAgeMilliseconds)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            throw new ArgumentException("A cache key is required.", nameof(key));
        }

        if (factory is null)
        {
            throw new ArgumentNullException(nameof(factory));
        }

        // Example: key "HID" with T set to some type becomes "<full type name>:HID". The slot
        // itself stores only the bare key, and Invalidate matches on that bare key.
        string compositeKey = typeof(T).FullName + ":" + key;
        CacheSlot slot;
        lock (s_slotsLock)
        {
            if (!s_slots.TryGetValue(compositeKey, out slot!))
            {
                slot = new CacheSlot(key);
                s_slots.Add(compositeKey, slot);
            }
        }

        lock (slot.SyncRoot)
        {
            long now = Stopwatch.GetTimestamp();
            // Negative ages are clamped to zero, so such calls reuse a value only within the same
            // tick. Example: with the default 500 ms, a value stored 300 ms ago is returned, while
            // one stored 600 ms ago causes a refresh.
            if (slot.Value is IReadOnlyList<T> cached &&
                GetElapsedMilliseconds(slot.Timestamp, now) <= Math.Max(0, maximumAgeMilliseconds))
            {
                return cached;
            }

            // A null result from the factory is stored as an empty array and cached for the full
            // age window. Copying into a new array means later changes to the factory's list never
            // reach callers.
            T[] refreshed = factory()?.ToArray() ?? [];
            slot.Value = refreshed;
            // The timestamp is taken after the factory returns, so a slow enumeration does not eat
            // into the age window.
            slot.Timestamp = Stopwatch.GetTimestamp();
            return refreshed;
        }
    }

    /// <summary>
    /// Marks a shared enumeration cache entry as unavailable for the next read.
    /// </summary>
    public static void Invalidate(string key)
    {
        CacheSlot[] matches;
        lock (s_slotsLock)
        {
            matches = s_slots.Values.Where(slot => StringComparer.Ordinal.Equals(slot.Key, key)).ToArray();
        }

        foreach (CacheSlot slot in matches)
        {
            lock (slot.SyncRoot)
            {
                slot.Value = null;
                slot.Timestamp = 0;
            }
        }
    }

    /// <summary>
    /// Converts the Stopwatch tick difference to milliseconds, using Stopwatch.Frequency as ticks
    /// per second.
    /// </summary>
    private static double GetElapsedMilliseconds(long start, long end)
        => (end - start) * 1000d / Stopwatch.Frequency;

    private sealed class CacheSlot
    {
        public CacheSlot(string key)
        {
            Key = key;
        }

        public string Key { get; }

        public object SyncRoot { get; } = new();

        public long Timestamp { get; set; }

        public object? Value { get; set; }
    }
}
