// Stand-in for LibreHardwareMonitor's sensor (see Types.cs): its value is what the creator sets;
// Update on the owning hardware folds the value into Min and Max.
namespace LibreHardwareMonitor.Hardware;

public sealed class Sensor(string name, SensorType sensorType, float? value = null) : ISensor
{
    public string Name { get; set; } = name;
    public SensorType SensorType { get; } = sensorType;
    public float? Value { get; set; } = value;
    public float? Min { get; private set; }
    public float? Max { get; private set; }

    public void ResetMin() => Min = null;
    public void ResetMax() => Max = null;

    internal void Record()
    {
        if (Value is not { } v) return;
        if (Min is null || v < Min) Min = v;
        if (Max is null || v > Max) Max = v;
    }
}
