/*
 * Driver start-up steps in numeric order, reported with a state in DriverInitializationResult;
 * None comes before any step and Complete is last.
 */
namespace CyvoMex.Driver.Interop.Enums
{
    public enum DriverInitializationStage : uint
    {
        None = 0,
        CreateDevice = 1,
        CreateSymbolicLink = 2,
        NvidiaInitialize = 3,
        AllocateSMBusManager = 4,
        AllocateSuperIOManager = 5,
        NvidiaOpenSession = 6,
        Complete = 7,
    }
}
