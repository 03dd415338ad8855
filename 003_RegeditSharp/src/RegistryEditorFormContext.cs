/*
 * Drives the tree view's context menu and the key commands it offers. UpdateContextMenuTreeView
 * reads the node's text, its expansion state and its registry key to decide which items are
 * visible or enabled, and it rebuilds the export submenu. Registry keys are reached by loading a
 * node's item and wrapping the raw handle in its Tag in a non-owning SafeRegistryHandle, so the
 * tree keeps ownership of that handle. Export runs from a dynamic submenu item through
 * ExportBranch, which asks for a file, to ExportRegFileAsync, which either saves a hive file or
 * streams through an exporter chosen by the dialog's filter. New keys get a free temporary name,
 * are created under the selected node, inserted first in the tree and put straight into label
 * edit.
 */
using RegeditSharp.Controls;
using RegeditSharp.Resources;
using RegeditSharp.Utils;
using RegeditSharp.Winapi;

namespace RegeditSharp;

public partial class RegistryEditorForm :UserControl 
{
    /// <summary>
    /// A node counts as a root when it is null, when it has no parent, or when its parent's item
    /// handle is zero; the menu uses this to hide items that do not apply at the top of the tree.
    /// </summary>
    public  Boolean IsRootNode(MyVirtualTreeNode node)
    {
        MyVirtualTreeNode parentnode = node?.GetParent(myVirtualTreeView1);

        return parentnode == null || parentnode._hitem == IntPtr.Zero;
    }

    private void UpdateContextMenuTreeView(MyVirtualTreeNode node)
    {
        MyVirtualTreeView treeview = myVirtualTreeView1;
        String contentSegment = node?.GetText(treeview);
        Boolean hasChildren = node?.GetHasChildren(treeview) ?? false;
        Boolean expanded = node?.GetIsExpanded(treeview) ?? false;
        Boolean isRootNode = IsRootNode(node);
        node.LoadItem(treeview);
        // The Tag holds a raw registry key handle once LoadItem has run; a zero handle leaves key
        // null, and the GUID check below then rests on the node text alone.
        var handle = node?.Tag ?? IntPtr.Zero;
        // ownsHandle is false, so disposing or collecting the wrapper does not close the handle
        // that the tree node still uses.
        RegeditSharp.Models.RegistryKeyEx? key = handle != IntPtr.Zero ? RegeditSharp.Models.RegistryItemKey.FromHandle(new Microsoft.Win32.SafeHandles.SafeRegistryHandle(handle, false), GetComputerName(node)) : null;
        Boolean isRootRegistry = RegeditSharp.Models.RegistryItemKey.IsRootRegistry(key, GetComputerName(node));

        MyVirtualTreeNode parent = node.GetParent(treeview);
        // Nodes directly under HKEY_CLASSES_ROOT\CLSID are already jump targets, so isGuid hides
        // the jump item for them; the parent path is compared ignoring case.
        Boolean isGuid = parent != null && string.Equals(parent.GetFullPath(treeview, false), "HKEY_CLASSES_ROOT\\CLSID", StringComparison.OrdinalIgnoreCase);
        var isStringValue = RegeditSharp.Models.RegistryValueKindEx.None;
        // Any exception while reading the default value's kind is swallowed and leaves None, so
        // the GUID test then depends only on the node text.
        try
        {
            isStringValue = key?.GetValueKind(string.Empty, RegeditSharp.Models.RegistryValueKindEx.None) ?? RegeditSharp.Models.RegistryValueKindEx.None;
        }
        catch (Exception) { }

        // Shown when the key name itself parses as a GUID, or when its default value has String
        // kind and parses as one.
        JumpToGuidRootToolStripMenuItem.Visible = !isGuid && (Guid.TryParse(contentSegment, out _) || (isStringValue == RegeditSharp.Models.RegistryValueKindEx.String && Guid.TryParse(key?.GetValue(string.Empty, false) as string, out _)));
        // Expand and Collapse swap places. With children and expanded, only Collapse shows;
        // otherwise Expand shows and is disabled when there are no children, so a leaf key gets a
        // greyed Expand.
        CollapseToolStripMenuItem.Visible = hasChildren & expanded;
        ExpandToolStripMenuItem.Visible = !(hasChildren & expanded);
        ExpandToolStripMenuItem.Enabled = hasChildren;

        // Top nodes lose these items entirely, while a hive root key keeps them visible but
        // disabled.
        RenameToolStripMenuItem.Visible = !isRootNode;
        RenameToolStripMenuItem.Enabled = !(isRootNode || isRootRegistry);

        DeleteToolStripMenuItem.Visible = !isRootNode;
        DeleteToolStripMenuItem.Enabled = !(isRootNode || isRootRegistry);

        NewToolStripMenuItem1.Visible = !isRootNode;

        ExportToolStripMenuItem.Enabled = true;
        CopyKeyNameToolStripMenuItem.Visible = !isRootNode;

        PermissionsToolStripMenuItem.Visible = !isRootNode;

        // Item 0 of the export submenu is fixed; entries after it were added on earlier openings
        // and are removed so that only the current branch is listed.
        while (ExportToolStripMenuItem.DropDownItems.Count > 1)
            ExportToolStripMenuItem.DropDownItems.RemoveAt(1);
        if (node != null && !IsRootNode(node))
        {
            String? spath = node?.GetFullPath(treeview);

            string itemTitle = RegeditSharp.Resources.Strings.IDS_SELECTEDBRANCH + ": " + spath;

            // The text colour follows the current theme, and the full path is kept in Tag for
            // VNewExportBranch_Click to pass to ExportBranch.
            ToolStripMenuItem newToolStripMenuItem = new ToolStripMenuItem
            {
                Text = itemTitle,
                ForeColor = RegeditSharp.Utils.ThemeUtils.CurrentTheme == RegeditSharp.Utils.ThemeUtils.Theme.Light ? Color.Black : Color.White
            };
            newToolStripMenuItem.Tag = spath;
            newToolStripMenuItem.Click += new EventHandler(VNewExportBranch_Click);
            ExportToolStripMenuItem.DropDownItems.Add(newToolStripMenuItem);
        }



        CutToolStripMenuItem.Enabled = !(isRootRegistry || isRootNode);
        CopyToolStripMenuItem.Enabled = true;
        PasteToolStripMenuItem.Enabled = !isRootNode;


        // Available is read instead of Visible because Visible reports false while the menu is not
        // on screen, whereas Available returns the value just assigned; each separator shows only
        // if one of its neighbouring items does.
        toolStripSeparator1.Visible = CollapseToolStripMenuItem.Available || ExpandToolStripMenuItem.Available || NewToolStripMenuItem1.Available;
        toolStripSeparator4.Visible = JumpToGuidRootToolStripMenuItem.Available || DeleteToolStripMenuItem.Available || RenameToolStripMenuItem.Available;
        toolStripSeparator3.Visible = ExportToolStripMenuItem.Available || PermissionsToolStripMenuItem.Available;
    }

    async private void VNewExportBranch_Click(object? sender, EventArgs e)
    {
        // The clicked item's Tag holds the branch path that was set when the submenu was built.
        await ExportBranch((sender as ToolStripMenuItem).Tag as string);
    }

    public async Task ExportBranch(String? pRegistryPath)
    {
        try
        {
            // Errors from the dialog or from either export path, including the exceptions thrown
            // by ExportRegedt32File, end up in one error box, and the cursor is reset in every
            // case.
            Cursor.Current = Cursors.WaitCursor;
            exportFileDialog.Title = RegeditSharp.Resources.Strings.IDS_EXPORTREGFILETITLE;
            if (exportFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                // FilterIndex is 1-based and is cast straight to ImportExportType, so the enum
                // values must follow the order of the dialog's filters.
                ImportExportType ftype = (ImportExportType)exportFileDialog.FilterIndex;

                await ExportRegFileAsync(pRegistryPath, exportFileDialog.FileName, ftype);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, RegeditSharp.Resources.Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            Cursor.Current = Cursors.Default;
        }
    }

    /// <summary>
    /// Export the key as a hive file
    /// </summary>
    private void ExportRegedt32File(string strFileName, string strSelectedPath)
    {
        using (RegeditSharp.Models.RegistryKeyEx? key = RegeditSharp.Models.RegistryItemKey.GetRegistryKey(strSelectedPath))
        {
            if (key != null)
            {
                // The old file is removed first because RegSaveKey fails rather than overwrite an
                // existing file.
                if (File.Exists(strFileName))
                    File.Delete(strFileName);

                const int ERROR_PRIVILEGE_NOT_HELD = 1314;
                // The Win32 result picks the outcome: success shows a confirmation, while a
                // missing privilege, an invalid handle or any other code is raised as an exception
                // naming the key path, for ExportBranch to report.
                int iCode = RegeditSharp.Models.RegistryItemKey.RegSaveKey(key, strFileName);

                switch(iCode)
                {
                    case W32ErrorCode.ERROR_SUCCESS:
                        MessageBox.Show(Strings.IDS_EXPORT_DESC, Strings.IDS_EXPORT_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        break;
                    case ERROR_PRIVILEGE_NOT_HELD:
                        throw new Exception(string.Format(Strings.IDS_EXPFILEERRNOPRIV, strSelectedPath));
                    case W32ErrorCode.ERROR_INVALID_HANDLE:
                        throw new Exception(string.Format(Strings.IDS_EXPFILEERRINVALID, strSelectedPath));
                    default:
                        throw new Exception(string.Format(Strings.IDS_EXPFILEERRFILEWRITE, strSelectedPath));
                }

                
            }
            else
                throw new Exception(string.Format(Strings.IDS_EXPFILEERRINVALID, strSelectedPath));
        }

    }

    async private Task ExportRegFileAsync(String? pRegistryPath, String pFileName, ImportExportType pImportExportType)
    {
        // Hive export writes through RegSaveKey; the other types stream text through an exporter.
        if (pImportExportType == ImportExportType.FILE_TYPE_REGEDT32)
        {
            ExportRegedt32File(pFileName, pRegistryPath);
        }
        else
        {
            // File.OpenWrite does not truncate, so the file is deleted first to avoid leaving the
            // tail of a longer earlier export.
            if (File.Exists(pFileName))
                File.Delete(pFileName);

            using (System.IO.Stream outStream = File.OpenWrite(pFileName))
            {
                RegeditSharp.ImportExport.IExport iExport = null;

                // The dialog's type picks the exporter: the REGEDIT4 and REGEDIT5 formats each
                // have their own writer and the text type writes JSON; any other type leaves
                // iExport null, and nothing is written to the new file.
                switch (pImportExportType)
                {
                    case ImportExportType.FILE_TYPE_REGEDIT4:
                        iExport = new RegeditSharp.ImportExport.ExportNT4(outStream);
                        break;
                    case ImportExportType.FILE_TYPE_REGEDIT5:
                        iExport = new RegeditSharp.ImportExport.ExportNT5(outStream);
                        break;
                    case ImportExportType.FILE_TYPE_TEXT:
                        iExport = new RegeditSharp.ImportExport.ExportJSON(outStream);
                        break;
                    default:
                        break;
                }
                if (iExport != null)
                {
                    // The exporter is disposed, when it supports it, before the outer using closes
                    // the stream it writes to.
                    using (iExport as IDisposable)
                    {
                        RegeditSharp.EditForms.ExportForm exportForm = new RegeditSharp.EditForms.ExportForm();
                        exportForm.Export(this, iExport, pRegistryPath);
                    }
                }
            }
        }
    }

    private void JumpToGuidRootToolStripMenuItem_Click(object? sender, EventArgs e)
    {
        MyVirtualTreeView tv = myVirtualTreeView1;
        MyVirtualTreeNode? node = myVirtualTreeView1.SelectedNode;
        // The GUID is taken from the key name first, and only if that fails from the key's default
        // value, read with a null name.
        String elem = node.GetText(myVirtualTreeView1);
        Guid guidresult;
        Boolean isok = Guid.TryParse(elem, out guidresult);
        if (!isok)
        {
            node.LoadItem(tv);
            var handle = node?.Tag ?? IntPtr.Zero;
            RegeditSharp.Models.RegistryKeyEx? key = handle != IntPtr.Zero ? RegeditSharp.Models.RegistryItemKey.FromHandle(new Microsoft.Win32.SafeHandles.SafeRegistryHandle(handle, false), GetComputerName(node)) : null;
            isok = Guid.TryParse(key.GetValue(null, false) as string, out guidresult);
        }
        if (isok)
        {
            // Format B gives the braced form, so the target is CLSID\{...} under
            // HKEY_CLASSES_ROOT; the view navigates only when that key opens, using the key's full
            // name.
            string sNewKey = $"CLSID\\{guidresult.ToString("B")}";
            using (Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(sNewKey))
            {
                if (regKey != null)
                    SetRegistryPath(regKey.Name);
            }
        }
    }

    private void ExpandToolStripMenuItem_Click(object? sender, EventArgs e)
    {
        myVirtualTreeView1.SelectedNode?.Expand(myVirtualTreeView1);
    }

    private void CollapseToolStripMenuItem_Click(object? sender, EventArgs e)
    {
        myVirtualTreeView1.SelectedNode?.Collapse(myVirtualTreeView1);
    }

    /// <summary>
    /// Get the subkey name and ensure it is valid
    /// </summary>
    private String GetTemporaryKeyName(MyVirtualTreeNode node)
    {
        string availableName = null;
        MyVirtualTreeNode? selectnode = myVirtualTreeView1.SelectedNode;
        selectnode.LoadItem(myVirtualTreeView1);
        try
        {
            RegeditSharp.Models.RegistryKeyEx rk = RegeditSharp.Models.RegistryItemKey.FromHandle(new Microsoft.Win32.SafeHandles.SafeRegistryHandle(selectnode.Tag, false), GetComputerName(selectnode));
            // Tries "<NewKeyRegistry> #1" up to "#99", since the loop stops at counter 100, and
            // takes the first name with no existing subkey; if all are taken or any call throws,
            // null is returned.
            uint counter = 1;
            uint maxTries = 100;
            while (availableName == null && counter < maxTries)
            {
                string trialName = $"{Strings.NewKeyRegistry} #{counter++}";
                // A null result from OpenSubKey means the name is free; a key that is found is
                // disposed straight away.
                using (RegeditSharp.Models.RegistryKeyEx tempRK = rk.OpenSubKey(trialName))
                {
                    if (tempRK == null)
                        availableName = trialName;
                }
            }
        }
        catch (Exception) { }
        return availableName;
    }

    /// <summary>
    /// Get the value name and ensure it is valid
    /// </summary>
    private String GetTemporaryValueName(MyVirtualTreeNode node)
    {
        string availableName = null;
        MyVirtualTreeNode? selectnode = myVirtualTreeView1.SelectedNode;
        selectnode.LoadItem(myVirtualTreeView1);
        try
        {
            RegeditSharp.Models.RegistryKeyEx rk = RegeditSharp.Models.RegistryItemKey.FromHandle(new Microsoft.Win32.SafeHandles.SafeRegistryHandle(selectnode.Tag, false), GetComputerName(node));

            // The same probe as for keys, but a value name counts as free when reading it returns
            // null; #1 to #99 are tried.
            uint counter = 1;
            uint maxTries = 100;
            while (availableName == null && counter < maxTries)
            {
                string trialName = $"{Strings.NewValueRegistry} #{counter++}";
                if (rk.GetValue(trialName, false) == null)
                    availableName = trialName;
            }
        }
        catch (Exception) { }
        return availableName;
    }

    private void NewKeyToolStripMenuItem1_Click(object? sender, EventArgs e)
    {
        CreateNewKey();
    }

    public void CreateNewKey()
    {
        MyVirtualTreeNode? selectednode = myVirtualTreeView1.SelectedNode;
        // A null or empty name means no free name was found or probing failed, and nothing is
        // created.
        string? sNewKeyPath = GetTemporaryKeyName(selectednode);
        if (string.IsNullOrEmpty(sNewKeyPath))
        {
            MessageBox.Show(Strings.ErrorNewKeyNoUnique, Strings.ErrorCreatingKey, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }
        selectednode.LoadItem(myVirtualTreeView1);
        var regKey = RegeditSharp.Models.RegistryItemKey.FromHandle(new Microsoft.Win32.SafeHandles.SafeRegistryHandle(selectednode.Tag, false), GetComputerName(selectednode));
        if (regKey != null)
        {
            try
            {
                using (var newKey = regKey.CreateSubKey(sNewKeyPath))
                {
                    if (newKey != null)
                    {
                        bool success = false;
                        // DangerousAddRef raises the handle's reference count, so disposing newKey
                        // at the end of the using does not close the handle now stored in the new
                        // node's Tag.
                        newKey.Handle.DangerousAddRef(ref success);
                        // The node goes in at the first position under the parent, with a label
                        // function that returns the new name; the parent is expanded if needed so
                        // the node can be selected and put straight into label edit for renaming.
                        MyVirtualTreeNode newSubKeyItem = selectednode.AddNode(myVirtualTreeView1, new MyVirtualTreeNode() { Tag = newKey.Handle.DangerousGetHandle() }, a => sNewKeyPath, MyVirtualTreeView.ComCtl32.TVI.FIRST, true);

                        if (!selectednode.GetIsExpanded(myVirtualTreeView1))
                            selectednode.Expand(myVirtualTreeView1);
                        newSubKeyItem.Select(myVirtualTreeView1);

                        newSubKeyItem.EditLabel(myVirtualTreeView1);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Strings.ErrorCreatingKey, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
