/*
 * Contract for a disposable native driver backend that reports whether it can be used and forwards
 * control requests through raw input and output buffers.
 */
using System;

namespace CyvoMex.Driver.Backends
{
    public interface INativeHardwareBackend : IDisposable
    {
        bool IsAvailable { get; }
        string? ExtractedFilePath { get; }

        /// <summary>
        /// The success flag comes back with the count of bytes written and an error code, both
        /// through out parameters.
        /// </summary>
        bool TryControl
        (
            uint controlCode,
            IntPtr inputBuffer,
            uint inputBufferSize,
            IntPtr outputBuffer,
            uint outputBufferSize,
            out uint bytesReturned,
            out int errorCode
        );
    }
}
