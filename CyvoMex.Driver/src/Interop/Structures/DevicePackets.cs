/*
 * Packets of the network adapter temperature read and the disk SMART page read.
 */
using System.Runtime.InteropServices;

namespace CyvoMex.Driver.Interop.Structures
{
    /// <summary>
    /// Index uint.MaxValue selects the adapter by PciAddress instead of by index.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct AquantiaThermalPacket
    {
        public uint Index;
        public uint PciAddress;
        public uint DeviceID;
        public int TemperatureCelsius;

        public static AquantiaThermalPacket CreateForIndex(uint index) => new() { Index = index };

        public static AquantiaThermalPacket CreateForPciAddress(uint pciAddress) =>
            new() { Index = uint.MaxValue, PciAddress = pciAddress };
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct StorageSmartPacket
    {
        public uint Size;
        public uint Version;
        public uint DiskNumber;
        public byte Feature;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] Data;

        public static StorageSmartPacket Create(uint diskNumber, byte feature) => new()
        {
            Size = (uint)Marshal.SizeOf<StorageSmartPacket>(),
            Version = 1,
            DiskNumber = diskNumber,
            Feature = feature,
            Data = new byte[512]
        };
    }
}
