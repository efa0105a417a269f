/*
 * Packets of the graphics control codes. Each addresses the card by PCI segment, bus, device and
 * function; the driver fills the rest of the packet in its reply.
 */
using System.Runtime.InteropServices;

namespace CyvoMex.Driver.Interop.Structures
{
    /// <summary>
    /// Fields sit at Size 0, Version 4, Segment 8, Bus 10, Device 11 and Function 12. With Pack = 4
    /// the struct pads from 13 to 16 bytes, so Size is 16.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct NvidiaGpuThermalRegisterPacket
    {
        /// <summary>
        /// Size and Version lead every packet in this file, and Version always comes from
        /// GPU_ACCESS_VERSION.
        /// </summary>
        public uint Size;
        public uint Version;
        /// <summary>
        /// Create copies the address as given and does not check that device and function fit PCI's
        /// 5-bit and 3-bit ranges.
        /// </summary>
        public ushort Segment;
        public byte Bus;
        public byte Device;
        public byte Function;

        public static NvidiaGpuThermalRegisterPacket Create(ushort segment, byte bus, byte device, byte function) => new()
        {
            Size = (uint)Marshal.SizeOf<NvidiaGpuThermalRegisterPacket>(),
            Version = InteropConstants.GPU_ACCESS_VERSION,
            Segment = segment,
            Bus = bus,
            Device = device,
            Function = function
        };
    }

    /// <summary>
    /// Starts with the same 13 bytes of head and PCI address as the other packets, then adds the
    /// route and the device and register addresses of the I2C access.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct NvidiaGpuI2CReadPacket
    {
        public uint Size;
        public uint Version;
        public ushort Segment;
        public byte Bus;
        public byte Device;
        public byte Function;
        public byte Route;
        public byte DeviceAddress;
        public byte RegisterAddress;
        /// <summary>
        /// Create leaves Value at zero. Offsets continue Route 13, DeviceAddress 14,
        /// RegisterAddress 15 and Value 16, so the struct pads from 17 to 20 bytes.
        /// </summary>
        public byte Value;

        public static NvidiaGpuI2CReadPacket Create(
            ushort segment, byte bus, byte device, byte function, byte route, byte deviceAddress, byte registerAddress) => new()
        {
            Size = (uint)Marshal.SizeOf<NvidiaGpuI2CReadPacket>(),
            Version = InteropConstants.GPU_ACCESS_VERSION,
            Segment = segment,
            Bus = bus,
            Device = device,
            Function = function,
            Route = route,
            DeviceAddress = deviceAddress,
            RegisterAddress = registerAddress
        };
    }

    /// <summary>
    /// Has the same fields as NvidiaGpuThermalRegisterPacket, so Size is also 16; only the struct
    /// type tells the two requests apart.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct NvidiaGpuMemoryTemperaturePacket
    {
        public uint Size;
        public uint Version;
        public ushort Segment;
        public byte Bus;
        public byte Device;
        public byte Function;

        public static NvidiaGpuMemoryTemperaturePacket Create(ushort segment, byte bus, byte device, byte function) => new()
        {
            Size = (uint)Marshal.SizeOf<NvidiaGpuMemoryTemperaturePacket>(),
            Version = InteropConstants.GPU_ACCESS_VERSION,
            Segment = segment,
            Bus = bus,
            Device = device,
            Function = function
        };
    }

    /// <summary>
    /// Has the same layout as the NVIDIA memory temperature packet; only the type differs, and
    /// Version is the same GPU_ACCESS_VERSION.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct AmdGpuMemoryTemperaturePacket
    {
        public uint Size;
        public uint Version;
        public ushort Segment;
        public byte Bus;
        public byte Device;
        public byte Function;

        public static AmdGpuMemoryTemperaturePacket Create(ushort segment, byte bus, byte device, byte function) => new()
        {
            Size = (uint)Marshal.SizeOf<AmdGpuMemoryTemperaturePacket>(),
            Version = InteropConstants.GPU_ACCESS_VERSION,
            Segment = segment,
            Bus = bus,
            Device = device,
            Function = function
        };
    }

    /// <summary>
    /// Also just the 16-byte address head; Create fills nothing beyond the address, Size and
    /// Version.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct AmdCedarGpuTelemetryPacket
    {
        public uint Size;
        public uint Version;
        public ushort Segment;
        public byte Bus;
        public byte Device;
        public byte Function;

        public static AmdCedarGpuTelemetryPacket Create(ushort segment, byte bus, byte device, byte function) => new()
        {
            Size = (uint)Marshal.SizeOf<AmdCedarGpuTelemetryPacket>(),
            Version = InteropConstants.GPU_ACCESS_VERSION,
            Segment = segment,
            Bus = bus,
            Device = device,
            Function = function
        };
    }
}
