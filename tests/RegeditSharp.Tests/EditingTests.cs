/*
 * Drives the registry editor window through its private event handlers and edit forms, then checks
 * what its tree and value list show and what the registry holds. Tests create their keys with
 * MakeKey, act inside WithWindow, and most reopen the keys with Key afterwards; dialogs are
 * handled by WhenShown and AnswerMessage, set up before the call that opens them.
 */
using Microsoft.Win32;
using RegeditSharp.Controls;
using RegeditSharp.EditForms;

namespace RegeditSharp.Tests;

public class EditingTests : UiTest
{
    /// <summary>
    /// Paths in these tests are given below HKEY_CURRENT_USER.
    /// </summary>
    private void Select(string path) => TypePath(@"HKEY_CURRENT_USER\" + path);

    /// <summary>
    /// Rows are found by their Tag, the value name; the default value's row has an empty tag. First
    /// throws when no row has the name.
    /// </summary>
    private ListViewItem Row(string name) => Values.Items.Cast<ListViewItem>().First(a => (string)a.Tag == name);

    /// <summary>
    /// EndEdit(true) cancels the label edit that a new key opens, so the key keeps the name it was
    /// given.
    /// </summary>
    private void EndLabelEdit() => ((TreeView)Tree).SelectedNode?.EndEdit(true);

    [Fact]
    public void NewKeysAndValuesOfEachKindGetUniqueNamesAndLandInTheRegistry()
    {
        MakeKey(@"Software\EditTests\New");
        WithWindow(() =>
        {
            Select(@"Software\EditTests\New");
            // Two new keys in a row get numbers 1 and 2, the second avoiding the name the first
            // took.
            Call(Editor, "NewKeyToolStripMenuItem1_Click", null, EventArgs.Empty);
            EndLabelEdit();
            Select(@"Software\EditTests\New");
            Call(Editor, "NewKeyToolStripMenuItem1_Click", null, EventArgs.Empty);
            EndLabelEdit();
            foreach (var handler in new[] { "NewString", "NewDWORD", "NewQWORD", "NewMultiString", "NewStringExpandable", "NewBinary" })
            {
                Select(@"Software\EditTests\New");
                // Only the expandable string's handler ends in StripMenuItem_Click; the others end
                // in ToolStripMenuItem_Click.
                Call(Editor, handler + (handler == "NewStringExpandable" ? "StripMenuItem_Click" : "ToolStripMenuItem_Click"), null, EventArgs.Empty);
            }
            // Values are numbered in the order made, across kinds: the third new value, whatever
            // its kind, is New Value #3. SubItems[1] is the type column.
            Assert.Equal(new[] { "REG_SZ", "REG_DWORD", "REG_QWORD", "REG_MULTI_SZ", "REG_EXPAND_SZ", "REG_BINARY" }, Enumerable.Range(1, 6).Select(i => Row($"New Value #{i}").SubItems[1].Text));
        });
        using var key = Key(@"Software\EditTests\New");
        // Ordered and compared ignoring case, as the names read back need not have the case they
        // were made with.
        Assert.Equal(new[] { "new key #1", "new key #2" }, key.GetSubKeyNames().OrderBy(a => a), StringComparer.OrdinalIgnoreCase);
        // Mono drops the empty expandable string and binary when it reads the key again.
        Assert.Equal(new[] { "String", "DWord", "QWord", "MultiString" }, Enumerable.Range(1, 4).Select(i => key.GetValueKind($"New Value #{i}").ToString()));
        // A new DWORD holds 0, and a new multi-string holds no lines.
        Assert.Equal(0, key.GetValue("New Value #2"));
        Assert.Empty((string[])key.GetValue("New Value #4"));
    }

    [Fact]
    public void EachEditorWritesWhatWasTypedInItsKindAndRefusesWhatItsKindCannotHold()
    {
        MakeKey(@"Software\EditTests\Editors", ("Text", "old", RegistryValueKind.ExpandString), ("Lines", new[] { "x" }, RegistryValueKind.MultiString),
            ("Number", 1, RegistryValueKind.DWord), ("Large", 1L, RegistryValueKind.QWord), ("Bytes", new byte[] { 1 }, RegistryValueKind.Binary));
        string refusal = null;
        WithWindow(() =>
        {
            Select(@"Software\EditTests\Editors");
            // The string form keeps %TEMP% as typed, and the value stays ExpandString instead of
            // becoming a plain string.
            WhenShown<EditStringForm>(form => { Named<TextBox>(form, "DataBox").Text = "%TEMP%\\new"; Named<Button>(form, "OkButton").PerformClick(); });
            Editor.ShowEditForm(Row("Text"));
            // The empty middle line is dropped: the value is written as the two lines one and two.
            WhenShown<EditStringMultiForm>(form => { Named<TextBox>(form, "DataBox").Text = "one\r\n\r\ntwo"; Named<Button>(form, "OkButton").PerformClick(); });
            Editor.ShowEditForm(Row("Lines"));
            WhenShown<EditDWORDForm>(form =>
            {
                var data = Named<TextBox>(form, "DataBox");
                // 100000000 read as hexadecimal is 0x100000000, one more than a DWORD holds, so OK
                // shows a message instead of writing.
                data.Text = "100000000";
                // The message box is answered OK, and message() then gives its text.
                var message = AnswerMessage(DialogResult.OK);
                Named<Button>(form, "OkButton").PerformClick();
                refusal = message();
                // ff is read while hexadecimal is chosen; switching to decimal keeps the value
                // 255, which is what is written and shown as 0x000000ff (255).
                data.Text = "ff";
                Named<RadioButton>(form, "DecimalButton").Checked = true;
                Named<Button>(form, "OkButton").PerformClick();
            });
            Editor.ShowEditForm(Row("Number"));
            // 18446744073709551615 is 2^64 - 1, the largest unsigned 64-bit number; it is stored
            // with the same bits, which read back as the signed long -1.
            WhenShown<EditQWORDForm>(form => { Named<RadioButton>(form, "DecimalButton").Checked = true; Named<TextBox>(form, "DataBox").Text = "18446744073709551615"; Named<Button>(form, "OkButton").PerformClick(); });
            Editor.ShowEditForm(Row("Large"));
            // Hex pairs split by spaces, in either case: 0a 1F ff gives the bytes 10, 31 and 255.
            WhenShown<EditBinaryForm>(form => { Named<TextBox>(form, "DataBox").Text = "0a 1F ff"; Named<Button>(form, "OkButton").PerformClick(); });
            Editor.ShowEditForm(Row("Bytes"));
            Assert.Equal("0x000000ff (255)", Row("Number").SubItems[2].Text);
        });
        Assert.Contains("not a valid number", refusal);
        using var key = Key(@"Software\EditTests\Editors");
        Assert.Equal("%TEMP%\\new", key.GetValue("Text", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
        Assert.Equal(RegistryValueKind.ExpandString, key.GetValueKind("Text"));
        Assert.Equal(new[] { "one", "two" }, key.GetValue("Lines"));
        Assert.Equal(255, key.GetValue("Number"));
        Assert.Equal(-1L, key.GetValue("Large"));
        Assert.Equal(new byte[] { 0x0a, 0x1f, 0xff }, key.GetValue("Bytes"));
    }

    [Fact]
    public void RenamingAKeyKeepsItsSubtreeAndRenamingAValueKeepsItsData()
    {
        MakeKey(@"Software\EditTests\Rename\Old\Deep", ("Inner", "kept", RegistryValueKind.String));
        MakeKey(@"Software\EditTests\Rename\Old", ("Before", 7, RegistryValueKind.DWord), ("Other", "x", RegistryValueKind.String));
        WithWindow(() =>
        {
            Select(@"Software\EditTests\Rename\Old");
            // Calls the tree's rename handler with the label New, as if the user had typed it.
            Call(Editor, "myVirtualTreeView1_OnAfterLabelEdit", Tree, new MyVirtualTreeView.MyNodeLabelEditEventArgs(Tree.SelectedNode, "New"));
            Select(@"Software\EditTests\Rename\New");
            int row = Values.Items.IndexOf(Row("Before"));
            // LabelEditEventArgs takes the row's index and the new name.
            Call(Editor, "ctlListViewValues_AfterLabelEdit", Values, new LabelEditEventArgs(row, "After"));
            // The name of another value is refused, and neither value changes.
            var message = AnswerMessage(DialogResult.OK);
            Call(Editor, "ctlListViewValues_AfterLabelEdit", Values, new LabelEditEventArgs(Values.Items.IndexOf(Row("After")), "Other"));
            Assert.Contains("Other", message());
        });
        Assert.Null(Key(@"Software\EditTests\Rename\Old"));
        using var renamed = Key(@"Software\EditTests\Rename\New");
        Assert.Equal("kept", renamed.OpenSubKey("Deep").GetValue("Inner"));
        Assert.Equal(7, renamed.GetValue("After"));
        Assert.Equal("x", renamed.GetValue("Other"));
        Assert.Null(renamed.GetValue("Before"));
    }

    [Fact]
    public void DeletingAKeyAndSeveralValues()
    {
        MakeKey(@"Software\EditTests\Delete\Gone\Sub");
        MakeKey(@"Software\EditTests\Delete", ("a", "1", RegistryValueKind.String), ("b", "2", RegistryValueKind.String), ("c", "3", RegistryValueKind.String));
        WithWindow(() =>
        {
            Select(@"Software\EditTests\Delete\Gone");
            // Each confirmation is answered Yes before the handler that asks for it runs.
            AnswerMessage(DialogResult.Yes);
            Call(Editor, "DeleteToolStripMenuItem_Click", null, EventArgs.Empty);
            Select(@"Software\EditTests\Delete");
            Row("a").Selected = Row("c").Selected = true;
            AnswerMessage(DialogResult.Yes);
            Call(Editor, "DeleteToolStripMenuItemValues_Click", null, EventArgs.Empty);
            // Left are the default value's row, with its empty tag, and b.
            Assert.Equal(new[] { "", "b" }, Values.Items.Cast<ListViewItem>().Select(a => (string)a.Tag));
        });
        using var key = Key(@"Software\EditTests\Delete");
        Assert.Empty(key.GetSubKeyNames());
        Assert.Equal(new[] { "b" }, key.GetValueNames());
    }

    [Fact]
    public void CopyCutAndPasteMoveAKeysSubtreeAndValuesAndTheTreeFollows()
    {
        MakeKey(@"Software\EditTests\Paste\Source\Child", ("v", "x", RegistryValueKind.String));
        MakeKey(@"Software\EditTests\Paste\Source", ("Number", 5, RegistryValueKind.DWord));
        MakeKey(@"Software\EditTests\Paste\Target\Existing");
        MakeKey(@"Software\EditTests\Paste\Moved");
        // Names of the selected node's children, lowercased for comparison.
        string[] Children() => Tree.SelectedNode.GetNodes(Tree).Select(a => a.GetText(Tree).ToLowerInvariant()).ToArray();
        WithWindow(() =>
        {
            Select(@"Software\EditTests\Paste\Source");
            Call(Editor, "CopyToolStripMenuItem_Click", null, EventArgs.Empty);
            Row("Number").Selected = true;
            Call(Editor, "CopyValueToolStripMenuItem_Click", null, EventArgs.Empty);
            Select(@"Software\EditTests\Paste\Target");
            // Target is expanded before pasting, so the check below sees the pasted key in the
            // open tree.
            Tree.SelectedNode.Expand(Tree);
            Call(Editor, "PasteToolStripMenuItem_Click", null, EventArgs.Empty);
            // The key paste copies Source with its subtree under Target, and the value paste puts
            // Number into Target itself.
            Call(Editor, "PasteValueToolStripMenuItem_Click", null, EventArgs.Empty);
            WaitForValues();
            Assert.Contains("Number", Rows(0));
            Assert.Equal(new[] { "existing", "source" }, Children());
            Select(@"Software\EditTests\Paste\Moved");
            // Cut then paste moves Moved: it ends under Target and is gone from Paste, while the
            // copied Source stays.
            Call(Editor, "CutToolStripMenuItem_Click", null, EventArgs.Empty);
            Select(@"Software\EditTests\Paste\Target");
            Call(Editor, "PasteToolStripMenuItem_Click", null, EventArgs.Empty);
            Assert.Equal(new[] { "existing", "moved", "source" }, Children());
            Select(@"Software\EditTests\Paste");
            // Moved no longer shows under Paste once it has been cut and pasted.
            Assert.Equal(new[] { "source", "target" }, Children());
        });
        using var target = Key(@"Software\EditTests\Paste\Target");
        Assert.Equal("x", target.OpenSubKey(@"Source\Child").GetValue("v"));
        Assert.Equal(5, target.OpenSubKey("Source").GetValue("Number"));
        Assert.Equal(5, target.GetValue("Number"));
        Assert.NotNull(Key(@"Software\EditTests\Paste\Source"));
        Assert.NotNull(target.OpenSubKey("Moved"));
        Assert.Null(Key(@"Software\EditTests\Paste\Moved"));
    }

    [Fact]
    public void AValueStarredAsFavoriteShowsInTheFavoritesMenuAndOpensIt()
    {
        MakeKey(@"Software\EditTests\Favorite", ("Starred", "s", RegistryValueKind.String), ("Other", "o", RegistryValueKind.String));
        WithWindow(() =>
        {
            Select(@"Software\EditTests\Favorite");
            // The form handler is set before the row is checked, since checking the star opens the
            // name form.
            WhenShown<AddFavoriteForm>(form => { Named<TextBox>(form, "NameBox").Text = "My value"; Named<Button>(form, "OkButton").PerformClick(); });
            Row("Starred").Checked = true;
            Assert.True(Row("Starred").Checked);
            // Navigates away first, so clicking the favorite must bring the key back.
            TypePath(@"HKEY_LOCAL_MACHINE");
            var favorites = Field<ToolStripMenuItem>(Window, "_FavoritesMenu");
            var item = favorites.DropDownItems.Cast<ToolStripItem>().Single(a => a.Text == "My value");
            item.PerformClick();
            WaitForValues();
            Assert.EndsWith(@"EditTests\Favorite", SelectedPath, StringComparison.OrdinalIgnoreCase);
            // Opening the favorite also selects the starred value, and only it.
            Assert.Equal(new[] { "Starred" }, Values.SelectedItems.Cast<ListViewItem>().Select(a => a.Text));
        });
    }

    [Fact]
    public void AnExportedBranchIsRestoredByItsImport()
    {
        MakeKey(@"Software\EditTests\Export\Sub", ("Deep", new byte[] { 9, 8 }, RegistryValueKind.Binary));
        MakeKey(@"Software\EditTests\Export", ("Top", "t", RegistryValueKind.String));
        string file = Path.Combine(Folder, "export.reg");
        WithWindow(() =>
        {
            Select(@"Software\EditTests\Export");
            // The export format is a non-public nested enum, so its value is made by name through
            // reflection; the handler returns a Task the test pumps the UI for.
            var export = (Task)Call(Editor, "ExportRegFileAsync", Editor.SelectedPath, file, Enum.Parse(typeof(RegistryEditorForm).GetNestedType("ImportExportType", System.Reflection.BindingFlags.NonPublic), "FILE_TYPE_REGEDIT5"));
            PumpUntil(() => export.IsCompleted);
            // The branch is deleted so that only the import can bring it back.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\EditTests\Export");
            // Imported into the parent key, given with a Computer prefix.
            var import = (Task)Call(Editor, "ImportRegFileAsync", @"Computer\HKEY_CURRENT_USER\Software", file, Enum.Parse(typeof(RegistryEditorForm).GetNestedType("ImportExportType", System.Reflection.BindingFlags.NonPublic), "FILE_TYPE_REGEDIT5"));
            PumpUntil(() => import.IsCompleted);
            Assert.Null(import.Exception);
        });
        using var restored = Key(@"Software\EditTests\Export");
        Assert.Equal("t", restored.GetValue("Top"));
        Assert.Equal(new byte[] { 9, 8 }, restored.OpenSubKey("Sub").GetValue("Deep"));
    }
}
