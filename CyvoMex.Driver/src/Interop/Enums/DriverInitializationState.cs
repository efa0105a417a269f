/*
 * Life-cycle state of the driver, reported next to the stage in DriverInitializationResult.
 */
namespace CyvoMex.Driver.Interop.Enums
{
    public enum DriverInitializationState : uint
    {
        Uninitialized = 0,
        Initializing = 1,
        Initialized = 2,
        Failed = 3,
        Unloading = 4,
    }
}
