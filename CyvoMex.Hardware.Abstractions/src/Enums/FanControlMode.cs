/*
 * Modes that IFanControl reports through CurrentMode and SupportedModes, and that
 * TrySetFanControlMode accepts.
 */
namespace CyvoMex.Hardware.Abstractions.Enums;

public enum FanControlMode
{
    Automatic,
    ManualDuty,
    Curve,
    Off
}
