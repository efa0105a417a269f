/*
 * A provider whose DiscoverHardware returns the hardware it finds as a read-only list.
 */
namespace CyvoMex.Hardware.Abstractions.Interfaces;

public interface IHardwareProvider
{
    IReadOnlyList<IHardware> DiscoverHardware();
}
