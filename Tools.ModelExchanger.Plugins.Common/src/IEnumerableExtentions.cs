/*
 * Small sequence helpers. FirstOrNullable and FirstOrNull return the first element, or null for an
 * empty sequence, and IsEmpty/IsNotEmpty check whether any element exists.
 */
namespace Tools.ModelExchanger.Plugins.Common;

public static class IEnumerableExtentions
{
    public static IEnumerable<T> AddRange<T>(this IEnumerable<T> source, IEnumerable<T> toAdd)
    {
        // Concat is deferred, so the source is not changed and toAdd is read only when the result
        // is enumerated.
        return source.Concat(toAdd);
    }

    public static T? FirstOrNullable<T>(this IEnumerable<T> e) where T : struct
    {
        using var enumerator = e.GetEnumerator();

        if (enumerator.MoveNext()) return enumerator.Current;

        return null;
    }

    public static T? FirstOrNull<T>(this IEnumerable<T> e) where T : class
    {
        using var enumerator = e.GetEnumerator();

        if (enumerator.MoveNext()) return enumerator.Current;

        return null;
    }

    public static bool IsEmpty<T>(this IEnumerable<T> e) where T : class
    {
        return !e.Any();
    }

    public static bool IsNotEmpty<T>(this IEnumerable<T> e) where T : class
    {
        return e.Any();
    }
}
