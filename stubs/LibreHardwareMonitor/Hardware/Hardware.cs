// Stand-in for LibreHardwareMonitor's hardware node (see Types.cs): the sensors and sub-hardware
// are the creator's; Update records their current values as the Min/Max readings.
namespace LibreHardwareMonitor.Hardware;

public sealed class Hardware(string name, HardwareType hardwareType, Identifier identifier,
    ISensor[] sensors, params IHardware[] subHardware) : IHardware
{
    public string Name { get; } = name;
    public HardwareType HardwareType { get; } = hardwareType;
    public Identifier Identifier { get; } = identifier;
    public ISensor[] Sensors { get; } = sensors;
    public IHardware[] SubHardware { get; } = subHardware;

    public void Update()
    {
        foreach (var sensor in Sensors)
            (sensor as Sensor)?.Record();
    }

    public void Accept(IVisitor visitor) => visitor.VisitHardware(this);
}
