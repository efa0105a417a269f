/*
 * Category of an IHardware, exposed by its HardwareType property.
 */
namespace CyvoMex.Hardware.Abstractions.Enums;

public enum HardwareType
{
    Chipset,
    Memory
}
