/*
 * Mirrors the field order of the Win32 SERVICE_STATUS record, seven 32-bit values, so it can be
 * passed directly to service-control functions that fill it.
 */
namespace CyvoMex.Driver.Interop.Platform.Windows.Structures
{
    internal struct ServiceStatus
    {
        public uint ServiceType;
        public uint CurrentState;
        public uint ControlsAccepted;
        public uint Win32ExitCode;
        public uint ServiceSpecificExitCode;
        public uint CheckPoint;
        public uint WaitHint;
    }
}
