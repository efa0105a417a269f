/*
 * Picks one of six fixed firmware message profiles from a processor family and model; the profile
 * is used to reach the power-management table. TryGet packs the pair into one integer key with
 * CreateFamilyModel and tests it against hard-coded key lists, one list per profile. It returns
 * the profile whose list contains the key. The profiles are shared static instances, so every
 * matching caller receives the same object.
 */
using CyvoMex.Core.Extensions;
using CyvoMex.Hardware.Chipset.Models;

namespace CyvoMex.Hardware.Chipset.Detection;

internal static class AmdPmtMessageProfileDatabase
{
    private const int Family17h = 0x17;
    private const int Family19h = 0x19;
    private const int Family1Ah = 0x1A;

    /// <summary>
    /// Both are zero and fill the slots a profile does not use; only profile D puts a nonzero value
    /// in every argument slot.
    /// </summary>
    private const uint NoMessage = 0x00000000;
    private const uint NoArgument = 0x00000000;
    private const uint ArgumentRegister3 = 0x00000003;

    /// <summary>
    /// Message numbers mean something only within their own profile. 0x06 is profile A's address
    /// message but profile B's version message, and 0x0C is C's address but D's version, so
    /// constants must not be mixed across profiles.
    /// </summary>
    private const uint ProfileAVersionMessage = 0x00000008;
    private const uint ProfileATransferMessage = 0x00000005;
    private const uint ProfileAAddressMessage = 0x00000006;
    
    private const uint ProfileBVersionMessage = 0x00000006;
    private const uint ProfileBTransferMessage = 0x00000065;
    private const uint ProfileBAddressMessage = 0x00000066;

    private const uint ProfileCEnableMessage = 0x0000000E;
    private const uint ProfileCVersionMessage = 0x0000000D;
    private const uint ProfileCTransferMessage = 0x0000000A;
    private const uint ProfileCSetMessage = 0x0000000B;
    private const uint ProfileCAddressMessage = 0x0000000C;

    private const uint ProfileDVersionMessage = 0x0000000C;
    private const uint ProfileDTransferMessage = 0x0000003D;
    private const uint ProfileDSetMessage = 0x0000000A;
    private const uint ProfileDAddressMessage = 0x0000000B;

    private const uint ProfileEVersionMessage = 0x00000005;
    private const uint ProfileETransferMessage = 0x00000003;
    private const uint ProfileEAddressMessage = 0x00000004;

    /// <summary>
    /// Constructor slots, in order: an enable message, then the version message, then the transfer,
    /// set and address messages, each of the last three followed by its argument.
    /// </summary>
    private static readonly AmdPmtMessageProfile s_profileA = new(
        NoMessage,
        ProfileAVersionMessage,
        ProfileATransferMessage,
        NoArgument,
        NoMessage,
        NoArgument,
        ProfileAAddressMessage,
        NoArgument);

    private static readonly AmdPmtMessageProfile s_profileB0 = new(
        NoMessage,
        ProfileBVersionMessage,
        ProfileBTransferMessage,
        NoArgument,
        NoMessage,
        NoArgument,
        ProfileBAddressMessage,
        NoArgument);

    /// <summary>
    /// Differs from s_profileB0 only in the transfer argument, 3 instead of 0; the two share every
    /// message number.
    /// </summary>
    private static readonly AmdPmtMessageProfile s_profileB3 = new(
        NoMessage,
        ProfileBVersionMessage,
        ProfileBTransferMessage,
        ArgumentRegister3,
        NoMessage,
        NoArgument,
        ProfileBAddressMessage,
        NoArgument);

    /// <summary>
    /// The only profile with an enable message and, alongside D, the only one with a set message.
    /// </summary>
    private static readonly AmdPmtMessageProfile s_profileC = new(
        ProfileCEnableMessage,
        ProfileCVersionMessage,
        ProfileCTransferMessage,
        NoArgument,
        ProfileCSetMessage,
        NoArgument,
        ProfileCAddressMessage,
        NoArgument);

    private static readonly AmdPmtMessageProfile s_profileD = new(
        NoMessage,
        ProfileDVersionMessage,
        ProfileDTransferMessage,
        ArgumentRegister3,
        ProfileDSetMessage,
        ArgumentRegister3,
        ProfileDAddressMessage,
        ArgumentRegister3);

    private static readonly AmdPmtMessageProfile s_profileE = new(
        NoMessage,
        ProfileEVersionMessage,
        ProfileETransferMessage,
        NoArgument,
        NoMessage,
        NoArgument,
        ProfileEAddressMessage,
        NoArgument);

    /// <summary>
    /// The six key lists are disjoint, so at most one branch can match and their order does not
    /// change the result. Family 1Ah models reach only profiles B0 or E; any family or model not
    /// listed returns false.
    /// </summary>
    public static bool TryGet(int family, int model, out AmdPmtMessageProfile profile)
    {
        // Example: family 0x19 with model 0x21 becomes key 0x1921, which is in the profile A list.
        var familyModel = CreateFamilyModel(family, model);

        if (familyModel.Any(
                CreateFamilyModel(Family17h, 0x00),
                CreateFamilyModel(Family17h, 0x01),
                CreateFamilyModel(Family17h, 0x08)))
        {
            profile = s_profileC;
            return true;
        }

        if (familyModel.Any(
                CreateFamilyModel(Family17h, 0x10),
                CreateFamilyModel(Family17h, 0x11),
                CreateFamilyModel(Family17h, 0x18),
                CreateFamilyModel(Family17h, 0x20)))
        {
            profile = s_profileD;
            return true;
        }

        if (familyModel.Any(
                CreateFamilyModel(Family17h, 0x30),
                CreateFamilyModel(Family17h, 0x31),
                CreateFamilyModel(Family17h, 0x70),
                CreateFamilyModel(Family17h, 0x71),
                CreateFamilyModel(Family19h, 0x00),
                CreateFamilyModel(Family19h, 0x01),
                CreateFamilyModel(Family19h, 0x08),
                CreateFamilyModel(Family19h, 0x09),
                CreateFamilyModel(Family19h, 0x20),
                CreateFamilyModel(Family19h, 0x21)))
        {
            profile = s_profileA;
            return true;
        }

        if (familyModel.Any(
                CreateFamilyModel(Family17h, 0x60),
                CreateFamilyModel(Family17h, 0x68),
                CreateFamilyModel(Family17h, 0x90)))
        {
            profile = s_profileB3;
            return true;
        }

        if (familyModel.Any(
                CreateFamilyModel(Family17h, 0xA0),
                CreateFamilyModel(Family19h, 0x40),
                CreateFamilyModel(Family19h, 0x41),
                CreateFamilyModel(Family19h, 0x44),
                CreateFamilyModel(Family19h, 0x50),
                CreateFamilyModel(Family19h, 0x51),
                CreateFamilyModel(Family19h, 0x58),
                CreateFamilyModel(Family19h, 0x70),
                CreateFamilyModel(Family19h, 0x74),
                CreateFamilyModel(Family19h, 0x75),
                CreateFamilyModel(Family19h, 0x78),
                CreateFamilyModel(Family1Ah, 0x20),
                CreateFamilyModel(Family1Ah, 0x21),
                CreateFamilyModel(Family1Ah, 0x24)))
        {
            profile = s_profileB0;
            return true;
        }

        if (familyModel.Any(
                CreateFamilyModel(Family19h, 0x10),
                CreateFamilyModel(Family19h, 0x11),
                CreateFamilyModel(Family19h, 0x18),
                CreateFamilyModel(Family19h, 0x19),
                CreateFamilyModel(Family19h, 0x60),
                CreateFamilyModel(Family19h, 0x61),
                CreateFamilyModel(Family19h, 0xA0),
                CreateFamilyModel(Family19h, 0xA1),
                CreateFamilyModel(Family1Ah, 0x40),
                CreateFamilyModel(Family1Ah, 0x41),
                CreateFamilyModel(Family1Ah, 0x44)))
        {
            profile = s_profileE;
            return true;
        }

        // The out value is null despite the non-nullable type, so callers must check the return
        // value before using profile.
        profile = null!;
        return false;
    }

    /// <summary>
    /// Model is expected in 0 to 0xFF. A larger model spills into the family bits, so family 0x17
    /// with model 0x100 gives 0x1800, the same key as family 0x18 model 0x00.
    /// </summary>
    private static int CreateFamilyModel(int family, int model) =>
        (family << 8) | model;
}
