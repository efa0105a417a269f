/*
 * Immutable value that pairs a detected chip's vendor and model enums with their display names,
 * all assigned only in the constructor.
 */
using CyvoMex.Driver.Interop.Enums;

namespace CyvoMex.Driver.Mainboard;

/// <summary>
/// Detected mainboard chip identity.
/// </summary>
public readonly struct MainboardChipIdentity
{
    /// <summary>
    /// Names are stored as given, with no check against the enum values.
    /// </summary>
    public MainboardChipIdentity(
        MainboardChipVendor vendor,
        MainboardChipModel chip,
        string vendorName,
        string chipName)
    {
        Vendor = vendor;
        Chip = chip;
        VendorName = vendorName;
        ChipName = chipName;
    }

    public MainboardChipVendor Vendor { get; }

    public MainboardChipModel Chip { get; }

    public string VendorName { get; }

    public string ChipName { get; }
}
