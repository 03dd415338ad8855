namespace RegeditSharp.Utils;

/// <summary>
/// A list that several threads may add to, remove from and copy at once.
/// </summary>
internal class ListConcurrent<T>
{
    private readonly List<T> _List;

    public ListConcurrent(int capacity)
    {
        _List = new List<T>(capacity);
    }

    public int Count
    {
        get { lock (_List) return _List.Count; }
    }

    public void Add(T item)
    {
        lock (_List) _List.Add(item);
    }

    public bool Remove(T item)
    {
        lock (_List) return _List.Remove(item);
    }

    public T[] ToArray()
    {
        lock (_List) return _List.ToArray();
    }
}
