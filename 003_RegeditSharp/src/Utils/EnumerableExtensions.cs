using System.Buffers;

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

    /// <summary>
    /// The bytes of first followed by those of second.
    /// </summary>
    public static byte[] Merge(this byte[] first, byte[]? second)
    {
        return second is null ? first : [.. first, .. second];
    }

    /// <summary>
    /// Replaces the rented buffer by one of at least newSize, keeping its content, and gives the
    /// old one back to the pool.
    /// </summary>
    public static void ResizeBufferFromPool<T>(this ArrayPool<T> pool, ref T[] buffer, int newSize)
    {
        T[] larger = pool.Rent(newSize);
        Array.Copy(buffer, larger, Math.Min(buffer.Length, larger.Length));
        pool.Return(buffer);
        buffer = larger;
    }

    /// <summary>
    /// The position of the first item the predicate accepts, or -1.
    /// </summary>
    public static int IndexOf<T>(this IEnumerable<T> source, Func<T, bool> predicate)
    {
        int index = 0;
        foreach (var item in source)
        {
            if (predicate(item)) return index;
            index++;
        }
        return -1;
    }
}
