/*
 * Tests DriverDevice against a StandInDevice backend that is loaded with CPUID leaves, MSRs, SMBus
 * controllers, SPD images and hardware-access values. Each test seeds the backend, wraps it in a
 * DriverDevice and calls the Try methods. Each success check compares the returned registers with
 * what was seeded. Each failure check looks at the DriverIoctlFailure that comes back and at
 * LastIoctlFailure. The last test runs only on Linux and opens the device with no native library
 * present.
 */
using CyvoMex.Driver.Devices;
using CyvoMex.Driver.Interop.Enums;
using CyvoMex.Driver.Interop.Structures;
using CyvoMex.Driver.Synchronization;
using CyvoMexDevice;

namespace CyvoMex.Tests.Driver;

public class DriverDeviceTests
{
    /// <summary>
    /// Logical processor target (0, 0), shared by every CPUID and MSR call in these tests.
    /// </summary>
    private static readonly CPULogicalProcessorTarget Target = new(0, 0);

    [Fact]
    public void CpuidAndMsrReadsReturnTheRegistersTheDeviceHolds()
    {
        var backend = new StandInDevice();
        // Leaf 0, subleaf 0, followed by the four register values that TryExecuteCPUID must hand
        // back in EAX, EBX, ECX, EDX order.
        backend.SetCPUID(0, 0, 0x16, 0x756E6547, 0x6C65746E, 0x49656E69);
        backend.SetMSR(0xCE, 0x0000_0800_0000_2200);
        backend.SetMSR(0x620, 0x0818);
        using var device = new DriverDevice(backend);

        Assert.True(device.TryExecuteCPUID(Target, 0, 0, out CPUCpuidPacket cpuid, out _));
        Assert.Equal((0x16u, 0x756E6547u, 0x6C65746Eu, 0x49656E69u), (cpuid.Eax, cpuid.Ebx, cpuid.Ecx, cpuid.Edx));
        Assert.True(device.TryReadMSR(Target, 0xCE, out ulong platformInfo, out _));
        Assert.Equal(0x0000_0800_0000_2200ul, platformInfo);

        var results = new CPUMsrReadResult[2];
        // The batched read returns values in request order, so 0x620 comes first and 0xCE second.
        Assert.True(device.TryReadMSRs(Target, new uint[] { 0x620, 0xCE }, results, out _));
        Assert.Equal(new ulong[] { 0x0818, 0x0000_0800_0000_2200 }, results.Select(result => result.Value));
    }

    [Fact]
    public void FailedRequestComesBackAsDriverIoctlFailureWithTheNativeError()
    {
        using var device = new DriverDevice(new StandInDevice());

        // MSR 0x1A2 was never seeded, so the backend rejects the request.
        Assert.False(device.TryReadMSR(Target, 0x1A2, out ulong value, out var failure));

        // On failure the out value is zeroed.
        Assert.Equal(0ul, value);
        Assert.NotNull(failure);
        // 87 and 22 are the invalid-parameter error numbers of Windows and POSIX respectively.
        Assert.Equal(OperatingSystem.IsWindows() ? 87 : 22, failure.Value.NativeErrorCode);
        Assert.False(failure.Value.IsInvalidResponse);
        // The failure is also kept as LastIoctlFailure, so callers that drop the out value can
        // still inspect it.
        Assert.Equal(failure, device.LastIoctlFailure);
        Assert.Contains("failed", failure.Value.ToString());
    }

    [Fact]
    public void SMBusControllerListAndByteAndBlockReads()
    {
        var backend = new StandInDevice();
        // The controller sits at driver index 3, and every transfer packet below addresses it by
        // that index.
        backend.AddSMBusController(3, SMBusType.I801_Any, 0x8086, 0x7A23, "Intel I801");
        // Byte i of the image holds i, so each read checks itself: command 2 should return 2, and
        // the block at 0x40 should return 0x40 through 0x5F.
        byte[] image = Enumerable.Range(0, 256).Select(index => (byte)index).ToArray();
        backend.AddSPDImage(3, 0x50, image);
        using var device = new DriverDevice(backend);

        Assert.True(device.TryGetSMBusIdentificationResults(out var controllers, out _));
        var controller = Assert.Single(controllers);
        Assert.Equal((3u, SMBusType.I801_Any, (ushort)0x7A23), (controller.DriverIndex, controller.Descriptor.Type, controller.Descriptor.DeviceID));

        // The caller may already hold the SMBus lock on this thread, as the memory reader does.
        using (DriverHardwareAccessMutexes.AcquireSMBusAccess())
        {
            // Command 2 with Length 1 reads one byte at offset 2. Length still reads 1 after the
            // call.
            var byteRead = new SMBusTransferPacket { Index = 3, Address = 0x50, Command = 2, Length = 1 };
            Assert.True(device.TryReadSMBus(ref byteRead, out _, out _));
            Assert.Equal((ushort)1, byteRead.Length);
            Assert.Equal(2, byteRead.Data[0]);
        }

        // A 32-byte block read, made outside the lock, returns image bytes 0x40 through 0x5F.
        var blockRead = new SMBusTransferPacket { Index = 3, Address = 0x50, Command = 0x40, Length = 32 };
        Assert.True(device.TryReadSMBus(ref blockRead, out _, out _));
        Assert.Equal(image.Skip(0x40).Take(32), blockRead.Data);

        // No image was added at 0x51, so the read fails. The lastError out value matches the
        // failure's native code.
        var missing = new SMBusTransferPacket { Index = 3, Address = 0x51, Command = 0, Length = 1 };
        Assert.False(device.TryReadSMBus(ref missing, out int lastError, out var failure));
        Assert.Equal(lastError, failure!.Value.NativeErrorCode);
    }

    [Fact]
    public void HardwareAccessReadsPciConfigurationAndPhysicalMemory()
    {
        var backend = new StandInDevice();
        backend.SetHardwareAccessValue(DriverHardwareAccessSpace.PciConfiguration, 0x00F8, 0, 4, 0x7A048086);
        backend.SetHardwareAccessValue(DriverHardwareAccessSpace.PhysicalMemory, 0xFE001560, 0, 4, 0x8000012C);
        using var device = new DriverDevice(backend);

        // The stored word is 0x7A048086. Reading 2 bytes at byte offset 2 returns its upper half,
        // 0x7A048086 >> 16 = 0x7A04.
        Assert.True(device.TryReadHardwareAccessValue(DriverHardwareAccessSpace.PciConfiguration, 0x00F8, 2, 2, out ulong deviceID, out _));
        Assert.Equal(0x7A04ul, deviceID);
        Assert.True(device.TryReadHardwareAccessValue(DriverHardwareAccessSpace.PhysicalMemory, 0xFE001560, 0, 4, out ulong raw, out _));
        Assert.Equal(0x8000012Cul, raw);
    }

    [Fact]
    public void TryOpenWithoutTheNativeLibraryGivesAnUnavailableDevice()
    {
        // On other platforms the test returns at once and passes without checking anything.
        if (!OperatingSystem.IsLinux())
            return;

        // TryOpen still succeeds with no failure even though the native library is missing. The
        // device comes back with an invalid handle, and every request on it fails with native code
        // 5.
        Assert.True(DriverDevice.TryOpen(out DriverDevice? device, out var failure));
        using (device)
        {
            Assert.Null(failure);
            Assert.True(device!.IsHandleInvalid);
            Assert.False(device.TryReadMSR(Target, 0xCE, out _, out failure));
            Assert.Equal(5, failure!.Value.NativeErrorCode);
        }
    }
}
