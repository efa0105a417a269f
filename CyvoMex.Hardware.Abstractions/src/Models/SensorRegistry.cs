/*
 * Keeps sensors in insertion order in a list and indexes them by local ID in a dictionary. Add is
 * the only mutator and writes to both, so the two stay in step. Nothing ever removes a sensor.
 */
namespace CyvoMex.Hardware.Abstractions.Models;

using CyvoMex.Hardware.Abstractions.Interfaces;

/// <summary>
/// Maintains reader sensors in the order they were added while giving keyed access during setup.
/// </summary>
public sealed class SensorRegistry<TSensor>
    where TSensor : class, ISensor
{
    private readonly List<TSensor> _sensors = new();
    private readonly Dictionary<string, TSensor> _sensorsByID;

    public SensorRegistry()
        : this(StringComparer.Ordinal)
    {
    }

    public SensorRegistry(IEqualityComparer<string> comparer)
    {
        // The comparer decides whether local IDs that differ in case collide. The default is
        // ordinal and case-sensitive.
        _sensorsByID = new Dictionary<string, TSensor>(comparer ?? throw new ArgumentNullException(nameof(comparer)));
    }

    /// <summary>
    /// Sensors in the order they were added.
    /// </summary>
    public IReadOnlyList<TSensor> Sensors => _sensors;

    /// <summary>
    /// Throws KeyNotFoundException for an unknown ID. TryGet is the non-throwing form.
    /// </summary>
    public TSensor this[string localID] => _sensorsByID[localID];

    public TSensor Add(string localID, TSensor sensor)
    {
        if (localID is null)
        {
            throw new ArgumentNullException(nameof(localID));
        }

        if (sensor is null)
        {
            throw new ArgumentNullException(nameof(sensor));
        }

        // The dictionary insert comes first, so a duplicate ID throws before the list is touched
        // and the list never gains an unindexed sensor.
        _sensorsByID.Add(localID, sensor);
        _sensors.Add(sensor);
        return sensor;
    }

    public bool Contains(string localID)
    {
        return _sensorsByID.ContainsKey(localID);
    }

    /// <summary>
    /// Visits sensors in the order they were added.
    /// </summary>
    public void ForEach(Action<TSensor> action)
    {
        if (action is null)
        {
            throw new ArgumentNullException(nameof(action));
        }

        foreach (TSensor sensor in _sensors)
        {
            action(sensor);
        }
    }

    public bool TryGet(string localID, out TSensor? sensor)
    {
        return _sensorsByID.TryGetValue(localID, out sensor);
    }
}
