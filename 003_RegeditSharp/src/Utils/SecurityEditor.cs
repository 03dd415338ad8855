using System.Runtime.InteropServices;

namespace RegeditSharp.Utils;

[Flags]
public enum SI_OBJECT_FLAGS : uint
{
    SI_EDIT_OWNER = 0x1,
    SI_EDIT_AUDITS = 0x2,
    SI_CONTAINER = 0x4,
    SI_READONLY = 0x8,
    SI_ADVANCED = 0x10,
    SI_OWNER_READONLY = 0x40,
    SI_OWNER_RECURSE = 0x100,
    SI_PAGE_TITLE = 0x800,
    SI_RESET_DACL_TREE = 0x4000,
    SI_RESET_SACL_TREE = 0x8000,
    SI_EDIT_EFFECTIVE = 0x20000
}

[Flags]
public enum SI_ACCESS_FLAG : uint
{
    CONTAINER_INHERIT_ACE = 0x2,
    SI_ACCESS_SPECIFIC = 0x10000,
    SI_ACCESS_GENERAL = 0x20000
}

[Flags]
public enum SI_ACCESS_MASK : uint
{
    KEY_QUERY_VALUE = 0x1,
    KEY_SET_VALUE = 0x2,
    KEY_CREATE_SUB_KEY = 0x4,
    KEY_ENUMERATE_SUB_KEYS = 0x8,
    KEY_NOTIFY = 0x10,
    KEY_CREATE_LINK = 0x20,
    DELETE = 0x10000,
    READ_CONTROL = 0x20000,
    WRITE_DAC = 0x40000,
    WRITE_OWNER = 0x80000,
    KEY_READ = KEY_QUERY_VALUE | KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY | READ_CONTROL,
    KEY_ALL_ACCESS = KEY_SET_VALUE | KEY_CREATE_SUB_KEY | KEY_CREATE_LINK | DELETE | KEY_READ | WRITE_DAC | WRITE_OWNER
}

[Flags]
public enum SI_INHERIT_FLAGS : uint
{
    CONTAINER_INHERIT_ACE = 0x2,
    INHERIT_ONLY_ACE = 0x8
}

[Flags]
public enum SI_ACCESS_RIGHT_FLAG : uint
{
    SI_EDIT_AUDITS = 0x2,
    SI_ADVANCED = 0x10,
    SI_EDIT_PROPERTIES = 0x80
}

public enum SI_PAGE_TYPE
{
    SI_PAGE_PERM = 0,
    SI_PAGE_ADVPERM,
    SI_PAGE_AUDIT,
    SI_PAGE_OWNER,
    SI_PAGE_EFFECTIVE
}

[Flags]
public enum SI_SECURITY_INFORMATION : uint
{
    OWNER_SECURITY_INFORMATION = 0x1,
    GROUP_SECURITY_INFORMATION = 0x2,
    DACL_SECURITY_INFORMATION = 0x4,
    SACL_SECURITY_INFORMATION = 0x8
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct SI_ACCESS
{
    public IntPtr pguid;
    public SI_ACCESS_MASK mask;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string pszName;
    public SI_ACCESS_FLAG dwFlags;

    public SI_ACCESS(SI_ACCESS_MASK mask, string name, SI_ACCESS_FLAG flags)
    {
        pguid = IntPtr.Zero;
        this.mask = mask;
        pszName = name;
        dwFlags = flags;
    }
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct SI_INHERIT_TYPE
{
    public IntPtr pguid;
    public SI_INHERIT_FLAGS dwFlags;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string pszName;

    public SI_INHERIT_TYPE(SI_INHERIT_FLAGS flags, string name)
    {
        pguid = IntPtr.Zero;
        dwFlags = flags;
        pszName = name;
    }
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct SI_OBJECT_INFO
{
    public SI_OBJECT_FLAGS dwFlags;
    public nint hInstance;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string szServerName;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string szObjectName;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string szPageTitle;
    public Guid guidObjectType;
}

[StructLayout(LayoutKind.Sequential)]
public struct GENERIC_MAPPING
{
    public uint GenericRead;
    public uint GenericWrite;
    public uint GenericExecute;
    public uint GenericAll;
}

/// <summary>
/// Windows' ISecurityInformation, through which the ACL editor (aclui) reads and writes an
/// object's security.
/// </summary>
[ComImport, Guid("965FC360-16FF-11d0-91CB-00AA00BBB723"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ISecurityInformation
{
    [PreserveSig] int GetObjectInformation(ref SI_OBJECT_INFO pObjectInfo);
    [PreserveSig] int GetSecurity(SI_SECURITY_INFORMATION RequestedInformation, out IntPtr ppSecurityDescriptor, [MarshalAs(UnmanagedType.Bool)] bool fDefault);
    [PreserveSig] int SetSecurity(SI_SECURITY_INFORMATION SecurityInformation, IntPtr pSecurityDescriptor);
    [PreserveSig] int GetAccessRights(IntPtr pguidObjectType, SI_ACCESS_RIGHT_FLAG dwFlags, out IntPtr ppAccess, out uint pcAccesses, out uint piDefaultAccess);
    [PreserveSig] int MapGeneric(IntPtr pguidObjectType, IntPtr pAceFlags, ref uint pMask);
    [PreserveSig] int GetInheritTypes(out IntPtr ppInheritTypes, out uint pcInheritTypes);
    [PreserveSig] int PropertySheetPageCallback(IntPtr hwnd, uint uMsg, SI_PAGE_TYPE uPage);
}

/// <summary>
/// The managed side of ISecurityInformation: a subclass tells what the object is, its access
/// rights and its security; this base hands them to the ACL editor in its own layout.
/// </summary>
public abstract class SecurityEditor : ISecurityInformation
{
    protected const int E_NOTIMPL = unchecked((int)0x80004001);
    private IntPtr _AccessRights;
    private IntPtr _InheritTypes;

    public virtual nint GetObjectInformation(ref SI_OBJECT_INFO pObjectInfo) => E_NOTIMPL;

    public virtual nint GetSecurity(SI_SECURITY_INFORMATION RequestInformation, nint ppSecurityDescriptor, bool fDefault) => E_NOTIMPL;

    public virtual nint SetSecurity(SI_SECURITY_INFORMATION SecurityInformation, nint pSecurityDescriptor) => IntPtr.Zero;

    public virtual nint GetAccessRight(nint pguidObjectType, SI_ACCESS_RIGHT_FLAG dwFlags, out SI_ACCESS[] ppAccess, ref uint pcAccesses, ref uint piDefaultAccess)
    {
        ppAccess = null;
        return E_NOTIMPL;
    }

    public virtual nint GetInheritTypes(out SI_INHERIT_TYPE[] ppInheritTypes)
    {
        ppInheritTypes = null;
        return E_NOTIMPL;
    }

    public virtual nint PropertySheetPageCallback(nint hwnd, int uMsg, SI_PAGE_TYPE uPage) => IntPtr.Zero;

    /// <summary>
    /// The editor reads the arrays it is given while it is open, so each stays allocated for the
    /// object's life.
    /// </summary>
    private static IntPtr ToNative<T>(T[] items, ref IntPtr buffer) where T : struct
    {
        int size = Marshal.SizeOf(typeof(T));
        if (buffer == IntPtr.Zero) buffer = Marshal.AllocHGlobal(size * items.Length);
        for (int i = 0; i < items.Length; i++) Marshal.StructureToPtr(items[i], buffer + i * size, false);
        return buffer;
    }

    int ISecurityInformation.GetObjectInformation(ref SI_OBJECT_INFO pObjectInfo) => (int)GetObjectInformation(ref pObjectInfo);

    int ISecurityInformation.GetSecurity(SI_SECURITY_INFORMATION RequestedInformation, out IntPtr ppSecurityDescriptor, bool fDefault)
    {
        // The subclass writes the descriptor it allocates through this pointer.
        IntPtr cell = Marshal.AllocHGlobal(IntPtr.Size);
        try
        {
            Marshal.WriteIntPtr(cell, IntPtr.Zero);
            int result = (int)GetSecurity(RequestedInformation, cell, fDefault);
            ppSecurityDescriptor = Marshal.ReadIntPtr(cell);
            return result;
        }
        finally
        {
            Marshal.FreeHGlobal(cell);
        }
    }

    int ISecurityInformation.SetSecurity(SI_SECURITY_INFORMATION SecurityInformation, IntPtr pSecurityDescriptor) => (int)SetSecurity(SecurityInformation, pSecurityDescriptor);

    int ISecurityInformation.GetAccessRights(IntPtr pguidObjectType, SI_ACCESS_RIGHT_FLAG dwFlags, out IntPtr ppAccess, out uint pcAccesses, out uint piDefaultAccess)
    {
        pcAccesses = 0;
        piDefaultAccess = 0;
        int result = (int)GetAccessRight(pguidObjectType, dwFlags, out SI_ACCESS[] access, ref pcAccesses, ref piDefaultAccess);
        if (result == 0 && access is not null) ToNative(access, ref _AccessRights);
        ppAccess = _AccessRights;
        return result;
    }

    int ISecurityInformation.MapGeneric(IntPtr pguidObjectType, IntPtr pAceFlags, ref uint pMask)
    {
        // GENERIC_READ, GENERIC_WRITE, GENERIC_EXECUTE and GENERIC_ALL as a registry key has them.
        const uint GENERIC_READ = 0x80000000, GENERIC_WRITE = 0x40000000, GENERIC_EXECUTE = 0x20000000, GENERIC_ALL = 0x10000000;
        var mapping = new GENERIC_MAPPING { GenericRead = 0x20019, GenericWrite = 0x20006, GenericExecute = 0x20019, GenericAll = 0xF003F };
        if ((pMask & GENERIC_READ) != 0) pMask = (pMask & ~GENERIC_READ) | mapping.GenericRead;
        if ((pMask & GENERIC_WRITE) != 0) pMask = (pMask & ~GENERIC_WRITE) | mapping.GenericWrite;
        if ((pMask & GENERIC_EXECUTE) != 0) pMask = (pMask & ~GENERIC_EXECUTE) | mapping.GenericExecute;
        if ((pMask & GENERIC_ALL) != 0) pMask = (pMask & ~GENERIC_ALL) | mapping.GenericAll;
        return 0;
    }

    int ISecurityInformation.GetInheritTypes(out IntPtr ppInheritTypes, out uint pcInheritTypes)
    {
        int result = (int)GetInheritTypes(out SI_INHERIT_TYPE[] types);
        pcInheritTypes = result == 0 && types is not null ? (uint)types.Length : 0;
        ppInheritTypes = pcInheritTypes > 0 ? ToNative(types, ref _InheritTypes) : IntPtr.Zero;
        return result;
    }

    int ISecurityInformation.PropertySheetPageCallback(IntPtr hwnd, uint uMsg, SI_PAGE_TYPE uPage) => (int)PropertySheetPageCallback(hwnd, (int)uMsg, uPage);
}
