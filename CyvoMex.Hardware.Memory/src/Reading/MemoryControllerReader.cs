/*
 * Detects the processor vendor and family/model through CPUID, then takes one of two paths to
 * build a single MemoryControllerSnapshot stamped with UTC time. The Intel path decodes a memory
 * clock ratio from PCI configuration registers or MCHBAR offsets and multiplies it by a reference
 * or bus clock; it also reads an uncore ratio from an MSR. The AMD path reads a ratio over SMN and
 * clocks from a PMT table, then merges them. Candidate decoders run in a fixed order, and the
 * first ratio in the 4–80 range wins. Each instance caches the strategy that worked, the MCHBAR
 * target that answered, located PCI addresses and a measured bus clock, so repeated Read calls on
 * one instance skip those searches.
 */
using System;
using System.Collections.Generic;
using CyvoMex.Driver.Devices;
using CyvoMex.Hardware.Abstractions.Decoding;
using CyvoMex.Hardware.Abstractions.Models;
using CyvoMex.Hardware.Chipset.Models;
using CyvoMex.Hardware.Chipset.Detection;
using CyvoMex.Hardware.Memory.Access;
using CyvoMex.Hardware.Memory.Enums;
using CyvoMex.Hardware.Memory.Models;
using CyvoMex.Core.Extensions;
using CyvoMex.Driver.Models;

namespace CyvoMex.Hardware.Memory.Reading
{
    /// <summary>
    /// All hardware access goes through the access object, and every access is wrapped so that a
    /// failure or an exception turns into a false return and null fields, never a thrown error from
    /// Read.
    /// </summary>
    internal sealed class MemoryControllerReader
    {
        /// <summary>
        /// Length of the timestamp-counter measurement window passed to TryMeasureClock, 10,000
        /// microseconds (10 ms), used when deriving the Intel bus clock for the timing register
        /// decode.
        /// </summary>
        private const uint IntelClockMeasurementDurationMicroseconds = 10000u;

        /// <summary>
        /// Processor target passed to every CPUID, MSR and clock-measurement call, so all of them
        /// run against the same target.
        /// </summary>
        private static readonly MemoryProcessorTarget s_defaultTarget = new MemoryProcessorTarget(0, 0);
        /// <summary>
        /// Bus 0, device 0, function 0. It is the first default MCHBAR target and the only target
        /// the Comet Lake path reads.
        /// </summary>
        private static readonly IntelMchbarTarget s_intelHostBridgeMchbarTarget = new IntelMchbarTarget(0, 0, 0);
        /// <summary>
        /// Fixed MCHBAR probe list. GetIntelMchbarTargets copies it in this order and then appends
        /// targets taken from SMBus controllers.
        /// </summary>
        private static readonly IntelMchbarTarget[] s_defaultIntelMchbarTargets =
        { 
            s_intelHostBridgeMchbarTarget, 
            new IntelMchbarTarget(0, 5, 0), 
            new IntelMchbarTarget(0, 8, 0), 
            new IntelMchbarTarget(0, 16, 0)
        };
        /// <summary>
        /// Device IDs accepted by IsSkylakeXTimingMemoryClockDevice when the PCI scan looks for the
        /// device whose dword 0x98 holds the timing memory clock.
        /// </summary>
        private static readonly ushort[] s_intelSkylakeXTimingMemoryClockDeviceIDs =
        {
            0x2F99, 0x6F99, 0x2081, 0x3451, 0x3259
        };
        /// <summary>
        /// Compared with EBX, EDX and ECX of CPUID leaf 0. All three must match for the vendor to
        /// be set; otherwise it stays Unknown and Read returns an empty snapshot.
        /// </summary>
        private const ulong IntelVendorEbx = 0x756E6547ul;
        private const ulong IntelVendorEdx = 0x49656E69ul;
        private const ulong IntelVendorEcx = 0x6C65746Eul;
        private const ulong AmdVendorEbx = 0x68747541ul;
        private const ulong AmdVendorEdx = 0x69746E65ul;
        private const ulong AmdVendorEcx = 0x444D4163ul;

        /// <summary>
        /// Family and model values in the form produced by DecodeFamilyModel, used to choose the
        /// Comet Lake and SkylakeX read paths.
        /// </summary>
        private const int IntelFamily6 = 0x06;
        private const int IntelModelSkylakeX = 0x55;
        private const int IntelModelCometLake = 0xA5;
        private const int IntelModelCometLakeL = 0xA6;

        /// <summary>
        /// Bits 8-15 of MsrPlatformInfo give the ratio that divides a base or TSC frequency down to
        /// the bus clock. MsrUncorePerfStatus holds the uncore ratio.
        /// </summary>
        private const uint MsrPlatformInfo = 0x000000CEu;
        private const uint MsrUncorePerfStatus = 0x00000621u;

        /// <summary>
        /// SMN layout: controller instance n sits at base plus n times stride. The ratio, clock
        /// control and status registers are offsets from that instance base.
        /// </summary>
        private const uint AmdHostBridgeIndex = 0u;
        private const uint AmdSMNMemoryControllerBase = 0x00050000u;
        private const uint AmdSMNMemoryControllerStride = 0x00100000u;
        private const uint AmdSMNMemoryControllerRatioOffset = 0x200u;
        private const uint AmdSMNMemoryControllerClockControlOffset = 0xD6Cu;
        private const uint AmdSMNMemoryControllerStatusOffset = 0xDF0u;
        private const uint AmdSMNMemoryControllerInactiveStatusBit = 0x80000u;
        /// <summary>
        /// Matches the 16 instances that TryFindAMDMemoryControllerBase scans.
        /// </summary>
        private const int AmdSMNMemoryControllerProbeCount = 16;

        /// <summary>
        /// PCI configuration offset read as a dword. Its upper half must equal
        /// AmdMemoryReferenceClockSignature before the lower half is taken as the clock. Fabric
        /// devices 0x18–0x1F on bus 0 form the last search range.
        /// </summary>
        private const ushort AmdMemoryReferenceClockRegister = 0x68;
        private const byte AmdPrimaryHostBridgeDevice = 0;
        private const byte AmdDataFabricFirstDevice = 0x18;
        private const byte AmdDataFabricLastDevice = 0x1F;
        private const byte PciConfigurationDwordWidth = 4;
        private const ushort IntelVendorID = 0x8086;
        private const ushort IntelSkylakeXPciMemoryClockDeviceID = 0x7821;
        private const uint PciConfigurationVendorDeviceOffset = 0u;
        private const uint AmdMemoryReferenceClockSignature = 0x4D430000u;

        /// <summary>
        /// Fallback used whenever a measured value is missing: the Intel bus clock and the AMD
        /// reference clock both default to 100 MHz.
        /// </summary>
        private const double DefaultBusClockHz = 100_000_000.0;
        private const double DefaultAmdMemoryReferenceClockHz = 100_000_000.0;
        private const double HertzPerMHz = 1_000_000.0;
        /// <summary>
        /// An AMD reference clock must lie strictly between 30 and 200 MHz. The 200 MHz bound also
        /// caps Intel bus clocks, and the 4–80 ratio range also bounds the Intel decoders.
        /// </summary>
        private const double MinimumAmdMemoryReferenceClockHz = 30_000_000.0;
        private const double MaximumAmdMemoryReferenceClockHz = 200_000_000.0;
        private const double MinimumAmdMemoryClockRatio = 4.0;
        private const double MaximumAmdMemoryClockRatio = 80.0;
        /// <summary>
        /// Divides the AMD memory clock down to the controller clock when bit 3 of the clock
        /// control register is clear; when that bit is set, a divisor of 1 is used.
        /// </summary>
        private const double DefaultAmdMemoryControllerDivisor = 2.0;
        /// <summary>
        /// Used by TryDecodeSpecialAMDMemoryClockRatio. Raw values 20 and 22 map to these fixed
        /// ratios, and any other raw value is multiplied by the step, 8/3.
        /// </summary>
        private const double SpecialAmdMemoryClockRatioStep = 2.666666666666667;
        private const double SpecialAmdMemoryClockRatio20 = 55.0;
        private const double SpecialAmdMemoryClockRatio22 = 60.0;

        private const byte IntelHostBridgeMchbarRegister = 0x48;
        /// <summary>
        /// MCHBAR offsets and strides for the SkylakeX paths. The channel and slot strides build
        /// the per-slot base offsets, and the gear offset is added to each of them.
        /// </summary>
        private const uint IntelSkylakeXMemoryClockRatioOffset = 0x5918u;
        private const uint IntelSkylakeXChannelPresenceOffset = 0x500Cu;
        private const uint IntelSkylakeXChannelPresenceStride = 0x10000u;
        private const uint IntelSkylakeXSlotPresenceStride = 4u;
        private const uint IntelSkylakeXChannelBaseStride = 0x10000u;
        private const uint IntelSkylakeXSlotBaseStride = 0x400u;
        private const uint IntelSkylakeXGearOffset = 0x4088u;
        private const uint IntelSkylakeXChannelPresenceMask = 0x7F007Fu;
        /// <summary>
        /// In both the PCI and timing registers, bits 0-5 hold the ratio and bit 8 selects between
        /// the 100 MHz and 133.33 MHz nominal reference clocks.
        /// </summary>
        private const uint IntelSkylakeXPciMemoryClockOffset = 0xA0u;
        private const uint IntelSkylakeXPciMemoryClockRatioMask = 0x3Fu;
        private const uint IntelSkylakeXPciMemoryReferenceSelectBit = 0x100u;
        private const uint IntelSkylakeXTimingMemoryClockOffset = 0x98u;
        private const uint IntelSkylakeXTimingMemoryClockRatioMask = 0x3Fu;
        private const uint IntelSkylakeXTimingMemoryReferenceSelectBit = 0x100u;
        private const int IntelSkylakeXChannelCount = 2;
        private const int IntelSkylakeXSlotCount = 2;
        /// <summary>
        /// Nominal reference clocks, always divided by IntelSkylakeXReferenceClockDivisor before
        /// use: 100 MHz becomes 50 MHz and 133.33 MHz becomes 66.67 MHz.
        /// </summary>
        private const double IntelSkylakeXStandardNominalReferenceClockHz = 100_000_000.0;
        private const double IntelSkylakeXAlternateNominalReferenceClockHz = 1.3333333333333334e+08;
        private const double IntelSkylakeXReferenceClockDivisor = 2.0;

        /// <summary>
        /// Vendor plus the family and model decoded from CPUID leaf 1. Only TryReadCPUInfo creates
        /// it.
        /// </summary>
        private readonly struct CPUInfo
        {
            public CPUInfo(ProcessorVendor vendor, int family, int model)
            {
                Vendor = vendor;
                Family = family;
                Model = model;
            }

            public ProcessorVendor Vendor { get; }
            public int Family { get; }
            public int Model { get; }
        }

        /// <summary>
        /// PMT clocks before reference-clock scaling. Each field is null when its table entry was
        /// out of bounds or implausible, but at least one is set whenever TryReadAMDPMTClocks
        /// succeeds.
        /// </summary>
        private readonly struct AMDPMTClockSnapshot
        {
            public AMDPMTClockSnapshot(double? memoryClockHz, double? infinityFabricClockHz, double? memoryControllerClockHz, string source)
            {
                MemoryClockHz = memoryClockHz;
                InfinityFabricClockHz = infinityFabricClockHz;
                MemoryControllerClockHz = memoryControllerClockHz;
                Source = source ?? String.Empty;
            }

            public double? MemoryClockHz { get; }
            public double? InfinityFabricClockHz { get; }
            public double? MemoryControllerClockHz { get; }
            public String Source { get; }
        }

        /// <summary>
        /// Result of the SMN path: the clock is the ratio times the reference clock. The divisor is
        /// kept so ReadAMD can derive a controller clock when PMT gives none.
        /// </summary>
        private readonly struct AMDMemoryClockSnapshot
        {
            public AMDMemoryClockSnapshot(double memoryClockHz, double memoryClockRatio, double memoryReferenceClockHz, double memoryControllerDivisor, String source)
            {
                MemoryClockHz = memoryClockHz;
                MemoryClockRatio = memoryClockRatio;
                MemoryReferenceClockHz = memoryReferenceClockHz;
                MemoryControllerDivisor = memoryControllerDivisor;
                Source = source ?? String.Empty;
            }

            public double MemoryClockHz { get; }
            public double MemoryClockRatio { get; }
            public double MemoryReferenceClockHz { get; }
            public double MemoryControllerDivisor { get; }
            public String Source { get; }
        }

        /// <summary>
        /// One decoded Intel ratio. A null GearMode means ReadIntel derives no controller clock,
        /// and a null ReferenceClockHz means ReadIntel multiplies by the bus clock instead.
        /// </summary>
        private readonly struct MemoryClockRatioCandidate
        {
            public MemoryClockRatioCandidate(double ratio, int? gearMode, String source, double? referenceClockHz = null)
            {
                Ratio = ratio;
                GearMode = gearMode;
                Source = source ?? String.Empty;
                ReferenceClockHz = referenceClockHz;
            }

            public double Ratio { get; }
            public int? GearMode { get; }
            public String Source { get; }
            public double? ReferenceClockHz { get; }
        }

        /// <summary>
        /// Bus/device/function whose configuration space holds the MCHBAR register. Value equality
        /// lets List.Contains drop duplicate targets.
        /// </summary>
        private readonly struct IntelMchbarTarget : IEquatable<IntelMchbarTarget>
        {
            public IntelMchbarTarget(byte bus, byte device, byte function)
            {
                Bus = bus;
                Device = device;
                Function = function;
            }

            public byte Bus { get; }
            public byte Device { get; }
            public byte Function { get; }

            /// <summary>
            /// Inverse of PackPciAddress: bits 8-15 give the bus, bits 3-7 the device and bits 0-2
            /// the function. For 0x1652 that is bus 0x16, device 10, function 2.
            /// </summary>
            public static IntelMchbarTarget FromPciAddress(uint pciAddress)
            {
                return new IntelMchbarTarget(
                    (byte)((pciAddress >> 8) & 0xFFu),
                    (byte)((pciAddress >> 3) & 0x1Fu),
                    (byte)(pciAddress & 0x07u));
            }

            public bool Equals(IntelMchbarTarget other)
            {
                return Bus == other.Bus && Device == other.Device && Function == other.Function;
            }

            public override bool Equals(object obj)
            {
                return obj is IntelMchbarTarget && Equals((IntelMchbarTarget)obj);
            }

            /// <summary>
            /// Packs the three fields into separate bit ranges, so equal targets always hash
            /// equally.
            /// </summary>
            public override int GetHashCode()
            {
                return (Bus << 16) | (Device << 8) | Function;
            }
        }

        /// <summary>
        /// None means no strategy is cached. SkylakeX processors try the three SkylakeX strategies
        /// in declaration order before GenericMchbar; every other model goes straight to
        /// GenericMchbar.
        /// </summary>
        private enum IntelMemoryClockReadStrategy
        {
            None,
            SkylakeXTimingPci,
            SkylakeXPci,
            SkylakeXMchbar,
            GenericMchbar
        }

        private enum ProcessorVendor
        {
            Unknown,
            Intel,
            AMD
        }

        private readonly IMemoryControllerAccess _access;
        private static readonly byte[] s_intelMchbarBarRegisters = { 0x48, 0x44 };
        /// <summary>
        /// Lazily built MCHBAR target list; GetIntelMchbarTargets fills it once and reuses it
        /// afterwards.
        /// </summary>
        private IReadOnlyList<IntelMchbarTarget>? _intelMchbarTargets;
        /// <summary>
        /// Target of the last successful MCHBAR read, which EnumerateIntelMchbarTargets yields
        /// first.
        /// </summary>
        private IntelMchbarTarget? _successfulIntelMchbarTarget;
        /// <summary>
        /// Located address of the IntelSkylakeXPciMemoryClockDeviceID device. Its Searched flag
        /// stops a second full bus scan once one has run.
        /// </summary>
        private uint? _intelSkylakeXMemoryClockPciAddress;
        private bool _intelSkylakeXMemoryClockPciAddressSearched;
        /// <summary>
        /// Located timing-register device and the ID it matched, revalidated against that ID before
        /// each reuse, with its own Searched flag.
        /// </summary>
        private uint? _intelSkylakeXTimingMemoryClockPciAddress;
        private ushort _intelSkylakeXTimingMemoryClockDeviceID;
        private bool _intelSkylakeXTimingMemoryClockPciAddressSearched;
        /// <summary>
        /// Strategy that last produced a ratio. It is retried first on the next Read and cleared as
        /// soon as it fails.
        /// </summary>
        private IntelMemoryClockReadStrategy _successfulIntelMemoryClockReadStrategy;
        /// <summary>
        /// Measured bus clock, stored only on success. The Searched flag is set before measuring,
        /// so a failed measurement is never repeated on this instance.
        /// </summary>
        private double? _measuredIntelBusClockHz;
        private bool _measuredIntelBusClockHzSearched;

        /// <summary>
        /// Wraps the driver device in DriverMemoryControllerAccess, which then performs every
        /// hardware access.
        /// </summary>
        public MemoryControllerReader(DriverDevice device)
            : this(new DriverMemoryControllerAccess(device))
        {
        }

        public MemoryControllerReader(IMemoryControllerAccess access)
        {
            // Rejecting null here means no later call needs to check _access.
            _access = access ?? throw new ArgumentNullException(nameof(access));
        }

        /// <summary>
        /// Dispatches on vendor. A failed CPUID read or an unknown vendor yields a snapshot with
        /// every value null and an empty source, rather than an exception.
        /// </summary>
        public MemoryControllerSnapshot Read()
        {
            if (TryReadCPUInfo(out CPUInfo cpuInfo) == false)
                return CreateEmptySnapshot();

            if (cpuInfo.Vendor == ProcessorVendor.Intel)
                return ReadIntel(cpuInfo);

            if (cpuInfo.Vendor == ProcessorVendor.AMD)
                return ReadAMD(cpuInfo);

            return CreateEmptySnapshot();
        }

        /// <summary>
        /// Bits 0-6 hold the ratio; 0 and 0x7F are rejected as empty or all ones. A clear bit 7
        /// scales the ratio by 4/3, so 0x18 gives 32 and 0x98 gives 24.
        /// </summary>
        internal static bool TryDecodeSkylakeXLowByteMemoryClockRatio(uint value, out double ratio)
        {
            ratio = 0;

            uint rawRatio = value & 0x7Fu;

            if (rawRatio == 0 || rawRatio == 0x7F)
                return false;

            ratio = rawRatio;

            if ((value & 0x80u) == 0u)
                ratio *= 4.0 / 3.0;

            return true;
        }

        /// <summary>
        /// Extended family is added only when the base family is 0xF, and the extended model is
        /// prefixed only for base families 6 and 0xF. For 0x000906EA: family 6, model 0x9E. For
        /// 0x00A20F10: family 0x0F + 0x0A = 0x19, model 0x21.
        /// </summary>
        internal static void DecodeFamilyModel(uint signature, out int family, out int model)
        {
            int baseModel = (int)((signature >> 4) & 0xFu);
            int baseFamily = (int)((signature >> 8) & 0xFu);
            int extendedModel = (int)((signature >> 16) & 0xFu);
            int extendedFamily = (int)((signature >> 20) & 0xFFu);

            family = baseFamily == 0xF ? baseFamily + extendedFamily : baseFamily;
            model = (baseFamily == 0x6 || baseFamily == 0xF) ? baseModel | (extendedModel << 4) : baseModel;
        }

        /// <summary>
        /// The low 16 bits are a ratio in hundredths, so 0x0C80 = 3200 gives 32.00. When that value
        /// falls outside 4–80, the special low-byte encoding is tried instead.
        /// </summary>
        internal static bool TryDecodeAMDMemoryClockRatio(uint ratioRegister, out double memoryClockRatio)
        {
            memoryClockRatio = (ratioRegister & 0xFFFFu) / 100.0;

            if (IsPlausibleAMDMemoryClockRatio(memoryClockRatio))
                return true;

            return TryDecodeSpecialAMDMemoryClockRatio(ratioRegister, out memoryClockRatio);
        }

        /// <summary>
        /// The upper 16 bits must match the signature; the lower 16 bits are MHz in hundredths, so
        /// 0x2710 = 10000 gives 100.00 MHz. Values at or beyond the 30 and 200 MHz bounds fail, but
        /// the out value still holds the decoded clock.
        /// </summary>
        internal static bool TryDecodeAMDMemoryReferenceClock(uint value, out double referenceClockHz)
        {
            referenceClockHz = 0;

            if ((value & 0xFFFF0000u) != AmdMemoryReferenceClockSignature)
                return false;

            referenceClockHz = (value & 0xFFFFu) / 100.0 * HertzPerMHz;

            return referenceClockHz > MinimumAmdMemoryReferenceClockHz &&
                   referenceClockHz < MaximumAmdMemoryReferenceClockHz;
        }

        /// <summary>
        /// The low byte is the raw ratio. Raw values 20 and 22 map to 55 and 60; any other value is
        /// multiplied by 8/3. Bits 21-22 then divide: 0 halves, 1 quarters, and 2 or 3 leave the
        /// ratio as is. Raw 24 with divider 0 gives 64 × 0.5 = 32.
        /// </summary>
        internal static bool TryDecodeSpecialAMDMemoryClockRatio(uint ratioRegister, out double memoryClockRatio)
        {
            byte rawRatio = (byte)(ratioRegister & 0xFFu);

            if (rawRatio == 0)
            {
                memoryClockRatio = 0;
                return false;
            }

            if (rawRatio == 20)
                memoryClockRatio = SpecialAmdMemoryClockRatio20;
            else if (rawRatio == 22)
                memoryClockRatio = SpecialAmdMemoryClockRatio22;
            else
                memoryClockRatio = rawRatio * SpecialAmdMemoryClockRatioStep;

            uint divider = (ratioRegister >> 21) & 0x3u;

            if (divider == 0u)
                memoryClockRatio *= 0.5;
            else if (divider == 1u)
                memoryClockRatio *= 0.25;

            return IsPlausibleAMDMemoryClockRatio(memoryClockRatio);
        }

        /// <summary>
        /// Linear search of the fixed device-ID list, so adding an ID only needs a new array entry.
        /// </summary>
        internal static bool IsSkylakeXTimingMemoryClockDevice(ushort deviceID)
        {
            foreach (ushort candidateDeviceID in s_intelSkylakeXTimingMemoryClockDeviceIDs)
            {
                if (candidateDeviceID == deviceID)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Packs the bus into bits 8-15, the device into bits 3-7 and the function into bits 0-2.
        /// The device must be below 32 and the function below 8 to stay in their fields. Bus 0x16,
        /// device 10, function 2 gives 0x1652.
        /// </summary>
        internal static uint PackPciAddress(byte bus, byte device, byte function)
        {
            return ((uint)bus << 8) | ((uint)device << 3) | function;
        }

        /// <summary>
        /// The ratio is bits 0-5 and must lie in 4–80. Bit 8 set picks 100 MHz halved to 50 MHz;
        /// bit 8 clear picks 133.33 MHz halved to 66.67 MHz. For 0x118 the ratio is 24 at 50 MHz,
        /// which ReadIntel turns into 1.2 GHz.
        /// </summary>
        internal static bool TryDecodeSkylakeXPciMemoryClock(uint value, out double ratio, out double referenceClockHz)
        {
            ratio = value & IntelSkylakeXPciMemoryClockRatioMask;
            referenceClockHz = 0;

            if (ratio < MinimumAmdMemoryClockRatio || ratio > MaximumAmdMemoryClockRatio)
                return false;

            referenceClockHz = (value & IntelSkylakeXPciMemoryReferenceSelectBit) != 0u
                ? IntelSkylakeXStandardNominalReferenceClockHz / IntelSkylakeXReferenceClockDivisor
                : IntelSkylakeXAlternateNominalReferenceClockHz / IntelSkylakeXReferenceClockDivisor;

            return true;
        }

        /// <summary>
        /// Works like the PCI decode, but scales the nominal clock by the bus clock relative to 100
        /// MHz before halving. With bit 8 set and a 99.8 MHz bus: 100 MHz × 0.998 / 2 = 49.9 MHz. A
        /// bus clock outside 50–200 MHz rejects the value.
        /// </summary>
        internal static bool TryDecodeSkylakeXTimingMemoryClock(uint value, double busClockHz, out double ratio, out double referenceClockHz)
        {
            ratio = value & IntelSkylakeXTimingMemoryClockRatioMask;
            referenceClockHz = 0;

            if (ratio < MinimumAmdMemoryClockRatio ||
                ratio > MaximumAmdMemoryClockRatio ||
                busClockHz < 50_000_000.0 ||
                busClockHz > MaximumAmdMemoryReferenceClockHz)
            {
                return false;
            }

            double nominalReferenceClockHz = (value & IntelSkylakeXTimingMemoryReferenceSelectBit) != 0u
                ? IntelSkylakeXStandardNominalReferenceClockHz
                : IntelSkylakeXAlternateNominalReferenceClockHz;

            referenceClockHz = nominalReferenceClockHz * (busClockHz / IntelSkylakeXStandardNominalReferenceClockHz) / IntelSkylakeXReferenceClockDivisor;
            return true;
        }

        /// <summary>
        /// Bit 15 takes precedence over bit 31: bit 15 set gives gear 4; otherwise a clear bit 31
        /// gives gear 1 and a set bit 31 gives gear 2.
        /// </summary>
        internal static int DecodeIndexedIntelGearMode(uint value)
        {
            if ((value & 0x8000u) != 0u)
                return 4;

            if ((value & 0x80000000u) == 0u)
                return 1;

            return 2;
        }

        /// <summary>
        /// The ratio is gear × 0.5 × raw, then × 4/3 when bit 10 of the ratio register is clear.
        /// Raw 24 at gear 2 gives 24 with bit 10 set and 32 without; at gear 1 it gives 12 or 16.
        /// </summary>
        internal static double DecodeIntelMemoryClockRatio(uint rawRatio, int gearMode, uint ratioRegister)
        {
            double ratio = gearMode * 0.5 * rawRatio;

            if ((ratioRegister & 0x400u) == 0u)
                ratio *= 4.0 / 3.0;

            return ratio;
        }

        /// <summary>
        /// Accepts 400 MHz to 10 GHz inclusive. Every computed memory clock and every PMT clock
        /// must pass this check.
        /// </summary>
        internal static bool IsPlausibleMemoryClock(double value)
        {
            return value >= 400_000_000.0 && value <= 10_000_000_000.0;
        }

        internal static bool IsPlausibleAMDMemoryClockRatio(double value)
        {
            return value >= MinimumAmdMemoryClockRatio && value <= MaximumAmdMemoryClockRatio;
        }

        /// <summary>
        /// Reports twice the memory clock as the effective rate; a null clock stays null.
        /// </summary>
        internal static double? GetEffectiveMemoryClockHz(double? memoryClockHz)
        {
            if (!memoryClockHz.HasValue)
                return null;

            return memoryClockHz.Value * 2.0;
        }

        /// <summary>
        /// Corrects a PMT clock by the reference clock relative to 100 MHz, so 1600 MHz with a 99.5
        /// MHz reference gives 1592 MHz. The input comes back unchanged when the clock or reference
        /// is missing, when SensorValue.IsValid rejects the scale, or when the scale is not
        /// positive.
        /// </summary>
        internal static double? ScaleAMDPMTClock(double? clockHz, double? memoryReferenceClockHz)
        {
            if (!clockHz.HasValue || !memoryReferenceClockHz.HasValue)
                return clockHz;

            double scale = memoryReferenceClockHz.Value / DefaultAmdMemoryReferenceClockHz;

            if (!SensorValue.IsValid(scale) || scale <= 0)
                return clockHz;

            return clockHz.Value * scale;
        }

        internal static bool TryReadAMDPMTClock(byte[] table, int offset, out double clockHz)
        {
            clockHz = 0;

            // A null table or an offset without four bytes after it fails before any byte is read.
            if (offset < 0 || table == null || offset > table.Length - 4)
                return false;

            float value = table.ToSingleLittleEndian(offset);

            // NaN, infinity and non-positive floats are rejected before the unit is chosen.
            if (float.IsNaN(value) || float.IsInfinity(value) || value <= 0f)
                return false;

            // Values up to 20 are taken as GHz and larger ones as MHz, so 1.6 and 1600 both give
            // 1.6 GHz, which must then pass IsPlausibleMemoryClock.
            clockHz = value <= 20f ? value * 1_000_000_000.0 : value * HertzPerMHz;
            return IsPlausibleMemoryClock(clockHz);
        }

        /// <summary>
        /// Joins sources with "; ". An empty source plus "AMD SMN" gives "AMD SMN"; adding the PMT
        /// source then gives "AMD SMN; AMD PMT 0x…". An empty value leaves the source unchanged,
        /// with null becoming empty.
        /// </summary>
        internal static string AppendSource(string source, string value)
        {
            if (String.IsNullOrEmpty(value))
                return source ?? String.Empty;

            if (!String.IsNullOrEmpty(source))
                return source + "; " + value;

            return value;
        }

        private MemoryControllerSnapshot ReadIntel(CPUInfo cpuInfo)
        {
            // The bus clock comes from CPUID leaf 0x16 and the platform-info ratio, or defaults to
            // 100 MHz. It serves as the reference for candidates without their own reference clock
            // and as the base of the uncore clock.
            double busClockHz = TryReadBusClockHz(out double measuredBusClockHz) ? measuredBusClockHz : DefaultBusClockHz;

            double? memoryClockRatio = null;
            double? memoryClockHz = null;
            double? referenceClockHz = null;
            double? memoryControllerClockHz = null;
            int? gearMode = null;
            String source = String.Empty;

            if (TryReadIntelMemoryClockRatio(cpuInfo, busClockHz, out MemoryClockRatioCandidate ratioCandidate))
            {
                // A candidate's own reference clock wins over the bus clock, for example ratio 24
                // × 50 MHz = 1.2 GHz.
                double memoryReferenceClockHz = ratioCandidate.ReferenceClockHz ?? busClockHz;
                double candidateMemoryClockHz = ratioCandidate.Ratio * memoryReferenceClockHz;

                // When the product is implausible, every memory field stays null, even though a
                // ratio was decoded.
                if (IsPlausibleMemoryClock(candidateMemoryClockHz))
                {
                    memoryClockRatio = ratioCandidate.Ratio;
                    memoryClockHz = candidateMemoryClockHz;
                    referenceClockHz = memoryReferenceClockHz;
                    gearMode = ratioCandidate.GearMode;
                    source = ratioCandidate.Source;

                    // The controller clock is the memory clock divided by the gear for gears 2 and
                    // 4, and equals the memory clock at gear 1. For example, 1.2 GHz at gear 2
                    // gives 600 MHz. Candidates without a gear, such as the PCI and Comet Lake
                    // ones, get no controller clock.
                    if (ratioCandidate.GearMode.HasValue)
                    {
                        memoryControllerClockHz = (ratioCandidate.GearMode.Value > 1)
                            ? memoryClockHz.Value / ratioCandidate.GearMode.Value
                            : memoryClockHz;
                    }
                }
            }

            // Uncore clock is read independently of the memory clock, so it can be present while
            // memory values are null.
            double? uncoreClockHz = TryReadUncoreClockHz(busClockHz, out double measuredUncoreClockHz) ? measuredUncoreClockHz : null;

            // Nullable division yields a null controller ratio when either side is null. The
            // controller reference is reported only alongside a controller clock, and the fabric
            // slot is always null on Intel.
            return new MemoryControllerSnapshot(
                memoryClockHz,
                GetEffectiveMemoryClockHz(memoryClockHz),
                memoryClockRatio,
                referenceClockHz,
                memoryControllerClockHz,
                memoryControllerClockHz / referenceClockHz,
                memoryControllerClockHz.HasValue ? referenceClockHz : null,
                null,
                uncoreClockHz,
                gearMode,
                source,
                DateTime.UtcNow);
        }

        /// <summary>
        /// SMN supplies a ratio-based memory clock and a divisor. PMT, when available, then
        /// overrides the memory clock and supplies fabric and controller clocks. A controller clock
        /// still missing after that is derived from the divisor.
        /// </summary>
        private MemoryControllerSnapshot ReadAMD(CPUInfo cpuInfo)
        {
            double? memoryClockHz = null;
            double? memoryClockRatio = null;
            double? memoryReferenceClockHz = null;
            double? memoryControllerClockHz = null;
            double? memoryControllerRatio = null;
            double? memoryControllerReferenceClockHz = null;
            double? infinityFabricClockHz = null;
            double? memoryControllerDivisor = null;
            String source = String.Empty;

            // The PMT configuration is fetched once and used by both paths: SMN takes its
            // bus/device/function for the reference clock, and PMT uses it to build the table
            // request.
            bool hasPMTConfiguration = TryGetAMDPMTConfiguration(out MemoryAmdPmtConfiguration configuration);

            if (TryReadAMDMemoryClockFromSMN(hasPMTConfiguration, configuration, out AMDMemoryClockSnapshot smnMemoryClock))
            {
                memoryClockHz = smnMemoryClock.MemoryClockHz;
                memoryClockRatio = smnMemoryClock.MemoryClockRatio;
                memoryReferenceClockHz = smnMemoryClock.MemoryReferenceClockHz;
                memoryControllerDivisor = smnMemoryClock.MemoryControllerDivisor;
                source = AppendSource(source, smnMemoryClock.Source);
            }

            if (TryReadAMDPMTClocks(cpuInfo, hasPMTConfiguration, configuration, out AMDPMTClockSnapshot pmtClocks))
            {
                if (pmtClocks.MemoryClockHz.HasValue)
                {
                    // The PMT memory clock replaces the SMN one. If SMN failed, the reference is
                    // null, so the clock stays unscaled and the reference becomes 100 MHz; for
                    // 1600 MHz that gives a ratio of 16.
                    memoryClockHz = ScaleAMDPMTClock(pmtClocks.MemoryClockHz, memoryReferenceClockHz);

                    double scaledMemoryClockHz = memoryClockHz.GetValueOrDefault();
                    double pmtReferenceClockHz = memoryReferenceClockHz.GetValueOrDefault(DefaultAmdMemoryReferenceClockHz);
                    // Setting the reference here means the fabric and controller clocks below are
                    // scaled with the same reference as the memory clock.
                    memoryReferenceClockHz = pmtReferenceClockHz;
                    memoryClockRatio = scaledMemoryClockHz / pmtReferenceClockHz;
                }

                // When PMT had no memory clock and SMN failed, the reference is still null and
                // these clocks stay unscaled.
                infinityFabricClockHz = ScaleAMDPMTClock(pmtClocks.InfinityFabricClockHz, memoryReferenceClockHz);
                memoryControllerClockHz = ScaleAMDPMTClock(pmtClocks.MemoryControllerClockHz, memoryReferenceClockHz);
                source = AppendSource(source, pmtClocks.Source);
            }

            // The divisor comes only from SMN, so 1600 MHz with divisor 2 gives an 800 MHz
            // controller clock.
            if (memoryControllerClockHz == null && memoryClockHz != null && memoryControllerDivisor.HasValue && memoryControllerDivisor.Value > 0)
                memoryControllerClockHz = memoryClockHz!.Value / memoryControllerDivisor.Value;

            if (memoryControllerClockHz != null)
            {
                // The controller ratio is taken against the memory reference, or 100 MHz when
                // there is none, so 800 MHz gives 8.
                memoryControllerReferenceClockHz = memoryReferenceClockHz.GetValueOrDefault(DefaultAmdMemoryReferenceClockHz);
                memoryControllerRatio = memoryControllerClockHz!.Value / memoryControllerReferenceClockHz.Value;
            }

            // Gear mode and uncore clock are always null on AMD.
            return new MemoryControllerSnapshot(
                memoryClockHz,
                GetEffectiveMemoryClockHz(memoryClockHz),
                memoryClockRatio,
                memoryReferenceClockHz,
                memoryControllerClockHz,
                memoryControllerRatio,
                memoryControllerReferenceClockHz,
                infinityFabricClockHz,
                null,
                null,
                source,
                DateTime.UtcNow);
        }

        private static MemoryControllerSnapshot CreateEmptySnapshot()
        {
            // Has the same shape as the vendor snapshots, with every measurement null.
            return new MemoryControllerSnapshot(null, null, null, null, null, null, null, null, null, null, String.Empty, DateTime.UtcNow);
        }

        /// <summary>
        /// Leaf 0 supplies the vendor registers and leaf 1 EAX the signature; both calls must
        /// succeed. An unrecognised vendor still returns true with Unknown, and any exception from
        /// the access layer becomes false.
        /// </summary>
        private bool TryReadCPUInfo(out CPUInfo cpuInfo)
        {
            cpuInfo = default;

            try
            {
                if (!_access.TryExecuteCPUID(s_defaultTarget, 0x00000000u, 0u, out MemoryCpuidRegisters vendorInfo, out _) ||
                    !_access.TryExecuteCPUID(s_defaultTarget, 0x00000001u, 0u, out MemoryCpuidRegisters processorInfo, out _))
                {
                    return false;
                }

                ProcessorVendor vendor = ProcessorVendor.Unknown;
                if (vendorInfo.Ebx == IntelVendorEbx &&
                    vendorInfo.Edx == IntelVendorEdx &&
                    vendorInfo.Ecx == IntelVendorEcx)
                {
                    vendor = ProcessorVendor.Intel;
                }
                else if (vendorInfo.Ebx == AmdVendorEbx &&
                         vendorInfo.Edx == AmdVendorEdx &&
                         vendorInfo.Ecx == AmdVendorEcx)
                {
                    vendor = ProcessorVendor.AMD;
                }

                DecodeFamilyModel(processorInfo.Eax, out int family, out int model);

                cpuInfo = new CPUInfo(vendor, family, model);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Requires a CPUID maximum leaf of at least 0x16 and a nonzero leaf 0x16 EAX, read as MHz.
        /// That base frequency divided by the platform-info ratio gives the bus clock, for example
        /// 3600 MHz / 36 = 100 MHz. A result outside 50–200 MHz returns false, and ReadIntel then
        /// uses the default instead.
        /// </summary>
        private bool TryReadBusClockHz(out double busClockHz)
        {
            busClockHz = DefaultBusClockHz;

            try
            {
                if (!_access.TryExecuteCPUID(s_defaultTarget, 0x00000000u, 0u, out MemoryCpuidRegisters maximumInput, out _) ||
                    maximumInput.Eax < 0x00000016u ||
                    !_access.TryExecuteCPUID(s_defaultTarget, 0x00000016u, 0u, out MemoryCpuidRegisters frequencyInfo, out _)   ||
                    frequencyInfo.Eax == 0u ||
                    !_access.TryReadMSR(s_defaultTarget, MsrPlatformInfo, out ulong platformInfoValue, out _))
                {
                    return false;
                }

                ulong flexibleRatio = (platformInfoValue >> 8) & 0xFFul;

                if (flexibleRatio == 0)
                    return false;

                double baseClockHz = frequencyInfo.Eax * 1_000_000.0;
                busClockHz = baseClockHz / flexibleRatio;

                return busClockHz >= 50_000_000.0 &&
                       busClockHz <= MaximumAmdMemoryReferenceClockHz;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Uses bits 8-14 of the uncore status MSR, or bits 0-6 when those are zero; for example
        /// ratio 40 × 100 MHz = 4 GHz. The ratio must lie in 1–80 and the product in 100 MHz–10
        /// GHz.
        /// </summary>
        private bool TryReadUncoreClockHz(double busClockHz, out double uncoreClockHz)
        {
            uncoreClockHz = 0;

            try
            {
                if (!_access.TryReadMSR(s_defaultTarget, MsrUncorePerfStatus, out ulong uncorePerfStatus, out _))
                    return false;

                uint uncoreRatio = (uint)((uncorePerfStatus >> 8) & 0x7Ful);

                if (uncoreRatio == 0)
                    uncoreRatio = (uint)(uncorePerfStatus & 0x7Ful);

                uncoreClockHz = uncoreRatio * busClockHz;
                return uncoreRatio >= 1 && uncoreRatio <= 80 && uncoreClockHz >= 100_000_000.0 && uncoreClockHz <= 10_000_000_000.0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// An exception becomes false with a null configuration, so callers rely only on the
        /// returned flag.
        /// </summary>
        private bool TryGetAMDPMTConfiguration(out MemoryAmdPmtConfiguration configuration)
        {
            try
            {
                return _access.TryGetAmdPMTConfiguration(
                    AmdHostBridgeIndex,
                    out configuration,
                    out _);
            }
            catch
            {
                configuration = null;
                return false;
            }
        }

        /// <summary>
        /// Finds the first active controller, then reads its clock control register to choose the
        /// divisor and a sub-instance offset. It then reads and decodes the ratio at that offset
        /// and multiplies it by the reference clock.
        /// </summary>
        private bool TryReadAMDMemoryClockFromSMN(bool hasPMTConfiguration, MemoryAmdPmtConfiguration? pmtConfiguration, out AMDMemoryClockSnapshot snapshot)
        {
            snapshot = default;

            try
            {
                if (!TryFindAMDMemoryControllerBase(out uint controllerBase))
                    return false;

                uint dctBase = controllerBase;
                double controllerDivisor = DefaultAmdMemoryControllerDivisor;

                if (_access.TryReadAmdSMN(
                    AmdHostBridgeIndex,
                    controllerBase + AmdSMNMemoryControllerClockControlOffset,
                    out uint pciBusDeviceFunctions,
                    out _))
                {
                    // Bit 3 set selects divisor 1; clear keeps 2. When bits 0-2 are below 4, they
                    // shift the ratio read by slot × 0x100, so slot 2 moves it from base + 0x200
                    // to base + 0x400. If this register cannot be read, the plain base and divisor
                    // 2 are used.
                    controllerDivisor = (pciBusDeviceFunctions & 0x08u) != 0
                        ? 1.0
                        : DefaultAmdMemoryControllerDivisor;

                    uint dctSlot = pciBusDeviceFunctions & 0x07u;

                    if (dctSlot < 4u)
                        dctBase += dctSlot << 8;
                }

                // The ratio is decoded again at the adjusted address, which can differ from the
                // register validated during the base search, so it can still fail here.
                if (!_access.TryReadAmdSMN(
                        AmdHostBridgeIndex,
                        dctBase + AmdSMNMemoryControllerRatioOffset,
                        out uint ratioRegister,
                        out _) ||
                    !TryDecodeAMDMemoryClockRatio(ratioRegister, out double memoryClockRatio))
                {
                    return false;
                }

                // The reference falls back to 100 MHz; ratio 32 at 100 MHz gives 3.2 GHz, inside
                // the plausible range.
                double memoryReferenceClockHz = TryReadAMDMemoryReferenceClockHz(hasPMTConfiguration, pmtConfiguration, out double referenceClockHz)
                    ? referenceClockHz
                    : DefaultAmdMemoryReferenceClockHz;

                double memoryClockHz = memoryClockRatio * memoryReferenceClockHz;

                if (!IsPlausibleMemoryClock(memoryClockHz))
                    return false;

                snapshot = new AMDMemoryClockSnapshot(
                    memoryClockHz,
                    memoryClockRatio,
                    memoryReferenceClockHz,
                    controllerDivisor,
                    "AMD SMN");

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Scans instances 0–15 at 0x50000 + n × 0x100000, so instance 2 is at 0x250000. A readable
        /// status with the inactive bit set skips the instance; an unreadable status does not. The
        /// first instance whose ratio register is not all ones and decodes to 4–80 is chosen.
        /// </summary>
        private bool TryFindAMDMemoryControllerBase(out uint controllerBase)
        {
            for (int instanceNumber = 0; instanceNumber < AmdSMNMemoryControllerProbeCount; instanceNumber++)
            {
                uint instanceBase = AmdSMNMemoryControllerBase + ((uint)instanceNumber * AmdSMNMemoryControllerStride);

                if (_access.TryReadAmdSMN(
                        AmdHostBridgeIndex,
                        instanceBase + AmdSMNMemoryControllerStatusOffset,
                        out uint status,
                        out _) &&
                    ((status & AmdSMNMemoryControllerInactiveStatusBit) != 0u))
                {
                    continue;
                }

                if (_access.TryReadAmdSMN(
                        AmdHostBridgeIndex,
                        instanceBase + AmdSMNMemoryControllerRatioOffset,
                        out uint ratioRegister,
                        out _) &&
                    ratioRegister != 0xFFFFFFFFu &&
                    TryDecodeAMDMemoryClockRatio(ratioRegister, out _))
                {
                    controllerBase = instanceBase;
                    return true;
                }
            }

            controllerBase = 0;
            return false;
        }

        /// <summary>
        /// Tries the PMT device first, then bus 0 device 0, then fabric devices 0x18–0x1F on bus 0
        /// with function 0. The first register carrying the signature and an in-range clock wins.
        /// </summary>
        private bool TryReadAMDMemoryReferenceClockHz(
            bool hasPMTConfiguration,
            MemoryAmdPmtConfiguration? pmtConfiguration,
            out double referenceClockHz)
        {
            if (hasPMTConfiguration && TryReadAMDMemoryReferenceClockHz(
                    pmtConfiguration!.Bus,
                    pmtConfiguration.Device,
                    pmtConfiguration.Function,
                    out referenceClockHz))
            {
                return true;
            }

            if (TryReadAMDMemoryReferenceClockHz(
                    0,
                    AmdPrimaryHostBridgeDevice,
                    0,
                    out referenceClockHz))
            {
                return true;
            }

            for (byte device = AmdDataFabricFirstDevice;
                 device <= AmdDataFabricLastDevice;
                 device++)
            {
                if (TryReadAMDMemoryReferenceClockHz(0, device, 0, out referenceClockHz))
                    return true;
            }

            referenceClockHz = 0;
            return false;
        }

        /// <summary>
        /// Reads the dword at offset 0x68 and decodes it; if either step fails, the method returns
        /// false.
        /// </summary>
        private bool TryReadAMDMemoryReferenceClockHz(byte bus, byte device, byte function, out double referenceClockHz)
        {
            referenceClockHz = 0;

            return _access.TryReadAmdPciConfiguration(
                    bus,
                    device,
                    function,
                    AmdMemoryReferenceClockRegister,
                    PciConfigurationDwordWidth,
                    out uint referenceClockValue,
                    out _) &&
                TryDecodeAMDMemoryReferenceClock(referenceClockValue, out referenceClockHz);
        }

        /// <summary>
        /// Needs both a message profile for the decoded family/model and a PMT configuration. The
        /// table's version selects a layout giving byte offsets for the three clocks, and the
        /// snapshot is returned if at least one of them decodes.
        /// </summary>
        private bool TryReadAMDPMTClocks(CPUInfo cpuInfo, bool hasPMTConfiguration, MemoryAmdPmtConfiguration? configuration, out AMDPMTClockSnapshot clocks)
        {
            clocks = default;

            try
            {
                if (!AmdPmtConfigurationResolver.TryGetMessageProfile(cpuInfo.Family, cpuInfo.Model, out AmdPmtMessageProfile messageProfile) ||
                    hasPMTConfiguration == false)
                {
                    return false;
                }

                // Message IDs and arguments are copied straight from the profile and sent with the
                // configuration to TryReadAmdPMT.
                var request = new MemoryAmdPmtRequest
                {
                    Configuration = configuration!,
                    EnableMessage = messageProfile.EnableMessage,
                    VersionMessage = messageProfile.VersionMessage,
                    TransferMessage = messageProfile.TransferMessage,
                    TransferArgument = messageProfile.TransferArgument,
                    SetMessage = messageProfile.SetMessage,
                    SetArgument = messageProfile.SetArgument,
                    AddressMessage = messageProfile.AddressMessage,
                    AddressArgument = messageProfile.AddressArgument
                };

                if (!_access.TryReadAmdPMT(request, out MemoryAmdPmtTable pmtTable, out _) ||
                    pmtTable == null ||
                    !AmdPmtClockLayoutDatabase.TryGet(pmtTable.Version, out AmdPmtClockLayoutInfo layout))
                {
                    return false;
                }

                double? infinityFabricClockHz = TryReadAMDPMTClock(pmtTable.Data, layout.InfinityFabricClockOffset, out double infinityFabricClockValue) ? infinityFabricClockValue : null;
                double? memoryControllerClockHz = TryReadAMDPMTClock(pmtTable.Data, layout.MemoryControllerClockOffset, out double memoryControllerClockValue) ? memoryControllerClockValue : null;
                double? memoryClockHz = TryReadAMDPMTClock(pmtTable.Data, layout.MemoryClockOffset, out double memoryClockValue) ? memoryClockValue : null;

                if (infinityFabricClockHz == null && memoryControllerClockHz == null && memoryClockHz == null)
                    return false;

                clocks = new AMDPMTClockSnapshot(
                    memoryClockHz,
                    infinityFabricClockHz,
                    memoryControllerClockHz,
                    "AMD PMT 0x" + pmtTable.Version.ToString("X6"));

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Comet Lake models bypass the strategy cache. For other models the cached strategy is
        /// retried first, and if it fails it is cleared and the full search runs: SkylakeX
        /// strategies first for model 0x55, then GenericMchbar for every model.
        /// </summary>
        private bool TryReadIntelMemoryClockRatio(CPUInfo cpuInfo, double busClockHz, out MemoryClockRatioCandidate candidate)
        {
            candidate = default;

            if (cpuInfo.Family == IntelFamily6 && (cpuInfo.Model == IntelModelCometLake || cpuInfo.Model == IntelModelCometLakeL))
                return TryReadCometLakeMemoryClockRatio(out candidate);

            if (_successfulIntelMemoryClockReadStrategy != IntelMemoryClockReadStrategy.None)
            {
                if (TryReadIntelMemoryClockRatio(_successfulIntelMemoryClockReadStrategy, busClockHz, out candidate))
                    return true;

                // Clearing the failed strategy lets the search below cache whichever one works
                // now.
                _successfulIntelMemoryClockReadStrategy = IntelMemoryClockReadStrategy.None;
            }

            if (IsIntelSkylakeX(cpuInfo))
            {
                if (TryReadAndCacheIntelMemoryClockRatio(IntelMemoryClockReadStrategy.SkylakeXTimingPci, busClockHz, out candidate) ||
                    TryReadAndCacheIntelMemoryClockRatio(IntelMemoryClockReadStrategy.SkylakeXPci, busClockHz, out candidate) ||
                    TryReadAndCacheIntelMemoryClockRatio(IntelMemoryClockReadStrategy.SkylakeXMchbar, busClockHz, out candidate))
                {
                    return true;
                }
            }

            return TryReadAndCacheIntelMemoryClockRatio(IntelMemoryClockReadStrategy.GenericMchbar, busClockHz, out candidate);
        }

        /// <summary>
        /// Reads MCHBAR 0x5918 through target 0:0.0 with BAR register 0x48 only.
        /// IntelCometLakeClockStatus decodes both the ratio and the reference clock, no gear is
        /// reported, and the 4–80 check in the strategy path is not applied.
        /// </summary>
        private bool TryReadCometLakeMemoryClockRatio(out MemoryClockRatioCandidate candidate)
        {
            candidate = default;

            if (!TryReadMCHBAR(s_intelHostBridgeMchbarTarget, IntelHostBridgeMchbarRegister, 4, IntelSkylakeXMemoryClockRatioOffset, out ulong cometLakeClockStatusValue) ||
                !IntelCometLakeClockStatus.TryDecodeMemoryClockRatio(
                    (uint)cometLakeClockStatusValue,
                    out double memoryClockRatio,
                    out double memoryReferenceClockHz))
            {
                return false;
            }

            candidate = new MemoryClockRatioCandidate(
                memoryClockRatio,
                null,
                "Intel Comet Lake MCHBAR 0x" + IntelSkylakeXMemoryClockRatioOffset.ToString("X"),
                memoryReferenceClockHz);

            return true;
        }

        /// <summary>
        /// Caches the strategy only on success, so a failing strategy never replaces a working one.
        /// </summary>
        private bool TryReadAndCacheIntelMemoryClockRatio(IntelMemoryClockReadStrategy strategy, double busClockHz, out MemoryClockRatioCandidate candidate)
        {
            if (TryReadIntelMemoryClockRatio(strategy, busClockHz, out candidate) == false)
                return false;

            _successfulIntelMemoryClockReadStrategy = strategy;
            return true;
        }

        /// <summary>
        /// Collects every candidate the strategy produces, in a fixed order, then returns the first
        /// whose ratio lies in 4–80. All registers are read even when an early candidate already
        /// qualifies, so listing order decides priority.
        /// </summary>
        private bool TryReadIntelMemoryClockRatio(IntelMemoryClockReadStrategy strategy, double busClockHz, out MemoryClockRatioCandidate candidate)
        {
            candidate = default;
            var candidates = new List<MemoryClockRatioCandidate>();

            switch (strategy)
            {
                case IntelMemoryClockReadStrategy.SkylakeXTimingPci:
                    AddSkylakeXTimingMemoryClockCandidate(candidates, busClockHz);
                    break;

                case IntelMemoryClockReadStrategy.SkylakeXPci:
                    AddSkylakeXPciMemoryClockCandidate(candidates);
                    break;

                case IntelMemoryClockReadStrategy.SkylakeXMchbar:
                    AddSkylakeXChannelRatioCandidates(candidates);
                    // The indexed candidates pair the same ratio register with different gear
                    // registers and differ only in where the gear is read.
                    AddIndexedIntelRatioCandidate(candidates, 0x5918, 0xE088, "Intel MCHBAR 0x5918/0xE088");
                    AddIndexedIntelRatioCandidate(candidates, 0x5918, 0xE888, "Intel MCHBAR 0x5918/0xE888");
                    AddIndexedIntelRatioCandidate(candidates, 0x5918, 0x1E088, "Intel MCHBAR 0x5918/0x1E088");
                    AddIndexedIntelRatioCandidate(candidates, 0x5918, 0x1E888, "Intel MCHBAR 0x5918/0x1E888");
                    AddSkylakeXLowByteRatioCandidate(candidates, 0x5918, "Intel MCHBAR 0x5918");
                    break;

                case IntelMemoryClockReadStrategy.GenericMchbar:
                    // Generic candidates in priority order; each decoder reads its own register
                    // layout and returns nothing when its raw field is 0 or all ones.
                    AddByteDiv3Candidate(candidates, 0x5E04, "MCHBAR 0x5E04");
                    AddByteDiv3Candidate(candidates, 0x12910, "MCHBAR 0x12910");
                    AddByteDiv3Candidate(candidates, 0x13D10, "MCHBAR 0x13D10");
                    AddArrowLakeCandidate(candidates, 0x13D98, "MCHBAR 0x13D98");
                    AddRatioFieldCandidate(candidates, 0x5918, "MCHBAR 0x5918");
                    break;
            }

            foreach (MemoryClockRatioCandidate ratioCandidate in candidates)
            {
                if (ratioCandidate.Ratio >= 4.0 &&
                    ratioCandidate.Ratio <= MaximumAmdMemoryClockRatio)
                {
                    candidate = ratioCandidate;
                    return true;
                }
            }

            return false;
        }

        private static bool IsIntelSkylakeX(CPUInfo cpuInfo)
        {
            return cpuInfo.Family == IntelFamily6 && cpuInfo.Model == IntelModelSkylakeX;
        }

        /// <summary>
        /// Prefers the measured bus clock to the fallback passed in, so the derived reference clock
        /// follows the actual bus clock.
        /// </summary>
        private void AddSkylakeXTimingMemoryClockCandidate(List<MemoryClockRatioCandidate> candidates, double fallbackBusClockHz)
        {
            if (!TryFindSkylakeXTimingMemoryClockPciAddress(out uint pciAddress, out ushort deviceID))
                return;

            if (!TryReadPciConfiguration32(
                    pciAddress,
                    IntelSkylakeXTimingMemoryClockOffset,
                    out uint value))
            {
                return;
            }

            double busClockHz = TryReadMeasuredIntelBusClockHz(out double measuredBusClockHz)
                ? measuredBusClockHz
                : fallbackBusClockHz;

            if (!TryDecodeSkylakeXTimingMemoryClock(
                    value,
                    busClockHz,
                    out double ratio,
                    out double referenceClockHz))
            {
                return;
            }

            candidates.Add(new MemoryClockRatioCandidate(ratio, null, "Intel PCI 0x" + deviceID.ToString("X4") + " 0x98", referenceClockHz));
        }

        /// <summary>
        /// A cached address is reused only while it still reads as Intel with the same device ID.
        /// The full scan of each probe bus, 32 devices × 8 functions, runs at most once per
        /// instance; after it, a stale or missing address returns false without rescanning.
        /// </summary>
        private bool TryFindSkylakeXTimingMemoryClockPciAddress(out uint pciAddress, out ushort deviceID)
        {
            if (_intelSkylakeXTimingMemoryClockPciAddress.HasValue &&
                TryReadPciVendorDevice(_intelSkylakeXTimingMemoryClockPciAddress.Value, out ushort cachedVendorID, out ushort cachedDeviceID) &&
                cachedVendorID == IntelVendorID &&
                cachedDeviceID == _intelSkylakeXTimingMemoryClockDeviceID)
            {
                pciAddress = _intelSkylakeXTimingMemoryClockPciAddress.Value;
                deviceID = _intelSkylakeXTimingMemoryClockDeviceID;
                return true;
            }

            if (_intelSkylakeXTimingMemoryClockPciAddressSearched)
            {
                pciAddress = 0;
                deviceID = 0;
                return false;
            }

            foreach (byte bus in EnumerateIntelMemoryClockPciProbeBuses())
            {
                for (int device = 0; device < 32; device++)
                {
                    for (int function = 0; function < 8; function++)
                    {
                        uint address = PackPciAddress(bus, (byte)device, (byte)function);

                        if (TryReadPciVendorDevice(address, out ushort vendorID, out ushort candidateDeviceID) &&
                            vendorID == IntelVendorID &&
                            IsSkylakeXTimingMemoryClockDevice(candidateDeviceID))
                        {
                            _intelSkylakeXTimingMemoryClockPciAddress = address;
                            _intelSkylakeXTimingMemoryClockDeviceID = candidateDeviceID;
                            _intelSkylakeXTimingMemoryClockPciAddressSearched = true;

                            pciAddress = address;
                            deviceID = candidateDeviceID;
                            return true;
                        }
                    }
                }
            }

            _intelSkylakeXTimingMemoryClockPciAddressSearched = true;
            pciAddress = 0;
            deviceID = 0;
            return false;
        }

        /// <summary>
        /// Measures the TSC rate over 10 ms and divides it by the platform-info ratio: 36,000,000
        /// ticks in 10,000,000 ns is 3.6 GHz, and / 36 gives 100 MHz. Only one attempt is made per
        /// instance, and only a result in 50–200 MHz is cached.
        /// </summary>
        private bool TryReadMeasuredIntelBusClockHz(out double busClockHz)
        {
            if (_measuredIntelBusClockHz.HasValue)
            {
                busClockHz = _measuredIntelBusClockHz.Value;
                return true;
            }

            if (_measuredIntelBusClockHzSearched)
            {
                busClockHz = 0;
                return false;
            }

            _measuredIntelBusClockHzSearched = true;

            try
            {
                if (!_access.TryReadMSR(s_defaultTarget, MsrPlatformInfo, out ulong platformInfoValue, out _))
                {
                    busClockHz = 0;
                    return false;
                }

                ulong flexibleRatio = (platformInfoValue >> 8) & 0xFFul;

                if (flexibleRatio == 0)
                {
                    busClockHz = 0;
                    return false;
                }

                if (!_access.TryMeasureClock(
                        s_defaultTarget,
                        MemoryClockMeasurementKind.TimestampCounter,
                        IntelClockMeasurementDurationMicroseconds,
                        out MemoryClockMeasurement measurement,
                        out _))
                {
                    busClockHz = 0;
                    return false;
                }

                // Zero elapsed time would divide by zero, and a counter that went backwards would
                // give an unsigned wraparound, so both are rejected.
                if (measurement.ElapsedNanoseconds == 0 || measurement.TimestampEnd < measurement.TimestampStart)
                {
                    busClockHz = 0;
                    return false;
                }

                double elapsedSeconds = measurement.ElapsedNanoseconds / 1_000_000_000.0;
                double observedClockHz = (measurement.TimestampEnd - measurement.TimestampStart) / elapsedSeconds;

                busClockHz = observedClockHz / flexibleRatio;

                if (busClockHz < 50_000_000.0 ||
                    busClockHz > MaximumAmdMemoryReferenceClockHz)
                {
                    busClockHz = 0;
                    return false;
                }

                _measuredIntelBusClockHz = busClockHz;
                return true;
            }
            catch
            {
                busClockHz = 0;
                return false;
            }
        }

        /// <summary>
        /// Reads dword 0xA0 of the located device; its reference clock comes from bit 8 of that
        /// value, not from the bus clock.
        /// </summary>
        private void AddSkylakeXPciMemoryClockCandidate(List<MemoryClockRatioCandidate> candidates)
        {
            if (!TryFindSkylakeXMemoryClockPciAddress(out uint pciAddress))
                return;

            if (!TryReadPciConfiguration32(
                    pciAddress,
                    IntelSkylakeXPciMemoryClockOffset,
                    out uint value))
            {
                return;
            }

            if (!TryDecodeSkylakeXPciMemoryClock(
                    value,
                    out double ratio,
                    out double referenceClockHz))
            {
                return;
            }

            candidates.Add(new MemoryClockRatioCandidate(ratio, null, "Intel PCI 0x7821 0xA0", referenceClockHz));
        }

        /// <summary>
        /// Same caching rules as the timing-device search: the cached address is revalidated
        /// against IntelSkylakeXPciMemoryClockDeviceID, and there is one full scan per instance.
        /// </summary>
        private bool TryFindSkylakeXMemoryClockPciAddress(out uint pciAddress)
        {
            if (_intelSkylakeXMemoryClockPciAddress.HasValue &&
                TryReadPciVendorDevice(_intelSkylakeXMemoryClockPciAddress.Value, out ushort cachedVendorID, out ushort cachedDeviceID) &&
                cachedVendorID == IntelVendorID &&
                cachedDeviceID == IntelSkylakeXPciMemoryClockDeviceID)
            {
                pciAddress = _intelSkylakeXMemoryClockPciAddress.Value;
                return true;
            }

            if (_intelSkylakeXMemoryClockPciAddressSearched)
            {
                pciAddress = 0;
                return false;
            }

            foreach (byte bus in EnumerateIntelMemoryClockPciProbeBuses())
            {
                for (int device = 0; device < 32; device++)
                {
                    for (int function = 0; function < 8; function++)
                    {
                        uint address = PackPciAddress(bus, (byte)device, (byte)function);

                        if (TryReadPciVendorDevice(address, out ushort vendorID, out ushort deviceID) &&
                            vendorID == IntelVendorID &&
                            deviceID == IntelSkylakeXPciMemoryClockDeviceID)
                        {
                            _intelSkylakeXMemoryClockPciAddress = address;
                            _intelSkylakeXMemoryClockPciAddressSearched = true;
                            pciAddress = address;
                            return true;
                        }
                    }
                }
            }

            _intelSkylakeXMemoryClockPciAddressSearched = true;
            pciAddress = 0;
            return false;
        }

        /// <summary>
        /// Bus 0 comes first, then the bus from bits 8-15 of each IntelSkylakeIMC controller's PCI
        /// address, without duplicates. A failing or throwing controller query leaves bus 0 only.
        /// </summary>
        private IEnumerable<byte> EnumerateIntelMemoryClockPciProbeBuses()
        {
            var buses = new List<byte>();
            AddIntelMemoryClockPciProbeBus(buses, 0);

            try
            {
                if (_access.TryGetSMBusControllers(out IReadOnlyList<MemorySMBusController> controllers, out _))
                {
                    foreach (MemorySMBusController controller in controllers)
                    {
                        if (controller.Type != MemorySMBusControllerType.IntelSkylakeIMC)
                            continue;

                        AddIntelMemoryClockPciProbeBus(buses, (byte)((controller.PCIAddress >> 8) & 0xFFu));
                    }
                }
            }
            catch
            {
                // Intel memory-clock probing still works without topology.
            }

            return buses;
        }

        private static void AddIntelMemoryClockPciProbeBus(List<byte> buses, byte bus)
        {
            if (!buses.Contains(bus))
                buses.Add(bus);
        }

        /// <summary>
        /// The vendor is the low 16 bits and the device the high 16. A vendor of 0 or 0xFFFF means
        /// nothing answered and returns false, even though both IDs are set.
        /// </summary>
        private bool TryReadPciVendorDevice(uint pciAddress, out ushort vendorID, out ushort deviceID)
        {
            vendorID = 0;
            deviceID = 0;

            if (!TryReadPciConfiguration32(pciAddress, PciConfigurationVendorDeviceOffset, out uint vendorDeviceValue))
                return false;

            vendorID = (ushort)(vendorDeviceValue & 0xFFFFu);
            deviceID = (ushort)((vendorDeviceValue >> 16) & 0xFFFFu);
            return vendorID != 0x0000 && vendorID != 0xFFFF;
        }

        /// <summary>
        /// Reads a four-byte value and truncates it to 32 bits. A failed read and an exception both
        /// return false with 0.
        /// </summary>
        private bool TryReadPciConfiguration32(uint pciAddress, uint offset, out uint value)
        {
            try
            {
                if (_access.TryReadPciConfiguration(
                        pciAddress,
                        offset,
                        PciConfigurationDwordWidth,
                        out ulong rawValue,
                        out _))
                {
                    value = (uint)rawValue;
                    return true;
                }
            }
            catch
            {
            }

            value = 0;
            return false;
        }

        /// <summary>
        /// Pairs ratio register 0x5918 with a gear register at each channel/slot base + 0x4088,
        /// that is 0x4088, 0x4488, 0x14088 and 0x14488, with present slots first.
        /// </summary>
        private void AddSkylakeXChannelRatioCandidates(List<MemoryClockRatioCandidate> candidates)
        {
            foreach (uint baseOffset in EnumerateSkylakeXMemoryChannelBaseOffsets())
            {
                uint gearOffset = baseOffset + IntelSkylakeXGearOffset;

                AddSkylakeXLegacyRatioCandidate(
                    candidates,
                    0x5918,
                    gearOffset,
                    "Intel MCHBAR 0x5918/0x" + gearOffset.ToString("X"));
            }
        }

        /// <summary>
        /// Bases are channel × 0x10000 + slot × 0x400. Slots whose presence register is not all
        /// ones and has a bit of mask 0x7F007F set come first. The second loop then appends all
        /// four bases, so absent slots are still probed last.
        /// </summary>
        private IEnumerable<uint> EnumerateSkylakeXMemoryChannelBaseOffsets()
        {
            var baseOffsets = new List<uint>();

            for (int channel = 0; channel < IntelSkylakeXChannelCount; channel++)
            {
                for (int slot = 0; slot < IntelSkylakeXSlotCount; slot++)
                {
                    uint presenceOffset =
                        IntelSkylakeXChannelPresenceOffset +
                        (uint)(channel * IntelSkylakeXChannelPresenceStride) +
                        (uint)(slot * IntelSkylakeXSlotPresenceStride);

                    if (TryReadMCHBAR32(presenceOffset, out uint presenceValue) &&
                        presenceValue != 0xFFFFFFFFu &&
                        (presenceValue & IntelSkylakeXChannelPresenceMask) != 0)
                    {
                        AddSkylakeXMemoryChannelBaseOffset(baseOffsets, channel, slot);
                    }
                }
            }

            for (int channel = 0; channel < IntelSkylakeXChannelCount; channel++)
            {
                for (int slot = 0; slot < IntelSkylakeXSlotCount; slot++)
                    AddSkylakeXMemoryChannelBaseOffset(baseOffsets, channel, slot);
            }

            return baseOffsets;
        }

        private static void AddSkylakeXMemoryChannelBaseOffset(List<uint> baseOffsets, int channel, int slot)
        {
            uint baseOffset =
                (uint)(channel * IntelSkylakeXChannelBaseStride) +
                (uint)(slot * IntelSkylakeXSlotBaseStride);

            if (!baseOffsets.Contains(baseOffset))
                baseOffsets.Add(baseOffset);
        }

        /// <summary>
        /// The raw ratio is bits 2-8 of the ratio register. The gear is 2 when bit 31 of the gear
        /// register is set and 1 otherwise, never 4. For 0x460: raw 24 with bit 10 set, so gear 2
        /// yields 24.
        /// </summary>
        private void AddSkylakeXLegacyRatioCandidate(
            List<MemoryClockRatioCandidate> candidates,
            uint ratioOffset,
            uint gearOffset,
            String source)
        {
            if (!TryReadMCHBARPair32(ratioOffset, gearOffset, out uint ratioRegister, out uint gearRegister))
                return;

            uint rawRatio = (ratioRegister >> 2) & 0x7Fu;

            if (rawRatio == 0 || rawRatio == 0x7F)
                return;

            int gearMode = (gearRegister & 0x80000000u) != 0u ? 2 : 1;

            double ratio = DecodeIntelMemoryClockRatio(rawRatio, gearMode, ratioRegister);

            candidates.Add(new MemoryClockRatioCandidate(ratio, gearMode, source));
        }

        /// <summary>
        /// Low-byte encoding of the same register, decoded without a gear so it yields no
        /// controller clock.
        /// </summary>
        private void AddSkylakeXLowByteRatioCandidate(List<MemoryClockRatioCandidate> candidates, uint offset, String source)
        {
            if (!TryReadMCHBAR32(offset, out uint registerValue) ||
                !TryDecodeSkylakeXLowByteMemoryClockRatio(
                    registerValue,
                    out double ratio))
            {
                return;
            }

            candidates.Add(new MemoryClockRatioCandidate(ratio, null, source));
        }

        /// <summary>
        /// Same raw field as the legacy variant, but bit 15 of the gear register can raise the gear
        /// to 4.
        /// </summary>
        private void AddIndexedIntelRatioCandidate(
            List<MemoryClockRatioCandidate> candidates,
            uint ratioOffset,
            uint gearOffset,
            String source)
        {
            if (!TryReadMCHBARPair32(ratioOffset, gearOffset, out uint ratioRegister, out uint gearRegister))
                return;

            uint rawRatio = (ratioRegister >> 2) & 0x7Fu;

            if (rawRatio == 0 || rawRatio == 0x7F)
                return;

            int gearMode = DecodeIndexedIntelGearMode(gearRegister);

            double ratio = DecodeIntelMemoryClockRatio(rawRatio, gearMode, ratioRegister);

            candidates.Add(new MemoryClockRatioCandidate(ratio, gearMode, source));
        }

        /// <summary>
        /// The low byte holds the ratio in thirds, so 0x48 = 72 gives 24. The gear is 4 when bit 8
        /// is set and 2 otherwise, scaled by gear × 0.5, giving 48 or 24.
        /// </summary>
        private void AddByteDiv3Candidate(List<MemoryClockRatioCandidate> candidates, uint offset, String source)
        {
            if (!TryReadMCHBAR32(offset, out uint registerValue))
                return;

            uint rawRatio = registerValue & 0xFFu;

            if (rawRatio == 0 || rawRatio == 0xFF)
                return;

            int gearMode = (registerValue & 0x100u) != 0u ? 4 : 2;
            double ratio = gearMode * 0.5 * (rawRatio / 3.0);

            candidates.Add(new MemoryClockRatioCandidate(ratio, gearMode, source));
        }

        /// <summary>
        /// Bit 10 both selects gear 4 and suppresses the 4/3 factor. Raw 24 gives 48 with the bit
        /// set and 2 × 0.5 × 24 × 4/3 = 32 without it.
        /// </summary>
        private void AddRatioFieldCandidate(List<MemoryClockRatioCandidate> candidates, uint offset, String source)
        {
            if (!TryReadMCHBAR32(offset, out uint registerValue))
                return;

            uint rawRatio = (registerValue >> 2) & 0x7Fu;

            if (rawRatio == 0 || rawRatio == 0x7F)
                return;

            int gearMode = (registerValue & 0x400u) != 0u ? 4 : 2;

            double ratio = gearMode * 0.5 * rawRatio;

            if ((registerValue & 0x400u) == 0u)
                ratio *= 4.0 / 3.0;

            candidates.Add(new MemoryClockRatioCandidate(ratio, gearMode, source));
        }

        /// <summary>
        /// The raw ratio is bits 12-19 and a multiplier code sits in bits 20-23: 0 means none, 1
        /// ×2, 10 ×4/3, 11 ×2/3 and 12 ×1/3; any other code drops the candidate. The gear is 4 when
        /// bit 24 is set and 2 otherwise. Raw 36 with code 10 at gear 2 gives 48.
        /// </summary>
        private void AddArrowLakeCandidate(List<MemoryClockRatioCandidate> candidates, uint offset, String source)
        {
            if (!TryReadMCHBAR32(offset, out uint registerValue))
                return;

            uint rawRatio = (registerValue >> 12) & 0xFFu;

            if (rawRatio == 0 || rawRatio == 0xFF)
                return;

            uint multiplier = (registerValue >> 20) & 0xFu;

            double ratioBase = rawRatio;

            if (multiplier == 1)
                ratioBase *= 2.0;
            else if (multiplier == 10)
                ratioBase *= 4.0 / 3.0;
            else if (multiplier == 11)
                ratioBase *= 2.0 / 3.0;
            else if (multiplier == 12)
                ratioBase *= 1.0 / 3.0;
            else if (multiplier != 0)
                return;

            int gearMode = (registerValue & 0x01000000u) != 0u ? 4 : 2;
            double ratio = gearMode * 0.5 * ratioBase;

            candidates.Add(new MemoryClockRatioCandidate(ratio, gearMode, source));
        }

        /// <summary>
        /// Tries BAR register 0x48 across every target before trying 0x44 across every target.
        /// </summary>
        private bool TryReadMCHBAR32(uint offset, out uint value)
        {
            if (TryReadMCHBARForAnyTarget(0x48, 4, offset, out ulong rawValue) ||
                TryReadMCHBARForAnyTarget(0x44, 4, offset, out rawValue))
            {
                value = (uint)rawValue;
                return true;
            }

            value = 0;
            return false;
        }

        /// <summary>
        /// Remembers the target that answered, so later enumerations try it first.
        /// </summary>
        private bool TryReadMCHBARForAnyTarget(byte barRegister, int width, uint offset, out ulong value)
        {
            foreach (IntelMchbarTarget target in EnumerateIntelMchbarTargets())
            {
                if (TryReadMCHBAR(target, barRegister, width, offset, out value))
                {
                    _successfulIntelMchbarTarget = target;
                    return true;
                }
            }

            value = 0;
            return false;
        }

        /// <summary>
        /// Both offsets must read through the same target and BAR register, so ratio and gear come
        /// from one device. Each target is tried with both BAR registers before moving on.
        /// </summary>
        private bool TryReadMCHBARPair32(uint firstOffset, uint secondOffset, out uint firstValue, out uint secondValue)
        {
            foreach (IntelMchbarTarget target in EnumerateIntelMchbarTargets())
            {
                foreach (byte barRegister in s_intelMchbarBarRegisters)
                {
                    if (TryReadMCHBAR(target, barRegister, 4, firstOffset, out ulong first) &&
                        TryReadMCHBAR(target, barRegister, 4, secondOffset, out ulong second))
                    {
                        _successfulIntelMchbarTarget = target;
                        firstValue = (uint)first;
                        secondValue = (uint)second;
                        return true;
                    }
                }
            }

            firstValue = 0;
            secondValue = 0;
            return false;
        }

        /// <summary>
        /// Lazy iterator that yields the last successful target first, then the cached list without
        /// that target.
        /// </summary>
        private IEnumerable<IntelMchbarTarget> EnumerateIntelMchbarTargets()
        {
            if (_successfulIntelMchbarTarget != null)
                yield return _successfulIntelMchbarTarget.Value;

            foreach (IntelMchbarTarget target in GetIntelMchbarTargets())
            {
                if (_successfulIntelMchbarTarget == null || target.Equals(_successfulIntelMchbarTarget.Value) == false)
                    yield return target;
            }
        }

        /// <summary>
        /// Built once from the four defaults plus the addresses of IntelSkylakeIMC controllers,
        /// without duplicates. The list is cached even when the controller query fails or throws.
        /// </summary>
        private IReadOnlyList<IntelMchbarTarget> GetIntelMchbarTargets()
        {
            if (_intelMchbarTargets != null)
                return _intelMchbarTargets;

            var targets = new List<IntelMchbarTarget>();

            foreach (IntelMchbarTarget target in s_defaultIntelMchbarTargets)
                AddIntelMchbarTarget(targets, target);

            try
            {
                if (!_access.TryGetSMBusControllers(out IReadOnlyList<MemorySMBusController> controllers, out _))
                {
                    _intelMchbarTargets = targets;
                    return _intelMchbarTargets;
                }

                foreach (MemorySMBusController controller in controllers)
                {
                    if (controller.Type != MemorySMBusControllerType.IntelSkylakeIMC)
                        continue;

                    AddIntelMchbarTarget(targets, IntelMchbarTarget.FromPciAddress(controller.PCIAddress));
                }
            }
            catch
            {
                // Legacy targets still work without topology.
            }

            _intelMchbarTargets = targets;
            return _intelMchbarTargets;
        }

        private static void AddIntelMchbarTarget(List<IntelMchbarTarget> targets, IntelMchbarTarget target)
        {
            if (!targets.Contains(target))
                targets.Add(target);
        }

        /// <summary>
        /// Exceptions from the access layer become false with 0, so callers can move on to the next
        /// target or BAR register.
        /// </summary>
        private bool TryReadMCHBAR(
            IntelMchbarTarget target,
            byte barRegister,
            int width,
            uint offset,
            out ulong value)
        {
            try
            {
                return _access.TryReadIntelMCHBAR(
                    0,
                    target.Bus,
                    target.Device,
                    target.Function,
                    barRegister,
                    (byte)width,
                    offset,
                    out value,
                    out _);
            }
            catch
            {
                value = 0;
                return false;
            }
        }
    }
}
