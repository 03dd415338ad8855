using RegeditSharp.Controls;
using RegeditSharp.Models;
using RegeditSharp.Resources;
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
    private readonly ComponentTextExtender _Texts = new() { ResourceClassName = "RegeditSharp.Resources.Strings" };
    private readonly ToolStripMenuItem _DeleteItem;
    private readonly ToolStripMenuItem _FavoritesMenu;
    // Read from the values worker threads, so it is replaced whole, never changed in place.
    private volatile HashSet<string> _Favorites = new(StringComparer.OrdinalIgnoreCase);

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
            Item("MenuExport", Keys.None, async () => await Editor?.ExportBranch(Editor.SelectedPath)!),
            new ToolStripSeparator(),
            Item("MenuExit", Keys.None, Close));
        _DeleteItem = Item("Delete", Keys.Delete, () => Editor?.DeleteNode(Editor.TreeView, Editor.SelectedNode));
        var edit = Menu("MenuEdit", _DeleteItem);
        var view = Menu("MenuView",
            Item("MenuRefresh", Keys.F5, () => Editor?.RefreshAll()),
            Item("MenuAddressBar", Keys.Control | Keys.L, () => Editor?.FocusAddressBar()));
        var go = Menu("MenuGo",
            Item("IDS_PREVIOUS", Keys.None, () => Editor?.NodeGoToPrevious()),
            Item("IDS_NEXT", Keys.None, () => Editor?.NodeGoToNext()),
            Item("IDS_PARENT", Keys.None, () => Editor?.NodeGoToTop()));
        _FavoritesMenu = Menu("MenuFavorites");
        _Menu.Items.AddRange([file, edit, view, go, _FavoritesMenu]);
        _Texts.EndInit();

        Controls.Add(_Tabs);
        Controls.Add(_Menu);
        MainMenuStrip = _Menu;
        LoadFavorites();

        Load += (sender, e) =>
        {
            var lastKeys = RegistryItemKey.GetLastOpenedKeys()?.Where(a => !string.IsNullOrEmpty(a)).ToArray();
            foreach (var path in lastKeys is { Length: > 0 } ? lastKeys : [Constants.Computer])
                OpenNewTab(path, _Tabs.TabCount == 0);
        };
        FormClosing += (sender, e) => RegistryItemKey.SetLastOpenedKeys(Editors.Select(a => a.SelectedPath).ToArray());
    }

    private ToolStripMenuItem Menu(string key, params ToolStripItem[] items)
    {
        var menu = new ToolStripMenuItem();
        _Texts.SetText_ResourceKey(menu, key);
        menu.DropDownItems.AddRange(items);
        return menu;
    }

    private ToolStripMenuItem Item(string key, Keys shortcut, Action action)
    {
        var item = new ToolStripMenuItem { ShortcutKeys = shortcut };
        _Texts.SetText_ResourceKey(item, key);
        item.Click += (sender, e) => action();
        return item;
    }

    /// <summary>
    /// The registry view of the tab shown.
    /// </summary>
    internal RegistryEditorForm? Editor => _Tabs.SelectedTab?.Controls.OfType<RegistryEditorForm>().FirstOrDefault();

    internal IEnumerable<RegistryEditorForm> Editors => _Tabs.TabPages.Cast<TabPage>().SelectMany(a => a.Controls.OfType<RegistryEditorForm>());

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
        editor.SetRegistryPath(string.IsNullOrEmpty(fullPath) ? Constants.Computer : fullPath!);
    }

    private void CloseTab()
    {
        if (_Tabs.SelectedTab is TabPage page && _Tabs.TabCount > 1)
        {
            _Tabs.TabPages.Remove(page);
            page.Dispose();
        }
    }

    public bool IsFavorite(string fullPath) => _Favorites.Contains(fullPath);

    /// <summary>
    /// Reads the favourites again, into the Favorites menu: each opens its key, or its value.
    /// </summary>
    public void LoadFavorites()
    {
        var favorites = RegistryItemKey.GetRegeditFavorites().ToList();
        _Favorites = new HashSet<string>(favorites.Select(a => a.Value), StringComparer.OrdinalIgnoreCase);
        _FavoritesMenu.DropDownItems.Clear();
        foreach (var favorite in favorites)
        {
            var item = new ToolStripMenuItem(favorite.Key) { ToolTipText = favorite.Value.Replace('\0', '\\') };
            item.Click += (sender, e) => Editor?.SetRegistryPath(favorite.Value);
            _FavoritesMenu.DropDownItems.Add(item);
        }
        foreach (var editor in Editors) editor.TreeView.Invalidate();
    }

    public void SetDeleteStripEnabled(bool enabled)
    {
        _DeleteItem.Enabled = enabled;
    }
}
