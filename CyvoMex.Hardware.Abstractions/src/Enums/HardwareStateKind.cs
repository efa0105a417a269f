/*
 * Kind of an IHardwareState node; List is its only value.
 */
namespace CyvoMex.Hardware.Abstractions.Enums;

public enum HardwareStateKind
{
    List
}
