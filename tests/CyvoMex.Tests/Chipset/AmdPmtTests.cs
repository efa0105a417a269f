/*
 * Checks two lookup tables through their entries: message profiles keyed by CPU family and model,
 * and clock layouts keyed by table version. The layouts named full, pair and single carry three,
 * two and one clock offsets, and each of their other offsets is -1.
 */
using CyvoMex.Hardware.Chipset.Detection;

namespace CyvoMex.Tests.Chipset;

public class AmdPmtTests
{
    [Fact]
    public void MessageProfileFollowsFamilyAndModel()
    {
        Assert.True(AmdPmtConfigurationResolver.TryGetMessageProfile(0x19, 0x21, out var family19Model21));
        Assert.Equal(0x08u, family19Model21.VersionMessage);
        Assert.Equal(0x06u, family19Model21.AddressMessage);

        Assert.True(AmdPmtConfigurationResolver.TryGetMessageProfile(0x17, 0x60, out var family17Model60));
        Assert.Equal(0x65u, family17Model60.TransferMessage);
        Assert.Equal(3u, family17Model60.TransferArgument);

        // A family with no profile returns false.
        Assert.False(AmdPmtConfigurationResolver.TryGetMessageProfile(0x15, 0x01, out _));
    }

    [Fact]
    public void ClockLayoutsKeepEachOffsetInItsPlace()
    {
        Assert.True(AmdPmtClockLayoutDatabase.TryGet(4980743, out var full));
        Assert.Equal((2816, 896, 900, 904), (full.TableLength, full.InfinityFabricClockOffset, full.MemoryControllerClockOffset, full.MemoryClockOffset));

        Assert.True(AmdPmtClockLayoutDatabase.TryGet(0x380005, out var pair));
        Assert.Equal((7088, 192, -1, 200), (pair.TableLength, pair.InfinityFabricClockOffset, pair.MemoryControllerClockOffset, pair.MemoryClockOffset));

        Assert.True(AmdPmtClockLayoutDatabase.TryGet(1638401, out var single));
        Assert.Equal((1024, -1, -1, 132), (single.TableLength, single.InfinityFabricClockOffset, single.MemoryControllerClockOffset, single.MemoryClockOffset));

        // A version not in the table returns false.
        Assert.False(AmdPmtClockLayoutDatabase.TryGet(0x123456, out _));
        // The layout count must equal the count of distinct versions, so no version appears twice
        // and TryGet by version cannot be ambiguous.
        Assert.Equal(AmdPmtClockLayoutDatabase.GetLayouts().Count, AmdPmtClockLayoutDatabase.GetLayouts().Select(layout => layout.Version).Distinct().Count());
    }
}
