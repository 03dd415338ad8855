/*
 * Turns each registry call into calls on the runtime's key objects, and maps their results and
 * exceptions to Win32 error codes.
 */
using System.Text;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using RegeditSharp.Models;

namespace RegeditSharp.Stubs;

/// <summary>
/// Stand-in for advapi32's registry functions off Windows: the native stand-in library
/// (stubs/native/winstubs.c) hands each call here. The key is the one behind the handle that
/// RegistryKeyEx gave, and the work is done on the registry the runtime serves.
/// </summary>
internal static class Advapi32
{
    private const int ERROR_SUCCESS = 0;
    private const int ERROR_FILE_NOT_FOUND = 2;
    private const int ERROR_ACCESS_DENIED = 5;
    private const int ERROR_INVALID_HANDLE = 6;
    private const int ERROR_INVALID_PARAMETER = 87;
    private const int ERROR_KEY_DELETED = 1018;
    private const int KEY_SET_VALUE = 0x2;

    private static RegistryKeyEx? Resolve(IntPtr handle)
    {
        try
        {
            return RegistryKeyEx.FromHandle(new SafeRegistryHandle(handle, false));
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static int RegSetValueEx(IntPtr hKey, string? name, int type, byte[] data)
    {
        using var key = Resolve(hKey);
        if (key is null) return ERROR_INVALID_HANDLE;
        var kind = (RegistryValueKindEx)type;
        string text = Encoding.Unicode.GetString(data);
        object value;
        switch (kind)
        {
            case RegistryValueKindEx.String:
            case RegistryValueKindEx.ExpandString:
                // The string stops at its first null character, while Windows stores the given
                // bytes as they are, embedded nulls included.
                value = text.Split('\0')[0];
                break;
            case RegistryValueKindEx.MultiString:
                value = text.TrimEnd('\0').Length == 0 ? Array.Empty<string>() : text.TrimEnd('\0').Split('\0');
                break;
            case RegistryValueKindEx.Binary:
                value = data;
                break;
            case RegistryValueKindEx.DWord when data.Length == 4:
                value = BitConverter.ToInt32(data, 0);
                break;
            case RegistryValueKindEx.QWord when data.Length == 8:
                value = BitConverter.ToInt64(data, 0);
                break;
            default:
                // Mono's registry holds none of the other kinds.
                return ERROR_INVALID_PARAMETER;
        }
        try
        {
            key.SetValue(name, value, kind);
            return ERROR_SUCCESS;
        }
        catch (UnauthorizedAccessException)
        {
            return ERROR_ACCESS_DENIED;
        }
        catch (System.Security.SecurityException)
        {
            return ERROR_ACCESS_DENIED;
        }
        catch (IOException)
        {
            return ERROR_KEY_DELETED;
        }
    }

    /// <summary>
    /// The value's data as Windows stores it: strings in UTF-16 with their terminators, numbers
    /// in little-endian order.
    /// </summary>
    private static int RegQueryValueEx(IntPtr hKey, string? name, out int type, out byte[] data)
    {
        type = 0;
        data = [];
        using var key = Resolve(hKey);
        if (key is null) return ERROR_INVALID_HANDLE;
        object? value = key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
        if (value is null) return ERROR_FILE_NOT_FOUND;
        type = (int)key.GetValueKind(name);
        // The whole data comes back in one array, unlike Windows, which fills the caller's buffer
        // and gives ERROR_MORE_DATA when it is too small.
        data = value switch
        {
            string text => Encoding.Unicode.GetBytes(text + "\0"),
            string[] lines => Encoding.Unicode.GetBytes(string.Concat(lines.Select(a => a + "\0")) + "\0"),
            int number => BitConverter.GetBytes(number),
            long number => BitConverter.GetBytes(number),
            byte[] bytes => bytes,
            _ => []
        };
        return ERROR_SUCCESS;
    }

    private static int RegOpenKeyEx(IntPtr hKey, string? subKey, int samDesired, out IntPtr result)
    {
        result = IntPtr.Zero;
        using var key = Resolve(hKey);
        if (key is null) return ERROR_INVALID_HANDLE;
        using var opened = key.OpenSubKey(subKey ?? string.Empty, (samDesired & KEY_SET_VALUE) != 0);
        if (opened is null) return ERROR_FILE_NOT_FOUND;
        result = opened.Handle.DangerousGetHandle();
        return ERROR_SUCCESS;
    }

    /// <summary>
    /// Mono keeps each key as a folder holding a values.xml file, so the key was last written when
    /// either was.
    /// </summary>
    private static int RegQueryInfoKey(IntPtr hKey, out long lastWriteTime)
    {
        lastWriteTime = 0;
        using var key = Resolve(hKey);
        if (key is null) return ERROR_INVALID_HANDLE;
        // Only the last write time is given, while Windows also reports subkey and value counts
        // and their longest names and data.
        string[] parts = key.Name.Split(['\\'], 2);
        string store = parts[0] == "HKEY_CURRENT_USER"
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".mono", "registry", "CurrentUser")
            : Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") ?? "/etc/mono/registry", parts[0] switch
            {
                "HKEY_LOCAL_MACHINE" => "LocalMachine",
                "HKEY_CLASSES_ROOT" => "ClassesRoot",
                "HKEY_USERS" => "Users",
                "HKEY_CURRENT_CONFIG" => "CurrentConfig",
                _ => "PerformanceData"
            });
        string folder = parts.Length > 1 ? Path.Combine(store, parts[1].ToLowerInvariant().Replace('\\', '/')) : store;
        if (!Directory.Exists(folder)) return ERROR_FILE_NOT_FOUND;
        string values = Path.Combine(folder, "values.xml");
        var time = Directory.GetLastWriteTimeUtc(folder);
        if (File.Exists(values) && File.GetLastWriteTimeUtc(values) > time) time = File.GetLastWriteTimeUtc(values);
        lastWriteTime = time.ToFileTimeUtc();
        return ERROR_SUCCESS;
    }
}
