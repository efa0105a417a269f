/*
 * Tests the DDR3, DDR4 and DDR5 SPD decoders on image files copied next to the test assembly. Each
 * check covers identity, capacity, timings and base CRC. Some tests flip single bytes to show
 * which bytes the CRC covers. DDR5 also gets the base-section plausibility check. The last test
 * makes sure dumps shorter than the decoder needs throw ArgumentException.
 */
using CyvoMex.Hardware.Memory.Decoding;
using CyvoMex.Hardware.Memory.Enums;

namespace CyvoMex.Tests.Memory;

public class SPDDecoderTests
{
    /// <summary>
    /// Reads a fresh byte array on each call, so a test can change it without affecting other
    /// tests.
    /// </summary>
    internal static byte[] Image(string name) => File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "spd", name));

    [Fact]
    public void DDR3DecodesIdentityCapacityTimingsAndCRC()
    {
        var data = DDR3SPDDecoder.Decode(Image("ddr3.bin"));

        Assert.Equal(MemoryType.DDR3, data.MemoryType);
        Assert.Equal("Samsung", data.ModuleManufacturer);
        Assert.Equal("CYVO-DDR3-4G-1600", data.ModulePartNumber);
        Assert.Equal(4d, data.CapacityGB);
        Assert.Equal(1.25m, data.SDRAMTimings!.MinimumCycleTimeNanoseconds);
        Assert.Equal(13.125m, data.SDRAMTimings.MinimumCASLatencyTimeNanoseconds);
        // The supported CAS latencies are listed in ascending order.
        Assert.Equal(new[] { 5, 6, 7, 8, 9, 10, 11 }, data.SDRAMTimings.CASLatenciesSupported);
        Assert.True(data.BaseCRCValid);
    }

    [Fact]
    public void DDR3CRCCoverageFollowsByteZero()
    {
        // Byte 0 bit 7 is set, so the CRC covers bytes 0-116: the serial number at 122 lies outside it.
        var image = Image("ddr3.bin");
        // Inverting the serial-number byte leaves the CRC valid, because that byte lies outside
        // the covered range.
        image[122] ^= 0xFF;
        Assert.True(DDR3SPDDecoder.Decode(image).BaseCRCValid);

        // Flipping one bit of byte 16, which is inside the range, is enough to make the CRC fail.
        image[16] ^= 0x01;
        Assert.False(DDR3SPDDecoder.Decode(image).BaseCRCValid);
    }

    [Fact]
    public void DDR4DecodesIdentityCapacityTimingsAndCRC()
    {
        var data = DDR4SPDDecoder.Decode(Image("ddr4.bin"));

        Assert.Equal(MemoryType.DDR4, data.MemoryType);
        Assert.Equal("Kingston", data.ModuleManufacturer);
        Assert.Equal("Micron Technology", data.DRAMManufacturer);
        Assert.Equal(8d, data.CapacityGB);
        Assert.Equal(0.625m, data.SDRAMTimings!.MinimumCycleTimeNanoseconds);
        Assert.Equal(1.6m, data.SDRAMTimings.MaximumCycleTimeNanoseconds);
        Assert.Equal(350m, data.SDRAMTimings.MinimumRefreshRecoveryDelayTime1Nanoseconds);
        // Range(10, 13) stands for CL 10 through 22.
        Assert.Equal(Enumerable.Range(10, 13), data.SDRAMTimings.CASLatenciesSupported);
        Assert.True(data.BaseCRCValid);
    }

    [Fact]
    public void DDR5DecodesIdentityCapacityTimingsAndCRC()
    {
        var image = Image("ddr5.bin");
        var data = DDR5SPDDecoder.Decode(image);

        Assert.Equal(MemoryType.DDR5, data.MemoryType);
        Assert.Equal(1024, data.SPDLength);
        Assert.Equal("SK Hynix", data.ModuleManufacturer);
        Assert.Equal("CYVO-DDR5-16G-4800", data.ModulePartNumber);
        Assert.Equal(16d, data.CapacityGB);
        Assert.Equal(0.416m, data.SDRAMTimings!.MinimumCycleTimeNanoseconds);
        Assert.Equal(16m, data.SDRAMTimings.MinimumCASLatencyTimeNanoseconds);
        Assert.Equal(new[] { 22, 26, 28, 30, 32, 36, 40 }, data.SDRAMTimings.CASLatenciesSupported);
        Assert.True(data.BaseCRCValid);
        Assert.True(DDR5SPDDecoder.IsBaseSectionPlausible(image));

        // Changing one bit at byte 100 breaks both the CRC and the plausibility check.
        image[100] ^= 1;
        Assert.False(DDR5SPDDecoder.Decode(image).BaseCRCValid);
        Assert.False(DDR5SPDDecoder.IsBaseSectionPlausible(image));
    }

    [Fact]
    public void ShortDumpsAreRefused()
    {
        // 256 bytes is shorter than a DDR4 SPD, so the decoder throws instead of reading past the
        // end.
        Assert.Throws<ArgumentException>(() => DDR4SPDDecoder.Decode(new byte[256]));
        var image = Image("ddr5.bin");
        image[0] = 0x40; // byte 0 announces 2048 bytes
        // The image is 1024 bytes but now claims 2048, so decoding throws.
        Assert.Throws<ArgumentException>(() => DDR5SPDDecoder.Decode(image));
    }
}
