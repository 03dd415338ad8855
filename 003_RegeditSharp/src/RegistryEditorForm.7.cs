using System.Text;
using Microsoft.Win32;
using RegeditSharp.Controls;
using RegeditSharp.ImportExport;
using RegeditSharp.Models;
using RegeditSharp.Resources;

namespace RegeditSharp;

public partial class RegistryEditorForm
{
    /// <summary>
    /// The key that Copy or Cut took, for Paste in any tab; a cut key is deleted once pasted.
    /// </summary>
    private static (string Path, bool IsCut)? s_CopiedKey;

    private void ContextMenuValues_Opening(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        UpdateEditValuesMenu(ctlListViewValues.SelectedItems.Count);
        PasteValueToolStripMenuItem.Enabled = Clipboard.ContainsData(CLIPBOARD_FORMAT_EXPORT);
    }

    private void ctlListViewValues_SelectedIndexChanged(object? sender, EventArgs e)
    {
        // The values menu's shortcut keys follow the selection even while the menu is closed.
        UpdateEditValuesMenu(ctlListViewValues.SelectedItems.Count);
    }

    private void SelectAllValueToolStripMenuItem_Click(object? sender, EventArgs e)
    {
        foreach (ListViewItem item in ctlListViewValues.Items) item.Selected = true;
    }

    private async void ExportAllStripMenuItem_Click(object? sender, EventArgs e)
    {
        await ExportBranch(null);
    }

    /// <summary>
    /// The main window's Delete: the values selected in the list when it has the focus, as the
    /// values' menu deletes them; else the selected key. As in the tree's menu, a computer node
    /// or a hive, whose parent is a computer node, is not deleted.
    /// </summary>
    internal void DeleteSelected()
    {
        if (ctlListViewValues.ContainsFocus) DeleteToolStripMenuItemValues_Click(null, EventArgs.Empty);
        else if (!IsRootNode(SelectedNode) && !IsRootNode(SelectedNode.GetParent(myVirtualTreeView1))) DeleteNode(myVirtualTreeView1, SelectedNode);
    }

    private void CopyToolStripMenuItem_Click(object? sender, EventArgs e)
    {
        if (SelectedNode is MyVirtualTreeNode node) s_CopiedKey = (node.GetFullPath(myVirtualTreeView1), false);
    }

    private void CutToolStripMenuItem_Click(object? sender, EventArgs e)
    {
        if (SelectedNode is MyVirtualTreeNode node) s_CopiedKey = (node.GetFullPath(myVirtualTreeView1), true);
    }

    /// <summary>
    /// Copies the copied key, with its subkeys and values, below the selected key; a cut key is
    /// then deleted from where it was.
    /// </summary>
    private void PasteToolStripMenuItem_Click(object? sender, EventArgs e)
    {
        if (s_CopiedKey is not { } copied || SelectedNode is not MyVirtualTreeNode target) return;
        string targetPath = target.GetFullPath(myVirtualTreeView1);
        string name = copied.Path.Substring(copied.Path.LastIndexOf(s_RegistrySeparator) + 1);
        try
        {
            if ((targetPath + s_RegistrySeparator).StartsWith(copied.Path + s_RegistrySeparator, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException(string.Format(Strings.PasteKeyInItself, name));
            using var source = RegistryItemKey.GetRegistryKey(copied.Path);
            using var parent = RegistryItemKey.GetRegistryKey(targetPath, RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl);
            if (source is null || parent is null) return;
            using (var existing = parent.OpenSubKey(name))
            {
                if (existing is not null) throw new InvalidOperationException(string.Format(Strings.PasteKeyExists, name));
            }
            using (var destination = parent.CreateSubKey(name, true))
            {
                RegistryItemKey.CopyRegistry(source, destination);
            }
            if (copied.IsCut)
            {
                string sourceParent = copied.Path.Substring(0, copied.Path.LastIndexOf(s_RegistrySeparator));
                using (var oldParent = RegistryItemKey.GetRegistryKey(sourceParent, RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl))
                {
                    oldParent?.DeleteSubKeyTree(name, false);
                }
                s_CopiedKey = null;
                if (ExpandTreeViewWithPath(myVirtualTreeView1, sourceParent) is MyVirtualTreeNode oldParentNode)
                {
                    oldParentNode.LoadItem(myVirtualTreeView1);
                    ExpandAddNewAndRemoveOld(myVirtualTreeView1, oldParentNode);
                }
            }
            target.LoadItem(myVirtualTreeView1);
            ExpandAddNewAndRemoveOld(myVirtualTreeView1, target);
            target.Expand(myVirtualTreeView1);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Puts the selected values on the clipboard as registry file text.
    /// </summary>
    private void CopyValueToolStripMenuItem_Click(object? sender, EventArgs e)
    {
        string[] names = ctlListViewValues.SelectedItems.Cast<ListViewItem>().Select(a => a.Tag as string ?? string.Empty).ToArray();
        if (names.Length == 0 || SelectedNode is not MyVirtualTreeNode node) return;
        using var stream = new MemoryStream();
        using (var export = new ExportNT5(stream))
        {
            ExportService.ExportValues(export, node.GetFullPath(myVirtualTreeView1), names);
        }
        string text = Encoding.Unicode.GetString(stream.ToArray()).TrimStart('\uFEFF');
        var data = new DataObject();
        data.SetData(CLIPBOARD_FORMAT_EXPORT, text);
        data.SetText(text);
        Clipboard.SetDataObject(data, true);
    }

    private void CutValueToolStripMenuItem_Click(object? sender, EventArgs e)
    {
        CopyValueToolStripMenuItem_Click(sender, e);
        using var key = RegistryItemKey.GetRegistryKey(SelectedNode!.GetFullPath(myVirtualTreeView1), RegistryKeyPermissionCheck.ReadWriteSubTree,
            System.Security.AccessControl.RegistryRights.QueryValues | System.Security.AccessControl.RegistryRights.SetValue);
        foreach (ListViewItem item in ctlListViewValues.SelectedItems) key?.DeleteValue(item.Tag as string, false);
        ShowValues(SelectedNode!);
    }

    /// <summary>
    /// Writes the values on the clipboard into the selected key.
    /// </summary>
    private void PasteValueToolStripMenuItem_Click(object? sender, EventArgs e)
    {
        if (Clipboard.GetData(CLIPBOARD_FORMAT_EXPORT) is not string text || SelectedNode is not MyVirtualTreeNode node) return;
        try
        {
            using var stream = new MemoryStream(Encoding.Unicode.GetBytes(text));
            new ImportNT(stream).Import(new ImportBuilder(), node.GetFullPath(myVirtualTreeView1));
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        ShowValues(node);
    }

    /// <summary>
    /// The check mark of a key is its star: checking it adds the key to the favourites, unchecking
    /// removes it.
    /// </summary>
    private void myVirtualTreeView1_BeforeCheck(object sender, MyVirtualTreeView.MyVirtualTreeViewCancelEventArgs e)
    {
        if (IsRootNode(e.Node))
        {
            e.Cancel = true;
            return;
        }
        string path = e.Node.GetFullPath(myVirtualTreeView1);
        if (IsFavorite(path))
        {
            foreach (var favorite in RegistryItemKey.GetRegeditFavorites().Where(a => string.Compare(a.Value, path, true) == 0).ToList())
                RegistryItemKey.RemoveFavorite(favorite.Key);
        }
        else if (!AddSelectedNodeToFavorite(e.Node))
        {
            e.Cancel = true;
            return;
        }
        MdiParent.LoadFavorites();
    }

    private void myVirtualTreeView1_MouseMove(object? sender, MouseEventArgs e)
    {
        // The hand shows over a key's star.
        myVirtualTreeView1.Cursor = myVirtualTreeView1.HitTest(e.Location).Location == TreeViewHitTestLocations.StateImage ? Cursors.Hand : Cursors.Default;
    }

    private void myVirtualTreeView1_MouseUp(object? sender, MouseEventArgs e)
    {
        // The mouse side buttons go back and forward over the tree too.
        if (e.Button == MouseButtons.XButton1) NodeGoToPrevious();
        else if (e.Button == MouseButtons.XButton2) NodeGoToNext();
    }

    /// <summary>
    /// Imports the file into the registry by its kind, with its progress shown, then refreshes the
    /// tree. Values with no key line go to pRegistryPath; a hive file is loaded below it.
    /// </summary>
    private async Task ImportRegFileAsync(string pRegistryPath, string pFileName, ImportExportType pImportExportType)
    {
        if (pImportExportType == ImportExportType.FILE_TYPE_REGEDT32)
        {
            using var key = RegistryItemKey.GetRegistryKey(pRegistryPath);
            int result = RegistryItemKey.RegLoadHive(key, Path.GetFileNameWithoutExtension(pFileName), pFileName);
            if (result != 0) throw new System.ComponentModel.Win32Exception(result);
        }
        else if (pImportExportType != ImportExportType.FILE_TYPE_STREAM)
        {
            progressBarLoading.Visible = true;
            try
            {
                await Task.Run(() =>
                {
                    using var stream = File.OpenRead(pFileName);
                    IImport import = pImportExportType == ImportExportType.FILE_TYPE_TEXT ? new ImportJSON(stream) : new ImportNT(stream);
                    import.Import(new ImportBuilder(), pRegistryPath, progress => BeginInvoke(new Action(() =>
                    {
                        progressBarLoading.Maximum = (int)Math.Max(1, Math.Min(int.MaxValue, progress.Length));
                        progressBarLoading.Value = (int)Math.Min(progressBarLoading.Maximum, progress.Position);
                    })));
                });
            }
            finally
            {
                progressBarLoading.Visible = false;
            }
        }
        RefreshAll();
    }
}
