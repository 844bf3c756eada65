/// <summary>
/// Flatten walks a tree lazily in post-order, children before parent: root A with children B and C
/// yields B, C, A.
/// </summary>
public static class IEnumerableExtensions
{
    public static IEnumerable<T> Flatten<T>(this T source, Func<T, IEnumerable<T>> selector) =>
        selector(source)
            .SelectMany(c => c.Flatten(selector))
            .Concat(new[] { source });

    public static IEnumerable<T> Flatten<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> selector) =>
        source
            .SelectMany(x => x.Flatten(selector));
}
