/*
 * Win32 error codes that registry calls give back; zero means success.
 */
namespace RegeditSharp.Winapi;

internal static class W32ErrorCode
{
    public const int ERROR_SUCCESS = 0;
    public const int ERROR_INVALID_HANDLE = 6;
}
