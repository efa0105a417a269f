/*
 * Wraps the open, ioctl and close calls for the ChromeOS embedded controller; Open yields the
 * descriptor that Ioctl and Close take.
 */
using System;

namespace CyvoMex.Driver.Backends.Linux
{
    internal interface ILinuxChromeOsEcSystemCalls
    {
        int Open();

        int Ioctl(int descriptor, nuint request, byte[] packet);

        void Close(int descriptor);
    }
}
