/*
 * Defines the common shape of a hardware backend that forwards driver control requests, and wraps
 * each request so that a failure is recorded and logged. The abstract TryControl makes the raw
 * call. TryControlObserved runs it, builds a DriverIoctlFailure when it fails, and stores that in
 * an AsyncLocal, so LastIoctlFailure shows the latest request of the current async flow only. The
 * extension methods marshal managed structs into unmanaged buffers, send them through the same
 * observed path, and copy the output back only on success. A SafeFileHandle converts implicitly
 * into a non-owning Windows backend.
 */
using CyvoMex.Driver.Models;
using System.Runtime.InteropServices;
using CyvoMex.Driver.Logging;
using CyvoMex.Driver.Synchronization;
using System.Threading;

namespace CyvoMex.Driver.Backends;

public abstract class NativeHardwareBackend : INativeHardwareBackend
{
    /// <summary>
    /// Kept per async flow, so callers on different tasks each see their own last failure rather
    /// than overwriting one another's.
    /// </summary>
    private readonly AsyncLocal<DriverIoctlFailure?> _lastIoctlFailure = new();

    public abstract bool IsAvailable { get; }
    public abstract string ExtractedFilePath { get; }

    public DriverIoctlFailure? LastIoctlFailure => _lastIoctlFailure.Value;

    /// <summary>
    /// Wraps an existing handle without taking ownership: the resulting backend's Dispose never
    /// closes it and never touches the driver service.
    /// </summary>
    public static implicit operator NativeHardwareBackend(
        Microsoft.Win32.SafeHandles.SafeFileHandle handle) =>
        Windows.WindowsNativeHardwareBackend.Borrow(handle);

    public abstract bool TryControl(
        uint controlCode,
        nint inputBuffer,
        uint inputBufferSize,
        nint outputBuffer,
        uint outputBufferSize,
        out uint bytesReturned,
        out int errorCode);

    protected virtual bool RequiresHardwareSynchronization => true;

    /// <summary>
    /// Returns null when no hardware lock is needed; a using statement over null does nothing, so
    /// callers need no separate branch.
    /// </summary>
    internal virtual IDisposable? AcquireHardwareAccess(HardwareAccessLock accessLock)
    {
        if (!RequiresHardwareSynchronization)
        {
            return null;
        }

        return DriverHardwareAccessMutexes.Acquire(accessLock);
    }

    public abstract void Dispose();

    /// <summary>
    /// Success clears the recorded failure. On failure it builds a record with the last flag false,
    /// marking that the call itself failed, then stores and logs that record.
    /// </summary>
    internal bool TryControlObserved(
        uint controlCode,
        nint inputBuffer,
        uint inputBufferSize,
        nint outputBuffer,
        uint outputBufferSize,
        out uint bytesReturned,
        out int errorCode,
        out DriverIoctlFailure? failure)
    {
        var succeeded = TryControl(
            controlCode,
            inputBuffer,
            inputBufferSize,
            outputBuffer,
            outputBufferSize,
            out bytesReturned,
            out errorCode);
        if (succeeded)
        {
            _lastIoctlFailure.Value = null;
            failure = null;
            return succeeded;
        }

        failure = new DriverIoctlFailure(
            controlCode,
            errorCode,
            inputBufferSize,
            outputBufferSize,
            bytesReturned,
            false);

        ReportIoctlFailure(failure.Value);
        return succeeded;
    }

    /// <summary>
    /// For calls that succeeded but returned an unusable reply. The error code is 0 and the flag is
    /// true, so this case can be told apart from a failed call.
    /// </summary>
    internal DriverIoctlFailure ReportInvalidIoctlResponse(
        uint controlCode,
        uint inputBufferSize,
        uint outputBufferSize,
        uint bytesReturned)
    {
        var failure = new DriverIoctlFailure(
            controlCode,
            0,
            inputBufferSize,
            outputBufferSize,
            bytesReturned,
            true);
        ReportIoctlFailure(failure);
        return failure;

    }

    /// <summary>
    /// Copies a failure obtained elsewhere into this flow's slot without logging it again; passing
    /// null clears the slot.
    /// </summary>
    internal void AdoptIoctlFailure(DriverIoctlFailure? failure) =>
        _lastIoctlFailure.Value = failure;

    internal void ResetIoctlFailure() => _lastIoctlFailure.Value = null;

    internal void ReportIoctlFailure(DriverIoctlFailure failure)
    {
        _lastIoctlFailure.Value = failure;
        DriverLog.LogIoctlFailure(failure);
    }
}

internal static class NativeHardwareBackendExtensions
{
    /// <summary>
    /// This is an output-only request, so no input buffer is sent. outputBufferSize must be at
    /// least Marshal.SizeOf of TOutput, because StructureToPtr writes that many bytes. A size above
    /// int.MaxValue throws OverflowException from the checked cast before any memory is allocated.
    /// </summary>
    public static bool TryControlObserved<TOutput>(
        this NativeHardwareBackend backend,
        uint controlCode,
        ref TOutput output,
        uint outputBufferSize,
        out uint bytesReturned,
        out int errorCode,
        out DriverIoctlFailure? failure)
        where TOutput : struct
    {
        var outputPointer = Marshal.AllocHGlobal(checked((int)outputBufferSize));
        var outputMarshalled = false;
        try
        {
            // The caller's current value is marshalled first, so any bytes the driver does not
            // write read back as that initial value. The false argument is used because the fresh
            // buffer holds no old structure to free.
            Marshal.StructureToPtr(output, outputPointer, false);
            outputMarshalled = true;
            var succeeded = TryControlObserved(
                backend,
                controlCode,
                nint.Zero,
                0,
                outputPointer,
                outputBufferSize,
                out bytesReturned,
                out errorCode,
                out failure);
            if (succeeded)
            {
                // On failure, output keeps the caller's original value.
                output = Marshal.PtrToStructure<TOutput>(outputPointer);
            }

            return succeeded;
        }
        finally
        {
            // DestroyStructure frees memory that marshalling allocated for nested fields. It runs
            // only once StructureToPtr has finished, so it is never applied to a buffer that was
            // never written.
            if (outputMarshalled)
            {
                Marshal.DestroyStructure<TOutput>(outputPointer);
            }

            Marshal.FreeHGlobal(outputPointer);
        }
    }

    /// <summary>
    /// Follows the same pattern, with one struct type for both directions. Each buffer is sized by
    /// its own argument, and both are freed in the finally block whatever the outcome.
    /// </summary>
    public static bool TryControlObserved<TPacket>(
        this NativeHardwareBackend backend,
        uint controlCode,
        ref TPacket input,
        uint inputBufferSize,
        ref TPacket output,
        uint outputBufferSize,
        out uint bytesReturned,
        out int errorCode,
        out DriverIoctlFailure? failure)
        where TPacket : struct
    {
        var inputPointer = Marshal.AllocHGlobal(checked((int)inputBufferSize));
        var outputPointer = Marshal.AllocHGlobal(checked((int)outputBufferSize));
        var inputMarshalled = false;
        var outputMarshalled = false;
        try
        {
            Marshal.StructureToPtr(input, inputPointer, false);
            inputMarshalled = true;
            Marshal.StructureToPtr(output, outputPointer, false);
            outputMarshalled = true;

            var succeeded = TryControlObserved(
                backend,
                controlCode,
                inputPointer,
                inputBufferSize,
                outputPointer,
                outputBufferSize,
                out bytesReturned,
                out errorCode,
                out failure);
            if (succeeded)
            {
                output = Marshal.PtrToStructure<TPacket>(outputPointer);
            }

            return succeeded;
        }
        finally
        {
            if (inputMarshalled)
            {
                Marshal.DestroyStructure<TPacket>(inputPointer);
            }

            if (outputMarshalled)
            {
                Marshal.DestroyStructure<TPacket>(outputPointer);
            }

            Marshal.FreeHGlobal(inputPointer);
            Marshal.FreeHGlobal(outputPointer);
        }
    }

    /// <summary>
    /// Gives the generic overloads a pointer-level call by the same name; it forwards to the
    /// internal instance method, which records and logs the failure.
    /// </summary>
    private static bool TryControlObserved(
        NativeHardwareBackend backend,
        uint controlCode,
        nint inputBuffer,
        uint inputBufferSize,
        nint outputBuffer,
        uint outputBufferSize,
        out uint bytesReturned,
        out int errorCode,
        out DriverIoctlFailure? failure) =>
        backend.TryControlObserved(
            controlCode,
            inputBuffer,
            inputBufferSize,
            outputBuffer,
            outputBufferSize,
            out bytesReturned,
            out errorCode,
            out failure);
}
