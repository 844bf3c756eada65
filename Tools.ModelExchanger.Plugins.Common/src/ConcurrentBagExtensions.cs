/*
 * Adds a non-empty check and a bulk add to ConcurrentBag. AddRange adds the items one by one and
 * returns the same bag, so calls can be chained.
 */
namespace Tools.ModelExchanger.Plugins.Common;

using System.Collections.Concurrent;

public static class ConcurrentBagExtensions
{
    public static bool IsNotEmpty<T>(this ConcurrentBag<T> e) where T : class
    {
        return !IEnumerableExtentions.IsEmpty<T>(e);
    }

    public static ConcurrentBag<T> AddRange<T>(this ConcurrentBag<T> source, IEnumerable<T> toAdd)
    {
        using var enumerator = toAdd.GetEnumerator();
        while (enumerator.MoveNext()) source.Add(enumerator.Current);

        return source;
    }
}
