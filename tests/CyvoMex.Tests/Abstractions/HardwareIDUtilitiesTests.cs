/*
 * Checks the ID helpers. CreatePathID joins two segments with eight uppercase hex digits derived
 * from the device path, ignoring its case. The sanitizers turn free text into segments fit for an
 * ID. DevicePathsMatch compares paths by containment without regard to case.
 */
using CyvoMex.Hardware.Abstractions;

namespace CyvoMex.Tests.Abstractions;

public class HardwareIDUtilitiesTests
{
    [Fact]
    public void IDs_AreStableSegments()
    {
        string id = HardwareIDUtilities.CreatePathID("Memory", "SMBus", @"\\?\PCI#VEN_8086");

        Assert.Matches("^Memory/SMBus/[0-9A-F]{8}$", id);
        Assert.Equal(id, HardwareIDUtilities.CreatePathID("Memory", "SMBus", @"\\?\pci#ven_8086"));
        Assert.NotEqual(id, HardwareIDUtilities.CreatePathID("Memory", "SMBus", @"\\?\PCI#VEN_1022"));
        // Outer spaces are trimmed, the inner space becomes an underscore and "#" is dropped. Text
        // with nothing left becomes "Value".
        Assert.Equal("CPU_Core_1", HardwareIDUtilities.SanitizeSegment(" CPU Core #1 "));
        Assert.Equal("Value", HardwareIDUtilities.SanitizeSegment("###"));
        // Each space becomes its own underscore; runs of spaces are not collapsed.
        Assert.Equal("a__b", HardwareIDUtilities.SanitizePathSegment("a  b"));
        Assert.Equal("Memory/DIMM/", HardwareIDUtilities.CreatePrefix("Memory", "DIMM"));
    }

    [Theory]
    [InlineData(@"\\?\HID#VID_1B1C&PID_0C1A", @"hid#vid_1b1c", true)]
    [InlineData(@"/dev/hidraw1", @"/dev/hidraw1/input", true)]
    [InlineData(@"/dev/hidraw1", @"/dev/hidraw2", false)]
    [InlineData(@"/dev/hidraw1", " ", false)]
    [InlineData(null, @"/dev/hidraw1", false)]
    public void DevicePathsMatch_ComparesByContainmentIgnoringCase(string? left, string right, bool expected)
    {
        Assert.Equal(expected, HardwareIDUtilities.DevicePathsMatch(left!, right));
    }
}
