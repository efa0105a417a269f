/*
 * Cleans sensor readings: values that SensorValue.IsValid rejects become null, and percentages
 * must be non-negative and are capped at 100, so 130 becomes 100 and -1 becomes null.
 */
using System;
using CyvoMex.Hardware.Abstractions.Models;

namespace CyvoMex.Hardware.Abstractions;

public static class SensorValueUtilities
{
    public static Double? NormalizeFinite(Double? value)
    {
        return SensorValue.IsValid(value) ? value : null;
    }

    public static Double? NormalizePercentage(Double? value)
    {
        value = NormalizeFinite(value);
        if (!value.HasValue || value.Value < 0)
        {
            return null;
        }

        return Math.Min(100.0, value.Value);
    }
}
