/*
 * Minimal IHardware and ISensor implementations whose identity is the ID passed in. TestHardware
 * has no sensors, controls or children, and tests can set whether its last refresh succeeded.
 * TestSensor holds a fixed temperature value that may be null or NaN.
 */
using CyvoMex.Hardware.Abstractions.Enums;
using CyvoMex.Hardware.Abstractions.Interfaces;

namespace CyvoMex.Tests.Abstractions;

internal sealed class TestHardware(string id, bool lastRefreshSucceeded = true) : IHardware, IHardwareRefreshStatus
{
    public string ID { get; } = id;
    public string Name => ID;
    public string Manufacturer => string.Empty;
    public string Model => string.Empty;
    public string SerialNumber => string.Empty;
    public HardwareType HardwareType => HardwareType.Memory;
    public IReadOnlyList<IHardwareInformation> Information => [];
    public IReadOnlyList<ISensor> Sensors => [];
    public IReadOnlyList<IControl> Controls => [];
    public IReadOnlyList<IHardware> SubHardware => [];
    /// <summary>
    /// Tests set this at construction to make the change tracker treat the object as failed.
    /// </summary>
    public bool LastRefreshSucceeded { get; set; } = lastRefreshSucceeded;
    public void Refresh() { }
}

internal sealed class TestSensor(string id, double? value) : ISensor
{
    public string ID { get; } = id;
    public string Name => ID;
    public SensorType SensorType => SensorType.Temperature;
    /// <summary>
    /// The value is fixed at construction; tests pass null or NaN to model a missing or invalid
    /// reading.
    /// </summary>
    public double? Value { get; } = value;
    public string Unit => "°C";
}
