using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace RegeditSharp.Utils;

/// <summary>
/// Icons, image lists and strings that the Windows shell and modules hold. Where the shell gives
/// no stock icon, a blank placeholder of the asked size stands in.
/// </summary>
public class ShellIcon
{
    public enum SHSTOCKICONID : uint
    {
        SIID_FOLDEROPEN = 4,
        SIID_STACK = 55,
        SIID_DESKTOPPC = 94,
        SIID_MYNETWORK = 104
    }

    [Flags]
    public enum SHGSI : uint
    {
        SHGSI_SMALLICON = 0x1,
        SHGSI_ICON = 0x100
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct SHSTOCKICONINFO
    {
        public uint cbSize;
        public IntPtr hIcon;
        public int iSysIconIndex;
        public int iIcon;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szPath;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }

    public static class Win32
    {
        public const uint LOAD_LIBRARY_AS_DATAFILE = 0x2;
        public const uint IMAGE_BITMAP = 0;
        public const uint IMAGE_ICON = 1;
        public const uint LR_LOADFROMFILE = 0x10;
        public const uint LR_CREATEDIBSECTION = 0x2000;
        public const int CLR_NONE = unchecked((int)0xFFFFFFFF);
        public const uint SHGFI_ICON = 0x100;
        public const uint SHGFI_SMALLICON = 0x1;
        public const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        public const uint FILE_ATTRIBUTE_NORMAL = 0x80;

        [DllImport("comctl32.dll", SetLastError = true)]
        public static extern bool ImageList_Remove(IntPtr himl, int i);

        [DllImport("comctl32.dll", CharSet = CharSet.Unicode, EntryPoint = "ImageList_LoadImageW")]
        internal static extern IntPtr ImageList_LoadImage(IntPtr hi, IntPtr lpbmp, int cx, int cGrow, int crMask, uint uType, uint uFlags);

        [DllImport("comctl32.dll", CharSet = CharSet.Unicode, EntryPoint = "ImageList_LoadImageW")]
        internal static extern IntPtr ImageList_LoadImage(IntPtr hi, string lpbmp, int cx, int cGrow, int crMask, uint uType, uint uFlags);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        internal static extern int SHGetStockIconInfo(SHSTOCKICONID siid, SHGSI uFlags, ref SHSTOCKICONINFO psii);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHGetFileInfoW")]
        internal static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "ExtractIconExW")]
        internal static extern uint ExtractIconEx(string lpszFile, int nIconIndex, IntPtr[] phiconLarge, IntPtr[] phiconSmall, uint nIcons);

        [DllImport("user32.dll", EntryPoint = "DestroyIcon")]
        internal static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "LoadStringW")]
        internal static extern int LoadString(IntPtr hInstance, uint uID, StringBuilder lpBuffer, int nBufferMax);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "LoadLibraryExW", SetLastError = true)]
        internal static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags);

        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
        internal static extern bool FreeLibrary(IntPtr hModule);
    }

    /// <summary>
    /// A managed copy of a native icon, which is then destroyed.
    /// </summary>
    internal static Icon? TakeIcon(IntPtr hIcon)
    {
        if (hIcon == IntPtr.Zero) return null;
        var icon = (Icon)Icon.FromHandle(hIcon).Clone();
        Win32.DestroyIcon(hIcon);
        return icon;
    }

    public static Icon GetShellIcon(SHSTOCKICONID id, SHGSI flags)
    {
        var info = new SHSTOCKICONINFO { cbSize = (uint)Marshal.SizeOf(typeof(SHSTOCKICONINFO)) };
        if (Win32.SHGetStockIconInfo(id, flags, ref info) == 0 && TakeIcon(info.hIcon) is Icon icon) return icon;
        int size = flags.HasFlag(SHGSI.SHGSI_SMALLICON) ? 16 : 32;
        using var blank = new Bitmap(size, size);
        return Icon.FromHandle(blank.GetHicon());
    }

    public static Icon? GetIconFromExe(string path, int index, uint size)
    {
        var large = new IntPtr[1];
        var small = new IntPtr[1];
        if (Win32.ExtractIconEx(path, index, large, small, 1) == 0) return null;
        // The small icon fits sizes up to 16; a larger size takes the large one.
        bool isSmall = size <= 16;
        Win32.DestroyIcon(isSmall ? large[0] : small[0]);
        return TakeIcon(isSmall ? small[0] : large[0]);
    }

    public static Image? GetImageFromExe(string path, int index, bool bIsLarge = false, uint cxDesired = 0, uint cyDesired = 0)
    {
        using var icon = GetIconFromExe(path, index, bIsLarge ? 32u : Math.Max(cxDesired, cyDesired));
        return icon?.ToBitmap();
    }

    public static ImageList? GetImageListFromExe(string path, int index, int size, bool bIsLarge)
    {
        using var icon = GetIconFromExe(path, index, (uint)size);
        if (icon is null) return null;
        var list = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(size, size) };
        list.Images.Add(icon);
        return list;
    }

    /// <summary>
    /// A native image list of the bitmap (or, with bIsIcon, icon) resource of a module; zero when
    /// the module or the resource cannot be loaded.
    /// </summary>
    public static IntPtr GetImageListFromExeNative(string path, int resourceId, int size, bool bIsIcon)
    {
        IntPtr module = Win32.LoadLibraryEx(path, IntPtr.Zero, Win32.LOAD_LIBRARY_AS_DATAFILE);
        if (module == IntPtr.Zero) return IntPtr.Zero;
        try
        {
            return Win32.ImageList_LoadImage(module, new IntPtr(resourceId), size, 0, Win32.CLR_NONE, bIsIcon ? Win32.IMAGE_ICON : Win32.IMAGE_BITMAP, Win32.LR_CREATEDIBSECTION);
        }
        finally
        {
            Win32.FreeLibrary(module);
        }
    }

    /// <summary>
    /// A native image list of a bitmap file cut into square images; zero when it cannot be loaded.
    /// </summary>
    public static IntPtr GetImageListFromFile(string? module, string path, int size, bool bIsIcon)
    {
        if (size == 0)
        {
            using var bitmap = new Bitmap(path);
            size = bitmap.Height;
        }
        return Win32.ImageList_LoadImage(IntPtr.Zero, path, size, 0, Win32.CLR_NONE, bIsIcon ? Win32.IMAGE_ICON : Win32.IMAGE_BITMAP, Win32.LR_LOADFROMFILE | Win32.LR_CREATEDIBSECTION);
    }

    public static Icon? GetSmallIconFromExtension(string extension)
    {
        var info = new SHFILEINFO();
        Win32.SHGetFileInfo(extension, Win32.FILE_ATTRIBUTE_NORMAL, ref info, (uint)Marshal.SizeOf(typeof(SHFILEINFO)),
            Win32.SHGFI_ICON | Win32.SHGFI_SMALLICON | Win32.SHGFI_USEFILEATTRIBUTES);
        return TakeIcon(info.hIcon);
    }

    /// <summary>
    /// The string resource of a module, as "@module,-id" registry values name them; null when
    /// there is none.
    /// </summary>
    public static string? LoadTextNativeFromResource(string modulePath, int resourceId)
    {
        IntPtr module = Win32.LoadLibraryEx(modulePath, IntPtr.Zero, Win32.LOAD_LIBRARY_AS_DATAFILE);
        if (module == IntPtr.Zero) return null;
        try
        {
            var buffer = new StringBuilder(1024);
            return Win32.LoadString(module, (uint)resourceId, buffer, buffer.Capacity) > 0 ? buffer.ToString() : null;
        }
        finally
        {
            Win32.FreeLibrary(module);
        }
    }
}
