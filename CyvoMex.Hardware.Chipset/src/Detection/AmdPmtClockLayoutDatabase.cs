/*
 * Holds a fixed table of power-management table clock layouts keyed by table version. It answers
 * lookups by version or hands out the whole table. Both public methods read the same static array,
 * one through a read-only wrapper and one by scanning it directly. The table is built once when
 * the type initializes and is not changed by this class afterward.
 */
using CyvoMex.Core.Extensions;
using CyvoMex.Hardware.Chipset.Models;

namespace CyvoMex.Hardware.Chipset.Detection;

public static class AmdPmtClockLayoutDatabase
{
    /// <summary>
    /// Each entry starts with the version it answers for, followed by two to four further values
    /// whose meaning lies in AmdPmtClockLayoutInfo. Entries with the same trailing values, such as
    /// the 1544, 664, 668 group, share a layout. Every version here is distinct, so a lookup can
    /// match at most one entry. In the 0x730204 run, each version is 0x200 above the last and the
    /// second value grows by 1256 per step; for example 0x730404 gives 2844 + 1256 = 4100.
    /// </summary>
    private static readonly AmdPmtClockLayoutInfo[] s_layouts =
    [
        new(1966081, 1392, 1120, 1124),
        new(1966082, 1392, 1140, 1144),
        new(1966083, 1544, 664, 668),
        new(1966084, 1544, 664, 668),
        new(1966085, 1544, 664, 668),
        new(1966090, 1544, 664, 668),
        new(1966337, 1544, 664, 668),
        new(2490369, 1544, 40, 44),
        new(3604480, 2180, 1204, 1208),
        new(3604481, 2188, 1444, 1448),
        new(3604482, 2220, 1452, 1456),
        new(3604483, 2248, 1484, 1488),
        new(3604484, 2248, 1484, 1488),
        new(3604485, 2240, 1512, 1516),
        new(4194305, 2256, 1572, 1576),
        new(4194306, 2256, 1596, 1600),
        new(4194307, 2372, 1632, 1636),
        new(4194308, 2372, 1636, 1640),
        new(4194309, 2372, 1636, 1640),
        new(4521988, 2724, 1700, 1704),
        new(4521989, 2736, 1712, 1716),

        new(2359298, 2020, 188, 196),
        new(2360578, 2020, 188, 196),
        new(2361346, 2016, 188, 196),
        new(2361602, 1300, 188, 196),

        new(2359299, 6316, 192, 200),
        new(2360579, 3452, 192, 200),
        new(2360835, 2736, 192, 200),
        new(2361091, 2020, 192, 200),
        new(2361347, 2020, 192, 200),
        new(2361603, 1304, 192, 200),

        new(2949128, 6832, 208, 216),

        new(2951171, 2196, 188, 196),
        new(2951427, 2020, 188, 196),

        new(3670021, 7088, 192, 200),
        new(3671301, 3888, 192, 200),
        new(3671557, 3088, 192, 200),
        new(3671813, 2288, 192, 200),
        new(3672068, 2212, 192, 200),
        new(3672069, 2288, 192, 200),
        new(3672324, 1444, 192, 200),
        new(3672325, 1488, 192, 200),

        new(5505280, 1560, 344, 348),
        new(5505281, 1564, 344, 348),
        new(5505282, 1644, 396, 400),
        new(5505283, 1676, 396, 400),
        new(5505284, 1704, 420, 424),
        new(5505285, 1716, 420, 424),
        new(5505288, 1724, 424, 428),

        new(5505024, 2088, 344, 348),
        new(5505025, 2092, 344, 348),
        new(5505026, 2172, 396, 400),
        new(5505027, 2204, 396, 400),
        new(5505028, 2236, 420, 424),
        new(5505029, 2248, 420, 424),
        new(5505544, 2256, 424, 428),

        new(6029314, 7740, 364, 372),
        new(6029315, 7752, 372, 380),
        new(6029570, 6676, 364, 372),
        new(6029571, 6688, 372, 380),
        new(6029826, 5612, 364, 372),
        new(6029827, 5624, 372, 380),
        new(6030082, 3484, 364, 372),
        new(6030083, 3496, 372, 380),
        new(6030338, 2420, 364, 372),
        new(6030339, 2432, 372, 380),

        new(4980739, 2840, 892, 896, 900),
        new(4980740, 2844, 892, 896, 900),
        new(4980741, 2808, 892, 896, 900),
        new(4980742, 2812, 892, 896, 900),
        new(4980743, 2816, 896, 900, 904),
        new(4980744, 2800, 880, 884, 888),
        new(4980745, 2816, 892, 896, 900),

        new(6426882, 1828, 416, 420),
        new(6427138, 2452, 452, 456),
        new(6423045, 2452, 284, 300, 316),
        new(6422789, 1828, 452, 456),

        new(0x730204, 2844, 488, 496),
        new(0x730404, 4100, 488, 496),
        new(0x730604, 5356, 488, 496),
        new(0x730804, 6612, 488, 496),
        new(0x730A04, 7868, 488, 496),
        new(0x730C04, 9124, 488, 496),
        new(0x730E04, 10380, 488, 496),
        new(0x731004, 11636, 488, 496),

        new(1638401, 1024, 132),
        new(1638657, 1024, 132),
        new(1638913, 1024, 132),
        new(2818048, 1024, 132),

        new(2949640, 4096, 208, 216),
        new(4653060, 7424, 376, 384)
    ];

    /// <summary>
    /// Wrapped once, so GetLayouts returns the same object on every call, and callers cannot cast
    /// the result back to the array to change the lookup table.
    /// </summary>
    private static readonly IReadOnlyList<AmdPmtClockLayoutInfo> s_readOnlyLayouts = Array.AsReadOnly(s_layouts);

    public static IReadOnlyList<AmdPmtClockLayoutInfo> GetLayouts() => s_readOnlyLayouts;

    /// <summary>
    /// Compares each entry's Version with the requested one. Because versions are unique, the
    /// result does not depend on entry order, and an unknown version gives false.
    /// </summary>
    public static bool TryGet(uint version, out AmdPmtClockLayoutInfo layout) =>
        s_layouts.TryGetFirst(candidate => candidate.Version == version, out layout);
}
