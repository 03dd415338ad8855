using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using System.Security.AccessControl;

namespace RegeditSharp.Models;

/// <summary>
/// Wraps a RegistryKey with the registry kinds Windows knows (RegistryValueKindEx) and handles
/// that can be kept in tree nodes. Where the runtime has no native handle (Mono throws
/// NotImplementedException), Handle hands out an id for the key's path and FromHandle opens that
/// key again: Mono takes every open instance of a key for one, so closing any of them would end a
/// key kept open.
/// </summary>
public class RegistryKeyEx : IDisposable
{
    private static readonly Dictionary<IntPtr, string> s_KeyPaths = new();
    private static readonly Dictionary<string, IntPtr> s_Handles = new(StringComparer.OrdinalIgnoreCase);
    private static long s_LastHandle = 0x10000;

    private readonly RegistryKey? _Key;
    // A key opened for a handle may be one that other callers use too.
    private bool _IsShared;

    public RegistryKeyEx(RegistryKey key)
    {
        _Key = key;
    }

    /// <summary>
    /// A handle that could not be resolved gives a key whose every use fails, as an invalid handle
    /// does on Windows.
    /// </summary>
    private RegistryKey Key => _Key ?? throw new IOException("The handle is invalid.");

    public static RegistryKey CurrentUser => Registry.CurrentUser;

    public bool IsForcedRootValue { get; set; }

    /// <summary>
    /// A hive: one marked so, one named without a parent, or, for a key known only by its handle
    /// (which has no name on Windows), one of Windows' predefined handles.
    /// </summary>
    public bool IsRootValue => IsForcedRootValue || (Name.Length > 0 ? Name.IndexOf('\\') < 0 : IsPredefinedHandle);

    private bool IsPredefinedHandle
    {
        get
        {
            try
            {
                long handle = _Key!.Handle.DangerousGetHandle().ToInt64() & 0xFFFFFFFF;
                return handle >= 0x80000000 && handle <= 0x80000006;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public bool IsPerformanceData => Name.StartsWith(RegistryItemKey.CST_PerformanceData, StringComparison.OrdinalIgnoreCase);

    public string Name => _Key?.Name ?? string.Empty;

    public int SubKeyCount => Key.SubKeyCount;

    public SafeRegistryHandle Handle
    {
        get
        {
            try
            {
                return Key.Handle;
            }
            catch (NotImplementedException)
            {
                lock (s_KeyPaths)
                {
                    if (!s_Handles.TryGetValue(Name, out IntPtr handle))
                    {
                        handle = new IntPtr(s_LastHandle += 4);
                        s_Handles[Name] = handle;
                        s_KeyPaths[handle] = Name;
                    }
                    return new SafeRegistryHandle(handle, false);
                }
            }
        }
    }

    public static RegistryKeyEx FromHandle(SafeRegistryHandle handle)
    {
        string? path;
        lock (s_KeyPaths)
        {
            s_KeyPaths.TryGetValue(handle.DangerousGetHandle(), out path);
        }
        if (path is not null)
        {
            // The id names a path; a wrapper that owns the handle must not close it through
            // advapi32 when it is collected. Windows hands out handles that allow writing wherever
            // the user may.
            GC.SuppressFinalize(handle);
            return new RegistryKeyEx(RegistryItemKey.GetRegistryKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl)?._Key!) { _IsShared = true };
        }
        try
        {
            return new RegistryKeyEx(RegistryKey.FromHandle(handle));
        }
        catch (NotImplementedException)
        {
            return new RegistryKeyEx(null!);
        }
    }

    public static RegistryKeyEx OpenRemoteBaseKey(RegistryHive hKey, string machineName)
    {
        return new RegistryKeyEx(RegistryKey.OpenRemoteBaseKey(hKey, machineName));
    }

    private static RegistryKeyEx? Wrap(RegistryKey? key) => key is null ? null : new RegistryKeyEx(key);

    public RegistryKeyEx? OpenSubKey(string name) => Wrap(Key.OpenSubKey(name));

    public RegistryKeyEx? OpenSubKey(string name, bool writable) => Wrap(Key.OpenSubKey(name, writable));

    public RegistryKeyEx? OpenSubKey(string name, RegistryKeyPermissionCheck permissionCheck, RegistryRights rights) => Wrap(Key.OpenSubKey(name, permissionCheck, rights));

    public RegistryKeyEx? OpenSubKey(ReadOnlySpan<char> name, RegistryKeyPermissionCheck permissionCheck, RegistryRights rights) => OpenSubKey(name.ToString(), permissionCheck, rights);

    public RegistryKeyEx? CreateSubKey(string name) => Wrap(Key.CreateSubKey(name));

    public RegistryKeyEx? CreateSubKey(string name, bool writable) => Wrap(Key.CreateSubKey(name, writable));

    public RegistryKeyEx? CreateSubKey(string name, RegistryKeyPermissionCheck permissionCheck) => Wrap(Key.CreateSubKey(name, permissionCheck));

    public void DeleteSubKeyTree(string name, bool throwOnMissingSubKey) => Key.DeleteSubKeyTree(name, throwOnMissingSubKey);

    public void DeleteValue(string? name) => Key.DeleteValue(name);

    public void DeleteValue(string? name, bool throwOnMissingValue) => Key.DeleteValue(name, throwOnMissingValue);

    /// <summary>
    /// The key's security; an empty descriptor where the runtime's registry keeps none (Mono).
    /// </summary>
    public RegistrySecurity GetAccessControl()
    {
        try
        {
            return Key.GetAccessControl();
        }
        catch (PlatformNotSupportedException)
        {
            return new RegistrySecurity();
        }
    }

    public void SetAccessControl(RegistrySecurity registrySecurity) => Key.SetAccessControl(registrySecurity);

    public string[] GetSubKeyNames() => Key.GetSubKeyNames();

    public IEnumerable<string> GetSubKeyNamesEnumerable() => Key.GetSubKeyNames();

    public KeyNameDate[] GetSubKeyNamesPlusDate()
    {
        return GetSubKeyNames().Select(name =>
        {
            using var subKey = OpenSubKey(name);
            return new KeyNameDate(name, subKey?.GetLastWriteTime());
        }).ToArray();
    }

    public string[] GetValueNames() => Key.GetValueNames();

    public IEnumerable<string> GetValueNamesEnumerable() => Key.GetValueNames();

    /// <summary>
    /// Each value's name, kind and data size in bytes as Windows counts it (strings with their
    /// UTF-16 terminators).
    /// </summary>
    public ValueNameKindLength[] GetValueNamesKindLength()
    {
        return GetValueNames().Select(name =>
        {
            var kind = GetValueKind(name, RegistryValueKindEx.Unknown);
            object? value = Key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
            int length = value switch
            {
                string text => (text.Length + 1) * 2,
                string[] lines => lines.Sum(a => (a.Length + 1) * 2) + 2,
                byte[] data => data.Length,
                long => 8,
                int => 4,
                _ => 0
            };
            return new ValueNameKindLength(name, (int)kind, length);
        }).ToArray();
    }

    public object? GetValue(string? name) => Key.GetValue(name);

    public object? GetValue(string? name, object? defaultValue, RegistryValueOptions options) => Key.GetValue(name, defaultValue, options);

    /// <summary>
    /// Reads the data as stored, without expanding environment names. With bThrowOnError a
    /// value that cannot be read throws; otherwise it gives null.
    /// </summary>
    public object? GetValue(string? name, bool bThrowOnError) => GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames, bThrowOnError);

    public object? GetValue(string? name, object? defaultValue, RegistryValueOptions options, bool bThrowOnError)
    {
        try
        {
            return Key.GetValue(name, defaultValue, options);
        }
        catch (Exception) when (!bThrowOnError)
        {
            return defaultValue;
        }
    }

    public RegistryValueKindEx GetValueKind(string? name)
    {
        var kind = Key.GetValueKind(name);
        // The runtime names kinds it does not know "Unknown"; Windows itself tells which REG_* kind
        // the value holds.
        if (kind == RegistryValueKind.Unknown && RegistryItemKey.RegQueryValueEx(this, name, out var nativeKind, out _, true) == 0)
        {
            return nativeKind;
        }
        return kind == RegistryValueKind.None ? RegistryValueKindEx.None : (RegistryValueKindEx)kind;
    }

    public RegistryValueKindEx GetValueKind(string? name, RegistryValueKindEx defaultKind)
    {
        try
        {
            return GetValueKind(name);
        }
        catch (Exception)
        {
            return defaultKind;
        }
    }

    public void SetValue(string? name, object? value, RegistryValueKindEx kind)
    {
        switch (kind)
        {
            case RegistryValueKindEx.String:
            case RegistryValueKindEx.ExpandString:
            case RegistryValueKindEx.Binary:
            case RegistryValueKindEx.DWord:
            case RegistryValueKindEx.MultiString:
            case RegistryValueKindEx.QWord:
                Key.SetValue(name, value, (RegistryValueKind)kind);
                break;
            default:
                // Kinds the runtime cannot write go to Windows as raw bytes.
                byte[] data = value as byte[] ?? [];
                RegistryItemKey.RegSetValueEx(this, name, kind, data, data.Length, true);
                break;
        }
    }

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegQueryInfoKeyW")]
    private static extern int RegQueryInfoKey(SafeRegistryHandle hKey, IntPtr lpClass, IntPtr lpcchClass, IntPtr lpReserved,
        IntPtr lpcSubKeys, IntPtr lpcbMaxSubKeyLen, IntPtr lpcbMaxClassLen, IntPtr lpcValues, IntPtr lpcbMaxValueNameLen,
        IntPtr lpcbMaxValueLen, IntPtr lpcbSecurityDescriptor, out long lpftLastWriteTime);

    /// <summary>
    /// The key's last write time, or null where it cannot be read.
    /// </summary>
    public DateTime? GetLastWriteTime()
    {
        try
        {
            if (RegQueryInfoKey(Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero,
                IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out long fileTime) == 0)
            {
                return DateTime.FromFileTime(fileTime);
            }
        }
        catch (Exception) { }
        return null;
    }

    /// <summary>
    /// Mono takes every open instance of a key for one: closing any of them ends the others and
    /// makes the key be read again from disk (where it loses empty values), so on Mono keys stay
    /// open, once per path.
    /// </summary>
    private static readonly bool s_IsKeyOneInstance = Type.GetType("Mono.Runtime") is not null;

    /// <summary>
    /// A hive marked as a forced root stays open: a remote one is shared through
    /// RegistryItemKey's cache, and callers that dispose what they were given must not close it.
    /// </summary>
    public void Dispose()
    {
        if (!_IsShared && !IsForcedRootValue && !s_IsKeyOneInstance)
        {
            _Key?.Dispose();
        }
    }

    public class KeyNameDate
    {
        public KeyNameDate(string keyName, DateTime? date = null)
        {
            KeyName = keyName;
            Date = date;
        }

        public string KeyName { get; set; }
        public DateTime? Date { get; set; }
    }

    public class ValueNameKindLength
    {
        public ValueNameKindLength(string name, int kind, int length)
        {
            Name = name;
            Kind = (RegistryValueKindEx)kind;
            Length = length;
        }

        public string Name { get; set; }
        public RegistryValueKindEx Kind { get; set; }
        public int Length { get; set; }
    }
}
