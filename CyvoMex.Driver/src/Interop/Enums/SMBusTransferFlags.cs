/*
 * Transfer option byte; None is zero and WordSwap is the only other defined value.
 */
namespace CyvoMex.Driver.Interop.Enums
{
    public enum SMBusTransferFlags : byte
    {
        None = 0,
        WordSwap = 1,
    }
}
