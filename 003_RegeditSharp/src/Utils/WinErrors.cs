namespace RegeditSharp.Utils;

internal static class WinErrors
{
    public const int ERROR_ACCESS_DENIED = 5;
    /// <summary>
    /// Compared with Exception.HResult, so it is the HRESULT form (0x80070000 | 53) that an
    /// IOException for an unreachable computer carries.
    /// </summary>
    public const int ERROR_BAD_NETPATH = unchecked((int)0x80070035);
}
