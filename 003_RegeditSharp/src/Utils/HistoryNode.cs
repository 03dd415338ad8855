namespace RegeditSharp.Utils;

/// <summary>
/// Back and forward history: the visited entries in order and the one shown now. Adding an entry
/// after going back drops the entries that were ahead of it.
/// </summary>
internal class HistoryNode<T> where T : class
{
    private int _Index = -1;

    public List<T> Nodes { get; } = new();

    public T? Current
    {
        get => _Index >= 0 ? Nodes[_Index] : null;
        set => _Index = value is null ? -1 : Nodes.IndexOf(value);
    }

    public bool HasPrevious => _Index > 0;

    public bool HasNext => _Index >= 0 && _Index < Nodes.Count - 1;

    /// <summary>
    /// Moves back one entry and gives it, or null at the start.
    /// </summary>
    public T? Previous => HasPrevious ? Nodes[--_Index] : null;

    /// <summary>
    /// Moves forward one entry and gives it, or null at the end.
    /// </summary>
    public T? Next => HasNext ? Nodes[++_Index] : null;

    public void Add(T item)
    {
        if (_Index < Nodes.Count - 1) Nodes.RemoveRange(_Index + 1, Nodes.Count - _Index - 1);
        Nodes.Add(item);
        _Index = Nodes.Count - 1;
    }
}
