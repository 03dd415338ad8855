/*
 * Declares uxtheme's SetWindowTheme, which sets the visual style used by a window handle.
 */
using System;
using System.Runtime.InteropServices;

namespace RegeditSharp.Shared;

internal class PInvoke
{
    [DllImport ("uxtheme.dll", CharSet = CharSet.Auto)]
    public static extern int SetWindowTheme(IntPtr hWnd, string subAppName,
    string subIdList);
}
