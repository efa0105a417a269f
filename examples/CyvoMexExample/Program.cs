/*
 * The library's example. Each SPD image file named on the command line becomes one machine: the
 * stand-in device from stubs/CyvoMexDevice (the HAWK driver cannot run here) with that module in
 * slot 0 of an Intel SMBus controller, since a memory bus carries one DDR generation. The example
 * opens new DriverDevice(backend) and prints what MemoryHardwareProvider finds. It then prints this
 * machine's /proc/meminfo through SystemMemoryHardwareProvider, and what the memory controller and
 * chipset providers and a Super I/O register read through DeviceHost return from a stand-in loaded
 * with an Intel processor, its PCH temperature register and a mainboard chip.
 */
using CyvoMex.Driver.Devices;
using CyvoMex.Driver.Interop.Enums;
using CyvoMex.Driver.Interop.Structures;
using CyvoMex.Hardware.Abstractions.Interfaces;
using CyvoMex.Hardware.Chipset.Provider;
using CyvoMex.Hardware.Memory.Decoding;
using CyvoMex.Hardware.Memory.Provider;
using CyvoMexDevice;
using LibreHardwareMonitor.KernelDriver.Hawk;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: CyvoMexExample <spd-image> [<spd-image> ...]");
    return 1;
}

foreach (string path in args)
{
    var memoryMachine = new StandInDevice();
    memoryMachine.AddSMBusController(0, SMBusType.I801_Any, 0x8086, 0x7A23, "Intel I801 SMBus");
    memoryMachine.LoadSPDImage(0, 0x50, path);
    if (new FileInfo(path).Length == DDR5SPDDecoder.SPDLength)
    {
        // The DDR5 SPD hub's thermal sensor: present (capability bit 1), reading 0x0244 = 36.25 °C.
        memoryMachine.SetSPDHubRegister(0, 0x50, 0x05, 0x02);
        memoryMachine.SetSPDHubRegister(0, 0x50, 0x31, 0x44);
        memoryMachine.SetSPDHubRegister(0, 0x50, 0x32, 0x02);
    }

    using var memoryDevice = new DriverDevice(memoryMachine);
    Console.WriteLine($"=== {Path.GetFileName(path)}: MemoryHardwareProvider");
    var modules = new MemoryHardwareProvider(memoryDevice).DiscoverMemoryHardware();
    if (modules.Count == 0)
    {
        Console.WriteLine("no module found");
    }

    foreach (var module in modules)
    {
        module.Refresh();
        Print(module);
        Console.WriteLine(module.GetReport());
    }
}

Console.WriteLine("=== SystemMemoryHardwareProvider");
foreach (var hardware in new SystemMemoryHardwareProvider().DiscoverSystemMemoryHardware())
{
    Print(hardware);
    Console.WriteLine(hardware.GetReport());
}

// Intel family 6 model 0xA5: 3600 MHz base clock over platform ratio 36, memory clock status
// 0x90 in MCHBAR 0x5918, uncore ratio 40; the PCH thermal register holds 0x22D; one mainboard chip.
var machine = new StandInDevice();
machine.SetCPUID(0, 0, 0x16, 0x756E6547, 0x6C65746E, 0x49656E69);
machine.SetCPUID(1, 0, 0x000A0655, 0, 0, 0);
machine.SetCPUID(0x16, 0, 3600, 0, 0, 0);
machine.SetMSR(0xCE, 0x2400);
machine.SetMSR(0x621, 0x2800);
machine.SetIntelMCHBARValue(0, 0, 0, 0x5918, 4, 0x90);
machine.SetHardwareAccessValue(DriverHardwareAccessSpace.PhysicalMemory, 0xFE001560, 0, 4, 0x22D);
machine.AddMainboardChip(new MainboardChipInfo { Vendor = MainboardChipVendor.NuvotonWinbond, ChipHandle = 1 });
machine.SetMainboardChipRegister(1, MainboardChipRegisterSpace.Runtime, 4, 0xA3, 0x5A);
using var host = new DeviceHost(new DriverDevice(machine));
if (!host.TryAcquire(out DeviceHost.Lease lease))
{
    return 1;
}

using (lease)
{
    Console.WriteLine("=== MemoryControllerHardwareProvider");
    foreach (var controller in new MemoryControllerHardwareProvider(lease.Driver).DiscoverMemoryControllerHardware())
    {
        Print(controller);
        Console.WriteLine(controller.GetReport());
    }

    // On Linux the chipset provider looks for a supported Intel PCH in this machine's sysfs.
    Console.WriteLine("=== ChipsetHardwareProvider");
    var chipsets = new ChipsetHardwareProvider(lease.Driver).DiscoverHardware();
    if (chipsets.Count == 0)
    {
        Console.WriteLine("no supported Intel PCH found");
    }

    foreach (var chipset in chipsets)
    {
        Print(chipset);
    }
}

using (var register = new SuperIoRegister(host, 1, new SuperIoRuntimeRegistration(SuperIoRuntimeKind.BankedIndexedIo)))
{
    Console.WriteLine("=== SuperIoRegister through DeviceHost");
    Console.WriteLine(register.TryReadRegister(0x04A3, out byte value) ? $"bank 4 register 0xA3 = 0x{value:X2}" : "read failed");
}

return 0;

static void Print(IHardware hardware)
{
    Console.WriteLine($"{hardware.Name} [{hardware.HardwareType}, {hardware.ID}]");
    foreach (var information in hardware.Information)
    {
        Console.WriteLine($"  {information.Category} / {information.Name}: {information.Value}");
    }

    if (hardware.Sensors.Count == 0)
    {
        Console.WriteLine("  no sensors");
    }

    foreach (var sensor in hardware.Sensors)
    {
        Console.WriteLine($"  {sensor.SensorType} {sensor.Name}: {(sensor.Value is double value ? $"{value:0.###} {sensor.Unit}" : "n/a")}");
    }
}
