/*
 * Turns driver readings into IntelPchHardware items that call back into this provider through
 * IIntelPchTemperatureSource on each refresh. On Windows, one driver IOCTL both finds the device
 * and supplies its reading. On Linux, supported device IDs come from a scan of the sysfs PCI
 * entries, and the temperature comes from a 4-byte MMIO read. Both paths pass through
 * DecodeTemperature. Each discovery pass reuses items whose ID is already tracked and hands the
 * resulting list to the change tracker, so devices that stay present keep the same object.
 */
using CyvoMex.Driver.Devices;
using CyvoMex.Driver.Interop.Enums;
using CyvoMex.Driver.Interop.Structures;
using CyvoMex.Driver.Models;
using CyvoMex.Hardware.Abstractions.Interfaces;
using CyvoMex.Hardware.Chipset.Hardware;
using CyvoMex.Hardware.Chipset.Sensors;
using CyvoMex.Hardware.Abstractions.Logging;
using CyvoMex.Hardware.Abstractions.Monitoring;
using OperatingSystem = CyvoMex.Core.Platform.OperatingSystem;

namespace CyvoMex.Hardware.Chipset.Provider;

public sealed class ChipsetHardwareProvider : IHardwareProvider, IPeriodicHardwareRediscoveryProvider, IIntelPchTemperatureSource
{
    /// <summary>
    /// Root of the Linux scan; each subdirectory is expected to hold 'vendor' and 'device' files
    /// containing hex text.
    /// </summary>
    private const string LinuxPciRoot = "/sys/bus/pci/devices";
    private const string IntelVendorID = "8086";
    /// <summary>
    /// The packet's route selects the decoding rule in DecodeTemperature; any other route decodes
    /// to null.
    /// </summary>
    private const byte ThermalBARRoute = 1;
    private const byte FixedPWRMRoute = 2;
    /// <summary>
    /// Nine-bit mask (511) used by both routes. For the FixedPWRM route, bit 9 is the valid flag
    /// and bit 8 is the sign bit, and sign extension subtracts 512.
    /// </summary>
    private const uint RawTemperatureMask = 0b1_1111_1111;
    private const uint FixedPWRMValidBit = 1U << 9;
    private const int FixedPWRMSignBit = 1 << 8;
    private const int FixedPWRMSignedRange = 1 << 9;
    private const ulong FixedPWRMTemperatureAddress = 0xFE001560;
    /// <summary>
    /// Only Linux discovery checks this set; on Windows, the IOCTL itself reports the device ID.
    /// </summary>
    private static readonly HashSet<ushort> FixedPWRMDeviceIDs = new()
    {
        0x4381, 0x4385, 0x4386, 0x4387, 0x4388, 0x4389, 0x438B, 0x438F,
        0x7A83, 0x7A84, 0x7A85, 0x7A86, 0x7A87, 0x7A88, 0x7A04, 0x7A05,
        0x7A06, 0x7A0C, 0xAE0C, 0xAE0D, 0x7F0C, 0x7F0D, 0x7F12, 0x5182,
        0x519D, 0x7E02, 0xA807, 0x7702, 0x5481, 0xE302, 0xE402,
    };
    /// <summary>
    /// May be null, in which case discovery logs and finds nothing and every reading returns null.
    /// </summary>
    private readonly DriverDevice? _driver;
    public ChipsetHardwareProvider() : this((DriverDevice?)null)
    {
    }

    public ChipsetHardwareProvider(ChipsetHardwareProviderOptions options) : this(null, options)
    {
    }

    public ChipsetHardwareProvider(DriverDevice driver)
        : this(driver, null)
    {
    }

    /// <summary>
    /// Backs Hardware and is replaced in full by each DiscoverHardware pass.
    /// </summary>
    private readonly HardwareChangeTracker<IntelPchHardware> _hardwareChangeTracker = new();

    public ChipsetHardwareProvider(DriverDevice? driver, ChipsetHardwareProviderOptions? options)
    {
        _driver = driver;
        // Only this constructor path sets the log file; the other constructors pass null options
        // and skip the call.
        if (options is not null)
        {
            HardwareAssemblyLog<ChipsetHardwareProvider>.ConfigureFilePath(options.LogFilePath);
        }
    }

    public IReadOnlyList<IntelPchHardware> Hardware => _hardwareChangeTracker.Hardware;

    public IReadOnlyList<IHardware> DiscoverHardware()
    {
        // Keyed by ID with ordinal comparison, so a device found again reuses its existing
        // instance and last sensor value instead of being rebuilt.
        var existing = Hardware.ToDictionary(item => item.ID, StringComparer.Ordinal);
        var discovered = new List<IntelPchHardware>();

        if (OperatingSystem.IsWindows())
        {
            // The IOCTL fills this packet; the failure detail is not inspected here.
            CPUIntelPchTemperaturePacket packet;
            DriverIoctlFailure? failure;
            if (_driver is null)
            {
                HardwareAssemblyLog<ChipsetHardwareProvider>.Debug("Intel PCH discovery skipped because the driver access is unavailable.");
            }
            else if (!_driver.TryReadIntelPchTemperature(out packet, out failure))
            {
                HardwareAssemblyLog<ChipsetHardwareProvider>.Debug("Intel PCH temperature IOCTL returned no readable PCI device.");
            }
            else
            {
                // A successful IOCTL only yields hardware if its packet decodes to an in-range
                // temperature.
                var decodedTemperature = DecodeTemperature(packet);
                if (decodedTemperature is null)
                {
                    HardwareAssemblyLog<ChipsetHardwareProvider>.Debug(
                        $"Intel PCH temperature packet was rejected: device=0x{packet.DeviceID:X4}, route={packet.Route}, raw=0x{packet.Raw:X8}.");
                }
                else
                {
                    // The device ID becomes four upper-case hex digits; for example, device 0x7A84
                    // gives ID 'intel-pch:7A84' and model '8086:7A84'.
                    var id = "intel-pch:" + packet.DeviceID.ToString("X4", System.Globalization.CultureInfo.InvariantCulture);
                    if (!existing.TryGetValue(id, out var item))
                    {
                        // New items are refreshed at once so they carry a reading on return;
                        // reused items keep whatever their last refresh set.
                        item = new IntelPchHardware(id, IntelVendorID + ":" + packet.DeviceID.ToString("X4", System.Globalization.CultureInfo.InvariantCulture), this);
                        item.Refresh();
                    }
                    // The Windows path adds the item without checking its sensor count, since the
                    // packet has already decoded.
                    discovered.Add(item);
                }
            }
        }
        else if (OperatingSystem.IsLinux() && _driver is not null)
        {
            discovered.AddRange(DiscoverLinuxHardware(LinuxPciRoot, this, existing));
        }
        else if (OperatingSystem.IsLinux())
        {
            HardwareAssemblyLog<ChipsetHardwareProvider>.Debug("Linux Intel PCH discovery skipped as the driver access is unavailable.");
        }

        // Every branch reaches this point, so a pass that finds nothing still updates the tracker,
        // with an empty list.
        _hardwareChangeTracker.Update(discovered);
        return discovered.Cast<IHardware>().ToArray();
    }

    public IReadOnlyList<IHardware> RediscoverHardware()
    {
        // Runs a full discovery pass; the existing-ID lookup keeps the same instances for devices
        // that are still present.
        return DiscoverHardware();
    }

    internal static IReadOnlyList<IntelPchHardware> DiscoverLinuxHardware(
        string root,
        IIntelPchTemperatureSource temperatureSource,
        IReadOnlyDictionary<string, IntelPchHardware> existing)
    {
        // Static and parameterised by root, source and existing items, so it can run against any
        // directory tree and any temperature source.
        var deviceIDs = DiscoverLinuxPchDeviceIDs(root);
        var discovered = new List<IntelPchHardware>();
        HardwareAssemblyLog<ChipsetHardwareProvider>.Debug(
            $"Linux Intel PCH discovery found {deviceIDs.Count} supported PCI device ID(s).");
        foreach (var device in deviceIDs)
        {
            var id = "intel-pch:" + device.ToString("X4", System.Globalization.CultureInfo.InvariantCulture);
            if (!existing.TryGetValue(id, out var item))
            {
                item = new IntelPchHardware(id, IntelVendorID + ":" + device.ToString("X4", System.Globalization.CultureInfo.InvariantCulture), temperatureSource);
                item.Refresh();
            }

            // A device is kept only if Sensors is non-empty after Refresh. The Linux reading
            // ignores the device ID, so when that one MMIO read fails, every device is skipped.
            if (item.Sensors.Count > 0)
            {
                discovered.Add(item);
            }
            else
            {
                HardwareAssemblyLog<ChipsetHardwareProvider>.Debug(
                    $"Intel PCH PCI device 0x{device:X4} was skipped because its temperature reading is unavailable.");
            }
        }

        return discovered;
    }

    internal static double? DecodeTemperature(CPUIntelPchTemperaturePacket packet)
    {
        if (packet.Route == ThermalBARRoute)
        {
            // Half-degree steps offset by 50: raw 180 gives 40.0, raw 0 gives -50.0, and the mask
            // maximum 511 gives 205.5, which the range check rejects.
            var celsius = ((packet.Raw & RawTemperatureMask) * 0.5) - 50.0;
            return celsius is >= -50.0 and <= 150.0 ? celsius : null;
        }

        // A reading without the valid bit (0x200) falls through to null.
        if (packet.Route == FixedPWRMRoute && (packet.Raw & FixedPWRMValidBit) != 0)
        {
            var raw = (int)(packet.Raw & RawTemperatureMask);
            // Nine-bit two's complement: raw 0x22D masks to 45 and decodes as 45, while raw 0x3F6
            // masks to 502, has bit 8 set, and becomes 502 - 512 = -10.
            var signed = (raw & FixedPWRMSignBit) != 0 ? raw - FixedPWRMSignedRange : raw;
            return signed is >= -50 and <= 150 ? signed : null;
        }

        return null;
    }

    internal static IReadOnlyList<ushort> DiscoverLinuxPchDeviceIDs(string root)
    {
        // A set, so a device ID that appears under several PCI entries is reported once.
        var discovered = new HashSet<ushort>();
        try
        {
            // A missing root yields an empty list rather than an exception.
            if (!Directory.Exists(root))
            {
                HardwareAssemblyLog<ChipsetHardwareProvider>.Debug($"Linux PCI device directory '{root}' is unavailable for Intel PCH discovery.");
                return Array.Empty<ushort>();
            }
            foreach (var deviceDirectory in Directory.EnumerateDirectories(root))
            {
                var vendorPath = Path.Combine(deviceDirectory, "vendor");
                var devicePath = Path.Combine(deviceDirectory, "device");
                // Entries that lack either file are skipped.
                if (!File.Exists(vendorPath) || !File.Exists(devicePath))
                {
                    continue;
                }

                var vendor = File.ReadAllText(vendorPath).Trim();
                var device = File.ReadAllText(devicePath).Trim();
                // The vendor must be 0x8086 in any case, and the device text must be '0x' followed
                // by hex that fits a ushort and is in the supported set. Malformed text is skipped
                // without throwing.
                if (!string.Equals(vendor, "0x8086", StringComparison.OrdinalIgnoreCase)
                    || !device.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                    || !ushort.TryParse(device[2..], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var identifier)
                    || !FixedPWRMDeviceIDs.Contains(identifier))
                {
                    continue;
                }

                discovered.Add(identifier);
            }
        }
        catch (IOException exception)
        {
            // Enumeration failure is limited to the provider's diagnostics channel.
            HardwareAssemblyLog<ChipsetHardwareProvider>.Log(Core.Logging.LogLevel.Warn, "Linux Intel PCH PCI enumeration failed.", exception);
        }
        catch (UnauthorizedAccessException exception)
        {
            // Access restrictions do not terminate the enclosing monitoring operation.
            HardwareAssemblyLog<ChipsetHardwareProvider>.Log(Core.Logging.LogLevel.Warn, "Linux Intel PCH PCI enumeration was denied.", exception);
        }

        // After an IO or access failure, the IDs gathered before it are still returned, sorted
        // ascending so that discovery order is stable.
        return discovered.OrderBy(value => value).ToArray();
    }

    internal double? ReadLinuxTemperature()
    {
        try
        {
            // Reads four bytes at the fixed MMIO address; a missing driver or a failed read gives
            // null.
            if (_driver is null || !_driver.TryReadHardwareAccessValue(DriverHardwareAccessSpace.PhysicalMemory, FixedPWRMTemperatureAddress, 0, 4, out var raw, out _))
            {
                return null;
            }

            // Decoded under the FixedPWRM rule, so bit 9 must be set for a result.
            return DecodeTemperature(new CPUIntelPchTemperaturePacket { Route = FixedPWRMRoute, Raw = (uint)raw });
        }
        catch (ObjectDisposedException)
        {
            // A disposed driver reads as no temperature instead of letting the exception escape.
            return null;
        }
    }

    double? IIntelPchTemperatureSource.ReadTemperature()
    {
        // Decided on every call, so items from either discovery path read through the routine for
        // the current OS.
        return OperatingSystem.IsWindows() ? ReadWindowsTemperature() : ReadLinuxTemperature();
    }

    private double? ReadWindowsTemperature()
    {
        CPUIntelPchTemperaturePacket packet;
        DriverIoctlFailure? failure;
        // Each Windows refresh issues the same IOCTL used for discovery and decodes the new
        // packet.
        if (_driver is null || !_driver.TryReadIntelPchTemperature(out packet, out failure))
        {
            return null;
        }

        return DecodeTemperature(packet);
    }

}
