/*
 * The quantity an ISensor reports, exposed by its SensorType property.
 */
namespace CyvoMex.Hardware.Abstractions.Enums;

public enum SensorType
{
    Temperature,
    Clock,
    Data,
    Load,
    Power,
    Voltage,
    Timing
}
