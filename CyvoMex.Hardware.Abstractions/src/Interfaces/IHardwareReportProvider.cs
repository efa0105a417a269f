/*
 * Something that can produce a report as one string.
 */
namespace CyvoMex.Hardware.Abstractions.Interfaces;

public interface IHardwareReportProvider
{
    string GetReport();
}
