using CyvoMex.Core.Converters.Enums;

namespace CyvoMex.Core.Converters;

public static class DataUnitConverter
{
    public static decimal ToByte(decimal value, DataUnit unit) => unit switch
    {
        DataUnit.KB => value * 1024m,
        DataUnit.MebiByte => value * 1024m * 1024m,
        _ => throw new ArgumentOutOfRangeException(nameof(unit))
    };

    public static decimal ToGibiByte(decimal value, DataUnit unit)
        => ToByte(value, unit) / (1024m * 1024m * 1024m);
}
