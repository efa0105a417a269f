/*
 * SMBus transaction form for a transfer; Default, zero, applies when no special form is chosen.
 */
namespace CyvoMex.Driver.Interop.Enums
{
    public enum SMBusTransferAccessKind : byte
    {
        Default = 0,
        ProcessCallRead = 1,
        ReceiveByte = 2,
    }
}
