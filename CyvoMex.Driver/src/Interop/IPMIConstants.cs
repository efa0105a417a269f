/*
 * IPMI packet version and buffer limits for the driver's monitoring packet, plus the network
 * function and command codes placed in it.
 */
namespace CyvoMex.Driver.Interop
{
    public static class IPMIConstants
    {
        public const uint PacketVersion = 1;
        /// <summary>
        /// These request and response lengths fix the array sizes in IPMIMonitoringPacket, so
        /// changing them changes the marshalled packet size.
        /// </summary>
        public const int MaximumRequestLength = 32;
        public const int MaximumSDRReadLength = 64;
        public const int MaximumResponseLength = 256;

        public const byte SensorNetFn = 0x04;
        public const byte ApplicationNetFn = 0x06;
        public const byte StorageNetFn = 0x0A;

        public const byte GetDeviceID = 0x01;
        public const byte GetRepositoryInfo = 0x20;
        public const byte ReserveRepository = 0x22;
        public const byte GetSDR = 0x23;
        public const byte GetSensorReading = 0x2D;
    }
}
