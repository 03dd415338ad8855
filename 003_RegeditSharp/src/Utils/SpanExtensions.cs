namespace RegeditSharp.Utils;

/// <summary>
/// Splitting of character spans without allocating the parts.
/// </summary>
internal static class SpanExtensions
{
    public static SpanSplitEnumerator Split(this ReadOnlySpan<char> source, char separator) => new(source, [separator], StringSplitOptions.None);

    public static SpanSplitEnumerator Split(this ReadOnlySpan<char> source, params char[] separators) => new(source, separators, StringSplitOptions.None);

    public static SpanSplitEnumerator Split(this ReadOnlySpan<char> source, char separator, StringSplitOptions options) => new(source, [separator], options);
}

/// <summary>
/// One part of a split span.
/// </summary>
internal readonly ref struct SpanSplitEntry
{
    public SpanSplitEntry(ReadOnlySpan<char> entry)
    {
        Entry = entry;
    }

    public ReadOnlySpan<char> Entry { get; }

    public static implicit operator ReadOnlySpan<char>(SpanSplitEntry entry) => entry.Entry;
}

/// <summary>
/// Walks the parts of a span one MoveNext at a time; Remains is everything after the current part.
/// </summary>
internal ref struct SpanSplitEnumerator
{
    private readonly char[] _Separators;
    private readonly bool _RemoveEmptyEntries;
    private ReadOnlySpan<char> _Remains;
    private bool _IsEnd;

    public SpanSplitEnumerator(ReadOnlySpan<char> source, char[] separators, StringSplitOptions options)
    {
        _Separators = separators;
        _RemoveEmptyEntries = options.HasFlag(StringSplitOptions.RemoveEmptyEntries);
        _Remains = source;
        _IsEnd = false;
        Current = default;
    }

    public SpanSplitEntry Current { get; private set; }

    /// <summary>
    /// Without empty entries, the rest starts and ends with no separator.
    /// </summary>
    public SpanSplitEntry Remains => new(_RemoveEmptyEntries ? _Remains.Trim(_Separators) : _Remains);

    public bool MoveNext()
    {
        while (!_IsEnd)
        {
            ReadOnlySpan<char> entry;
            int index = _Remains.IndexOfAny(_Separators);
            if (index < 0)
            {
                entry = _Remains;
                _Remains = default;
                _IsEnd = true;
            }
            else
            {
                entry = _Remains.Slice(0, index);
                _Remains = _Remains.Slice(index + 1);
            }
            if (_RemoveEmptyEntries && entry.IsEmpty) continue;
            Current = new SpanSplitEntry(entry);
            return true;
        }
        return false;
    }
}
