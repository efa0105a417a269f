/*
 * Declares a source of platform-controller-hub temperature whose nullable result allows it to
 * report no reading.
 */
namespace CyvoMex.Hardware.Chipset.Sensors;

internal interface IIntelPchTemperatureSource
{
    double? ReadTemperature();
}
