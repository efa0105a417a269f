using System.Diagnostics.CodeAnalysis;

namespace CyvoMex.Core.Extensions;

public static class EnumerableExtensions
{
    /// <summary>
    /// Finds the first item that matches; false and default when none does.
    /// </summary>
    public static bool TryGetFirst<T>(this IEnumerable<T> source, Func<T, bool> predicate, [MaybeNullWhen(false)] out T value)
    {
        foreach (T item in source)
        {
            if (predicate(item))
            {
                value = item;
                return true;
            }
        }

        value = default;
        return false;
    }
}
