/*
 * Builds fan and pump control IDs by appending the channel number, formatted with the invariant
 * culture, to the "Control/" prefix, so Fan(2) yields "Control/Fan2".
 */
using System;
using System.Globalization;

namespace CyvoMex.Hardware.Abstractions;

public static class HardwareControlID
{
    public const string ControlPrefix = "Control/";

    public static string Create(string identifier)
    {
        return ControlPrefix + (identifier ?? String.Empty);
    }

    public static string Fan(Int32 channel)
    {
        return Create("Fan" + channel.ToString(CultureInfo.InvariantCulture));
    }

    public static string Pump(Int32 channel)
    {
        return Create("Pump" + channel.ToString(CultureInfo.InvariantCulture));
    }
}
