/*
 * Builds sensor IDs from a category prefix followed by a caller-supplied identifier, with one
 * factory per sensor category. The identifier is appended as given, with no separator added and no
 * cleaning. The numeric overloads format fan channels and temperature sensor numbers with the
 * invariant culture, so the IDs do not vary with the current culture.
 */
using System;
using System.Globalization;

namespace CyvoMex.Hardware.Abstractions;

public static class HardwareSensorID
{
    /// <summary>
    /// Every prefix already ends with the separator, which is why Create concatenates directly:
    /// Alarm("X") gives "Alarm/X". Changing a prefix string changes every ID produced for that
    /// category.
    /// </summary>
    public const string AlarmPrefix = "Alarm/";
    public const string ClockPrefix = "Clock/";
    public const string CurrentPrefix = "Current/";
    public const string DataPrefix = "Data/";
    public const string DutyPrefix = "Duty/";
    public const string EnergyPrefix = "Energy/";
    public const string FanPrefix = "Fan/";
    public const string FaultPrefix = "Fault/";
    public const string FlowPrefix = "Flow/";
    public const string LevelPrefix = "Level/";
    public const string LoadPrefix = "Load/";
    public const string ModePrefix = "Mode/";
    public const string NoisePrefix = "Noise/";
    public const string OtherPrefix = "Other/";
    public const string PhysicalPrefix = "Physical/";
    public const string PMTPrefix = "PMT/";
    public const string PowerPrefix = "Power/";
    public const string PressurePrefix = "Pressure/";
    public const string ResidencyPrefix = "Residency/";
    public const string SensorPrefix = "Sensor/";
    public const string StatusPrefix = "Status/";
    public const string TemperaturePrefix = "Temperature/";
    public const string ThroughputPrefix = "Throughput/";
    public const string TimePrefix = "Time/";
    public const string VoltagePrefix = "Voltage/";
    public const string VolumePrefix = "Volume/";
    public const string VirtualPrefix = "Virtual/";

    /// <summary>
    /// Joins segments with "/" for multi-part identifiers, so Temperature(CombineSegments("CPU",
    /// "Core1")) gives "Temperature/CPU/Core1".
    /// </summary>
    public static String CombineSegments(params String[] segments)
    {
        return HardwareIDUtilities.CombineSegments(segments);
    }

    /// <summary>
    /// Each category factory only prepends its prefix. Passing text through
    /// HardwareIDUtilities.SanitizeSegment first keeps a stray "/" in the text from adding extra
    /// path levels.
    /// </summary>
    public static String Alarm(string identifier)
    {
        return Create(AlarmPrefix, identifier);
    }

    public static String Clock(string identifier)
    {
        return Create(ClockPrefix, identifier);
    }

    public static String Current(string identifier)
    {
        return Create(CurrentPrefix, identifier);
    }

    public static String Data(string identifier)
    {
        return Create(DataPrefix, identifier);
    }

    public static String Duty(string identifier)
    {
        return Create(DutyPrefix, identifier);
    }

    public static String Energy(string identifier)
    {
        return Create(EnergyPrefix, identifier);
    }

    /// <summary>
    /// Takes an arbitrary identifier, while FanChannel below builds the identifier from a channel
    /// number.
    /// </summary>
    public static String Fan(string identifier)
    {
        return Create(FanPrefix, identifier);
    }

    public static String Fault(string identifier)
    {
        return Create(FaultPrefix, identifier);
    }

    public static String Flow(string identifier)
    {
        return Create(FlowPrefix, identifier);
    }

    public static String Level(string identifier)
    {
        return Create(LevelPrefix, identifier);
    }

    public static String Load(string identifier)
    {
        return Create(LoadPrefix, identifier);
    }

    public static String Mode(string identifier)
    {
        return Create(ModePrefix, identifier);
    }

    public static String Noise(string identifier)
    {
        return Create(NoisePrefix, identifier);
    }

    public static String Other(string identifier)
    {
        return Create(OtherPrefix, identifier);
    }

    public static String Physical(string identifier)
    {
        return Create(PhysicalPrefix, identifier);
    }

    public static String PMT(string identifier)
    {
        return Create(PMTPrefix, identifier);
    }

    public static String Power(string identifier)
    {
        return Create(PowerPrefix, identifier);
    }

    public static String Pressure(string identifier)
    {
        return Create(PressurePrefix, identifier);
    }

    public static String Residency(string identifier)
    {
        return Create(ResidencyPrefix, identifier);
    }

    public static String Sensor(string identifier)
    {
        return Create(SensorPrefix, identifier);
    }

    public static String Status(string identifier)
    {
        return Create(StatusPrefix, identifier);
    }

    /// <summary>
    /// This is the string overload; the Int32 overload below formats the number and delegates here.
    /// </summary>
    public static String Temperature(string identifier)
    {
        return Create(TemperaturePrefix, identifier);
    }

    public static String Throughput(string identifier)
    {
        return Create(ThroughputPrefix, identifier);
    }

    public static String Time(string identifier)
    {
        return Create(TimePrefix, identifier);
    }

    public static String Voltage(string identifier)
    {
        return Create(VoltagePrefix, identifier);
    }

    public static String Volume(string identifier)
    {
        return Create(VolumePrefix, identifier);
    }

    public static String Virtual(string identifier)
    {
        return Create(VirtualPrefix, identifier);
    }

    /// <summary>
    /// FanChannel(3) gives "Fan/Fan3", which differs from "Control/Fan3", the control ID that
    /// HardwareControlID.Fan builds for the same channel.
    /// </summary>
    public static String FanChannel(Int32 channel)
    {
        return Fan("Fan" + channel.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Overloads on the parameter type: Temperature(2) gives "Temperature/2", while a string
    /// argument is used as given.
    /// </summary>
    public static String Temperature(Int32 sensorNumber)
    {
        return Temperature(sensorNumber.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Shared by every category factory. A null identifier yields the bare prefix, such as "Fan/",
    /// rather than throwing.
    /// </summary>
    private static String Create(String prefix, String identifier)
    {
        return prefix + (identifier ?? String.Empty);
    }
}
