// Stand-in for the LibreHardwareMonitor.Hardware API (LibreHardwareMonitorLib is not served and reads
// devices). Only the members AlmeVan calls. The hardware and sensors are those the creator gives;
// nothing is read from a device and no reading is invented.
namespace LibreHardwareMonitor.Hardware;

public enum HardwareType { Cpu, GpuAmd, GpuIntel, GpuNvidia, Memory, Motherboard }

public enum SensorType { Clock, Data, Fan, Frequency, Load, Power, SmallData, Temperature, Voltage }

public interface IVisitor
{
    void VisitComputer(IComputer computer);
    void VisitHardware(IHardware hardware);
    void VisitSensor(ISensor sensor);
    void VisitParameter(IParameter parameter);
}

public interface IParameter;

public interface IComputer
{
    void Traverse(IVisitor visitor);
}

public interface ISensor
{
    string Name { get; set; }
    SensorType SensorType { get; }
    float? Value { get; }
    float? Min { get; }
    float? Max { get; }
    void ResetMin();
    void ResetMax();
}

public interface IHardware
{
    string Name { get; }
    HardwareType HardwareType { get; }
    Identifier Identifier { get; }
    ISensor[] Sensors { get; }
    IHardware[] SubHardware { get; }
    void Update();
    void Accept(IVisitor visitor);
}

/// <summary>A path such as "/cpu/0"; two identifiers are equal when their paths are.</summary>
public sealed class Identifier(params string[] parts) : IEquatable<Identifier>
{
    private readonly string _path = "/" + string.Join("/", parts);

    public bool Equals(Identifier? other) => other is not null && other._path == _path;
    public override bool Equals(object? obj) => Equals(obj as Identifier);
    public override int GetHashCode() => _path.GetHashCode();
    public override string ToString() => _path;
    public static bool operator ==(Identifier? a, Identifier? b) => a?.Equals(b) ?? b is null;
    public static bool operator !=(Identifier? a, Identifier? b) => !(a == b);
}
