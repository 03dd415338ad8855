using System.ComponentModel;
using System.Runtime.InteropServices;
using RegeditSharp.Utils;

namespace RegeditSharp.Security;

/// <summary>
/// Opens Windows' permissions dialog (aclui) on a security model.
/// </summary>
internal static class ACLWrapper
{
    [DllImport("aclui.dll", SetLastError = true)]
    private static extern bool EditSecurity(IntPtr hwndOwner, ISecurityInformation psi);

    public static void EditACLSecurity(RegistrySecurityModel model, IntPtr hWndOwner)
    {
        if (!EditSecurity(hWndOwner, model)) throw new Win32Exception(Marshal.GetLastWin32Error());
    }
}
