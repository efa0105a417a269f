// Stand-in for LibreHardwareMonitor's Computer (see Types.cs): it holds the hardware its creator
// gives it and shows, once opened, the hardware whose group is enabled. Accept hands the visitor
// this computer; Traverse walks the top-level hardware.
namespace LibreHardwareMonitor.Hardware;

public sealed class Computer(params IHardware[] hardware) : IComputer
{
    private bool _open;

    public bool IsCpuEnabled { get; set; }
    public bool IsGpuEnabled { get; set; }
    public bool IsMemoryEnabled { get; set; }
    public bool IsMotherboardEnabled { get; set; }

    public IList<IHardware> Hardware => _open ? hardware.Where(Enabled).ToList() : [];

    public void Open() => _open = true;
    public void Close() => _open = false;

    public void Accept(IVisitor visitor) => visitor.VisitComputer(this);

    public void Traverse(IVisitor visitor)
    {
        foreach (var h in Hardware)
            h.Accept(visitor);
    }

    private bool Enabled(IHardware h) => h.HardwareType switch
    {
        HardwareType.Cpu => IsCpuEnabled,
        HardwareType.Memory => IsMemoryEnabled,
        HardwareType.Motherboard => IsMotherboardEnabled,
        _ => IsGpuEnabled
    };
}
