/*
 * Handles key and value editing in the registry editor form: creating and renaming values in the
 * values list, deleting and renaming keys in the virtual tree, opening the permissions editor,
 * copying key paths, and back, forward and up navigation through History. Registry keys are
 * reached either by a node's full path through RegistryItemKey.GetRegistryKey or by the handle a
 * node keeps in Tag once LoadItem has run. Event handlers such as OnAfterSelect and ItemCheck are
 * detached around changes to the tree or list so those changes do not run selection or check
 * logic. The _bIsHistorySelectingNode flag is set around every history-driven SetRegistryPath call
 * so OnBeforeSelect does not record that move as a new history entry.
 */
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Permissions;
using System.Security;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using RegeditSharp.Controls;
using RegeditSharp.Models;
using RegeditSharp.Resources;
using RegeditSharp.Security;
using RegeditSharp.Utils;

namespace RegeditSharp
{
    public partial class RegistryEditorForm : UserControl
    {
        /// <summary>
        /// Gives the starting data written for a new value of the given kind: an empty string for
        /// Unknown, None, String and ExpandString; a boxed 0 for both DWord kinds; 0L for QWord; an
        /// empty string array for MultiString; and an empty byte array for the binary-like kinds.
        /// Any other kind leaves the result null.
        /// </summary>
        private object? GetDefaultValue(RegistryValueKindEx kind)
        {
            object? o = null;
            switch (kind)
            {
                case RegistryValueKindEx.Unknown:
                case RegistryValueKindEx.None:
                case RegistryValueKindEx.String:
                case RegistryValueKindEx.ExpandString:
                    o = string.Empty; break;
                case RegistryValueKindEx.DWord:
                    o = 0; break;
                case RegistryValueKindEx.DWordBigEndian:
                    o = 0; break;
                case RegistryValueKindEx.QWord:
                    // The L suffix boxes a 64-bit long to match the QWord width, while the DWord
                    // cases above box a 32-bit int.
                    o = 0L; break;
                case RegistryValueKindEx.MultiString:
                    o = Array.Empty<string>(); break;
                case RegistryValueKindEx.Binary:
                case RegistryValueKindEx.Link:
                case RegistryValueKindEx.ResourceList:
                case RegistryValueKindEx.FullResourceDescriptor:
                case RegistryValueKindEx.ResourceRequirementsList:
                    o = Array.Empty<byte>(); break;
            }
            return  o;
        }

        /// <summary>
        /// Returns the index where a value name belongs so the list stays in
        /// _MyStringRegistryComparer order. It finds the first item whose Tag sorts after pText, or
        /// returns Count to append. For example, with Tags "A", "C", "E" and pText "D", the first
        /// greater Tag is "E", so it returns 2. For "Z" it returns 3. The linear scan gives a
        /// correct position only if the list is already sorted.
        /// </summary>
        private int GetListViewSortedFuturePosition(string pText)
        {
            int iItemPositionFuture = -1;
            ListViewItem? itemTemp = ctlListViewValues.Items.Cast<ListViewItem>().FirstOrDefault(a => _MyStringRegistryComparer.Compare(a.Tag as string, pText) > 0);
            if (itemTemp != null)
            {
                iItemPositionFuture = ctlListViewValues.Items.IndexOf(itemTemp);
            }
            else
            {
                iItemPositionFuture = ctlListViewValues.Items.Count;
            }
            return  iItemPositionFuture;
        }

        /// <summary>
        /// Reloads the selected node and then each ancestor in turn, syncing the children of each,
        /// until it reaches a node whose _hitem is zero. It then reloads the values of the selected
        /// node.
        /// </summary>
        public void RefreshAll()
        {
            try
            {
                // Detached so that reloading nodes does not fire the selection handler. The
                // finally block reattaches it even when a reload throws.
                myVirtualTreeView1.OnAfterSelect -= MyVirtualTreeView1_OnAfterSelect;
                MyVirtualTreeNode? selectedNode = myVirtualTreeView1.SelectedNode;
                while (selectedNode?._hitem != IntPtr.Zero)
                {
                    selectedNode.LoadItem(myVirtualTreeView1);
                    ExpandAddNewAndRemoveOld(myVirtualTreeView1, selectedNode);

                    selectedNode = selectedNode.GetParent(myVirtualTreeView1);
                }
                // Refresh values also
                ShowValues(myVirtualTreeView1.SelectedNode);
            }
            finally
            {
                myVirtualTreeView1.OnAfterSelect += MyVirtualTreeView1_OnAfterSelect;
            }
        }

        /// <summary>
        /// Creates a value under the selected key with a generated unique name and the default data
        /// for its kind. It inserts a row for the value at its sorted position and starts a label
        /// edit, so the user names the value through ctlListViewValues_AfterLabelEdit.
        /// </summary>
        public void CreateNewValue(RegistryValueKindEx kind)
        {
            MyVirtualTreeNode? node = myVirtualTreeView1.SelectedNode;
            string? sNewValueName = GetTemporaryValueName(node);
            if (string.IsNullOrEmpty(sNewValueName)) { System.Windows.Forms.MessageBox.Show(Strings.ErrorNewKeyNoUnique, Strings.ErrorCreatingKey, MessageBoxButtons.OK, MessageBoxIcon.Error); return; }

            using RegistryKeyEx? currentKey = RegistryItemKey.GetRegistryKey(node.GetFullPath(myVirtualTreeView1), RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.QueryValues | RegistryRights.SetValue);
            // A null key, for example when access is denied, ends the method without any message.
            if (currentKey != null)
            {
                try
                {
                    var defaultValue = GetDefaultValue(kind);

                    currentKey.SetValue(sNewValueName, defaultValue, kind);

                    // Computed before the insert, so the scan does not find the new row itself.
                    int iItemPositionFuture = GetListViewSortedFuturePosition(sNewValueName);

                    var text = node.GetFullPath(myVirtualTreeView1);
                    ListViewItem? item_edit = PrepareListViewItem(currentKey, text, sNewValueName, RegistryValueKindEx.None);

                    // ItemCheck is detached so that inserting the row does not run the check
                    // handler.
                    ctlListViewValues.ItemCheck -= ctlListViewValues_ItemCheck;
                    ctlListViewValues.Items.Insert(iItemPositionFuture, item_edit);
                    ctlListViewValues.ItemCheck += ctlListViewValues_ItemCheck;

                    if (item_edit != null)
                    {
                        item_edit.EnsureVisible();
                        ctlListViewValues.Focus();
                        item_edit.Selected = true;
                        item_edit.BeginEdit();
                    }
                }
                catch (Exception E) { System.Windows.Forms.MessageBox.Show(E.Message, Strings.ErrorCreatingKey, MessageBoxButtons.OK, MessageBoxIcon.Error); }
            }
        }

        private void DeleteToolStripMenuItem_Click(object sender, EventArgs e) { DeleteNode(myVirtualTreeView1, myVirtualTreeView1.SelectedNode); }

        /// <summary>
        /// Deletes the key of a node and its whole subtree through the parent's open handle, using
        /// the node's text as the subkey name. Passing pIsSilent skips the confirmation dialog.
        /// Nothing is deleted when the key name is empty or the parent has no handle in Tag.
        /// </summary>
        public void DeleteNode(MyVirtualTreeView tv, MyVirtualTreeNode? node, bool pIsSilent = false)
        {
            if (node == null) return;
            if (pIsSilent || System.Windows.Forms.MessageBox.Show(Strings.ConfirmDeleteKeyText, Strings.ConfirmDeleteKeyTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
            {
                // LoadItem refreshes the node's text and Tag before they are read.
                node.LoadItem(tv);
                string? keyName = node.GetText(tv);

                if (!string.IsNullOrEmpty(keyName))
                {
                    MyVirtualTreeNode? parentNode = node.GetParent(tv);
                    parentNode.LoadItem(tv);

                    if (parentNode.Tag != IntPtr.Zero)
                    {
                        // ownsHandle is false, so the wrapper does not close the handle that the
                        // parent node still holds in Tag. The parent is then re-synced so the
                        // deleted child leaves the tree.
                        RegistryItemKey.FromHandle(new SafeRegistryHandle(parentNode.Tag, false), GetComputerName(node)).DeleteSubKeyTree(keyName, false);
                        // Remove me from treeview
                        ExpandAddNewAndRemoveOld(tv, parentNode);
                    }
                }
            }
        }

        /// <summary>
        /// Cancels in-place editing for root tree nodes and for root registry keys. For any other
        /// node it disables the tree context menu and the parent's Delete strip while the edit
        /// runs. myVirtualTreeView1_OnAfterLabelEdit turns both back on in its finally block.
        /// </summary>
        private void myVirtualTreeView1_OnBeforeLabelEdit(object sender, MyVirtualTreeView.MyNodeLabelEditEventArgs e)
        {
            MyVirtualTreeView tv = myVirtualTreeView1;
            MyVirtualTreeNode node = e.Node;

            // A root node or a root registry key cannot be renamed.
            bool bIsRoot = IsRootNode(node);
            node.LoadItem(tv);
            // A zero handle means there is no opened key, so null is passed to IsRootRegistry.
            IntPtr iptr = node?.Tag ?? IntPtr.Zero;
            bool bIsRootRegistry = RegistryItemKey.IsRootRegistry(iptr != IntPtr.Zero ? RegistryItemKey.FromHandle(new SafeRegistryHandle(iptr, false), GetComputerName(node)) : null, GetComputerName(node));

            if (bIsRoot || bIsRootRegistry)
            {
                e.CancelEdit = true;
                return;
            }
            else
            {
                ContextMenuTreeView.Enabled = false;
                // Disable the Delete menu item on the parent form.
                // The TreeView registers a parent form event handler that conflicts with the in place editing of the node.
                MdiParent.SetDeleteStripEnabled(false);
            }
        }

        /// <summary>
        /// Renames a key by creating a new subkey under the parent, copying the old key into it,
        /// deleting the old subtree, and then pointing the tree node at the new key's handle. The
        /// edit is cancelled when the label is null, contains the separator, equals the old name
        /// ignoring case, when the parent has no handle, or when a subkey with the new name already
        /// exists.
        /// </summary>
        private void myVirtualTreeView1_OnAfterLabelEdit(object sender, MyVirtualTreeView.MyNodeLabelEditEventArgs e)
        {
            try
            {
                if (e.Label == null)
                { e.CancelEdit = true; return; }

                // if new name contains '\' then i cancel and i message
                if (e.Label.Contains(myVirtualTreeView1.Separator))
                {
                    System.Windows.Forms.MessageBox.Show(string.Format(Strings.RenameKeyExists, e.Label), Strings.RenameKeyErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e.CancelEdit = true;
                    return;
                }

                MyVirtualTreeNode currentNode = e.Node;
                currentNode.LoadItem(myVirtualTreeView1);
                string? text = currentNode.GetText(myVirtualTreeView1);
                if (string.Compare(text, e.Label, true) == 0)
                { e.CancelEdit = true; return; } // Se ho formattato solo le lettere maiuscole/minuscole, non faccio assolutamente nulla
                MyVirtualTreeNode? parentNode = currentNode.GetParent(myVirtualTreeView1);
                parentNode.LoadItem(myVirtualTreeView1);
                if (parentNode.Tag == IntPtr.Zero)
                { e.CancelEdit = true; return; }
                RegistryKeyEx? CurrentRegistryKey = RegistryItemKey.FromHandle(new SafeRegistryHandle(currentNode.Tag, false), GetComputerName(currentNode));

                RegistryKeyEx? parentRegistryKey = RegistryItemKey.FromHandle(new SafeRegistryHandle(parentNode.Tag, false), GetComputerName(currentNode));
                // If opening a subkey with the new name succeeds, that name is already taken.
                using (RegistryKeyEx? newSubKey = parentRegistryKey.OpenSubKey(e.Label))
                { // worst case check for an opened subkey
                    if (newSubKey != null)
                    { // key cannot be edited, already exists
                        System.Windows.Forms.MessageBox.Show(string.Format(Strings.RenameKeyExists, e.Label), Strings.RenameKeyErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        e.CancelEdit = true;
                        return;
                    }
                    using (RegistryKeyEx? newSubKey3 = parentRegistryKey.CreateSubKey(e.Label, RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        // The contents are copied before the old tree is deleted, so the data
                        // exists under one of the two names at every step.
                        RegistryItemKey.CopyRegistry(CurrentRegistryKey, newSubKey3);
                        CurrentRegistryKey?.Dispose();
                        // Deletion uses text, which is the old name read before the edit.
                        parentRegistryKey.DeleteSubKeyTree(text, false);
                        bool b = false;
                        // DangerousAddRef raises the safe handle's reference count, so disposing
                        // newSubKey3 below does not close the native handle that the node now
                        // keeps in its param and Tag.
                        newSubKey3.Handle.DangerousAddRef(ref b);
                        IntPtr p = newSubKey3.Handle.DangerousGetHandle();
                        currentNode.SetParam(myVirtualTreeView1, p);
                        currentNode.Tag = p;
                        currentNode.SetText(myVirtualTreeView1, e.Label);
                        newSubKey3?.Dispose();
                        // The parent's children are re-sorted because the new name can belong at a
                        // different position.
                        myVirtualTreeView1.TreeView_SortChildren(parentNode._hitem, false);
                        myVirtualTreeView1.TreeView_EnsureVisible(currentNode._hitem);
                    }
                }
                return;
            }
            catch (Exception E)
            {
                System.Windows.Forms.MessageBox.Show(E.Message, Strings.RenameKeyErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                e.CancelEdit = true;
                return;
            }
            finally
            {
                // These run on every exit, including the early returns and the error path, so the
                // menus never stay disabled after an edit.
                ContextMenuTreeView.Enabled = true;
                MdiParent.SetDeleteStripEnabled(true);
            }
        }

        private void RenameToolStripMenuItem_Click(object sender, EventArgs e) { RenameNode(myVirtualTreeView1.SelectedNode); }

        /// <summary>
        /// Applies the same root checks as myVirtualTreeView1_OnBeforeLabelEdit before it starts
        /// the edit. A node with no handle in Tag is never put into edit mode.
        /// </summary>
        public void RenameNode(MyVirtualTreeNode vNode)
        {
            if (vNode == null) return;
            if (IsRootNode(vNode)) return;
            vNode.LoadItem(myVirtualTreeView1);
            if (vNode.Tag != IntPtr.Zero && !RegistryItemKey.IsRootRegistry(RegistryItemKey.FromHandle(new SafeRegistryHandle(vNode.Tag, false), GetComputerName(vNode)), GetComputerName(vNode)))
            { vNode.EditLabel(myVirtualTreeView1); }
        }

        private void CopyKeyNameToolStripMenuItem_Click(object sender, EventArgs e) { CopyKeyNameToClipboard(SelectedNode); }

        /// <summary>
        /// A null node or an empty path leaves the clipboard unchanged.
        /// </summary>
        public void CopyKeyNameToClipboard(MyVirtualTreeNode? node)
        {
            node?.LoadItem(myVirtualTreeView1);
            string? keyName = node?.GetFullPath(myVirtualTreeView1, false);
            if (!string.IsNullOrEmpty(keyName)) System.Windows.Forms.Clipboard.SetText(keyName);
        }

        private void PermissionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MyVirtualTreeNode? currentNode = myVirtualTreeView1.SelectedNode;
            InvokeSecurityEditor(currentNode);
        }

        /// <summary>
        /// Opens the permissions editor for a node's key. It works out the hive name and the subkey
        /// path from the parent's path and builds a RegistrySecurityModel for a local or remote
        /// machine.
        /// </summary>
        public void InvokeSecurityEditor(MyVirtualTreeNode? vNode)
        {
            if (vNode == null) return;
            vNode.LoadItem(myVirtualTreeView1);

            RegistryKeyEx hklmReg = RegistryItemKey.FromHandle(new SafeRegistryHandle(vNode.Tag, false), GetComputerName(vNode));
            ObjectSecurity accessControl = hklmReg.GetAccessControl();
            string? acl = accessControl.GetSecurityDescriptorSddlForm(AccessControlSections.All);

            string? text = vNode.GetText(myVirtualTreeView1);
            string? CaptionText = text;

            MyVirtualTreeNode? parentNode = vNode.GetParent(myVirtualTreeView1);
            MyVirtualTreeNode? rootNode = vNode.GetRootNode(myVirtualTreeView1);
            string prefixComputerName = rootNode.GetText(myVirtualTreeView1);

            // When the parent is the local computer node, the node itself is a hive, so the subkey
            // path is empty.
            string? PathSubKey = parentNode._hitem == _RootNodeComputer._hitem ? string.Empty : parentNode.GetFullPath(myVirtualTreeView1, false);

            // For example, a parent path of "HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft" splits into
            // three parts. rootPathRegistry becomes "HKEY_LOCAL_MACHINE" and PathSubKey becomes
            // "SOFTWARE\Microsoft". An empty path gives no parts, so the node's own text is used
            // as the hive name and PathSubKey stays empty.
            string[] strArray = PathSubKey.Split(myVirtualTreeView1.Separator, StringSplitOptions.RemoveEmptyEntries);
            string rootPathRegistry = strArray.Length != 0 ? strArray[0] : text;
            PathSubKey = strArray.Length != 0 ? string.Join(myVirtualTreeView1.Separator, strArray.Skip(1)) : PathSubKey;

            // The registry is treated as remote when the node's root is not _RootNodeComputer. Its
            // root text then gives the machine name, which is prefixed with two backslashes like
            // the local Environment.MachineName.
            bool bIsRemoteRegistry = rootNode._hitem != _RootNodeComputer._hitem;
            string computerName = !bIsRemoteRegistry ? "\\\\" + Environment.MachineName : "\\\\" + prefixComputerName;

            // Any hive name not listed falls back to HKEY_CLASSES_ROOT.
            var selectedRegistry = rootPathRegistry switch
            {
                "HKEY_CLASSES_ROOT" => RegistrySecurityModel.PREDEFINE_KEY.HKEY_CLASSES_ROOT,
                "HKEY_CURRENT_USER" => RegistrySecurityModel.PREDEFINE_KEY.HKEY_CURRENT_USER,
                "HKEY_LOCAL_MACHINE" => RegistrySecurityModel.PREDEFINE_KEY.HKEY_LOCAL_MACHINE,
                "HKEY_USERS" => RegistrySecurityModel.PREDEFINE_KEY.HKEY_USERS,
                "HKEY_CURRENT_CONFIG" => RegistrySecurityModel.PREDEFINE_KEY.HKEY_CURRENT_CONFIG,
                _ => RegistrySecurityModel.PREDEFINE_KEY.HKEY_CLASSES_ROOT
            };

            try
            {
                // The model is disposed once the editor returns. Any exception from the model or
                // the editor shows the generic "not accessible" message.
                using (var securityModel = new RegistrySecurityModel(hklmReg, text!, PathSubKey, computerName, CaptionText, bIsRemoteRegistry, selectedRegistry, false, Handle))
                {
                    ACLWrapper.EditACLSecurity(securityModel, Handle);
                }
            }
            catch (Exception) { System.Windows.Forms.MessageBox.Show(Strings.IDS_GET_SECURITY_KEY_NOT_ACCESSIBLE_EX, Strings.IDS_SECURITY, MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        private void OpenNewTabToolStripMenuItem1_Click(object sender, EventArgs e) { OpenKeyInNewTab(myVirtualTreeView1.SelectedNode); }

        private void OpenKeyInNewTab(MyVirtualTreeNode? node)
        {
            string? fullPath = node?.GetFullPath(myVirtualTreeView1);
            MdiParent.OpenNewTab(fullPath, true);
        }

        /// <summary>
        /// The Previous and Next buttons follow the history state. Top is enabled only when the
        /// selected node has a parent with a nonzero _hitem. Exceptions are swallowed so that
        /// updating the buttons cannot interrupt a selection.
        /// </summary>
        private void UpdateNavigationMenuButtons(MyVirtualTreeNode? selectednode)
        {
            try
            {
                PreviousToolStripButton.Enabled = History.HasPrevious;
                NextToolStripButton.Enabled = History.HasNext;

                // PARENT NODE // Se il padre esiste, abilito il pulsante di "ritorno al nodo padre"
                TopToolStripButton.Enabled = (selectednode?.GetParent(myVirtualTreeView1)?._hitem ?? IntPtr.Zero) != IntPtr.Zero;

                HistoryToolStripButton.Enabled = true;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Records the node about to be selected, with its image index (0 if missing), unless the
        /// move comes from history navigation. Back and forward therefore do not push new entries.
        /// </summary>
        private void myVirtualTreeView1_OnBeforeSelect(object sender, MyVirtualTreeView.MyVirtualTreeViewCancelEventArgs e)
        {
            if (!_bIsHistorySelectingNode)
            {
                var fullPath = e?.Node?.GetFullPath(myVirtualTreeView1);
                int imageIndex = e?.Node?.GetImage(myVirtualTreeView1) ?? 0;
                if (fullPath != null) History.Add(new() { FullPath = fullPath, ImageIndex = imageIndex });
            }

            UpdateNavigationMenuButtons(e.Node);
        }

        /// <summary>
        /// Alt+Left, Alt+Right and Alt+Up map to back, forward and up. Returning true marks those
        /// keys as handled, and any other key goes to the base class.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Alt | Keys.Left:
                    NodeGoToPrevious();
                    break;
                case Keys.Alt | Keys.Right:
                    NodeGoToNext();
                    break;
                case Keys.Alt | Keys.Up:
                    NodeGoToTop();
                    break;
                default:
                    return base.ProcessCmdKey(ref msg, keyData);
            }
            return true;
        }

        /// <summary>
        /// The mouse back and forward side buttons navigate history. Only other buttons reach the
        /// base handler.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button.HasFlag(MouseButtons.XButton1 /* MOUSEEVENTF_XDOWN - 0x0080 BTN_BACK */))
            {
                NodeGoToPrevious();
            }
            else if (e.Button.HasFlag(MouseButtons.XButton2))
            {
                NodeGoToNext();
            }
            else
            {
                base.OnMouseUp(e);
            }
        }
        /// <summary>
        /// The breadcrumb and the path text box swap visibility. Entering the box hides the
        /// breadcrumb, and leaving it shows the breadcrumb again and hides the box.
        /// </summary>
        private void ctlTextBoxPath_Enter(object sender, EventArgs e) { ctlBreadcrumb.Visible = false; }
        private void ctlTextBoxPath_Leave(object sender, EventArgs e) { ctlBreadcrumb.Visible = true; ctlTextBoxPath.Visible = false; }

        /// <summary>
        /// Focusing the text box raises its Enter event, which hides the breadcrumb.
        /// </summary>
        private void ctlBreadcrumb_MouseClick(object sender, MouseEventArgs e)
        {
            if (ctlBreadcrumb.GetItemAt(e.Location) == null) //se non sto cliccando su un item effettuo focalizzazione e visiblita textbox path
            {
                ctlTextBoxPath.Visible = true;
                ctlTextBoxPath.Focus();
            }
        }

        private void PreviousToolStripButton_Click(object sender, EventArgs e) { NodeGoToPrevious(); }

        private void NextToolStripButton_Click(object sender, EventArgs e) { NodeGoToNext(); }

        private void HistoryToolStripButton_Click(object sender, EventArgs e) { NodeShowHistory(); }

        private void TopToolStripButton_Click(object sender, EventArgs e) { NodeGoToTop(); }

        /// <summary>
        /// Rebuilds the history drop-down on each call and shows it under the History button. The
        /// items are cleared, and the old images and image list are disposed, before a DPI-scaled
        /// 32-bit 16x16 list is created. Entries are listed newest first, and the current entry is
        /// checked.
        /// </summary>
        private void NodeShowHistory()
        {
            if (_ContextMenuHistory != null)
            {
                _ContextMenuHistory.Items.Clear();
            }
            else
            {
                _ContextMenuHistory = new();
            }
            if (_ContextMenuHistory?.ImageList != null)
            { // evito il riutilizzo di precedenti immagini già inserite
                while (_ContextMenuHistory.ImageList.Images.Count > 0)
                {
                    _ContextMenuHistory.ImageList.Images[0].Dispose();
                    _ContextMenuHistory.ImageList.Images.RemoveAt(0);
                }
            }
            // preso da initvtv
            _ContextMenuHistory.ImageList?.Dispose();
            _ContextMenuHistory.ImageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16), TransparentColor = Color.Transparent };
            ConvertPixelsListImageToDPI(_ContextMenuHistory.ImageList);

            // aggiungo icone item tree della history
            var countIcons = Enum.GetNames<TVIMAGELIST>().Length;
            // The first tree images are copied in order, one for each TVIMAGELIST name, so an
            // ImageIndex stored from the tree points to the same icon here.
            for (int i = 0; i < countIcons; i++)
            {
                _ContextMenuHistory.ImageList.Images.Add(myVirtualTreeView1.ImageList.Images[i]);
            }

            var selectedHistory = History.Current;
            // An entry whose key lookup or info query throws is skipped, and the rest of the menu
            // is still built.
            foreach (var history in History.Nodes.AsEnumerable().Reverse())
            {
                var imageIndex = history.ImageIndex;

                try
                {
                    using RegistryKeyEx? registryKey = RegistryItemKey.GetRegistryKey(history.FullPath, null, null);

                    string? info = null;
                    if (registryKey != null)
                    {
                        GetMoreInfo(EnhancementsRegistry, history.FullPath, registryKey, registryKey.Name, out Icon? iconFile, out info);
                        if (iconFile != null)
                        {
                            _ContextMenuHistory.ImageList.Images.Add(iconFile);
                            // Extra icons go after the tree icons. With N tree icons, the first
                            // extra icon gets index N.
                            imageIndex = _ContextMenuHistory.ImageList.Images.Count - 1; // per prendere l'icona aggiunta
                        }
                    }

                    ToolStripMenuItem item = new()
                    {
                        Text = history.FullPath + (string.IsNullOrEmpty(info) ? "" : " - " + info),
                        ToolTipText = history.FullPath,
                        ImageIndex = imageIndex,
                        Checked = history == selectedHistory,
                        Tag = history
                    };

                    item.Click += HistoryComboToolStripMenuItem_Click;
                    _ContextMenuHistory.Items.Add(item);
                }
                catch (Exception) { }
            }

            Rectangle rectangt = HistoryToolStripButton.Bounds;
            var pouuint = toolStrip1.PointToScreen(rectangt.Location);
            // Moving down by the button height opens the menu below the button instead of over it.
            pouuint.Y += rectangt.Height; //sposto un pochino giù, per escludere la freccina del toolstrip
            _ContextMenuHistory.Show(pouuint);

        }

        /// <summary>
        /// Jumps to the clicked history entry. It sets History.Current first and then navigates
        /// with the flag set, so the jump is not recorded again.
        /// </summary>
        private void HistoryComboToolStripMenuItem_Click(object? sender, EventArgs e)
        {
            if (((ToolStripMenuItem)sender).Tag is OneHistory registryhistory && !string.IsNullOrEmpty(registryhistory.FullPath))
            {
                _bIsHistorySelectingNode = true;
                History.Current = registryhistory;
                _ = SetRegistryPath(registryhistory.FullPath);
                _bIsHistorySelectingNode = false;
            }
        }

        /// <summary>
        /// Moves to the entry returned by History.Previous. The flag keeps OnBeforeSelect from
        /// adding that move to history.
        /// </summary>
        public void NodeGoToPrevious()
        {
            // funziona anche con il pulsante del mouse
            if (History.HasPrevious)
            { // se ho cronologia indietro
                OneHistory? history = History.Previous;
                if (history != null)
                {
                    _bIsHistorySelectingNode = true;
                    _ = SetRegistryPath(history.FullPath);
                    _bIsHistorySelectingNode = false;
                }
            }
        }

        /// <summary>
        /// Moves to the entry returned by History.Next, and the flag is used in the same way as
        /// when going back.
        /// </summary>
        public void NodeGoToNext()
        {
            // funziona anche con il pulsante del mouse
            if (History.HasNext)
            { // se ho cronologia avanti

                OneHistory? history = History.Next;
                if (history != null)
                {
                    _bIsHistorySelectingNode = true;
                    _ = SetRegistryPath(history.FullPath);
                    _bIsHistorySelectingNode = false;
                }
            }
        }

        /// <summary>
        /// Selects the parent node. This goes through OnBeforeSelect with the flag clear, so moving
        /// up is recorded in history.
        /// </summary>
        public void NodeGoToTop()
        {
            MyVirtualTreeNode? selectedNode = myVirtualTreeView1.SelectedNode;
            if (selectedNode != null)
            {
                MyVirtualTreeNode? parentNode = selectedNode.GetParent(myVirtualTreeView1);
                if (parentNode != null)
                {
                    myVirtualTreeView1.SelectedNode = parentNode;
                }
            }
        }

        /// <summary>
        /// Only the first selected row is used. Rows whose Tag is null or empty are not put into
        /// edit mode.
        /// </summary>
        private void RenameToolStripMenuItemValues_Click(object sender, EventArgs e)
        {
            if (ctlListViewValues.SelectedItems.Count > 0)
            {
                ListViewItem selectedItem = ctlListViewValues.SelectedItems[0];
                if (!string.IsNullOrEmpty(selectedItem.Tag as string)) selectedItem.BeginEdit();
            }
        }

        /// <summary>
        /// The row at index 0 can never be renamed. For any other row the values context menu is
        /// disabled until ctlListViewValues_AfterLabelEdit re-enables it.
        /// </summary>
        private void ctlListViewValues_BeforeLabelEdit(object? sender, LabelEditEventArgs e)
        {
            if (e.Item == 0)
            {
                e.CancelEdit = true;
                return;
            }
            else
            {
                ContextMenuValues.Enabled = false;
            }
        }
        /// <summary>
        /// Renames a value by reading its data and kind, writing them under the new name, deleting
        /// the old name, and reinserting the row at its sorted position in edit mode. A name that
        /// another value already has raises an error, which the catch shows as a message. A null
        /// label means the edit was abandoned, so only the menu is re-enabled.
        /// </summary>
        private void ctlListViewValues_AfterLabelEdit(object? sender, LabelEditEventArgs e)
        {
            if (e.Label != null)
            {
                int index = e.Item;
                var oldValueName = ctlListViewValues.Items[index].Tag as string;

                // Registry value names are case-insensitive, so a rename that only changes letter
                // case would write the value and then delete it; it is cancelled as a no-op.
                if (!string.Equals(oldValueName, e.Label, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(e.Label))
                {
                    var path = myVirtualTreeView1.SelectedNode.GetFullPath(myVirtualTreeView1);

                    using RegistryKeyEx? currentKey = RegistryItemKey.GetRegistryKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.QueryValues | RegistryRights.SetValue | RegistryRights.Delete);
                    if (currentKey != null)
                    {
                        try
                        {
                            // leggo il valore //read value
                            object? data = currentKey.GetValue(oldValueName, false);
                            // leggo il tipo di dato //read data type
                            RegistryValueKindEx kind = currentKey.GetValueKind(oldValueName, RegistryValueKindEx.String);
                            // Another value of the new name would be overwritten and lost.
                            if (currentKey.GetValueNames().Contains(e.Label, StringComparer.OrdinalIgnoreCase))
                                throw new InvalidOperationException(string.Format(Strings.RenameValueExists, e.Label));

                            // The new value is written before the old one is deleted, so a failed
                            // write leaves the original value in place.
                            currentKey.SetValue(e.Label, data, kind);
                            currentKey.DeleteValue(oldValueName);
                            // The old row is removed before the sorted position is computed, so
                            // the scan does not count it.
                            ctlListViewValues.Items.RemoveAt(index);
                            ListViewItem? item_edit = PrepareListViewItem(currentKey, path, e.Label, RegistryValueKindEx.None);

                            var iEndWrite = GetListViewSortedFuturePosition(e.Label);

                            ctlListViewValues.ItemCheck -= ctlListViewValues_ItemCheck;
                            ctlListViewValues.Items.Insert(iEndWrite, item_edit);
                            ctlListViewValues.ItemCheck += ctlListViewValues_ItemCheck;
                            item_edit.Selected = true;
                            item_edit.BeginEdit();
                            // non termina l'operazione perchè la label è risultata da editare successivamente, quindi mi fermo qui
                            e.CancelEdit = true;
                        }
                        catch (Exception E)
                        {
                            System.Windows.Forms.MessageBox.Show(E.Message, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            e.CancelEdit = true;
                        }
                    }
                }
                else
                { // formattazione uguale o nuovo nome vuoto
                    e.CancelEdit = true;
                }
            }
            // Runs on every path, including an abandoned edit and a failed rename.
            ContextMenuValues.Enabled = true;

        }
    }
}
