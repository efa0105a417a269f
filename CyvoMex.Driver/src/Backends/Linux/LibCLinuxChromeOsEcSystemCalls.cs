/*
 * Wraps libc calls on /dev/cros_ec: open with close-on-exec, ioctl on a byte packet the kernel
 * fills in place, and close; a negative descriptor means Open failed.
 */
using CyvoMex.Core.Interop.Linux.Native;
using System.Diagnostics.CodeAnalysis;

namespace CyvoMex.Driver.Backends.Linux;

[ExcludeFromCodeCoverage]
internal sealed class LibCLinuxChromeOsEcSystemCalls : ILinuxChromeOsEcSystemCalls
{
    private const string DevicePath = "/dev/cros_ec";

    public int Open() => LibC.open(DevicePath, LibC.O_CLOEXEC);

    public int Ioctl(
        int descriptor,
        nuint request,
        byte[] packet) => LibC.ioctl(descriptor, request, packet);

    public void Close(int descriptor) => LibC.close(descriptor);
}
