/*
 * Request and reply packets of the processor control codes. Each packet that the driver checks
 * starts with its own size and layout version, filled by its Create factory; the target names the
 * logical processor by group and number. The reply overwrites the same packet.
 */
using System.Runtime.InteropServices;
using CyvoMex.Driver.Interop.Enums;

namespace CyvoMex.Driver.Interop.Structures
{
    /// <summary>
    /// Pack = 4 limits field alignment to four bytes, so a ulong after a uint starts at the next
    /// 4-byte boundary instead of an 8-byte one; every packet below shares this rule. Group and
    /// Number together take four bytes, one uint slot in each packet.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CPULogicalProcessorTarget
    {
        public ushort Group;
        public ushort Number;

        public CPULogicalProcessorTarget(ushort group, ushort number)
        {
            Group = group;
            Number = number;
        }
    }

    /// <summary>
    /// One slot of a batched MSR read: the register asked for, the driver's status for it and the
    /// value read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CPUMsrReadResult
    {
        public uint Register;
        /// <summary>
        /// Status of this register alone, so each slot in a batch is judged on its own before Value
        /// is used.
        /// </summary>
        public int Status;
        public ulong Value;

        public CPUMsrReadResult(uint register, int status, ulong value)
        {
            Register = register;
            Status = status;
            Value = value;
        }
    }

    /// <summary>
    /// Eight uints plus the four-byte target make 36 bytes; Leaf and Subleaf are inputs and Eax
    /// through Edx carry the result.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CPUCpuidPacket
    {
        /// <summary>
        /// Filled by Marshal.SizeOf in Create, so adding or resizing a field changes the size the
        /// driver checks.
        /// </summary>
        public uint Size;
        /// <summary>
        /// Every Create sets this from InteropConstants.CPU_ACCESS_VERSION, so one shared constant
        /// versions all these packets.
        /// </summary>
        public uint Version;
        public CPULogicalProcessorTarget Target;
        public uint Leaf;
        public uint Subleaf;
        public uint Eax;
        public uint Ebx;
        public uint Ecx;
        public uint Edx;

        /// <summary>
        /// Only the request fields are set; Eax through Edx stay zero until the reply.
        /// </summary>
        public static CPUCpuidPacket Create(CPULogicalProcessorTarget target, uint leaf, uint subleaf) => new()
        {
            Size = (uint)Marshal.SizeOf<CPUCpuidPacket>(),
            Version = InteropConstants.CPU_ACCESS_VERSION,
            Target = target,
            Leaf = leaf,
            Subleaf = subleaf
        };
    }

    /// <summary>
    /// Offsets are Size 0, Version 4, Target 8, Register 12 and Value 16, for 24 bytes; Value
    /// travels in both the request and the reply.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CPUMsrPacket
    {
        public uint Size;
        public uint Version;
        public CPULogicalProcessorTarget Target;
        public uint Register;
        public ulong Value;

        public static CPUMsrPacket Create(CPULogicalProcessorTarget target, uint register, ulong value) => new()
        {
            Size = (uint)Marshal.SizeOf<CPUMsrPacket>(),
            Version = InteropConstants.CPU_ACCESS_VERSION,
            Target = target,
            Register = register,
            Value = value
        };
    }

    /// <summary>
    /// Route tells where the driver found the reading: 1 for the thermal BAR, 2 for the fixed PWRM
    /// register. Raw is the register as read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CPUIntelPchTemperaturePacket
    {
        public uint Size;
        public uint Version;
        public ushort DeviceID;
        /// <summary>
        /// Route is one byte, so one padding byte follows it and Raw starts at offset 12. With
        /// DeviceID at 8, the packet is 16 bytes.
        /// </summary>
        public byte Route;
        public uint Raw;

        /// <summary>
        /// Only the header is set; DeviceID, Route and Raw stay zero in the request.
        /// </summary>
        public static CPUIntelPchTemperaturePacket Create() => new()
        {
            Size = (uint)Marshal.SizeOf<CPUIntelPchTemperaturePacket>(),
            Version = InteropConstants.CPU_ACCESS_VERSION
        };
    }

    /// <summary>
    /// The driver reads the MCHBAR base from the host bridge's configuration register BarRegister
    /// and returns Width bytes at Offset inside that aperture.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CPUIntelMchbarReadPacket
    {
        public uint Size;
        public uint Version;
        public ushort Segment;
        public byte Bus;
        public byte Device;
        public byte Function;
        public byte BarRegister;
        public byte Width;
        /// <summary>
        /// Width sits at 14 and one padding byte follows it, so Offset starts at 16. Because of
        /// Pack = 4, Value then starts at 20 rather than 24, which makes 28 bytes instead of 32.
        /// </summary>
        public uint Offset;
        public ulong Value;

        /// <summary>
        /// Value stays zero and receives the bytes read.
        /// </summary>
        public static CPUIntelMchbarReadPacket Create(
            ushort segment, byte bus, byte device, byte function, byte barRegister, byte width, uint offset) => new()
        {
            Size = (uint)Marshal.SizeOf<CPUIntelMchbarReadPacket>(),
            Version = InteropConstants.CPU_ACCESS_VERSION,
            Segment = segment,
            Bus = bus,
            Device = device,
            Function = function,
            BarRegister = barRegister,
            Width = width,
            Offset = offset
        };
    }

    /// <summary>
    /// Create sets only HostBridgeIndex; Bus through ArgumentRegisters start at zero and are
    /// carried back by the reply.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CPUAmdPmtConfigurationPacket
    {
        public uint Size;
        public uint Version;
        public uint HostBridgeIndex;
        public byte Bus;
        public byte Device;
        public byte Function;
        public uint MessageRegister;
        public uint ResponseRegister;

        /// <summary>
        /// ByValArray puts six uints, 24 bytes, inline at offset 24, which makes 48 bytes in total.
        /// The marshaler expects the array to hold exactly six entries.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public uint[] ArgumentRegisters;

        /// <summary>
        /// Allocates the six-entry array so that the packet can be marshaled while all its values
        /// are still zero.
        /// </summary>
        public static CPUAmdPmtConfigurationPacket Create(uint hostBridgeIndex) => new()
        {
            Size = (uint)Marshal.SizeOf<CPUAmdPmtConfigurationPacket>(),
            Version = InteropConstants.CPU_ACCESS_VERSION,
            HostBridgeIndex = hostBridgeIndex,
            ArgumentRegisters = new uint[6]
        };
    }

    /// <summary>
    /// Header of the PMT table read: the device and its message protocol, then the lengths and
    /// version the driver reports. The table bytes follow the header in the reply buffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CPUAmdPmtReadPacket
    {
        /// <summary>
        /// Offsets are Bus 8, Device 9, Function 10, padding 11, MessageRegister 12,
        /// ResponseRegister 16 and ArgumentRegisters 20 to 43. Eleven uints follow, for 88 bytes in
        /// total.
        /// </summary>
        public uint Size;
        public uint Version;
        public byte Bus;
        public byte Device;
        public byte Function;
        public uint MessageRegister;
        public uint ResponseRegister;

        /// <summary>
        /// Marshaled inline as six uints like the configuration packet, so the array passed to
        /// Create has to hold six entries.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public uint[] ArgumentRegisters;

        public uint EnableMessage;
        public uint VersionMessage;
        public uint TransferMessage;
        public uint TransferArgument;
        public uint SetMessage;
        public uint SetArgument;
        public uint AddressMessage;
        public uint AddressArgument;
        /// <summary>
        /// Create leaves TableLength, BytesReturned and TableVersion at zero.
        /// </summary>
        public uint TableLength;
        public uint BytesReturned;
        public uint TableVersion;

        /// <summary>
        /// Each argument is copied into the field of the same name; argumentRegisters is stored as
        /// given without a copy or length check.
        /// </summary>
        public static CPUAmdPmtReadPacket Create(
            byte bus, byte device, byte function, uint messageRegister, uint responseRegister,
            uint[]? argumentRegisters, uint enableMessage, uint versionMessage, uint transferMessage,
            uint transferArgument, uint setMessage, uint setArgument, uint addressMessage, uint addressArgument) => new()
        {
            Size = (uint)Marshal.SizeOf<CPUAmdPmtReadPacket>(),
            Version = InteropConstants.CPU_ACCESS_VERSION,
            Bus = bus,
            Device = device,
            Function = function,
            MessageRegister = messageRegister,
            ResponseRegister = responseRegister,
            ArgumentRegisters = argumentRegisters!,
            EnableMessage = enableMessage,
            VersionMessage = versionMessage,
            TransferMessage = transferMessage,
            TransferArgument = transferArgument,
            SetMessage = setMessage,
            SetArgument = setArgument,
            AddressMessage = addressMessage,
            AddressArgument = addressArgument
        };
    }

    /// <summary>
    /// Register addresses the space behind the host bridge chosen by HostBridgeIndex, and Value
    /// carries the data. Five uints make 20 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CPUAmdSmnPacket
    {
        public uint Size;
        public uint Version;
        public uint HostBridgeIndex;
        public uint Register;
        public uint Value;

        public static CPUAmdSmnPacket Create(uint hostBridgeIndex, uint register, uint value) => new()
        {
            Size = (uint)Marshal.SizeOf<CPUAmdSmnPacket>(),
            Version = InteropConstants.CPU_ACCESS_VERSION,
            HostBridgeIndex = hostBridgeIndex,
            Register = register,
            Value = value
        };
    }

    /// <summary>
    /// Bus, Device and Function select the PCI function, and Offset and Width select bytes in its
    /// configuration space. Padding at 11 and 15 puts Offset at 12, Width at 14 and Value at 16,
    /// for 20 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CPUAmdPciConfigPacket
    {
        public uint Size;
        public uint Version;
        public byte Bus;
        public byte Device;
        public byte Function;
        public ushort Offset;
        public byte Width;
        public uint Value;

        /// <summary>
        /// Value starts at zero and holds the data in the reply.
        /// </summary>
        public static CPUAmdPciConfigPacket Create(byte bus, byte device, byte function, ushort offset, byte width) => new()
        {
            Size = (uint)Marshal.SizeOf<CPUAmdPciConfigPacket>(),
            Version = InteropConstants.CPU_ACCESS_VERSION,
            Bus = bus,
            Device = device,
            Function = function,
            Offset = offset,
            Width = width
        };
    }

    /// <summary>
    /// CpuIndex and CoreIndex choose the core and Value returns its reading; five uints make 20
    /// bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CPUAmdLegacyThermtripPacket
    {
        public uint Size;
        public uint Version;
        public uint CpuIndex;
        public uint CoreIndex;
        public uint Value;

        public static CPUAmdLegacyThermtripPacket Create(uint cpuIndex, uint coreIndex) => new()
        {
            Size = (uint)Marshal.SizeOf<CPUAmdLegacyThermtripPacket>(),
            Version = InteropConstants.CPU_ACCESS_VERSION,
            CpuIndex = cpuIndex,
            CoreIndex = coreIndex
        };
    }

    /// <summary>
    /// The header plus one uint result make 12 bytes; the request needs no input beyond the header.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CPUAmdLegacyCstateResidencyPacket
    {
        public uint Size;
        public uint Version;
        public uint Value;

        public static CPUAmdLegacyCstateResidencyPacket Create() => new()
        {
            Size = (uint)Marshal.SizeOf<CPUAmdLegacyCstateResidencyPacket>(),
            Version = InteropConstants.CPU_ACCESS_VERSION
        };
    }

    /// <summary>
    /// Register and Width choose the location and access size, Operation chooses the action, and
    /// Value carries the data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CPUAmdFchPacket
    {
        public uint Size;
        public uint Version;
        public ushort Register;
        public byte Width;
        /// <summary>
        /// The size of Operation follows CPURegisterOperation's underlying type, and that size
        /// decides where Value lands.
        /// </summary>
        public CPURegisterOperation Operation;
        public uint Value;

        public static CPUAmdFchPacket Create(ushort register, byte width, CPURegisterOperation operation, uint value) => new()
        {
            Size = (uint)Marshal.SizeOf<CPUAmdFchPacket>(),
            Version = InteropConstants.CPU_ACCESS_VERSION,
            Register = register,
            Width = width,
            Operation = operation,
            Value = value
        };
    }

    /// <summary>
    /// Six inline uints, 24 bytes, with no Size or Version header; the array must hold six entries
    /// before it is marshaled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CPUAmdSmuPacket
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public uint[] Arguments;
    }

    /// <summary>
    /// Target and Kind choose the processor and what is timed over DurationMicroseconds; the two
    /// timestamps and ElapsedNanoseconds come back as results.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CPUClockMeasurementPacket
    {
        public uint Size;
        public uint Version;
        public CPULogicalProcessorTarget Target;
        public CPUClockMeasurementKind Kind;
        public uint DurationMicroseconds;
        public ulong TimestampStart;
        public ulong TimestampEnd;
        /// <summary>
        /// Together with the timestamps this gives a rate, for example 3,000,000 ticks over
        /// 1,000,000 ns is 3 ticks per ns, or 3 GHz.
        /// </summary>
        public ulong ElapsedNanoseconds;

        /// <summary>
        /// The timestamps and ElapsedNanoseconds stay zero until the reply.
        /// </summary>
        public static CPUClockMeasurementPacket Create(
            CPULogicalProcessorTarget target, CPUClockMeasurementKind kind, uint durationMicroseconds) => new()
        {
            Size = (uint)Marshal.SizeOf<CPUClockMeasurementPacket>(),
            Version = InteropConstants.CPU_ACCESS_VERSION,
            Target = target,
            Kind = kind,
            DurationMicroseconds = durationMicroseconds
        };
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CPUIntelOcMailboxPacket
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] Reserved;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CPUIntelBiosMailboxPacket
    {
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CPUIntelMchbarMailboxPacket
    {
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CPUIntelPciMailboxPacket
    {
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CPUIntelDmrMailboxPacket
    {
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CPUTpmiPlrPacket
    {
    }

    /// <summary>
    /// No Size or Version header, only an operation and a 64-bit value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CPUIntelSidebandPacket
    {
        public CPURegisterOperation Operation;
        /// <summary>
        /// With Pack = 4, Value starts at the first four-byte boundary after Operation.
        /// </summary>
        public ulong Value;
    }

    /// <summary>
    /// SubspaceIndex, RegionOffset and Length select a byte range in a subspace's region; five
    /// uints make 20 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CPUPcctReadPacket
    {
        public uint Size;
        public uint Version;
        public uint SubspaceIndex;
        public uint RegionOffset;
        public uint Length;

        public static CPUPcctReadPacket Create(uint subspaceIndex, uint regionOffset, uint length) => new()
        {
            Size = (uint)Marshal.SizeOf<CPUPcctReadPacket>(),
            Version = InteropConstants.CPU_ACCESS_VERSION,
            SubspaceIndex = subspaceIndex,
            RegionOffset = regionOffset,
            Length = length
        };
    }
}
