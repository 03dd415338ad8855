using Microsoft.Win32;

namespace RegeditSharp.Utils;

internal static class RegistryKeyExtensions
{
    /// <summary>
    /// Opens the subkey, creating it first when it does not exist.
    /// </summary>
    public static RegistryKey? OpenOrCreateSubKey(this RegistryKey key, string name, bool writable)
    {
        return key.OpenSubKey(name, writable) ?? key.CreateSubKey(name, writable);
    }
}
