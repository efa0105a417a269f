/*
 * Represents one Intel PCH as chipset hardware with a single temperature sensor and no controls,
 * information or sub-hardware. Readings come from the IIntelPchTemperatureSource given at
 * construction. Each Refresh stores the value, records whether it was non-null, and passes the
 * sensor to the lifecycle collection that backs Sensors.
 */
using CyvoMex.Hardware.Abstractions;
using CyvoMex.Hardware.Abstractions.Enums;
using CyvoMex.Hardware.Abstractions.Interfaces;
using CyvoMex.Hardware.Abstractions.Models;
using CyvoMex.Hardware.Chipset.Sensors;
using CyvoMex.Hardware.Localization;

namespace CyvoMex.Hardware.Chipset.Hardware;

public sealed class IntelPchHardware : IHardware, IHardwareRefreshStatus
{
    private readonly IIntelPchTemperatureSource _temperatureSource;
    private readonly SensorLifecycleCollection _sensors = new();
    private readonly ChipsetSensor _temperature;

    internal IntelPchHardware(string id, string model, IIntelPchTemperatureSource temperatureSource)
    {
        ID = id ?? throw new ArgumentNullException(nameof(id));
        Model = model ?? string.Empty;
        _temperatureSource = temperatureSource ?? throw new ArgumentNullException(nameof(temperatureSource));
        // The sensor ID is built from the hardware ID, so it stays the same for a given device ID
        // across rediscovery passes.
        _temperature = new ChipsetSensor(HardwareIDUtilities.CombineSegments(ID, "Sensor", HardwareSensorID.Temperature("Pch")), SensorNameKey.Temperature, SensorType.Temperature, "°C");
    }

    public string ID { get; }
    public string Name => "Intel PCH";
    public HardwareType HardwareType => HardwareType.Chipset;
    public string Manufacturer => "Intel";
    public string Model { get; }
    public string SerialNumber => string.Empty;
    public IReadOnlyList<IHardwareInformation> Information => Array.Empty<IHardwareInformation>();
    public IReadOnlyList<ISensor> Sensors => _sensors.Sensors;
    public IReadOnlyList<IControl> Controls => Array.Empty<IControl>();
    public IReadOnlyList<IHardware> SubHardware => Array.Empty<IHardware>();
    public bool LastRefreshSucceeded { get; private set; }

    public void Refresh()
    {
        // Null means no reading, and LastRefreshSucceeded mirrors that. Linux discovery drops any
        // item whose Sensors list is empty after this call.
        _temperature.Value = _temperatureSource.ReadTemperature();
        LastRefreshSucceeded = _temperature.Value != null;
        _sensors.Synchronize(new ISensor[] { _temperature });
    }
}
