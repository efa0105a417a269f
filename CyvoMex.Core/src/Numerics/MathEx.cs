namespace CyvoMex.Core.Numerics;

public static class MathEx
{
    /// <summary>
    /// The value limited to the range minimum to maximum.
    /// </summary>
    public static T Clamp<T>(T value, T minimum, T maximum)
        where T : IComparable<T>
    {
        if (value.CompareTo(minimum) < 0)
            return minimum;

        return value.CompareTo(maximum) > 0 ? maximum : value;
    }
}
