using CyvoMex.Hardware.Abstractions.Enums;

namespace CyvoMex.Hardware.Abstractions.Interfaces;

/// <summary>
/// Sets fan controls; each call returns whether the control took the setting.
/// </summary>
public interface IFanControlController
{
    bool TrySetManualFanDutyPercent(IFanControl control, int dutyPercent);
    bool TrySetAutomaticFanControl(IFanControl control);
    bool TrySetFanControlMode(IFanControl control, FanControlMode mode);
}
