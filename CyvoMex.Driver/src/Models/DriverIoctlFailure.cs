/*
 * Record of one failed driver control request: the control code, the native error, the buffer
 * sizes sent and the bytes that came back, whether the call succeeded with an unusable reply, and
 * a status the driver reported. A timed-out hardware access lock is recorded the same way.
 */
namespace CyvoMex.Driver.Models
{
    public readonly struct DriverIoctlFailure
    {
        public DriverIoctlFailure(
            uint controlCode,
            int errorCode,
            uint inputBufferSize,
            uint outputBufferSize,
            uint bytesReturned,
            bool isInvalidResponse,
            int status = 0)
        {
            ControlCode = controlCode;
            NativeErrorCode = errorCode;
            InputBufferSize = inputBufferSize;
            OutputBufferSize = outputBufferSize;
            BytesReturned = bytesReturned;
            IsInvalidResponse = isInvalidResponse;
            Status = status;
        }

        public uint ControlCode { get; }
        public int NativeErrorCode { get; }
        public uint InputBufferSize { get; }
        public uint OutputBufferSize { get; }
        public uint BytesReturned { get; }
        public bool IsInvalidResponse { get; }
        public int Status { get; }

        /// <summary>
        /// No buffer was sent, because the request never got past its access lock.
        /// </summary>
        public static DriverIoctlFailure FromAccessMutexTimeout(uint controlCode, int errorCode) =>
            new(controlCode, errorCode, 0, 0, 0, false);

        public override string ToString() =>
            $"IOCTL 0x{ControlCode:X8} failed: error={NativeErrorCode}, status=0x{Status:X8}, " +
            $"input={InputBufferSize}, output={OutputBufferSize}, returned={BytesReturned}" +
            (IsInvalidResponse ? ", invalid response." : ".");
    }
}
