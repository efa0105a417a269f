/*
 * Control-code parts and layout versions shared with the native driver: one device type, a base
 * function number for each hardware area, and version numbers for request structures.
 */
namespace CyvoMex.Driver.Interop
{
    public static class InteropConstants
    {
        public const int SMBUS_TRANSFER_MAX_LENGTH = 32;

        /// <summary>
        /// Device type 0x8000 and function numbers from 0x800 up lie in the ranges Windows control
        /// codes leave for drivers outside the operating system.
        /// </summary>
        public const uint HAWK_DEVICE_TYPE = 0x8000;

        /// <summary>
        /// Bases sit 0x20 apart except core, which has 0x40 before CPU; for example 0x860 + 0x20 =
        /// 0x880, where the mainboard chip area begins, so each area holds at most 32 function
        /// numbers.
        /// </summary>
        public const uint HAWK_IOCTL_CORE_BASE = 0x800;
        public const uint HAWK_IOCTL_CPU_BASE = 0x840;
        public const uint HAWK_IOCTL_EMBEDDED_CONTROLLER_BASE = 0x860;
        public const uint HAWK_IOCTL_MAINBOARD_CHIP_BASE = 0x880;
        public const uint HAWK_IOCTL_SMBUS_BASE = 0x8A0;
        public const uint HAWK_IOCTL_GPU_BASE = 0x8C0;
        public const uint HAWK_IOCTL_ACPI_THERMAL_BASE = 0x8E0;
        public const uint HAWK_IOCTL_NETWORK_THERMAL_BASE = 0x900;
        public const uint HAWK_IOCTL_STORAGE_BASE = 0x920;

        /// <summary>
        /// Each version is 1 and goes into the Version field of the matching structure.
        /// </summary>
        public const uint HAWK_INITIALIZATION_RESULT_VERSION = 1;
        public const uint MAINBOARD_CHIP_INFO_VERSION = 1;
        public const uint MAINBOARD_CHIP_REGISTER_ACCESS_VERSION = 1;
        public const uint MAINBOARD_CHIP_CONFIGURATION_VERSION = 1;
        public const uint MAINBOARD_CHIP_TRANSPORT_VERSION = 1;
        public const uint CPU_ACCESS_VERSION = 1;
        public const uint EMBEDDED_CONTROLLER_ACCESS_VERSION = 1;
        public const uint LENOVO_LEGION_EC_ACCESS_VERSION = 1;
        public const uint GPU_ACCESS_VERSION = 1;
    }
}
