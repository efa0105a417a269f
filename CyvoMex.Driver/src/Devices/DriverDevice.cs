/*
 * Wraps one opened native hardware backend in a single disposable object for processor, chipset,
 * board-sensor, graphics, bus, controller and disk access. It also holds the static helpers that
 * unpack the embedded kernel component, check its path and compare hashes. TryOpen picks the
 * Windows or Linux backend. Every instance method then checks disposal and forwards that same
 * backend to a matching static DriverAPI call, which fills the out results. Hardware calls share
 * one contract: true on success, false with a DriverIoctlFailure otherwise, and
 * ObjectDisposedException after Dispose. The extraction helpers are internal and static, taking
 * options and a path, so they work without any instance.
 */
using CyvoMex.Driver.API;
using CyvoMex.Driver.Backends;
using CyvoMex.Driver.Backends.Linux;
using CyvoMex.Driver.Backends.Windows;
using CyvoMex.Driver.Configuration;
using CyvoMex.Driver.Diagnostics.Windows;
using CyvoMex.Driver.Interop.Enums;
using CyvoMex.Driver.Interop.Models;
using CyvoMex.Driver.Interop.Structures;
using CyvoMex.Driver.Logging;
using CyvoMex.Driver.Models;
using CyvoMex.Driver.Resources;
using CyvoMex.Core.Platform;
using CyvoMex.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using OperatingSystem = CyvoMex.Core.Platform.OperatingSystem;

namespace CyvoMex.Driver.Devices
{
    /// <summary>
    /// Owns the backend for its whole life. Dispose releases it once, and after that every hardware
    /// call throws instead of reaching the backend.
    /// </summary>
    public sealed class DriverDevice : IDisposable
    {
        /// <summary>
        /// Set once in the constructor and never null. Every forwarded call and the failure and
        /// path properties read it.
        /// </summary>
        private readonly NativeHardwareBackend _backend;
        /// <summary>
        /// Set by the first Dispose. ThrowIfDisposed reads it so no call reaches a disposed
        /// backend, and a second Dispose returns early.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Every hardware method in this class has the same two steps: ThrowIfDisposed, then a
        /// DriverAPI call given Handle. The bool and the out values come straight from DriverAPI,
        /// so argument checking happens there, not here.
        /// </summary>
        public bool TryReadAcpiThermalZoneTemperature(string devicePath, out uint decikelvin, out DriverIoctlFailure? failure)
        {
            // Checking first means a disposed device throws ObjectDisposedException rather than
            // returning false with a failure object.
            ThrowIfDisposed();

            return DriverAPI.TryReadAcpiThermalZoneTemperature(Handle, devicePath, out decikelvin, out failure);
        }

        public bool TryReadIntelPchTemperature(out CPUIntelPchTemperaturePacket packet, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadIntelPchTemperature(Handle, out packet, out failure);
        }

        /// <summary>
        /// The target, leaf and subleaf pass through unchanged. The four-register result comes back
        /// in packet only as DriverAPI fills it.
        /// </summary>
        public bool TryExecuteCPUID(
            CPULogicalProcessorTarget target,
            uint leaf,
            uint subleaf,
            out CPUCpuidPacket packet,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryExecuteCPUID(Handle, target, leaf, subleaf, out packet, out failure);
        }

        /// <summary>
        /// Single-register read. For several registers on the same target, TryReadMSRs makes one
        /// call instead of one call per register.
        /// </summary>
        public bool TryReadMSR(CPULogicalProcessorTarget target, uint register, out ulong value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadMSR(Handle, target, register, out value, out failure);
        }

        /// <summary>
        /// DriverAPI fills results from registers. This wrapper does not compare the two spans'
        /// lengths, so matching their sizes is left to the caller and DriverAPI.
        /// </summary>
        public bool TryReadMSRs(
            CPULogicalProcessorTarget target,
            ReadOnlySpan<uint> registers,
            Span<CPUMsrReadResult> results,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadMSRs(Handle, target, registers, results, out failure);
        }

        /// <summary>
        /// Nothing here reads back or keeps the previous value. A caller that needs to undo a write
        /// must save the old value first with TryReadMSR.
        /// </summary>
        public bool TryWriteMSR(CPULogicalProcessorTarget target, uint register, ulong value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryWriteMSR(Handle, target, register, value, out failure);
        }

        public bool TryReadIntelMCHBAR(CPUIntelMchbarReadPacket packet, out ulong value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadIntelMCHBAR(Handle, packet, out value, out failure);
        }

        /// <summary>
        /// The hostBridgeIndex chooses which host bridge DriverAPI queries. The same index form is
        /// used by TryReadAmdSMN and TryWriteAmdSMN below.
        /// </summary>
        public bool TryGetAmdPMTConfiguration(uint hostBridgeIndex, out CPUAmdPmtConfigurationPacket packet, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryGetAmdPMTConfiguration(Handle, hostBridgeIndex, out packet, out failure);
        }

        public bool TryReadAmdSMN(uint hostBridgeIndex, uint register, out uint value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadAmdSMN(Handle, hostBridgeIndex, register, out value, out failure);
        }

        /// <summary>
        /// Bus, device, function, offset and width pass through without range checks here. Any
        /// rejection of an out-of-range address or width arrives as false plus failure from
        /// DriverAPI.
        /// </summary>
        public bool TryReadAmdPciConfig(
            byte bus,
            byte device,
            byte function,
            ushort offset,
            byte width,
            out uint value,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadAmdPciConfig(Handle, bus, device, function, offset, width, out value, out failure);
        }

        public bool TryReadAmdLegacyThermtrip(uint cpuIndex, uint coreIndex, out uint value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadAmdLegacyThermtrip(Handle, cpuIndex, coreIndex, out value, out failure);
        }

        public bool TryReadAmdLegacyCstateResidency(out uint value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadAmdLegacyCstateResidency(Handle, out value, out failure);
        }

        /// <summary>
        /// The duration is passed as given. What DriverAPI does with a zero or very long duration
        /// is decided there, and this call blocks for as long as DriverAPI takes.
        /// </summary>
        public bool TryMeasureCPUClock(
            CPULogicalProcessorTarget target,
            CPUClockMeasurementKind kind,
            uint durationMicroseconds,
            out CPUClockMeasurementPacket value,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryMeasureCPUClock(Handle, target, kind, durationMicroseconds, out value, out failure);
        }

        public bool TryMeasureIntelLastLevelCacheMisses(
            CPULogicalProcessorTarget target,
            uint durationMicroseconds,
            out CPUClockMeasurementPacket value,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryMeasureIntelLastLevelCacheMisses(Handle, target, durationMicroseconds, out value, out failure);
        }

        /// <summary>
        /// The request packet and the reply are separate parameters. The read and write wrappers
        /// for each mailbox differ only in the DriverAPI method they forward to.
        /// </summary>
        public bool TryReadIntelOcMailbox(CPUIntelOcMailboxPacket packet, out CPUIntelOcMailboxPacket value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadIntelOcMailbox(Handle, packet, out value, out failure);
        }

        public bool TryWriteIntelOcMailbox(CPUIntelOcMailboxPacket packet, out CPUIntelOcMailboxPacket value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryWriteIntelOcMailbox(Handle, packet, out value, out failure);
        }

        public bool TryReadIntelBiosMailbox(CPUIntelBiosMailboxPacket packet, out CPUIntelBiosMailboxPacket value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadIntelBiosMailbox(Handle, packet, out value, out failure);
        }

        public bool TryWriteIntelBiosMailbox(CPUIntelBiosMailboxPacket packet, out CPUIntelBiosMailboxPacket value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryWriteIntelBiosMailbox(Handle, packet, out value, out failure);
        }

        public bool TryReadIntelMCHBARMailbox(CPUIntelMchbarMailboxPacket packet, out CPUIntelMchbarMailboxPacket value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadIntelMCHBARMailbox(Handle, packet, out value, out failure);
        }

        public bool TryWriteIntelMCHBARMailbox(CPUIntelMchbarMailboxPacket packet, out CPUIntelMchbarMailboxPacket value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryWriteIntelMCHBARMailbox(Handle, packet, out value, out failure);
        }

        public bool TryReadIntelPCIMailbox(CPUIntelPciMailboxPacket packet, out CPUIntelPciMailboxPacket value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadIntelPCIMailbox(Handle, packet, out value, out failure);
        }

        public bool TryWriteIntelPCIMailbox(CPUIntelPciMailboxPacket packet, out CPUIntelPciMailboxPacket value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryWriteIntelPCIMailbox(Handle, packet, out value, out failure);
        }

        public bool TryReadIntelDMRMailbox(CPUIntelDmrMailboxPacket packet, out CPUIntelDmrMailboxPacket value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadIntelDMRMailbox(Handle, packet, out value, out failure);
        }

        public bool TryWriteIntelDMRMailbox(CPUIntelDmrMailboxPacket packet, out CPUIntelDmrMailboxPacket value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryWriteIntelDMRMailbox(Handle, packet, out value, out failure);
        }

        public bool TryReadIntelSideband(CPUIntelSidebandPacket packet, out uint value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadIntelSideband(Handle, packet, out value, out failure);
        }

        /// <summary>
        /// Unlike most wrappers the packet is passed by ref, so DriverAPI can update the caller's
        /// packet as well as return the bytes in value.
        /// </summary>
        public bool TryReadAmdPMT(ref CPUAmdPmtReadPacket packet, out byte[] value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadAmdPMT(Handle, ref packet, out value, out failure);
        }

        public bool TryWriteAmdSMN(uint hostBridgeIndex, uint register, uint value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryWriteAmdSMN(Handle, hostBridgeIndex, register, value, out failure);
        }

        /// <summary>
        /// The command goes in as packet and the reply comes back as value. Nothing here retries or
        /// waits beyond the single DriverAPI call.
        /// </summary>
        public bool TryExecuteAmdSMUCommand(CPUAmdSmuPacket packet, out CPUAmdSmuPacket value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryExecuteAmdSMUCommand(Handle, packet, out value, out failure);
        }

        /// <summary>
        /// The width selects the access size for the register. The write counterpart below takes
        /// the same register and width pair plus the value.
        /// </summary>
        public bool TryReadAmdFCH(ushort register, byte width, out uint value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadAmdFCH(Handle, register, width, out value, out failure);
        }

        public bool TryWriteAmdFCH(ushort register, byte width, uint value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryWriteAmdFCH(Handle, register, width, value, out failure);
        }

        /// <summary>
        /// The subspace index, region offset and length go through unchecked, and the returned
        /// array is whatever DriverAPI produced.
        /// </summary>
        public bool TryReadPCCT(uint subspaceIndex, uint regionOffset, uint length, out byte[] value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadPCCT(Handle, subspaceIndex, regionOffset, length, out value, out failure);
        }

        public bool TryReadTPMIPLR(CPUTpmiPlrPacket packet, out CPUTpmiPlrPacket value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadTPMIPLR(Handle, packet, out value, out failure);
        }

        /// <summary>
        /// Same packet shape as TryReadTPMIPLR. Only the DriverAPI method differs, so callers can
        /// read, clear, then read again with one packet type.
        /// </summary>
        public bool TryClearTPMIPLR(CPUTpmiPlrPacket packet, out CPUTpmiPlrPacket value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryClearTPMIPLR(Handle, packet, out value, out failure);
        }

        /// <summary>
        /// Accepts only a non-null backend and throws ArgumentNullException otherwise. It neither
        /// opens nor checks the backend; TryOpen is the path that builds one from options.
        /// </summary>
        public DriverDevice(NativeHardwareBackend backend)
        {
            _backend = backend ?? throw new ArgumentNullException(nameof(backend));
        }

        /// <summary>
        /// Returns the same object as Handle, typed as the interface so outside callers see only
        /// the interface members.
        /// </summary>
        public INativeHardwareBackend Backend => _backend;

        /// <summary>
        /// Read live from the backend on each access and not guarded by ThrowIfDisposed, so it
        /// still reports the most recent backend failure after Dispose.
        /// </summary>
        public DriverIoctlFailure? LastIoctlFailure => _backend.LastIoctlFailure;

        /// <summary>
        /// This property and ExtractedDriverPath both return the backend's nullable
        /// ExtractedFilePath, so they always agree.
        /// </summary>
        public string? ExtractedNativeFilePath => _backend.ExtractedFilePath;

        public string? ExtractedDriverPath => _backend.ExtractedFilePath;

        /// <summary>
        /// Static and backed by the process-wide WindowsDriverDiagnosticStore. It can be read
        /// without a device, for example after TryOpen returned false.
        /// </summary>
        public static DriverOpenDiagnostic? LastOpenDiagnostic => WindowsDriverDiagnosticStore.Last;

        /// <summary>
        /// Internal alias of _backend that the forwarding methods pass to DriverAPI.
        /// </summary>
        internal NativeHardwareBackend Handle => _backend;

        /// <summary>
        /// Refreshes only on Windows and only when the argument is the very instance stored as
        /// Last. ReferenceEquals compares identity, so an older diagnostic or an equal copy is
        /// ignored.
        /// </summary>
        public static void RefreshOpenDiagnosticEvents(DriverOpenDiagnostic diagnostic)
        {
            if (OperatingSystem.IsWindows() && ReferenceEquals(diagnostic, WindowsDriverDiagnosticStore.Last))
            {
                WindowsDriverDiagnosticCollector.RefreshEvents(diagnostic);
            }
        }

        /// <summary>
        /// These four wrappers pass _backend directly, which is the same object as Handle, so they
        /// behave the same as the others.
        /// </summary>
        public bool TryGetVersion(out DriverVersion value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();
            return DriverAPI.TryGetVersion(_backend, out value, out failure);
        }

        public bool TryDetectMainboardChips(out uint value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();
            return DriverAPI.TryDetectMainboardChips(_backend, out value, out failure);
        }

        /// <summary>
        /// The list is nullable even on the success path, so callers should check value as well as
        /// the bool.
        /// </summary>
        public bool TryGetMainboardChipIdentificationResults(out IReadOnlyList<MainboardChipInfo>? value, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();
            return DriverAPI.TryGetMainboardChipIdentificationResults(_backend, out value, out failure);
        }

        /// <summary>
        /// Takes a chip as returned by TryGetMainboardChipIdentificationResults and hands it to
        /// DriverAPI; the packet is the registration result.
        /// </summary>
        public bool TryRegisterMainboardChipTransport(
            MainboardChipInfo chip,
            out MainboardChipTransportRegistrationPacket value,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();
            return DriverAPI.TryRegisterMainboardChipTransport(_backend, chip, out value, out failure);
        }

        /// <summary>
        /// Opens a device for the running operating system. It returns false only when the Windows
        /// backend fails to open, and failure then comes from that backend. The Linux branch wraps
        /// whatever LinuxNativeHardwareBackend.Open returns. Any other system throws
        /// PlatformNotSupportedException.
        /// </summary>
        [ExcludeFromCodeCoverage]

        public static bool TryOpen(out DriverDevice? device, out DriverIoctlFailure? failure, DriverOptions? options = null)
        {
            // Both outputs are cleared first so they are defined on every return path. On the
            // Windows failure path, failure is then overwritten by the backend's own result.
            device = null;
            failure = null;

            // Null means defaults. A fresh DriverOptions is built for each call and is not shared
            // between calls.
            if(options == null)
                options = new DriverOptions();

            // Set before any backend opens, so the open attempt already runs with the configured
            // log file path.
            DriverLog.ConfigureFilePath(options.LogFilePath);

            NativeHardwareBackend backend;

            if (OperatingSystem.IsWindows())
            {
                // On failure this returns at once with the backend's failure, and device stays
                // null.
                if (!WindowsNativeHardwareBackend.TryOpen(options, out WindowsNativeHardwareBackend windowsBackend, out failure))
                {
                    return false;
                }

                backend = windowsBackend;
            }
            else if (OperatingSystem.IsLinux())
            {
                // This branch never produces a false return from TryOpen. Whatever Open returns or
                // throws passes straight through.
                backend = LinuxNativeHardwareBackend.Open(options);
            }
            else
            {
                // Unsupported systems throw instead of returning false, so callers cannot rely on
                // the bool alone to detect them.
                throw new PlatformNotSupportedException();
            }

            device = new DriverDevice(backend);
            return true;
        }

        /// <summary>
        /// The flag is set before the backend is disposed. A second call therefore returns early,
        /// and the device counts as disposed even if the backend's Dispose throws.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _backend.Dispose();
        }

        /// <summary>
        /// Does nothing when no expected hash is configured, meaning null, empty or whitespace.
        /// Otherwise ValidateExtractedFile throws ArgumentException for a malformed digest or
        /// InvalidOperationException on a mismatch.
        /// </summary>
        internal static void ValidateExtractedDriver(DriverOptions options, string driverPath)
        {
            if (string.IsNullOrWhiteSpace(options.ExpectedDriverHash))
            {
                return;
            }

            ValidateExtractedFile(driverPath, options.ExpectedDriverHash, nameof(options.ExpectedDriverHash));
        }

        /// <summary>
        /// The expected digest is normalized first, so a malformed one throws before the file is
        /// even opened. The comparison ignores case, so an upper-case expected digest matches
        /// lower-case hex output and the reverse.
        /// </summary>
        internal static void ValidateExtractedFile(string filePath, string expectedFileHash, string parameterName)
        {
            string expectedHash = NormalizeHash(expectedFileHash, parameterName);
            string actualHash = ComputeHash(filePath);

            if (!StringComparer.OrdinalIgnoreCase.Equals(expectedHash, actualHash))
            {
                throw new InvalidOperationException($"Extracted native file hash mismatch. Expected {expectedHash}, got {actualHash}.");
            }
        }

        /// <summary>
        /// Tries three steps in order: reuse a file that already matches the resource, write the
        /// resource out, then check again for a match if writing reported failure. Only when all
        /// three fail does it throw. The hidden attribute is set only on the two match paths, not
        /// after a successful write here.
        /// </summary>
        internal static void ExtractDriver(DriverOptions options, string driverPath)
        {
            if (ResourceFileExtractor.ResourceFileMatchesFilePath(driverPath, options.DriverResourceFileName))
            {
                TrySetHiddenAttribute(driverPath);
                return;
            }

            if (ResourceFileExtractor.ExtractResourceFileToFilePath(driverPath, options.DriverResourceFileName))
            {
                return;
            }

            // Second match check, reached only when extraction returned false. A file that matches
            // at this point is accepted rather than treated as an error.
            if (ResourceFileExtractor.ResourceFileMatchesFilePath(driverPath, options.DriverResourceFileName))
            {
                TrySetHiddenAttribute(driverPath);
                return;
            }

            throw new InvalidOperationException($"Could not extract embedded driver resource '{options.DriverResourceFileName}'.");
        }

        /// <summary>
        /// Clears attributes first because File.Delete throws UnauthorizedAccessException on a
        /// read-only file. Every exception is swallowed, so a null or blank path, a missing file or
        /// a locked file all leave things as they are without an error.
        /// </summary>
        internal static void TryDeleteExtractedFile(string? filePath)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath))
                {
                    File.SetAttributes(filePath, FileAttributes.Normal);
                    File.Delete(filePath);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns an open, read-only stream on the driver file after all checks pass, and the
        /// caller owns and disposes it. FileShare.Read refuses other writers while the stream is
        /// open, so the bytes hashed here are the bytes later read through the stream.
        /// </summary>
        internal static FileStream OpenValidatedDriver(DriverOptions options, string driverPath)
        {
            // The path is checked before the file is opened, so a reparse point anywhere on the
            // path throws without any handle being created.
            EnsureDriverExtractionPathIsSafe(driverPath);

            // Uses a 4096-byte buffer and hints sequential access, which suits the full
            // front-to-back read the hash makes.
            var stream = new FileStream(
                driverPath,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read,
                4096,
                FileOptions.SequentialScan);

            // Any exception during the checks disposes the stream before rethrowing, so a failed
            // validation never leaves the file handle open.
            try
            {
                string actualDomainHash;
                using (var hash = SHA3_512.Create())
                {
                    // Hashes the whole file with SHA3-512. SHA3_512.Create throws
                    // PlatformNotSupportedException where the platform provides no SHA-3, and that
                    // also lands in the catch below.
                    actualDomainHash = StringUtilities.ToHexString(hash.ComputeHash(stream));
                }

                // ComputeHash read to the end, so rewinding makes the returned stream start at the
                // first byte.
                stream.Position = 0;

                // A null stream means the named resource is absent. That is reported as an
                // InvalidOperationException, which also disposes the file stream through the
                // catch.
                using (Stream? expectedStream = ResourceFileExtractor.GetResourceFileGZipStream(options.DriverResourceFileName))
                {
                    if (expectedStream == null)
                    {
                        throw new InvalidOperationException($"Embedded driver resource '{options.DriverResourceFileName}' was not found.");
                    }

                    using (var expectedHash = SHA3_512.Create())
                    {
                        // The expected digest covers exactly the bytes the resource stream yields.
                        // The file must match them byte for byte, with only hex letter case
                        // ignored in the comparison.
                        string expectedDomainHash = StringUtilities.ToHexString(expectedHash.ComputeHash(expectedStream));
                        if (!StringComparer.OrdinalIgnoreCase.Equals(expectedDomainHash, actualDomainHash))
                        {
                            throw new InvalidOperationException("The driver file does not match the embedded driver resource.");
                        }
                    }
                }

                // The optional configured digest is compared with the same file digest computed
                // above, so the file is read only once for both checks.
                if (!string.IsNullOrWhiteSpace(options.ExpectedDriverHash))
                {
                    string expectedFileHash = NormalizeHash(options.ExpectedDriverHash, nameof(options.ExpectedDriverHash));
                    if (!StringComparer.OrdinalIgnoreCase.Equals(expectedFileHash, actualDomainHash))
                    {
                        throw new InvalidOperationException($"Extracted native file hash mismatch. Expected {expectedFileHash}, got {actualDomainHash}.");
                    }
                }

                return stream;
            }
            catch
            {
                stream.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Resolves the full path and rejects the file if it exists and is a reparse point. It then
        /// rejects any ancestor directory, up to the root, that is one. A file that does not exist
        /// yet passes the first test, and either failure throws InvalidOperationException naming
        /// the path.
        /// </summary>
        internal static void EnsureDriverExtractionPathIsSafe(string filePath)
        {
            string fullPath = Path.GetFullPath(filePath);
            var fileInfo = new FileInfo(fullPath);

            if (fileInfo.Exists && (fileInfo.Attributes & FileAttributes.ReparsePoint) != 0)
            {
                throw new InvalidOperationException($"The driver path '{fullPath}' is a reparse point.");
            }

            // Walks parent by parent until Parent is null at the root. Every level is checked, not
            // just the immediate folder.
            DirectoryInfo? directory = fileInfo.Directory;
            while (directory != null)
            {
                if ((directory.Attributes & FileAttributes.ReparsePoint) != 0)
                {
                    throw new InvalidOperationException($"The driver path '{fullPath}' traverses reparse point '{directory.FullName}'.");
                }

                directory = directory.Parent;
            }
        }

        /// <summary>
        /// Returns the hex text of the SHA3-512 digest of the whole file. The file is opened
        /// read-only, and opening errors propagate to the caller.
        /// </summary>
        internal static string ComputeHash(string filePath)
        {
            using var hash = SHA3_512.Create();
            using FileStream stream = File.OpenRead(filePath);

            return StringUtilities.ToHexString(hash.ComputeHash(stream));
        }

        /// <summary>
        /// Strips spaces, colons and hyphens so grouped forms are accepted, then requires exactly
        /// 128 hex digits, the hex length of a 64-byte SHA3-512 digest. Example: 64 digit pairs
        /// joined by colons lose 63 colons and pass. A 127-digit string, or one containing tabs,
        /// throws ArgumentException naming parameterName.
        /// </summary>
        private static string NormalizeHash(string hash, string parameterName)
        {
            string normalized = hash.Replace(" ", string.Empty).Replace(":", string.Empty).Replace("-", string.Empty);

            if (normalized.Length != 128 || normalized.Any(static character => !IsHexadecimalCharacter(character)))
            {
                throw new ArgumentException($"The expected native file hash must contain exactly {128} hexadecimal characters.", parameterName);
            }

            return normalized;
        }

        /// <summary>
        /// ASCII digits and letters A to F in either case only. Other Unicode digits are rejected.
        /// </summary>
        private static bool IsHexadecimalCharacter(char character)
        {
            return character >= '0' && character <= '9' ||
                   character >= 'A' && character <= 'F' ||
                   character >= 'a' && character <= 'f';
        }

        /// <summary>
        /// Best effort: adds the hidden flag to the existing attributes and ignores any failure, so
        /// a file that cannot be marked is still used.
        /// </summary>
        private static void TrySetHiddenAttribute(string filePath)
        {
            try
            {
                File.SetAttributes(filePath, File.GetAttributes(filePath) | FileAttributes.Hidden);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shared guard at the top of every hardware method; the exception names this class.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(DriverDevice));
            }
        }

        /// <summary>
        /// The graphics readers address the card by PCI segment, bus, device and function, which
        /// pass through unchanged.
        /// </summary>
        public bool TryReadNvidiaGpuThermalRegisters(
            ushort segment,
            byte bus,
            byte device,
            byte function,
            out NvidiaGpuThermalRegisterPacket packet,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadNvidiaGpuThermalRegisters(Handle, segment, bus, device, function, out packet, out failure);
        }

        /// <summary>
        /// The route, device address and register address are passed as given, and one byte comes
        /// back inside packet.
        /// </summary>
        public bool TryReadNvidiaGpuI2CByte(
            ushort segment,
            byte bus,
            byte device,
            byte function,
            byte route,
            byte deviceAddress,
            byte registerAddress,
            out NvidiaGpuI2CReadPacket packet,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadNvidiaGpuI2CByte(Handle, segment, bus, device, function, route, deviceAddress, registerAddress, out packet, out failure);
        }

        public bool TryReadNvidiaGpuMemoryTemperatures(
            ushort segment,
            byte bus,
            byte device,
            byte function,
            out NvidiaGpuMemoryTemperaturePacket packet,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadNvidiaGpuMemoryTemperatures(Handle, segment, bus, device, function, out packet, out failure);
        }

        public bool TryReadAmdGpuMemoryTemperatures(
            ushort segment,
            byte bus,
            byte device,
            byte function,
            out AmdGpuMemoryTemperaturePacket packet,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadAmdGpuMemoryTemperatures(Handle, segment, bus, device, function, out packet, out failure);
        }

        public bool TryReadAmdCedarGpuTelemetry(
            ushort segment,
            byte bus,
            byte device,
            byte function,
            out AmdCedarGpuTelemetryPacket packet,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadAmdCedarGpuTelemetry(Handle, segment, bus, device, function, out packet, out failure);
        }

        /// <summary>
        /// Not guarded by ThrowIfDisposed, so it can be read after Dispose. It simply negates the
        /// backend's IsAvailable.
        /// </summary>
        public bool IsHandleInvalid => !Handle.IsAvailable;

        /// <summary>
        /// Space, address, offset and length are forwarded together. Any meaning or limit on length
        /// is enforced in DriverAPI, not here.
        /// </summary>
        public bool TryReadHardwareAccessValue(
            DriverHardwareAccessSpace space,
            ulong address,
            uint offset,
            byte length,
            out ulong value,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadHardwareAccessValue(Handle, space, address, offset, length, out value, out failure);
        }

        /// <summary>
        /// Write counterpart with the same addressing parameters. Nothing here reads back or saves
        /// the previous value.
        /// </summary>
        public bool TryWriteHardwareAccessValue(
            DriverHardwareAccessSpace space,
            ulong address,
            uint offset,
            byte length,
            ulong value,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryWriteHardwareAccessValue(Handle, space, address, offset, length, value, out failure);
        }

        /// <summary>
        /// With the ushort overload below, an integer constant that fits in a byte binds to this
        /// byte overload, because byte converts implicitly to ushort. Casting the command to ushort
        /// selects the other DriverAPI overload.
        /// </summary>
        public bool TryExecuteSmiCall(
            byte command,
            ushort argument,
            out ushort result,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryExecuteSmiCall(Handle, command, argument, out result, out failure);
        }

        public bool TryExecuteSmiCall(
            ushort command,
            ushort argument,
            out ushort result,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryExecuteSmiCall(Handle, command, argument, out result, out failure);
        }

        /// <summary>
        /// Same as the overload above but with an explicit port, passed through as smiPort.
        /// </summary>
        public bool TryExecuteSmiCall(
            ushort command,
            ushort argument,
            ushort smiPort,
            out ushort result,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryExecuteSmiCall(Handle, command, argument, smiPort, out result, out failure);
        }

        /// <summary>
        /// The same byte-versus-ushort binding rule as TryExecuteSmiCall applies to these write
        /// overloads.
        /// </summary>
        public bool TryWriteSmiCall(
            byte command,
            ushort argument,
            ushort value,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryWriteSmiCall(Handle, command, argument, value, out failure);
        }

        /// <summary>
        /// The only write overload without a value; just command and argument go to DriverAPI.
        /// </summary>
        public bool TryWriteSmiCall(
            ushort command,
            ushort argument,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryWriteSmiCall(Handle, command, argument, out failure);
        }

        public bool TryWriteSmiCall(
            ushort command,
            ushort argument,
            ushort value,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryWriteSmiCall(Handle, command, argument, value, out failure);
        }

        public bool TryWriteSmiCall(
            ushort command,
            ushort argument,
            ushort value,
            ushort smiPort,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryWriteSmiCall(Handle, command, argument, value, smiPort, out failure);
        }

        /// <summary>
        /// Returns the raw memory-map bytes exactly as DriverAPI supplies them; no parsing happens
        /// here.
        /// </summary>
        public bool TryReadChromeOsEcSensorMemoryMap(out byte[] data, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();
            return DriverAPI.TryReadChromeOsEcSensorMemoryMap(Handle, out data, out failure);
        }

        /// <summary>
        /// The sensor index passes through; a failed read is reported through the bool and failure.
        /// </summary>
        public bool TryReadChromeOsEcTemperatureSensorName(uint sensorIndex, out string name, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();
            return DriverAPI.TryReadChromeOsEcTemperatureSensorName(Handle, sensorIndex, out name, out failure);
        }

        /// <summary>
        /// The kind, register offset and width go to DriverAPI together, and value holds up to 64
        /// bits of the result.
        /// </summary>
        public bool TryReadEmbeddedControllerMmioValue(
            EmbeddedControllerMmioReadKind kind,
            uint registerOffset,
            byte width,
            out ulong value,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();
            return DriverAPI.TryReadEmbeddedControllerMmioValue(Handle, kind, registerOffset, width, out value, out failure);
        }

        /// <summary>
        /// The chip index chooses the controller; command and index form the request for one byte.
        /// </summary>
        public bool TryReadEmbeddedControllerCommandByte(
            uint chipIndex,
            byte command,
            byte index,
            out byte value,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();
            return DriverAPI.TryReadEmbeddedControllerCommandByte(Handle, chipIndex, command, index, out value, out failure);
        }

        public bool TryWriteEmbeddedControllerCommandByte(
            uint chipIndex,
            byte command,
            byte value,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();
            return DriverAPI.TryWriteEmbeddedControllerCommandByte(Handle, chipIndex, command, value, out failure);
        }

        /// <summary>
        /// Acquire, set and release are separate calls, and this class keeps no record of whether
        /// the controller is held. Pairing Acquire with Release, even after a failed Set, is up to
        /// the caller.
        /// </summary>
        public bool TryAcquireGigabyteIteController(out bool enabled, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();
            return DriverAPI.TryAcquireGigabyteIteController(Handle, out enabled, out failure);
        }

        public bool TrySetGigabyteIteControllerEnabled(bool enabled, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();
            return DriverAPI.TrySetGigabyteIteControllerEnabled(Handle, enabled, out failure);
        }

        public bool TryReleaseGigabyteIteController(out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();
            return DriverAPI.TryReleaseGigabyteIteController(Handle, out failure);
        }

        /// <summary>
        /// The packet is passed by ref so DriverAPI can return transfer data in it. The lastError
        /// output is a separate channel from failure.
        /// </summary>
        public bool TryReadSMBus(ref SMBusTransferPacket packet, out int lastError, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadSMBus(Handle, ref packet, out lastError, out failure);
        }

        /// <summary>
        /// The write takes the packet by value, so nothing written back by DriverAPI reaches the
        /// caller's packet.
        /// </summary>
        public bool TryWriteSMBus(SMBusTransferPacket packet, out int lastError, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryWriteSMBus(Handle, packet, out lastError, out failure);
        }

        public bool TryReadMainboardChipRegister(
            uint chipIndex,
            MainboardChipRegisterSpace space,
            byte registerIndex,
            byte bank,
            MainboardChipRegisterAccessFlags flags,
            out byte value,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();
            return DriverAPI.TryReadMainboardChipRegister(Handle, chipIndex, space, registerIndex, bank, flags, out value, out failure);
        }

        /// <summary>
        /// A null logicalDeviceNumber is passed through as null, leaving DriverAPI to decide
        /// whether a logical device is selected.
        /// </summary>
        public bool TryReadMainboardChipConfiguration(
            ushort configIndexPort,
            MainboardChipConfigurationMode mode,
            byte registerIndex,
            byte? logicalDeviceNumber,
            out byte value,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();
            return DriverAPI.TryReadMainboardChipConfiguration(Handle, configIndexPort, mode, registerIndex, logicalDeviceNumber, out value, out failure);
        }

        /// <summary>
        /// The expected chip ID is forwarded with the port, so DriverAPI can compare it against the
        /// detected chip.
        /// </summary>
        public bool TryDisableNuvotonHardwareMonitorIoSpaceLock(
            ushort configIndexPort,
            ushort expectedChipID,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();
            return DriverAPI.TryDisableNuvotonHardwareMonitorIoSpaceLock(Handle, configIndexPort, expectedChipID, out failure);
        }

        public bool TryEnableNct6701DHardwareMonitor(
            ushort configIndexPort,
            ushort expectedChipID,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();
            return DriverAPI.TryEnableNct6701DHardwareMonitor(Handle, configIndexPort, expectedChipID, out failure);
        }

        /// <summary>
        /// Note the parameter order: value comes before bank here, while the read wrapper takes
        /// bank and flags after registerIndex.
        /// </summary>
        public bool TryWriteMainboardChipRegister(
            uint chipIndex,
            MainboardChipRegisterSpace space,
            byte registerIndex,
            byte value,
            byte bank,
            MainboardChipRegisterAccessFlags flags,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();
            return DriverAPI.TryWriteMainboardChipRegister(Handle, chipIndex, space, registerIndex, value, bank, flags, out failure);
        }

        /// <summary>
        /// Identification results and candidate results are separate queries with the same result
        /// type.
        /// </summary>
        public bool TryGetSMBusIdentificationResults(
            out IReadOnlyList<SMBusIdentificationResult> value,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryGetSMBusIdentificationResults(Handle, out value, out failure);
        }

        public bool TryGetSMBusCandidateResults(
            out IReadOnlyList<SMBusIdentificationResult> value,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryGetSMBusCandidateResults(Handle, out value, out failure);
        }

        /// <summary>
        /// Takes no arguments beyond the handle; any activation outcome is reported only through
        /// the bool and failure.
        /// </summary>
        public bool TryActivateExperimentalSMBusControllers(out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryActivateExperimentalSMBusControllers(Handle, out failure);
        }

        /// <summary>
        /// The request array is forwarded as is. The completion code and response arrive as
        /// separate outputs alongside the bool and failure.
        /// </summary>
        public bool TryReadIPMI(
            uint index,
            byte netFn,
            byte lun,
            byte command,
            byte[] request,
            out byte completionCode,
            out byte[] response,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadIPMI(Handle, index, netFn, lun, command, request, out completionCode, out response, out failure);
        }

        /// <summary>
        /// Same index and completion-code pattern as TryReadIPMI, narrowed to one slot and page.
        /// </summary>
        public bool TryReadH13SRASpdPage(
            uint index,
            byte slot,
            byte page,
            out byte completionCode,
            out byte[] data,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadH13SRASpdPage(Handle, index, slot, page, out completionCode, out data, out failure);
        }

        public bool TryReadH13SRASpdThermalRegister(
            uint index,
            byte slot,
            byte register,
            out byte completionCode,
            out byte[] response,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadH13SRASpdThermalRegister(Handle, index, slot, register, out completionCode, out response, out failure);
        }

        public bool TryReadLenovoLegionEcState(out LenovoLegionEcPacket state, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();
            return DriverAPI.TryReadLenovoLegionEcState(Handle, out state, out failure);
        }

        /// <summary>
        /// Fan target, restore and release are separate calls with no fan state kept here. The
        /// expected maximum is forwarded so DriverAPI can compare it against the target.
        /// </summary>
        public bool TrySetLenovoLegionFanTarget(
            byte fanIndex,
            byte targetRaw,
            byte expectedMaximumRaw,
            out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();
            return DriverAPI.TrySetLenovoLegionFanTarget(Handle, fanIndex, targetRaw, expectedMaximumRaw, out failure);
        }

        public bool TryRestoreLenovoLegionFan(byte fanIndex, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();
            return DriverAPI.TryRestoreLenovoLegionFan(Handle, fanIndex, out failure);
        }

        public bool TryReleaseLenovoLegionFanControl(out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();
            return DriverAPI.TryReleaseLenovoLegionFanControl(Handle, out failure);
        }

        /// <summary>
        /// Two ways to pick the adapter: by index here, or by packed PCI address in the next
        /// method. Both fill the same reading type.
        /// </summary>
        public bool TryReadAquantiaTemperature(uint index, out AquantiaThermalReading reading, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadAquantiaTemperature(Handle, index, out reading, out failure);
        }

        public bool TryReadAquantiaTemperatureByPciAddress(uint pciAddress, out AquantiaThermalReading reading, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadAquantiaTemperatureByPciAddress(Handle, pciAddress, out reading, out failure);
        }

        /// <summary>
        /// The disk number and feature byte pass through unchanged, and data holds the returned
        /// page bytes.
        /// </summary>
        public bool TryReadStorageSmartPage(uint diskNumber, byte feature, out byte[] data, out DriverIoctlFailure? failure)
        {
            ThrowIfDisposed();

            return DriverAPI.TryReadStorageSmartPage(_backend, diskNumber, feature, out data, out failure);
        }
    }
}
