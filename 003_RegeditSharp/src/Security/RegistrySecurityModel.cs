using System.Runtime.InteropServices;
using System.Security.AccessControl;
using Microsoft.Win32;
using RegeditSharp.Models;
using RegeditSharp.Utils;

namespace RegeditSharp.Security;

/// <summary>
/// The security of one registry key as the ACL editor sees it: the key's name and root come from
/// RegistrySecurityEditor, its descriptor is read from and written to the key itself.
/// </summary>
internal class RegistrySecurityModel : RegistrySecurityEditor, IDisposable
{
    public new enum PREDEFINE_KEY
    {
        HKEY_CLASSES_ROOT = 0,
        HKEY_CURRENT_USER = 1,
        HKEY_LOCAL_MACHINE = 2,
        HKEY_USERS = 3,
        HKEY_CURRENT_CONFIG = 4
    }

    // ACCESS_SYSTEM_SECURITY, which the audit entries (SACL) are written with.
    private const RegistryRights AccessSystemSecurity = (RegistryRights)0x01000000;

    private readonly RegistryKeyEx _Key;

    public RegistrySecurityModel(RegistryKeyEx key, string keyName, string parentPath, string machineName, string pageTitle, bool isRemote,
        PREDEFINE_KEY predefinedKey, bool isReadOnly, IntPtr hWnd)
        : base(keyName, parentPath, machineName, pageTitle, isRemote, (RegistrySecurityEditor.PREDEFINE_KEY)(int)predefinedKey, isReadOnly, hWnd)
    {
        _Key = key;
    }

    public override nint GetSecurity(SI_SECURITY_INFORMATION RequestInformation, nint ppSecurityDescriptor, bool fDefault)
    {
        try
        {
            // The editor frees the descriptor with LocalFree, which takes what AllocHGlobal gives.
            byte[] descriptor = _Key.GetAccessControl().GetSecurityDescriptorBinaryForm();
            IntPtr copy = Marshal.AllocHGlobal(descriptor.Length);
            Marshal.Copy(descriptor, 0, copy, descriptor.Length);
            Marshal.WriteIntPtr(ppSecurityDescriptor, copy);
            return IntPtr.Zero;
        }
        catch (Exception ex)
        {
            return ex.HResult;
        }
    }

    public override nint SetSecurity(SI_SECURITY_INFORMATION SecurityInformation, nint pSecurityDescriptor)
    {
        try
        {
            var descriptor = new RawSecurityDescriptor(ReadDescriptor(pSecurityDescriptor), 0);
            byte[] binary = new byte[descriptor.BinaryLength];
            descriptor.GetBinaryForm(binary, 0);
            // Each SI_SECURITY_INFORMATION flag names its section; their values differ.
            var sections = new[] { (SI_SECURITY_INFORMATION.OWNER_SECURITY_INFORMATION, AccessControlSections.Owner), (SI_SECURITY_INFORMATION.GROUP_SECURITY_INFORMATION, AccessControlSections.Group),
                (SI_SECURITY_INFORMATION.DACL_SECURITY_INFORMATION, AccessControlSections.Access), (SI_SECURITY_INFORMATION.SACL_SECURITY_INFORMATION, AccessControlSections.Audit) }
                .Where(a => SecurityInformation.HasFlag(a.Item1)).Aggregate(AccessControlSections.None, (a, b) => a | b.Item2);
            var security = new RegistrySecurity();
            security.SetSecurityDescriptorBinaryForm(binary, sections);
            // The tree's key may write values, not security: the key is opened again with the
            // rights that the sections written need.
            var rights = RegistryRights.ReadPermissions
                | (sections.HasFlag(AccessControlSections.Access) ? RegistryRights.ChangePermissions : 0)
                | ((sections & (AccessControlSections.Owner | AccessControlSections.Group)) != 0 ? RegistryRights.TakeOwnership : 0)
                | (sections.HasFlag(AccessControlSections.Audit) ? AccessSystemSecurity : 0);
            using var key = RegistryItemKey.OpenSubKeySymLink(_Key, string.Empty, RegistryKeyPermissionCheck.Default, rights);
            key.SetAccessControl(security);
            return base.SetSecurity(SecurityInformation, pSecurityDescriptor);
        }
        catch (Exception ex)
        {
            return ex.HResult;
        }
    }

    [DllImport("advapi32.dll", EntryPoint = "GetSecurityDescriptorLength")]
    private static extern int GetSecurityDescriptorLength(IntPtr pSecurityDescriptor);

    private static byte[] ReadDescriptor(IntPtr pSecurityDescriptor)
    {
        byte[] binary = new byte[GetSecurityDescriptorLength(pSecurityDescriptor)];
        Marshal.Copy(pSecurityDescriptor, binary, 0, binary.Length);
        return binary;
    }
}
