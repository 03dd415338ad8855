using RegeditSharp.Models;

namespace RegeditSharp.Utils;

/// <summary>
/// Orders registry names as the registry keeps them, without regard to case; reverse gives the
/// opposite order.
/// </summary>
internal class MyStringRegistryComparer : IComparer<string>
{
    private readonly int _Sign;

    public MyStringRegistryComparer(bool reverse)
    {
        _Sign = reverse ? -1 : 1;
    }

    public int Compare(string? x, string? y) => _Sign * CompareNames(x, y);

    internal static int CompareNames(string? x, string? y) => StringComparer.OrdinalIgnoreCase.Compare(x, y);
}

internal class MyValueNameKindLengthComparer : IComparer<RegistryKeyEx.ValueNameKindLength>
{
    private readonly int _Sign;

    public MyValueNameKindLengthComparer(bool reverse)
    {
        _Sign = reverse ? -1 : 1;
    }

    public int Compare(RegistryKeyEx.ValueNameKindLength? x, RegistryKeyEx.ValueNameKindLength? y) => _Sign * MyStringRegistryComparer.CompareNames(x?.Name, y?.Name);
}

internal class MyKeyNameDateComparer : IComparer<RegistryKeyEx.KeyNameDate>
{
    private readonly int _Sign;

    public MyKeyNameDateComparer(bool reverse)
    {
        _Sign = reverse ? -1 : 1;
    }

    public int Compare(RegistryKeyEx.KeyNameDate? x, RegistryKeyEx.KeyNameDate? y) => _Sign * MyStringRegistryComparer.CompareNames(x?.KeyName, y?.KeyName);
}
