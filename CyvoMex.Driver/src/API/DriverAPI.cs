/*
 * Wraps a hardware-monitoring driver's control interface in static Try methods. Each method builds
 * a request packet, takes the hardware lock for the bus it touches, sends the packet through the
 * backend's observed control call and checks the reply before it hands back a value. Shared
 * helpers carry each family: TryExecuteCPUIoctl and TryExecuteCPUBlockRead marshal CPU packets
 * under the CPU lock, TryExecuteGPUIoctl does the same under the PCI lock, and TryHardwareAccess
 * picks a lock from the packet's address space. Every failure ends as a DriverIoctlFailure, which
 * comes from the backend call, from ReportInvalidIoctlResponse when a reply is short or does not
 * echo its request, or from a lock timeout. Control codes are computed once into static fields,
 * all with the same device type and the buffered transfer method.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using CyvoMex.Core.Interop.Windows.Enums;
using CyvoMex.Core.Interop.Windows.Native;
using OperatingSystem = CyvoMex.Core.Platform.OperatingSystem;
using CyvoMex.Driver.Backends;
using CyvoMex.Driver.Backends.Linux;
using CyvoMex.Driver.Interop;
using CyvoMex.Driver.Interop.Enums;
using CyvoMex.Driver.Interop.Models;
using CyvoMex.Driver.Interop.Structures;
using CyvoMex.Driver.Models;
using CyvoMex.Driver.Logging;
using CyvoMex.Driver.Synchronization;

namespace CyvoMex.Driver.API
{
    /// <summary>
    /// Defines the <see cref="DriverAPI"/> class.
    /// </summary>
    public static class DriverAPI
    {
        /// <summary>
        /// Longest device path, in characters, that the thermal zone read accepts. With the
        /// terminator added, the request buffer holds at most 512 UTF-16 characters, which is 1024
        /// bytes.
        /// </summary>
        private const int MaximumThermalZonePathLength = 511;
        /// <summary>
        /// Suffix a thermal zone path must end with, compared without regard to case. A path
        /// without it is rejected before any buffer is allocated.
        /// </summary>
        private const string ThermalZoneInterfaceSuffix = "#{4afa3d51-74a7-11d0-be5e-00a0c9062857}";
        #region IOCTL Control Values

        // ACPI
        private static readonly uint IOCTL_ACPI_THERMAL_TEMPERATURE_READ =
            Kernel32.CtlCode(InteropConstants.HAWK_DEVICE_TYPE, InteropConstants.HAWK_IOCTL_ACPI_THERMAL_BASE, IoControlMethod.Buffered, IoControlAccess.Read);

        // CPU
        // AMD
        private static readonly uint IOCTL_CPU_AMD_FCH_READ =
            CreateCPUIoctl(0, IoControlAccess.Read);

        /// <summary>
        /// Each CPU code comes from CreateCPUIoctl, which adds the offset to function 2112, so this
        /// write uses function 2113. Two entries given the same offset would differ only in their
        /// access bits.
        /// </summary>
        private static readonly uint IOCTL_CPU_AMD_FCH_WRITE =
            CreateCPUIoctl(1, IoControlAccess.Write);

        /// <summary>
        /// Offset 2 gives function 2114. The reply value is read back out of the packet by
        /// TryReadAmdPciConfig.
        /// </summary>
        private static readonly uint IOCTL_CPU_AMD_PCI_CONFIG_READ =
            CreateCPUIoctl(2, IoControlAccess.Read);

        /// <summary>
        /// The configuration read carries an ArgumentRegisters array that NormalizeCPUPacket
        /// resizes to six entries before marshaling.
        /// </summary>
        private static readonly uint IOCTL_CPU_AMD_PMT_CONFIGURATION =
            CreateCPUIoctl(3, IoControlAccess.Read);

        /// <summary>
        /// Marked read-write. The access value is folded into the 32-bit code by CtlCode, so
        /// changing it here produces a different control code.
        /// </summary>
        private static readonly uint IOCTL_CPU_AMD_PMT_READ =
            CreateCPUIoctl(4, IoControlAccess.ReadWrite);

        /// <summary>
        /// Largest number of registers TryReadMSRs accepts in one call. The batch request is a
        /// header followed by one result slot per register and is built on the stack, so this cap
        /// also bounds the stack allocation.
        /// </summary>
        public const int MaximumMSRReadBatchCount = 16;

        /// <summary>
        /// Data area, in bytes, that the PMT read asks for after the packet header. It is passed as
        /// the block length, so it must stay within TryExecuteCPUBlockRead's accepted range of 1 to
        /// 16384.
        /// </summary>
        private const uint AmdPmtMaximumTableLength = 7424;

        /// <summary>
        /// SMN read and write share the same packet type. The read sends a zero value and takes the
        /// reply value, and the write sends the caller's value and expects no output.
        /// </summary>
        private static readonly uint IOCTL_CPU_AMD_SMN_READ =
            CreateCPUIoctl(5, IoControlAccess.Read);

        private static readonly uint IOCTL_CPU_AMD_SMN_WRITE =
            CreateCPUIoctl(6, IoControlAccess.Write);

        /// <summary>
        /// The SMU command sends and receives a full packet. Its Arguments array is padded or
        /// trimmed to six entries by NormalizeCPUPacket.
        /// </summary>
        private static readonly uint IOCTL_CPU_AMD_SMU_COMMAND =
            CreateCPUIoctl(7, IoControlAccess.ReadWrite);

        // Intel
        private static readonly uint IOCTL_CPU_CPUID =
            CreateCPUIoctl(8, IoControlAccess.Read);

        /// <summary>
        /// Each mailbox family has a read code and a write code with neighbouring offsets. Both are
        /// sent through TryExecuteCPUIoctl with an output buffer.
        /// </summary>
        private static readonly uint IOCTL_CPU_INTEL_BIOS_MAILBOX_READ =
            CreateCPUIoctl(9, IoControlAccess.Read);

        private static readonly uint IOCTL_CPU_INTEL_BIOS_MAILBOX_WRITE =
            CreateCPUIoctl(10, IoControlAccess.Write);

        private static readonly uint IOCTL_CPU_INTEL_DMR_MAILBOX_READ =
            CreateCPUIoctl(11, IoControlAccess.Read);

        private static readonly uint IOCTL_CPU_INTEL_DMR_MAILBOX_WRITE =
            CreateCPUIoctl(12, IoControlAccess.Write);

        /// <summary>
        /// The MCHBAR mailbox uses offsets 13 and 14, and the plain MCHBAR read uses offset 15,
        /// which gives function 2127.
        /// </summary>
        private static readonly uint IOCTL_CPU_INTEL_MCHBAR_MAILBOX_READ =
            CreateCPUIoctl(13, IoControlAccess.Read);

        private static readonly uint IOCTL_CPU_INTEL_MCHBAR_MAILBOX_WRITE =
            CreateCPUIoctl(14, IoControlAccess.Write);

        private static readonly uint IOCTL_CPU_INTEL_MCHBAR_READ =
            CreateCPUIoctl(15, IoControlAccess.Read);

        /// <summary>
        /// Both OC mailbox codes are marked read-write. Their packet's Reserved field is forced to
        /// three bytes by NormalizeCPUPacket.
        /// </summary>
        private static readonly uint IOCTL_CPU_INTEL_OC_MAILBOX_READ =
            CreateCPUIoctl(16, IoControlAccess.ReadWrite);

        private static readonly uint IOCTL_CPU_INTEL_OC_MAILBOX_WRITE =
            CreateCPUIoctl(17, IoControlAccess.ReadWrite);

        private static readonly uint IOCTL_CPU_INTEL_PCI_MAILBOX_READ =
            CreateCPUIoctl(18, IoControlAccess.Read);

        private static readonly uint IOCTL_CPU_INTEL_PCI_MAILBOX_WRITE =
            CreateCPUIoctl(19, IoControlAccess.Write);

        /// <summary>
        /// The sideband read is the only code here whose wrapper forces the packet's Operation
        /// field to Read before sending.
        /// </summary>
        private static readonly uint IOCTL_CPU_INTEL_SIDEBAND_READ =
            CreateCPUIoctl(20, IoControlAccess.Read);

        // Clock Measurement
        private static readonly uint IOCTL_CPU_MEASURE_CLOCK =
            CreateCPUIoctl(21, IoControlAccess.ReadWrite);

        /// <summary>
        /// The PCCT read returns a variable-length region after the packet header. It therefore
        /// goes through TryExecuteCPUBlockRead rather than the fixed-size path.
        /// </summary>
        private static readonly uint IOCTL_CPU_PCCT_READ =
            CreateCPUIoctl(22, IoControlAccess.Read);

        private static readonly uint IOCTL_CPU_AMD_LEGACY_THERMTRIP_READ =
            CreateCPUIoctl(23, IoControlAccess.ReadWrite);

        /// <summary>
        /// Single-register MSR read. The batch variant below uses its own code and request layout.
        /// </summary>
        private static readonly uint IOCTL_CPU_READ_MSR =
            CreateCPUIoctl(24, IoControlAccess.Read);

        /// <summary>
        /// The batch MSR read uses offset 30, which gives function 2142. Offsets 25 to 29 belong to
        /// the codes that follow, so the next unused offset after this one is 31.
        /// </summary>
        private static readonly uint IOCTL_CPU_READ_MSR_BATCH =
            CreateCPUIoctl(30, IoControlAccess.Read);

        /// <summary>
        /// The clear is sent with an output buffer, so it must return a full packet just as the
        /// TPMI read does.
        /// </summary>
        private static readonly uint IOCTL_CPU_TPMI_CLEAR =
            CreateCPUIoctl(25, IoControlAccess.Write);

        private static readonly uint IOCTL_CPU_TPMI_READ =
            CreateCPUIoctl(26, IoControlAccess.Read);

        private static readonly uint IOCTL_CPU_WRITE_MSR =
            CreateCPUIoctl(27, IoControlAccess.Write);

        private static readonly uint IOCTL_CPU_AMD_LEGACY_CSTATE_READ =
            CreateCPUIoctl(28, IoControlAccess.ReadWrite);

        /// <summary>
        /// Offset 29 gives function 2141. The packet comes from CPUIntelPchTemperaturePacket.Create
        /// with no arguments.
        /// </summary>
        private static readonly uint IOCTL_CPU_INTEL_PCH_TEMPERATURE_READ =
            CreateCPUIoctl(29, IoControlAccess.Read);

        // Driver
        private static readonly uint IOCTL_GET_VERSION =
            Kernel32.CtlCode(InteropConstants.HAWK_DEVICE_TYPE, InteropConstants.HAWK_IOCTL_CORE_BASE + 1, IoControlMethod.Buffered, IoControlAccess.Read);

        /// <summary>
        /// Initialization is sent with no input and returns a DriverInitializationResult.
        /// TryInitialize checks its size, version, state and status.
        /// </summary>
        private static readonly uint IOCTL_HAWK_INITIALIZE =
            Kernel32.CtlCode(InteropConstants.HAWK_DEVICE_TYPE, InteropConstants.HAWK_IOCTL_CORE_BASE + 2, IoControlMethod.Buffered, IoControlAccess.ReadWrite);

        /// <summary>
        /// Generic hardware access code used by TryHardwareAccessUnlocked for every
        /// DriverHardwareAccessSpace, SMI calls included. TryHardwareAccess chooses the lock for
        /// each space before this code is sent.
        /// </summary>
        private static readonly uint IOCTL_HAWK_HARDWARE_ACCESS =
            Kernel32.CtlCode(InteropConstants.HAWK_DEVICE_TYPE, InteropConstants.HAWK_IOCTL_CORE_BASE + 3, IoControlMethod.Buffered, IoControlAccess.ReadWrite);

        // SMBus
        private const int SMBusSnapshotMaximumAttempts = 4;

        /// <summary>
        /// SMBus codes use fixed function numbers from 2208 upward, not a helper offset.
        /// SMBusSnapshotMaximumAttempts above caps how many probe-and-fetch rounds the
        /// identification reader makes.
        /// </summary>
        private static readonly uint IOCTL_SMB_GET =
            Kernel32.CtlCode(InteropConstants.HAWK_DEVICE_TYPE, InteropConstants.HAWK_IOCTL_SMBUS_BASE, IoControlMethod.Buffered, IoControlAccess.Read);

        /// <summary>
        /// Identify and candidates share one reader, TryReadSMBusIdentificationResults, and return
        /// the same entry layout. Only the control code differs.
        /// </summary>
        private static readonly uint IOCTL_SMB_IDENTIFY =
            Kernel32.CtlCode(InteropConstants.HAWK_DEVICE_TYPE, InteropConstants.HAWK_IOCTL_SMBUS_BASE + 1, IoControlMethod.Buffered, IoControlAccess.Read);

        private static readonly uint IOCTL_SMB_SET =
            Kernel32.CtlCode(InteropConstants.HAWK_DEVICE_TYPE, InteropConstants.HAWK_IOCTL_SMBUS_BASE + 2, IoControlMethod.Buffered, IoControlAccess.Write);

        private static readonly uint IOCTL_SMB_CANDIDATES =
            Kernel32.CtlCode(InteropConstants.HAWK_DEVICE_TYPE, InteropConstants.HAWK_IOCTL_SMBUS_BASE + 3, IoControlMethod.Buffered, IoControlAccess.Read);

        /// <summary>
        /// Sent with no input and no output buffer. TryActivateExperimentalSMBusControllers relies
        /// only on whether the call succeeds.
        /// </summary>
        private static readonly uint IOCTL_SMB_ACTIVATE_EXPERIMENTAL =
            Kernel32.CtlCode(InteropConstants.HAWK_DEVICE_TYPE, InteropConstants.HAWK_IOCTL_SMBUS_BASE + 4, IoControlMethod.Buffered, IoControlAccess.Write);

        // EC
        private static readonly uint IOCTL_EMBEDDED_CONTROLLER_MMIO_READ =
            CreateEmbeddedControllerIoctl(0, IoControlAccess.Read);

        /// <summary>
        /// EC codes come from CreateEmbeddedControllerIoctl, which adds the offset to function
        /// 2144, so this command code uses 2145. Offset 4 would give 2148, the function
        /// IOCTL_IPMI_READ already uses, and the table skips that offset.
        /// </summary>
        private static readonly uint IOCTL_EMBEDDED_CONTROLLER_COMMAND =
            CreateEmbeddedControllerIoctl(1, IoControlAccess.ReadWrite);

        private static readonly uint IOCTL_EMBEDDED_CONTROLLER_GIGABYTE_ITE_CONTROL =
            CreateEmbeddedControllerIoctl(2, IoControlAccess.ReadWrite);

        /// <summary>
        /// The EC sensor read returns packets whose Data must be exactly 32 bytes before either
        /// reader accepts them.
        /// </summary>
        private static readonly uint IOCTL_EMBEDDED_CONTROLLER_CHROMEOS_READ =
            CreateEmbeddedControllerIoctl(3, IoControlAccess.Read);

        // GPU
        private static readonly uint IOCTL_GPU_NVIDIA_THERMAL_REGISTERS_READ =
            CreateGPUIoctl(0, IoControlAccess.Read);

        /// <summary>
        /// GPU codes add their offset to function 2240 in CreateGPUIoctl, so this I2C read uses
        /// 2241.
        /// </summary>
        private static readonly uint IOCTL_GPU_NVIDIA_I2C_READ =
            CreateGPUIoctl(1, IoControlAccess.Read);

        private static readonly uint IOCTL_GPU_NVIDIA_MEMORY_TEMPERATURE_READ =
            CreateGPUIoctl(2, IoControlAccess.Read);

        private static readonly uint IOCTL_GPU_AMD_MEMORY_TEMPERATURE_READ =
            CreateGPUIoctl(3, IoControlAccess.Read);

        /// <summary>
        /// Offset 4 gives function 2244. Its wrapper is the only GPU read that resets the packet to
        /// default on failure.
        /// </summary>
        private static readonly uint IOCTL_GPU_AMD_CEDAR_TELEMETRY_READ =
            CreateGPUIoctl(4, IoControlAccess.Read);

        // IPMI
        private static readonly uint IOCTL_IPMI_READ =
            Kernel32.CtlCode(InteropConstants.HAWK_DEVICE_TYPE, 2148u, IoControlMethod.Buffered, IoControlAccess.Read);
        /// <summary>
        /// The two adapter-specific IPMI routes use functions 2150 and 2151, which equal the EC
        /// base 2144 plus 6 and 7. Giving those offsets to EC codes would produce the same numbers.
        /// </summary>
        private static readonly uint IOCTL_IPMI_H13SRA_SPD_READ =
            Kernel32.CtlCode(InteropConstants.HAWK_DEVICE_TYPE, 2150u, IoControlMethod.Buffered, IoControlAccess.Read);
        /// <summary>
        /// Number of bytes a successful SPD page response must carry. TryReadIPMIPacket rejects a
        /// completion-code-zero reply whose length differs.
        /// </summary>
        private const int H13SRASpdPageLength = 128;
        /// <summary>
        /// The thermal register route expects a reply length of one or two bytes, depending on the
        /// register, as mapped in TryReadH13SRASpdThermalRegister.
        /// </summary>
        private static readonly uint IOCTL_IPMI_H13SRA_SPD_THERMAL_READ =
            Kernel32.CtlCode(InteropConstants.HAWK_DEVICE_TYPE, 2151u, IoControlMethod.Buffered, IoControlAccess.Read);

        /// <summary>
        /// Declared internal rather than private, so other code in the assembly can use it. Offset
        /// 5 gives function 2149.
        /// </summary>
        internal static readonly uint IOCTL_EMBEDDED_CONTROLLER_LENOVO_LEGION_CONTROL =
            CreateEmbeddedControllerIoctl(5, IoControlAccess.ReadWrite);

        // Mainboard Chip
        private static readonly uint IOCTL_MAINBOARD_CHIP_DETECT =
            Kernel32.CtlCode(InteropConstants.HAWK_DEVICE_TYPE, InteropConstants.HAWK_IOCTL_MAINBOARD_CHIP_BASE, IoControlMethod.Buffered, IoControlAccess.Read);

        /// <summary>
        /// Identification uses the same two-phase size probe and fetch as the SMBus snapshot, under
        /// the ISA bus lock.
        /// </summary>
        private static readonly uint IOCTL_MAINBOARD_CHIP_IDENTIFY =
            Kernel32.CtlCode(InteropConstants.HAWK_DEVICE_TYPE, InteropConstants.HAWK_IOCTL_MAINBOARD_CHIP_BASE + 1, IoControlMethod.Buffered, IoControlAccess.Read);

        /// <summary>
        /// One code serves both register reads and writes. The packet's operation field selects the
        /// direction.
        /// </summary>
        private static readonly uint IOCTL_MAINBOARD_CHIP_REGISTER_ACCESS =
            Kernel32.CtlCode(InteropConstants.HAWK_DEVICE_TYPE, InteropConstants.HAWK_IOCTL_MAINBOARD_CHIP_BASE + 2, IoControlMethod.Buffered, IoControlAccess.ReadWrite);

        private static readonly uint IOCTL_MAINBOARD_CHIP_CONFIGURATION_READ =
            Kernel32.CtlCode(InteropConstants.HAWK_DEVICE_TYPE, InteropConstants.HAWK_IOCTL_MAINBOARD_CHIP_BASE + 3, IoControlMethod.Buffered, IoControlAccess.Read);
        /// <summary>
        /// Number of probe and fetch rounds the mainboard identification reader makes before it
        /// returns the last retryable failure.
        /// </summary>
        private const int MainboardChipSnapshotMaximumAttempts = 4;

        /// <summary>
        /// Sent by TryControlMainboardChipConfiguration for both configuration control operations,
        /// with the operation carried in the packet.
        /// </summary>
        private static readonly uint IOCTL_MAINBOARD_CHIP_CONFIGURATION_CTRL =
            Kernel32.CtlCode(InteropConstants.HAWK_DEVICE_TYPE, InteropConstants.HAWK_IOCTL_MAINBOARD_CHIP_BASE + 4, IoControlMethod.Buffered, IoControlAccess.Write);

        /// <summary>
        /// Used by TryRegisterMainboardChipTransport, which sends the chip packet in and reads the
        /// same packet back as the registration result.
        /// </summary>
        private static readonly uint IOCTL_MAINBOARD_CHIP_REGISTER_TRANSPORT =
            Kernel32.CtlCode(InteropConstants.HAWK_DEVICE_TYPE, InteropConstants.HAWK_IOCTL_MAINBOARD_CHIP_BASE + 5, IoControlMethod.Buffered, IoControlAccess.Read);

        // Network
        private static readonly uint IOCTL_NETWORK_AQUANTIA_TEMPERATURE_READ =
            Kernel32.CtlCode(InteropConstants.HAWK_DEVICE_TYPE, InteropConstants.HAWK_IOCTL_NETWORK_THERMAL_BASE, IoControlMethod.Buffered, IoControlAccess.Read);

        /// <summary>
        /// Highest adapter index the indexed network temperature read accepts, so indices 0 through
        /// 31 are valid. A larger index returns false without any driver call.
        /// </summary>
        private const uint MaximumAquantiaThermalIndex = 31;

        // Storage
        private static readonly uint IOCTL_STORAGE_SMART_READ =
            Kernel32.CtlCode(InteropConstants.HAWK_DEVICE_TYPE, InteropConstants.HAWK_IOCTL_STORAGE_BASE, IoControlMethod.Buffered, IoControlAccess.Read);

        /// <summary>
        /// Sends a thermal zone device path and reads back one 32-bit value. A path that is blank,
        /// longer than 511 characters, contains a NUL, lacks the \\?\ prefix or lacks the interface
        /// suffix is rejected before anything is allocated. In that case the method returns false
        /// with failure still null.
        /// </summary>
        public static bool TryReadAcpiThermalZoneTemperature(
            NativeHardwareBackend? backend,
            string devicePath,
            out uint decikelvin,
            out DriverIoctlFailure? failure)
        {
            decikelvin = 0;
            failure = null;

            if (backend is null || string.IsNullOrWhiteSpace(devicePath) ||
                devicePath.Length > MaximumThermalZonePathLength ||
                devicePath.IndexOf('\0') >= 0 ||
                !devicePath.StartsWith(@"\\?\", StringComparison.Ordinal) ||
                !devicePath.EndsWith(ThermalZoneInterfaceSuffix, StringComparison.OrdinalIgnoreCase))
                return false;

            // Both handles start at zero, so the finally block frees only what was actually
            // allocated, even if the second allocation throws.
            nint inputHandle = nint.Zero;
            nint outputHandle = nint.Zero;
            try
            {
                // The input is the path as UTF-16 with its terminator. A 60-character path
                // therefore sends (60 + 1) * 2 = 122 bytes, the same length passed to the call.
                inputHandle = Marshal.StringToHGlobalUni(devicePath);
                outputHandle = Marshal.AllocHGlobal(sizeof(int));
                // The output is cleared first, because AllocHGlobal does not zero memory.
                Marshal.WriteInt32(outputHandle, 0);
                bool success = backend.TryControlObserved(
                    IOCTL_ACPI_THERMAL_TEMPERATURE_READ,
                    inputHandle,
                    (uint)((devicePath.Length + 1) * sizeof(char)),
                    outputHandle,
                    sizeof(int),
                    out uint bytesReturned,
                    out _,
                    out failure);

                // A successful call that returned anything other than exactly four bytes is turned
                // into an invalid-response failure. That failure replaces the one set by the call.
                if (success && bytesReturned != sizeof(uint))
                    failure = backend.ReportInvalidIoctlResponse(
                        IOCTL_ACPI_THERMAL_TEMPERATURE_READ,
                        (uint)((devicePath.Length + 1) * sizeof(char)),
                        sizeof(uint),
                        bytesReturned);

                // Covers both a failed call and a wrong-length reply, so decikelvin stays zero in
                // either case.
                if (!success || bytesReturned != sizeof(uint))
                    return false;

                // The signed read is reinterpreted bit for bit, so 0xFFFFFFFF comes back as
                // 4294967295 rather than -1.
                decikelvin = unchecked((uint)Marshal.ReadInt32(outputHandle));
                return true;
            }
            finally
            {
                if (outputHandle != nint.Zero)
                    Marshal.FreeHGlobal(outputHandle);
                if (inputHandle != nint.Zero)
                    Marshal.FreeHGlobal(inputHandle);
            }
        }

        /// <summary>
        /// Creates the default PCH temperature packet and lets TryExecuteCPUIoctl fill it. Because
        /// the helper copies back any partial reply, packet can hold driver bytes even when false
        /// is returned.
        /// </summary>
        public static bool TryReadIntelPchTemperature(
            NativeHardwareBackend? backend,
            out CPUIntelPchTemperaturePacket packet,
            out DriverIoctlFailure? failure)
        {
            packet = CPUIntelPchTemperaturePacket.Create();
            return TryExecuteCPUIoctl(
                backend, IOCTL_CPU_INTEL_PCH_TEMPERATURE_READ, ref packet, true, out _, out failure);
        }

        /// <summary>
        /// Targets one logical processor with a leaf and subleaf. The reply overwrites the packet,
        /// so the register values the driver wrote come back in it.
        /// </summary>
        public static bool TryExecuteCPUID(
            NativeHardwareBackend? backend,
            CPULogicalProcessorTarget target,
            uint leaf, uint subleaf,
            out CPUCpuidPacket packet,
            out DriverIoctlFailure? failure)
        {
            packet = CPUCpuidPacket.Create(target, leaf, subleaf);
            return TryExecuteCPUIoctl(
                backend, IOCTL_CPU_CPUID, ref packet, true, out _, out failure);
        }

        /// <summary>
        /// Reads one model-specific register on the given processor. The value is taken from the
        /// packet whether or not the call succeeded, so it is the zero from Create unless reply
        /// bytes came back.
        /// </summary>
        public static bool TryReadMSR(
            NativeHardwareBackend? backend,
            CPULogicalProcessorTarget target,
            uint register,
            out ulong value,
            out DriverIoctlFailure? failure)
        {
            CPUMsrPacket packet = CPUMsrPacket.Create(target, register, 0);
            bool success = TryExecuteCPUIoctl(
                backend, IOCTL_CPU_READ_MSR, ref packet, true, out _, out failure);
            value = packet.Value;
            return success;
        }

        /// <summary>
        /// Reads up to 16 registers with a single driver call. An empty or oversized register list
        /// throws ArgumentOutOfRangeException, and a results span shorter than the list throws
        /// ArgumentException, both before the CPU lock is taken. The results span is written only
        /// after the whole reply passes every check.
        /// </summary>
        public static unsafe bool TryReadMSRs(
            NativeHardwareBackend? backend,
            CPULogicalProcessorTarget target,
            ReadOnlySpan<uint> registers,
            Span<CPUMsrReadResult> results,
            out DriverIoctlFailure? failure)
        {
            if (registers.IsEmpty || registers.Length > MaximumMSRReadBatchCount)
                throw new ArgumentOutOfRangeException(nameof(registers));
            if (results.Length < registers.Length)
                throw new ArgumentException("The result span must hold all requested registers.", nameof(results));

            if (!TryAcquireAccess(HardwareAccessLock.CPU, backend,
                IOCTL_CPU_READ_MSR_BATCH, out IDisposable? guard, out _, out failure))
                return false;

            using (guard)
            {
                // The request is the header followed by one CPUMsrReadResult per register. With 4
                // registers it is the header size plus four result sizes, and the 16-register cap
                // bounds this stack allocation.
                int requestSize = sizeof(CPUMsrReadBatchHeader) +
                    registers.Length * sizeof(CPUMsrReadResult);
                // The same stack buffer serves as input and output, so the driver overwrites the
                // header and slots in place.
                byte* request = stackalloc byte[requestSize];
                CPUMsrReadBatchHeader* header = (CPUMsrReadBatchHeader*)request;
                CPUMsrReadResult* values = (CPUMsrReadResult*)(request + sizeof(CPUMsrReadBatchHeader));
                *header = new CPUMsrReadBatchHeader
                {
                    Size = (uint)requestSize,
                    Version = InteropConstants.CPU_ACCESS_VERSION,
                    Target = target,
                    Count = (uint)registers.Length
                };
                // Each slot is seeded with its register number and zeros, so the reply can be
                // matched slot by slot afterwards.
                for (int index = 0; index < registers.Length; index++)
                    values[index] = new CPUMsrReadResult(registers[index], 0, 0);

                // Input and output lengths are both the full request size, so the reply has room
                // to rewrite every slot.
                bool success = backend!.TryControlObserved(
                        IOCTL_CPU_READ_MSR_BATCH,
                        (nint)request,
                        (uint)requestSize,
                        (nint)request,
                        (uint)requestSize,
                        out uint returned,
                        out _,
                        out failure);
                if (!success)
                    return false;

                // The header must come back unchanged: the same returned length and size field,
                // version 1, the same processor group and number, and the same count. Any
                // difference is reported as an invalid response.
                if (returned != requestSize || header->Size != requestSize ||
                    header->Version != InteropConstants.CPU_ACCESS_VERSION ||
                    header->Target.Group != target.Group ||
                    header->Target.Number != target.Number ||
                    header->Count != registers.Length)
                {
                    failure = backend!.ReportInvalidIoctlResponse(
                        IOCTL_CPU_READ_MSR_BATCH, (uint)requestSize, (uint)requestSize, returned);
                    return false;
                }

                // Slots must keep their order and register numbers. A reply that reorders or
                // replaces entries is rejected rather than having its values mapped to the wrong
                // register.
                for (int index = 0; index < registers.Length; index++)
                    if (values[index].Register != registers[index])
                    {
                        failure = backend!.ReportInvalidIoctlResponse(
                            IOCTL_CPU_READ_MSR_BATCH, (uint)requestSize, (uint)requestSize, returned);
                        return false;
                    }

                // Only registers.Length entries are copied, so any extra entries in results are
                // left untouched.
                new ReadOnlySpan<CPUMsrReadResult>(values, registers.Length).CopyTo(results);
                return true;
            }
        }

        /// <summary>
        /// Sends the register and value without an output buffer. Only the call's success counts,
        /// and no reply length test applies.
        /// </summary>
        public static bool TryWriteMSR(
            NativeHardwareBackend? backend,
            CPULogicalProcessorTarget target,
            uint register,
            ulong value,
            out DriverIoctlFailure? failure)
        {
            CPUMsrPacket packet = CPUMsrPacket.Create(target, register, value);
            return TryExecuteCPUIoctl(
                backend, IOCTL_CPU_WRITE_MSR, ref packet, false, out _, out failure);
        }

        /// <summary>
        /// The caller supplies the whole read packet. The value is taken from the packet after the
        /// call whether or not it succeeded.
        /// </summary>
        public static bool TryReadIntelMCHBAR(
            NativeHardwareBackend? backend,
            CPUIntelMchbarReadPacket packet,
            out ulong value,
            out DriverIoctlFailure? failure)
        {
            bool success = TryExecuteCPUIoctl(
                backend, IOCTL_CPU_INTEL_MCHBAR_READ, ref packet, true, out _, out failure);
            value = packet.Value;
            return success;
        }

        /// <summary>
        /// Asks for the PMT configuration of one host bridge. NormalizeCPUPacket sizes its
        /// ArgumentRegisters to six entries before marshaling.
        /// </summary>
        public static bool TryGetAmdPMTConfiguration(
            NativeHardwareBackend? backend,
            uint hostBridgeIndex,
            out CPUAmdPmtConfigurationPacket packet,
            out DriverIoctlFailure? failure)
        {
            packet = CPUAmdPmtConfigurationPacket.Create(hostBridgeIndex);
            return TryExecuteCPUIoctl(
                backend, IOCTL_CPU_AMD_PMT_CONFIGURATION, ref packet, true, out _, out failure);
        }

        /// <summary>
        /// The packet is created with a zero value. The reply value is returned even when false is
        /// returned, so it is zero unless reply bytes arrived.
        /// </summary>
        public static bool TryReadAmdSMN(
            NativeHardwareBackend? backend,
            uint hostBridgeIndex,
            uint register,
            out uint value,
            out DriverIoctlFailure? failure)
        {
            CPUAmdSmnPacket packet = CPUAmdSmnPacket.Create(hostBridgeIndex, register, 0u);
            bool success = TryExecuteCPUIoctl(
                backend, IOCTL_CPU_AMD_SMN_READ, ref packet, true, out _, out failure);
            value = packet.Value;
            return success;
        }

        /// <summary>
        /// Bus, device, function, offset and width go into the packet unchecked. Any range rules
        /// are applied only by the driver.
        /// </summary>
        public static bool TryReadAmdPciConfig(
            NativeHardwareBackend? backend,
            byte bus,
            byte device,
            byte function,
            ushort offset,
            byte width,
            out uint value,
            out DriverIoctlFailure? failure)
        {
            CPUAmdPciConfigPacket packet = CPUAmdPciConfigPacket.Create(bus, device, function, offset, width);
            bool success = TryExecuteCPUIoctl(
                backend, IOCTL_CPU_AMD_PCI_CONFIG_READ, ref packet, true, out _, out failure);
            value = packet.Value;
            return success;
        }

        /// <summary>
        /// Reads one value for a CPU and core index pair. As with the other single-value reads,
        /// value mirrors the packet regardless of success.
        /// </summary>
        public static bool TryReadAmdLegacyThermtrip(
            NativeHardwareBackend? backend,
            uint cpuIndex,
            uint coreIndex,
            out uint value,
            out DriverIoctlFailure? failure)
        {
            CPUAmdLegacyThermtripPacket packet = CPUAmdLegacyThermtripPacket.Create(cpuIndex, coreIndex);
            bool success = TryExecuteCPUIoctl(
                backend, IOCTL_CPU_AMD_LEGACY_THERMTRIP_READ, ref packet, true, out _, out failure);
            value = packet.Value;
            return success;
        }

        /// <summary>
        /// The packet needs no arguments. The result is the packet's Value after the call.
        /// </summary>
        public static bool TryReadAmdLegacyCstateResidency(
            NativeHardwareBackend? backend,
            out uint value,
            out DriverIoctlFailure? failure)
        {
            CPUAmdLegacyCstateResidencyPacket packet = CPUAmdLegacyCstateResidencyPacket.Create();
            bool success = TryExecuteCPUIoctl(
                backend, IOCTL_CPU_AMD_LEGACY_CSTATE_READ, ref packet, true, out _, out failure);
            value = packet.Value;
            return success;
        }

        /// <summary>
        /// Runs a measurement of the given kind for durationMicroseconds on one processor. The
        /// packet is returned only on success, and otherwise value is default, so a partial reply
        /// is never handed back as a measurement.
        /// </summary>
        public static bool TryMeasureCPUClock(
            NativeHardwareBackend? backend,
            CPULogicalProcessorTarget target,
            CPUClockMeasurementKind kind,
            uint durationMicroseconds,
            out CPUClockMeasurementPacket value,
            out DriverIoctlFailure? failure)
        {
            CPUClockMeasurementPacket packet = CPUClockMeasurementPacket.Create(
                target, kind, durationMicroseconds);
            bool success = TryExecuteCPUIoctl(
                backend, IOCTL_CPU_MEASURE_CLOCK, ref packet, true, out _, out failure);
            value = success ? packet : default;
            return success;
        }

        /// <summary>
        /// Reuses the clock measurement code with a different kind, so both share one packet layout
        /// and one reply check.
        /// </summary>
        public static bool TryMeasureIntelLastLevelCacheMisses(
            NativeHardwareBackend? backend,
            CPULogicalProcessorTarget target,
            uint durationMicroseconds,
            out CPUClockMeasurementPacket value,
            out DriverIoctlFailure? failure) =>
            TryMeasureCPUClock(
                backend,
                target,
                CPUClockMeasurementKind.IntelLastLevelCacheMisses,
                durationMicroseconds,
                out value,
                out failure);

        /// <summary>
        /// The mailbox read and write wrappers take the caller's packet by value, send it with an
        /// output buffer and return the driver's reply only on success. NormalizeCPUPacket replaces
        /// a missing or wrong-length Reserved array with three zero bytes first.
        /// </summary>
        public static bool TryReadIntelOcMailbox(
            NativeHardwareBackend? backend,
            CPUIntelOcMailboxPacket packet,
            out CPUIntelOcMailboxPacket value,
            out DriverIoctlFailure? failure)
        {
            bool success = TryExecuteCPUIoctl(
                backend, IOCTL_CPU_INTEL_OC_MAILBOX_READ, ref packet, true, out _, out failure);
            value = success ? packet : default;
            return success;
        }

        /// <summary>
        /// The write also passes hasOutput as true, so a reply shorter than the packet fails even
        /// though this is a write.
        /// </summary>
        public static bool TryWriteIntelOcMailbox(
            NativeHardwareBackend? backend,
            CPUIntelOcMailboxPacket packet,
            out CPUIntelOcMailboxPacket value,
            out DriverIoctlFailure? failure)
        {
            bool success = TryExecuteCPUIoctl(
                backend, IOCTL_CPU_INTEL_OC_MAILBOX_WRITE, ref packet, true, out _, out failure);
            value = success ? packet : default;
            return success;
        }

        /// <summary>
        /// Same pattern as the OC mailbox, with no array normalization for this packet type.
        /// </summary>
        public static bool TryReadIntelBiosMailbox(
            NativeHardwareBackend? backend,
            CPUIntelBiosMailboxPacket packet,
            out CPUIntelBiosMailboxPacket value,
            out DriverIoctlFailure? failure)
        {
            bool success = TryExecuteCPUIoctl(
                backend, IOCTL_CPU_INTEL_BIOS_MAILBOX_READ, ref packet, true, out _, out failure);
            value = success ? packet : default;
            return success;
        }

        public static bool TryWriteIntelBiosMailbox(
            NativeHardwareBackend? backend,
            CPUIntelBiosMailboxPacket packet,
            out CPUIntelBiosMailboxPacket value,
            out DriverIoctlFailure? failure)
        {
            bool success = TryExecuteCPUIoctl(
                backend, IOCTL_CPU_INTEL_BIOS_MAILBOX_WRITE, ref packet, true, out _, out failure);
            value = success ? packet : default;
            return success;
        }

        /// <summary>
        /// The MCHBAR mailbox read and write use separate codes, 13 and 14, but the same packet
        /// type. Either returns default on failure.
        /// </summary>
        public static bool TryReadIntelMCHBARMailbox(
            NativeHardwareBackend? backend,
            CPUIntelMchbarMailboxPacket packet,
            out CPUIntelMchbarMailboxPacket value,
            out DriverIoctlFailure? failure)
        {
            bool success = TryExecuteCPUIoctl(
                backend, IOCTL_CPU_INTEL_MCHBAR_MAILBOX_READ, ref packet, true, out _, out failure);
            value = success ? packet : default;
            return success;
        }

        public static bool TryWriteIntelMCHBARMailbox(
            NativeHardwareBackend? backend,
            CPUIntelMchbarMailboxPacket packet,
            out CPUIntelMchbarMailboxPacket value,
            out DriverIoctlFailure? failure)
        {
            bool success = TryExecuteCPUIoctl(
                backend, IOCTL_CPU_INTEL_MCHBAR_MAILBOX_WRITE, ref packet, true, out _, out failure);
            value = success ? packet : default;
            return success;
        }

        /// <summary>
        /// The PCI mailbox read is sent with the caller's packet unchanged. A successful reply is
        /// returned whole.
        /// </summary>
        public static bool TryReadIntelPCIMailbox(
            NativeHardwareBackend? backend,
            CPUIntelPciMailboxPacket packet,
            out CPUIntelPciMailboxPacket value,
            out DriverIoctlFailure? failure)
        {
            bool success = TryExecuteCPUIoctl(
                backend, IOCTL_CPU_INTEL_PCI_MAILBOX_READ, ref packet, true, out _, out failure);
            value = success ? packet : default;
            return success;
        }

        public static bool TryWriteIntelPCIMailbox(
            NativeHardwareBackend? backend,
            CPUIntelPciMailboxPacket packet,
            out CPUIntelPciMailboxPacket value,
            out DriverIoctlFailure? failure)
        {
            bool success = TryExecuteCPUIoctl(
                backend, IOCTL_CPU_INTEL_PCI_MAILBOX_WRITE, ref packet, true, out _, out failure);
            value = success ? packet : default;
            return success;
        }

        /// <summary>
        /// The DMR mailbox read returns the driver's reply only on success. A failed or short call
        /// leaves value as default.
        /// </summary>
        public static bool TryReadIntelDMRMailbox(
            NativeHardwareBackend? backend,
            CPUIntelDmrMailboxPacket packet,
            out CPUIntelDmrMailboxPacket value,
            out DriverIoctlFailure? failure)
        {
            bool success = TryExecuteCPUIoctl(
                backend, IOCTL_CPU_INTEL_DMR_MAILBOX_READ, ref packet, true, out _, out failure);
            value = success ? packet : default;
            return success;
        }

        public static bool TryWriteIntelDMRMailbox(
            NativeHardwareBackend? backend,
            CPUIntelDmrMailboxPacket packet,
            out CPUIntelDmrMailboxPacket value,
            out DriverIoctlFailure? failure)
        {
            bool success = TryExecuteCPUIoctl(
                backend, IOCTL_CPU_INTEL_DMR_MAILBOX_WRITE, ref packet, true, out _, out failure);
            value = success ? packet : default;
            return success;
        }

        /// <summary>
        /// Forces the operation to Read regardless of what the caller set, then keeps only the low
        /// 32 bits of the reply value. On failure the value is zero.
        /// </summary>
        public static bool TryReadIntelSideband(
            NativeHardwareBackend? backend,
            CPUIntelSidebandPacket packet,
            out uint value,
            out DriverIoctlFailure? failure)
        {
            packet.Operation = CPURegisterOperation.Read;
            bool success = TryExecuteCPUIoctl(
                backend, IOCTL_CPU_INTEL_SIDEBAND_READ, ref packet, true, out _, out failure);
            value = success ? (uint)packet.Value : 0;
            return success;
        }

        /// <summary>
        /// Reads a PMT table through the block reader without demanding the full 7424 bytes. It
        /// then requires that the table length and byte count in the returned header both equal the
        /// bytes actually received. For example, a reply carrying 2048 data bytes passes only if
        /// TableLength and BytesReturned are both 2048.
        /// </summary>
        public static bool TryReadAmdPMT(
            NativeHardwareBackend? backend,
            ref CPUAmdPmtReadPacket packet,
            out byte[] value,
            out DriverIoctlFailure? failure)
        {
            if (!TryExecuteCPUBlockRead(
                backend, IOCTL_CPU_AMD_PMT_READ, ref packet, AmdPmtMaximumTableLength, out value, out failure, false))
                return false;

            if ((int)packet.TableLength != value.Length || (int)packet.BytesReturned != value.Length)
            {
                // The failure reports the header size as input, the 7424-byte maximum as expected
                // output and the received data length as returned. The value is emptied so a
                // mismatched table is never handed out.
                failure = backend!.ReportInvalidIoctlResponse(
                    IOCTL_CPU_AMD_PMT_READ,
                    (uint)Marshal.SizeOf<CPUAmdPmtReadPacket>(),
                    AmdPmtMaximumTableLength,
                    (uint)value.Length);
                value = Array.Empty<byte>();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends the register and value without an output buffer, so success depends only on the
        /// call itself.
        /// </summary>
        public static bool TryWriteAmdSMN(
            NativeHardwareBackend? backend,
            uint hostBridgeIndex,
            uint register,
            uint value,
            out DriverIoctlFailure? failure)
        {
            CPUAmdSmnPacket packet = CPUAmdSmnPacket.Create(hostBridgeIndex, register, value);
            return TryExecuteCPUIoctl(
                backend, IOCTL_CPU_AMD_SMN_WRITE, ref packet, false, out _, out failure);
        }

        /// <summary>
        /// NormalizeCPUPacket pads or trims the Arguments array to six entries, so a caller may
        /// pass fewer. The driver's reply packet is returned only on success.
        /// </summary>
        public static bool TryExecuteAmdSMUCommand(
            NativeHardwareBackend? backend,
            CPUAmdSmuPacket packet,
            out CPUAmdSmuPacket value,
            out DriverIoctlFailure? failure)
        {
            bool success = TryExecuteCPUIoctl(
                backend, IOCTL_CPU_AMD_SMU_COMMAND, ref packet, true, out _, out failure);
            value = success ? packet : default;
            return success;
        }

        /// <summary>
        /// The width and a Read operation go into the packet. The value is the reply's Value on
        /// success and zero otherwise.
        /// </summary>
        public static bool TryReadAmdFCH(
            NativeHardwareBackend? backend,
            ushort register,
            byte width,
            out uint value,
            out DriverIoctlFailure? failure)
        {
            CPUAmdFchPacket packet = CPUAmdFchPacket.Create(
                register, width, CPURegisterOperation.Read, 0u);
            bool success = TryExecuteCPUIoctl(
                backend, IOCTL_CPU_AMD_FCH_READ, ref packet, true, out _, out failure);
            value = success ? packet.Value : 0;
            return success;
        }

        /// <summary>
        /// Builds a Write packet with the value and sends it without an output buffer.
        /// </summary>
        public static bool TryWriteAmdFCH(
            NativeHardwareBackend? backend,
            ushort register,
            byte width,
            uint value,
            out DriverIoctlFailure? failure)
        {
            CPUAmdFchPacket packet = CPUAmdFchPacket.Create(
                register, width, CPURegisterOperation.Write, value);
            return TryExecuteCPUIoctl(
                backend, IOCTL_CPU_AMD_FCH_WRITE, ref packet, false, out _, out failure);
        }

        /// <summary>
        /// The length is both the requested region size and the exact data length required back,
        /// because the block reader runs with its exact-length check on. A length of 0 or above
        /// 16384 throws.
        /// </summary>
        public static bool TryReadPCCT(
            NativeHardwareBackend? backend,
            uint subspaceIndex,
            uint regionOffset,
            uint length,
            out byte[] value,
            out DriverIoctlFailure? failure)
        {
            CPUPcctReadPacket packet = CPUPcctReadPacket.Create(subspaceIndex, regionOffset, length);
            return TryExecuteCPUBlockRead(
                backend, IOCTL_CPU_PCCT_READ, ref packet, length, out value, out failure);
        }

        /// <summary>
        /// The TPMI read returns the driver's packet on success and default otherwise.
        /// </summary>
        public static bool TryReadTPMIPLR(
            NativeHardwareBackend? backend,
            CPUTpmiPlrPacket packet,
            out CPUTpmiPlrPacket value,
            out DriverIoctlFailure? failure)
        {
            bool success = TryExecuteCPUIoctl(
                backend, IOCTL_CPU_TPMI_READ, ref packet, true, out _, out failure);
            value = success ? packet : default;
            return success;
        }

        /// <summary>
        /// Even the clear expects the packet back, so the reply must be full-size and is returned
        /// only on success.
        /// </summary>
        public static bool TryClearTPMIPLR(
            NativeHardwareBackend? backend,
            CPUTpmiPlrPacket packet,
            out CPUTpmiPlrPacket value,
            out DriverIoctlFailure? failure)
        {
            bool success = TryExecuteCPUIoctl(
                backend, IOCTL_CPU_TPMI_CLEAR, ref packet, true, out _, out failure);
            value = success ? packet : default;
            return success;
        }

        /// <summary>
        /// Maps a CPU offset onto function 2112 plus the offset, with buffered transfer, so offset
        /// 24 gives 2136. CtlCode packs the device type, function, method and access into one
        /// 32-bit code.
        /// </summary>
        private static uint CreateCPUIoctl(uint functionOffset, IoControlAccess access)
        {
            return Kernel32.CtlCode(
                InteropConstants.HAWK_DEVICE_TYPE,
                InteropConstants.HAWK_IOCTL_CPU_BASE + functionOffset,
                IoControlMethod.Buffered,
                access);
        }

        /// <summary>
        /// Sends a fixed packet header and receives that header followed by a variable data block
        /// in one buffer. The header is marshaled into the start of a zeroed buffer of header plus
        /// length bytes. The driver gets only the header as input and the whole buffer as output.
        /// On success the header is read back into packet, and the bytes after it become data.
        /// </summary>
        private static bool TryExecuteCPUBlockRead<T>(
            NativeHardwareBackend? backend,
            uint ioctl,
            ref T packet,
            uint length,
            out byte[] data,
            out DriverIoctlFailure? failure,
            bool requireExactLength = true)
            where T : struct
        {
            data = Array.Empty<byte>();
            failure = null;

            // A length of 0 or above 16384 throws instead of returning false, so callers must
            // check any size that comes from outside.
            if (length == 0 || length > 16384u)
                throw new ArgumentOutOfRangeException(nameof(length));

            if (!TryAcquireAccess(HardwareAccessLock.CPU, backend, ioctl, out IDisposable? guard,
                out _, out failure))
                return false;

            using (guard)
            {
                NormalizeCPUPacket(ref packet);
                int headerSize = Marshal.SizeOf(typeof(T));
                // checked makes an overflowing sum throw instead of allocating a wrapped size.
                int totalSize = checked(headerSize + (int)length);
                nint buffer = Marshal.AllocHGlobal(totalSize);
                bool initialized = false;
                try
                {
                    // Zeroing the whole buffer keeps the data area defined even when the driver
                    // writes fewer bytes than requested.
                    for (int i = 0; i < totalSize; ++i)
                        Marshal.WriteByte(buffer, i, 0);

                    Marshal.StructureToPtr(packet, buffer, false);
                    // initialized is set only after StructureToPtr succeeds. DestroyStructure in
                    // the finally block therefore runs only on a buffer that holds a marshaled
                    // packet, freeing what marshaling allocated for its reference fields.
                    initialized = true;
                    if (!backend.TryControlObserved(
                            ioctl,
                            buffer, (uint)headerSize,
                            buffer, (uint)totalSize,
                            out uint bytesReturned, out _, out failure))
                    {
                        return false;
                    }

                    // The reply must hold at least the header and must not exceed the buffer, and
                    // it must fill the buffer exactly unless requireExactLength is false. With a
                    // 4096-byte request under the exact rule, a reply of header plus 4000 bytes
                    // fails; without that rule, data receives 4000 bytes.
                    if (bytesReturned < headerSize ||
                        bytesReturned > totalSize ||
                        (requireExactLength && bytesReturned != totalSize))
                    {
                        failure = backend.ReportInvalidIoctlResponse(
                            ioctl,
                            (uint)headerSize,
                            (uint)totalSize,
                            bytesReturned);
                        return false;
                    }

                    // The header is read back before the data is copied, so the caller sees header
                    // fields the driver updated, such as the lengths the PMT check compares.
                    packet = Marshal.PtrToStructure<T>(buffer);
                    int dataLength = checked((int)bytesReturned - headerSize);
                    data = new byte[dataLength];
                    Marshal.Copy(nint.Add(buffer, headerSize), data, 0, data.Length);
                    return true;
                }
                finally
                {
                    if (initialized)
                        Marshal.DestroyStructure<T>(buffer);
                    Marshal.FreeHGlobal(buffer);
                }
            }
        }

        /// <summary>
        /// Fixes the array fields of four packet types before marshaling. Each check boxes the
        /// generic struct, adjusts a copy and writes it back through object, and any other type
        /// passes through unchanged. Short arrays are zero-padded and long ones truncated:
        /// arguments {1, 2} become {1, 2, 0, 0, 0, 0}, and eight arguments keep their first six.
        /// </summary>
        private static void NormalizeCPUPacket<T>(ref T packet) where T : struct
        {
            if (packet is CPUIntelOcMailboxPacket mailbox &&
                (mailbox.Reserved is null || mailbox.Reserved.Length != 3))
            {
                // A Reserved array of the wrong length is replaced with zeros, not copied. A
                // three-byte array is sent as the caller gave it.
                mailbox.Reserved = new byte[3];
                packet = (T)(object)mailbox;
                return;
            }

            if (packet is CPUAmdSmuPacket smu && (smu.Arguments is null || smu.Arguments.Length != 6))
            {
                // A null Arguments array becomes six zeros, because the copy below is skipped.
                uint[] arguments = new uint[6];
                if (smu.Arguments is not null)
                    Array.Copy(smu.Arguments, arguments, Math.Min(smu.Arguments.Length, arguments.Length));
                smu.Arguments = arguments;
                packet = (T)(object)smu;
                return;
            }

            if (packet is CPUAmdPmtReadPacket pmt &&
                (pmt.ArgumentRegisters is null || pmt.ArgumentRegisters.Length != 6))
            {
                uint[] registers = new uint[6];
                if (pmt.ArgumentRegisters is not null)
                    Array.Copy(
                        pmt.ArgumentRegisters,
                        registers,
                        Math.Min(pmt.ArgumentRegisters.Length, registers.Length));
                pmt.ArgumentRegisters = registers;
                packet = (T)(object)pmt;
                return;
            }

            // Last of the four cases, so it needs no return. The packet types are distinct, so at
            // most one branch applies.
            if (packet is CPUAmdPmtConfigurationPacket configuration &&
                (configuration.ArgumentRegisters is null || configuration.ArgumentRegisters.Length != 6))
            {
                uint[] registers = new uint[6];
                if (configuration.ArgumentRegisters is not null)
                    Array.Copy(
                        configuration.ArgumentRegisters,
                        registers,
                        Math.Min(configuration.ArgumentRegisters.Length, registers.Length));
                configuration.ArgumentRegisters = registers;
                packet = (T)(object)configuration;
            }
        }

        /// <summary>
        /// Common path for fixed-size CPU packets. It takes the CPU lock, normalizes the packet,
        /// marshals it into unmanaged memory sized to the struct and sends it. With hasOutput set,
        /// the same buffer receives the reply; without it, the output is null with length zero and
        /// no reply is read. A lock timeout, a driver failure and a short reply all return false
        /// with failure set.
        /// </summary>
        private static bool TryExecuteCPUIoctl<T>(
            NativeHardwareBackend? backend,
            uint ioctl,
            ref T packet,
            bool hasOutput,
            out int errorCode,
            out DriverIoctlFailure? failure)
            where T : struct
        {
            if (!TryAcquireAccess(HardwareAccessLock.CPU, backend, ioctl, out IDisposable? guard,
                out errorCode, out failure))
                return false;

            using (guard)
            {
                NormalizeCPUPacket(ref packet);
                int size = Marshal.SizeOf(typeof(T));
                nint buffer = Marshal.AllocHGlobal(size);
                bool initialized = false;
                try
                {
                    Marshal.StructureToPtr(packet, buffer, false);
                    initialized = true;
                    bool success = backend!.TryControlObserved(
                        ioctl,
                        buffer, (uint)size,
                        hasOutput ? buffer : nint.Zero, (uint)(hasOutput ? size : 0),
                        out uint returned, out errorCode, out failure);
                    // The reply is copied back even when the call failed but some bytes arrived.
                    // Callers that read packet fields without checking success therefore see that
                    // partial reply.
                    if (hasOutput && (success || returned > 0))
                        packet = Marshal.PtrToStructure<T>(buffer);
                    // A successful call that returned fewer bytes than the struct size becomes an
                    // invalid-response failure, and the caller gets false.
                    if (success && hasOutput && returned < size)
                    {
                        failure = backend.ReportInvalidIoctlResponse(
                            ioctl, (uint)size, (uint)size, returned);
                        return false;
                    }

                    return success;
                }
                finally
                {
                    if (initialized)
                        Marshal.DestroyStructure<T>(buffer);
                    Marshal.FreeHGlobal(buffer);
                }
            }
        }
        #endregion IOCTL Control Values

        /// <summary>
        /// Builds a read packet for the given address space and returns packet.Value after
        /// TryHardwareAccess. The value stays zero on failure.
        /// </summary>
        public static bool TryReadHardwareAccessValue(
            NativeHardwareBackend? backend,
            DriverHardwareAccessSpace space,
            ulong address, uint offset, byte length,
            out ulong value, out DriverIoctlFailure? failure)
        {
            value = 0;
            DriverHardwareAccessPacket packet = DriverHardwareAccessPacket.Create(
                space, DriverHardwareAccessOperation.Read, address, offset, length);
            if (!TryHardwareAccess(backend, ref packet, out failure))
                return false;
            value = packet.Value;
            return true;
        }

        /// <summary>
        /// Builds a write packet that carries the value. Success depends on TryHardwareAccess,
        /// which checks only that a full packet came back.
        /// </summary>
        public static bool TryWriteHardwareAccessValue(
            NativeHardwareBackend? backend,
            DriverHardwareAccessSpace space,
            ulong address, uint offset, byte length, ulong value,
            out DriverIoctlFailure? failure)
        {
            DriverHardwareAccessPacket packet = DriverHardwareAccessPacket.Create(
                space, DriverHardwareAccessOperation.Write, address, offset, length, value);
            return TryHardwareAccess(backend, ref packet, out failure);
        }

        /// <summary>
        /// Takes the SMBus lock and sends the transfer packet in and out of the same struct. The
        /// returned length is ignored, so only the call's success decides the result. On failure,
        /// the request fields and native error are traced before returning.
        /// </summary>
        public static bool TryReadSMBus(
            NativeHardwareBackend? backend,
            ref SMBusTransferPacket packet,
            out int lastError, out DriverIoctlFailure? failure)
        {
            if (!TryAcquireSMBusAccess(backend, IOCTL_SMB_GET, out IDisposable? guard,
                out lastError, out failure))
                return false;

            using (guard)
            {
                uint packetLength = (uint)Marshal.SizeOf<SMBusTransferPacket>();
                bool success = backend!.TryControlObserved(
                    IOCTL_SMB_GET,
                    ref packet, packetLength,
                    ref packet, packetLength,
                    out _, out lastError, out failure);
                if (!success)
                {
                    DriverLog.Trace(
                        $"SMBus read failed. Index={packet.Index}, Address=0x{packet.Address:X2}, " +
                        $"Command=0x{packet.Command:X4}, AccessKind={packet.AccessKind}, " +
                        $"Flags={packet.Flags}, Length={packet.Length}, NativeError=0x{lastError:X8} ({lastError}).");
                }
                return success;
            }
        }

        /// <summary>
        /// The write also uses the packet as the output buffer, but the caller's copy is taken by
        /// value, so any reply stays inside this method.
        /// </summary>
        public static bool TryWriteSMBus(
            NativeHardwareBackend? backend,
            SMBusTransferPacket packet,
            out int lastError, out DriverIoctlFailure? failure)
        {
            if (!TryAcquireSMBusAccess(backend, IOCTL_SMB_SET, out IDisposable? guard,
                out lastError, out failure))
                return false;

            using (guard)
            {
                uint packetLength = (uint)Marshal.SizeOf<SMBusTransferPacket>();
                return backend!.TryControlObserved(
                    IOCTL_SMB_SET,
                    ref packet, packetLength,
                    ref packet, packetLength,
                    out _, out lastError, out failure);
            }
        }

        #region Driver Functions
        /// <summary>
        /// Asks the driver to initialize, sending no input and receiving a
        /// DriverInitializationResult, with no lock taken. The result must be full-length and
        /// report its own size and version 1. It must then report the Initialized state with a
        /// non-negative Status.
        /// </summary>
        internal static bool TryInitialize(
            NativeHardwareBackend? backend,
            out DriverInitializationResult result,
            out DriverIoctlFailure? failure)
        {
            result = default;
            uint packetSize = (uint)Marshal.SizeOf<DriverInitializationResult>();
            if (!backend.TryControlObserved(IOCTL_HAWK_INITIALIZE,
                ref result, packetSize, out uint returned, out _, out failure))
                return false;
            // A short or malformed result is reported as an invalid response with an input length
            // of zero, because nothing was sent.
            if (returned < packetSize || result.Size != packetSize ||
                result.Version != InteropConstants.HAWK_INITIALIZATION_RESULT_VERSION)
            {
                failure = backend.ReportInvalidIoctlResponse(IOCTL_HAWK_INITIALIZE, 0, packetSize, returned);
                return false;
            }
            // A well-formed result with a failed state is treated separately from a malformed one.
            // It builds a failure carrying result.Status and reports it through the backend.
            if (result.State != DriverInitializationState.Initialized || result.Status < 0)
            {
                failure = new DriverIoctlFailure(
                    IOCTL_HAWK_INITIALIZE, 0, 0, packetSize, returned, false, result.Status);
                backend.ReportIoctlFailure(failure.Value);
                return false;
            }
            failure = null;
            return true;
        }

        /// <summary>
        /// Only the reply length is checked. The value is reset to default on every failure, so a
        /// partial structure is never returned.
        /// </summary>
        public static bool TryGetVersion(
            NativeHardwareBackend? backend,
            out DriverVersion value,
            out DriverIoctlFailure? failure)
        {
            value = default(DriverVersion);
            uint versionSize = (uint)Marshal.SizeOf<DriverVersion>();
            if (!backend.TryControlObserved(
                IOCTL_GET_VERSION,
                ref value, versionSize,
                out uint availableLength, out _, out failure))
            {
                value = default(DriverVersion);
                return false;
            }
            if (availableLength < versionSize)
            {
                failure = backend.ReportInvalidIoctlResponse(
                    IOCTL_GET_VERSION, 0, versionSize, availableLength);
                value = default(DriverVersion);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the driver's identification snapshot through the shared two-phase reader.
        /// </summary>
        public static bool TryGetSMBusIdentificationResults(
            NativeHardwareBackend? backend,
            out IReadOnlyList<SMBusIdentificationResult> value,
            out DriverIoctlFailure? failure) =>
            TryReadSMBusIdentificationResults(backend, IOCTL_SMB_IDENTIFY, out value, out failure);

        /// <summary>
        /// Same reader and entry layout as identification, sent with the candidates code.
        /// </summary>
        public static bool TryGetSMBusCandidateResults(
            NativeHardwareBackend? backend,
            out IReadOnlyList<SMBusIdentificationResult> value,
            out DriverIoctlFailure? failure) =>
            TryReadSMBusIdentificationResults(backend, IOCTL_SMB_CANDIDATES, out value, out failure);

        /// <summary>
        /// Takes the SMBus lock and sends a request with no buffers in either direction. The result
        /// is only the call's success.
        /// </summary>
        public static bool TryActivateExperimentalSMBusControllers(
            NativeHardwareBackend? backend,
            out DriverIoctlFailure? failure)
        {
            if (!TryAcquireSMBusAccess(backend, IOCTL_SMB_ACTIVATE_EXPERIMENTAL,
                out IDisposable? guard, out _, out failure))
                return false;

            using (guard)
            {
                return backend!.TryControlObserved(
                    IOCTL_SMB_ACTIVATE_EXPERIMENTAL,
                    nint.Zero, 0,
                    nint.Zero, 0,
                    out _, out _, out failure);
            }
        }

        /// <summary>
        /// Reads a variable-length list in two steps under the SMBus lock: a probe with no buffers
        /// reports the needed size, then a fetch into a buffer of that size returns whole entries.
        /// If the list grows between the probe and the fetch, the round is retried, up to
        /// SMBusSnapshotMaximumAttempts times.
        /// </summary>
        private static bool TryReadSMBusIdentificationResults(
            NativeHardwareBackend? backend,
            uint controlCode,
            out IReadOnlyList<SMBusIdentificationResult> value,
            out DriverIoctlFailure? failure)
        {
            value = Array.Empty<SMBusIdentificationResult>();
            failure = null;

            if (!TryAcquireSMBusAccess(backend, controlCode, out IDisposable? guard, out _, out failure))
                return false;

            using (guard)
            {
                int entryLength = Marshal.SizeOf<SMBusIdentificationResult>();
                DriverIoctlFailure? retryableFailure = null;
                for (int attempt = 0; attempt < SMBusSnapshotMaximumAttempts; attempt++)
                {
                    // Probes with no buffers to learn the needed size. A MORE_DATA error is
                    // expected here and still leaves the size in requiredBufferSize.
                    if (!backend!.TryControlObserved(
                        controlCode,
                        nint.Zero, 0,
                        nint.Zero, 0,
                        out uint requiredBufferSize, out int lastError, out failure) &&
                        lastError != WinError.MORE_DATA)
                    {
                        return false;
                    }

                    // A size of zero means there are no entries, which is success with the empty
                    // list set above.
                    if (requiredBufferSize == 0)
                    {
                        failure = null;
                        return true;
                    }
                    // The size must fit an int for AllocHGlobal and be a whole number of entries.
                    // If an entry were 24 bytes, 72 would mean three entries and 70 would be
                    // rejected.
                    if (requiredBufferSize > int.MaxValue ||
                        requiredBufferSize % (uint)entryLength != 0)
                    {
                        failure = backend.ReportInvalidIoctlResponse(
                            controlCode, 0, 0, requiredBufferSize);
                        return false;
                    }

                    IntPtr buffer = Marshal.AllocHGlobal((int)requiredBufferSize);
                    try
                    {
                        if (!backend.TryControlObserved(
                            controlCode,
                            nint.Zero, 0,
                            buffer, requiredBufferSize,
                            out uint byteCount, out lastError, out failure))
                        {
                            // The list grew between the probe and the fetch. The failure is kept
                            // and the loop probes again, and the finally block frees this buffer
                            // before the next round.
                            if (lastError == 122 || // ERROR_INSUFFICIENT_BUFFER
                                lastError == WinError.MORE_DATA)
                            {
                                retryableFailure = failure;
                                continue;
                            }
                            return false;
                        }

                        // An empty fetch after a nonzero probe is still success with an empty
                        // list.
                        if (byteCount == 0)
                        {
                            failure = null;
                            return true;
                        }
                        // The fetch may return less than the probe reported, but it must not
                        // exceed the buffer and must be a whole number of entries.
                        if (byteCount > requiredBufferSize || byteCount % (uint)entryLength != 0)
                        {
                            failure = backend.ReportInvalidIoctlResponse(
                                controlCode, 0, requiredBufferSize, byteCount);
                            return false;
                        }

                        // Entries are unmarshaled one by one at index times entryLength, which
                        // stays below byteCount because the count comes from the division.
                        int entryCount = checked((int)(byteCount / (uint)entryLength));
                        var results = new List<SMBusIdentificationResult>(entryCount);
                        for (int index = 0; index < entryCount; index++)
                            results.Add(Marshal.PtrToStructure<SMBusIdentificationResult>(
                                IntPtr.Add(buffer, index * entryLength)));
                        value = results;
                        return true;
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(buffer);
                    }
                }

                // After every round hit a growing list, the last retryable failure is returned
                // with false.
                failure = retryableFailure;
                return false;
            }
        }

        /// <summary>
        /// Shorthand that takes the SMBus lock through TryAcquireAccess with the given control
        /// code, which is used only if the lock times out.
        /// </summary>
        private static bool TryAcquireSMBusAccess(
            NativeHardwareBackend? backend,
            uint controlCode,
            out IDisposable? guard,
            out int errorCode,
            out DriverIoctlFailure? failure)
        {
            return TryAcquireAccess(
                HardwareAccessLock.SMBus, backend, controlCode,
                out guard, out errorCode, out failure);
        }

        /// <summary>
        /// Takes the named hardware lock and returns it as a disposable guard that the caller must
        /// dispose. The lock is taken through the backend when one is given and through the static
        /// DriverHardwareAccessMutexes otherwise. Only TimeoutException is caught. It becomes a
        /// failure with the platform's timeout error, which the backend adopts when present, and a
        /// warning is logged.
        /// </summary>
        private static bool TryAcquireAccess(
            HardwareAccessLock accessLock,
            NativeHardwareBackend? backend,
            uint controlCode,
            out IDisposable? guard,
            out int errorCode,
            out DriverIoctlFailure? failure)
        {
            try
            {
                guard = backend is null
                    ? DriverHardwareAccessMutexes.Acquire(accessLock)
                    : backend.AcquireHardwareAccess(accessLock);
                errorCode = WinError.SUCCESS;
                failure = null;
                return true;
            }
            catch (TimeoutException)
            {
                guard = null;
                // The error code depends on the platform, so a timeout reads the same way as other
                // native errors on each system.
                errorCode = OperatingSystem.IsWindows()
                    ? WinError.TIMEOUT
                    : 110; // ETIMEDOUT on Linux.
                failure = DriverIoctlFailure.FromAccessMutexTimeout(
                    controlCode, errorCode);
                backend?.AdoptIoctlFailure(failure);
                DriverLog.Warn("The hardware operation was aborted because the access mutex timed out.");
                return false;
            }
        }

        /// <summary>
        /// Looks up the lock for the packet's address space. Spaces with no lock go straight to the
        /// driver, others run under their lock, and a timeout is reported against the generic
        /// hardware access code.
        /// </summary>
        private static bool TryHardwareAccess(
            NativeHardwareBackend? backend,
            ref DriverHardwareAccessPacket packet,
            out DriverIoctlFailure? failure)
        {
            HardwareAccessLock? addressSpaceLock =
                DriverHardwareAccessMutexes.GetAddressSpaceLock(packet.Space);
            if (!addressSpaceLock.HasValue)
                return TryHardwareAccessUnlocked(backend, ref packet, out failure);

            if (!TryAcquireAccess(
                    addressSpaceLock.Value, backend, IOCTL_HAWK_HARDWARE_ACCESS,
                    out IDisposable? guard, out _, out failure))
                return false;

            using (guard)
            {
                return TryHardwareAccessUnlocked(backend, ref packet, out failure);
            }
        }

        /// <summary>
        /// Sends the hardware access packet in and out of the same struct with no lock. A
        /// successful call that returned less than the packet size is reported as invalid.
        /// </summary>
        private static bool TryHardwareAccessUnlocked(
            NativeHardwareBackend? backend,
            ref DriverHardwareAccessPacket packet,
            out DriverIoctlFailure? failure)
        {
            uint packetLength = (uint)Marshal.SizeOf<DriverHardwareAccessPacket>();
            bool success = backend.TryControlObserved(
                IOCTL_HAWK_HARDWARE_ACCESS,
                ref packet, packetLength,
                ref packet, packetLength,
                out uint returned, out _, out failure);
            if (success && returned < packetLength)
            {
                failure = backend.ReportInvalidIoctlResponse(
                    IOCTL_HAWK_HARDWARE_ACCESS, packetLength, packetLength, returned);
                return false;
            }
            return success;
        }
        #endregion Driver Functions

        #region Embedded Controller
        /// <summary>
        /// EC reads go through TryExecuteEmbeddedControllerIoctlCore, which takes no hardware lock.
        /// The value is set only on success.
        /// </summary>
        public static bool TryReadEmbeddedControllerMmioValue(
            NativeHardwareBackend? deviceHandle,
            EmbeddedControllerMmioReadKind kind,
            uint registerOffset, byte width,
            out ulong value, out DriverIoctlFailure? failure)
        {
            value = 0;
            EmbeddedControllerMmioReadPacket packet = EmbeddedControllerMmioReadPacket.Create(
                kind, registerOffset, width);
            if (!TryExecuteEmbeddedControllerIoctlCore(
                    deviceHandle, IOCTL_EMBEDDED_CONTROLLER_MMIO_READ, ref packet, out _, out failure))
                return false;

            value = packet.Value;
            return true;
        }

        /// <summary>
        /// Reads one byte for a chip index, command and index. The reply byte comes back in the
        /// packet's Value.
        /// </summary>
        public static bool TryReadEmbeddedControllerCommandByte(
            NativeHardwareBackend? deviceHandle,
            uint chipIndex, byte command, byte index,
            out byte value, out DriverIoctlFailure? failure)
        {
            value = 0;
            EmbeddedControllerCommandPacket packet =
                EmbeddedControllerCommandPacket.CreateRead(chipIndex, command, index);
            if (!TryExecuteEmbeddedControllerIoctlCore(
                    deviceHandle, IOCTL_EMBEDDED_CONTROLLER_COMMAND, ref packet, out _, out failure))
                return false;

            value = packet.Value;
            return true;
        }

        /// <summary>
        /// The write uses the same command code with a write packet and requires the full packet to
        /// come back, though no field of the reply is used.
        /// </summary>
        public static bool TryWriteEmbeddedControllerCommandByte(
            NativeHardwareBackend? deviceHandle,
            uint chipIndex, byte command, byte value,
            out DriverIoctlFailure? failure)
        {
            EmbeddedControllerCommandPacket packet =
                EmbeddedControllerCommandPacket.CreateWrite(chipIndex, command, value);
            return TryExecuteEmbeddedControllerIoctlCore(
                deviceHandle, IOCTL_EMBEDDED_CONTROLLER_COMMAND, ref packet, out _, out failure);
        }

        /// <summary>
        /// Opens a controller session and reports whether the controller is enabled. After a
        /// successful call the session must be active; otherwise an invalid response is reported
        /// using the packet size for all three lengths, because the core helper has already checked
        /// the length. The acquire, set and release calls share one code.
        /// </summary>
        public static bool TryAcquireGigabyteIteController(
            NativeHardwareBackend? deviceHandle,
            out bool enabled,
            out DriverIoctlFailure? failure)
        {
            enabled = false;
            GigabyteIteControllerPacket packet = GigabyteIteControllerPacket.Create(
                GigabyteIteControllerOperation.Acquire, false);
            if (!TryExecuteEmbeddedControllerIoctlCore(
                    deviceHandle, IOCTL_EMBEDDED_CONTROLLER_GIGABYTE_ITE_CONTROL,
                    ref packet, out _, out failure))
            {
                return false;
            }

            // enabled is set before the session check, so it can be true even when false is
            // returned for an inactive session.
            enabled = packet.Enabled != 0;
            if (packet.SessionActive == 0)
            {
                uint packetSize = (uint)Marshal.SizeOf<GigabyteIteControllerPacket>();
                failure = deviceHandle!.ReportInvalidIoctlResponse(
                    IOCTL_EMBEDDED_CONTROLLER_GIGABYTE_ITE_CONTROL,
                    packetSize,
                    packetSize,
                    packetSize);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both the active session and the enabled echo must match. Asking for true requires
        /// Enabled to be 1, and asking for false requires 0.
        /// </summary>
        public static bool TrySetGigabyteIteControllerEnabled(
            NativeHardwareBackend? deviceHandle,
            bool enabled,
            out DriverIoctlFailure? failure)
        {
            GigabyteIteControllerPacket packet = GigabyteIteControllerPacket.Create(
                GigabyteIteControllerOperation.SetEnabled, enabled);
            if (!TryExecuteEmbeddedControllerIoctlCore(
                    deviceHandle, IOCTL_EMBEDDED_CONTROLLER_GIGABYTE_ITE_CONTROL,
                    ref packet, out _, out failure))
            {
                return false;
            }

            if (packet.SessionActive == 0 || packet.Enabled != (byte)(enabled ? 1 : 0))
            {
                uint packetSize = (uint)Marshal.SizeOf<GigabyteIteControllerPacket>();
                failure = deviceHandle!.ReportInvalidIoctlResponse(
                    IOCTL_EMBEDDED_CONTROLLER_GIGABYTE_ITE_CONTROL,
                    packetSize,
                    packetSize,
                    packetSize);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Succeeds only when the driver reports the session closed. An active session after
        /// release is reported as an invalid response.
        /// </summary>
        public static bool TryReleaseGigabyteIteController(
            NativeHardwareBackend? deviceHandle,
            out DriverIoctlFailure? failure)
        {
            GigabyteIteControllerPacket packet = GigabyteIteControllerPacket.Create(
                GigabyteIteControllerOperation.Release, false);
            if (!TryExecuteEmbeddedControllerIoctlCore(
                    deviceHandle, IOCTL_EMBEDDED_CONTROLLER_GIGABYTE_ITE_CONTROL,
                    ref packet, out _, out failure))
            {
                return false;
            }

            if (packet.SessionActive != 0)
            {
                uint packetSize = (uint)Marshal.SizeOf<GigabyteIteControllerPacket>();
                failure = deviceHandle!.ReportInvalidIoctlResponse(
                    IOCTL_EMBEDDED_CONTROLLER_GIGABYTE_ITE_CONTROL,
                    packetSize,
                    packetSize,
                    packetSize);
                return false;
            }

            return true;
        }

        /// <summary>
        /// SMI port used by the overloads that take no port argument. The overloads with a port
        /// pass their own.
        /// </summary>
        private const ushort DefaultSmiPort = 0x00B2;
        /// <summary>
        /// Largest disk number the SMART read accepts, which allows disks numbered 0 through 4095.
        /// </summary>
        private const uint MaximumStorageDiskNumber = 4095;

        /// <summary>
        /// On Linux, the shared Linux EC helper does the read, and its failure is adopted by the
        /// backend when one is given. Elsewhere, the driver call must return a packet whose Data
        /// holds exactly 32 bytes, or an invalid response is reported.
        /// </summary>
        public static bool TryReadChromeOsEcSensorMemoryMap(
            NativeHardwareBackend? deviceHandle,
            out byte[] data,
            out DriverIoctlFailure? failure)
        {
            data = Array.Empty<byte>();
            failure = null;
            if (OperatingSystem.IsLinux())
            {
                bool linuxSuccess = LinuxChromeOsEcAccess.Shared.TryReadSensorMemoryMap(
                    out data, out failure);
                deviceHandle?.AdoptIoctlFailure(failure);
                return linuxSuccess;
            }

            var packet = ChromeOsEcReadPacket.CreateSensorMemoryMap();
            if (!TryExecuteEmbeddedControllerIoctlCore(
                    deviceHandle,
                    IOCTL_EMBEDDED_CONTROLLER_CHROMEOS_READ,
                    ref packet,
                    out _,
                    out failure))
                return false;

            data = packet.Data;
            if (data is null || data.Length != ChromeOsEcConstants.SensorMemoryMapLength)
            {
                uint packetSize = (uint)Marshal.SizeOf<ChromeOsEcReadPacket>();
                failure = deviceHandle!.ReportInvalidIoctlResponse(
                    IOCTL_EMBEDDED_CONTROLLER_CHROMEOS_READ,
                    packetSize,
                    packetSize,
                    packetSize);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the ChromeOS EC sensor memory map on systems that do not expose a Windows driver IOCTL.
        /// </summary>
        public static bool TryReadChromeOsEcSensorMemoryMap(
            out byte[] data,
            out DriverIoctlFailure? failure)
        {
            data = Array.Empty<byte>();
            failure = null;
            // Without a backend only Linux can answer. On other systems the result is false with
            // empty data and no failure.
            return OperatingSystem.IsLinux() &&
                LinuxChromeOsEcAccess.Shared.TryReadSensorMemoryMap(out data, out failure);
        }

        /// <summary>
        /// Reads the 32-byte name field of one of 24 sensors and turns it into text. The name ends
        /// at the first zero byte or at 32 bytes, every byte before that must be printable ASCII
        /// from 32 through 126, and the trimmed result must not be blank. For example, the bytes C,
        /// P, U, 0 give "CPU", while a tab at index 1 rejects the whole name.
        /// </summary>
        public static bool TryReadChromeOsEcTemperatureSensorName(
            NativeHardwareBackend? deviceHandle,
            uint sensorIndex,
            out string name,
            out DriverIoctlFailure? failure)
        {
            name = string.Empty;
            failure = null;
            // This runs before the index check, so it happens even for an index that is then
            // rejected.
            if (OperatingSystem.IsLinux())
                LinuxChromeOsEcAccess.Shared.ResetIoctlFailure();
            // Index 24 and above return false with no driver call and failure null.
            if (sensorIndex >= ChromeOsEcConstants.TemperatureSensorCount)
                return false;

            ChromeOsEcReadPacket packet;
            byte[] packetData;
            if (OperatingSystem.IsLinux())
            {
                DriverIoctlFailure? linuxFailure;
                bool linuxSuccess = LinuxChromeOsEcAccess.Shared.TryReadTemperatureSensorName(
                    sensorIndex, out packetData, out linuxFailure);
                failure = linuxFailure;
                // The Linux failure is both returned and adopted by the backend, when one is
                // given, before success is tested.
                deviceHandle?.AdoptIoctlFailure(failure);
                if (!linuxSuccess)
                    return false;
            }
            else
            {
                packet = ChromeOsEcReadPacket.CreateTemperatureSensorName(sensorIndex);
                if (!TryExecuteEmbeddedControllerIoctlCore(
                        deviceHandle,
                        IOCTL_EMBEDDED_CONTROLLER_CHROMEOS_READ,
                        ref packet,
                        out _,
                        out failure))
                    return false;
                packetData = packet.Data;
            }

            // A reply of the wrong length returns false without reporting a failure, unlike the
            // memory map read.
            if (packetData is null || packetData.Length != ChromeOsEcConstants.TemperatureSensorNameLength)
                return false;

            // Without a zero byte the whole 32-byte field counts as the name.
            int length = Array.IndexOf(packetData, (byte)0);
            if (length < 0)
                length = packetData.Length;

            for (int index = 0; index < length; index++)
            {
                byte value = packetData[index];
                if (value is < 32 or > 126)
                    return false;
            }

            // Trimming removes the padding spaces, so a field of only spaces passes the character
            // check but fails the blank test.
            name = System.Text.Encoding.ASCII.GetString(packetData, 0, length).Trim();
            return !string.IsNullOrWhiteSpace(name);
        }

        /// <summary>
        /// Reads a temperature sensor name on systems that do not expose a driver IOCTL.
        /// </summary>
        public static bool TryReadChromeOsEcTemperatureSensorName(
            uint sensorIndex,
            out string name,
            out DriverIoctlFailure? failure)
        {
            name = string.Empty;
            failure = null;
            // On systems other than Linux this returns false at once. On Linux it calls the
            // backend overload with a null backend, so no failure is adopted.
            return OperatingSystem.IsLinux() &&
                TryReadChromeOsEcTemperatureSensorName(null, sensorIndex, out name, out failure);
        }

        /// <summary>
        /// Only fan indexes 0 and 1 are accepted, and a zero expected maximum is rejected; both
        /// cases return false with no failure. The packet carries the raw target and the expected
        /// maximum to the driver.
        /// </summary>
        public static bool TrySetLenovoLegionFanTarget(
            NativeHardwareBackend? backend,
            byte fanIndex,
            byte targetRaw,
            byte expectedMaximumRaw,
            out DriverIoctlFailure? failure)
        {
            failure = null;
            if (fanIndex > 1 || expectedMaximumRaw == 0)
                return false;

            var packet = LenovoLegionEcPacket.Create(
                LenovoLegionEcOperation.SetTarget,
                fanIndex,
                targetRaw,
                expectedMaximumRaw);
            return TryExecuteLenovoLegionEc(backend, ref packet, out failure);
        }

        /// <summary>
        /// Restores one fan, 0 or 1, sending zero target and maximum. The reply must echo those
        /// zeros.
        /// </summary>
        public static bool TryRestoreLenovoLegionFan(
            NativeHardwareBackend? backend,
            byte fanIndex,
            out DriverIoctlFailure? failure)
        {
            failure = null;
            if (fanIndex > 1)
                return false;

            var packet = LenovoLegionEcPacket.Create(
                LenovoLegionEcOperation.Restore, fanIndex, 0, 0);
            return TryExecuteLenovoLegionEc(backend, ref packet, out failure);
        }

        /// <summary>
        /// Releases fan control for both fans, with all packet fields zero apart from the
        /// operation.
        /// </summary>
        public static bool TryReleaseLenovoLegionFanControl(
            NativeHardwareBackend? backend,
            out DriverIoctlFailure? failure)
        {
            var packet = LenovoLegionEcPacket.Create(
                LenovoLegionEcOperation.Release, 0, 0, 0);
            return TryExecuteLenovoLegionEc(backend, ref packet, out failure);
        }

        /// <summary>
        /// Runs one fan-control EC packet under the ISA bus lock. The operation, fan index, target
        /// and expected maximum are saved first because the reply overwrites the packet. The reply
        /// must be full-length, carry its own size and version 1, echo those four fields, set no
        /// ManualMask bits beyond the low two and keep both fan readings within 16 bits.
        /// </summary>
        private static bool TryExecuteLenovoLegionEc(
            NativeHardwareBackend? backend,
            ref LenovoLegionEcPacket packet,
            out DriverIoctlFailure? failure)
        {
            if (!TryAcquireAccess(
                    HardwareAccessLock.IsaBus,
                    backend,
                    IOCTL_EMBEDDED_CONTROLLER_LENOVO_LEGION_CONTROL,
                    out IDisposable? guard,
                    out _,
                    out failure))
                return false;

            using (guard)
            {
                var operation = packet.Operation;
                uint fanIndex = packet.FanIndex;
                uint targetRaw = packet.TargetRaw;
                byte expectedMaximumRaw = packet.ExpectedMaximumRaw;
                uint packetSize = (uint)Marshal.SizeOf<LenovoLegionEcPacket>();
                if (!backend.TryControlObserved(
                        IOCTL_EMBEDDED_CONTROLLER_LENOVO_LEGION_CONTROL,
                        ref packet,
                        packetSize,
                        ref packet,
                        packetSize,
                        out uint returnedLength,
                        out _,
                        out failure))
                    return false;

                // For instance, ManualMask 3 passes and 4 fails, and a Fan1Raw of 0x1FFFF fails
                // the 16-bit check.
                if (returnedLength != packetSize ||
                    packet.Size != packetSize ||
                    packet.Version != InteropConstants.LENOVO_LEGION_EC_ACCESS_VERSION ||
                    packet.Operation != operation ||
                    packet.FanIndex != fanIndex ||
                    packet.TargetRaw != targetRaw ||
                    packet.ExpectedMaximumRaw != expectedMaximumRaw ||
                    (packet.ManualMask & ~3u) != 0 ||
                    (packet.Fan1Raw & ~0xFFFFu) != 0 ||
                    (packet.Fan2Raw & ~0xFFFFu) != 0)
                {
                    failure = backend.ReportInvalidIoctlResponse(
                        IOCTL_EMBEDDED_CONTROLLER_LENOVO_LEGION_CONTROL,
                        packetSize,
                        packetSize,
                        returnedLength);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Maps an EC offset onto function 2144 plus the offset, so offset 3 gives 2147. This
        /// shares the device type and buffered method with the CPU codes.
        /// </summary>
        private static uint CreateEmbeddedControllerIoctl(
            uint functionOffset,
            IoControlAccess access)
        {
            return Kernel32.CtlCode(
                InteropConstants.HAWK_DEVICE_TYPE,
                InteropConstants.HAWK_IOCTL_EMBEDDED_CONTROLLER_BASE + functionOffset,
                IoControlMethod.Buffered,
                access);
        }

        /// <summary>
        /// Sends the packet in and out of the same struct without taking a lock. A successful call
        /// that returned fewer bytes than the struct is reported as invalid. Callers that need a
        /// lock take it before calling.
        /// </summary>
        private static bool TryExecuteEmbeddedControllerIoctlCore<TPacket>(
            NativeHardwareBackend? deviceHandle,
            uint ioctl,
            ref TPacket packet,
            out int errorCode,
            out DriverIoctlFailure? failure)
            where TPacket : struct
        {
            uint packetSize = (uint)Marshal.SizeOf<TPacket>();
            bool success = deviceHandle.TryControlObserved(
                ioctl,
                ref packet, packetSize,
                ref packet, packetSize,
                out uint returnedLength, out errorCode, out failure);
            if (success && returnedLength < packetSize)
            {
                failure = deviceHandle.ReportInvalidIoctlResponse(
                    ioctl, packetSize, packetSize, returnedLength);
                return false;
            }

            return success;
        }
        #endregion Embedded Controller

        #region GPU
        /// <summary>
        /// Maps a GPU offset onto function 2240 plus the offset, so offset 2 gives 2242.
        /// </summary>
        private static uint CreateGPUIoctl(uint functionOffset, IoControlAccess access)
        {
            return Kernel32.CtlCode(
                InteropConstants.HAWK_DEVICE_TYPE,
                InteropConstants.HAWK_IOCTL_GPU_BASE + functionOffset,
                IoControlMethod.Buffered,
                access);
        }

        /// <summary>
        /// GPU reads address the device by PCI segment, bus, device and function. The reply fills
        /// the packet, which stays as the driver left it even on failure.
        /// </summary>
        public static bool TryReadNvidiaGpuThermalRegisters(
            NativeHardwareBackend? backend,
            ushort segment, byte bus, byte device, byte function,
            out NvidiaGpuThermalRegisterPacket packet,
            out DriverIoctlFailure? failure)
        {
            packet = NvidiaGpuThermalRegisterPacket.Create(segment, bus, device, function);
            return TryExecuteGPUIoctl(
                backend, IOCTL_GPU_NVIDIA_THERMAL_REGISTERS_READ,
                ref packet, true, out _, out failure);
        }

        /// <summary>
        /// Adds a route, device address and register address to the PCI location. The byte read
        /// comes back inside the returned packet.
        /// </summary>
        public static bool TryReadNvidiaGpuI2CByte(
            NativeHardwareBackend? backend,
            ushort segment, byte bus, byte device, byte function,
            byte route, byte deviceAddress, byte registerAddress,
            out NvidiaGpuI2CReadPacket packet,
            out DriverIoctlFailure? failure)
        {
            packet = NvidiaGpuI2CReadPacket.Create(
                segment, bus, device, function, route, deviceAddress, registerAddress);
            return TryExecuteGPUIoctl(
                backend, IOCTL_GPU_NVIDIA_I2C_READ,
                ref packet, true, out _, out failure);
        }

        /// <summary>
        /// Same addressing and reply handling as the thermal register read, with its own packet
        /// type.
        /// </summary>
        public static bool TryReadNvidiaGpuMemoryTemperatures(
            NativeHardwareBackend? backend,
            ushort segment, byte bus, byte device, byte function,
            out NvidiaGpuMemoryTemperaturePacket packet,
            out DriverIoctlFailure? failure)
        {
            packet = NvidiaGpuMemoryTemperaturePacket.Create(segment, bus, device, function);
            return TryExecuteGPUIoctl(
                backend, IOCTL_GPU_NVIDIA_MEMORY_TEMPERATURE_READ,
                ref packet, true, out _, out failure);
        }

        public static bool TryReadAmdGpuMemoryTemperatures(
            NativeHardwareBackend? backend,
            ushort segment, byte bus, byte device, byte function,
            out AmdGpuMemoryTemperaturePacket packet,
            out DriverIoctlFailure? failure)
        {
            packet = AmdGpuMemoryTemperaturePacket.Create(segment, bus, device, function);
            return TryExecuteGPUIoctl(
                backend, IOCTL_GPU_AMD_MEMORY_TEMPERATURE_READ,
                ref packet, true, out _, out failure);
        }

        /// <summary>
        /// Unlike the other GPU reads, a failed call resets packet to default, so no partial
        /// telemetry is returned.
        /// </summary>
        public static bool TryReadAmdCedarGpuTelemetry(
            NativeHardwareBackend? backend,
            ushort segment, byte bus, byte device, byte function,
            out AmdCedarGpuTelemetryPacket packet,
            out DriverIoctlFailure? failure)
        {
            packet = AmdCedarGpuTelemetryPacket.Create(segment, bus, device, function);
            if (TryExecuteGPUIoctl(
                backend, IOCTL_GPU_AMD_CEDAR_TELEMETRY_READ,
                ref packet, true, out _, out failure))
            {
                return true;
            }

            packet = default;
            return false;
        }

        /// <summary>
        /// Same marshaling steps as TryExecuteCPUIoctl, but under the PCI lock and without
        /// NormalizeCPUPacket, so GPU packet arrays are sent as the caller built them. A partial
        /// reply is copied back, and a short successful reply fails.
        /// </summary>
        private static bool TryExecuteGPUIoctl<T>(
            NativeHardwareBackend? backend,
            uint ioctl,
            ref T packet,
            bool hasOutput,
            out int errorCode,
            out DriverIoctlFailure? failure)
            where T : struct
        {
            if (!TryAcquireAccess(HardwareAccessLock.Pci, backend, ioctl,
                out IDisposable? guard, out errorCode, out failure))
                return false;

            using (guard)
            {
                int size = Marshal.SizeOf(typeof(T));
                nint buffer = Marshal.AllocHGlobal(size);
                bool initialized = false;
                try
                {
                    Marshal.StructureToPtr(packet, buffer, false);
                    initialized = true;
                    bool success = backend!.TryControlObserved(
                        ioctl,
                        buffer, (uint)size,
                        hasOutput ? buffer : nint.Zero, (uint)(hasOutput ? size : 0),
                        out uint returned, out errorCode, out failure);
                    if (hasOutput && (success || returned > 0))
                        packet = Marshal.PtrToStructure<T>(buffer);
                    if (success && hasOutput && returned < size)
                    {
                        failure = backend.ReportInvalidIoctlResponse(
                            ioctl, (uint)size, (uint)size, returned);
                        return false;
                    }

                    return success;
                }
                finally
                {
                    if (initialized)
                        Marshal.DestroyStructure<T>(buffer);
                    Marshal.FreeHGlobal(buffer);
                }
            }
        }
        #endregion GPU

        #region IPMI
        /// <summary>
        /// General IPMI request with a caller-chosen network function, LUN and command. Passing no
        /// expected length skips the request-echo and response-length checks that the adapter
        /// routes get.
        /// </summary>
        public static bool TryReadIPMI(
            NativeHardwareBackend? backend,
            uint index,
            byte netFn,
            byte lun,
            byte command,
            byte[] request,
            out byte completionCode,
            out byte[] response,
            out DriverIoctlFailure? failure)
        {
            return TryReadIPMIPacket(
                backend, IOCTL_IPMI_READ, index, netFn, lun, command,
                request, null, out completionCode, out response, out failure);
        }

        /// <summary>
        /// Reads one H13SRA SPD page through the adapter-specific IPMI route.
        /// </summary>
        public static bool TryReadH13SRASpdPage(
            NativeHardwareBackend? backend,
            uint index,
            byte slot,
            byte page,
            out byte completionCode,
            out byte[] data,
            out DriverIoctlFailure? failure)
        {
            // Only interface 0, slots 0 to 3 and pages 0 to 7, on Windows or Linux, reach the
            // driver. Anything else returns false with completion code 0xFF and no failure.
            if ((!OperatingSystem.IsWindows() && !OperatingSystem.IsLinux()) ||
                index != 0 || slot >= 4 || page >= 8)
            {
                completionCode = 0xFF;
                data = Array.Empty<byte>();
                failure = null;
                return false;
            }

            // The route sends zeros for NetFn, LUN and command and packs the slot and page as a
            // two-byte request. The reply must echo both bytes.
            return TryReadIPMIPacket(
                backend,
                IOCTL_IPMI_H13SRA_SPD_READ,
                index,
                0,
                0,
                0,
                new[] { slot, page },
                H13SRASpdPageLength,
                out completionCode,
                out data,
                out failure);
        }

        public static bool TryReadH13SRASpdThermalRegister(
            NativeHardwareBackend? backend,
            uint index,
            byte slot,
            byte register,
            out byte completionCode,
            out byte[] response,
            out DriverIoctlFailure? failure)
        {
            // Maps the register to the reply length it must produce: registers 5, 26 and 51 return
            // one byte, and 28, 30, 32, 34 and 49 return two. Any other register maps to 0, which
            // the check below rejects.
            int expectedLength = register switch
            {
                5 or 26 or 51 => 1,
                28 or 30 or 32 or 34 or 49 => 2,
                _ => 0
            };

            if ((!OperatingSystem.IsWindows() && !OperatingSystem.IsLinux()) ||
                index != 0 ||
                slot >= 4 ||
                expectedLength == 0)
            {
                completionCode = 0xFF;
                response = Array.Empty<byte>();
                failure = null;
                return false;
            }

            return TryReadIPMIPacket(
                backend,
                IOCTL_IPMI_H13SRA_SPD_THERMAL_READ,
                index,
                0,
                0,
                0,
                new[] { slot, register },
                expectedLength,
                out completionCode,
                out response,
                out failure);
        }

        /// <summary>
        /// Shared IPMI sender that fills a fixed packet with a 32-byte request area and a 256-byte
        /// response area, sends it without a lock and checks the echoed fields. When expectedLength
        /// is given, the first two request bytes and the response length are checked as well. On
        /// success it returns the completion code and a copy of the response bytes.
        /// </summary>
        private static bool TryReadIPMIPacket(
            NativeHardwareBackend? backend,
            uint ioctl,
            uint index,
            byte netFn,
            byte lun,
            byte command,
            byte[] request,
            int? expectedLength,
            out byte completionCode,
            out byte[] response,
            out DriverIoctlFailure? failure)
        {
            completionCode = 0xFF;
            response = Array.Empty<byte>();
            failure = null;
            // The interface index must be below 16, the LUN at most 3 and the request at most 32
            // bytes. A null backend or request fails here with no failure set.
            if (backend is null || index >= 16u ||
                lun > 3 || request is null || request.Length > IPMIConstants.MaximumRequestLength)
            {
                return false;
            }

            // The request and response arrays are always 32 and 256 bytes, and RequestLength gives
            // the number of request bytes in use.
            var packet = new IPMIMonitoringPacket
            {
                Size = (uint)Marshal.SizeOf<IPMIMonitoringPacket>(),
                Version = IPMIConstants.PacketVersion,
                Index = index,
                NetFn = netFn,
                Lun = lun,
                Command = command,
                RequestLength = (uint)request.Length,
                Request = new byte[IPMIConstants.MaximumRequestLength],
                Response = new byte[IPMIConstants.MaximumResponseLength]
            };
            Buffer.BlockCopy(request, 0, packet.Request, 0, request.Length);

            uint buffer = packet.Size;
            if (!backend.TryControlObserved(
                ioctl, ref packet, buffer, ref packet, buffer,
                out uint bytesReturned, out _, out failure))
                return false;
            // The reply must be full-size and echo the size, version 1, interface, NetFn, LUN and
            // command, with a 256-byte response whose length is at most 256. On the adapter routes
            // it must also echo both request bytes, and its response length must equal the
            // expected length when the completion code is 0 and be zero otherwise. For example, a
            // 128-byte page with completion 0 passes, while a nonzero completion with 5 bytes
            // fails.
            if (bytesReturned != buffer ||
                packet.Size != buffer ||
                packet.Version != IPMIConstants.PacketVersion ||
                packet.Index != index ||
                packet.NetFn != netFn ||
                packet.Lun != lun ||
                packet.Command != command ||
                packet.Response is null ||
                packet.Response.Length != IPMIConstants.MaximumResponseLength ||
                packet.ResponseLength > IPMIConstants.MaximumResponseLength ||
                (expectedLength.HasValue &&
                 (packet.RequestLength != request.Length ||
                  packet.Request is null ||
                  packet.Request.Length < 2 ||
                  packet.Request[0] != request[0] ||
                  packet.Request[1] != request[1] ||
                  packet.ResponseLength != (packet.CompletionCode == 0
                      ? expectedLength.Value
                      : 0))))
            {
                failure = backend.ReportInvalidIoctlResponse(
                    ioctl, buffer, buffer, bytesReturned);
                return false;
            }

            // The response is copied into an array sized to ResponseLength, so the unused tail of
            // the 256-byte field is dropped.
            completionCode = packet.CompletionCode;
            response = new byte[packet.ResponseLength];
            Buffer.BlockCopy(packet.Response, 0, response, 0, response.Length);
            DriverLog.Trace(
                $"IPMI response: Interface={index}, NetFn=0x{netFn:X2}, LUN={lun}, " +
                $"Command=0x{command:X2}, Completion=0x{completionCode:X2}, Length={response.Length}.");
            return true;
        }
        #endregion IPMI

        #region Lenovo Legion
        /// <summary>
        /// Queries Lenovo Legion EC fan state through the dedicated driver operation.
        /// </summary>
        public static bool TryReadLenovoLegionEcState(
            NativeHardwareBackend? backend,
            out LenovoLegionEcPacket state,
            out DriverIoctlFailure? failure)
        {
            // A Query packet with zero fields goes through the same lock and echo checks as the
            // control operations. The reply state is returned in state.
            state = LenovoLegionEcPacket.Create(LenovoLegionEcOperation.Query, 0, 0, 0);
            return TryExecuteLenovoLegionEc(backend, ref state, out failure);
        }
        #endregion Lenovo Legion

        #region Mainboard Chip
        /// <summary>
        /// Reads one 32-bit value with no input under the ISA bus lock. A reply shorter than four
        /// bytes is invalid, and the value is reset to zero on every failure.
        /// </summary>
        public static bool TryDetectMainboardChips(
            NativeHardwareBackend? backend,
            out uint value,
            out DriverIoctlFailure? failure)
        {
            value = 0;
            if (!TryAcquireAccess(
                HardwareAccessLock.IsaBus,
                backend,
                IOCTL_MAINBOARD_CHIP_DETECT,
                out IDisposable? guard,
                out _,
                out failure))
                return false;

            using (guard)
            {
                if (!backend.TryControlObserved(
                    IOCTL_MAINBOARD_CHIP_DETECT,
                    ref value, sizeof(uint),
                    out uint bytesReturned, out _, out failure))
                {
                    value = 0;
                    return false;
                }

                if (bytesReturned < sizeof(uint))
                {
                    failure = backend.ReportInvalidIoctlResponse(
                        IOCTL_MAINBOARD_CHIP_DETECT,
                        0,
                        sizeof(uint),
                        bytesReturned);
                    value = 0;
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Same probe, allocate and fetch loop as the SMBus identification reader, but under the
        /// ISA bus lock and returning MainboardChipInfo entries. An empty snapshot is success with
        /// an empty list.
        /// </summary>
        public static bool TryGetMainboardChipIdentificationResults(
            NativeHardwareBackend? backend,
            out IReadOnlyList<MainboardChipInfo> value,
            out DriverIoctlFailure? failure)
        {
            value = Array.Empty<MainboardChipInfo>();
            failure = null;
            if (!TryAcquireAccess(
                HardwareAccessLock.IsaBus,
                backend,
                IOCTL_MAINBOARD_CHIP_IDENTIFY,
                out IDisposable? guard,
                out _,
                out failure))
                return false;

            using (guard)
            {
                int entryLength = Marshal.SizeOf<MainboardChipInfo>();
                DriverIoctlFailure? retryableFailure = null;
                for (int attempt = 0; attempt < MainboardChipSnapshotMaximumAttempts; attempt++)
                {
                    if (!backend.TryControlObserved(
                        IOCTL_MAINBOARD_CHIP_IDENTIFY,
                        nint.Zero, 0,
                        nint.Zero, 0,
                        out uint requiredBufferSize, out int lastError, out failure) &&
                        lastError != WinError.MORE_DATA)
                    {
                        return false;
                    }

                    if (requiredBufferSize == 0)
                    {
                        failure = null;
                        return true;
                    }
                    if (requiredBufferSize > int.MaxValue || requiredBufferSize % (uint)entryLength != 0)
                    {
                        failure = backend.ReportInvalidIoctlResponse(
                            IOCTL_MAINBOARD_CHIP_IDENTIFY,
                            0,
                            0,
                            requiredBufferSize);
                        return false;
                    }

                    IntPtr buffer = Marshal.AllocHGlobal((int)requiredBufferSize);
                    try
                    {
                        if (!backend.TryControlObserved(
                            IOCTL_MAINBOARD_CHIP_IDENTIFY,
                            nint.Zero, 0,
                            buffer, requiredBufferSize,
                            out uint byteCount, out lastError, out failure))
                        {
                            if (lastError == 122 || // ERROR_INSUFFICIENT_BUFFER
                                lastError == WinError.MORE_DATA)
                            {
                                retryableFailure = failure;
                                continue;
                            }
                            return false;
                        }

                        if (byteCount == 0)
                        {
                            failure = null;
                            return true;
                        }
                        if (byteCount > requiredBufferSize || byteCount % (uint)entryLength != 0)
                        {
                            failure = backend.ReportInvalidIoctlResponse(
                                IOCTL_MAINBOARD_CHIP_IDENTIFY,
                                0,
                                requiredBufferSize,
                                byteCount);
                            return false;
                        }

                        int entryCount = checked((int)(byteCount / (uint)entryLength));
                        var results = new List<MainboardChipInfo>(entryCount);
                        for (int index = 0; index < entryCount; index++)
                            results.Add(Marshal.PtrToStructure<MainboardChipInfo>(
                                IntPtr.Add(buffer, index * entryLength)));

                        value = results;
                        return true;
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(buffer);
                    }
                }

                failure = retryableFailure;
                return false;
            }
        }

        /// <summary>
        /// A nonzero bank always adds UseBank to the flags, while bank 0 leaves the caller's flags
        /// as they are. Only the low byte of the reply Value is kept, and a short reply is reported
        /// as invalid.
        /// </summary>
        public static bool TryReadMainboardChipRegister(
            NativeHardwareBackend? backend,
            uint chipIndex,
            MainboardChipRegisterSpace space,
            byte registerIndex,
            byte bank,
            MainboardChipRegisterAccessFlags flags,
            out byte value,
            out DriverIoctlFailure? failure)
        {
            value = 0;
            if (!TryAcquireAccess(
                HardwareAccessLock.IsaBus,
                backend,
                IOCTL_MAINBOARD_CHIP_REGISTER_ACCESS,
                out IDisposable? guard,
                out _,
                out failure))
                return false;

            using (guard)
            {
                if (bank != 0)
                    flags |= MainboardChipRegisterAccessFlags.UseBank;

                var packet = MainboardChipRegisterAccessPacket.Create(
                    chipIndex,
                    space,
                    MainboardChipRegisterOperation.Read,
                    registerIndex,
                    bank,
                    flags,
                    0);
                uint packetLength = (uint)Marshal.SizeOf<MainboardChipRegisterAccessPacket>();
                if (!backend.TryControlObserved(
                        IOCTL_MAINBOARD_CHIP_REGISTER_ACCESS,
                        ref packet,
                        packetLength,
                        ref packet,
                        packetLength,
                        out uint bytesReturned,
                        out _,
                        out failure))
                    return false;

                if (bytesReturned < packetLength)
                {
                    failure = backend.ReportInvalidIoctlResponse(
                        IOCTL_MAINBOARD_CHIP_REGISTER_ACCESS,
                        packetLength,
                        packetLength,
                        bytesReturned);
                    return false;
                }

                value = (byte)(packet.Value & 0xFF);
                return true;
            }
        }

        /// <summary>
        /// Builds the same packet as the read with the Write operation and the value. Unlike the
        /// read, the returned length is not compared with the packet size, so only the call's
        /// success decides.
        /// </summary>
        public static bool TryWriteMainboardChipRegister(
            NativeHardwareBackend? backend,
            uint chipIndex,
            MainboardChipRegisterSpace space,
            byte registerIndex,
            byte value,
            byte bank,
            MainboardChipRegisterAccessFlags flags,
            out DriverIoctlFailure? failure)
        {
            if (!TryAcquireAccess(
                HardwareAccessLock.IsaBus,
                backend,
                IOCTL_MAINBOARD_CHIP_REGISTER_ACCESS,
                out IDisposable? guard,
                out _,
                out failure))
                return false;

            using (guard)
            {
                if (bank != 0)
                    flags |= MainboardChipRegisterAccessFlags.UseBank;

                var packet = MainboardChipRegisterAccessPacket.Create(
                    chipIndex,
                    space,
                    MainboardChipRegisterOperation.Write,
                    registerIndex,
                    bank,
                    flags,
                    value);
                uint packetLength = (uint)Marshal.SizeOf<MainboardChipRegisterAccessPacket>();
                return backend.TryControlObserved(
                    IOCTL_MAINBOARD_CHIP_REGISTER_ACCESS,
                    ref packet,
                    packetLength,
                    ref packet,
                    packetLength,
                    out _,
                    out _,
                    out failure);
            }
        }

        /// <summary>
        /// The optional logical device number goes into the packet as given. The reply must be
        /// full-length, and its Value is returned.
        /// </summary>
        public static bool TryReadMainboardChipConfiguration(
            NativeHardwareBackend? backend,
            ushort configIndexPort,
            MainboardChipConfigurationMode mode,
            byte registerIndex,
            byte? logicalDeviceNumber,
            out byte value,
            out DriverIoctlFailure? failure)
        {
            value = 0;
            if (!TryAcquireAccess(
                HardwareAccessLock.IsaBus,
                backend,
                IOCTL_MAINBOARD_CHIP_CONFIGURATION_READ,
                out IDisposable? guard,
                out _,
                out failure))
                return false;

            using (guard)
            {
                var packet = MainboardChipConfigurationReadPacket.Create(
                    configIndexPort,
                    mode,
                    registerIndex,
                    logicalDeviceNumber);
                uint packetLength = (uint)Marshal.SizeOf<MainboardChipConfigurationReadPacket>();
                if (!backend.TryControlObserved(
                        IOCTL_MAINBOARD_CHIP_CONFIGURATION_READ,
                        ref packet,
                        packetLength,
                        ref packet,
                        packetLength,
                        out uint bytesReturned,
                        out _,
                        out failure))
                    return false;

                if (bytesReturned < packetLength)
                {
                    failure = backend.ReportInvalidIoctlResponse(
                        IOCTL_MAINBOARD_CHIP_CONFIGURATION_READ,
                        packetLength,
                        packetLength,
                        bytesReturned);
                    return false;
                }

                value = packet.Value;
                return true;
            }
        }

        /// <summary>
        /// Both configuration controls pass the port and the expected chip ID to
        /// TryControlMainboardChipConfiguration, differing only in the operation.
        /// </summary>
        public static bool TryDisableNuvotonHardwareMonitorIoSpaceLock(
            NativeHardwareBackend? backend,
            ushort configIndexPort,
            ushort expectedChipID,
            out DriverIoctlFailure? failure)
        {
            return TryControlMainboardChipConfiguration(
                backend,
                configIndexPort,
                expectedChipID,
                MainboardChipConfigurationControlOperation.DisableNuvotonHardwareMonitorIoSpaceLock,
                out failure);
        }

        public static bool TryEnableNct6701DHardwareMonitor(
            NativeHardwareBackend? backend,
            ushort configIndexPort,
            ushort expectedChipID,
            out DriverIoctlFailure? failure)
        {
            return TryControlMainboardChipConfiguration(
                backend,
                configIndexPort,
                expectedChipID,
                MainboardChipConfigurationControlOperation.EnableNct6701DHardwareMonitor,
                out failure);
        }

        /// <summary>
        /// Sends the chip description under the ISA bus lock and returns the full reply packet.
        /// value stays default on any failure.
        /// </summary>
        public static bool TryRegisterMainboardChipTransport(
            NativeHardwareBackend? backend,
            MainboardChipInfo chip,
            out MainboardChipTransportRegistrationPacket value,
            out DriverIoctlFailure? failure)
        {
            value = default;
            if (!TryAcquireAccess(
                HardwareAccessLock.IsaBus,
                backend,
                IOCTL_MAINBOARD_CHIP_REGISTER_TRANSPORT,
                out IDisposable? guard,
                out _,
                out failure))
                return false;

            using (guard)
            {
                var packet = MainboardChipTransportRegistrationPacket.Create(chip);
                uint packetLength = (uint)Marshal.SizeOf<MainboardChipTransportRegistrationPacket>();
                if (!backend.TryControlObserved(
                        IOCTL_MAINBOARD_CHIP_REGISTER_TRANSPORT,
                        ref packet,
                        packetLength,
                        ref packet,
                        packetLength,
                        out uint bytesReturned,
                        out _,
                        out failure))
                    return false;

                if (bytesReturned < packetLength)
                {
                    failure = backend.ReportInvalidIoctlResponse(
                        IOCTL_MAINBOARD_CHIP_REGISTER_TRANSPORT,
                        packetLength,
                        packetLength,
                        bytesReturned);
                    return false;
                }

                value = packet;
                return true;
            }
        }

        /// <summary>
        /// Sends one configuration control operation under the ISA bus lock. The configuration mode
        /// is fixed to one enum value for every operation, and the reply must be at least the
        /// packet size.
        /// </summary>
        private static bool TryControlMainboardChipConfiguration(
            NativeHardwareBackend? backend,
            ushort configIndexPort,
            ushort expectedChipID,
            MainboardChipConfigurationControlOperation operation,
            out DriverIoctlFailure? failure)
        {
            if (!TryAcquireAccess(
                HardwareAccessLock.IsaBus,
                backend,
                IOCTL_MAINBOARD_CHIP_CONFIGURATION_CTRL,
                out IDisposable? guard,
                out _,
                out failure))
                return false;

            using (guard)
            {
                var packet = MainboardChipConfigurationControlPacket.Create(
                    configIndexPort,
                    MainboardChipConfigurationMode.WinbondNuvotonFintek,
                    operation,
                    expectedChipID);
                uint packetLength = (uint)Marshal.SizeOf<MainboardChipConfigurationControlPacket>();
                if (!backend.TryControlObserved(
                    IOCTL_MAINBOARD_CHIP_CONFIGURATION_CTRL,
                    ref packet, packetLength,
                    ref packet, packetLength,
                    out uint bytesReturned, out _, out failure))
                    return false;

                if (bytesReturned < packetLength)
                {
                    failure = backend.ReportInvalidIoctlResponse(
                        IOCTL_MAINBOARD_CHIP_CONFIGURATION_CTRL,
                        packetLength,
                        packetLength,
                        bytesReturned);
                    return false;
                }

                return true;
            }
        }
        #endregion Mainboard Chip

        #region Network
        /// <summary>
        /// Rejects a null backend or an index above 31 without a driver call, leaving failure null.
        /// </summary>
        public static bool TryReadAquantiaTemperature(
            NativeHardwareBackend? backend,
            uint index,
            out AquantiaThermalReading reading,
            out DriverIoctlFailure? failure)
        {
            reading = default(AquantiaThermalReading);
            failure = null;
            return backend is not null
                && index <= MaximumAquantiaThermalIndex
                && TryReadAquantiaTemperatureCore(
                    backend, AquantiaThermalPacket.CreateForIndex(index),
                    out reading, out failure);
        }

        /// <summary>
        /// Selects the adapter by PCI address instead of by index. The core read then requires the
        /// reply to echo that address.
        /// </summary>
        public static bool TryReadAquantiaTemperatureByPciAddress(
            NativeHardwareBackend? backend,
            uint pciAddress,
            out AquantiaThermalReading reading,
            out DriverIoctlFailure? failure)
        {
            reading = default(AquantiaThermalReading);
            failure = null;
            return backend is not null
                && TryReadAquantiaTemperatureCore(
                    backend, AquantiaThermalPacket.CreateForPciAddress(pciAddress),
                    out reading, out failure);
        }

        /// <summary>
        /// Sends the packet without a lock. In address mode, marked by Index equal to
        /// uint.MaxValue, the reply must echo the requested PCI address. In both modes it must be
        /// full-length and carry a device ID that fits 16 bits, which is then narrowed to ushort.
        /// </summary>
        private static bool TryReadAquantiaTemperatureCore(
            NativeHardwareBackend backend,
            AquantiaThermalPacket packet,
            out AquantiaThermalReading reading,
            out DriverIoctlFailure? failure)
        {
            reading = default(AquantiaThermalReading);
            // The requested address is saved before the call, because the reply overwrites the
            // packet.
            uint requestedPciAddress = packet.PciAddress;
            bool usePciAddress = packet.Index == uint.MaxValue;
            uint packetSize = (uint)Marshal.SizeOf<AquantiaThermalPacket>();

            bool ioctlSuccess = backend.TryControlObserved(
                IOCTL_NETWORK_AQUANTIA_TEMPERATURE_READ,
                ref packet, packetSize,
                ref packet, packetSize,
                out uint returned, out _, out failure);
            bool invalidResponse = returned != packetSize ||
                packet.DeviceID > 0xFFFFu ||
                (usePciAddress && packet.PciAddress != requestedPciAddress);
            // A call that succeeded but failed the checks is reported as invalid, while a failed
            // call keeps its own failure.
            if (ioctlSuccess && invalidResponse)
                failure = backend.ReportInvalidIoctlResponse(
                    IOCTL_NETWORK_AQUANTIA_TEMPERATURE_READ,
                    packetSize,
                    packetSize,
                    returned);
            if (!ioctlSuccess || invalidResponse)
                return false;

            reading = new AquantiaThermalReading(
                packet.PciAddress, (ushort)packet.DeviceID, packet.TemperatureCelsius);
            return true;
        }
        #endregion Network

        #region SMI
        /// <summary>
        /// Widens the byte command to ushort and uses DefaultSmiPort.
        /// </summary>
        public static bool TryExecuteSmiCall(
            NativeHardwareBackend? backend,
            byte command,
            ushort argument,
            out ushort result,
            out DriverIoctlFailure? failure)
        {
            return TryExecuteSmiCall(
                backend,
                command,
                argument,
                DefaultSmiPort,
                out result,
                out failure);
        }

        /// <summary>
        /// Uses DefaultSmiPort with a 16-bit command.
        /// </summary>
        public static bool TryExecuteSmiCall(
            NativeHardwareBackend? backend,
            ushort command,
            ushort argument,
            out ushort result,
            out DriverIoctlFailure? failure)
        {
            return TryExecuteSmiCall(
                backend,
                command,
                argument,
                DefaultSmiPort,
                out result,
                out failure);
        }

        /// <summary>
        /// Encodes the call as a hardware access read in the SmiCall space, with the command in
        /// Address, the argument in Offset, a two-byte length and the port. The reply is accepted
        /// only when Address fits 32 bits and equals the low 32 bits of Value, and Offset equals
        /// the high 32 bits. The result is the low 16 bits of Value.
        /// </summary>
        public static bool TryExecuteSmiCall(
            NativeHardwareBackend? backend,
            ushort command,
            ushort argument,
            ushort smiPort,
            out ushort result,
            out DriverIoctlFailure? failure)
        {
            result = 0;
            var packet = DriverHardwareAccessPacket.Create(
                DriverHardwareAccessSpace.SmiCall,
                DriverHardwareAccessOperation.Read,
                command,
                argument,
                sizeof(ushort),
                0,
                smiPort);
            if (!TryHardwareAccess(backend, ref packet, out failure))
                return false;
            // For example, a reply with Value 0x0000003400001234, Address 0x1234 and Offset 0x34
            // passes and yields 0x1234, while the same Value with Address 0x12 is rejected.
            if (packet.Address > uint.MaxValue ||
                packet.Address != (packet.Value & 0xFFFFFFFFUL) ||
                packet.Offset != (packet.Value >> 32))
            {
                uint packetLength =
                    (uint)Marshal.SizeOf<DriverHardwareAccessPacket>();
                failure = backend!.ReportInvalidIoctlResponse(
                    IOCTL_HAWK_HARDWARE_ACCESS,
                    packetLength,
                    packetLength,
                    packetLength);
                return false;
            }
            result = (ushort)(packet.Value & ushort.MaxValue);
            return true;
        }

        /// <summary>
        /// The byte command is widened and the default port used. The value is written as given.
        /// </summary>
        public static bool TryWriteSmiCall(
            NativeHardwareBackend? backend,
            byte command,
            ushort argument,
            ushort value,
            out DriverIoctlFailure? failure)
        {
            return TryWriteSmiCall(
                backend,
                command,
                argument,
                value,
                DefaultSmiPort,
                out failure);
        }

        /// <summary>
        /// This overload writes the value 0 on the default port.
        /// </summary>
        public static bool TryWriteSmiCall(
            NativeHardwareBackend? backend,
            ushort command,
            ushort argument,
            out DriverIoctlFailure? failure)
        {
            return TryWriteSmiCall(
                backend,
                command,
                argument,
                0,
                DefaultSmiPort,
                out failure);
        }

        public static bool TryWriteSmiCall(
            NativeHardwareBackend? backend,
            ushort command,
            ushort argument,
            ushort value,
            out DriverIoctlFailure? failure)
        {
            return TryWriteSmiCall(
                backend,
                command,
                argument,
                value,
                DefaultSmiPort,
                out failure);
        }

        /// <summary>
        /// Encodes the write like the read, but with the value in the packet. Success depends only
        /// on TryHardwareAccess, with no echo check.
        /// </summary>
        public static bool TryWriteSmiCall(
            NativeHardwareBackend? backend,
            ushort command,
            ushort argument,
            ushort value,
            ushort smiPort,
            out DriverIoctlFailure? failure)
        {
            var packet = DriverHardwareAccessPacket.Create(
                DriverHardwareAccessSpace.SmiCall,
                DriverHardwareAccessOperation.Write,
                command,
                argument,
                sizeof(ushort),
                value,
                smiPort);
            return TryHardwareAccess(backend, ref packet, out failure);
        }
        #endregion SMI

        #region Storage
        /// <summary>
        /// Reads one 512-byte SMART page for a disk number up to 4095, with no lock taken. Only
        /// features 208 and 209 are accepted; any other feature, or a null backend, returns false
        /// with data null and no failure.
        /// </summary>
        public static bool TryReadStorageSmartPage(
            NativeHardwareBackend? backend,
            uint diskNumber,
            byte feature,
            out byte[]? data,
            out DriverIoctlFailure? failure)
        {
            data = null;
            failure = null;
            if (backend is null ||
                diskNumber > MaximumStorageDiskNumber ||
                (feature != 208 &&
                 feature != 209))
                return false;

            var packet = StorageSmartPacket.Create(diskNumber, feature);
            uint packetLength = (uint)Marshal.SizeOf<StorageSmartPacket>();
            if (!backend.TryControlObserved(
                IOCTL_STORAGE_SMART_READ,
                ref packet, packetLength,
                ref packet, packetLength,
                out uint responseLength,
                out _,
                out failure))
                return false;

            // The reply must be full-size, echo the disk number, feature, size and version 1, and
            // hold exactly 512 data bytes. data is then the packet's own array.
            if (responseLength != packetLength ||
                packet.Data is null ||
                packet.Data.Length != 512 ||
                packet.DiskNumber != diskNumber ||
                packet.Feature != feature ||
                packet.Size != packetLength ||
                packet.Version != 1u)
            {
                failure = backend.ReportInvalidIoctlResponse(
                    IOCTL_STORAGE_SMART_READ,
                    packetLength,
                    packetLength,
                    responseLength);
                return false;
            }

            data = packet.Data;
            return true;
        }
        #endregion Storage
    }
}
