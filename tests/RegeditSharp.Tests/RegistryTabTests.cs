/*
 * Drives one editor tab through the tree, values list, address bar, breadcrumb, tree icons,
 * history, tabs and refresh. Each test builds its keys first with MakeKey and then works inside
 * WithWindow. Paths are compared ignoring case, and tree texts are lowercased before comparison,
 * so these checks do not depend on the case the tree shows.
 */
using Microsoft.Win32;

namespace RegeditSharp.Tests;

public class RegistryTabTests : UiTest
{
    [Fact]
    public void ExpandingAKeyListsItsSubkeysSorted()
    {
        foreach (var name in new[] { "Key 10", "b", "Key 2", "A" }) MakeKey(@"Software\TabTests\Expand\" + name);
        WithWindow(() =>
        {
            TypePath(@"HKEY_CURRENT_USER\Software\TabTests\Expand");
            var node = Tree.SelectedNode;
            node.Expand(Tree);
            // The names sort as text, not as numbers: "key 10" comes before "key 2" because '1'
            // sorts before '2'.
            Assert.Equal(new[] { "a", "b", "key 10", "key 2" }, node.GetNodes(Tree).Select(a => a.GetText(Tree).ToLowerInvariant()));
        });
    }

    [Fact]
    public void SelectingAKeyListsItsValuesWithKindDataAndSize()
    {
        MakeKey(@"Software\TabTests\Values",
            ("Count", 42, RegistryValueKind.DWord), ("Text", "a & b", RegistryValueKind.String),
            ("Big", 5L, RegistryValueKind.QWord), ("Blob", new byte[] { 1, 255 }, RegistryValueKind.Binary));
        WithWindow(() =>
        {
            TypePath(@"HKEY_CURRENT_USER\Software\TabTests\Values");
            // Rows are sorted by name with the unset default value first; columns 0 to 3 hold the
            // name, kind, data and size.
            Assert.Equal(new[] { "(Default)", "Big", "Blob", "Count", "Text" }, Rows(0));
            Assert.Equal(new[] { "REG_SZ", "REG_QWORD", "REG_BINARY", "REG_DWORD", "REG_SZ" }, Rows(1));
            // DWORD and QWORD data show eight hex digits followed by the decimal in brackets, with
            // 0x0000002a being 42; binary data shows as lowercase hex pairs.
            Assert.Equal(new[] { "(value not set)", "0x00000005 (5)", "01 ff", "0x0000002a (42)", "a & b" }, Rows(2));
            // The sizes are 0 for the unset default, 8 for the QWORD, 2 for the two bytes, 4 for
            // the DWORD, and 5 for the five characters of "a & b".
            Assert.Equal(new[] { "0", "8", "2", "4", "5" }, Rows(3));
        });
    }

    [Fact]
    public void TheAddressBarSelectsATypedPathAndKeepsTheSelectionForAMissingOne()
    {
        MakeKey(@"Software\TabTests\Address\Inner");
        WithWindow(() =>
        {
            // HKCU is expanded to HKEY_CURRENT_USER under the Computer node.
            TypePath(@"HKCU\Software\TabTests\Address\Inner");
            Assert.Equal(@"Computer\HKEY_CURRENT_USER\Software\TabTests\Address\Inner", SelectedPath, ignoreCase: true);
            TypePath(@"HKEY_CURRENT_USER\Software\TabTests\Nowhere");
            Assert.Equal(@"Computer\HKEY_CURRENT_USER\Software\TabTests\Address\Inner", SelectedPath, ignoreCase: true);
            // The suggestions for a typed path carry the path before them.
            PathBox.Text = @"HKEY_CURRENT_USER\Software\TabTests\Addr";
            Assert.Contains(@"HKEY_CURRENT_USER\Software\tabtests\address", Field<AutoCompleteStringCollection>(Editor, "_AutoCompleteStringCollection").Cast<string>(), StringComparer.OrdinalIgnoreCase);
        });
    }

    [Fact]
    public void TheBreadcrumbOpensTheKeyOfASegment()
    {
        MakeKey(@"Software\TabTests\Crumb\Leaf");
        MakeKey(@"Software\TabTests\Crumb\Other");
        WithWindow(() =>
        {
            TypePath(@"HKEY_CURRENT_USER\Software\TabTests\Crumb\Leaf");
            // There is one breadcrumb item per path segment, from Computer down to the selected
            // key.
            var crumbs = Field<MenuStrip>(Editor, "ctlBreadcrumb").Items.Cast<ToolStripItem>().ToList();
            Assert.Equal(new[] { "Computer", "HKEY_CURRENT_USER", "Software", "TabTests", "Crumb", "Leaf" }, crumbs.Select(a => a.Text), StringComparer.OrdinalIgnoreCase);
            // Mono gives a segment the mouse's place within the whole bar.
            void Click(ToolStripItem crumb, int x)
            {
                var e = new MouseEventArgs(MouseButtons.Left, 1, crumb.Bounds.X + x, crumb.Bounds.Y + 5, 0);
                Call(crumb, "OnMouseDown", e);
                Call(crumb, "OnMouseUp", e);
            }
            // A press 5 pixels from a segment's right edge opens its drop-down without changing
            // the selection.
            Click(crumbs[4], crumbs[4].Width - 5);
            Assert.True(((ToolStripMenuItem)crumbs[4]).DropDown.Visible);
            // The drop-down shows every subkey of the segment.
            var list = (ListView)((ToolStripControlHost)((ToolStripMenuItem)crumbs[4]).DropDown.Items[0]).Control;
            Assert.Equal(new[] { "Leaf", "Other" }, list.Items.Cast<ListViewItem>().Select(a => a.Text), StringComparer.OrdinalIgnoreCase);
            // The list is sized so that its last row lies fully inside its client area.
            Assert.True(list.GetItemRect(1).Bottom <= list.ClientSize.Height);
            Assert.EndsWith(@"Crumb\Leaf", SelectedPath, StringComparison.OrdinalIgnoreCase);
            ((ToolStripMenuItem)crumbs[4]).HideDropDown();
            // A press 5 pixels from a segment's left edge goes to that segment's key, here
            // TabTests.
            Click(crumbs[3], 5);
            WaitForValues();
            Assert.Equal(@"Computer\HKEY_CURRENT_USER\Software\TabTests", SelectedPath, ignoreCase: true);
        });
    }

    [Fact]
    public void AKeyWhoseValueNamesAnImageShowsItAsItsIconInTheTree()
    {
        string image = Path.Combine(Folder, "red.png");
        using (var red = new Bitmap(16, 16))
        {
            using (var g = Graphics.FromImage(red)) g.Clear(Color.Red);
            red.Save(image, System.Drawing.Imaging.ImageFormat.Png);
        }
        // The key's default value holds the path of a 16 by 16 red PNG written to the scratch
        // folder.
        MakeKey(@"Software\TabTests\Icon", ("", image, RegistryValueKind.String));
        WithWindow(() =>
        {
            TypePath(@"HKEY_CURRENT_USER\Software\TabTests\Icon");
            var node = ((TreeView)Tree).SelectedNode;
            using var drawn = new Bitmap(Tree.ClientSize.Width, Tree.ClientSize.Height);
            using (var g = Graphics.FromImage(drawn))
                Call(Tree, "DrawItem", Tree, new DrawTreeNodeEventArgs(g, node, node.Bounds, TreeNodeStates.Default));
            int middle = node.Bounds.Top + node.Bounds.Height / 2;
            // Scans the node's middle row, from its left edge to the bitmap's right edge, for a
            // red pixel.
            Assert.Contains(Enumerable.Range(node.Bounds.Left, drawn.Width - node.Bounds.Left), x => drawn.GetPixel(x, middle).ToArgb() == Color.Red.ToArgb());
        });
    }

    [Fact]
    public void BackForwardAndUpMoveThroughTheHistory()
    {
        MakeKey(@"Software\TabTests\History\One");
        MakeKey(@"Software\TabTests\History\Two");
        WithWindow(() =>
        {
            TypePath(@"HKEY_CURRENT_USER\Software\TabTests\History\One");
            TypePath(@"HKEY_CURRENT_USER\Software\TabTests\History\Two");
            Editor.NodeGoToPrevious();
            Assert.EndsWith(@"History\One", SelectedPath, StringComparison.OrdinalIgnoreCase);
            Editor.NodeGoToNext();
            Assert.EndsWith(@"History\Two", SelectedPath, StringComparison.OrdinalIgnoreCase);
            // Going up to History is also recorded in the history, so Previous then returns to
            // Two.
            Editor.NodeGoToTop();
            Assert.EndsWith(@"TabTests\History", SelectedPath, StringComparison.OrdinalIgnoreCase);
            Editor.NodeGoToPrevious();
            Assert.EndsWith(@"History\Two", SelectedPath, StringComparison.OrdinalIgnoreCase);
        });
    }

    [Fact]
    public void ClosingATabShowsItsNeighboursKeyAndTheLastTabStays()
    {
        MakeKey(@"Software\TabTests\Tabs\One");
        MakeKey(@"Software\TabTests\Tabs\Two");
        // The window starts with one tab on One, taken from the last opened keys.
        RegeditSharp.Models.RegistryItemKey.SetLastOpenedKeys([@"HKEY_CURRENT_USER\Software\TabTests\Tabs\One"]);
        WithWindow(() =>
        {
            var tabs = Field<RegeditSharp.Controls.MyTabControl>(Window, "_Tabs");
            Tree.Focus();
            Window.OpenNewTab(@"HKEY_CURRENT_USER\Software\TabTests\Tabs\Two", false);
            Call(Window, "CloseTab");
            // After CloseTab, one tab remains, and the editor is visible and shows Two's key.
            Assert.Equal(1, tabs.TabCount);
            Assert.True(Editor.Visible);
            Assert.EndsWith(@"Tabs\Two", SelectedPath, StringComparison.OrdinalIgnoreCase);
            // A click inside the last tab's close box, found through CloseBounds, leaves that tab
            // open.
            var close = (Rectangle)Call(tabs, "CloseBounds", 0);
            Call(tabs, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, close.X + 1, close.Y + 1, 0));
            Assert.Equal(1, tabs.TabCount);
            Assert.EndsWith(@"Tabs\Two", SelectedPath, StringComparison.OrdinalIgnoreCase);
        });
    }

    [Fact]
    public void RefreshShowsAKeyAddedOrDeletedBehindTheProgramsBack()
    {
        MakeKey(@"Software\TabTests\Refresh\First\Inner");
        WithWindow(() =>
        {
            TypePath(@"HKEY_CURRENT_USER\Software\TabTests\Refresh");
            Tree.SelectedNode.Expand(Tree);
            MakeKey(@"Software\TabTests\Refresh\Second");
            // Second was added after the expand, so only RefreshAll can list it.
            Editor.RefreshAll();
            Assert.Equal(new[] { "first", "second" }, Tree.SelectedNode.GetNodes(Tree).Select(a => a.GetText(Tree).ToLowerInvariant()));
            // A selected key deleted with its subkeys listed goes from the tree.
            TypePath(@"HKEY_CURRENT_USER\Software\TabTests\Refresh\First");
            Tree.SelectedNode.Expand(Tree);
            // The key is deleted while it is selected and expanded; after RefreshAll it is gone
            // from its parent's subkeys.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\TabTests\Refresh\First");
            Editor.RefreshAll();
            TypePath(@"HKEY_CURRENT_USER\Software\TabTests\Refresh");
            Assert.Equal(new[] { "second" }, Tree.SelectedNode.GetNodes(Tree).Select(a => a.GetText(Tree).ToLowerInvariant()));
        });
    }
}
