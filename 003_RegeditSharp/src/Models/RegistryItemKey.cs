using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using RegeditSharp.Utils;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text;
using System.Text.Json;
using System.Windows.Forms;
using static RegeditSharp.Shared.Constants;

namespace RegeditSharp.Models
{
    /// <summary>
    /// Extend Registry item
    /// </summary>
    public class RegistryItemKey
    {
        #region CONST

        /// <summary>
        /// Short hive names, accepted alongside the full names and matched case-insensitively by
        /// ConvertRootShortcutToFullKey and GetRootRegistryKey, so "hkcu" and "HKCU" both resolve
        /// to the current user hive.
        /// </summary>
        public const string CST_ClassesRoot_MIN = "HKCR";
        public const string CST_CurrentUser_MIN = "HKCU";
        public const string CST_LocalMachine_MIN = "HKLM";
        public const string CST_Performances_MIN = "HKP";
        public const string CST_Users_MIN = "HKU";
        public const string CST_CurrentConfig_MIN = "HKCC";
        public const string CST_PerformanceData_MIN = "HKPD";

        /// <summary>
        /// Full hive names, returned by GetHiveName, listed by CST_ListRootRegistries and compared
        /// by GetRootRegistryKey.
        /// </summary>
        public const string CST_ClassesRoot = "HKEY_CLASSES_ROOT";
        public const string CST_CurrentUser = "HKEY_CURRENT_USER";
        public const string CST_LocalMachine = "HKEY_LOCAL_MACHINE";
        public const string CST_Performances = "HKEY_PERFORMACNES"; //???
        public const string CST_Users = "HKEY_USERS";
        public const string CST_CurrentConfig = "HKEY_CURRENT_CONFIG";
        public const string CST_PerformanceData = "HKEY_PERFORMANCE_DATA";

        public const int MAXKEYNAME = 256;
        /// <summary>
        /// Base path under the current user for the settings kept by this class; the Regedit key
        /// and its Favorites subkey, and the window and enhancement key, all sit below it.
        /// </summary>
        private const string RegistryApplets = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Applets";

        #endregion CONST

        #region PRIVATE CONST

        /// <summary>
        /// Separator used to split registry paths into computer, hive and subkey segments.
        /// </summary>
        public const char RegistrySeparator = '\\';

        /// <summary>
        /// Prefix test in GetRegistryKey: a first path segment starting with it is taken as a hive
        /// on the local computer, any other first segment as a computer name.
        /// </summary>
        private const string CST_HKEY = "HKEY";

        private const string SE_SECURITY_NAME = "SeSecurityPrivilege";
        /// <summary>
        /// The backup and restore privileges are enabled on the current process just around the
        /// save, load and unload calls and disabled again in a finally block.
        /// </summary>
        private const string SE_BACKUP_NAME = "SeBackupPrivilege";
        private const string SE_RESTORE_NAME = "SeRestorePrivilege";

        #endregion PRIVATE CONST

        #region  PRIVATE MEMBER

        /// <summary>
        /// Lazily built map from each resource culture to its translation of the Computer string;
        /// it stays null until the first IsComputerName call and is then reused for every later
        /// check.
        /// </summary>
        private static Dictionary<CultureInfo, string> _arrComputerNameAllCultures;

        #endregion  PRIVATE MEMBER

        #region API

        /// <summary>
        /// Used by OpenSubKeySymLink; the result is a Win32 error code returned directly, and the
        /// opened handle comes back through the out parameter.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, BestFitMapping = false, ExactSpelling = true, EntryPoint = "RegOpenKeyExW")]
        private static extern int RegOpenKeyExW(
            SafeRegistryHandle hKey,
            string lpSubKey,
            int ulOptions,
            int samDesired,
            out SafeRegistryHandle hkResult);

        /// <summary>
        /// Writes raw bytes with the extended value kind; cbData is the number of bytes of lpData
        /// to store.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "RegSetValueExW")]
        private static extern int RegSetValueEx(
            SafeRegistryHandle hKey,
            [MarshalAs(UnmanagedType.LPWStr)]
            string lpValueName,
            int Reserved,
            RegistryValueKindEx dwType,
            [MarshalAs(UnmanagedType.LPArray)]
            byte[] lpData,
            int cbData);

        /// <summary>
        /// Managed-buffer overload; RegQueryValueEx below passes null with a size of zero first to
        /// learn the type and the needed size, then calls again with an array of that size.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "RegQueryValueExW")]
        internal static extern int RegQueryValueExAPI(
            SafeRegistryHandle hKey,
            [MarshalAs(UnmanagedType.LPWStr)]
            string lpValueName,
            int Reserved,
            ref RegistryValueKindEx dwType,
            [Out, MarshalAs(UnmanagedType.LPArray)]
            byte[] lpData,
            ref int cbData);

        /// <summary>
        /// Overload taking an unmanaged buffer address instead of a managed array.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "RegQueryValueExW")]
        internal static extern int RegQueryValueExAPI(
            SafeRegistryHandle hKey,
            [MarshalAs(UnmanagedType.LPWStr)]
            string lpValueName,
            int Reserved,
            ref RegistryValueKindEx dwType,
            nint lpData,
            ref int cbData);

        /// <summary>
        /// Pointer overload, usable only from unsafe code; the size is passed as an unsigned
        /// pointer rather than by reference.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "RegQueryValueExW")]
        public static extern unsafe int RegQueryValueExAPI(
            SafeRegistryHandle hKey,
            [MarshalAs(UnmanagedType.LPWStr)]
            string lpValueName,
            int Reserved,
            ref RegistryValueKindEx dwType,
            byte* lpData,
            uint* cbData);

        /// <summary>
        /// The public RegSaveKey wrapper passes IntPtr.Zero for the security attributes.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "RegSaveKey")]
        private static extern int RegSaveKey(SafeRegistryHandle hKey, string lpValueName, IntPtr securityAttribute);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "RegLoadKey")]
        private static extern int RegLoadKey(SafeRegistryHandle hKey, string lpSubKey, string lpFile);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "RegUnLoadKey")]
        private static extern int RegUnLoadKey(SafeRegistryHandle hKey, string lpSubKey);

        /// <summary>
        /// Raw-pointer form of the multiple-value query; the next overload marshals an array of
        /// VALENT entries instead.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegQueryMultipleValues")]
        internal static extern int RegQueryMultipleValues(IntPtr hKey, IntPtr val_list, uint num_vals, IntPtr lpValueBuf, IntPtr ldwTotsize);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegQueryMultipleValues")]
        internal static extern int RegQueryMultipleValues(IntPtr hKey, VALENT[] val_list, uint num_vals, IntPtr lpValueBuf, IntPtr ldwTotsize);

        #endregion API

        #region STATIC CTOR
        /// <summary>
        /// Held by a static field, the instance stays reachable as long as the type does, and its
        /// finalizer disposes the shared PerformanceData root when the instance is finalized.
        /// </summary>
        private sealed class StaticDestructor
        {
            ~StaticDestructor()
            {
                Microsoft.Win32.Registry.PerformanceData.Dispose();
            }
        }
        /// <summary>
        /// Exists only to keep the finalizing instance alive; nothing reads it.
        /// </summary>
        private static readonly StaticDestructor Finalise = new();
        #endregion

        #region PROPS
        /// <summary>
        /// Cache of opened remote base keys, keyed case-insensitively by computer name and then by
        /// hive; GetRootRegistryKey fills it and CleanRemote removes one computer's entries so the
        /// next lookup reopens them.
        /// </summary>
        private static Dictionary<string, Dictionary<RegistryHive, RegistryKeyEx>> s_SharedRemoteRegistry = new Dictionary<string, Dictionary<RegistryHive, RegistryKeyEx>>(StringComparer.OrdinalIgnoreCase);

        #endregion PROPS

        #region PUBLIC MEMBER

        /// <summary>
        /// Maps the six handled hives to their full names; any other RegistryHive value gives null,
        /// which GetRootRegistryKey cannot match, so the remote listings skip it.
        /// </summary>
        public static string GetHiveName(RegistryHive pRegistryHive)
        {
            return pRegistryHive switch
            {
                RegistryHive.ClassesRoot => CST_ClassesRoot,
                RegistryHive.LocalMachine => CST_LocalMachine,
                RegistryHive.CurrentUser => CST_CurrentUser,
                RegistryHive.Users => CST_Users,
                RegistryHive.CurrentConfig => CST_CurrentConfig,
                RegistryHive.PerformanceData => CST_PerformanceData,
                _ => null,
            };
        }

        /// <summary>
        /// Upper-cases the input before matching, so "hklm" gives HKEY_LOCAL_MACHINE; full names
        /// and unknown text are returned as passed, and null stays null because the switch falls to
        /// the default arm.
        /// </summary>
        public static string ConvertRootShortcutToFullKey(string pRootKeyShortcut)
        {
            return pRootKeyShortcut?.ToUpper() switch
            {
                CST_ClassesRoot_MIN => CST_ClassesRoot,
                CST_CurrentUser_MIN => CST_CurrentUser,
                CST_LocalMachine_MIN => CST_LocalMachine,
                CST_Users_MIN => CST_Users,
                CST_CurrentConfig_MIN => CST_CurrentConfig,
                CST_PerformanceData_MIN => CST_PerformanceData,
                _ => pRootKeyShortcut,
            };
        }

        /// <summary>
        /// For the local computer the list is fixed and nothing is opened; with bAddShortcutVersion
        /// each full name is followed by its short form, giving twelve entries instead of six. For
        /// a remote computer only the hives that can actually be opened are returned, in enum
        /// order.
        /// </summary>
        public static string[] CST_ListRootRegistries(string psComputerName = null, bool bAddShortcutVersion = false)
        {
            // A null name or any culture's Computer label means the local machine.
            if (psComputerName is null || IsComputerName(psComputerName))
            {
                return bAddShortcutVersion
? new string[]
                    {
                    CST_ClassesRoot, CST_ClassesRoot_MIN,
                    CST_CurrentUser, CST_CurrentUser_MIN,
                    CST_LocalMachine, CST_LocalMachine_MIN,
                    CST_Users, CST_Users_MIN,
                    CST_PerformanceData ,CST_PerformanceData_MIN,
                    CST_CurrentConfig, CST_CurrentConfig_MIN
                    }
: new string[]
                    {
                    CST_ClassesRoot, CST_CurrentUser, CST_LocalMachine, CST_Users, CST_PerformanceData, CST_CurrentConfig
                    };
            }
            //REMOTE
            var currentHives = Enum.GetValues<RegistryHive>();
            // Capacity is the number of enum values; the returned array is shorter when some hives
            // cannot be opened.
            List<string> lstRootKeys = new(currentHives.Length);

            foreach (RegistryHive hive in currentHives)
            {
                try
                {
                    string currentHiveName = GetHiveName(hive);
                    RegistryKeyEx root = GetRootRegistryKey(currentHiveName, psComputerName);
                    // A null root, from a failed open or a hive with no name, skips that hive;
                    // remote roots come from the shared cache and are not disposed here.
                    if (root is not null)
                    {
                        lstRootKeys.Add(currentHiveName);
                        continue;
                    }
                }
                catch (Exception pEx)
                {
                    // An exception carrying ERROR_BAD_NETPATH ends the scan and returns the hives
                    // found so far; any other exception just moves on to the next hive.
                    if (pEx.HResult == WinErrors.ERROR_BAD_NETPATH) break;
                }
            }
            return lstRootKeys.ToArray();
        }

        /// <summary>
        /// Same local and remote split as CST_ListRootRegistries, paired with each root's last
        /// write time. Locally all six names are always returned and a date is filled only when the
        /// root opens and the read succeeds.
        /// </summary>
        public static RegistryKeyEx.KeyNameDate[] CST_ListRootRegistriesWithDates(string psComputerName = null)
        {
            if (psComputerName is null || IsComputerName(psComputerName))
            {
                RegistryKeyEx.KeyNameDate[] rootKeys = [
                    new(CST_ClassesRoot),
                    new(CST_CurrentUser),
                    new(CST_LocalMachine),
                    new(CST_Users),
                    new(CST_PerformanceData),
                    new(CST_CurrentConfig)
                ];

                foreach (RegistryKeyEx.KeyNameDate current in rootKeys)
                {
                    try
                    {
                        using RegistryKeyEx root = GetRootRegistryKey(current.KeyName, psComputerName);
                        // A failed open leaves the date unset; an exception while reading it is
                        // swallowed in the same way, so one bad hive never hides the others.
                        if (root is not null) current.Date = root.GetLastWriteTime();
                    }
                    catch (Exception) { }
                }

                return rootKeys;
            }
            else
            {
                //REMOTE
                var currentHives = Enum.GetValues<RegistryHive>();
                List<RegistryKeyEx.KeyNameDate> lstRootKeys = new(currentHives.Length);

                foreach (RegistryHive hive in currentHives)
                {
                    try
                    {
                        string currentHiveName = GetHiveName(hive);
                        // The remote root is left undisposed because it belongs to the shared
                        // cache and later lookups reuse the same instance.
                        RegistryKeyEx root = GetRootRegistryKey(currentHiveName, psComputerName);
                        if (root is not null)
                        {
                            lstRootKeys.Add(new RegistryKeyEx.KeyNameDate(currentHiveName, root.GetLastWriteTime()));
                            continue;
                        }
                    }
                    catch (Exception pEx)
                    {
                        // An ERROR_BAD_NETPATH failure stops trying further hives on that
                        // computer; other failures only skip the current hive.
                        if (pEx.HResult == WinErrors.ERROR_BAD_NETPATH) break;
                    }
                }
                return lstRootKeys.ToArray();
            }
        }

        /// <summary>
        /// Drops every cached remote root for one computer so the next GetRootRegistryKey call
        /// opens fresh ones; an unknown name is ignored, and a null name makes Dictionary.Remove
        /// throw.
        /// </summary>
        public static void CleanRemote(string pComputerName)
        {
            s_SharedRemoteRegistry.Remove(pComputerName);
        }

        /// <summary>
        /// Opens the specified key for read or read/write access.
        /// </summary>
        /// <param name="key">The root key</param>
        /// <param name="name">Name or path of subkey to open.</param>
        /// <param name="permissions">The permissions.</param>
        /// <param name="rights">The rights.</param>
        /// <returns></returns>
        /// <exception cref="System.ComponentModel.Win32Exception"></exception>
        public static RegistryKeyEx OpenSubKeySymLink(
            RegistryKeyEx key,
            string name,
            RegistryKeyPermissionCheck permissions = RegistryKeyPermissionCheck.Default,
            RegistryRights rights = RegistryRights.ExecuteKey, // Read access
            RegistryView view = RegistryView.Default)
        {
            // Receives the handle from either open attempt; it is disposed before throwing when
            // both attempts fail.
            SafeRegistryHandle result;
            // ReadWriteSubTree adds WriteKey to whatever rights were requested.
            if (permissions == RegistryKeyPermissionCheck.ReadWriteSubTree)
            {
                // Add write access
                rights |= RegistryRights.WriteKey;
            }
            // Rights and view are merged into one access mask; RegistryView.Default adds nothing,
            // while the 32 and 64 bit views add their flag bits.
            int ret = RegOpenKeyExW(key.Handle, name, 0, (int)rights | (int)view, out result);
            // On access denied the open is retried without write and create-subkey rights and with
            // ulOptions 0x8, so a caller asking for write access may get back a read-only key.
            if (ret == WinErrors.ERROR_ACCESS_DENIED)
            {
                rights &= ~RegistryRights.WriteKey;
                rights &= ~RegistryRights.CreateSubKey;

                ret = RegOpenKeyExW(key.Handle, name, 0x8, (int)rights | (int)view, out result);
            }
            // Any other non-zero code, or a failure of the retry, disposes the handle and raises a
            // Win32Exception carrying that code.
            if (ret != 0)
            {
                result.Dispose();
                throw new Win32Exception(ret);
            }
            // The returned wrapper takes the handle, so disposing it closes the opened key.
            return RegistryKeyEx.FromHandle(result);
        }

        /// <summary>
        /// Compares the hive name against full and short forms, ignoring case. Local hives are
        /// wrapped fresh on each call; remote hives are opened once per computer and then served
        /// from the cache. An unmatched name, a failed remote open or any other exception gives
        /// null, never an exception.
        /// </summary>
        public static RegistryKeyEx GetRootRegistryKey(ReadOnlySpan<char> pRootKey, ReadOnlySpan<char> pComputerName)
        {
            RegistryKeyEx retVal = null;
            try
            {
                // A default span, as passed for a null string, or a Computer label means local.
                bool isLocal = pComputerName == default || IsComputerName(pComputerName);
                // Zero is not a RegistryHive member, so it stays the marker for no remote hive
                // matched.
                RegistryHive remoteRootKey = default;
                if (pRootKey.CompareTo(CST_ClassesRoot, StringComparison.OrdinalIgnoreCase) == 0 || pRootKey.CompareTo(CST_ClassesRoot_MIN, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (isLocal)
                    {
                        retVal = new(Registry.ClassesRoot);
                    }
                    else
                    {
                        remoteRootKey = RegistryHive.ClassesRoot;
                    }
                }
                else if (
                    pRootKey.CompareTo(CST_CurrentUser, StringComparison.OrdinalIgnoreCase) == 0 ||
                    pRootKey.CompareTo(CST_CurrentUser_MIN, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (isLocal)
                    {
                        // Unlike the other local hives, the current user root comes from
                        // RegistryKeyEx.CurrentUser and is flagged as a forced root.
                        retVal = new(RegistryKeyEx.CurrentUser) { IsForcedRootValue = true };
                    }
                    else
                    {
                        remoteRootKey = RegistryHive.CurrentUser;
                    }
                }
                else if (pRootKey.CompareTo(CST_LocalMachine, StringComparison.OrdinalIgnoreCase) == 0 || pRootKey.CompareTo(CST_LocalMachine_MIN, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (isLocal)
                    {
                        retVal = new(Registry.LocalMachine);
                    }
                    else
                        remoteRootKey = RegistryHive.LocalMachine;
                }
                else if (pRootKey.CompareTo(CST_Users, StringComparison.OrdinalIgnoreCase) == 0 || pRootKey.CompareTo(CST_Users_MIN, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (isLocal)
                    {
                        retVal = new(Registry.Users);
                    }
                    else
                    {
                        remoteRootKey = RegistryHive.Users;
                    }
                }
                else if (pRootKey.CompareTo(CST_CurrentConfig, StringComparison.OrdinalIgnoreCase) == 0 || pRootKey.CompareTo(CST_CurrentConfig_MIN, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (isLocal)
                    {
                        retVal = new(Registry.CurrentConfig);
                    }
                    else
                    {
                        remoteRootKey = RegistryHive.CurrentConfig;
                    }
                }
                else if (pRootKey.CompareTo(CST_PerformanceData, StringComparison.OrdinalIgnoreCase) == 0 || pRootKey.CompareTo(CST_PerformanceData_MIN, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (isLocal)
                    {
                        retVal = new(Registry.PerformanceData);
                    }
                    else
                    {
                        remoteRootKey = RegistryHive.PerformanceData;
                    }
                }

                // Reached for a remote name only when one of the six hives matched; an unknown
                // hive name leaves retVal null.
                if (!isLocal && remoteRootKey != default)
                {
                    string psKeyComputerName = pComputerName.ToString();
                    // The computer's sub-dictionary is created on first use and then kept, even
                    // when the hive open below fails.
                    if (!s_SharedRemoteRegistry.TryGetValue(psKeyComputerName, out var objSubCollection))
                    {
                        objSubCollection = [];
                        s_SharedRemoteRegistry.Add(psKeyComputerName, objSubCollection);
                    }
                    // A hive already opened for this computer is returned as the same cached
                    // instance rather than reopened.
                    if (!objSubCollection.TryGetValue(remoteRootKey, out retVal))
                    {
                        // If the remote open throws, the catch below returns null and nothing is
                        // cached for this hive, so a later call tries again.
                        retVal = RegistryKeyEx.OpenRemoteBaseKey(remoteRootKey, psKeyComputerName);
                        retVal.IsForcedRootValue = true;
                        objSubCollection.Add(remoteRootKey, retVal);
                    }
                }
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Add regedit favorite path
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="pFullPath"></param>
        public static void AddFavorite(string pName, string pFullPath)
        {
            // Stores the path as a string value named pName, overwriting any favorite with the
            // same name; the key is created when missing, and errors are not caught here.
            using var subKey = RegistryKeyEx.CurrentUser.OpenOrCreateSubKey(RegistryApplets + @"\Regedit\Favorites", true);
            subKey?.SetValue(pName, pFullPath);
        }

        /// <summary>
        /// Remove regedit favorite path
        /// </summary>
        /// <param name="pName"></param>
        public static void RemoveFavorite(string pName)
        {
            using var subKey = RegistryKeyEx.CurrentUser.OpenOrCreateSubKey(RegistryApplets + @"\Regedit\Favorites", true);
            // Passing false makes a missing favorite a no-op instead of an exception.
            subKey?.DeleteValue(pName, false);
        }

        /// <summary>
        /// Get regedit's cultures info
        /// </summary>
        /// <returns></returns>
        public static CultureInfo GetCultureInfo()
        {
            // Falls back to the current UI culture when the key or value is missing, the value is
            // not an int above zero, or the stored LCID names no culture and the CultureInfo
            // constructor throws.
            CultureInfo retVal = CultureInfo.CurrentUICulture;
            try
            {
                using var subKey = RegistryKeyEx.CurrentUser.OpenSubKey(RegistryApplets + @"\Regedit");
                if (subKey is not null && subKey.GetValue("LCID", 0) is int piLCID && piLCID > 0)
                {
                    retVal = new CultureInfo(piLCID);
                }
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Set regedit's cultures info
        /// </summary>
        public static void SetCultureInfo(CultureInfo pCultureInfo)
        {
            try
            {
                using var subKey = RegistryKeyEx.CurrentUser.OpenOrCreateSubKey(RegistryApplets + @"\Regedit", true);
                if (subKey is not null)
                {
                    // A null culture deletes the stored LCID, so GetCultureInfo returns to the
                    // current UI culture.
                    if (pCultureInfo is not null)
                    {
                        subKey.SetValue("LCID", pCultureInfo.LCID, RegistryValueKind.DWord);
                    }
                    else
                    {
                        subKey.DeleteValue("LCID", false);
                    }
                }
            }
            catch (Exception) { }

        }

        /// <summary>
        /// Get regedit's favorites
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<KeyValuePair<string, string>> GetRegeditFavorites()
        {
            // Being an iterator, the key is opened only when enumeration starts and disposed when
            // it ends or the enumerator is disposed; read errors surface to the caller during
            // enumeration. Only string-kind values are yielded, other kinds are skipped.
            using var subKey = RegistryKeyEx.CurrentUser.OpenSubKey(RegistryApplets + @"\Regedit\Favorites");
            if (subKey is not null)
            {
                var lstValues = subKey.GetValueNames();
                foreach (var item in lstValues)
                {
                    var lstKind = subKey.GetValueKind(item);
                    if (lstKind == RegistryValueKind.String)
                    {
                        string psValue = subKey.GetValue(item) as string;
                        yield return new(item, psValue);
                    }
                }
            }
        }

        /// <summary>
        /// Get regedit's last opened keys
        /// </summary>
        /// <returns></returns>
        public static string[] GetLastOpenedKeys()
        {
            using var subKey = RegistryKeyEx.CurrentUser.OpenSubKey(RegistryApplets + @"\Regedit");
            // Splits the stored text on NUL characters, mirroring SetLastOpenedKeys; "A\0B" gives
            // two entries. A missing key or a value that is not a string gives null.
            return subKey is not null ? (subKey.GetValue("LastKey") as string)?.Split('\0') : null;
        }

        /// <summary>
        /// Set regedit's last opened keys
        /// </summary>
        /// <returns></returns>
        public static void SetLastOpenedKeys(string[] strOpenedKeys)
        {
            try
            {
                using var subKey = RegistryKeyEx.CurrentUser.OpenOrCreateSubKey(RegistryApplets + @"\Regedit", true);
                // The keys are joined with NUL characters into one string value; a null array
                // makes string.Join throw, which the catch swallows, so nothing is written.
                subKey?.SetValue("LastKey", string.Join('\0', strOpenedKeys));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Named font weights on the usual 100 to 950 scale; SetFont searches the family name for
        /// these names and GetFont treats a stored weight of Bold or more as bold.
        /// </summary>
        internal enum FontWeightType
        {
            Thin = 100,
            ExtraLight = 200,
            Light = 300,
            Normal = 400,
            Medium = 500,
            SemiBold = 600,
            Bold = 700,
            ExtraBold = 800,
            Black = 900,
            ExtraBlack = 950
        }

        public class LastWindowPosition
        {
            /// <summary>
            /// Parameterless constructor needed for JSON deserialization in GetLastWindowPosition.
            /// </summary>
            public LastWindowPosition()
            {
            }

            /// <summary>
            /// For a maximized or minimized form, RestoreBounds gives the normal-state rectangle,
            /// so the saved size is the one the window restores to; a minimized state is saved as
            /// Normal so the window never reopens minimized.
            /// </summary>
            public LastWindowPosition(Form pForm)
            {
                if (pForm.WindowState == FormWindowState.Normal)
                {
                    Bounds = pForm.Bounds;
                }
                else
                {
                    Bounds = pForm.RestoreBounds;
                }
                State = pForm.WindowState;
                if (State == FormWindowState.Minimized)
                {
                    State = FormWindowState.Normal;
                }
            }

            public Rectangle Bounds { get; set; }
            public FormWindowState State { get; set; }
        }
        /// <summary>
        /// Get last window regedit
        /// </summary>
        /// <returns></returns>
        public static LastWindowPosition GetLastWindowPosition()
        {
            try
            {
                // Missing key, a value that is not a string, or JSON that fails to parse all end
                // in null.
                using var subKey = RegistryKeyEx.CurrentUser.OpenSubKey(RegistryApplets + @"\Nortalor");
                if (subKey is not null)
                {
                    if (subKey.GetValue("LastPosition") is string settings)
                    {
                        return JsonSerializer.Deserialize<LastWindowPosition>(settings);
                    }
                }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Set last window regedit
        /// </summary>
        public static void SetLastWindowPosition(LastWindowPosition lastWindowPosition)
        {
            RegistryKey subKey = null;
            try
            {
                string path = RegistryApplets + @"\Nortalor";
                // When OpenOrCreateSubKey yields null, a plain CreateSubKey is attempted before
                // giving up; the finally block disposes whichever key was obtained, and errors are
                // swallowed.
                subKey = RegistryKeyEx.CurrentUser.OpenOrCreateSubKey(path, true);
                subKey ??= RegistryKeyEx.CurrentUser.CreateSubKey(path);
                subKey?.SetValue("LastPosition", JsonSerializer.Serialize(lastWindowPosition));
            }
            catch (Exception) { }
            finally
            {
                subKey?.Dispose();
            }
        }

        /// <summary>
        /// Get nortalor's enhancement settings
        /// </summary>
        /// <returns></returns>
        public static EnhancementsRegistry GetEnhancement()
        {
            // All is the result when the key is missing, and also when reading or unboxing the
            // stored value into the enum throws.
            EnhancementsRegistry retVal = EnhancementsRegistry.All;
            try
            {
                using var subKey = RegistryKeyEx.CurrentUser.OpenSubKey(RegistryApplets + @"\Nortalor");
                if (subKey is not null)
                {
                    retVal = (EnhancementsRegistry)subKey.GetValue("Enhancements", EnhancementsRegistry.All);
                }
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Set nortalor's enhancement settings
        /// </summary>
        public static void SetEnhancement(EnhancementsRegistry pEnhancementsRegistry)
        {
            try
            {
                using var subKey = RegistryKeyEx.CurrentUser.OpenOrCreateSubKey(RegistryApplets + @"\Nortalor", true);
                // Stored as a DWord so GetEnhancement reads it back as a boxed integer.
                subKey?.SetValue("Enhancements", pEnhancementsRegistry, RegistryValueKind.DWord);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Set regedit's font
        /// </summary>
        /// <returns></returns>
        public static void SetFont(Font pFont)
        {
            try
            {
                // A null font writes nothing. The values go under the local machine hive, so the
                // write can fail without sufficient rights, and the catch then hides the failure.
                if (pFont is not null)
                {
                    var mySoftKey = "SOFTWARE";
                    var keyCurrentVersion = @"\Microsoft\Windows\CurrentVersion";
                    using var subKey = Registry.LocalMachine.OpenOrCreateSubKey(mySoftKey + keyCurrentVersion + @"\Regedit", true);
                    if (subKey is not null)
                    {
                        subKey.SetValue("FontFace", pFont.FontFamily.Name);
                        // Italic is stored as 1 or 0; GetFont treats any value above zero as
                        // italic.
                        subKey.SetValue("FontItalic", pFont.Style.HasFlag(FontStyle.Italic) ? 1 : 0);
                        // Size is stored in tenths of a point and truncated, so 9.75pt becomes 97.
                        subKey.SetValue("FontSize", (int)(pFont.Size * 10));
                        //get weigth
                        int weight = pFont.Bold ? (int)FontWeightType.Bold : 500; //default
                        // The weight is guessed from a weight name appearing in the family name,
                        // such as "Segoe UI Semibold"; the first enum name found wins, otherwise
                        // 700 is written for a bold font and 500 for others.
                        foreach (var item in Enum.GetNames<FontWeightType>())
                        {
                            // Enum names come in ascending value order, so for "Arial ExtraBold"
                            // the name Bold is checked first and matches, giving 700 rather than
                            // 800, while "Segoe UI Black" gives 900.
                            if (pFont.FontFamily.Name.IndexOf(item, StringComparison.OrdinalIgnoreCase) != -1)
                            {
                                weight = (int)Enum.Parse<FontWeightType>(item);
                                break;
                            }
                        }
                        // Written as an int, which GetFont unboxes directly.
                        subKey.SetValue("FontWeight", weight);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Get regedit's font
        /// </summary>
        /// <returns></returns>
        public static Font GetFont()
        {
            Font retVal = null;
            try
            {
                var mySoftKey = "SOFTWARE";
                var keyCurrentVersion = @"\Microsoft\Windows\CurrentVersion";
                using var subKey = Registry.LocalMachine.OpenSubKey(mySoftKey + keyCurrentVersion + @"\Regedit");
                if (subKey is not null)
                {
                    // A missing or empty FontFace returns null without reading the other values.
                    if (subKey.GetValue("FontFace") is string psFontFamilyName && !string.IsNullOrEmpty(psFontFamilyName))
                    {
                        // A FontItalic, FontSize or FontWeight value of another kind makes the
                        // unbox throw, so GetFont returns null.
                        int piFontItalic = (int)subKey.GetValue("FontItalic", 0);
                        // A missing FontSize defaults to 0, and Font rejects a zero size by
                        // throwing, so GetFont then returns null.
                        int piFontSize = (int)subKey.GetValue("FontSize", 0);
                        int piFontWeight = (int)subKey.GetValue("FontWeight", 0);
                        // The size is kept in tenths, so a stored 97 gives a 9.7pt font. A stored
                        // weight from Bold up gives a bold font.
                        retVal = new Font(psFontFamilyName, piFontSize / 10f, (piFontItalic > 0 ? FontStyle.Italic : FontStyle.Regular) | (piFontWeight >= (int)FontWeightType.Bold ? FontStyle.Bold : FontStyle.Regular));
                    }
                }
            }
            catch (Exception) { }
            return retVal;
        }

        /// <summary>
        /// Get RegistryKey
        /// </summary>
        /// <param name="pPath"></param>
        /// <returns></returns>
        public static RegistryKeyEx GetRegistryKey(ReadOnlySpan<char> pPath, RegistryKeyPermissionCheck? pRegistryKeyPermissionCheck = null, RegistryRights? pRegistryRights = null)
        {
            // Accepts "HKEY_LOCAL_MACHINE\SOFTWARE\X" as a local path and
            // "PC1\HKEY_LOCAL_MACHINE\SOFTWARE\X" with a computer name first. Short hive forms are
            // only recognized in the segment after a computer name: in "HKLM\SOFTWARE" the first
            // segment is taken as the computer and SOFTWARE as the hive.
            RegistryKeyEx retVal = null;
            // Empty segments are dropped, so doubled or leading separators change nothing.
            var enumer = pPath.Split(RegistrySeparator, StringSplitOptions.RemoveEmptyEntries);
            if (enumer.MoveNext() && enumer.Current.Entry.Length > 0)
            {
                var first = enumer.Current.Entry;
                bool isLocaths = first.StartsWith(CST_HKEY, StringComparison.OrdinalIgnoreCase);
                // Local paths pass Computer as the computer name, which GetRootRegistryKey must
                // recognize through IsComputerName to treat them as local.
                var psComputerName = isLocaths ? Computer : first;
                ReadOnlySpan<char> psRegKeyPath = default;
                if (isLocaths)
                {
                    psRegKeyPath = first;
                }
                else if (enumer.MoveNext())
                {
                    psRegKeyPath = enumer.Current.Entry;
                }
                // The unconsumed rest of the path after the computer and hive segments, as the
                // split enumerator reports it; empty means the hive root itself is wanted.
                var bufferRemains = enumer.Remains.Entry;
                // Disposing the root when this block ends leaves a hive open (a local one is a
                // system key, a remote one a forced root), so when no remainder is given the
                // returned root stays usable.
                using (var rk = GetRootRegistryKey(psRegKeyPath, psComputerName))
                {
                    // Without explicit arguments the subkey is opened read-only with only value
                    // query and subkey enumeration rights.
                    retVal = bufferRemains.Length != 0 ? rk?.OpenSubKey(bufferRemains,
                        pRegistryKeyPermissionCheck ?? RegistryKeyPermissionCheck.ReadSubTree,
                        pRegistryRights ?? RegistryRights.QueryValues | RegistryRights.EnumerateSubKeys) :
                        rk;
                }
            }
            return retVal;
        }

        /// <summary>
        /// String-based form of GetRegistryKey with the same segment rules: for
        /// "PC1\HKEY_USERS\.DEFAULT\Software" the computer is PC1, the hive HKEY_USERS and the
        /// subpath ".DEFAULT\Software". A null or separator-only path gives null.
        /// </summary>
        public static RegistryKeyEx GetRegistryKey_OLD(string pPath, RegistryKeyPermissionCheck? pRegistryKeyPermissionCheck = null, RegistryRights? pRegistryRights = null)
        {
            RegistryKeyEx retVal = null;
            if (pPath?.Split(RegistrySeparator, StringSplitOptions.RemoveEmptyEntries) is string[] psKeys && psKeys.Length != 0)
            {
                //Check first part
                bool isLocaths = psKeys?.FirstOrDefault()?.StartsWith(CST_HKEY, StringComparison.OrdinalIgnoreCase) == true;
                string psComputerName = isLocaths ? Computer : psKeys[0];
                string psRegKeyPath = isLocaths ? psKeys[0] : psKeys.Length > 1 ? psKeys[1] : null;
                string psSubPath = string.Join(RegistrySeparator, psKeys.Skip(isLocaths ? 1 : 2));

                using RegistryKeyEx rootKey = GetRootRegistryKey(psRegKeyPath, psComputerName);
                retVal = !string.IsNullOrEmpty(psSubPath) ? rootKey?.OpenSubKey(psSubPath,
                    pRegistryKeyPermissionCheck ?? RegistryKeyPermissionCheck.ReadSubTree,
                    pRegistryRights ?? RegistryRights.QueryValues | RegistryRights.EnumerateSubKeys) : rootKey;
            }
            return retVal;
        }

        /// <summary>
        /// Return boolean if key is forced root key or plublic key are root value
        /// </summary>
        /// <param name="hSourceKey">Key</param>
        /// <param name="sComputerName">Remote computer name</param>
        /// <returns></returns>
        public static bool IsRootRegistry(RegistryKeyEx hSourceKey, string sComputerName)
        {
            // The answer comes only from the key's IsRootValue; a null key gives false.
            return hSourceKey?.IsRootValue == true;
        }

        /// <summary>
        /// Copy registry via Windows registry key
        /// </summary>
        /// <param name="hSourceKey">Source key</param>
        /// <param name="hDestinationKey">Destination key</param>
        public static void CopyRegistry(RegistryKeyEx hSourceKey, RegistryKeyEx hDestinationKey)
        {
            //Stack for queue to avoid external unnecessary recurs calls
            Stack<Tuple<RegistryKeyEx, RegistryKeyEx, bool>> queue = [];
            // The top pair is flagged false because the caller owns those keys; each child pair is
            // flagged true and disposed once its values are copied and its own children opened.
            // The stack makes the walk depth-first, last subkey first.
            queue.Push(Tuple.Create(hSourceKey, hDestinationKey, false));

            while (queue.Count > 0)
            {
                var currentPair = queue.Pop();
                var sourceKey = currentPair.Item1;
                var destinationKey = currentPair.Item2;
                try
                {
                    // The access rules are copied before anything else; a failure to read or apply
                    // them is ignored and the values and subkeys are still copied.
                    var access = sourceKey.GetAccessControl();
                    destinationKey.SetAccessControl(access);
                }
                catch (Exception) { }
                //Values
                foreach (var subValueName in sourceKey.GetValueNames())
                {
                    var subValue = sourceKey.GetValue(subValueName, false);
                    // The kind falls back to String when it cannot be read.
                    var subValueKind = sourceKey.GetValueKind(subValueName, RegistryValueKindEx.String);
                    destinationKey.SetValue(subValueName, subValue, subValueKind);
                }
                //Sub keys
                foreach (var subKeyName in sourceKey.GetSubKeyNames())
                {
                    // The child is opened without write access, which is enough for copying out of
                    // it.
                    var subSourceKey = sourceKey.OpenSubKey(subKeyName, false);
                    // The destination child is created writable so its values and its own subkeys
                    // can be written when the pair is popped.
                    var subDestinationKey = destinationKey.CreateSubKey(subKeyName, true);

                    queue.Push(Tuple.Create<RegistryKeyEx, RegistryKeyEx, bool>(
                        subSourceKey,
                        subDestinationKey,
                        true));
                }
                // Disposing here is safe for the children already pushed, because each child holds
                // its own opened handle.
                if (currentPair.Item3)
                {
                    sourceKey?.Dispose();
                    destinationKey?.Dispose();
                }
            }
        }

        /// <summary>
        /// Sets the data and type of a specified value under a registry key.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="lpValueName"></param>
        /// <param name="dwType"></param>
        /// <param name="lpData"></param>
        /// <param name="cbData"></param>
        /// <param name="bThrowExceptionOnError"></param>
        /// <returns></returns>
        public static int RegSetValueEx(RegistryKeyEx key, string lpValueName, RegistryValueKindEx dwType, byte[] lpData, int cbData, bool bThrowExceptionOnError = false)
        {
            // cbData is the byte count to store from lpData, so it must not exceed the array
            // length.
            int result = RegSetValueEx(key.Handle, lpValueName, 0, dwType, lpData, cbData);

            // With the flag false the raw Win32 code is returned, zero on success; the
            // non-short-circuit operator gives the same result as a logical and here.
            if (result != 0 & bThrowExceptionOnError)
            {
                throw new Win32Exception(result);
            }
            return result;
        }

        /// <summary>
        /// Retrieves the type and data for a specified value name associated with an open registry key.
        /// </summary>
        /// <param name="key">The Windows Registry key.</param>
        /// <param name="lpValueName">The Windows Registry key value label.</param>
        /// <param name="dwType">The Value kind.</param>
        /// <param name="lpData">The buffer that receives the value's data.</param>
        /// <param name="bOnlyGetKind">Only read, not value.</param>
        /// <param name="bThrowExceptionOnError">If this parameter is true, exceptions code error will be throw</param>
        /// <returns></returns>
        public static int RegQueryValueEx(RegistryKeyEx key, string lpValueName, out RegistryValueKindEx dwType, out byte[] lpData, bool bOnlyGetKind = false, bool bThrowExceptionOnError = false)
        {
            int pcbData = 0;
            dwType = RegistryValueKindEx.None;
            lpData = null;

            // The first call passes no buffer and a size of zero, which returns the value's type
            // and the byte count it needs; a missing value fails here and leaves lpData null.
            int result = RegQueryValueExAPI(key.Handle, lpValueName, 0, ref dwType, null, ref pcbData);

            // With bOnlyGetKind the second call is skipped, so only dwType is filled and lpData
            // stays null.
            if (result == 0 /*ERROR_SUCCESS*/ && !bOnlyGetKind)
            {
                lpData = new byte[pcbData];

                // Reads into a buffer of exactly the reported size; if the value grew between the
                // two calls, this call returns a non-zero code instead of data.
                result = RegQueryValueExAPI(key.Handle, lpValueName, 0, ref dwType, lpData, ref pcbData);
            }
            if (result != 0 & bThrowExceptionOnError)
            {
                throw new Win32Exception(result);
            }
            return result;
        }

        /// <summary>
        /// Save a key and all of its sub keys and values to a new file, in standard format below HKEY_LOCAL_MACHINE or HKEY_USERS
        /// </summary>
        /// <param name="key"></param>
        /// <param name="lpFile"></param>
        /// <param name="bThrowExceptionOnError"></param>
        /// <returns></returns>
        public static int RegSaveKey(RegistryKeyEx key, string lpFile, bool bThrowExceptionOnError = false)
        {
            // Enables the backup privilege only for the duration of the save and always disables
            // it in the finally block, even when the save throws.
            int result = 0;
            Process p = Process.GetCurrentProcess();
            try
            {
                p.SetPrivilege(SE_BACKUP_NAME, ProcessExtends.PrivilegeAttrib.SE_PRIVILEGE_ENABLED);
                // No security attributes are passed, so the new file gets a default security
                // descriptor.
                result = RegSaveKey(key.Handle, lpFile, IntPtr.Zero);

                if (result != 0 & bThrowExceptionOnError)
                {
                    throw new Win32Exception(result);
                }
            }
            finally
            {
                p.SetPrivilege(SE_BACKUP_NAME, ProcessExtends.PrivilegeAttrib.SE_PRIVILEGE_DISABLED);
            }
            return result;
        }

        /// <summary>
        /// Load Hive
        /// </summary>
        /// <param name="lpSubKey">subkey, Shouldn't be serviced by another process</param>
        /// <param name="lpFile">file, Registry hive file. must be backup or restore privilege </param>
        /// <param name="bThrowExceptionOnError">If this parameter is true, exceptions code error will be throw</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static int RegLoadHive(RegistryKeyEx key, string lpSubKey, string lpFile, bool bThrowExceptionOnError = false)
        {
            // Needs both backup and restore privileges; they are enabled before the load and
            // disabled in the finally block whatever the outcome.
            int result = 0;
            Process p = Process.GetCurrentProcess();
            try
            {
                p.SetPrivilege(SE_BACKUP_NAME, ProcessExtends.PrivilegeAttrib.SE_PRIVILEGE_ENABLED);
                p.SetPrivilege(SE_RESTORE_NAME, ProcessExtends.PrivilegeAttrib.SE_PRIVILEGE_ENABLED);

                // lpSubKey is the name under the given key where the hive file is mounted.
                result = RegLoadKey(key.Handle, lpSubKey, lpFile);

                if (result != 0 & bThrowExceptionOnError)
                {
                    throw new Win32Exception(result);
                }
            }
            finally
            {
                p.SetPrivilege(SE_BACKUP_NAME, ProcessExtends.PrivilegeAttrib.SE_PRIVILEGE_DISABLED);
                p.SetPrivilege(SE_RESTORE_NAME, ProcessExtends.PrivilegeAttrib.SE_PRIVILEGE_DISABLED);
            }
            return result;
        }

        /// <summary>
        /// Unloads the specified registry key and its subkeys from the registry.
        /// </summary>
        /// <param name="lpSubKey"></param>
        /// <param name="key"></param>
        /// <param name="bThrowExceptionOnError">If this parameter is true, exceptions code error will be throw</param>
        /// <returns></returns>
        public static int RegUnLoadHive(RegistryKeyEx key, string lpSubKey, bool bThrowExceptionOnError = false)
        {
            // Same privilege bracketing as RegLoadHive, around unmounting the subkey previously
            // loaded under the given key.
            int result = 0;
            Process p = Process.GetCurrentProcess();
            try
            {
                p.SetPrivilege(SE_BACKUP_NAME, ProcessExtends.PrivilegeAttrib.SE_PRIVILEGE_ENABLED);
                p.SetPrivilege(SE_RESTORE_NAME, ProcessExtends.PrivilegeAttrib.SE_PRIVILEGE_ENABLED);

                result = RegUnLoadKey(key.Handle, lpSubKey);

                if (result != 0 & bThrowExceptionOnError)
                {
                    throw new Win32Exception(result);
                }
            }
            finally
            {
                p.SetPrivilege(SE_BACKUP_NAME, ProcessExtends.PrivilegeAttrib.SE_PRIVILEGE_DISABLED);
                p.SetPrivilege(SE_RESTORE_NAME, ProcessExtends.PrivilegeAttrib.SE_PRIVILEGE_DISABLED);
            }
            return result;
        }

        /// <summary>
        /// Get a Registry key from SafeRegistryHandle
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="computerName"></param>
        /// <returns></returns>
        public static RegistryKeyEx FromHandle(SafeRegistryHandle handle, string computerName)
        {
            // A null name or a Computer label takes the public FromHandle path, which treats the
            // handle as local.
            if (computerName is null || IsComputerName(computerName))
            {
                return RegistryKeyEx.FromHandle(handle);
            }

            // A remote handle cannot go through the public FromHandle, so the non-public
            // RegistryKey constructor whose parameter names contain "remote" is invoked by
            // reflection. The argument order must match that constructor: handle, writable, system
            // key, remote key, perf data, view. Mono's RegistryKey has none such, and the handle is
            // then looked up like a local one.
            var remoteConstructor = typeof(RegistryKey).GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic)
                .FirstOrDefault(a => a.GetParameters()?.Any(c => c.Name.Contains("remote")) == true && a.GetParameters().Length == 6);
            // When no such constructor exists the handle is wrapped like a local one.
            if (remoteConstructor is null) return RegistryKeyEx.FromHandle(handle);
            return new RegistryKeyEx(remoteConstructor
                .Invoke(new object[] { handle, /*writable*/true,  /*systemkey*/false, /*remoteKey*/true,  /*isPerfData*/false, RegistryView.Default }) as RegistryKey);
        }

        public static bool IsComputerName(ReadOnlySpan<char> pName)
        {
            // Built once from every culture the resources offer, each mapped to its translation of
            // the Computer string.
            _arrComputerNameAllCultures ??= Utils.ResourcesUtils.GetAvailableCultures<Resources.Strings>()
                    .ToDictionary(k => k, k => Resources.Strings.ResourceManager.GetString(nameof(Computer), k));

            // A default span gives false; otherwise a name matching any culture's label, ignoring
            // case under that culture's own rules, counts as local whatever the current UI culture
            // is.
            if (pName != default && _arrComputerNameAllCultures is not null)
            {
                foreach (var item in _arrComputerNameAllCultures)
                {
                    if (item.Key.CompareInfo.Compare(item.Value, pName.ToString(), CompareOptions.IgnoreCase) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// To string RegistryValueKind
        /// </summary>
        /// <param name="kind"></param>
        /// <returns></returns>
        public static string GetRegKindString(RegistryValueKindEx kind)
        {
            // Kinds not listed give null.
            string retVal = null;
            switch (kind)
            {
                case RegistryValueKindEx.String:
                    retVal = "REG_SZ";
                    break;
                case RegistryValueKindEx.MultiString:
                    retVal = "REG_MULTI_SZ";
                    break;
                case RegistryValueKindEx.ExpandString:
                    retVal = "REG_EXPAND_SZ";
                    break;
                case RegistryValueKindEx.DWord:
                    retVal = "REG_DWORD";
                    break;
                case RegistryValueKindEx.DWordBigEndian:
                    retVal = "REG_DWORD_BIG_ENDIAN";
                    break;
                case RegistryValueKindEx.Binary:
                    retVal = "REG_BINARY";
                    break;
                case RegistryValueKindEx.QWord:
                    retVal = "REG_QWORD";
                    break;
                case RegistryValueKindEx.Link:
                    retVal = "REG_LINK";
                    break;
                case RegistryValueKindEx.ResourceList:
                    retVal = "REG_RESOURCE_LIST";
                    break;
                case RegistryValueKindEx.FullResourceDescriptor:
                    retVal = "REG_FULL_RESOURCE_DESCRIPTOR";
                    break;
                case RegistryValueKindEx.ResourceRequirementsList:
                    retVal = "REG_RESOURCE_REQUIREMENTS_LIST";
                    break;
                case RegistryValueKindEx.None:
                    retVal = "REG_NONE";
                    break;
                case RegistryValueKindEx.Unknown:
                    retVal = "REG_UNKNOWN";
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Format a registry value for display
        /// </summary>
        /// <param name="kind"></param>
        /// <param name="pValue"></param>
        /// <returns></returns>
        public static string GetRegValueForShow(RegistryValueKindEx? kind, object pValue, bool bIsForListView = true)
        {
            string retVal = default;

            // A byte array is shown as hex unless the kind is one of the two DWord kinds, even for
            // String kinds; a null kind with a byte array also becomes Binary.
            if (pValue is byte[] && kind != RegistryValueKindEx.DWord && kind != RegistryValueKindEx.DWordBigEndian)
            {
                kind = RegistryValueKindEx.Binary;
            }

            switch (kind)
            {
                case RegistryValueKindEx.String:
                    retVal = pValue as string;
                    break;

                case RegistryValueKindEx.ExpandString:
                    retVal = pValue as string;
                    break;

                case RegistryValueKindEx.MultiString:
                    // Array entries are joined with single spaces, so ["a", "b"] shows as "a b";
                    // anything that is not a string array shows as empty.
                    retVal = pValue is string[] ? string.Join(" ", pValue as string[]) : string.Empty;
                    break;

                case RegistryValueKindEx.DWordBigEndian:
                    if (pValue is byte[] i64 && i64.Length >= 4)
                    {
                        // The first four bytes are read high byte first: {0x12, 0x34, 0x56, 0x78}
                        // shows as "0x12345678 (305419896)". Arrays shorter than four bytes end in
                        // the invalid DWORD text.
                        var dwordBig = BinaryPrimitives.ReadUInt32BigEndian(i64);
                        retVal = $"0x{dwordBig.ToString("x8")} ({dwordBig})";
                    }
                    else if (pValue is int or uint)
                    {
                        // An unboxed int is reinterpreted as unsigned, so -1 shows as "0xffffffff
                        // (4294967295)".
                        var pi32 = pValue is uint u32 ? u32 : (uint)(int)pValue;
                        retVal = $"0x{pi32.ToString("x8")} ({pi32})";
                    }
                    else
                    {
                        retVal = Resources.Strings.IDS_INVALIDDWORDDATA;
                    }
                    break;

                case RegistryValueKindEx.DWord:
                    if (pValue is byte[] i32 && i32.Length >= 4)
                    {
                        // The first four bytes are read low byte first: {0x78, 0x56, 0x34, 0x12}
                        // shows as "0x12345678 (305419896)".
                        var dword = BinaryPrimitives.ReadUInt32LittleEndian(i32);
                        retVal = $"0x{dword.ToString("x8")} ({dword})";
                    }
                    else if (pValue is int or uint)
                    {
                        // As with the big-endian case, a negative int is shown as its unsigned bit
                        // pattern.
                        var pi32 = pValue is uint u32 ? u32 : (uint)(int)pValue;
                        retVal = $"0x{pi32.ToString("x8")} ({pi32})";
                    }
                    else
                    {
                        retVal = Resources.Strings.IDS_INVALIDDWORDDATA;
                    }
                    break;

                case RegistryValueKindEx.QWord:
                    if (pValue is long or ulong)
                    {
                        // A negative long is shown unsigned, and "x8" only sets a minimum width:
                        // 4294967296 shows as "0x100000000 (4294967296)" and -1 as sixteen f
                        // digits.
                        var qword = pValue is ulong u64 ? u64 : (ulong)(long)pValue;
                        retVal = $"0x{qword.ToString("x8")} ({qword})";
                    }
                    else
                    {
                        retVal = Resources.Strings.IDS_INVALIDQWORDDATA;
                    }
                    break;

                case RegistryValueKindEx.None:
                    retVal = string.Empty;
                    break;

                case RegistryValueKindEx.Unknown:
                    retVal = string.Empty;
                    break;

                default:
                    // A null value or an empty array shows the zero-length binary text instead of
                    // an empty string.
                    if (pValue is null or byte[] { Length: 0 })
                    {
                        retVal = Resources.Strings.ZeroLengthBinaryValue;
                    }
                    else
                    {
                        var buffer = pValue as byte[];

                        // Each byte becomes two hex digits separated by spaces; the list view form
                        // takes at most the first 1024 bytes.
                        retVal = bIsForListView ? string.Join(" ", buffer.Take(1024).Select(static a => a.ToString("x2"))) : string.Join(" ", buffer.Select(static a => a.ToString("x2")));
                    }
                    break;
            }

            // The list view text is also capped at 1024 characters; a 1024-byte dump is 3071
            // characters long, so only about 341 bytes survive the cut.
            if (bIsForListView && retVal?.Length > 1024)
            {
                retVal = retVal.Substring(0, 1024);
            }
            return retVal;
        }

        /// <summary>
        /// Any byte array returns its length at once, whatever the kind; otherwise the size comes
        /// from the kind.
        /// </summary>
        public static ulong? GetRegValueSize(RegistryValueKindEx kind, object pValue)
        {
            ulong pul64 = 0;
            if (pValue is byte[] val)
            {
                pul64 = (ulong)val.Length;
                return pul64;
            }
            switch (kind)
            {
                case RegistryValueKindEx.String:
                    // Strings are measured in characters without a terminator, so "abc" gives 3,
                    // not its byte size.
                    pul64 = (ulong)((pValue as string)?.Length ?? 0);
                    break;

                case RegistryValueKindEx.ExpandString:
                    pul64 = (ulong)((pValue as string)?.Length ?? 0);
                    break;

                case RegistryValueKindEx.MultiString:
                    // A string array is measured as its space-joined text, so ["ab", "c"] gives 4.
                    pul64 = (ulong)(pValue is string ? ((string)pValue)?.Length ?? 0 : string.Join(" ", pValue as string[])?.Length ?? 0);
                    break;

                case RegistryValueKindEx.DWord:
                    // Non-array DWord and QWord values count as their fixed widths, 4 and 8 bytes.
                    pul64 = (ulong)(pValue is byte[] dword ? dword.Length : 4);
                    break;

                case RegistryValueKindEx.QWord:
                    pul64 = (ulong)(pValue is byte[] qWord ? qWord.Length : 8);
                    break;

                case RegistryValueKindEx.Binary:
                    pul64 = (ulong)(pValue is not byte[] binValue ? 0 : binValue.Length);
                    break;

                case RegistryValueKindEx.None:
                    pul64 = pValue is byte[] none ? (ulong)none.Length : 0;
                    break;

                default:
                    // Kinds not listed, such as DWordBigEndian, count as zero unless the value is
                    // a byte array.
                    pul64 = pValue is byte[] defa ? (ulong)defa.Length : 0;
                    break;
            }
            return pul64;
        }

        #endregion PUBLIC MEMBER

        #region PRIVATE SUB STRUCT

        /// <summary>
        /// Mirrors the Win32 SECURITY_ATTRIBUTES layout.
        /// </summary>
        public struct SECURITY_ATTRIBUTES
        {
            private uint nLength;
            private nint lpSecurityDescriptor;
            [MarshalAs(UnmanagedType.Bool)]
            private bool bInheritHandle;
        }

        /// <summary>
        /// Sequential layout matching the Win32 VALENT entry used by RegQueryMultipleValues;
        /// CharSet.Unicode marshals the name as a wide string, and nuint keeps the value pointer at
        /// the platform's pointer width.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct VALENT
        {
            string ve_valuename;
            uint ve_valuelen;
            nuint ve_valueptr;
            uint ve_type;
        }

        #endregion PRIVATE SUB STRUCT
    }
}
