/*
 * Packets of the mainboard chip control codes: a register read or write on a detected chip, a
 * configuration-space read through the index port, a configuration control operation and the
 * registration of a chip's transport.
 */
using System.Runtime.InteropServices;
using CyvoMex.Driver.Interop.Enums;

namespace CyvoMex.Driver.Interop.Structures
{
    /// <summary>
    /// ChipIndex is the chip handle from identification. Bank applies only with UseBank set.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct MainboardChipRegisterAccessPacket
    {
        /// <summary>
        /// Size and Version head every packet in this file. The read and control packets share
        /// MAINBOARD_CHIP_CONFIGURATION_VERSION, while register access and transport registration
        /// each use their own constant.
        /// </summary>
        public uint Size;
        public uint Version;
        public uint ChipIndex;
        public MainboardChipRegisterSpace Space;
        public MainboardChipRegisterOperation Operation;
        public byte Register;
        public byte Bank;
        /// <summary>
        /// Create copies Bank and Flags as given; unlike the configuration read, it does not set a
        /// flag from the value it is passed.
        /// </summary>
        public MainboardChipRegisterAccessFlags Flags;
        public byte Value;

        /// <summary>
        /// Every field comes from the caller, Value included, so a read must still pass a value,
        /// such as zero.
        /// </summary>
        public static MainboardChipRegisterAccessPacket Create(
            uint chipIndex, MainboardChipRegisterSpace space, MainboardChipRegisterOperation operation,
            byte register, byte bank, MainboardChipRegisterAccessFlags flags, byte value) => new()
        {
            Size = (uint)Marshal.SizeOf<MainboardChipRegisterAccessPacket>(),
            Version = InteropConstants.MAINBOARD_CHIP_REGISTER_ACCESS_VERSION,
            ChipIndex = chipIndex,
            Space = space,
            Operation = operation,
            Register = register,
            Bank = bank,
            Flags = flags,
            Value = value
        };
    }

    /// <summary>
    /// Reaches the chip through its configuration index port rather than through the chip handle
    /// that the register packet uses.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct MainboardChipConfigurationReadPacket
    {
        public uint Size;
        public uint Version;
        /// <summary>
        /// A ushort, so any I/O port number from 0 to 0xFFFF fits.
        /// </summary>
        public ushort ConfigIndexPort;
        public MainboardChipConfigurationMode Mode;
        public MainboardChipConfigurationReadFlags Flags;
        public byte Register;
        /// <summary>
        /// Example: logicalDeviceNumber 7 gives UseLogicalDevice and 7 here, while null gives None
        /// and 0. A zero here therefore means device 0 only when the flag is set.
        /// </summary>
        public byte LogicalDeviceNumber;
        /// <summary>
        /// Create leaves Value at zero.
        /// </summary>
        public byte Value;

        /// <summary>
        /// A logical device number sets UseLogicalDevice, so the driver selects that device first.
        /// </summary>
        public static MainboardChipConfigurationReadPacket Create(
            ushort configIndexPort, MainboardChipConfigurationMode mode, byte register, byte? logicalDeviceNumber) => new()
        {
            Size = (uint)Marshal.SizeOf<MainboardChipConfigurationReadPacket>(),
            Version = InteropConstants.MAINBOARD_CHIP_CONFIGURATION_VERSION,
            ConfigIndexPort = configIndexPort,
            Mode = mode,
            Flags = logicalDeviceNumber.HasValue
                ? MainboardChipConfigurationReadFlags.UseLogicalDevice
                : MainboardChipConfigurationReadFlags.None,
            Register = register,
            LogicalDeviceNumber = logicalDeviceNumber ?? 0
        };
    }

    /// <summary>
    /// Uses the same configuration version, port and mode fields as the read packet, plus an
    /// operation and the chip ID it expects.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct MainboardChipConfigurationControlPacket
    {
        public uint Size;
        public uint Version;
        public ushort ConfigIndexPort;
        public MainboardChipConfigurationMode Mode;
        public MainboardChipConfigurationControlOperation Operation;
        /// <summary>
        /// Create copies ExpectedChipID as given and makes no comparison itself.
        /// </summary>
        public ushort ExpectedChipID;

        public static MainboardChipConfigurationControlPacket Create(
            ushort configIndexPort, MainboardChipConfigurationMode mode,
            MainboardChipConfigurationControlOperation operation, ushort expectedChipID) => new()
        {
            Size = (uint)Marshal.SizeOf<MainboardChipConfigurationControlPacket>(),
            Version = InteropConstants.MAINBOARD_CHIP_CONFIGURATION_VERSION,
            ConfigIndexPort = configIndexPort,
            Mode = mode,
            Operation = operation,
            ExpectedChipID = expectedChipID
        };
    }

    /// <summary>
    /// Size comes from Marshal.SizeOf of the whole struct, so it grows or shrinks with the
    /// marshaled MainboardChipInfo.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct MainboardChipTransportRegistrationPacket
    {
        public uint Size;
        public uint Version;
        public MainboardChipInfo Chip;

        public static MainboardChipTransportRegistrationPacket Create(MainboardChipInfo chip) => new()
        {
            Size = (uint)Marshal.SizeOf<MainboardChipTransportRegistrationPacket>(),
            Version = InteropConstants.MAINBOARD_CHIP_TRANSPORT_VERSION,
            Chip = chip
        };
    }
}
