/*
 * Builds the main window: a tab control whose pages each hold one RegistryEditorForm, and a menu
 * bar whose commands act on the selected tab's editor through Editor. Menu texts come from
 * resource keys through _Texts, so a language change only needs another EndInit. Window bounds,
 * open paths, font, theme, language, enhancements and favourites are read and saved through
 * RegistryItemKey. The find state lives here between calls: ShowFind stores the query and options,
 * and FindNext reuses them for F3 and Shift+F3.
 */
using RegeditSharp.Controls;
using System.Globalization;
using RegeditSharp.Models;
using RegeditSharp.Renderers;
using RegeditSharp.Resources;
using RegeditSharp.Services;
using RegeditSharp.Shared;
using RegeditSharp.Utils;

namespace RegeditSharp;

/// <summary>
/// The main window: a tab per registry view, and the menus that act on the view shown.
/// </summary>
public partial class MainFormMDI : Form
{
    private readonly MyTabControl _Tabs = new() { Dock = DockStyle.Fill };
    private readonly MenuStrip _Menu = new();
    /// <summary>
    /// Items are registered with SetText_ResourceKey, and EndInit applies their texts in the
    /// current UI culture; SetLanguage calls it again to reapply them.
    /// </summary>
    private readonly ComponentTextExtender _Texts = new() { ResourceClassName = "RegeditSharp.Resources.Strings" };
    private readonly ToolStripMenuItem _DeleteItem;
    private readonly ToolStripMenuItem _FavoritesMenu;
    // Read from the values worker threads, so it is replaced whole, never changed in place.
    private volatile HashSet<string> _Favorites = new(StringComparer.OrdinalIgnoreCase);
    private readonly MyToolStripThemeRenderer _Renderer = new();
    private readonly List<ToolStripMenuItem> _ThemeItems = new();
    private readonly List<ToolStripMenuItem> _LanguageItems = new();
    /// <summary>
    /// Null until the first search is confirmed; until then, F3 opens the find dialog instead.
    /// </summary>
    private FindQuery? _FindQuery;
    /// <summary>
    /// The default searches key names, value names and data; ShowFind replaces it with the user's
    /// last choice.
    /// </summary>
    private FIND_OPTIONS _FindOptions = FIND_OPTIONS.FIND_KEYS | FIND_OPTIONS.FIND_VALUES | FIND_OPTIONS.FIND_DATA;

    public MainFormMDI()
    {
        Text = Strings.WindowTitle;
        Size = new Size(1000, 700);
        _Tabs.ImageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16) };
        // The first images are the tree's, in its TVIMAGELIST order.
        foreach (var id in new[] { ShellIcon.SHSTOCKICONID.SIID_DESKTOPPC, ShellIcon.SHSTOCKICONID.SIID_FOLDEROPEN, ShellIcon.SHSTOCKICONID.SIID_STACK, ShellIcon.SHSTOCKICONID.SIID_MYNETWORK })
            _Tabs.ImageList.Images.Add(ShellIcon.GetShellIcon(id, ShellIcon.SHGSI.SHGSI_ICON | ShellIcon.SHGSI.SHGSI_SMALLICON));

        var file = Menu("MenuFile",
            Item("MenuNewTab", Keys.Control | Keys.T, () => OpenNewTab(Editor?.SelectedPath, true)),
            Item("MenuCloseTab", Keys.Control | Keys.W, CloseTab),
            new ToolStripSeparator(),
            Item("MenuImport", Keys.None, async () => await Editor?.ImportBranch(Editor.SelectedPath)!),
            // The computer node has no key: its export is the whole registry, as the tree's Export › All.
            Item("MenuExport", Keys.None, async () => await Editor?.ExportBranch(Editor.IsRootNode(Editor.SelectedNode) ? null : Editor.SelectedPath)!),
            new ToolStripSeparator(),
            Item("MenuConnectNetwork", Keys.None, ConnectNetworkRegistry),
            new ToolStripSeparator(),
            Item("MenuExit", Keys.None, Close));
        // Kept in a field so that SetDeleteStripEnabled can enable or disable it.
        _DeleteItem = Item("Delete", Keys.Delete, () => Editor?.DeleteSelected());
        var permissions = Item("Permissions", Keys.None, () => Editor?.InvokeSecurityEditor(Editor.SelectedNode));
        var edit = Menu("MenuEdit", _DeleteItem, permissions,
            Item("ViewBinaryTitle", Keys.None, () => Editor?.ShowBinaryForm(Editor.SelectedValues.Cast<ListViewItem>().FirstOrDefault())),
            new ToolStripSeparator(),
            Item("MenuFind", Keys.Control | Keys.F, ShowFind),
            Item("MenuFindNext", Keys.F3, () => FindNext(false)),
            Item("MenuFindPrevious", Keys.Shift | Keys.F3, () => FindNext(true)));
        // As in the tree's menu, a computer node offers no permissions.
        edit.DropDownOpening += (sender, e) => permissions.Visible = Editor is not RegistryEditorForm editor || !editor.IsRootNode(editor.SelectedNode);
        foreach (var theme in new[] { ThemeUtils.Theme.None, ThemeUtils.Theme.Light, ThemeUtils.Theme.Dark })
            _ThemeItems.Add(Item("Theme" + theme, Keys.None, () => { ThemeUtils.ForcedAppTheme = theme; ApplyTheme(); }, theme));
        foreach (var culture in ResourcesUtils.GetAvailableCultures<Strings>())
            _LanguageItems.Add(new ToolStripMenuItem(culture.NativeName, null, (sender, e) => SetLanguage(culture)) { Tag = culture });
        // None and All are left out so that each item toggles a single flag: XOR flips it, the new
        // set goes to SetEnhancement, and the ticks and trees are refreshed.
        var enhancements = Enum.GetValues(typeof(EnhancementsRegistry)).Cast<EnhancementsRegistry>().Where(a => a is not EnhancementsRegistry.None and not EnhancementsRegistry.All)
            .Select(flag => Item("Enhancement" + flag, Keys.None, () => { EnhancementsRegistry ^= flag; RegistryItemKey.SetEnhancement(EnhancementsRegistry); RefreshEnhancements(); }, flag)).ToArray();
        // The Enhancements submenu is kept in a field so that RefreshEnhancements can walk its
        // items.
        var view = Menu("MenuView",
            Item("MenuRefresh", Keys.F5, () => Editor?.RefreshAll()),
            Item("MenuAddressBar", Keys.Control | Keys.L, () => Editor?.FocusAddressBar()),
            new ToolStripSeparator(),
            Menu("MenuTheme", _ThemeItems.ToArray()),
            Menu("MenuLanguage", _LanguageItems.ToArray()),
            Item("MenuFont", Keys.None, ChooseFont),
            _EnhancementsMenu = Menu("MenuEnhancements", enhancements));
        var go = Menu("MenuGo",
            Item("IDS_PREVIOUS", Keys.None, () => Editor?.NodeGoToPrevious()),
            Item("IDS_NEXT", Keys.None, () => Editor?.NodeGoToNext()),
            Item("IDS_PARENT", Keys.None, () => Editor?.NodeGoToTop()));
        _FavoritesMenu = Menu("MenuFavorites");
        _Menu.Items.AddRange([file, edit, view, go, _FavoritesMenu, Menu("MenuHelp", Item("MenuCheckUpdates", Keys.None, CheckForUpdates))]);
        _Menu.Renderer = _Renderer;
        // Applies the resource texts to every menu and item registered above, in the current UI
        // culture.
        _Texts.EndInit();

        Controls.Add(_Tabs);
        Controls.Add(_Menu);
        MainMenuStrip = _Menu;
        LoadFavorites();
        RefreshEnhancements();
        // Saved bounds and state replace the default size and placement; with none saved, the
        // 1000×700 default stays.
        if (RegistryItemKey.GetLastWindowPosition() is { } position)
        {
            StartPosition = FormStartPosition.Manual;
            Bounds = position.Bounds;
            WindowState = position.State;
        }

        // ApplyTheme uses the window Handle for the title bar, and the tabs open once the window
        // is loading.
        Load += (sender, e) =>
        {
            ApplyTheme();
            UpdateLanguageItems();
            var lastKeys = RegistryItemKey.GetLastOpenedKeys()?.Where(a => !string.IsNullOrEmpty(a)).ToArray();
            // Empty saved paths are dropped, and with none left one tab opens on the computer;
            // only the first tab is selected, since TabCount is 0 only then.
            foreach (var path in lastKeys is { Length: > 0 } ? lastKeys : [Constants.Computer])
                OpenNewTab(path, _Tabs.TabCount == 0);
        };
        FormClosing += (sender, e) =>
        {
            // Each tab's selected path is saved in tab order, to be reopened at the next start.
            RegistryItemKey.SetLastOpenedKeys(Editors.Select(a => a.SelectedPath).ToArray());
            RegistryItemKey.SetLastWindowPosition(new RegistryItemKey.LastWindowPosition(this));
        };
    }

    private ToolStripMenuItem Menu(string key, params ToolStripItem[] items)
    {
        var menu = new ToolStripMenuItem();
        _Texts.SetText_ResourceKey(menu, key);
        // Mono's WinForms does not hand the menu bar's renderer on to the drop-downs.
        menu.DropDown.Renderer = _Renderer;
        menu.DropDownItems.AddRange(items);
        return menu;
    }

    private ToolStripMenuItem Item(string key, Keys shortcut, Action action, object? tag = null)
    {
        var item = new ToolStripMenuItem { ShortcutKeys = shortcut, Tag = tag };
        _Texts.SetText_ResourceKey(item, key);
        // The action runs on Click, which the shortcut keys raise too; async lambdas passed in run
        // as async void.
        item.Click += (sender, e) => action();
        return item;
    }

    /// <summary>
    /// The registry view of the tab shown.
    /// </summary>
    internal RegistryEditorForm? Editor => _Tabs.SelectedTab?.Controls.OfType<RegistryEditorForm>().FirstOrDefault();

    /// <summary>
    /// Every tab's editor in tab order, used to push settings to all tabs at once.
    /// </summary>
    internal IEnumerable<RegistryEditorForm> Editors => _Tabs.TabPages.Cast<TabPage>().SelectMany(a => a.Controls.OfType<RegistryEditorForm>());

    /// <summary>
    /// Read once at start; the Enhancements items change it.
    /// </summary>
    public EnhancementsRegistry EnhancementsRegistry { get; set; } = RegistryItemKey.GetEnhancement();

    /// <summary>
    /// Opens a tab on the key of fullPath (the computer when it is empty).
    /// </summary>
    public void OpenNewTab(string? fullPath, bool select)
    {
        var page = new TabPage();
        var editor = new RegistryEditorForm(this) { Dock = DockStyle.Fill, TabPage = page };
        page.Controls.Add(editor);
        _Tabs.TabPages.Add(page);
        if (select) _Tabs.SelectedTab = page;
        // Each new tab takes the saved font.
        editor.SetFont(RegistryItemKey.GetFont());
        // A key gone since, or a network computer of the last session, opens the computer.
        if (!editor.SetRegistryPath(string.IsNullOrEmpty(fullPath) ? Constants.Computer : fullPath!)) editor.SetRegistryPath(Constants.Computer);
    }

    private void CloseTab()
    {
        if (_Tabs.SelectedTab is TabPage page) _Tabs.CloseTab(page);
    }

    /// <summary>
    /// Compares ignoring case, on whichever set is current at the moment of the call.
    /// </summary>
    public bool IsFavorite(string fullPath) => _Favorites.Contains(fullPath);

    /// <summary>
    /// Reads the favourites again, into the Favorites menu: each opens its key, or its value.
    /// </summary>
    public void LoadFavorites()
    {
        var favorites = RegistryItemKey.GetRegeditFavorites().ToList();
        // The new set is built in full before the single assignment, so readers see either the old
        // set or the new one whole.
        _Favorites = new HashSet<string>(favorites.Select(a => a.Value), StringComparer.OrdinalIgnoreCase);
        _FavoritesMenu.DropDownItems.Clear();
        foreach (var favorite in favorites)
        {
            // The stored path uses a NUL between a key path and a value name, as open() in
            // FindNext builds it, and the tooltip shows that NUL as a backslash.
            var item = new ToolStripMenuItem(favorite.Key) { ToolTipText = favorite.Value.Replace('\0', '\\') };
            // The favourite opens in the selected tab, not in a new one.
            item.Click += (sender, e) => Editor?.SetRegistryPath(favorite.Value);
            _FavoritesMenu.DropDownItems.Add(item);
        }
        foreach (var editor in Editors) editor.TreeView.Invalidate();
    }

    public void SetDeleteStripEnabled(bool enabled)
    {
        _DeleteItem.Enabled = enabled;
    }

    private readonly ToolStripMenuItem _EnhancementsMenu;

    private void RefreshEnhancements()
    {
        foreach (ToolStripMenuItem item in _EnhancementsMenu.DropDownItems)
            item.Checked = EnhancementsRegistry.HasFlag((EnhancementsRegistry)item.Tag);
        foreach (var editor in Editors) editor.TreeView.Invalidate();
    }

    /// <summary>
    /// The saved theme (the system's when none is), on the menus, the title bar and every tab.
    /// </summary>
    private void ApplyTheme()
    {
        // CurrentTheme is the theme in effect, while ForcedAppTheme is the user's choice, where
        // None follows the system; the ticks follow the choice and the colours follow the theme in
        // effect.
        var theme = ThemeUtils.CurrentTheme;
        foreach (var item in _ThemeItems) item.Checked = (ThemeUtils.Theme)item.Tag == ThemeUtils.ForcedAppTheme;
        _Renderer.SetTheme(theme);
        _Menu.SetTheme(theme);
        _Menu.BackColor = ThemeUtils.GetColor(theme, SystemColors.Control, Constants.WindowDark);
        _Tabs.BackColor = ThemeUtils.GetColor(theme, SystemColors.Control, Constants.TabControlDark);
        // The title bar is dark only with the dark theme.
        ThemeUtils.UseImmersiveDarkMode(Handle, theme == ThemeUtils.Theme.Dark);
        foreach (var editor in Editors) editor.SetTheme(theme);
        _Menu.Invalidate();
    }

    /// <summary>
    /// Shows the window and every tab in the language chosen, which the next start keeps.
    /// </summary>
    private void SetLanguage(CultureInfo culture)
    {
        ResourcesUtils.CurrentUICulture = culture;
        RegistryItemKey.SetCultureInfo(culture);
        // Reapplies every registered resource text in the new culture; the window title is not
        // registered, so it is set by hand.
        _Texts.EndInit();
        Text = Strings.WindowTitle;
        foreach (var editor in Editors) editor.UpdateLanguage();
        UpdateLanguageItems();
    }

    private void UpdateLanguageItems()
    {
        // The invariant culture counts as "en", and cultures match on the two-letter language
        // only, so fr-FR ticks an fr item.
        foreach (var item in _LanguageItems)
            item.Checked = ((CultureInfo)item.Tag).TwoLetterISOLanguageName == (CultureInfo.CurrentUICulture.Equals(CultureInfo.InvariantCulture) ? "en" : CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
    }

    private void ChooseFont()
    {
        // Starts from the current tab's tree font, or the window's font when no tab is open.
        using var dialog = new FontDialog { Font = Editor?.TreeView.Font ?? Font };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        // The font is saved for later tabs and applied to every open tab.
        RegistryItemKey.SetFont(dialog.Font);
        foreach (var editor in Editors) editor.SetFont(dialog.Font);
    }

    private void ConnectNetworkRegistry()
    {
        using var form = new NetworkRegistryForm();
        // Cancel, an empty name, or no open tab all do nothing.
        if (form.ShowDialog(this) != DialogResult.OK || string.IsNullOrEmpty(form.ComputerName) || Editor is null) return;
        try
        {
            Editor.AddNetworkRegistry(form.ComputerName);
        }
        catch (ArgumentException ex)
        {
            MessageBox.Show(this, ex.Message, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void ShowFind()
    {
        using var form = new FindForm(_FindQuery?.Search, _FindOptions);
        // An empty search keeps the stored query and options unchanged.
        if (form.ShowDialog(this) != DialogResult.OK || string.IsNullOrEmpty(form.Search)) return;
        _FindOptions = form.FindOptions;
        // A new query is made for each search, covering all types; the options are attached on
        // each call in FindNext.
        _FindQuery = new FindQuery { Search = form.Search, FindTypes = FIND_TYPES.ALL };
        FindNext(false, form.IsFindAll);
    }

    /// <summary>
    /// Finds the next (or previous) match from the selected key and value, and selects it; or
    /// lists all the matches below the selected key.
    /// </summary>
    private void FindNext(bool backward, bool all = false)
    {
        if (_FindQuery is null)
        {
            // F3 before any search opens the dialog, which runs the search itself on OK.
            ShowFind();
            return;
        }
        if (Editor is not RegistryEditorForm editor || editor.SelectedNode is not MyVirtualTreeNode node) return;
        node.LoadItem(editor.TreeView);
        // The backward flag is added on each call, on top of the dialog's options, so F3 and
        // Shift+F3 share one query.
        _FindQuery.FindOptions = _FindOptions | (backward ? FIND_OPTIONS.FIND_BACKWARD : 0);
        _FindQuery.IsPreviousSearch = false;
        _FindQuery.SelectedNode = node;
        _FindQuery.FullPath = node.GetFullPath(editor.TreeView, false);
        _FindQuery.ComputerName = editor.GetComputerName(node);
        // A match inside a value passes "key\0value" to SetRegistryPath, the same form the
        // favourites store.
        Action<FindResult> open = result => editor.SetRegistryPath(result.Value is null ? result.PathNode : $"{result.PathNode}\0{result.Value}");
        if (all)
        {
            // A computer node has no key: the search starts at its hives.
            bool isRoot = editor.IsRootNode(node);
            // Find all opens a modeless window so the main window stays usable; its key is opened
            // from the path, or is null for a computer node.
            new FindWaitForm(isRoot ? null : RegistryItemKey.GetRegistryKey(_FindQuery.FullPath), isRoot, _FindQuery, open).Show(this);
            return;
        }
        // Otherwise the next match is found directly through SearchService.
        var result = SearchService.FindNextNode(editor, _FindQuery);
        // A match among the values of the current key only needs selecting in the list, without
        // moving in the tree.
        if (result is null)
            MessageBox.Show(this, Strings.FindNothing, Strings.FindTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
        else if (result.IsFoundInCurrentValues)
            editor.SelectValue(result.Value);
        else
            open(result);
    }

    private async void CheckForUpdates()
    {
        var last = await AutoUpdateService.GetLastVersionAvailableAsync();
        // No release, or a release no newer than the running version (such as 1.4 against 1.5),
        // reports that there is no update.
        if (last is null || new Version(last.Version) <= AutoUpdateService.CurrentVersion)
        {
            MessageBox.Show(this, Strings.UpdateNone, Strings.MenuCheckUpdates, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        if (MessageBox.Show(this, string.Format(Strings.UpdateAvailable, last.Version), Strings.MenuCheckUpdates, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
        var download = await AutoUpdateService.GetUpdateStreamAsync(last);
        try
        {
            // A missing download stream is thrown as an error so that the catch below shows it.
            using var stream = download.Item1 ?? throw new IOException(Strings.UpdateFailed);
            // An installed copy runs the new installer; a portable one is replaced, its old file
            // removed at the next start (AutoUpdateService.CleanOldExe).
            bool isMSI = AutoUpdateService.IsCurrentAppInstanceIsMSI;
            string exe = typeof(Program).Assembly.Location;
            // The installer goes to the temp folder under its own file name; a portable copy
            // downloads next to the exe as .new.
            string target = isMSI ? Path.Combine(Path.GetTempPath(), Path.GetFileName(last.Installer)) : exe + ".new";
            // The inner using closes the file before it is started or moved.
            using (var file = File.Create(target)) await stream.CopyToAsync(file);
            if (isMSI)
            {
                // The installer is started and this method returns without closing the app.
                System.Diagnostics.Process.Start(target);
                return;
            }
            // The running exe is renamed to .old rather than overwritten, after any earlier .old
            // is deleted (File.Delete does nothing if there is none), and then the download takes
            // its name.
            File.Delete(exe + ".old");
            File.Move(exe, exe + ".old");
            File.Move(target, exe);
            // The new version takes effect at the next start.
            MessageBox.Show(this, Strings.UpdateDone, Strings.MenuCheckUpdates, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
