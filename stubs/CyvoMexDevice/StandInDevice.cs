/*
 * Stand-in for the HAWK kernel driver (Windows) and its Linux native library: a device, whose
 * binaries do not ship. It is a NativeHardwareBackend that answers the control codes the CyvoMex
 * jobs send, byte for byte in the driver's packet layouts, from state its creator loads: SMBus
 * controllers with SPD EEPROMs, DDR5 SPD hubs and DDR3/DDR4 thermal sensors behind their
 * addresses, CPUID leaves, MSRs, clock measurements, hardware-access bytes (PCI configuration,
 * physical memory, I/O ports), Intel MCHBAR bytes, AMD SMN registers and PMT tables, the SPD pages
 * and thermal registers a board management controller answers, and mainboard chips with their
 * registers. It decodes nothing: the project's code makes sense of what it returns. A code it does
 * not serve fails with "invalid function"; a device or register that was not loaded answers as
 * empty hardware does.
 */
using System.Runtime.InteropServices;
using CyvoMex.Core.Interop.Windows.Enums;
using CyvoMex.Core.Interop.Windows.Native;
using CyvoMex.Driver.Backends;
using CyvoMex.Driver.Interop;
using CyvoMex.Driver.Interop.Enums;
using CyvoMex.Driver.Interop.Structures;

namespace CyvoMexDevice;

public sealed class StandInDevice : NativeHardwareBackend
{
    private const int PagedEepromPageLength = 256;
    private const int HubPageLength = 128;
    private const byte DDR4PageZeroAddress = 0x36;
    private const byte DDR4PageOneAddress = 0x37;
    private const byte HubPageRegister = 0x0B;
    private const int BMCSPDPageLength = 128;

    /// <summary>
    /// The IPMI completion code "requested data not present", for a slot, page or register that
    /// was not loaded.
    /// </summary>
    private const byte BMCDataNotPresent = 0xCB;

    private static readonly uint SMBusRead = Code(InteropConstants.HAWK_IOCTL_SMBUS_BASE, IoControlAccess.Read);
    private static readonly uint SMBusIdentify = Code(InteropConstants.HAWK_IOCTL_SMBUS_BASE + 1, IoControlAccess.Read);
    private static readonly uint SMBusWrite = Code(InteropConstants.HAWK_IOCTL_SMBUS_BASE + 2, IoControlAccess.Write);
    private static readonly uint SMBusActivateExperimental = Code(InteropConstants.HAWK_IOCTL_SMBUS_BASE + 4, IoControlAccess.Write);
    private static readonly uint HardwareAccess = Code(InteropConstants.HAWK_IOCTL_CORE_BASE + 3, IoControlAccess.ReadWrite);
    private static readonly uint AmdPciConfigRead = Code(InteropConstants.HAWK_IOCTL_CPU_BASE + 2, IoControlAccess.Read);
    private static readonly uint AmdPmtConfiguration = Code(InteropConstants.HAWK_IOCTL_CPU_BASE + 3, IoControlAccess.Read);
    private static readonly uint AmdPmtRead = Code(InteropConstants.HAWK_IOCTL_CPU_BASE + 4, IoControlAccess.ReadWrite);
    private static readonly uint AmdSmnRead = Code(InteropConstants.HAWK_IOCTL_CPU_BASE + 5, IoControlAccess.Read);
    private static readonly uint Cpuid = Code(InteropConstants.HAWK_IOCTL_CPU_BASE + 8, IoControlAccess.Read);
    private static readonly uint IntelMchbarRead = Code(InteropConstants.HAWK_IOCTL_CPU_BASE + 15, IoControlAccess.Read);
    private static readonly uint MeasureClock = Code(InteropConstants.HAWK_IOCTL_CPU_BASE + 21, IoControlAccess.ReadWrite);
    private static readonly uint ReadMsr = Code(InteropConstants.HAWK_IOCTL_CPU_BASE + 24, IoControlAccess.Read);
    private static readonly uint WriteMsr = Code(InteropConstants.HAWK_IOCTL_CPU_BASE + 27, IoControlAccess.Write);
    private static readonly uint ReadMsrBatch = Code(InteropConstants.HAWK_IOCTL_CPU_BASE + 30, IoControlAccess.Read);
    private static readonly uint BMCSPDPageRead = Code(2150, IoControlAccess.Read);
    private static readonly uint BMCSPDThermalRead = Code(2151, IoControlAccess.Read);
    private static readonly uint MainboardChipDetect = Code(InteropConstants.HAWK_IOCTL_MAINBOARD_CHIP_BASE, IoControlAccess.Read);
    private static readonly uint MainboardChipIdentify = Code(InteropConstants.HAWK_IOCTL_MAINBOARD_CHIP_BASE + 1, IoControlAccess.Read);
    private static readonly uint MainboardChipRegisterAccess = Code(InteropConstants.HAWK_IOCTL_MAINBOARD_CHIP_BASE + 2, IoControlAccess.ReadWrite);

    /// <summary>
    /// Error codes as the driver reports them on Windows and the native library on Linux.
    /// </summary>
    private static readonly int NoDevice = OperatingSystem.IsWindows() ? 433 : 6;
    private static readonly int InvalidFunction = OperatingSystem.IsWindows() ? 1 : 25;
    private static readonly int InvalidParameter = OperatingSystem.IsWindows() ? 87 : 22;

    private readonly object _syncRoot = new();
    private readonly List<SMBusIdentificationResult> _smbusControllers = new();
    private readonly Dictionary<(uint Controller, ushort Address), SMBusDevice> _smbusDevices = new();
    private readonly Dictionary<uint, int> _ddr4Pages = new();
    private readonly Dictionary<(uint Leaf, uint Subleaf), uint[]> _cpuid = new();
    private readonly Dictionary<uint, ulong> _msrs = new();
    private readonly Dictionary<CPUClockMeasurementKind, (ulong Start, ulong End, ulong ElapsedNanoseconds)> _clockMeasurements = new();
    private readonly Dictionary<(DriverHardwareAccessSpace Space, ulong Address, ulong Offset), byte> _hardwareBytes = new();
    private readonly Dictionary<(byte Bus, byte Device, byte Function, ulong Offset), byte> _mchbarBytes = new();
    private readonly Dictionary<(uint HostBridge, uint Register), uint> _amdSmnValues = new();
    private readonly Dictionary<uint, CPUAmdPmtConfigurationPacket> _amdPmtConfigurations = new();
    private readonly Dictionary<(byte Bus, byte Device, byte Function), (uint Version, byte[] Table)> _amdPmtTables = new();
    private readonly Dictionary<byte, byte[]> _bmcSpdImages = new();
    private readonly Dictionary<(byte Slot, byte Register), byte[]> _bmcThermalRegisters = new();
    private readonly List<MainboardChipInfo> _mainboardChips = new();
    private readonly Dictionary<(uint Chip, MainboardChipRegisterSpace Space, byte Bank, byte Register), byte> _chipRegisters = new();
    private bool _disposed;

    public override bool IsAvailable => !_disposed;

    public override string ExtractedFilePath => string.Empty;

    /// <summary>
    /// Adds an SMBus controller to the identification list under the given driver index.
    /// </summary>
    public void AddSMBusController(uint index, SMBusType type, ushort vendorID, ushort deviceID, string name)
    {
        var nameBytes = new byte[32];
        System.Text.Encoding.ASCII.GetBytes(name, 0, Math.Min(name.Length, 31), nameBytes, 0);
        lock (_syncRoot)
            _smbusControllers.Add(new SMBusIdentificationResult
            {
                Descriptor = new SMBusDescriptor { Type = type, VendorID = vendorID, DeviceID = deviceID, Name = nameBytes },
                IsIOEnabled = true,
                DriverIndex = index
            });
    }

    /// <summary>
    /// Puts an SPD image behind a 7-bit SMBus address. A 1024-byte image sits in a DDR5 SPD hub
    /// (registers 0x00-0x7F, the EEPROM in eight 128-byte pages behind commands 0x80-0xFF, page
    /// selected by register 0x0B). A 512-byte image sits in a two-page EEPROM whose page is chosen
    /// for the whole bus by writes to 0x36 or 0x37, as DDR4 modules do. Smaller images are plain
    /// 256-byte EEPROMs, which also serve as the register file of a device such as a PMIC.
    /// </summary>
    public void AddSPDImage(uint controllerIndex, byte address, byte[] image)
    {
        lock (_syncRoot)
            _smbusDevices[(controllerIndex, address)] = new SMBusDevice((byte[])image.Clone(), image.Length == 1024);
    }

    public void LoadSPDImage(uint controllerIndex, byte address, string path) =>
        AddSPDImage(controllerIndex, address, File.ReadAllBytes(path));

    /// <summary>
    /// Takes the device at the address off the bus, as when a module is pulled.
    /// </summary>
    public void RemoveSMBusDevice(uint controllerIndex, byte address)
    {
        lock (_syncRoot)
            _smbusDevices.Remove((controllerIndex, address));
    }

    /// <summary>
    /// Sets a register of the DDR5 SPD hub at the address, such as its thermal sensor registers.
    /// </summary>
    public void SetSPDHubRegister(uint controllerIndex, byte address, byte register, byte value)
    {
        lock (_syncRoot)
            _smbusDevices[(controllerIndex, address)].Registers[register & 0x7F] = value;
    }

    /// <summary>
    /// Sets a 16-bit register of the DDR3/DDR4 thermal sensor at the address (0x18 plus the slot),
    /// adding the sensor on first use. Its registers are words addressed by number: a transfer from
    /// register n reads or writes whole registers, each high byte first as the sensor sends it.
    /// </summary>
    public void SetThermalSensorRegister(uint controllerIndex, byte address, byte register, ushort value)
    {
        lock (_syncRoot)
        {
            if (!_smbusDevices.TryGetValue((controllerIndex, address), out SMBusDevice? sensor))
                _smbusDevices[(controllerIndex, address)] = sensor = new SMBusDevice(new byte[512], false, true);
            sensor.Write(0, register, 0, (byte)(value >> 8));
            sensor.Write(0, register, 1, (byte)value);
        }
    }

    public void SetCPUID(uint leaf, uint subleaf, uint eax, uint ebx, uint ecx, uint edx)
    {
        lock (_syncRoot)
            _cpuid[(leaf, subleaf)] = new[] { eax, ebx, ecx, edx };
    }

    public void SetMSR(uint register, ulong value)
    {
        lock (_syncRoot)
            _msrs[register] = value;
    }

    /// <summary>
    /// Sets what a clock measurement of the kind returns: the counter at its start and end and the
    /// nanoseconds that passed between them.
    /// </summary>
    public void SetCPUClockMeasurement(CPUClockMeasurementKind kind, ulong timestampStart, ulong timestampEnd, ulong elapsedNanoseconds)
    {
        lock (_syncRoot)
            _clockMeasurements[kind] = (timestampStart, timestampEnd, elapsedNanoseconds);
    }

    /// <summary>
    /// Stores a little-endian value of the given byte length at an address and offset of one
    /// hardware-access space; a PCI configuration address is (bus &lt;&lt; 8) | (device &lt;&lt; 3) | function.
    /// </summary>
    public void SetHardwareAccessValue(DriverHardwareAccessSpace space, ulong address, uint offset, byte length, ulong value)
    {
        lock (_syncRoot)
            for (int index = 0; index < length; index++)
                _hardwareBytes[(space, address, offset + (ulong)index)] = (byte)(value >> (8 * index));
    }

    /// <summary>
    /// Stores a little-endian value in the MCHBAR aperture of the host bridge at bus, device and
    /// function.
    /// </summary>
    public void SetIntelMCHBARValue(byte bus, byte device, byte function, uint offset, byte length, ulong value)
    {
        lock (_syncRoot)
            for (int index = 0; index < length; index++)
                _mchbarBytes[(bus, device, function, offset + (ulong)index)] = (byte)(value >> (8 * index));
    }

    /// <summary>
    /// Sets a 32-bit AMD SMN register behind the host bridge; one that was not loaded reads as all
    /// ones.
    /// </summary>
    public void SetAmdSMNValue(uint hostBridgeIndex, uint register, uint value)
    {
        lock (_syncRoot)
            _amdSmnValues[(hostBridgeIndex, register)] = value;
    }

    /// <summary>
    /// Sets the PMT configuration the host bridge reports: the PCI function of the system
    /// management unit and its message, response and argument registers.
    /// </summary>
    public void SetAmdPMTConfiguration(uint hostBridgeIndex, byte bus, byte device, byte function, uint messageRegister, uint responseRegister, uint[] argumentRegisters)
    {
        var packet = CPUAmdPmtConfigurationPacket.Create(hostBridgeIndex);
        packet.Bus = bus;
        packet.Device = device;
        packet.Function = function;
        packet.MessageRegister = messageRegister;
        packet.ResponseRegister = responseRegister;
        packet.ArgumentRegisters = argumentRegisters.Concat(new uint[6]).Take(6).ToArray();
        lock (_syncRoot)
            _amdPmtConfigurations[hostBridgeIndex] = packet;
    }

    /// <summary>
    /// Sets the PMT table, with its version, that the system management unit at the PCI bus,
    /// device and function hands over.
    /// </summary>
    public void SetAmdPMTTable(byte bus, byte device, byte function, uint version, byte[] table)
    {
        lock (_syncRoot)
            _amdPmtTables[(bus, device, function)] = (version, (byte[])table.Clone());
    }

    /// <summary>
    /// Puts an SPD image behind a DIMM slot of the board management controller, which hands it out
    /// in 128-byte pages.
    /// </summary>
    public void AddBMCSPDImage(byte slot, byte[] image)
    {
        lock (_syncRoot)
            _bmcSpdImages[slot] = (byte[])image.Clone();
    }

    /// <summary>
    /// Sets the bytes the board management controller answers for a thermal register of the SPD
    /// hub in the slot.
    /// </summary>
    public void SetBMCSPDThermalRegister(byte slot, byte register, params byte[] response)
    {
        lock (_syncRoot)
            _bmcThermalRegisters[(slot, register)] = (byte[])response.Clone();
    }

    /// <summary>
    /// Adds a chip to the identification list; its ChipHandle addresses its registers.
    /// </summary>
    public void AddMainboardChip(MainboardChipInfo chip)
    {
        lock (_syncRoot)
            _mainboardChips.Add(chip);
    }

    public void SetMainboardChipRegister(uint chipHandle, MainboardChipRegisterSpace space, byte bank, byte register, byte value)
    {
        lock (_syncRoot)
            _chipRegisters[(chipHandle, space, bank, register)] = value;
    }

    public byte? GetMainboardChipRegister(uint chipHandle, MainboardChipRegisterSpace space, byte bank, byte register)
    {
        lock (_syncRoot)
            return _chipRegisters.TryGetValue((chipHandle, space, bank, register), out byte value) ? value : null;
    }

    public override bool TryControl(
        uint controlCode,
        nint inputBuffer,
        uint inputBufferSize,
        nint outputBuffer,
        uint outputBufferSize,
        out uint bytesReturned,
        out int errorCode)
    {
        bytesReturned = 0;
        errorCode = 0;
        if (_disposed)
        {
            errorCode = NoDevice;
            return false;
        }

        var request = new Request(inputBuffer, inputBufferSize, outputBuffer, outputBufferSize);
        lock (_syncRoot)
        {
            errorCode = controlCode switch
            {
                _ when controlCode == SMBusRead => Answer<SMBusTransferPacket>(request, ReadSMBus),
                _ when controlCode == SMBusWrite => Answer<SMBusTransferPacket>(request, WriteSMBus),
                _ when controlCode == SMBusIdentify => AnswerList(request, _smbusControllers),
                _ when controlCode == SMBusActivateExperimental => 0,
                _ when controlCode == Cpuid => Answer<CPUCpuidPacket>(request, ExecuteCpuid),
                _ when controlCode == MeasureClock => Answer<CPUClockMeasurementPacket>(request, ReadClockMeasurement),
                _ when controlCode == ReadMsr => Answer<CPUMsrPacket>(request, ReadMsrValue),
                _ when controlCode == WriteMsr => Answer<CPUMsrPacket>(request, WriteMsrValue),
                _ when controlCode == ReadMsrBatch => ReadMsrs(request),
                _ when controlCode == HardwareAccess => Answer<DriverHardwareAccessPacket>(request, AccessHardware),
                _ when controlCode == IntelMchbarRead => Answer<CPUIntelMchbarReadPacket>(request, ReadMchbar),
                _ when controlCode == AmdSmnRead => Answer<CPUAmdSmnPacket>(request, ReadAmdSmn),
                _ when controlCode == AmdPciConfigRead => Answer<CPUAmdPciConfigPacket>(request, ReadAmdPciConfig),
                _ when controlCode == AmdPmtConfiguration => Answer<CPUAmdPmtConfigurationPacket>(request, ReadAmdPmtConfiguration),
                _ when controlCode == AmdPmtRead => ReadAmdPmtTable(request),
                _ when controlCode == BMCSPDPageRead => AnswerBMC(request, ReadBMCSPDPage),
                _ when controlCode == BMCSPDThermalRead => AnswerBMC(request, (slot, register) => _bmcThermalRegisters.GetValueOrDefault((slot, register))),
                _ when controlCode == MainboardChipDetect => Reply(request, (uint)_mainboardChips.Count),
                _ when controlCode == MainboardChipIdentify => AnswerList(request, _mainboardChips),
                _ when controlCode == MainboardChipRegisterAccess => Answer<MainboardChipRegisterAccessPacket>(request, AccessChipRegister),
                _ => InvalidFunction
            };
            bytesReturned = request.BytesReturned;
        }

        return errorCode == 0;
    }

    public override void Dispose() => _disposed = true;

    private static uint Code(uint function, IoControlAccess access) =>
        Kernel32.CtlCode(InteropConstants.HAWK_DEVICE_TYPE, function, IoControlMethod.Buffered, access);

    /// <summary>
    /// Reads the request packet from the input buffer, lets the handler change it, and writes it
    /// back as the reply when the handler succeeds and the caller gave an output buffer.
    /// </summary>
    private static int Answer<T>(Request request, Func<T, (int Error, T Reply)> handler) where T : struct
    {
        int size = Marshal.SizeOf<T>();
        if (request.Input == nint.Zero || request.InputSize < size)
            return InvalidParameter;

        (int error, T reply) = handler(Marshal.PtrToStructure<T>(request.Input));
        return error == 0 && request.OutputSize > 0 ? Reply(request, reply) : error;
    }

    private static int Reply<T>(Request request, T reply) where T : struct
    {
        int size = Marshal.SizeOf<T>();
        if (request.Output == nint.Zero || request.OutputSize < size)
            return InvalidParameter;

        Marshal.StructureToPtr(reply, request.Output, false);
        request.BytesReturned = (uint)size;
        return 0;
    }

    /// <summary>
    /// A call without an output buffer learns the size the list needs, with "more data" when the
    /// list is not empty; a call with a large enough buffer receives every entry.
    /// </summary>
    private static int AnswerList<T>(Request request, List<T> entries) where T : struct
    {
        int entryLength = Marshal.SizeOf<T>();
        request.BytesReturned = (uint)(entries.Count * entryLength);
        if (entries.Count == 0)
            return 0;
        if (request.OutputSize < request.BytesReturned)
            return WinError.MORE_DATA;

        for (int index = 0; index < entries.Count; index++)
            Marshal.StructureToPtr(entries[index], request.Output + index * entryLength, false);
        return 0;
    }

    private (int, SMBusTransferPacket) ReadSMBus(SMBusTransferPacket packet)
    {
        if (packet.Length is 0 or > InteropConstants.SMBUS_TRANSFER_MAX_LENGTH)
            return (InvalidParameter, packet);

        byte[] data = new byte[InteropConstants.SMBUS_TRANSFER_MAX_LENGTH];
        int length = packet.AccessKind == SMBusTransferAccessKind.ReceiveByte ? 1 : packet.Length;
        if (_smbusDevices.TryGetValue((packet.Index, packet.Address), out SMBusDevice? device))
        {
            int command = packet.AccessKind == SMBusTransferAccessKind.ReceiveByte ? device.Pointer : packet.Command;
            for (int index = 0; index < length; index++)
                data[index] = device.Read(GetDDR4Page(packet.Index), command, index);
            device.Pointer = (command + length) & 0xFF;
        }
        else if (!IsDDR4PageDeviceAnswering(packet.Index, packet.Address, packet.AccessKind))
        {
            return (NoDevice, packet);
        }

        if (packet.Flags == SMBusTransferFlags.WordSwap && length == 2)
            (data[0], data[1]) = (data[1], data[0]);

        packet.Data = data;
        packet.Length = (ushort)length;
        return (0, packet);
    }

    private (int, SMBusTransferPacket) WriteSMBus(SMBusTransferPacket packet)
    {
        if (packet.Length > InteropConstants.SMBUS_TRANSFER_MAX_LENGTH)
            return (InvalidParameter, packet);

        if (_smbusDevices.TryGetValue((packet.Index, packet.Address), out SMBusDevice? device))
        {
            for (int index = 0; index < packet.Length; index++)
                device.Write(GetDDR4Page(packet.Index), packet.Command, index, packet.Data[index]);
            device.Pointer = (packet.Command + packet.Length) & 0xFF;
            return (0, packet);
        }

        if (packet.Address is DDR4PageZeroAddress or DDR4PageOneAddress && HasPagedEeprom(packet.Index))
        {
            _ddr4Pages[packet.Index] = packet.Address - DDR4PageZeroAddress;
            return (0, packet);
        }

        return (NoDevice, packet);
    }

    /// <summary>
    /// On a bus with two-page EEPROMs, addresses 0x30-0x35 answer a receive, and 0x36 answers only
    /// while page 0 is selected.
    /// </summary>
    private bool IsDDR4PageDeviceAnswering(uint controllerIndex, ushort address, SMBusTransferAccessKind accessKind) =>
        accessKind == SMBusTransferAccessKind.ReceiveByte &&
        HasPagedEeprom(controllerIndex) &&
        (address is >= 0x30 and <= 0x35 || (address == DDR4PageZeroAddress && GetDDR4Page(controllerIndex) == 0));

    private bool HasPagedEeprom(uint controllerIndex) =>
        _smbusDevices.Any(entry => entry.Key.Controller == controllerIndex && entry.Value.IsPagedEeprom);

    private int GetDDR4Page(uint controllerIndex) => _ddr4Pages.GetValueOrDefault(controllerIndex);

    /// <summary>
    /// A leaf that was not loaded reads as zeros, as leaves above the processor's maximum do.
    /// </summary>
    private (int, CPUCpuidPacket) ExecuteCpuid(CPUCpuidPacket packet)
    {
        uint[] registers = _cpuid.GetValueOrDefault((packet.Leaf, packet.Subleaf)) ?? new uint[4];
        packet.Eax = registers[0];
        packet.Ebx = registers[1];
        packet.Ecx = registers[2];
        packet.Edx = registers[3];
        return (0, packet);
    }

    /// <summary>
    /// An MSR that was not loaded faults, so the read fails.
    /// </summary>
    private (int, CPUMsrPacket) ReadMsrValue(CPUMsrPacket packet)
    {
        if (!_msrs.TryGetValue(packet.Register, out ulong value))
            return (InvalidParameter, packet);

        packet.Value = value;
        return (0, packet);
    }

    private (int, CPUMsrPacket) WriteMsrValue(CPUMsrPacket packet)
    {
        _msrs[packet.Register] = packet.Value;
        return (0, packet);
    }

    /// <summary>
    /// A kind of measurement that was not loaded is not supported, so the request fails.
    /// </summary>
    private (int, CPUClockMeasurementPacket) ReadClockMeasurement(CPUClockMeasurementPacket packet)
    {
        if (!_clockMeasurements.TryGetValue(packet.Kind, out var measurement))
            return (InvalidParameter, packet);

        (packet.TimestampStart, packet.TimestampEnd, packet.ElapsedNanoseconds) = measurement;
        return (0, packet);
    }

    /// <summary>
    /// Fills each slot after the batch header in place; one unknown MSR fails the whole batch.
    /// </summary>
    private int ReadMsrs(Request request)
    {
        if (request.Input == nint.Zero || request.Output == nint.Zero)
            return InvalidParameter;

        var header = Marshal.PtrToStructure<CPUMsrReadBatchHeader>(request.Input);
        int headerSize = Marshal.SizeOf<CPUMsrReadBatchHeader>();
        int slotSize = Marshal.SizeOf<CPUMsrReadResult>();
        if (request.InputSize < headerSize + header.Count * slotSize || request.OutputSize < request.InputSize)
            return InvalidParameter;

        var slots = new CPUMsrReadResult[header.Count];
        for (int index = 0; index < slots.Length; index++)
        {
            slots[index] = Marshal.PtrToStructure<CPUMsrReadResult>(request.Input + headerSize + index * slotSize);
            if (!_msrs.TryGetValue(slots[index].Register, out slots[index].Value))
                return InvalidParameter;
        }

        Marshal.StructureToPtr(header, request.Output, false);
        for (int index = 0; index < slots.Length; index++)
            Marshal.StructureToPtr(slots[index], request.Output + headerSize + index * slotSize, false);
        request.BytesReturned = request.InputSize;
        return 0;
    }

    /// <summary>
    /// Reads and writes Length little-endian bytes at Address plus Offset; a byte nobody loaded
    /// reads as 0xFF, as from an unclaimed bus. SMI calls are not served.
    /// </summary>
    private (int, DriverHardwareAccessPacket) AccessHardware(DriverHardwareAccessPacket packet)
    {
        if (packet.Space is DriverHardwareAccessSpace.SmiCall or DriverHardwareAccessSpace.Unknown || packet.Length is 0 or > 8)
            return (InvalidParameter, packet);

        if (packet.Operation == DriverHardwareAccessOperation.Write)
        {
            SetHardwareAccessValue(packet.Space, packet.Address, packet.Offset, packet.Length, packet.Value);
            return (0, packet);
        }

        packet.Value = ReadHardwareBytes(packet.Space, packet.Address, packet.Offset, packet.Length);
        return (0, packet);
    }

    private ulong ReadHardwareBytes(DriverHardwareAccessSpace space, ulong address, ulong offset, int length) =>
        ReadBytes(index => _hardwareBytes.GetValueOrDefault((space, address, offset + (ulong)index), (byte)0xFF), length);

    private (int, CPUIntelMchbarReadPacket) ReadMchbar(CPUIntelMchbarReadPacket packet)
    {
        if (packet.Width is not (1 or 2 or 4 or 8))
            return (InvalidParameter, packet);

        packet.Value = ReadBytes(index => _mchbarBytes.GetValueOrDefault((packet.Bus, packet.Device, packet.Function, packet.Offset + (ulong)index), (byte)0xFF), packet.Width);
        return (0, packet);
    }

    private (int, CPUAmdSmnPacket) ReadAmdSmn(CPUAmdSmnPacket packet)
    {
        packet.Value = _amdSmnValues.GetValueOrDefault((packet.HostBridgeIndex, packet.Register), 0xFFFFFFFFu);
        return (0, packet);
    }

    /// <summary>
    /// Reads the same PCI configuration space as hardware access, at address
    /// (bus &lt;&lt; 8) | (device &lt;&lt; 3) | function.
    /// </summary>
    private (int, CPUAmdPciConfigPacket) ReadAmdPciConfig(CPUAmdPciConfigPacket packet)
    {
        if (packet.Width is not (1 or 2 or 4))
            return (InvalidParameter, packet);

        ulong address = ((ulong)packet.Bus << 8) | ((ulong)packet.Device << 3) | packet.Function;
        packet.Value = (uint)ReadHardwareBytes(DriverHardwareAccessSpace.PciConfiguration, address, packet.Offset, packet.Width);
        return (0, packet);
    }

    private (int, CPUAmdPmtConfigurationPacket) ReadAmdPmtConfiguration(CPUAmdPmtConfigurationPacket packet) =>
        _amdPmtConfigurations.TryGetValue(packet.HostBridgeIndex, out CPUAmdPmtConfigurationPacket configuration)
            ? (0, configuration)
            : (NoDevice, packet);

    /// <summary>
    /// Answers the request header with the table's version and length, followed by the table in
    /// the same buffer.
    /// </summary>
    private int ReadAmdPmtTable(Request request)
    {
        int headerSize = Marshal.SizeOf<CPUAmdPmtReadPacket>();
        if (request.Input == nint.Zero || request.InputSize < headerSize)
            return InvalidParameter;

        var packet = Marshal.PtrToStructure<CPUAmdPmtReadPacket>(request.Input);
        if (!_amdPmtTables.TryGetValue((packet.Bus, packet.Device, packet.Function), out var table))
            return NoDevice;
        if (request.Output == nint.Zero || request.OutputSize < headerSize + table.Table.Length)
            return InvalidParameter;

        packet.TableVersion = table.Version;
        packet.TableLength = packet.BytesReturned = (uint)table.Table.Length;
        Marshal.StructureToPtr(packet, request.Output, false);
        Marshal.Copy(table.Table, 0, request.Output + headerSize, table.Table.Length);
        request.BytesReturned = (uint)(headerSize + table.Table.Length);
        return 0;
    }

    /// <summary>
    /// Answers a request to the board management controller whose first two request bytes name
    /// the slot and the page or register: with the loaded bytes, or with "data not present".
    /// </summary>
    private static int AnswerBMC(Request request, Func<byte, byte, byte[]?> lookup)
    {
        int size = Marshal.SizeOf<IPMIMonitoringPacket>();
        if (request.Input == nint.Zero || request.InputSize < size)
            return InvalidParameter;

        var packet = Marshal.PtrToStructure<IPMIMonitoringPacket>(request.Input);
        if (packet.RequestLength < 2)
            return InvalidParameter;

        byte[]? response = lookup(packet.Request[0], packet.Request[1]);
        packet.CompletionCode = response is null ? BMCDataNotPresent : (byte)0;
        packet.ResponseLength = (uint)(response?.Length ?? 0);
        response?.CopyTo(packet.Response, 0);
        return Reply(request, packet);
    }

    private byte[]? ReadBMCSPDPage(byte slot, byte page) =>
        _bmcSpdImages.TryGetValue(slot, out byte[]? image) && (page + 1) * BMCSPDPageLength <= image.Length
            ? image[(page * BMCSPDPageLength)..((page + 1) * BMCSPDPageLength)]
            : null;

    /// <summary>
    /// Registers are kept per chip, space and bank; without UseBank the access goes to bank 0. An
    /// unknown chip handle fails, an unset register reads as 0xFF.
    /// </summary>
    private (int, MainboardChipRegisterAccessPacket) AccessChipRegister(MainboardChipRegisterAccessPacket packet)
    {
        if (!_mainboardChips.Any(chip => chip.ChipHandle == packet.ChipIndex))
            return (NoDevice, packet);

        byte bank = (packet.Flags & MainboardChipRegisterAccessFlags.UseBank) != 0 ? packet.Bank : (byte)0;
        var key = (packet.ChipIndex, packet.Space, bank, packet.Register);
        if (packet.Operation == MainboardChipRegisterOperation.Write)
            _chipRegisters[key] = packet.Value;
        else
            packet.Value = _chipRegisters.GetValueOrDefault(key, (byte)0xFF);
        return (0, packet);
    }

    private static ulong ReadBytes(Func<int, byte> readByte, int length)
    {
        ulong value = 0;
        for (int index = 0; index < length; index++)
            value |= (ulong)readByte(index) << (8 * index);
        return value;
    }

    private sealed class Request
    {
        public Request(nint input, uint inputSize, nint output, uint outputSize)
        {
            Input = input;
            InputSize = inputSize;
            Output = output;
            OutputSize = outputSize;
        }

        public nint Input { get; }
        public uint InputSize { get; }
        public nint Output { get; }
        public uint OutputSize { get; }
        public uint BytesReturned { get; set; }
    }

    /// <summary>
    /// One device on an SMBus: an EEPROM (paged by the bus for 512-byte images), a DDR5 SPD hub
    /// with its register file, which reports the hub device type 0x5118 in registers 0 and 1, or a
    /// thermal sensor whose 16-bit register n sits at bytes 2n (high) and 2n + 1 (low).
    /// </summary>
    private sealed class SMBusDevice
    {
        private readonly byte[] _image;

        public SMBusDevice(byte[] image, bool isHub, bool hasWordRegisters = false)
        {
            _image = image;
            IsHub = isHub;
            HasWordRegisters = hasWordRegisters;
            if (isHub)
            {
                Registers[0] = 0x51;
                Registers[1] = 0x18;
            }
        }

        public bool IsHub { get; }
        public bool HasWordRegisters { get; }
        public bool IsPagedEeprom => !IsHub && !HasWordRegisters && _image.Length > PagedEepromPageLength;
        public byte[] Registers { get; } = new byte[128];
        public int Pointer { get; set; }

        public byte Read(int busPage, int command, int index)
        {
            int offset = Locate(busPage, command, index, out bool isRegister);
            return isRegister ? Registers[offset] : offset < _image.Length ? _image[offset] : (byte)0xFF;
        }

        public void Write(int busPage, int command, int index, byte value)
        {
            int offset = Locate(busPage, command, index, out bool isRegister);
            if (isRegister)
                Registers[offset] = value;
            else if (offset < _image.Length)
                _image[offset] = value;
        }

        private int Locate(int busPage, int command, int index, out bool isRegister)
        {
            isRegister = false;
            if (HasWordRegisters)
                return 2 * (command & 0xFF) + index;

            command = (command + index) & 0xFF;
            isRegister = IsHub && command < 0x80;
            if (IsHub)
                return isRegister ? command : (Registers[HubPageRegister] & 0x07) * HubPageLength + (command & 0x7F);
            return (IsPagedEeprom ? busPage * PagedEepromPageLength : 0) + command;
        }
    }
}
