/*
 * Packets of the embedded controller control codes: an MMIO read, a command byte read or write,
 * the Gigabyte ITE controller session, the ChromeOS EC reads and the Lenovo Legion fan control.
 */
using System.Runtime.InteropServices;
using CyvoMex.Driver.Interop.Enums;

namespace CyvoMex.Driver.Interop.Structures
{
    /// <summary>
    /// Pack = 4 caps each field's alignment at four bytes, so the ulong Value may start on a
    /// four-byte boundary. Field order and types fix the byte layout the driver reads, so
    /// reordering or resizing a field changes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EmbeddedControllerMmioReadPacket
    {
        /// <summary>
        /// Marshaled size of the whole struct, set by Create, so it follows any change to the
        /// fields below.
        /// </summary>
        public uint Size;
        public uint Version;
        public EmbeddedControllerMmioReadKind Kind;
        public byte Width;
        public uint Offset;
        /// <summary>
        /// Create leaves Value at zero; only Kind, Offset and Width come from the caller.
        /// </summary>
        public ulong Value;

        public static EmbeddedControllerMmioReadPacket Create(EmbeddedControllerMmioReadKind kind, uint offset, byte width) => new()
        {
            Size = (uint)Marshal.SizeOf<EmbeddedControllerMmioReadPacket>(),
            Version = InteropConstants.EMBEDDED_CONTROLLER_ACCESS_VERSION,
            Kind = kind,
            Offset = offset,
            Width = width
        };
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EmbeddedControllerCommandPacket
    {
        public uint Size;
        public uint Version;
        public uint ChipIndex;
        public EmbeddedControllerCommandOperation Operation;
        public byte Command;
        public byte Index;
        public byte Value;

        /// <summary>
        /// A read passes zero as Value, and CreateWrite passes zero as Index, so each packet
        /// carries only the byte that applies.
        /// </summary>
        public static EmbeddedControllerCommandPacket CreateRead(uint chipIndex, byte command, byte index) =>
            Create(chipIndex, EmbeddedControllerCommandOperation.Read, command, index, 0);

        public static EmbeddedControllerCommandPacket CreateWrite(uint chipIndex, byte command, byte value) =>
            Create(chipIndex, EmbeddedControllerCommandOperation.Write, command, 0, value);

        /// <summary>
        /// Both factories go through this one, so Size and Version are filled the same way for
        /// reads and writes.
        /// </summary>
        private static EmbeddedControllerCommandPacket Create(
            uint chipIndex, EmbeddedControllerCommandOperation operation, byte command, byte index, byte value) => new()
        {
            Size = (uint)Marshal.SizeOf<EmbeddedControllerCommandPacket>(),
            Version = InteropConstants.EMBEDDED_CONTROLLER_ACCESS_VERSION,
            ChipIndex = chipIndex,
            Operation = operation,
            Command = command,
            Index = index,
            Value = value
        };
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct GigabyteIteControllerPacket
    {
        public uint Size;
        public uint Version;
        public GigabyteIteControllerOperation Operation;
        public byte Enabled;
        /// <summary>
        /// Create never sets SessionActive, so it starts at zero.
        /// </summary>
        public byte SessionActive;

        /// <summary>
        /// The bool is sent as one byte: 1 for true and 0 for false.
        /// </summary>
        public static GigabyteIteControllerPacket Create(GigabyteIteControllerOperation operation, bool enabled) => new()
        {
            Size = (uint)Marshal.SizeOf<GigabyteIteControllerPacket>(),
            Version = InteropConstants.EMBEDDED_CONTROLLER_ACCESS_VERSION,
            Operation = operation,
            Enabled = (byte)(enabled ? 1 : 0)
        };
    }

    /// <summary>
    /// Request 0 reads the sensor memory map, request 1 the name of sensor SensorIndex; either
    /// reply fills the 32-byte Data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ChromeOsEcReadPacket
    {
        /// <summary>
        /// These are private, so a request code can only be chosen through CreateSensorMemoryMap or
        /// CreateTemperatureSensorName.
        /// </summary>
        private const uint SensorMemoryMapRequest = 0;
        private const uint TemperatureSensorNameRequest = 1;

        public uint Size;
        public uint Version;
        public uint Request;
        public uint SensorIndex;

        /// <summary>
        /// Marshaled inline as a fixed-length array of SensorMemoryMapLength bytes rather than as a
        /// pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = ChromeOsEcConstants.SensorMemoryMapLength)]
        public byte[] Data;

        /// <summary>
        /// The memory map request names no sensor, so SensorIndex is sent as zero.
        /// </summary>
        public static ChromeOsEcReadPacket CreateSensorMemoryMap() => Create(SensorMemoryMapRequest, 0);

        public static ChromeOsEcReadPacket CreateTemperatureSensorName(uint sensorIndex) =>
            Create(TemperatureSensorNameRequest, sensorIndex);

        /// <summary>
        /// Data is allocated here, since a default struct would leave it null.
        /// </summary>
        private static ChromeOsEcReadPacket Create(uint request, uint sensorIndex) => new()
        {
            Size = (uint)Marshal.SizeOf<ChromeOsEcReadPacket>(),
            Version = InteropConstants.EMBEDDED_CONTROLLER_ACCESS_VERSION,
            Request = request,
            SensorIndex = sensorIndex,
            Data = new byte[ChromeOsEcConstants.TemperatureSensorNameLength]
        };
    }

    /// <summary>
    /// Has the same Size-then-Version head as the other packets here, but Version comes from
    /// LENOVO_LEGION_EC_ACCESS_VERSION rather than the embedded controller constant.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct LenovoLegionEcPacket
    {
        public uint Size;
        public uint Version;
        public LenovoLegionEcOperation Operation;
        public byte FanIndex;
        public byte TargetRaw;
        public byte ExpectedMaximumRaw;
        /// <summary>
        /// Create leaves ManualMask, Fan1Raw and Fan2Raw at zero; only the operation, the fan index
        /// and the two raw bytes come from the caller.
        /// </summary>
        public uint ManualMask;
        public uint Fan1Raw;
        public uint Fan2Raw;

        public static LenovoLegionEcPacket Create(
            LenovoLegionEcOperation operation, byte fanIndex, byte targetRaw, byte expectedMaximumRaw) => new()
        {
            Size = (uint)Marshal.SizeOf<LenovoLegionEcPacket>(),
            Version = InteropConstants.LENOVO_LEGION_EC_ACCESS_VERSION,
            Operation = operation,
            FanIndex = fanIndex,
            TargetRaw = targetRaw,
            ExpectedMaximumRaw = expectedMaximumRaw
        };
    }
}
