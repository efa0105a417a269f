/*
 * A reading is valid only when it is present and finite. Null, NaN and both infinities count as
 * missing.
 */
namespace CyvoMex.Hardware.Abstractions.Models;

public static class SensorValue
{
    public static bool IsValid(double? value)
    {
        return value.HasValue && !double.IsNaN(value.Value) && !double.IsInfinity(value.Value);
    }
}
