namespace RegeditSharp.Utils;

internal static class EnumerableExtensions
{
    /// <summary>
    /// The items and, depth first, every item below them.
    /// </summary>
    public static IEnumerable<T> SelectRecursive<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> childSelector)
    {
        foreach (var item in source)
        {
            yield return item;
            foreach (var child in childSelector(item).SelectRecursive(childSelector))
            {
                yield return child;
            }
        }
    }
}
