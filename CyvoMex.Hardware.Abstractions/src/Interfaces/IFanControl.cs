using CyvoMex.Hardware.Abstractions.Enums;

namespace CyvoMex.Hardware.Abstractions.Interfaces;

/// <summary>
/// A fan control: its current mode and duty, and what it lets a controller set.
/// </summary>
public interface IFanControl : IControl
{
    FanControlMode CurrentMode { get; }
    double? ManualDutyPercent { get; }
    double? CurrentDutyPercent { get; }
    bool CanSetManualDuty { get; }
    bool CanSetAutomaticMode { get; }
    IReadOnlyCollection<FanControlMode> SupportedModes { get; }
}
