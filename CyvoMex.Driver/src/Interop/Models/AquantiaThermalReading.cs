/*
 * One network adapter temperature reading: the adapter's PCI address and device ID and its
 * temperature in degrees Celsius.
 */
namespace CyvoMex.Driver.Interop.Models
{
    public readonly struct AquantiaThermalReading
    {
        public AquantiaThermalReading(uint pciAddress, ushort deviceID, int temperatureCelsius)
        {
            PciAddress = pciAddress;
            DeviceID = deviceID;
            TemperatureCelsius = temperatureCelsius;
        }

        public uint PciAddress { get; }
        public ushort DeviceID { get; }
        public int TemperatureCelsius { get; }
    }
}
