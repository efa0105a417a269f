/*
 * Immutable group of eight message and argument values, stored exactly as given with no checks.
 * The internal constructor limits creation to this assembly.
 */
namespace CyvoMex.Hardware.Chipset.Models;

public sealed class AmdPmtMessageProfile
{
    /// <summary>
    /// Arguments pair with the message named before them (Transfer, Set, Address); the Enable and
    /// Version messages have no argument.
    /// </summary>
    internal AmdPmtMessageProfile(
        uint enableMessage,
        uint versionMessage,
        uint transferMessage,
        uint transferArgument,
        uint setMessage,
        uint setArgument,
        uint addressMessage,
        uint addressArgument)
    {
        EnableMessage = enableMessage;
        VersionMessage = versionMessage;
        TransferMessage = transferMessage;
        TransferArgument = transferArgument;
        SetMessage = setMessage;
        SetArgument = setArgument;
        AddressMessage = addressMessage;
        AddressArgument = addressArgument;
    }

    public uint EnableMessage { get; }
    public uint VersionMessage { get; }
    public uint TransferMessage { get; }
    public uint TransferArgument { get; }
    public uint SetMessage { get; }
    public uint SetArgument { get; }
    public uint AddressMessage { get; }
    public uint AddressArgument { get; }
}
