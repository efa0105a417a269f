/*
 * Collects a Windows diagnostic snapshot around one attempt to open a driver and fills a single
 * DriverOpenDiagnostic from native calls. The constructor records the start time, memory, code
 * integrity, Secure Boot and WDAC state. CaptureDriverFile adds the file hash and the signature
 * checks, and the Set methods record service and initialization results. Complete takes a second
 * memory reading, freezes the error list, searches two event logs over the start-to-completion
 * window and publishes the snapshot to WindowsDriverDiagnosticStore. Every capture step runs
 * through Capture, so a failing native call becomes a prefixed error entry instead of stopping the
 * other steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using CyvoMex.Core.Extensions;
using CyvoMex.Core.Interop.Windows.Native;
using CyvoMex.Core.Interop.Windows.Structures;
using CyvoMex.Driver.Configuration;
using CyvoMex.Driver.Devices;
using CyvoMex.Driver.Interop.Platform.Windows.Structures;
using CyvoMex.Driver.Interop.Structures;
using CyvoMex.Driver.Models;
using static CyvoMex.Core.Interop.Windows.Native.AdvApi32;
using static CyvoMex.Core.Interop.Windows.Native.NTDLL;
using static CyvoMex.Core.Interop.Windows.Native.PsApi;
using static CyvoMex.Core.Interop.Windows.Native.WevtApi;
using static CyvoMex.Core.Interop.Windows.Native.WinTrust;
using static CyvoMex.Core.Interop.Windows.Native.Wldp;

namespace CyvoMex.Driver.Diagnostics.Windows;

[ExcludeFromCodeCoverage]
internal sealed class WindowsDriverDiagnosticCollector
{
    /// <summary>
    /// A channel search stops once this many events have matched.
    /// </summary>
    private const int MaximumRelevantEvents = 32;

    /// <summary>
    /// Caps how many events are rendered per channel, matching or not, so a busy log cannot make
    /// the search run without bound. Whichever of the two limits is reached first ends the scan.
    /// </summary>
    private const int MaximumScannedEvents = 2048;
    /// <summary>
    /// Extends the search window past completion so that log entries written shortly after Complete
    /// still fall inside it.
    /// </summary>
    private static readonly TimeSpan EventCompletionGracePeriod = TimeSpan.FromMinutes(1);

    private const int ErrorFileNotFound = 2;
    private const int ErrorInsufficientBuffer = 122;
    private const int ErrorNoMoreItems = 259;
    private const uint RegistryValueTypeDword = 16;
    private const int EvtQueryChannelPath = 1;
    private const int EvtQueryForwardDirection = 256;
    private const int EvtRenderEventXml = 1;
    private const uint WldpHostInformationRevision = 1;
    private const uint WldpHostIDGlobal = 1;
    private const uint WldpLockdownDefinedFlag = 0x80000000;
    private const uint WldpLockdownConfigCiFlag = 0x00000001;
    private const uint WldpLockdownConfigCiAuditFlag = 0x00000002;
    private const uint WldpLockdownUmciEnforceFlag = 0x00000004;
    private const uint WldpLockdownAuditFlag = 0x00000008;
    private const uint WinTrustChoiceFile = 1;
    private const uint WinTrustRevokeWholeChain = 1;
    private const uint WinTrustStateActionClose = 2;
    private const uint WinTrustStateActionVerify = 1;
    private const uint WinTrustUiNone = 2;

    /// <summary>
    /// Each value selects one branch of Capture, and its name becomes the prefix of that step's
    /// error entry.
    /// </summary>
    private enum DiagnosticStep
    {
        MemoryBefore,
        MemoryAfter,
        CodeIntegrity,
        SecureBoot,
        WDAC,
        DriverHash,
        WinVerifyTrust,
        Signer
    }

    private readonly DriverOpenDiagnostic _diagnostic;
    /// <summary>
    /// Holds the failures from the steps this instance ran, in the order they happened. Complete
    /// copies them into the snapshot.
    /// </summary>
    private readonly List<string> _collectionErrors = new();

    internal WindowsDriverDiagnosticCollector(DriverOptions options, string driverPath)
    {
        _diagnostic = new DriverOpenDiagnostic()
        {
            StartedUtc = DateTimeOffset.UtcNow,
            ServiceName = options.ServiceName,
            DriverPath = driverPath,
            ExpectedHash = options.ExpectedDriverHash ?? string.Empty
        };

        Capture(DiagnosticStep.MemoryBefore);
        Capture(DiagnosticStep.CodeIntegrity);
        // SecurityPolicy must exist before the SecureBoot and WDAC steps, because both write into
        // it rather than returning a value.
        _diagnostic.SecurityPolicy = new WindowsSecurityPolicyDiagnostic();
        Capture(DiagnosticStep.SecureBoot);
        Capture(DiagnosticStep.WDAC);
    }

    internal void CaptureDriverFile()
    {
        Capture(DiagnosticStep.DriverHash);
        // Signature is created before the two signature steps for the same reason. If one step
        // fails, the other still fills its own fields.
        _diagnostic.Signature = new WindowsSignatureDiagnostic();
        Capture(DiagnosticStep.WinVerifyTrust);
        Capture(DiagnosticStep.Signer);
    }

    internal void SetInitializationResult(DriverInitializationResult result)
    {
        _diagnostic.InitializationResult = result;
    }

    internal void SetNativeErrorCode(int errorCode)
    {
        _diagnostic.NativeErrorCode = errorCode;
    }

    /// <summary>
    /// Copies three fields out of the service status. The reported service state therefore stays as
    /// it was when this method was last called.
    /// </summary>
    internal void SetServiceStatus(ServiceStatus status)
    {
        _diagnostic.ServiceCurrentState = status.CurrentState;
        _diagnostic.ServiceWin32ExitCode = status.Win32ExitCode;
        _diagnostic.ServiceSpecificExitCode = status.ServiceSpecificExitCode;
    }

    internal void SetServiceStatusQueryError(int errorCode)
    {
        _diagnostic.ServiceStatusQueryErrorCode = errorCode;
    }

    internal void Complete(bool succeeded, string error)
    {
        _diagnostic.Succeeded = succeeded;
        _diagnostic.Error = error ?? string.Empty;
        _diagnostic.CompletedUtc = DateTimeOffset.UtcNow;

        // The error list is copied after MemoryAfter so that a failure there is included. It is
        // copied before RefreshEvents, which rebuilds that array and adds its own event errors.
        Capture(DiagnosticStep.MemoryAfter);
        _diagnostic.CollectionErrors = _collectionErrors.ToArray();

        RefreshEvents(_diagnostic);

        WindowsDriverDiagnosticStore.Publish(_diagnostic);
    }

    internal static void RefreshEvents(DriverOpenDiagnostic diagnostic)
    {
        // Returns without querying when the completion time is earlier than the start, so an
        // inverted time window is never searched.
        if (diagnostic is null || diagnostic.CompletedUtc < diagnostic.StartedUtc)
        {
            return;
        }

        // Locks the snapshot itself so that two refreshes of the same published snapshot do not
        // interleave their writes to the event and error arrays.
        lock (diagnostic)
        {
            // Drops event errors left by an earlier refresh but keeps errors from the other steps.
            // This way, repeated refreshes replace event errors instead of piling them up.
            var collectionErrors = diagnostic.CollectionErrors
                .Where(value =>
                    !value.StartsWith("CodeIntegrityEvents:", StringComparison.Ordinal) &&
                    !value.StartsWith("SystemEvents:", StringComparison.Ordinal))
                .ToList();

            try
            {
                // Code integrity entries match on the full driver path, the file name or the
                // service name. Each channel is wrapped on its own so that one failure still lets
                // the other run.
                diagnostic.CodeIntegrityEvents = QueryEvents(
                    "Microsoft-Windows-CodeIntegrity/Operational",
                    diagnostic.StartedUtc,
                    diagnostic.CompletedUtc,
                    diagnostic.DriverPath,
                    Path.GetFileName(diagnostic.DriverPath),
                    diagnostic.ServiceName);
            }
            catch (Exception ex)
            {
                collectionErrors.Add("CodeIntegrityEvents: " + ex.FullExceptionString());
            }

            try
            {
                // System log entries match on the service name or the driver file name only.
                diagnostic.SystemEvents = QueryEvents(
                    "System",
                    diagnostic.StartedUtc,
                    diagnostic.CompletedUtc,
                    diagnostic.ServiceName,
                    Path.GetFileName(diagnostic.DriverPath));
            }
            catch (Exception ex)
            {
                collectionErrors.Add("SystemEvents: " + ex.FullExceptionString());
            }

            diagnostic.CollectionErrors = collectionErrors.ToArray();
        }
    }

    internal static string CreateEventQuery(
        DateTimeOffset startedUtc,
        DateTimeOffset completedUtc)
    {
        const string Format = "yyyy-MM-ddTHH:mm:ss.fffffffZ";

        // The window opens two seconds before the start and closes one minute after completion.
        // For a start at 10:00:00 and a completion at 10:00:05, entries from 09:59:58 through
        // 10:01:05 pass.
        string start = startedUtc.AddSeconds(-2)
            .UtcDateTime.ToString(
                Format,
                CultureInfo.InvariantCulture);

        string end = completedUtc.Add(EventCompletionGracePeriod)
            .UtcDateTime.ToString(
                Format,
                CultureInfo.InvariantCulture);

        return
            "*[System[TimeCreated[" +
            "@SystemTime >= '" + start + "' and " +
            "@SystemTime <= '" + end +
            "']]]";
    }

    /// <summary>
    /// Runs one step and records any exception under that step's name instead of rethrowing it, so
    /// the snapshot is always as complete as the failures allow.
    /// </summary>
    private void Capture(DiagnosticStep step)
    {
        try
        {
            switch (step)
            {
                case DiagnosticStep.MemoryBefore:
                    _diagnostic.MemoryBefore = CaptureMemory();
                    break;

                case DiagnosticStep.MemoryAfter:
                    _diagnostic.MemoryAfter = CaptureMemory();
                    break;

                case DiagnosticStep.CodeIntegrity:
                    _diagnostic.CodeIntegrity = CaptureCodeIntegrity();
                    break;

                case DiagnosticStep.SecureBoot:
                    CaptureSecureBoot(_diagnostic.SecurityPolicy);
                    break;

                case DiagnosticStep.WDAC:
                    CaptureWdac(_diagnostic.SecurityPolicy);
                    break;

                case DiagnosticStep.DriverHash:
                    _diagnostic.ActualHash = DriverDevice.ComputeHash(_diagnostic.DriverPath);
                    break;

                case DiagnosticStep.WinVerifyTrust:
                    CaptureWinTrust(_diagnostic.Signature, _diagnostic.DriverPath);
                    break;

                case DiagnosticStep.Signer:
                    CaptureSigner(_diagnostic.Signature, _diagnostic.DriverPath);
                    break;
            }
        }
        catch (Exception ex)
        {
            // Signature steps are grouped under one prefix, for example "DriverSignature.Signer:
            // ...", while the other steps use the bare name, for example "MemoryBefore: ...".
            string prefix = step is DiagnosticStep.WinVerifyTrust or DiagnosticStep.Signer
                ? "DriverSignature." + step
                : step.ToString();

            _collectionErrors.Add(prefix + ": " + ex.FullExceptionString());
        }
    }

    /// <summary>
    /// The system reports its counters in pages. Each counter is converted to bytes by multiplying
    /// by the page size returned in the same call.
    /// </summary>
    private static WindowsMemoryDiagnostic CaptureMemory()
    {
        var info = new PerformanceInformation
        {
            Size = (uint)Marshal.SizeOf<PerformanceInformation>()
        };

        if (!GetPerformanceInfo(ref info, info.Size))
        {
            throw new Win32Exception(
                Marshal.GetLastWin32Error(),
                "GetPerformanceInfo failed.");
        }

        ulong pageSize = info.PageSize.ToUInt64();

        // For example, 250,000 committed pages at a page size of 4,096 give a CommitTotalBytes of
        // 1,024,000,000. An overflowing product throws, and Capture records the throw as a
        // MemoryBefore or MemoryAfter error.
        return new WindowsMemoryDiagnostic()
        {
            TimestampUtc = DateTimeOffset.UtcNow,
            CommitTotalBytes = MultiplyPages(info.CommitTotal, pageSize),
            CommitLimitBytes = MultiplyPages(info.CommitLimit, pageSize),
            CommitPeakBytes = MultiplyPages(info.CommitPeak, pageSize),
            PhysicalAvailableBytes = MultiplyPages(info.PhysicalAvailable, pageSize),
            KernelPagedBytes = MultiplyPages(info.KernelPaged, pageSize),
            KernelNonpagedBytes = MultiplyPages(info.KernelNonpaged, pageSize)
        };
    }

    private static WindowsCodeIntegrityDiagnostic CaptureCodeIntegrity()
    {
        const int SystemCodeIntegrityInformationClass = 103;
        const uint CodeIntegrityOptionEnabled = 0x00000001;
        const uint CodeIntegrityOptionTestSign = 0x00000002;
        const uint CodeIntegrityOptionUmciEnabled = 0x00000004;
        const uint CodeIntegrityOptionHvciKmciEnabled = 0x00000400;
        const uint CodeIntegrityOptionHvciKmciAuditModeEnabled = 0x00000800;
        const uint CodeIntegrityOptionHvciKmciStrictModeEnabled = 0x00001000;

        var info = new SystemCodeIntegrityInformation
        {
            Length = (uint)Marshal.SizeOf<SystemCodeIntegrityInformation>()
        };

        uint returnLength = 0;

        // The returned status is stored rather than checked, so Options is read even after a
        // failed query. A reader must look at QueryStatus before trusting the flags.
        int status = NtQuerySystemInformation(
            SystemCodeIntegrityInformationClass,
            ref info,
            info.Length,
            ref returnLength);

        uint options = info.Options;

        return new WindowsCodeIntegrityDiagnostic()
        {
            QueryStatus = status,
            Options = options,
            Enabled = HasFlag(options, CodeIntegrityOptionEnabled),
            TestSigningEnabled = HasFlag(options, CodeIntegrityOptionTestSign),
            UmciEnabled = HasFlag(options, CodeIntegrityOptionUmciEnabled),
            HvciKernelModeEnabled = HasFlag(options, CodeIntegrityOptionHvciKmciEnabled),
            HvciKernelModeAuditEnabled = HasFlag(options, CodeIntegrityOptionHvciKmciAuditModeEnabled),
            HvciStrictModeEnabled = HasFlag(options, CodeIntegrityOptionHvciKmciStrictModeEnabled)
        };
    }

    #region Secure Boot

    /// <summary>
    /// Reads the Secure Boot state from the registry. A nonzero value means enabled, and a missing
    /// value leaves SecureBootEnabled untouched.
    /// </summary>
    private static void CaptureSecureBoot(
        WindowsSecurityPolicyDiagnostic diagnostic)
    {
        uint enabled = 0;
        uint size = sizeof(uint);

        // The source is set before the query so that it is reported even when the read fails.
        diagnostic.SecureBootSource =
            @"HKLM\SYSTEM\CurrentControlSet\Control\SecureBoot\State\UEFISecureBootEnabled";

        uint valueType = 0;

        int result = RegGetValue(
            HKeyLocalMachine,
            @"SYSTEM\CurrentControlSet\Control\SecureBoot\State",
            "UEFISecureBootEnabled",
            RegistryValueTypeDword,
            ref valueType,
            ref enabled,
            ref size);

        if (result == 0)
        {
            diagnostic.SecureBootEnabled =
                enabled != 0;

            return;
        }

        // A missing value is treated as "unknown" rather than as an error. Any other registry
        // error throws and is recorded as a SecureBoot error.
        if (result != ErrorFileNotFound)
        {
            throw new Win32Exception(result, "RegGetValue failed for UEFISecureBootEnabled.");
        }
    }

    #endregion

    #region WDAC

    private static void CaptureWdac(
        WindowsSecurityPolicyDiagnostic diagnostic)
    {
        var host = new WldpHostInformation
        {
            Revision = WldpHostInformationRevision,
            HostID = WldpHostIDGlobal
        };

        uint state = 0;

        // Stores the raw status and the lockdown bits next to the derived mode so that the mode
        // can be checked against them.
        int queryStatus = WldpGetLockdownPolicy(
            ref host,
            ref state,
            0);

        diagnostic.WdacQueryStatus = queryStatus;
        diagnostic.WdacLockdownState = state;
        diagnostic.WdacMode = InterpretWdacMode(
            queryStatus,
            state);
    }

    /// <summary>
    /// The checks run in priority order, so a state that has both audit and enforce bits reports
    /// Audit. For example, 0x80000000 gives Off, 0x80000001 gives Enforce and 0x80000009 gives
    /// Audit. A negative status means the query failed, and the state is then ignored.
    /// </summary>
    private static string InterpretWdacMode(
        int queryStatus,
        uint state)
    {
        if (queryStatus < 0)
        {
            return "QueryFailed";
        }

        if ((state & WldpLockdownDefinedFlag) == 0)
        {
            return "Undefined";
        }

        if ((state & WldpLockdownConfigCiAuditFlag) != 0 ||
            (state & WldpLockdownAuditFlag) != 0)
        {
            return "Audit";
        }

        if ((state & WldpLockdownConfigCiFlag) != 0 ||
            (state & WldpLockdownUmciEnforceFlag) != 0)
        {
            return "Enforce";
        }

        return "Off";
    }
    #endregion

    #region File signature

    private static void CaptureWinTrust(
        WindowsSignatureDiagnostic diagnostic,
        string filePath)
    {
        // WinVerifyTrustCompleted is set only after the call returns, so it stays false when the
        // step throws. Only status 0 counts as trusted.
        int status = VerifyWinTrust(filePath);

        diagnostic.WinVerifyTrustCompleted = true;
        diagnostic.WinVerifyTrustStatus = status;
        diagnostic.IsTrusted = status == 0;
    }

    private static void CaptureSigner(
        WindowsSignatureDiagnostic diagnostic,
        string filePath)
    {
        // Reads the signer certificate embedded in the file. An unsigned file makes this throw,
        // which is recorded as a DriverSignature.Signer error.
        using var original = X509Certificate.CreateFromSignedFile(filePath);
        using var certificate = new X509Certificate2(original);
        using var chain = new X509Chain();

        // Revocation checking is intentionally disabled.
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;

        // A failed build is still reported. Its status entries and any partial chain are kept
        // alongside the false result.
        bool chainBuilt = chain.Build(certificate);

        // Each entry reads "<status flag>: <trimmed text>", with missing text treated as empty.
        string[] status = chain.ChainStatus
            .Select(status =>
                status.Status.ToString() +
                ": " +
                (status.StatusInformation ?? string.Empty).Trim())
            .ToArray();

        // One line per certificate in the chain, in the order the chain holds them. Thumbprints
        // are normalized the same way as the signer's.
        string[] elements = chain.ChainElements
            .Cast<X509ChainElement>()
            .Select(element =>
                "Subject=" + element.Certificate.Subject +
                "; Issuer=" + element.Certificate.Issuer +
                "; Thumbprint=" +
                NormalizeThumbprint(element.Certificate.Thumbprint))
            .ToArray();

        diagnostic.SignerSubject = certificate.Subject;
        diagnostic.SignerIssuer = certificate.Issuer;
        diagnostic.SignerThumbprint = NormalizeThumbprint(certificate.Thumbprint);
        diagnostic.SignerNotBeforeUtc = certificate.NotBefore.ToUniversalTime();
        diagnostic.SignerNotAfterUtc = certificate.NotAfter.ToUniversalTime();
        diagnostic.ChainBuildSucceeded = chainBuilt;
        diagnostic.ChainStatus = status;
        diagnostic.ChainElements = elements;
    }

    private static readonly Guid s_winTrustActionGenericVerifyV2 = new(
        "00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

    private static readonly IntPtr HKeyLocalMachine = new(unchecked((int)0x80000002));

    /// <summary>
    /// Verifies the file's embedded signature with revocation checks on the whole chain and no UI,
    /// and returns the raw result as an int.
    /// </summary>
    private static int VerifyWinTrust(string filePath)
    {
        var fileInfo = new WinTrustFileInfo
        {
            Size = (uint)Marshal.SizeOf<WinTrustFileInfo>(),
            FilePath = filePath
        };

        // The trust data refers to the file info by pointer, so the structure is marshaled into
        // unmanaged memory that stays alive until both calls finish.
        IntPtr fileInfoPointer = Marshal.AllocHGlobal(
            Marshal.SizeOf<WinTrustFileInfo>());

        try
        {
            Marshal.StructureToPtr(
                fileInfo,
                fileInfoPointer,
                false);

            var trustData = new WinTrustData
            {
                Size = (uint)Marshal.SizeOf<WinTrustData>(),
                UiChoice = WinTrustUiNone,
                RevocationChecks = WinTrustRevokeWholeChain,
                UnionChoice = WinTrustChoiceFile,
                File = fileInfoPointer,
                StateAction = WinTrustStateActionVerify
            };

            Guid action =
                s_winTrustActionGenericVerifyV2;

            uint status = WinVerifyTrust(
                System.IntPtr.Zero,
                ref action,
                ref trustData);

            // The second call releases the state that the verify call left in trustData. Its
            // result is ignored so that only the verification status is returned.
            trustData.StateAction = WinTrustStateActionClose;

            WinVerifyTrust(
                System.IntPtr.Zero,
                ref action,
                ref trustData);

            // Reinterprets the unsigned result bit for bit, so nonzero codes with the high bit set
            // come back negative.
            return unchecked((int)status);
        }
        finally
        {
            // Frees the string that StructureToPtr marshaled for FilePath before releasing the
            // block that holds it.
            Marshal.DestroyStructure<WinTrustFileInfo>(
                fileInfoPointer);

            Marshal.FreeHGlobal(fileInfoPointer);
        }
    }
    #endregion

    #region Windows Event Log

    /// <summary>
    /// Returns the rendered XML of events from one channel that fall in the time window and contain
    /// any of the match values.
    /// </summary>
    private static IReadOnlyList<string> QueryEvents(
        string channel,
        DateTimeOffset startedUtc,
        DateTimeOffset completedUtc,
        params string[] matchValues)
    {
        string query = CreateEventQuery(startedUtc, completedUtc);

        // Uses the channel name as the path and reads oldest events first, so the caps keep the
        // earliest matches.
        IntPtr queryHandle = EvtQuery(
            System.IntPtr.Zero,
            channel,
            query,
            EvtQueryChannelPath |
            EvtQueryForwardDirection);

        if (queryHandle == System.IntPtr.Zero)
        {
            throw new Win32Exception(
                Marshal.GetLastWin32Error(),
                "EvtQuery failed for " + channel + ".");
        }

        try
        {
            var matches = new List<string>();

            // Events are fetched in batches of sixteen handles, and the array is reused for every
            // batch.
            IntPtr[] handles = new IntPtr[16];
            int scanned = 0;
            int returned = 0;

            while (matches.Count < MaximumRelevantEvents &&
                   scanned < MaximumScannedEvents)
            {
                if (!EvtNext(
                    queryHandle,
                    handles.Length,
                    handles,
                    0,
                    0,
                    ref returned))
                {
                    // Running out of events ends the search normally. Any other error throws, and
                    // RefreshEvents records it under the channel's prefix.
                    int error = Marshal.GetLastWin32Error();

                    if (error == ErrorNoMoreItems)
                    {
                        break;
                    }

                    throw new Win32Exception(
                        error,
                        "EvtNext failed.");
                }

                for (int i = 0; i < returned; i++)
                {
                    IntPtr eventHandle = handles[i];

                    try
                    {
                        // A limit can be reached partway through a batch. The rest of the batch is
                        // skipped but still passes through finally, so every handle is closed.
                        if (scanned >= MaximumScannedEvents ||
                            matches.Count >= MaximumRelevantEvents)
                        {
                            continue;
                        }

                        scanned++;

                        string xml = RenderEventXml(eventHandle);

                        // The match is a case-insensitive substring test on the whole XML. Blank
                        // values are skipped because an empty string would match every event.
                        if (matchValues.Any(value =>
                                !string.IsNullOrWhiteSpace(value) &&
                                xml.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0))
                        {
                            matches.Add(xml);
                        }
                    }
                    finally
                    {
                        EvtClose(eventHandle);
                        // Clears the slot after closing it, so no closed handle stays in the array
                        // that the next batch reuses.
                        handles[i] = System.IntPtr.Zero;
                    }
                }
            }

            return matches;
        }
        finally
        {
            EvtClose(queryHandle);
        }
    }

    /// <summary>
    /// Uses the usual two-call pattern. The first call, with no buffer, reports the needed size in
    /// bytes and is expected to fail with insufficient buffer. The second call fills a buffer of
    /// that size.
    /// </summary>
    private static string RenderEventXml(IntPtr eventHandle)
    {
        if (!EvtRender(
                System.IntPtr.Zero,
                eventHandle,
                EvtRenderEventXml,
                0,
                System.IntPtr.Zero,
                out int size,
                out _) &&
            Marshal.GetLastWin32Error() != ErrorInsufficientBuffer)
        {
            throw new Win32Exception(
                Marshal.GetLastWin32Error(),
                "EvtRender size query failed.");
        }

        IntPtr buffer = Marshal.AllocHGlobal(size);

        try
        {
            if (!EvtRender(
                System.IntPtr.Zero,
                eventHandle,
                EvtRenderEventXml,
                size,
                buffer,
                out _,
                out _))
            {
                throw new Win32Exception(
                    Marshal.GetLastWin32Error(),
                    "EvtRender failed.");
            }

            // The buffer holds UTF-16 XML, which is read up to its terminating null.
            return Marshal.PtrToStringUni(buffer) ?? string.Empty;
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }
    #endregion

    /// <summary>
    /// Requires every bit of flag to be set. For the single-bit flags used here, that is a plain
    /// bit test.
    /// </summary>
    private static bool HasFlag(uint value, uint flag)
    {
        return (value & flag) == flag;
    }

    /// <summary>
    /// Checked arithmetic turns an overflowing product into an exception instead of a wrapped
    /// value.
    /// </summary>
    private static ulong MultiplyPages(nuint pages, ulong pageSize)
    {
        return checked(pages.ToUInt64() * pageSize);
    }

    /// <summary>
    /// Removes spaces and colons and upper-cases the rest, so "ab:cd ef" becomes "ABCDEF". A null
    /// or blank thumbprint becomes empty.
    /// </summary>
    private static string NormalizeThumbprint(string thumbprint)
    {
        return string.IsNullOrWhiteSpace(thumbprint)
            ? string.Empty
            : thumbprint
                .Replace(" ", string.Empty)
                .Replace(":", string.Empty)
                .ToUpperInvariant();
    }

}
