/*
 * Presents one registry key to a Windows security editor as a set of answers to the editor's
 * callbacks: its access-right list, its inheritance choices, its object information and the
 * property page's window handle. The constructor runs Initialize, which checks the arguments,
 * creates an Authz resource manager, stores the key's description and editor flags, opens the root
 * key handle and then builds the key's display path. The callback overrides later read only these
 * stored fields and the two static tables. OpenKey combines the root handle with the parent and
 * key names to reach the target key. Dispose releases the remote root key and the resource
 * manager.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

using Microsoft.Win32;

namespace RegeditSharp.Utils;
internal class RegistrySecurityEditor : SecurityEditor {
    public enum AUTHZ_RM_FLAG {
        AUTHZ_RM_FLAG_NO_AUDIT = 0x00000001,
        AUTHZ_RM_FLAG_INITIALIZE_UNDER_IMPERSONATION = 0x00000002,
        AUTHZ_RM_FLAG_NO_CENTRAL_ACCESS_POLICIES = 0x00000004,
        /// <summary>
        /// Combines the three flags above, so its value is 0x7.
        /// </summary>
        AUTHZ_VALID_RM_INIT_FLAGS = AUTHZ_RM_FLAG_NO_AUDIT |
                                    AUTHZ_RM_FLAG_INITIALIZE_UNDER_IMPERSONATION |
                                    AUTHZ_RM_FLAG_NO_CENTRAL_ACCESS_POLICIES
    };

    /// <summary>
    /// Authz resource manager handle set in Initialize and passed to AuthzFreeResourceManager in
    /// Dispose.
    /// </summary>
    private nint m_ResourceManager;
    private bool m_bRemote;
    private string m_strMachineName;
    /// <summary>
    /// Display path of the form "[machine\]ROOT\[parent\][key\]", built once by SetCompleteName and
    /// always ending in a backslash.
    /// </summary>
    private string m_strCompleteName;
    private string m_strParentName;
    private string m_strKeyName;
    private string m_strPageTitle;
    private bool m_bReadOnly;
    /// <summary>
    /// Root key handle chosen by SetHandleToPredefinedKey. It is null for remote CLASSES_ROOT,
    /// CURRENT_USER and CURRENT_CONFIG. Dispose disposes it only when it was opened remotely.
    /// </summary>
    private RegistryKey m_hkeyPredefinedKey;
    private PREDEFINE_KEY m_PredefinedKey;
    private SI_OBJECT_FLAGS m_dwFlags;
    /// <summary>
    /// Index into siKeyAccesses reported as the default access by GetAccessRight. Counting from
    /// zero, index 10 is the READ_CONTROL entry.
    /// </summary>
    private const int iKeyDefAccess = 10;

    [DllImport("authz.dll",
               CharSet = CharSet.Unicode,
               EntryPoint = "AuthzInitializeResourceManager",
               SetLastError = true,
               ExactSpelling = true)]
    private static extern bool AuthzInitializeResourceManager(AUTHZ_RM_FLAG flags,
                                                              nint pfnAccessCheck,
                                                              nint pfnComputeDynamicGroups,
                                                              nint pfnFreeDynamicGroups,
                                                              string szResourceManagerName,
                                                              out nint phAuthzResourceManager);
    [DllImport("authz.dll",
               CharSet = CharSet.Unicode,
               EntryPoint = "AuthzFreeResourceManager",
               SetLastError = true,
               ExactSpelling = true)]
    private static extern bool AuthzFreeResourceManager(nint phAuthzResourceManager);
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetModuleHandle", SetLastError = true)]
    public static extern nint GetModuleHandle([MarshalAs(UnmanagedType.LPWStr)] string lpModuleName);

    /// <summary>
    /// Page callback messages. 1025 is WM_USER (1024) plus one, the value the security editor uses
    /// for its init-dialog notification.
    /// </summary>
    private enum PSPCB : uint {
        PSPCB_SI_INITDIALOG = 1025,
        PSPCB_RELEASE = 1,
        PSPCB_CREATE = 2,
    }

    private nint GetAUTHZ_RM() {
        return m_ResourceManager;
    }

    private nint m_hWnd = IntPtr.Zero;
    /// <summary>
    /// Holds the property page's window between the init-dialog and release callbacks, and is zero
    /// outside that span.
    /// </summary>
    private nint m_hWndProperty = IntPtr.Zero;

    /// <summary>
    /// Indexed by the PREDEFINE_KEY value, so its order must match that enum's 0 to 4 numbering. An
    /// out-of-range value throws here in SetCompleteName.
    /// </summary>
    private string[] _PredefinedKeyName = new string[] { "CLASSES_ROOT", "CURRENT_USER", "MACHINE", "USERS", "CONFIG" };

    /// <summary>
    /// Twelve rights offered by the editor. Entries with SI_ACCESS_GENERAL appear on the basic page
    /// (full access and read). Entries with SI_ACCESS_SPECIFIC appear on the advanced page. Each
    /// entry carries CONTAINER_INHERIT_ACE, so by default an entry applies to the key and its
    /// subkeys.
    /// </summary>
    private SI_ACCESS[] siKeyAccesses = new SI_ACCESS[] {
        new SI_ACCESS(SI_ACCESS_MASK.KEY_ALL_ACCESS, Resources.Strings.IDS_SEC_EDITOR_FULL_ACCESS, SI_ACCESS_FLAG.SI_ACCESS_SPECIFIC | SI_ACCESS_FLAG.CONTAINER_INHERIT_ACE | SI_ACCESS_FLAG.SI_ACCESS_GENERAL),
        new SI_ACCESS(SI_ACCESS_MASK.KEY_QUERY_VALUE, Resources.Strings.IDS_SEC_EDITOR_QUERY_VALUE, SI_ACCESS_FLAG.SI_ACCESS_SPECIFIC | SI_ACCESS_FLAG.CONTAINER_INHERIT_ACE),
        new SI_ACCESS(SI_ACCESS_MASK.KEY_SET_VALUE, Resources.Strings.IDS_SEC_EDITOR_SET_VALUE, SI_ACCESS_FLAG.SI_ACCESS_SPECIFIC | SI_ACCESS_FLAG.CONTAINER_INHERIT_ACE),
        new SI_ACCESS(SI_ACCESS_MASK.KEY_CREATE_SUB_KEY, Resources.Strings.IDS_SEC_EDITOR_CREATE_SUBKEY, SI_ACCESS_FLAG.SI_ACCESS_SPECIFIC | SI_ACCESS_FLAG.CONTAINER_INHERIT_ACE),
        new SI_ACCESS(SI_ACCESS_MASK.KEY_ENUMERATE_SUB_KEYS, Resources.Strings.IDS_SEC_EDITOR_ENUM_SUBKEYS, SI_ACCESS_FLAG.SI_ACCESS_SPECIFIC | SI_ACCESS_FLAG.CONTAINER_INHERIT_ACE),
        new SI_ACCESS(SI_ACCESS_MASK.KEY_NOTIFY, Resources.Strings.IDS_SEC_EDITOR_NOTIFY, SI_ACCESS_FLAG.SI_ACCESS_SPECIFIC | SI_ACCESS_FLAG.CONTAINER_INHERIT_ACE),
        new SI_ACCESS(SI_ACCESS_MASK.KEY_CREATE_LINK, Resources.Strings.IDS_SEC_EDITOR_CREATE_LINK, SI_ACCESS_FLAG.SI_ACCESS_SPECIFIC | SI_ACCESS_FLAG.CONTAINER_INHERIT_ACE),
        new SI_ACCESS(SI_ACCESS_MASK.DELETE, Resources.Strings.IDS_SEC_EDITOR_DELETE, SI_ACCESS_FLAG.SI_ACCESS_SPECIFIC | SI_ACCESS_FLAG.CONTAINER_INHERIT_ACE),
        new SI_ACCESS(SI_ACCESS_MASK.WRITE_DAC, Resources.Strings.IDS_SEC_EDITOR_WRITE_DAC, SI_ACCESS_FLAG.SI_ACCESS_SPECIFIC | SI_ACCESS_FLAG.CONTAINER_INHERIT_ACE),
        new SI_ACCESS(SI_ACCESS_MASK.WRITE_OWNER, Resources.Strings.IDS_SEC_EDITOR_WRITE_OWNER, SI_ACCESS_FLAG.SI_ACCESS_SPECIFIC | SI_ACCESS_FLAG.CONTAINER_INHERIT_ACE),
        new SI_ACCESS(SI_ACCESS_MASK.READ_CONTROL, Resources.Strings.IDS_SEC_EDITOR_READ_CONTROL, SI_ACCESS_FLAG.SI_ACCESS_SPECIFIC | SI_ACCESS_FLAG.CONTAINER_INHERIT_ACE),
        new SI_ACCESS(SI_ACCESS_MASK.KEY_READ, Resources.Strings.IDS_SEC_EDITOR_READ, SI_ACCESS_FLAG.CONTAINER_INHERIT_ACE | SI_ACCESS_FLAG.SI_ACCESS_GENERAL)
    };

    /// <summary>
    /// Three scopes for an entry: 0 limits it to this key, CONTAINER_INHERIT_ACE adds subkeys, and
    /// adding INHERIT_ONLY_ACE applies it to subkeys only.
    /// </summary>
    private SI_INHERIT_TYPE[] siKeyInheritTypes = new SI_INHERIT_TYPE[] {
        new SI_INHERIT_TYPE(0, Resources.Strings.IDS_KEY_FOLDER),
        new SI_INHERIT_TYPE(SI_INHERIT_FLAGS.CONTAINER_INHERIT_ACE, Resources.Strings.IDS_KEY_FOLDER_SUBFOLDER),
        new SI_INHERIT_TYPE(SI_INHERIT_FLAGS.CONTAINER_INHERIT_ACE | SI_INHERIT_FLAGS.INHERIT_ONLY_ACE, Resources.Strings.IDS_KEY_SUBFOLDER_ONLY)
    };

    /// <summary>
    /// Values double as indices into _PredefinedKeyName.
    /// </summary>
    public enum PREDEFINE_KEY {
        PREDEFINE_KEY_CLASSES_ROOT = 0,
        PREDEFINE_KEY_CURRENT_USER = 1,
        PREDEFINE_KEY_LOCAL_MACHINE = 2,
        PREDEFINE_KEY_USERS = 3,
        PREDEFINE_KEY_CURRENT_CONFIG = 4
    }

    public RegistrySecurityEditor(string strKeyName,
                                  string strParentName,
                                  string strMachineName,
                                  string strPageTitle,
                                  bool bRemote,
                                  PREDEFINE_KEY PredefinedKey,
                                  bool bReadOnly,
                                  nint hWnd) {

        // Initialize reports failure as a nonzero code, either 5 for an unknown local root or an
        // exception's HResult. The constructor turns that code into a Win32Exception, so a failed
        // editor is never returned to the caller.
        nint hResult = Initialize(strKeyName, strParentName, strMachineName, strPageTitle, bRemote, PredefinedKey, bReadOnly, hWnd);
        if (hResult != IntPtr.Zero) {
            throw new Win32Exception((int)hResult); ;
        }
    }

    private nint Initialize(string strKeyName,
                            string strParentName,
                            string strMachineName,
                            string strPageTitle,
                            bool bRemote,
                            PREDEFINE_KEY PredefinedKey,
                            bool bReadOnly,
                            nint hWnd) {
        // A parent name without a key name is rejected. This keeps the rule OpenKey relies on: a
        // null key name always means the root key itself. The machine name is required even when
        // the editor is not remote.
        if (strParentName != null && strKeyName == null) {
            throw new ArgumentNullException(nameof(strKeyName));
        } if (strMachineName == null) {
            throw new ArgumentException(nameof(strMachineName));
        } if (hWnd == IntPtr.Zero) {
            throw new ArgumentException(nameof(hWnd));
        } if (strPageTitle == null) {
            throw new ArgumentException(nameof(strPageTitle));
        }

        // Auditing is turned off for this resource manager, and the handle lands in
        // m_ResourceManager.
        AuthzInitializeResourceManager(AUTHZ_RM_FLAG.AUTHZ_RM_FLAG_NO_AUDIT, 0, 0, 0, null, out m_ResourceManager);

        nint hResult = 0;

        m_strKeyName = strKeyName;
        m_strParentName = strParentName;
        m_strMachineName = strMachineName;
        m_strPageTitle = strPageTitle;
        m_bRemote = bRemote;
        m_PredefinedKey = PredefinedKey;
        m_bReadOnly = bReadOnly;
        m_hWnd = hWnd;

        m_dwFlags = SI_OBJECT_FLAGS.SI_ADVANCED |
                    SI_OBJECT_FLAGS.SI_CONTAINER | // Object has sub tree, includes child object specific page
                    SI_OBJECT_FLAGS.SI_EDIT_AUDITS | // Enable editing of audits
                    SI_OBJECT_FLAGS.SI_EDIT_EFFECTIVE | //Show Effective Permissions button
                    SI_OBJECT_FLAGS.SI_EDIT_OWNER | // Enable editing of owner
                    SI_OBJECT_FLAGS.SI_OWNER_RECURSE |
                    SI_OBJECT_FLAGS.SI_PAGE_TITLE | //object name is a title
                    SI_OBJECT_FLAGS.SI_RESET_DACL_TREE | //Show Reset permissions
                    SI_OBJECT_FLAGS.SI_RESET_SACL_TREE    //Show Reset Auditing permissions
                    ;

        // Read-only mode keeps the full flag set but adds SI_READONLY and SI_OWNER_READONLY, so
        // both the permissions and the owner are shown without being editable.
        if (m_bReadOnly == true) {
            m_dwFlags |= SI_OBJECT_FLAGS.SI_OWNER_READONLY | SI_OBJECT_FLAGS.SI_READONLY;
        }

        // The root handle is set before the name is built. For a local editor, an unknown
        // PREDEFINE_KEY stops here with 5, before SetCompleteName would index _PredefinedKeyName
        // with it.
        hResult = SetHandleToPredefinedKey();
        if (hResult != 0) {
            return hResult;
        }

        hResult = SetCompleteName();
        if (hResult != 0) {
            return hResult;
        }

        return IntPtr.Zero;
    }

    public override nint GetInheritTypes(out SI_INHERIT_TYPE[] ppInheritTypes) {
        // The same shared array is handed out on every call, and nothing is copied.
        ppInheritTypes = siKeyInheritTypes;
        return IntPtr.Zero;
    }

    public override nint GetAccessRight(nint pguidObjectType, SI_ACCESS_RIGHT_FLAG dwFlags, out SI_ACCESS[] ppAccess, ref uint pcAccesses, ref uint piDefaultAccess) {
        nint hResult = IntPtr.Zero;
        ppAccess = null;
        try {
            // Count is 12, taken from the array so that it stays in step with siKeyAccesses.
            ppAccess = siKeyAccesses;
            pcAccesses = (uint)siKeyAccesses.Length;
            piDefaultAccess = iKeyDefAccess;
        }
        catch (Exception ex) {
            hResult = ex.HResult;
        }
        return hResult;
    }

    public override nint GetObjectInformation(ref SI_OBJECT_INFO pObjectInfo) {
        nint hResult = IntPtr.Zero;
        try {
            pObjectInfo.dwFlags = m_dwFlags;
            // A null module name yields the handle of the running executable's module.
            nint hModule = GetModuleHandle(null);
            pObjectInfo.hInstance = hModule;
            // Every field comes from values stored by Initialize, and the dwFlags value includes
            // the read-only bits when they were set.
            pObjectInfo.szServerName = m_strMachineName;
            pObjectInfo.szObjectName = m_strPageTitle;
        }
        catch (Exception ex) {
            hResult = ex.HResult;
        }
        return hResult;
    }

    public override nint PropertySheetPageCallback(nint hwnd,
                                                           int uMsg,
                                                           SI_PAGE_TYPE uPage
                                                           ) {

        // PSPCB_CREATE and any other message leave m_hWndProperty unchanged. Every message returns
        // zero.
        switch ((PSPCB)uMsg) {
            case PSPCB.PSPCB_RELEASE:
            {
                m_hWndProperty = IntPtr.Zero;
            }
            break;

            case PSPCB.PSPCB_SI_INITDIALOG:
            {
                m_hWndProperty = hwnd;
            }
            break;
        }
        return IntPtr.Zero;
    }

    public override nint SetSecurity(SI_SECURITY_INFORMATION SecurityInformation, nint pSecurityDescriptor) {
        return base.SetSecurity(SecurityInformation, pSecurityDescriptor);
    }

    public override nint GetSecurity(SI_SECURITY_INFORMATION RequestInformation, nint ppSecurityDescriptor, bool fDefault) {
        nint hResult = 0;
        try {
        }
        catch (Exception ex) {
            hResult = ex.HResult;
        }
        return hResult;
    }

    // counstructs early in ctor
    private nint SetCompleteName() {
        nint hResult = IntPtr.Zero;
        try {
            // Example: remote, machine "PC1", LOCAL_MACHINE, parent "SOFTWARE", key "Foo". This
            // gives "PC1\MACHINE\SOFTWARE\Foo\". A local root key with no parent or key gives
            // "MACHINE\".
            m_strCompleteName = string.Empty;
            if (m_bRemote == true) {
                m_strCompleteName += m_strMachineName;
                m_strCompleteName += @"\";
            }
            m_strCompleteName += _PredefinedKeyName[(int)m_PredefinedKey];
            m_strCompleteName += @"\";
            // Empty and null names are both skipped, so no doubled backslash appears.
            if (string.IsNullOrEmpty(m_strParentName) == false) {
                m_strCompleteName += m_strParentName;
                m_strCompleteName += @"\";
            }
            if (string.IsNullOrEmpty(m_strKeyName) == false) {
                m_strCompleteName += m_strKeyName;
                m_strCompleteName += @"\";
            }
        }
        catch (Exception ex) {
            // An out-of-range PREDEFINE_KEY surfaces here as the index exception's HResult. That
            // can happen in remote mode, where SetHandleToPredefinedKey does not reject it.
            hResult = ex.HResult;
        }
        return hResult;
    }
    private string GetCompleteName() {
        return m_strCompleteName;
    }

    /// <summary>
    /// Builds the subkey path relative to the root, with no machine or root name. For parent
    /// "SOFTWARE" and key "Foo" it returns "SOFTWARE\Foo\". When both names are empty it returns
    /// null, because appending to a null string starts from empty.
    /// </summary>
    private string GetCompleteName1() {
        string strCompleteName = null;
        try {
            if (string.IsNullOrEmpty(m_strParentName) == false) {
                strCompleteName += m_strParentName;
                strCompleteName += @"\";
            }
            if (string.IsNullOrEmpty(m_strKeyName) == false) {
                strCompleteName += m_strKeyName;
                strCompleteName += @"\";
            }
        }
        catch (Exception) {
        }
        return strCompleteName;
    }

    private nint SetHandleToPredefinedKey() {
        nint hResult = 0;

        // Local root keys come from static properties and are never opened here, so Dispose leaves
        // them alone.
        if (m_bRemote == false) {
            switch (m_PredefinedKey) {
                case PREDEFINE_KEY.PREDEFINE_KEY_CLASSES_ROOT:
                {
                    m_hkeyPredefinedKey = Registry.ClassesRoot;
                }
                break;

                case PREDEFINE_KEY.PREDEFINE_KEY_CURRENT_USER:
                {
                    m_hkeyPredefinedKey = Models.RegistryKeyEx.CurrentUser;
                }
                break;

                case PREDEFINE_KEY.PREDEFINE_KEY_LOCAL_MACHINE:
                {
                    m_hkeyPredefinedKey = Registry.LocalMachine;
                }
                break;

                case PREDEFINE_KEY.PREDEFINE_KEY_USERS:
                {
                    m_hkeyPredefinedKey = Registry.Users;
                }
                break;

                case PREDEFINE_KEY.PREDEFINE_KEY_CURRENT_CONFIG:
                {
                    m_hkeyPredefinedKey = Registry.CurrentConfig;
                }
                break;

                default:
                {
                    hResult = 0x05;
                }
                break;
            }

        } else {
            // Remotely only LOCAL_MACHINE and USERS are opened. The other three roots, and any
            // unknown value, leave the hive null and return 0 with no root handle.
            RegistryHive? hRegistryHive = null;
            switch (m_PredefinedKey) {
                case PREDEFINE_KEY.PREDEFINE_KEY_CLASSES_ROOT:
                case PREDEFINE_KEY.PREDEFINE_KEY_CURRENT_USER:
                case PREDEFINE_KEY.PREDEFINE_KEY_CURRENT_CONFIG:
                {
                    hRegistryHive = null;
                    break;
                }

                case PREDEFINE_KEY.PREDEFINE_KEY_LOCAL_MACHINE:
                {
                    hRegistryHive = RegistryHive.LocalMachine;
                } break;

                case PREDEFINE_KEY.PREDEFINE_KEY_USERS:
                {
                    hRegistryHive = RegistryHive.Users;
                } break;
            }

            if (hRegistryHive != null) {
                try {
                    // A network or access failure is caught below. The handle is then cleared and
                    // the exception's HResult becomes the constructor's error code.
                    m_hkeyPredefinedKey = RegistryKey.OpenRemoteBaseKey((RegistryHive)hRegistryHive, m_strMachineName);
                }
                catch (Exception ex) {
                    m_hkeyPredefinedKey = null;
                    hResult = ex.HResult;
                }
            }
        }

        return hResult;
    }

    private nint WriteObjectSecurity(string pszObject, SI_SECURITY_INFORMATION si, nint pSD) {
        return IntPtr.Zero;
    }

    private nint WriteObjectSecurity(RegistryKey hkey, SI_SECURITY_INFORMATION si, nint pSD) {
        return IntPtr.Zero;
    }

    private nint SetSubKeysSecurity(RegistryKey hkey, SI_SECURITY_INFORMATION si, nint pSD, ref bool pbNotAllApplied, bool bFirstCall) {
        return IntPtr.Zero;
    }

    private nint OpenKey(RegistryKeyPermissionCheck Permission, out RegistryKey pKey) {
        nint hResult = IntPtr.Zero;
        pKey = null;
        try {
            // A null key name means the root itself, so the stored root handle is returned as is
            // rather than opened again. Otherwise the relative path from GetCompleteName1 is
            // opened under the root. A null root or a failed open is reported as an HResult rather
            // than thrown.
            if (m_strKeyName == null) {
                pKey = m_hkeyPredefinedKey;
            } else {
                string strSubKey = GetCompleteName1();
                pKey = m_hkeyPredefinedKey.OpenSubKey(strSubKey, Permission);
            }
        }
        catch (Exception ex) {
            hResult = ex.HResult;
        }
        return hResult;
    }

    public void Dispose() {
        // Only a remote root was opened by this class, so only that one is disposed.
        if (m_bRemote == true) {
            if (m_hkeyPredefinedKey != null)
                m_hkeyPredefinedKey?.Dispose();
        }
        // Releases the resource manager created in Initialize.
        AuthzFreeResourceManager(m_ResourceManager);
    }
}
