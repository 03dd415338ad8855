/*
 * Works out the app theme from the current user's registry and applies it to menus and window
 * frames. CurrentTheme prefers a per-app value under the Regedit applet key, which ForcedAppTheme
 * reads and writes. When that value is absent, it falls back to the system Personalize setting.
 * GetColor turns a theme into one of two colors for the SetTheme menu extensions, and
 * UseImmersiveDarkMode asks DWM for a dark title bar where the build supports it.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using RegeditSharp.Models;

namespace RegeditSharp.Utils;

internal static class ThemeUtils
{
	private const string AppsUseLightTheme = "AppsUseLightTheme";
	private const int DWMWA_USE_IMMERSIVE_DARK_MODE_BEFORE_20H1 = 19;
	private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;

	private const int DWMWA_MICA_EFFECT = 1029;
	
	[DllImport("dwmapi.dll")]
	private static extern int DwmSetWindowAttribute(nint hwnd, int attr, ref int attrValue, int attrSize);
	public static Theme CurrentSystemAppTheme
	{
		get
		{
			Theme result = Theme.Light;
			using var key = RegistryKeyEx.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Themes\Personalize");
			// A missing key or value (default 1) leaves Light; only a stored 0 selects Dark.
			if (key is not null && (int)key.GetValue(AppsUseLightTheme, 1) == 0)
			{
				result = Theme.Dark;
			}
			return result;
		}
	}

	public static Theme ForcedAppTheme
	{
		get
		{
			var result = Theme.None;
			using var key = RegistryKeyEx.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Applets\Regedit");
			if (key is not null && key.GetValue(AppsUseLightTheme, null) is not null)
			{
				// A stored 0 casts to Theme.None and so means Dark; 1 or any other number gives
				// Light.
				result = (Theme)key.GetValue(AppsUseLightTheme, 1) == Theme.None ? Theme.Dark : Theme.Light;
			}
			return result;
		}
		set
		{
			var pTheme = value;
			using var key = RegistryKeyEx.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Applets\Regedit", true);
			{
				if (key is null) return;
				switch (pTheme)
				{
					case Theme.None:
						// Removing the value, with no error if it is already gone, makes the
						// getter report None so CurrentTheme follows the system.
						key.DeleteValue(AppsUseLightTheme, false);
						break;
					case Theme.Dark:
						key.SetValue(AppsUseLightTheme, 0);
						break;
					case Theme.Light:
						key.SetValue(AppsUseLightTheme, 1);
						break;
				}
			}
		}
	}
	public static Theme CurrentTheme => ForcedAppTheme is Theme.None ? CurrentSystemAppTheme : ForcedAppTheme;
	public static Color GetColor(Theme pTheme, Color lightColor, Color darkColor)
	{
		// Any theme other than Light, including None, yields the dark color.
		var result = darkColor;
		if (pTheme == Theme.Light)
		{
			result = lightColor;
		}
		return result;
	}
	public enum Theme
	{
		None,
		Light,
		Dark
	}
	public static void SetTheme(this System.Windows.Forms.MenuStrip pStrip, Theme pTheme)
	{
		// Only ToolStripMenuItem entries are kept at each level, so separators and other item
		// types are left unchanged.
		foreach (var item in pStrip.Items.Cast<System.Windows.Forms.ToolStripItem>().Where(a => a is System.Windows.Forms.ToolStripMenuItem).Cast<System.Windows.Forms.ToolStripMenuItem>()
			.SelectRecursive(a => a.DropDownItems.Cast<System.Windows.Forms.ToolStripItem>().Where(b => b is System.Windows.Forms.ToolStripMenuItem).Cast<System.Windows.Forms.ToolStripMenuItem>()))
		{
			item.ForeColor = ThemeUtils.GetColor(pTheme, System.Drawing.Color.Black, System.Drawing.Color.White);
		}
	}

	public static void SetTheme(this System.Windows.Forms.ContextMenuStrip pStrip, Theme pTheme)
	{
		foreach (var item in pStrip.Items.Cast<System.Windows.Forms.ToolStripItem>().Where(a => a is System.Windows.Forms.ToolStripMenuItem).Cast<System.Windows.Forms.ToolStripMenuItem>()
			.SelectRecursive(a => a.DropDownItems.Cast<System.Windows.Forms.ToolStripItem>().Where(b => b is System.Windows.Forms.ToolStripMenuItem).Cast<System.Windows.Forms.ToolStripMenuItem>()))
		{
			item.ForeColor = ThemeUtils.GetColor(pTheme, System.Drawing.Color.Black, System.Drawing.Color.White);
			// Mono's WinForms does not hand the menu's renderer on to its drop-downs.
			if (item.HasDropDownItems) item.DropDown.Renderer = pStrip.Renderer;
		}
	}
	public static bool UseImmersiveDarkMode(IntPtr handle, bool enabled)
	{
        if (IsWindows10OrGreater(17763))
        {
            // Builds 17763 to 18984 take attribute 19; 18985 and later take 20.
            var attribute = DWMWA_USE_IMMERSIVE_DARK_MODE_BEFORE_20H1;
            if (IsWindows10OrGreater(18985))
            {
                attribute = DWMWA_USE_IMMERSIVE_DARK_MODE;
            }
            var useImmersiveDarkMode = enabled ? 1 : 0;
			
			// True only when DWM returns zero, meaning success.
			return DwmSetWindowAttribute(handle, attribute, ref useImmersiveDarkMode, sizeof(int)) == 0;
        }
        return false;
    }
	private static bool IsWindows10OrGreater(int build = -1)
	{
		// With the default build of -1, any Windows 10 or later passes the build check.
		if (Environment.OSVersion.Version.Major < 10) return false;

		return Environment.OSVersion.Version.Build >= build;
	}
}
