using System.Text;

namespace RegeditSharp.Utils;

/// <summary>
/// Splitting of character spans without allocating the parts.
/// </summary>
internal static class SpanExtensions
{
    public static SpanSplitEnumerator Split(this ReadOnlySpan<char> source, char separator) => new(source, [separator], StringSplitOptions.None);

    public static SpanSplitEnumerator Split(this ReadOnlySpan<char> source, params char[] separators) => new(source, separators, StringSplitOptions.None);

    public static SpanSplitEnumerator Split(this ReadOnlySpan<char> source, char separator, StringSplitOptions options) => new(source, [separator], options);

    /// <summary>
    /// Every occurrence of oldValue replaced by newValue.
    /// </summary>
    public static ReadOnlySpan<char> ReplaceString(this ReadOnlySpan<char> source, ReadOnlySpan<char> oldValue, ReadOnlySpan<char> newValue)
    {
        int index = source.IndexOf(oldValue);
        if (oldValue.IsEmpty || index < 0) return source;
        var result = new StringBuilder(source.Length);
        while (index >= 0)
        {
            result.Append(source.Slice(0, index).ToString()).Append(newValue.ToString());
            source = source.Slice(index + oldValue.Length);
            index = source.IndexOf(oldValue);
        }
        return result.Append(source.ToString()).ToString().AsSpan();
    }

    /// <summary>
    /// The text of a quoted .reg string: each backslash escape gives the character after it, so
    /// \\ becomes \ and \" becomes ".
    /// </summary>
    public static ReadOnlySpan<char> EscapeString(this ReadOnlySpan<char> source)
    {
        if (source.IndexOf('\\') < 0) return source;
        var result = new StringBuilder(source.Length);
        for (int i = 0; i < source.Length; i++)
        {
            if (source[i] == '\\' && i + 1 < source.Length) i++;
            result.Append(source[i]);
        }
        return result.ToString().AsSpan();
    }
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
