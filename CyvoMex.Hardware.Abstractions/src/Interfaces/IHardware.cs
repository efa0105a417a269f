/*
 * One piece of hardware as a provider reports it: identity, information, sensors, controls and
 * sub-hardware. Refresh rereads its sensor values.
 */
using CyvoMex.Hardware.Abstractions.Enums;

namespace CyvoMex.Hardware.Abstractions.Interfaces;

public interface IHardware
{
    string ID { get; }
    string Name { get; }
    string Manufacturer { get; }
    string Model { get; }
    string SerialNumber { get; }
    HardwareType HardwareType { get; }
    IReadOnlyList<IHardwareInformation> Information { get; }
    IReadOnlyList<ISensor> Sensors { get; }
    IReadOnlyList<IControl> Controls { get; }
    IReadOnlyList<IHardware> SubHardware { get; }

    void Refresh();
}
