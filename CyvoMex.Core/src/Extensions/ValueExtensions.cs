namespace CyvoMex.Core.Extensions;

public static class ValueExtensions
{
    /// <summary>
    /// True when the value equals one of the candidates. Limited to value types so that it never
    /// hides Enumerable.Any on a collection.
    /// </summary>
    public static bool Any<T>(this T value, params T[] candidates)
        where T : struct
        => Array.IndexOf(candidates, value) >= 0;
}
