namespace CyvoMex.Hardware.Abstractions.Interfaces;

/// <summary>
/// A settable part of a hardware, such as a fan control.
/// </summary>
public interface IControl
{
    string ID { get; }
}
