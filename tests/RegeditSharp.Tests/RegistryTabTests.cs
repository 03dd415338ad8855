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
            Assert.Equal(new[] { "(Default)", "Big", "Blob", "Count", "Text" }, Rows(0));
            Assert.Equal(new[] { "REG_SZ", "REG_QWORD", "REG_BINARY", "REG_DWORD", "REG_SZ" }, Rows(1));
            Assert.Equal(new[] { "(value not set)", "0x00000005 (5)", "01 ff", "0x0000002a (42)", "a & b" }, Rows(2));
            Assert.Equal(new[] { "0", "8", "2", "4", "5" }, Rows(3));
        });
    }

    [Fact]
    public void TheAddressBarSelectsATypedPathAndKeepsTheSelectionForAMissingOne()
    {
        MakeKey(@"Software\TabTests\Address\Inner");
        WithWindow(() =>
        {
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
        WithWindow(() =>
        {
            TypePath(@"HKEY_CURRENT_USER\Software\TabTests\Crumb\Leaf");
            var crumbs = Field<MenuStrip>(Editor, "ctlBreadcrumb").Items.Cast<ToolStripItem>().ToList();
            Assert.Equal(new[] { "Computer", "HKEY_CURRENT_USER", "Software", "TabTests", "Crumb", "Leaf" }, crumbs.Select(a => a.Text), StringComparer.OrdinalIgnoreCase);
            Call(Editor, "VBreadCrumbButton_ButtonClick", crumbs[3], EventArgs.Empty);
            WaitForValues();
            Assert.Equal(@"Computer\HKEY_CURRENT_USER\Software\TabTests", SelectedPath, ignoreCase: true);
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
            Editor.NodeGoToTop();
            Assert.EndsWith(@"TabTests\History", SelectedPath, StringComparison.OrdinalIgnoreCase);
            Editor.NodeGoToPrevious();
            Assert.EndsWith(@"History\Two", SelectedPath, StringComparison.OrdinalIgnoreCase);
        });
    }

    [Fact]
    public void RefreshShowsAKeyAddedBehindTheProgramsBack()
    {
        MakeKey(@"Software\TabTests\Refresh\First");
        WithWindow(() =>
        {
            TypePath(@"HKEY_CURRENT_USER\Software\TabTests\Refresh");
            Tree.SelectedNode.Expand(Tree);
            MakeKey(@"Software\TabTests\Refresh\Second");
            Editor.RefreshAll();
            Assert.Equal(new[] { "first", "second" }, Tree.SelectedNode.GetNodes(Tree).Select(a => a.GetText(Tree).ToLowerInvariant()));
        });
    }
}
