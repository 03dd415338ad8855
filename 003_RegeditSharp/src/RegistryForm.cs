using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Media;
using System.Threading.Tasks;
using System.Windows.Forms;

using Microsoft.Win32;

using RegeditSharp.Controls;
using RegeditSharp.EditForms;
using RegeditSharp.ImportExport;
using RegeditSharp.Models;
using RegeditSharp.Resources;
using RegeditSharp.Shared;
using RegeditSharp.Utils;

namespace RegeditSharp
{
    /// <summary>
    /// Represents the main registry browsing form in the RegeditSharp application.
    /// Provides a tree and list view interface for navigating and managing the Windows registry.
    /// </summary>
    public partial class RegistryForm : UserControl
    {
        #region Auto Suggest Keys

        /// <summary>
        /// Updates the list of autocomplete suggestions based on the current text input in the registry path textbox.
        /// </summary>
        /// <param name="pSourceText">The current text input from the registry path textbox.</param>
        private void UpdateAutoSuggest(string pSourceText)
        {
            try
            {
                var vRegPaths = GetRegPart(pSourceText);

                bool bStartSubMachiNamese = false;
                // Text that starts with a root hive name has no computer part. The computer name
                // is prefixed so that part 0 is always the computer and part 1 the hive, as the
                // branches below expect. For example, "HKEY_CURRENT_USER\Software" is read as
                // computer, HKEY_CURRENT_USER, Software.
                if (
                       vRegPaths?.Length > 0
                    && RegistryItemKey.CST_ListRootRegistries().Contains(vRegPaths[0], StringComparer.OrdinalIgnoreCase)
                )
                {
                    string sBuildNewUri = $"{Constants.Computer}{s_RegistrySeparator}{pSourceText}";
                    vRegPaths = GetRegPart(sBuildNewUri);
                    bStartSubMachiNamese = true;
                }

                bool bCLSIDRoot = pSourceText?.StartsWith('{') == true;

                string sCachePath = String.Join(s_RegistrySeparator, vRegPaths);
                // Suggestions are rebuilt only when the path part changes. The cache key is stored
                // before the lookups, so a lookup that throws is not retried for the same path.
                if (_LastCachePath != sCachePath || _LastCachePath == String.Empty)
                {
                    _LastCachePath = sCachePath;

                    string[] arrAllComputers = TreeView.RootNode.GetNodes(TreeView).Select(n => n.GetText(TreeView)).ToArray();
                    string[] arrSuggest = null;

                    // When the computer was added implicitly, suggestions carry no computer
                    // prefix, so they still match what the user typed.
                    string sComputerName = bStartSubMachiNamese ? String.Empty : vRegPaths[0];

                    if (vRegPaths.Length == 1)
                    {
                        // A single empty part lists computers and root hives. Text beginning with
                        // '{' lists the subkeys of HKCR\CLSID instead.
                        if (vRegPaths[0] == String.Empty)
                        {
                            if (bCLSIDRoot)
                            {
                                using (var subKey = RegistryItemKey.GetRegistryKey(@"HKEY_CLASSES_ROOT\CLSID"))
                                    arrSuggest = subKey.GetSubKeyNames().Order().ToArray();
                            }
                            else
                            {
                                List<string> lstSuggestedData = new();
                                lstSuggestedData.AddRange(arrAllComputers);
                                lstSuggestedData.AddRange(RegistryItemKey.CST_ListRootRegistries());
                                arrSuggest = lstSuggestedData.ToArray();
                            }
                        }
                        else if (
                               vRegPaths.Length <= 2
                            && arrAllComputers != null
                            && arrAllComputers.Contains(vRegPaths[0], StringComparer.OrdinalIgnoreCase)
                        )
                        {
                            string sComputerPrefix = String.IsNullOrEmpty(sComputerName) ? String.Empty : $"{sComputerName}{s_RegistrySeparator}";

                            // Root hive names for the named computer, each with the computer
                            // prefix added when one was typed.
                            arrSuggest = RegistryItemKey
                                .CST_ListRootRegistries(vRegPaths[0])
                                .Select(s => $"{sComputerPrefix}{s}")
                                .Order()
                                .ToArray();
                        }
                    }
                    else if (
                        arrAllComputers != null
                        && arrAllComputers.Contains(vRegPaths[0], StringComparer.OrdinalIgnoreCase)
                    )
                    {
                        using (var vRegRoot = RegistryItemKey.GetRootRegistryKey(vRegPaths[1], vRegPaths[0]))
                        {
                            if (vRegRoot != null)
                            {
                                // The parts after the computer and the hive form the subkey path.
                                string sPath = String.Join(s_RegistrySeparator, vRegPaths.Skip(2).Take(vRegPaths.Length - 2));

                                using (var tmpKey = vRegRoot.OpenSubKey(sPath))
                                {
                                    string sComputerPrefix = String.IsNullOrEmpty(sComputerName) ? String.Empty : $"{sComputerName}{s_RegistrySeparator}";
                                    // Subkey suggestions are sorted with the registry comparer,
                                    // not with the default string order used above.
                                    if (tmpKey != null)
                                        arrSuggest = tmpKey.GetSubKeyNames().Select(q => $"{sComputerPrefix}{q}").Order(_MyStringRegistryComparer).ToArray();
                                }
                            }
                        }
                    }

                    // The collection is cleared only after all registry reads have succeeded, so
                    // any failure before this point leaves the previous suggestions in place.
                    _AutoCompleteStringCollection.Clear();

                    if (arrSuggest != null && arrSuggest?.Length != 0)
                    {
                        _AutoCompleteStringCollection.AddRange(arrSuggest);
                    }
                }
            }
            catch (Exception) { }
        }

        #endregion Auto Suggest Keys

        private void ctlTextBoxPath_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Enter:
                    SelectPathAsNode();
                    break;

                case Keys.Escape:
                    myVirtualTreeView1.Focus();
                    break;
            }
        }

        /// <summary>
        /// Selects and expands the tree node corresponding to the specified path, and optionally selects a value by name.
        /// </summary>
        /// <param name="pValue">The value name to select under the selected key. If null, does not select a value.</param>
        /// <returns>True if the path was successfully selected; otherwise, false.</returns>
        public bool SelectPathAsNode(string pValue = null)
        {
            bool bRet = false;

            var vLastItemNode = myVirtualTreeView1.SelectedNode;

            // Blank text fails silently. Any other unresolved path plays a sound and restores the
            // previous selection.
            var vPertinentNode = ExpandTreeViewWithPath(myVirtualTreeView1, ctlTextBoxPath.Text);
            if (vPertinentNode == null)
            {
                if (!String.IsNullOrWhiteSpace(ctlTextBoxPath.Text))
                {
                    SystemSounds.Asterisk.Play();

                    if (vLastItemNode != null)
                    {
                        // Clearing the selection first makes the assignment a real change even
                        // when the same node was already selected.
                        myVirtualTreeView1.SelectedNode = null;
                        myVirtualTreeView1.SelectedNode = vLastItemNode;
                        vLastItemNode.EnsureVisible(myVirtualTreeView1);
                    }
                }
            }
            else
            {
                myVirtualTreeView1.SelectedNode = null;
                myVirtualTreeView1.SelectedNode = vPertinentNode;
                vPertinentNode.EnsureVisible(myVirtualTreeView1);
                myVirtualTreeView1.Focus();

                if (pValue != null)
                {
                    EventHandler vOnShowValuesEnd;
                    Action actionSelectValue = () =>
                    {
                        foreach (ListViewItem itemValue in ctlListViewValues.Items)
                        {
                            // The value is matched on its Tag, case-sensitively. SelectValue below
                            // matches on the displayed text, ignoring case.
                            if (itemValue.Tag as string == pValue)
                            {
                                itemValue.EnsureVisible();
                                ctlListViewValues.Focus();
                                itemValue.Selected = itemValue.Focused = true;
                            }
                            else
                            {
                                itemValue.Selected = false;
                            }
                        }
                    };

                    // While the values are still loading in the background, selecting now would
                    // miss items not yet listed. The selection is deferred until OnShowValuesEnd
                    // fires.
                    if (backgroundWorkerValues.IsBusy)
                    {
                        vOnShowValuesEnd = null;
                        // The handler removes itself before it runs, so the value is selected once
                        // for this request only. The variable is set to null first so the lambda
                        // can refer to itself.
                        vOnShowValuesEnd = (sd1, ev1) =>
                        {
                            OnShowValuesEnd -= vOnShowValuesEnd;
                            actionSelectValue.Invoke();
                        };
                        OnShowValuesEnd += vOnShowValuesEnd;
                    }
                    else
                        actionSelectValue.Invoke();
                }

                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// Selects an item in the values list view by name or the first item if no name is specified.
        /// </summary>
        /// <param name="pValue">The name of the value to select. If null or empty, selects the first item.</param>
        /// <returns>True if an item was found and selected; otherwise, false.</returns>
        public bool SelectValue(string pValue)
        {
            bool bRet = false;

            IEnumerable<ListViewItem> itemsListViewValues = ctlListViewValues.Items.Cast<ListViewItem>();

            // verify if the value exists
            ListViewItem item = null;

            // A null or empty name selects the first item. An empty list gives false.
            if (string.IsNullOrEmpty(pValue))
            {
                item = itemsListViewValues.FirstOrDefault();
            }
            else
            {
                // The comparison ignores case, and the first matching item wins.
                item = ctlListViewValues.Items.Cast<ListViewItem>().FirstOrDefault(a => string.Compare(a.Text, pValue, true) == 0);
            }

            if (item != null)
            {
                int nIndex = 0;
                // Every other item is deselected, so only the match stays selected and focused. It
                // is scrolled into view by its index.
                foreach (ListViewItem itemValue in itemsListViewValues)
                {
                    itemValue.Selected = (itemValue == item);
                    itemValue.Focused = itemValue.Selected;

                    if (itemValue.Selected)
                        ctlListViewValues.EnsureVisible(nIndex);

                    nIndex++;
                }

                ctlListViewValues.Focus();

                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Attempts to find a registry path for a shortcut GUID by checking known GUID locations in the registry.
        /// </summary>
        /// <param name="guid">The GUID to look up as a shortcut.</param>
        /// <returns>The registry path for the GUID if found; otherwise, null.</returns>
        private string GetShortcutGUIDRegistry(Guid guid)
        {
            string sNewPath = null;

            // search in another location inside of HKCR
            sNewPath = $"HKEY_CLASSES_ROOT{s_RegistrySeparator}CLSID{s_RegistrySeparator}{guid.ToString("B")}";
            using var tmpKey1 = RegistryItemKey.GetRegistryKey(sNewPath);
            if (tmpKey1 != null)
                return sNewPath;

            // search in another location inside of HKCU
            sNewPath = $"HKEY_CURRENT_USER{s_RegistrySeparator}SOFTWARE{s_RegistrySeparator}Classes{s_RegistrySeparator}CLSID{s_RegistrySeparator}{guid.ToString("B")}";
            using var tmpKey2 = RegistryItemKey.GetRegistryKey(sNewPath);
            if (tmpKey2 != null)
                return sNewPath;

            return null;
        }

        /// <summary>
        /// Expands the tree view to the node corresponding to the specified registry path. If the path is a GUID, tries to resolve it as a shortcut to a registry path.
        /// </summary>
        /// <param name="tv">The MyVirtualTreeView control to expand.</param>
        /// <param name="pPath">The registry path or GUID to expand to.</param>
        /// <returns>The MyVirtualTreeNode corresponding to the path, or null if not found.</returns>
        private MyVirtualTreeNode ExpandTreeViewWithPath(MyVirtualTreeView tv, string pPath)
        {
            MyVirtualTreeNode foundNode = null;

            var currentNode = tv.RootNode;

            // Text that parses as a GUID is replaced by its CLSID key path when one exists.
            // Otherwise it is searched as plain path text and will normally fail at the computer
            // level.
            if (Guid.TryParse(pPath, out var guid))
            {
                var tmpPath = GetShortcutGUIDRegistry(guid);
                if (tmpPath != null)
                    pPath = tmpPath;
            }

            List<string> registryParts = pPath.Split(s_RegistrySeparator, StringSplitOptions.RemoveEmptyEntries).ToList();
            var computers = _RootNetworkNodeComputers.Keys.ToList();
            // add computer name if does not exist
            if (registryParts.Count > 0 && !RegistryItemKey.IsComputerName(registryParts[0])
                && !computers.Contains(registryParts[0], StringComparer.OrdinalIgnoreCase))
                registryParts.Insert(0, Constants.Computer);


            for (var i = 0; i < registryParts.Count; i++)
            {
                // Children are read only after expanding, so each level is expanded on the way
                // down. A failed search leaves the levels it passed through expanded.
                currentNode.Expand(tv);

                var children = currentNode.GetNodes(tv).ToList();
                var childrenTexts = children.Select(a => a.GetText(tv)).ToList();
                var foundIndex = -1;

                var partToFind = registryParts[i];
                // Only the second part is the hive, so only it goes through
                // ConvertRootShortcutToFullKey before matching.
                if (i == 1)
                    partToFind = RegistryItemKey.ConvertRootShortcutToFullKey(partToFind);

                // Skip find absolute root node because is not visible in the tree
                if (_RootNodeComputer._hitem == children?.FirstOrDefault()?._hitem)
                    foundIndex = 0;
                else
                    foundIndex = childrenTexts.IndexOf(a => String.Equals(a, partToFind, StringComparison.OrdinalIgnoreCase));

                if (foundIndex >= 0)
                {
                    currentNode = children[foundIndex];
                    foundNode = currentNode;
                }
                else
                {
                    foundNode = null;
                    break;
                }
            }
            return foundNode;
        }

        private void ctlTreeViewRegistry_WMPaint(object sender, PaintEventArgs e)
        {
        }

        private void myVirtualTreeView1_OnContextMenuOpening(object sender, MyVirtualTreeView.MyVirtualTreeViewCancelEventArgs e)
        {
        }

        /// <summary>
        /// Determines whether the specified node is the absolute root node.
        /// </summary>
        /// <param name="node">The node to check.</param>
        /// <returns>True if the node is the root node; otherwise, false.</returns>
        public bool IsRootNode(MyVirtualTreeNode node)
        {
            var vParent = node?.GetParent(myVirtualTreeView1);
            // A node with no parent, or whose parent has a zero handle, counts as the absolute
            // root.
            return vParent == null || vParent._hitem == nint.Zero;
        }

        /// <summary>
        /// Updates the context menu items in the tree view based on the selected node and its registry key properties.
        /// </summary>
        /// <param name="node">The selected tree node.</param>
        private void UpdateContextMenuTreeView(MyVirtualTreeNode node)
        {
            var tv = myVirtualTreeView1;
            string name = node?.GetText(tv);
            bool hasItems = node?.GetHasChildren(tv) ?? false;
            bool hasExpanded = node?.GetIsExpanded(tv) ?? false;
            bool isRoot = IsRootNode(node);

            node.LoadItem(tv);

            // The wrapper is created with ownsHandle false, so disposing or finalizing it never
            // closes the handle stored in node.Tag. A zero Tag gives no key, and the menu is then
            // built without key data.
            var selectedKey = (node.Tag == IntPtr.Zero) ? null :
                RegistryItemKey.FromHandle(new Microsoft.Win32.SafeHandles.SafeRegistryHandle(node.Tag, false), GetComputerName(node));

            var thisIsRootReg = RegistryItemKey.IsRootRegistry(selectedKey, GetComputerName(node));

            var nodeParent = node.GetParent(tv);
            // Keys directly under HKCR\CLSID already are the GUID root, so the jump item stays
            // hidden there.
            var isInClasses_Root = nodeParent != null &&
                string.Equals(nodeParent.GetFullPath(tv, false), @"HKEY_CLASSES_ROOT\CLSID", StringComparison.OrdinalIgnoreCase);

            var enumValueKind = RegistryValueKindEx.None;
            try
            {
                // Reading the default value's kind can throw. The kind then stays None, which
                // hides the GUID jump unless the key name itself is a GUID.
                enumValueKind = selectedKey?.GetValueKind(String.Empty, RegistryValueKindEx.None) ?? RegistryValueKindEx.None;
            }
            catch (Exception) { }

            // Jumping is offered when the key name is a GUID, or when the default value is a
            // string that parses as one.
            JumpToGuidRootToolStripMenuItem.Visible = (!isInClasses_Root) && (
                Guid.TryParse(name, out var guid)
                || (enumValueKind == RegistryValueKindEx.String && Guid.TryParse(selectedKey?.GetValue(String.Empty, false) as string, out var _))
                );

            CollapseToolStripMenuItem.Visible = (hasItems && hasExpanded);
            ExpandToolStripMenuItem.Visible = !(hasItems && hasExpanded);
            ExpandToolStripMenuItem.Enabled = hasItems;

            RenameToolStripMenuItem.Visible = !isRoot;
            RenameToolStripMenuItem.Enabled = !(isRoot || thisIsRootReg);

            DeleteToolStripMenuItem.Visible = !isRoot;
            DeleteToolStripMenuItem.Enabled = !(isRoot || thisIsRootReg);

            NewToolStripMenuItem1.Visible = !isRoot;
            ExportToolStripMenuItem.Enabled = true;

            CopyKeyNameToolStripMenuItem.Visible = !isRoot;

            PermissionsToolStripMenuItem.Visible = !isRoot;

            // remove extra branches items
            while (ExportToolStripMenuItem.DropDownItems.Count > 1)
                ExportToolStripMenuItem.DropDownItems.RemoveAt(1);

            if (node != null && !IsRootNode(node))
            {
                string nodeFullPaths = node?.GetFullPath(tv, true);
                string txt = Strings.IDS_SELECTEDBRANCH + ": " + nodeFullPaths;

                var tsi = new ToolStripMenuItem()
                {
                    Text = txt,
                    ForeColor = ThemeUtils.CurrentTheme == ThemeUtils.Theme.Light ? Color.Black : Color.White
                };

                // The click handler exports the path stored in Tag, so each branch entry remembers
                // which node it was built for.
                tsi.Tag = nodeFullPaths;
                tsi.Click += VNewExportBranch_Click;
                ExportToolStripMenuItem.DropDownItems.Add(tsi);
            }

            CutToolStripMenuItem.Enabled = !(thisIsRootReg || isRoot);
            CopyToolStripMenuItem.Enabled = true;
            PasteToolStripMenuItem.Enabled = !isRoot;

            // Manage visible and separators
            toolStripSeparator1.Visible = CollapseToolStripMenuItem.Available
                                        || ExpandToolStripMenuItem.Available
                                        || NewToolStripMenuItem1.Available;

            toolStripSeparator4.Visible = JumpToGuidRootToolStripMenuItem.Available
                                        || DeleteToolStripMenuItem.Available
                                        || RenameToolStripMenuItem.Available;

            toolStripSeparator3.Visible = ExportToolStripMenuItem.Available
                                        || PermissionsToolStripMenuItem.Available;
        }

        /// <summary>
        /// ExportBranch catches its own exceptions, so nothing escapes this async void handler
        /// through the export itself.
        /// </summary>
        private async void VNewExportBranch_Click(object sender, EventArgs e)
        {
            await ExportBranch(((ToolStripMenuItem)sender).Tag as string);
        }

        /// <summary>
        /// Asynchronously exports the specified registry branch to a .reg file chosen by the user.
        /// </summary>
        /// <param name="pRegistryPath">The registry path to export.</param>
        public async Task ExportBranch(string pRegistryPath)
        {
            try
            {
                // The wait cursor is reset in finally, including when the dialog is cancelled or
                // the export throws.
                Cursor.Current = Cursors.WaitCursor;
                exportFileDialog.Title = Strings.IDS_EXPORTREGFILETITLE;
                if (exportFileDialog.ShowDialog(this) == DialogResult.OK)
                {
                    // FilterIndex counts from 1 in the order of the dialog's filter list.
                    // ImportExportType values must follow that same order for this cast to pick
                    // the right format.
                    ImportExportType importExportType = (ImportExportType)exportFileDialog.FilterIndex;
                    await ExportRegFileAsync(pRegistryPath, exportFileDialog.FileName, importExportType);
                }
            }
            catch (Exception ex)
            {
                // Export failures, including the exceptions thrown for RegSaveKey error codes, end
                // up here as a message box.
                MessageBox.Show(ex.Message, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Exports the specified registry key to a REGEDT32-compatible .reg file.
        /// </summary>
        /// <param name="strFileName">The destination file name.</param>
        /// <param name="strSelectedPath">The registry path to export.</param>
        private void ExportRegedt32File(string strFileName, string strSelectedPath)
        {
            using (var registryKey = RegistryItemKey.GetRegistryKey(strSelectedPath))
            {
                if (registryKey == null)
                    throw new Exception(String.Format(Strings.IDS_EXPFILEERRINVALID, strSelectedPath));

                // RegSaveKey does not overwrite an existing file, so any file of that name is
                // removed before saving.
                if (File.Exists(strFileName))
                    File.Delete(strFileName);

                int exitCode = RegistryItemKey.RegSaveKey(registryKey, strFileName, false);
                switch (exitCode)
                {
                    // Only a zero result counts as success. Every other code becomes an exception
                    // for ExportBranch to show.
                    case 0:
                        // success!
                        MessageBox.Show(Strings.IDS_EXPORT_DESC, Strings.IDS_EXPORT_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        break;
                    case 1314: // HRESULT = 0x80070522
                        throw new Exception(String.Format(Strings.IDS_EXPFILEERRNOPRIV, strSelectedPath));
                    case 6:
                        throw new Exception(String.Format(Strings.IDS_EXPFILEERRINVALID, strSelectedPath));
                    default:
                        throw new Exception(String.Format(Strings.IDS_EXPFILEERRFILEWRITE, strSelectedPath));
                }
            }
        }

        /// <summary>
        /// Asynchronously exports the specified registry path to a .reg file in the chosen format (REGEDT32, NT4, NT5, or JSON).
        /// </summary>
        /// <param name="pRegistryPath">The registry path to export.</param>
        /// <param name="pFileName">The destination file name.</param>
        /// <param name="pImportExportType">The export file format type.</param>
        private async Task ExportRegFileAsync(string pRegistryPath, string pFileName, ImportExportType pImportExportType)
        {
            #region Export with RegSaveKey to Regedit32-compatible file

            if (pImportExportType == ImportExportType.FILE_TYPE_REGEDT32)
            {
                ExportRegedt32File(pFileName, pRegistryPath);
                return;
            }

            #endregion Export with RegSaveKey to Regedit32-compatible file

            // File.OpenWrite does not truncate. Deleting the old file first keeps bytes from a
            // longer earlier file from trailing the new export.
            if (File.Exists(exportFileDialog.FileName))
                File.Delete(exportFileDialog.FileName);

            using (var fsExport = File.OpenWrite(exportFileDialog.FileName))
            {
                IExport export = null;
                switch (pImportExportType)
                {
                    case ImportExportType.FILE_TYPE_REGEDIT4:
                        export = new ExportNT4(fsExport);
                        break;
                    case ImportExportType.FILE_TYPE_REGEDIT5:
                        export = new ExportNT5(fsExport);
                        break;
                    case ImportExportType.FILE_TYPE_TEXT:
                        export = new ExportJSON(fsExport);
                        break;

                    // Formats without an exporter leave export null, so nothing is written to the
                    // stream.
                    default:
                        break;
                }

                if (export != null)
                {
                    try
                    {
                        var exportForm = new ExportForm();
                        exportForm.Export(this, export, pRegistryPath);
                    }
                    finally
                    {
                        // The exporter is disposed here, inside the using block, so it is disposed
                        // before the stream it writes to is closed.
                        if (export is IDisposable idisposable)
                            idisposable?.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Handles the click event for the "Jump to GUID Root" context menu item, navigating to the registry key for the selected GUID.
        /// </summary>
        private void JumpToGuidRootToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tv = myVirtualTreeView1;
            var selectedNode = myVirtualTreeView1.SelectedNode;
            string name = selectedNode.GetText(myVirtualTreeView1);

            Guid guid = default;
            var isGuidParse = Guid.TryParse(name, out guid);
            if (isGuidParse == false)
            {
                selectedNode.LoadItem(tv);

                var selectedKey = (selectedNode.Tag == IntPtr.Zero) ? null :
                    RegistryItemKey.FromHandle(new Microsoft.Win32.SafeHandles.SafeRegistryHandle(selectedNode.Tag, false), GetComputerName(selectedNode));
                // When the key name is not a GUID, the key's default value is tried instead.
                isGuidParse = Guid.TryParse(selectedKey.GetValue(null, false) as string, out guid);
            }

            if (isGuidParse)
            {
                // Only HKCR\CLSID is searched. When no such key exists, the selection does not
                // change.
                var sPath = @"CLSID\" + guid.ToString("B");
                using (var tmpKey = Registry.ClassesRoot.OpenSubKey(sPath))
                {
                    if (tmpKey != null)
                        SetRegistryPath(tmpKey.Name);
                }
            }
        }

        /// <summary>
        /// Handles the click event for the "Expand" context menu item, expanding the selected node in the tree view.
        /// </summary>
        private void ExpandToolStripMenuItem_Click(object sender, EventArgs e)
        {
            myVirtualTreeView1.SelectedNode?.Expand(myVirtualTreeView1);
        }

        /// <summary>
        /// Handles the click event for the "Collapse" context menu item, collapsing the selected node in the tree view.
        /// </summary>
        private void CollapseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            myVirtualTreeView1.SelectedNode?.Collapse(myVirtualTreeView1);
        }

        /// <summary>
        /// Generates a unique temporary key name for a new registry key under the specified node.
        /// </summary>
        /// <param name="node">The parent node.</param>
        /// <returns>A unique temporary key name, or null if not found.</returns>
        private string GetTemporaryKeyName(MyVirtualTreeNode node)
        {
            string strNewPath = null;
            var tv = myVirtualTreeView1;

            // Reload Children for inserting new records
            var selectedNode = tv.SelectedNode;
            selectedNode.LoadItem(tv);

            try
            {
                var selectedKey = RegistryItemKey.FromHandle(new Microsoft.Win32.SafeHandles.SafeRegistryHandle(selectedNode.Tag, false), GetComputerName(selectedNode));

                uint i = 1;
                uint max = 100;
                // Names "#1" through "#99" are tried in order, and the first free one is used. If
                // "#1" and "#2" exist, "#3" is returned. If all are taken or the registry read
                // fails, null is returned.
                while ((strNewPath == null) && (i < max))
                {
                    string tmpStr = $"{Strings.NewKeyRegistry} #{i++}";

                    using (var tmpKey = selectedKey.OpenSubKey(tmpStr))
                    {
                        if (tmpKey == null)
                            strNewPath = tmpStr;
                    }
                }
            }
            catch (Exception) { }

            return strNewPath;
        }

        /// <summary>
        /// Generates a unique temporary value name for a new registry value under the specified node.
        /// </summary>
        /// <param name="node">The parent node.</param>
        /// <returns>A unique temporary value name, or null if not found.</returns>
        private string GetTemporaryValueName(MyVirtualTreeNode node)
        {
            string strValuePath = null;
            var tv = myVirtualTreeView1;

            // Reload Children for inserting new records
            var selectedNode = tv.SelectedNode;
            selectedNode.LoadItem(tv);

            try
            {
                var selectedKey = RegistryItemKey.FromHandle(new Microsoft.Win32.SafeHandles.SafeRegistryHandle(selectedNode.Tag, false), GetComputerName(node));

                uint i = 1;
                uint max = 100;
                while ((strValuePath == null) && (i < max))
                {
                    string tmpStr = $"{Strings.NewValueRegistry} #{i++}";

                    // A missing value reads as null, so the first name without a value is taken.
                    if (selectedKey.GetValue(tmpStr, false) == null)
                        strValuePath = tmpStr;
                }
            }
            catch (Exception) { }

            return strValuePath;
        }

        /// <summary>
        /// Handles the click event for the "New Key" context menu item, creating a new registry key under the selected node.
        /// </summary>
        private void NewKeyToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            CreateNewKey();
        }

        /// <summary>
        /// Creates a new registry key under the currently selected node and updates the tree view.
        /// </summary>
        public void CreateNewKey()
        {
            var tv = myVirtualTreeView1;
            var selectedNode = tv.SelectedNode;

            // A null or empty name means every candidate was taken or the key could not be read.
            // No key is created in that case.
            var sNewKeyPath = GetTemporaryKeyName(selectedNode);
            if (String.IsNullOrEmpty(sNewKeyPath))
            {
                MessageBox.Show(Strings.ErrorNewKeyNoUnique, Strings.ErrorCreatingKey, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Reload Children for inserting new records
            selectedNode.LoadItem(tv);

            var selectedKey = RegistryItemKey.FromHandle(new Microsoft.Win32.SafeHandles.SafeRegistryHandle(selectedNode.Tag, false), GetComputerName(selectedNode));
            if (selectedKey != null)
            {
                try
                {
                    using (var tmpKey = selectedKey.CreateSubKey(sNewKeyPath, true, RegistryOptions.None))
                    {
                        if (tmpKey != null)
                        {
                            bool dangerousAddRef = false;
                            // The key opened by the using block is disposed at the end of it, but
                            // the node keeps the raw handle in its Tag. AddRef raises the
                            // SafeHandle's reference count, so disposing tmpKey does not release
                            // the native handle the node still uses.
                            tmpKey.Handle.DangerousAddRef(ref dangerousAddRef);
                            // The new node is inserted first among its siblings. Label editing
                            // starts right away so the user can replace the temporary name.
                            var newNode = selectedNode.AddNode(tv, new MyVirtualTreeNode() { Tag = tmpKey.Handle.DangerousGetHandle() }, _ => sNewKeyPath, MyVirtualTreeView.ComCtl32.TVI.FIRST, true);
                            // The parent is expanded only if collapsed, so the new node is visible
                            // before it is selected.
                            if (!selectedNode.GetIsExpanded(tv))
                                selectedNode.Expand(tv);
                            newNode.Select(tv);
                            newNode.EditLabel(tv);
                        }
                    }
                }
                catch (Exception ex) { MessageBox.Show(ex.Message, Strings.ErrorCreatingKey, MessageBoxButtons.OK, MessageBoxIcon.Error); }
            }
        }
    }
}
