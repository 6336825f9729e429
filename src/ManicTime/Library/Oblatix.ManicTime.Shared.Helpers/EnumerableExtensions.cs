/*
 * Each enumerates the source once and calls the action per item in order. EqualsIgnoringCase
 * compares ordinally, and two nulls are equal.
 */
namespace Oblatix.ManicTime.Shared.Helpers;

public static class EnumerableExtensions
{
    public static void Each<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (var item in source)
            action(item);
    }
}

public static class StringExtensions
{
    public static bool EqualsIgnoringCase(this string? value, string? other) => string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
}
