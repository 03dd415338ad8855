/*
 * Applies the light or dark theme to the editor's child controls and builds the extra text and
 * icon shown beside each registry tree node. When the tree view asks for more text,
 * GetMoreInfoOnNode wraps the node's native key handle and passes it to GetMoreInfo. GetMoreInfo
 * gathers strings from default and program-name values, SID translation, resource references, BCD
 * help and CLSID lookups, each gated by a flag in EnhancementsRegistry, and joins them. Icons are
 * resolved through FindIcon, then TryLoadIcon, then ParseCommandLine and LoadIcon, falling back to
 * packaged-app, PATH, protocol-handler and folder lookups, with per-extension shell icons kept in
 * a shared static cache. Node selection flows through OnAfterSelectNode, which refreshes the path
 * box, breadcrumb, context menu and values list.
 */
using System.Data;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;
using Constants = RegeditSharp.Shared.Constants;
using Microsoft.Win32;
using RegeditSharp.Controls;
using RegeditSharp.Models;
using RegeditSharp.Properties;
using RegeditSharp.Renderers;
using RegeditSharp.Shared;
using RegeditSharp.Utils;

// ReSharper disable BitwiseOperatorOnEnumWithoutFlags
namespace RegeditSharp;

public partial class RegistryEditorForm : UserControl
{
    /// <summary>
    /// Light mode uses system colors and dark mode uses fixed dark greys. The breadcrumb, toolbar
    /// and both context menus must already use MyToolStripThemeRenderer, because the casts below
    /// throw InvalidCastException for any other renderer.
    /// </summary>
    internal void SetTheme(ThemeUtils.Theme pTheme)
    {
        this.toolStrip1.ImageList = (pTheme == ThemeUtils.Theme.Light ? this.imageListNav : this.imageListNavDark);
        //set the color for the my virtual treeview 
        this.myVirtualTreeView1.SetTheme(pTheme);
        this.ctlListViewValues.SetTheme(pTheme);
        this.panelTreeViewHost.BackColor = ThemeUtils.GetColor(pTheme, SystemColors.Window, Color.FromArgb(25, 25, 25));
        this.panelListViewHost.BackColor = ThemeUtils.GetColor(pTheme, SystemColors.Window, Color.FromArgb(32, 32, 32));
        this.splitContainer1.BackColor = ThemeUtils.GetColor(pTheme, SystemColors.ControlLight, Color.FromArgb(43, 43, 43));
        this.panel2.BackColor = ThemeUtils.GetColor(pTheme, Constants.ActiveBorderLight, Constants.ActiveBorderDark);
        this.BackColor = ThemeUtils.GetColor(pTheme, SystemColors.Window, Color.FromArgb(255, 25, 25, 25));
        this.ctlBreadcrumb.BackColor = ThemeUtils.GetColor(pTheme, SystemColors.Window, Color.FromArgb(255, 25, 25, 25));
        this.ctlBreadcrumb.ForeColor = ThemeUtils.GetColor(pTheme, SystemColors.WindowText, Color.White);
        this.ctlTextBoxPath.BackColor = ThemeUtils.GetColor(pTheme, SystemColors.Window, Color.FromArgb(255, 25, 25, 25));
        this.ctlTextBoxPath.ForeColor = ThemeUtils.GetColor(pTheme, SystemColors.WindowText, Color.White);
        this.panel4.BackColor = ThemeUtils.GetColor(pTheme, SystemColors.Window, Color.FromArgb(255, 25, 25, 25));
        //set color breadcrumb label
        this.UpdateBreadCrumb(this.ctlTextBoxPath.Text);
        // Each renderer keeps its own theme state, so all four must be told separately; the
        // ThemeUtils calls then restyle the menu items themselves.
        var localSettingsRenderer = (MyToolStripThemeRenderer)this.ctlBreadcrumb.Renderer;
        localSettingsRenderer.SetTheme(pTheme);
        var localSettingsRenderer2 = (MyToolStripThemeRenderer)this.toolStrip1.Renderer;
        localSettingsRenderer2.SetTheme(pTheme);
        var myTheme3 = (MyToolStripThemeRenderer)this.ContextMenuTreeView.Renderer;
        myTheme3.SetTheme(pTheme);
        var myTheme4 = (MyToolStripThemeRenderer)this.ContextMenuValues.Renderer;
        myTheme4.SetTheme(pTheme);
        ThemeUtils.SetTheme(this.ContextMenuTreeView, pTheme);
        ThemeUtils.SetTheme(this.ContextMenuValues, pTheme);
        // In light mode ResetForeColor restores the control's default, so switching back from dark
        // leaves no leftover violet.
        if (pTheme == ThemeUtils.Theme.Dark)
        {
            this.progressBarLoading.ForeColor = Color.Violet;
        }
        else
        {
            this.progressBarLoading.ResetForeColor();
        }
    }

    /// <summary>
    /// Answers the tree view's request for extra node text and icon, but only for nodes under the
    /// local computer. The node's Tag holds a native key handle, and IntPtr.Zero means the key has
    /// not been opened yet. The second check covers a node that still has no handle after LoadItem,
    /// so GetMoreInfo is never called without a key.
    /// </summary>
    private void GetMoreInfoOnNode(MyVirtualTreeView tv, MyVirtualTreeView.MyVirtualTreeViewMoreTextArgs e)
    {
        if (this.IsCurrentNodeLocalComputer(e.Node))
        {
            if (e.Node.Tag == IntPtr.Zero)
            {
                e.Node.LoadItem(tv);
            }

            if (e.Node.Tag != IntPtr.Zero)
            {
                // ownsHandle is false, so disposing this wrapper never closes the handle; the tree
                // node keeps ownership of it.
                var safeRegistryHandle = new Microsoft.Win32.SafeHandles.SafeRegistryHandle(e.Node.Tag, false);
                var vCurrentRegEx = RegistryItemKey.FromHandle(safeRegistryHandle, Constants.Computer);
                string sRegFullPath = e.Node.GetFullPath(tv, true);
                Icon ico;
                string moreText;
                RegistryEditorForm.GetMoreInfo(this.EnhancementsRegistry, sRegFullPath, vCurrentRegEx, e.NodeText, out ico, out moreText);
                e.IsFavorite = this.IsFavorite(sRegFullPath);
                e.Icon = ico;
                e.MoreText = moreText;
            }
        }
    }

    /// <summary>
    /// Read from the parent form on every call, so flags toggled there apply to the next node that
    /// is queried.
    /// </summary>
    private EnhancementsRegistry EnhancementsRegistry => MdiParent.EnhancementsRegistry;

    /// <summary>
    /// Pieces are added in a fixed order: default value, first program-name value, SID account,
    /// localized node name, BCD help, CLSID or icon data, then last write time. The whole body is
    /// inside one try, so an exception stops gathering, but whatever was already collected is still
    /// joined. For example, with ShowDefaultValue and ShowProgramInfo set, a default of "Notepad"
    /// and a DisplayName of "Text Editor" give "Notepad - Text Editor".
    /// </summary>
    public static void GetMoreInfo(EnhancementsRegistry pEnhancementsRegistry, string sRegFullPath, RegistryKeyEx vReg, string sNodeText, out Icon ico, out string szMoreText)
    {
        ico = null;
        szMoreText = null;
        var lstExtraInfo = new List<string>();
        try
        {
            // valueAsString starts as the default value but is overwritten when a program-name
            // value is found. The GUID checks further down therefore test that value rather than
            // the default.
            var value = vReg?.GetValue(null, false);
            var valueAsString = value as string;
            if (pEnhancementsRegistry.HasFlag(EnhancementsRegistry.ShowDefaultValue))
            {
                lstExtraInfo.Add(valueAsString);
            }

            // Order matters: the break takes only the first name that exists on the key. For
            // example, a key with both DisplayName and ProductName shows only DisplayName.
            string[] array = { nameof(RegNameEnum.DisplayName), nameof(RegNameEnum.ProductName), nameof(RegNameEnum.DeviceDesc), "SystemProductName",  nameof(RegNameEnum.ProviderName), nameof(RegNameEnum.NeutralName) };
            if (pEnhancementsRegistry.HasFlag(EnhancementsRegistry.ShowProgramInfo))
            {
                foreach (var regName in array)
                {
                    value = vReg?.GetValue(regName, false);
                    if (value != null)
                    {
                        valueAsString = value as string;
                        // A value such as an "@"-prefixed resource reference is replaced by its
                        // loaded text; otherwise the raw string is shown.
                        if (TryGetLocalizedResource(pEnhancementsRegistry, valueAsString, out var localizedValue))
                        {
                            lstExtraInfo.Add(localizedValue);
                        }
                        else
                        {
                            lstExtraInfo.Add(valueAsString);
                        }
                        break;
                    }
                }
            }
            //Check if we're in special path
            sNodeText = sNodeText?.Trim();
            // The text must start with "S-" and match regexSID before Translate is attempted. A
            // SID that cannot be mapped to an account throws, and the empty catch simply leaves
            // the account name out.
            if (pEnhancementsRegistry.HasFlag(EnhancementsRegistry.ShowSID))
            {
                if (sNodeText?.StartsWith("S-", StringComparison.OrdinalIgnoreCase) == true && regexSID.Match(sNodeText).Success)
                {
                    try
                    {
                        var sid = new SecurityIdentifier(sNodeText);
                        IdentityReference acct = sid.Translate(typeof(NTAccount));
                        lstExtraInfo.Add(acct.Value);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // The node name itself can be a resource reference, so it gets the same localization
            // as the values.
            if (TryGetLocalizedResource(pEnhancementsRegistry, sNodeText, out var localizedString))
            {
                lstExtraInfo.Add(localizedString);
            }
            // The help text is optional; the title is added on its own when no text comes back.
            if (pEnhancementsRegistry.HasFlag(EnhancementsRegistry.ShowBCD) && BCDUtils.TryGetHelpFromRegistryPathGuid(sRegFullPath, out string title, out string text))
            {
                lstExtraInfo.Add(title);
                if (!string.IsNullOrEmpty(text))
                {
                    lstExtraInfo.Add(text);
                }
            }

            // There are three cases. If the node name is a GUID and no string value was found,
            // that GUID is looked up under HKCR\CLSID. If the value string is a GUID, that one is
            // looked up instead. Otherwise an icon is searched from the key itself. ToString("B")
            // gives the braced form, e.g. {00000000-0000-0000-0000-000000000000}.
            if (string.IsNullOrEmpty(valueAsString) && Guid.TryParse(sNodeText, out var ctlPath))
            {
                // OpenSubKey yields null when the CLSID is not registered; the using declaration
                // disposes the key at the end of this block.
                using var temp = new RegistryKeyEx(Microsoft.Win32.Registry.ClassesRoot).OpenSubKey("CLSID\\" + ctlPath.ToString("B"));
                if (temp != null)
                {
                    try
                    {
                        if (pEnhancementsRegistry.HasFlag(EnhancementsRegistry.ShowDefaultValue))
                        {
                            lstExtraInfo.Add(temp.GetValue("", false) as string);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    if (pEnhancementsRegistry.HasFlag(EnhancementsRegistry.ShowIcon))
                    {
                        ico = FindIcon(temp);
                    }
                }
                else if (pEnhancementsRegistry.HasFlag(EnhancementsRegistry.ShowBCD) && BCDUtils.TryGetResourceFromGuid(ctlPath, out var result))
                {
                    lstExtraInfo.Add(result);
                }
            }
            else if (!string.IsNullOrEmpty(valueAsString) && Guid.TryParse(valueAsString, out ctlPath))
            {
                // Same lookup as above, but keyed by the value's GUID rather than the node name.
                using var temp = new RegistryKeyEx(Microsoft.Win32.Registry.ClassesRoot).OpenSubKey("CLSID\\" + ctlPath.ToString("B"));
                if (temp != null)
                {
                    try
                    {
                        if (pEnhancementsRegistry.HasFlag(EnhancementsRegistry.ShowDefaultValue))
                        {
                            lstExtraInfo.Add(temp.GetValue("", false) as string);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    if (pEnhancementsRegistry.HasFlag(EnhancementsRegistry.ShowIcon))
                    {
                        ico = FindIcon(temp);
                    }
                }
                else if (pEnhancementsRegistry.HasFlag(EnhancementsRegistry.ShowBCD) && BCDUtils.TryGetResourceFromGuid(ctlPath, out var pResource))
                {
                    lstExtraInfo.Add(pResource);
                }
            }
            else
            {
                // Multi-string data separated by '\0' contributes only its first entry; for
                // example "a.dll\0b.dll" becomes "a.dll".
                var str = valueAsString ?? sNodeText;
                if (str.Contains('\0'))
                {
                    str = str.Split('\0').FirstOrDefault();
                }

                if (pEnhancementsRegistry.HasFlag(EnhancementsRegistry.ShowIcon))
                {
                    ico = FindIcon(vReg, str);
                }
            }
            // Last icon attempt for GUID-named nodes. Passing the node name as the fallback also
            // lets FindIcon try it as an MSI product code.
            if (ico == null && pEnhancementsRegistry.HasFlag(EnhancementsRegistry.ShowIcon) && Guid.TryParse(sNodeText, out var ctlPath2))
            {
                ico = FindIcon(vReg, sNodeText);
            }

            // "G" is the current culture's short date with long time.
            if (pEnhancementsRegistry.HasFlag(EnhancementsRegistry.ShowDate))
            {
                var lastWriteTime = vReg == null ? default(DateTime?) : vReg.GetLastWriteTime();
                if (lastWriteTime.HasValue)
                {
                    lstExtraInfo.Add(lastWriteTime.Value.ToString("G"));
                }
            }
        }
        catch (Exception)
        {
        }

        // Null and empty entries are dropped, so ["Foo", null, "", "Bar"] becomes "Foo - Bar". An
        // empty list yields an empty string, not null.
        szMoreText = string.Join(" - ", lstExtraInfo.Where(a => !string.IsNullOrEmpty(a)));
    }

    /// <summary>
    /// Works only when ShowLocalizedText is set and the text starts with "@". The first pattern
    /// supplies a DLL path in group 1, with environment variables expanded, and a numeric resource
    /// id in group 2. True is returned whenever the pattern matches, whatever
    /// LoadTextNativeFromResource returns. The INF-style pattern returns its group 3 text directly,
    /// without loading anything.
    /// </summary>
    private static bool TryGetLocalizedResource(EnhancementsRegistry pEnhancementsRegistry, string sNodeText, out string pLocalizedString)
    {
        pLocalizedString = null;
        if (pEnhancementsRegistry.HasFlag(EnhancementsRegistry.ShowLocalizedText) && sNodeText?.StartsWith("@") == true)
        {
            var match = regexLocalizedText.Match(sNodeText);
            if (match.Success)
            {
                var szDLLPath = match.Groups[1].Value;
                var int32 = Convert.ToInt32(match.Groups[2].Value);
                var localized = ShellIcon.LoadTextNativeFromResource(Environment.ExpandEnvironmentVariables(szDLLPath), int32);
                pLocalizedString = localized;
                return true;
            }
            var matchINF = regexLocalizedTextINF.Match(sNodeText);
            if (matchINF.Success)
            {
                pLocalizedString = matchINF.Groups[3].Value;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Turns a path or command line into an icon, and returns null for empty input or UNC paths
    /// starting with "\\" before any file is touched. A leading "System32\" is rebased onto the
    /// system directory, so "System32\foo.dll" becomes Path.Combine(Environment.SystemDirectory,
    /// "foo.dll").
    /// </summary>
    private static Icon TryLoadIcon(string sFullPath)
    {
        Icon ico = null;
        if (string.IsNullOrEmpty(sFullPath))
        {
            return ico;
        }
        if (sFullPath.TrimStart().StartsWith("\\\\"))
        {
            return ico;
        }
        if (sFullPath?.StartsWith(@"System32\", StringComparison.OrdinalIgnoreCase) == true)
        {
            sFullPath = sFullPath.Remove(0, "System32\\".Length);
            sFullPath = Path.Combine(Environment.SystemDirectory, sFullPath);
        }
        // When the file exists but has no embedded icon, the shell icon for its extension is used.
        // That icon is cached by lower-case extension in a shared dictionary.
        if (ParseCommandLine(sFullPath, out string fileName, out string[] arguments))
        {
            ico = LoadIcon(fileName);
            if (ico == null && File.Exists(fileName))
            {
                string extension = new FileInfo(fileName).Extension?.ToLowerInvariant();
                if (!string.IsNullOrEmpty(extension))
                {
                    if (RegistryEditorForm._ExtensionCacheIcon.ContainsKey(extension))
                    {
                        // The cache keeps its own clone and each caller gets another clone, so
                        // disposing a returned icon never breaks the cached one.
                        RegistryEditorForm._ExtensionCacheIcon.TryGetValue(extension, out ico);
                        ico = ico?.Clone() as Icon;
                    }
                    else
                    {
                        ico = ShellIcon.GetSmallIconFromExtension(extension);
                        // A failed lookup stores null, so that extension is not asked of the shell
                        // again.
                        RegistryEditorForm._ExtensionCacheIcon.Add(extension, ico?.Clone() as Icon);
                    }
                }
            }
        }
        // Fallbacks run in order until one succeeds: packaged-app resource, resource file found on
        // PATH, protocol handler command, then the stock open-folder icon for an existing
        // directory.
        if (ico == null)
        {
            Match match = RegistryEditorForm.regexMsResource.Match(sFullPath ?? string.Empty);
            if (match.Success)
            {
                string s = match.Groups[1].Value;
                string text3 = match.Groups[2].Value;
                string WinRTIcon = RegistryEditorForm.GetWinRTIcon(s, text3);
                if (WinRTIcon != null)
                {
                    ico = RegistryEditorForm.LoadIcon(WinRTIcon);
                }
            }
            if (ico == null)
            {
                Match match2 = RegistryEditorForm.regexFileResource.Match(sFullPath ?? string.Empty);
                if (match2.Success)
                {
                    string fileName2 = match2.Groups[1].Value;
                    int int2 = Convert.ToInt32(match2.Groups[2].Value, 10);
                    string executablePath = RegistryEditorForm.GetExecutablePath(fileName2);
                    if (executablePath != null)
                    {
                        // For example, "C:\Windows\System32\shell32.dll,-3" is passed on; LoadIcon
                        // splits on the comma and Math.Abs turns -3 into index 3.
                        executablePath += $",-{int2}";
                        ico = RegistryEditorForm.LoadIcon(executablePath);
                    }
                }
            }
            if (ico == null)
            {
                Match match3 = RegistryEditorForm.regexProtocolResource.Match(sFullPath ?? string.Empty);
                if (match3.Success)
                {
                    string value = match3.Groups[1].Value;
                    using var temp = RegistryItemKey.GetRegistryKey("HKEY_CLASSES_ROOT\\" + value + "\\shell\\open\\command");
                    try
                    {
                        if (temp is { } registryKeyEx)
                        {
                            try
                            {
                                string str2 = registryKeyEx.GetValue("", false) as string;
                                if (str2 != null)
                                {
                                    // The handler's command line is resolved by recursing into
                                    // this method. The command key is released in the finally
                                    // block even if reading it throws.
                                    ico = RegistryEditorForm.TryLoadIcon(str2);
                                }
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine(ex);
                            }
                        }
                    }
                    finally
                    {
                        if (temp is IDisposable disposable)
                        {
                            disposable.Dispose();
                        }
                    }
                }                
            }
            if (ico == null && Directory.Exists(sFullPath))
            {
                ico = ShellIcon.GetShellIcon(ShellIcon.SHSTOCKICONID.SIID_FOLDEROPEN, ShellIcon.SHGSI.SHGSI_ICON | ShellIcon.SHGSI.SHGSI_SMALLICON);
            }
        }
        return ico;
    }

    /// <summary>
    /// The buffer starts as the file name with room for 260 characters, the Windows MAX_PATH,
    /// because PathFindOnPath rewrites it in place with the found full path; fullPath is null on
    /// failure.
    /// </summary>
    public static bool FindInPath(string pszFile, out string fullPath)
    {
        StringBuilder sb = new StringBuilder(pszFile, 260);
        var result = PathFindOnPath(sb, IntPtr.Zero);
        fullPath = result ? sb.ToString() : null;
        return result;
    }

    /// <summary>
    /// Tries each PATH entry in order and returns the first existing combination, or null. For
    /// example, with PATH "C:\A;C:\B" and x.dll present only in C:\B, the result is "C:\B\x.dll".
    /// </summary>
    private static string GetExecutablePath(string executableFileName)
    {
        return Environment.GetEnvironmentVariable("PATH").Split(';').Select(delegate (string s)
        {
            return Path.Combine(s, executableFileName);
        }).FirstOrDefault((string x) => File.Exists(x));
    }

    /// <summary>
    /// Splits a registry command line into an executable and its arguments. Empty and UNC input
    /// return false, and exceptions are swallowed, leaving the current result.
    /// </summary>
    private static bool ParseCommandLine(string cmdLine, out string cmd, out string[] arguments)
    {
        var res = false;
        cmd = null;
        arguments = null;
        try
        {
            if (string.IsNullOrEmpty(cmdLine))
            {
                return res;
            }
            if (cmdLine.TrimStart().StartsWith(@"\\"))
            {
                return res;
            }
            // Inputs matching regexParseWeirdPath have every '|' turned into '\' and are wrapped
            // in quotes, so they take the quoted branch below.
            if (regexParseWeirdPath.Match(cmdLine)?.Success == true)
            {
                cmdLine = "\"" + cmdLine.Replace('|', '\\') + "\"";
            }
            // For example, "\"C:\Program Files\App\app.exe\" /x" gives cmd "C:\Program
            // Files\App\app.exe" and arguments ["/x"]. This branch returns true without checking
            // that the path is fully qualified.
            if (cmdLine.StartsWith("\""))
            {
                string[] splitCmd = cmdLine.Split('"', StringSplitOptions.RemoveEmptyEntries);
                cmd = splitCmd.FirstOrDefault<string>();
                arguments = string.Join(' ', splitCmd.Skip(1).ToArray()).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                res = true;
            }
            else
            {
                // Splits on spaces. If the first token has no extension, regexParseCommandLine may
                // pick out a longer command, and the arguments become whatever follows it.
                string[] splitCmd = cmdLine.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                cmd = splitCmd.FirstOrDefault<string>();
                arguments = splitCmd.Skip(1).ToArray();
                res = true;
                if (string.IsNullOrEmpty(new FileInfo(cmd).Extension))
                {
                    var m = regexParseCommandLine.Match(cmdLine);
                    if (m.Success)
                    {
                        cmd = m.Value;
                        arguments = cmdLine.Remove(0, cmd.Length).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    }
                }
                // Only absolute commands count as success: "C:\Windows\notepad.exe %1" gives true,
                // while "notepad.exe %1" gives false.
                res = Path.IsPathFullyQualified(cmd);
            }
        }
        catch (Exception)
        {
        }
        return res;
    }

    /// <summary>
    /// Returns the first icon found, in this order: the default value (or sDefaultValueIfNull when
    /// the default is absent or not a string), named values, the default values of common subkeys,
    /// the CLSID the key points to, and finally an MSI product icon.
    /// </summary>
    private static Icon FindIcon(RegistryKeyEx pReg, string sDefaultValueIfNull = null)
    {
        Icon ico = null;
        object value = pReg?.GetValue(null, false);
        if ((ico = TryLoadIcon(value as string ?? sDefaultValueIfNull)) is { } icon)
        {
            return icon;
        }
        if (pReg == null)
        {
            return ico;
        }
        // Named icon values are checked only when the key has no default value at all; a
        // non-string default skips this step.
        if (value == null)
        {
            //Search common keys
            string[] possibleIconKeys = { nameof(RegNameEnum.DisplayIcon), "ProductIcon", "ImagePath", nameof(RegNameEnum.LowIcon), nameof(RegNameEnum.Icon), nameof(RegNameEnum.UninstallString), };
            foreach (string keyName in possibleIconKeys)
            {
                var iconPath = pReg?.GetValue(keyName, false) as string;
                if (iconPath != null)
                {
                    if ((ico = TryLoadIcon(iconPath)) is { } icon2)
                    {
                        return icon2;
                    }
                }
            }
        }

        string[] possibleIconKeys2 = { "DefaultIcon", "InProcServer32", "LocalServer32", "ImagePath", "shell\\open\\command" };
        foreach (string keyName in possibleIconKeys2)
        {
            // Each subkey is opened and disposed within its own iteration; a missing subkey yields
            // null and is skipped.
            using var k2 = pReg?.OpenSubKey(keyName);
            string iconPath = k2?.GetValue(null, false) as string;
            if (iconPath != null)
            {
                if ((ico = TryLoadIcon(iconPath)) is { } icon3)
                {
                    return icon3;
                }
            }
        }
        using (var temp = pReg?.OpenSubKey("CLSID"))
        {
            if (Guid.TryParse(temp?.GetValue(null, false) as string, out var res))
            {
                // Recurses into the class registration, which runs the same full search on
                // HKCR\CLSID\{guid}.
                using var temp2 = new RegistryKeyEx(Microsoft.Win32.Registry.ClassesRoot).OpenSubKey("CLSID\\" + res.ToString("B"));
                if (temp2 != null)
                {
                    if ((ico = FindIcon(temp2)) is { } icon4)
                    {
                        return icon4;
                    }
                }
            }
            // A GUID fallback is treated as an MSI product code, and its ProductIcon property is
            // loaded. That result is returned even if it is null.
            if (Guid.TryParse(sDefaultValueIfNull, out res))
            {
                var iconPath = MSIUtils.GetMSIProperty(res.ToString("B"), MSIUtils.MsiPropertyName.ProductIcon);
                if (!string.IsNullOrEmpty(iconPath))
                {
                    ico = TryLoadIcon(iconPath);
                    return ico;
                }
            }
        }
        return ico;
    }

    /// <summary>
    /// Looks the app up in the packaged-app repository under HKCR, whose Path value gives the
    /// install folder, and resolves the resource file inside it. Errors are swallowed and return
    /// null, and the key is disposed in the finally block.
    /// </summary>
    private static string GetWinRTIcon(string pAppId, string pResourceFilePath)
    {
        string fileName = null;
        var pregistryKeyEx = RegistryItemKey.GetRegistryKey("HKEY_CLASSES_ROOT\\Local Settings\\Software\\Microsoft\\Windows\\CurrentVersion\\AppModel\\PackageRepository\\Packages\\" + pAppId);
        try
        {
            if (pregistryKeyEx is { } registryKeyEx)
            {
                try
                {
                    string str2 = registryKeyEx.GetValue("Path", false) as string;
                    if (Directory.Exists(str2))
                    {
                        string path = Path.Combine(str2, pResourceFilePath);
                        if (File.Exists(path))
                        {
                            fileName = path;
                        }
                        else
                        {
                            var fileInfo = new FileInfo(path);
                            var filename = fileInfo.Name;
                            // When the exact file is missing, scaled variants are matched by
                            // turning each dot into ".*.", so "Logo.png" becomes the pattern
                            // "Logo.*.png" and matches, for example, "Logo.scale-100.png".
                            filename = filename.Replace(".", ".*.");
                            if (fileInfo.Directory.Exists)
                            {
                                // FileInfo.Length is the file size in bytes, so the smallest
                                // matching file is chosen.
                                fileName = fileInfo.Directory?.GetFiles(filename, SearchOption.TopDirectoryOnly)?.OrderBy(a => a.Length)?.FirstOrDefault()?.FullName;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return fileName;
        }
        finally
        {
            if (pregistryKeyEx is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }
    }

    /// <summary>
    /// Puts the caret after the last character without selecting anything.
    /// </summary>
    public void SetFocusText()
    {
        this.ctlTextBoxPath.Select(this.ctlTextBoxPath.Text.Length, 0);
        this.ctlTextBoxPath.Focus();
    }

    /// <summary>
    /// Swaps the breadcrumb for the text box and selects its whole text, so typing replaces the
    /// current path.
    /// </summary>
    public void FocusAddressBar()
    {
        this.ctlBreadcrumb.Visible = false;
        this.ctlTextBoxPath.Visible = true;
        this.ctlTextBoxPath.SelectAll();
        this.ctlTextBoxPath.Focus();
    }

    /// <summary>
    /// pPath may carry two parts separated by '\0': the part before is shown in the text box and
    /// the part after is the node path to select. For example, "A\0B" shows "A" and selects "B";
    /// input without '\0' passes null to SelectPathAsNode.
    /// </summary>
    public bool SetRegistryPath(string pPath)
    {
        this.ctlTextBoxPath.Text = pPath?.Split('\0')[0];
        this.ContextMenuTreeView?.Hide();
        this._ContextMenuHistory?.Hide();
        string[] dividedPath = pPath?.Split('\0');
        string fullPath = dividedPath is { Length: > 1 } ? dividedPath[1] : null;
        return this.SelectPathAsNode(fullPath);
    }

    /// <summary>
    /// Parses "path,index". The index is read only when there are exactly two parts, and its sign
    /// is dropped, so "shell32.dll,-4" uses index 4. An unparsable index becomes 0.
    /// </summary>
    protected static ImageList LoadBitmapList(string psIconPathWithOptionalIndex, int xSize)
    {
        ImageList res = null;
        if (string.IsNullOrWhiteSpace(psIconPathWithOptionalIndex))
        {
            return res;
        }
        string[] strArray = psIconPathWithOptionalIndex?.Split(',');
        string pszPath = strArray?.FirstOrDefault<string>();
        int iIndex = 0;
        if (strArray != null && strArray.Length == 2)
        {
            int.TryParse(strArray[1], out iIndex);
        }
        iIndex = Math.Abs(iIndex);
        if (strArray != null && strArray.Length > 0)
        {
            res = ShellIcon.GetImageListFromExe(pszPath, iIndex, xSize, false);
        }
        return res;
    }

    /// <summary>
    /// Uses the same "path,index" parsing as LoadBitmapList. If the shell finds no image, a file
    /// ending in one of the lower-case raster extensions is loaded directly. The extension check is
    /// case-sensitive here.
    /// </summary>
    protected static Image LoadBitmap(string psIconPathWithOptionalIndex, uint cxDesired = 0U, uint cyDesired = 0U)
    {
        Image res = null;
        if (string.IsNullOrWhiteSpace(psIconPathWithOptionalIndex))
        {
            return res;
        }
        string[] strArray = psIconPathWithOptionalIndex?.Split(',');
        string pszPath = strArray?.FirstOrDefault<string>();
        int iIndex = 0;
        if (strArray != null && strArray.Length == 2)
        {
            int.TryParse(strArray[1], out iIndex);
        }
        iIndex = Math.Abs(iIndex);
        if (strArray != null && strArray.Length > 0)
        {
            res = ShellIcon.GetImageFromExe(pszPath, iIndex, false, cxDesired, cyDesired);
            if (res == null)
            {
                try
                {
                    if (pszPath.EndsWith(".png")
                        || pszPath.EndsWith(".bmp")
                        || pszPath.EndsWith(".jpg")
                        || pszPath.EndsWith(".jpeg")
                        || pszPath.EndsWith(".gif")
                        )
                    {
                        if (File.Exists(pszPath))
                        {
                            res = Image.FromFile(pszPath);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        return res;
    }

    /// <summary>
    /// Converts 96-DPI units to device pixels using a hidden control created once and kept in a
    /// static field; for example, 16 at 144 DPI gives 24. A Graphics object is created and disposed
    /// on every call.
    /// </summary>
    public static int LogicalToDeviceUnits(int value)
    {
        if (_CacheControl == null)
        {
            _CacheControl = new Control();
        }
        using var graphics = _CacheControl.CreateGraphics();
        return (int)Math.Round(value * graphics.DpiX / 96f);
    }

    /// <summary>
    /// Parses "path,index" like LoadBitmap, with the sign of the index dropped. Image files, .ico
    /// files and paths with no extension are loaded as a Bitmap and converted. If that fails, .dll,
    /// .exe and .cpl files have icon index iIndex extracted at 16 logical pixels; any other path
    /// yields null.
    /// </summary>
    protected static Icon LoadIcon(string psIconPathWithOptionalIndex)
    {
        Icon res = null;
        if (string.IsNullOrWhiteSpace(psIconPathWithOptionalIndex))
        {
            return res;
        }
        string[] strArray = psIconPathWithOptionalIndex?.Split(',');
        string pszPath = strArray?.FirstOrDefault<string>();
        int iIndex = 0;
        if (strArray != null && strArray.Length == 2)
        {
            int.TryParse(strArray[1], out iIndex);
        }
        iIndex = Math.Abs(iIndex);
        if (strArray == null || strArray.Length == 0)
        {
            return res;
        }
        Icon icon = null;
        if (icon == null)
        {
            try
            {
                if (pszPath.EndsWith(".png", StringComparison.OrdinalIgnoreCase)
                    || pszPath.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase)
                    || pszPath.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)
                    || pszPath.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase)
                    || pszPath.EndsWith(".gif", StringComparison.OrdinalIgnoreCase)
                    || pszPath.EndsWith(".ico", StringComparison.OrdinalIgnoreCase)
                    || string.IsNullOrEmpty(new FileInfo(pszPath).Extension)
                    )
                {
                    if (File.Exists(pszPath))
                    {
                        if (Image.FromFile(pszPath) is Bitmap bitmap)
                        {
                            // The icon is a copy of the bitmap's HICON, which is then destroyed,
                            // so the bitmap can be disposed straight afterwards.
                            icon = ShellIcon.TakeIcon(bitmap.GetHicon());
                            bitmap?.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A file that is not a valid image throws here; the error is only traced, and the
                // executable branch below still runs.
                Trace.WriteLine(ex);
            }
        }
        if (icon == null)
        {
            if (pszPath.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || pszPath.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) || pszPath.EndsWith(".cpl", StringComparison.OrdinalIgnoreCase))
            {
                if (File.Exists(pszPath))
                {
                    icon = ShellIcon.GetIconFromExe(pszPath, iIndex,
                        (uint)RegistryEditorForm.LogicalToDeviceUnits(16));
                }
            }
        }
        return icon;
    }

    /// <summary>
    /// The tree view paints every node itself; this handler adds no custom drawing.
    /// </summary>
    private void MyVirtualTreeView1_OnDrawNode(object sender, MyVirtualTreeView.MyVirtualDrawTreeNodeEventArgs e)
    {
        e.DrawDefault = true;
    }

    private void MyVirtualTreeView1_OnAfterSelect(object sender, MyVirtualTreeView.MyVirtualTreeViewEventArgs e)
    {
        this.OnAfterSelectNode(e.Node);
    }

    /// <summary>
    /// The order matters: the breadcrumb is rebuilt from the path text set just before it, so
    /// updating it earlier would show the previous node's path.
    /// </summary>
    private void OnAfterSelectNode(MyVirtualTreeNode node)
    {
        var senderControl = myVirtualTreeView1; //TreeView
        this.UpdateTabControlDisplay(senderControl, node);
        this.ctlTextBoxPath.Text = node.GetFullPath(senderControl, true);
        this.UpdateContextMenuTreeView(node);
        this.UpdateBreadCrumb(this.ctlTextBoxPath.Text);
        this.ShowValues(node);
    }

    /// <summary>
    /// These members expose the current selection and the tree to the parent form; the path uses
    /// the same full-path form as the address text box.
    /// </summary>
    public string SelectedPath => this.myVirtualTreeView1.SelectedNode.GetFullPath(this.myVirtualTreeView1, true);
    public MyVirtualTreeNode SelectedNode => this.myVirtualTreeView1.SelectedNode;
    public ListView.SelectedListViewItemCollection SelectedValues => this.ctlListViewValues.SelectedItems;
    public MyVirtualTreeView TreeView => this.myVirtualTreeView1;
}
