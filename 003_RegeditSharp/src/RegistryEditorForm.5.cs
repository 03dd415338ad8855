/*
 * Drives the values list of the registry editor: it builds one row per registry value, deletes and
 * edits values, toggles favorites through the row checkboxes, owner-draws the value column,
 * rebuilds the context menu for the selected row, and imports a file into a branch. Every action
 * finds its key from the path of myVirtualTreeView1.SelectedNode, and each row keeps the raw value
 * name in its Tag. Each row holds name, kind, data and size at sub-item indexes 0 to 3. Deletion,
 * editing and the menu builder read or rewrite those cells by index, so that column order is
 * shared by all of them.
 */
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using RegeditSharp.Controls;
using RegeditSharp.EditForms;
using RegeditSharp.Models;
using RegeditSharp.Properties;
using RegeditSharp.Resources;
using RegeditSharp.Utils;

namespace RegeditSharp
{
    public partial class RegistryEditorForm : UserControl
    {
        /// <summary>
        /// Builds the row for one value. A kind and a size already gathered by the caller can be
        /// passed in to avoid extra reads; the default size of -1 means unknown, and a size of 0
        /// skips reading the data, which leaves ovalue null.
        /// </summary>
        private ListViewItem? PrepareListViewItem(RegistryKeyEx vReg, string sFullPath, string Label,
            RegistryValueKindEx kindAlreadyKnown = RegistryValueKindEx.None, int sizeAlreadyKnown = -1)
        {
            object? ovalue = null;
            if (sizeAlreadyKnown != 0)
            {
                // A string-typed value of 1 or 2 bytes is shown as an empty string without reading
                // the data. Size 0 never reaches this branch because the outer test excludes it.
                if (sizeAlreadyKnown >= 0 && sizeAlreadyKnown <= 2 &&
                    (kindAlreadyKnown == RegistryValueKindEx.String || kindAlreadyKnown == RegistryValueKindEx.ExpandString || kindAlreadyKnown == RegistryValueKindEx.MultiString))
                {
                    ovalue = string.Empty;
                }
                else
                {
                    // The second argument is true only when the caller supplied a size, so unknown
                    // sizes (-1) pass false.
                    ovalue = vReg.GetValue(Label, sizeAlreadyKnown >= 0);
                }
            }

            // Only the unnamed value with no data counts as "not set". Because a size of 0 leaves
            // ovalue null, an unnamed value reported with size 0 is also shown this way.
            bool bDefaultValue = string.IsNullOrEmpty(Label) && ovalue == null;
            // A known kind wins. Otherwise an unnamed, not-set value is shown as String without
            // asking the key, and any other value asks the key, passing String as the fallback
            // argument.
            RegistryValueKindEx regKind = kindAlreadyKnown != RegistryValueKindEx.None ? kindAlreadyKnown :
                (Label == "" && bDefaultValue) ? RegistryValueKindEx.String : vReg.GetValueKind(Label, RegistryValueKindEx.String);
            // Image index 1 marks the three string kinds and 0 marks every other kind.
            bool monospaced = regKind is RegistryValueKindEx.String or RegistryValueKindEx.MultiString or RegistryValueKindEx.ExpandString;
            var item = new ListViewItem(string.IsNullOrWhiteSpace(Label) ? Strings.DefaultValue : Label, monospaced ? 1 : 0)
            {
                Tag = Label,
                Checked = IsFavorite($"{sFullPath}\0{Label}")
            };
            // The state image mirrors Checked, so a favorite row shows image 1 and any other row
            // shows image 0.
            item.StateImageIndex = item.Checked ? 1 : 0;
            // The sub-items must be added in this order (kind, data, size), because other methods
            // address them as SubItems[1], [2] and [3].
            item.SubItems.Add(RegistryItemKey.GetRegKindString(regKind));
            item.SubItems.Add(bDefaultValue ? Strings.IDS_VALUENOTSET : RegistryItemKey.GetRegValueForShow(regKind, ovalue));
            item.SubItems.Add(RegistryItemKey.GetRegValueSize(regKind, ovalue).ToString());
            return item;
        }

        /// <summary>
        /// Favorite lookup is delegated to the parent window, which owns the favorites list.
        /// </summary>
        public bool IsFavorite(string pFullPath) => MdiParent.IsFavorite(pFullPath);

        /// <summary>
        /// Asks for confirmation, using the plural text when more than one row is selected. It then
        /// opens the selected key with query, set and delete rights and deletes each selected value
        /// in turn. The tree is invalidated whether or not the user confirmed.
        /// </summary>
        private void DeleteToolStripMenuItemValues_Click(object? sender, EventArgs e)
        {
            if (ctlListViewValues.SelectedItems.Count > 0)
            {
                if (MessageBox.Show(ctlListViewValues.SelectedItems.Count > 1 ? Strings.IDS_CONFIRMDELVALMULTITEXT : Strings.IDS_CONFIRMDELVALTEXT, Strings.IDS_CONFIRMDELVALTITLE,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    using (RegistryKeyEx? key = RegistryItemKey.GetRegistryKey(myVirtualTreeView1.SelectedNode!.GetFullPath(myVirtualTreeView1), RegistryKeyPermissionCheck.ReadWriteSubTree,
                               RegistryRights.QueryValues | RegistryRights.SetValue | RegistryRights.Delete))
                    {
                        if (key is not null)
                        {
                            try
                            {
                                // An exception stops the loop at the failing value. Values deleted
                                // before it stay deleted and their rows are already updated.
                                foreach (ListViewItem lvi in ctlListViewValues.SelectedItems.Cast<ListViewItem>())
                                {
                                    string? tag = lvi.Tag as string;
                                    key.DeleteValue(tag, true);
                                    // The unnamed value keeps its row. The row is re-read and
                                    // rewritten as a String row, showing the not-set text when
                                    // nothing remains, which matches what PrepareListViewItem
                                    // would build. Every named value simply loses its row.
                                    if (String.IsNullOrEmpty(tag))
                                    {
                                        string name = Strings.DefaultValue;
                                        string value_name = "";
                                        object? ovalue = key.GetValue(value_name);
                                        RegistryValueKindEx regKind = RegistryValueKindEx.String;
                                        bool monospaced = regKind is RegistryValueKindEx.String or RegistryValueKindEx.MultiString or RegistryValueKindEx.ExpandString;
                                        lvi.Text = string.IsNullOrWhiteSpace(value_name) ? name : value_name;
                                        lvi.ImageIndex = monospaced ? 1 : 0;
                                        lvi.Tag = value_name;
                                        lvi.SubItems[1].Text = RegistryItemKey.GetRegKindString(regKind);
                                        lvi.SubItems[2].Text = ovalue == null ? Strings.IDS_VALUENOTSET : RegistryItemKey.GetRegValueForShow(regKind, ovalue);
                                        lvi.SubItems[3].Text = RegistryItemKey.GetRegValueSize(regKind, ovalue).ToString();
                                    }
                                    else
                                    {
                                        ctlListViewValues.Items.Remove(lvi);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                    }
                }
                myVirtualTreeView1.Invalidate();
            }
        }

        /// <summary>
        /// The New…Values handlers below serve the values context menu, and each one passes its
        /// matching kind to CreateNewValue.
        /// </summary>
        private void NewKeyToolStripMenuItemValues_Click(object? sender, EventArgs e)
        {
            CreateNewKey();
        }

        private void NewStringToolStripMenuItemValues_Click(object? sender, EventArgs e)
        {
            CreateNewValue(RegistryValueKindEx.String);
        }

        private void NewBinaryToolStripMenuItemValues_Click(object? sender, EventArgs e)
        {
            CreateNewValue(RegistryValueKindEx.Binary);
        }

        private void NewDWORDToolStripMenuItemValues_Click(object? sender, EventArgs e)
        {
            CreateNewValue(RegistryValueKindEx.DWord);
        }

        private void NewQWORDToolStripMenuItemValues_Click(object? sender, EventArgs e)
        {
            CreateNewValue(RegistryValueKindEx.QWord);
        }

        private void NewStringMultipleToolStripMenuItemValues_Click(object? sender, EventArgs e)
        {
            CreateNewValue(RegistryValueKindEx.MultiString);
        }

        private void NewStringExpandableToolStripMenuItemValues_Click(object? sender, EventArgs e)
        {
            CreateNewValue(RegistryValueKindEx.ExpandString);
        }

        /// <summary>
        /// Properties / New / String Value
        /// </summary>
        private void NewStringToolStripMenuItem_Click(object? sender, EventArgs e)
        {
            CreateNewValue(RegistryValueKindEx.String);
        }

        /// <summary>
        /// Properties / New / Binary Value
        /// </summary>
        private void NewBinaryToolStripMenuItem_Click(object? sender, EventArgs e)
        {
            CreateNewValue(RegistryValueKindEx.Binary);
        }

        /// <summary>
        /// Properties / New / DWORD Value (32-Bit)
        /// </summary>
        private void NewDWORDToolStripMenuItem_Click(object? sender, EventArgs e)
        {
            CreateNewValue(RegistryValueKindEx.DWord);
        }

        /// <summary>
        /// Like the handlers above, these pass the QWord, MultiString and ExpandString kinds to
        /// CreateNewValue.
        /// </summary>
        private void NewQWORDToolStripMenuItem_Click(object? sender, EventArgs e)
        {
            CreateNewValue(RegistryValueKindEx.QWord);
        }

        private void NewMultiStringToolStripMenuItem_Click(object? sender, EventArgs e)
        {
            CreateNewValue(RegistryValueKindEx.MultiString);
        }

        private void NewStringExpandableStripMenuItem_Click(object? sender, EventArgs e)
        {
            CreateNewValue(RegistryValueKindEx.ExpandString);
        }

        /// <summary>
        /// Editing needs exactly one selected row. With none or several selected, the system
        /// asterisk sound plays instead.
        /// </summary>
        private void EditToolStripMenuItemValues_Click(object? sender, EventArgs e)
        {
            if (ctlListViewValues.SelectedItems.Count == 1)
            {
                ShowEditForm(ctlListViewValues.SelectedItems[0]);
            }
            else
            {
                System.Media.SystemSounds.Asterisk.Play();
            }
        }

        /// <summary>
        /// A double-click edits the first selected row.
        /// </summary>
        private void ctlListViewValues_MouseDoubleClick(object? sender, MouseEventArgs e)
        {
            EditSelectedValue();
        }

        /// <summary>
        /// Opens the selected key with query rights only, picks an editor dialog from the value
        /// kind, and refreshes the row when the dialog returns OK. The kind comes from
        /// forcedValueKind when given, otherwise from the key.
        /// </summary>
        public void ShowEditForm(ListViewItem lvi, RegistryValueKindEx? forcedValueKind = null)
        {
            string fullpath = myVirtualTreeView1.SelectedNode.GetFullPath(myVirtualTreeView1);
            string? keyname = lvi.Tag as string;
            using (RegistryKeyEx? key = RegistryItemKey.GetRegistryKey(fullpath, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.QueryValues))
            {
                RegistryValueKindEx regKind = RegistryValueKindEx.String;
                // If reading the kind throws, regKind stays String, so the string editor opens.
                try
                {
                    regKind = forcedValueKind != null ? forcedValueKind.Value : key.GetValueKind(keyname, RegistryValueKindEx.String);
                }
                catch (Exception) { }
                DialogResult dlgrez = DialogResult.None;
                switch (regKind)
                {
                    case RegistryValueKindEx.String:
                        dlgrez = new EditStringForm(fullpath, key, keyname, lvi.Text).ShowDialog(this);
                        break;
                    case RegistryValueKindEx.MultiString:
                        dlgrez = new EditStringMultiForm(fullpath, key, keyname, lvi.Text).ShowDialog(this);
                        break;
                    case RegistryValueKindEx.ExpandString:
                        dlgrez = new EditStringForm(fullpath, key, keyname, lvi.Text).ShowDialog(this);
                        break;
                    // A DWord or QWord value whose data reads back as a byte array goes to the
                    // binary editor instead of the numeric one.
                    case RegistryValueKindEx.DWord:
                        if (key.GetValue(keyname) is byte[])
                        {
                            dlgrez = new EditBinaryForm(fullpath, key, keyname, lvi.Text).ShowDialog(this);
                        }
                        else
                        {
                            dlgrez = new EditDWORDForm(fullpath, key, keyname, lvi.Text).ShowDialog(this);
                        }

                        break;
                    case RegistryValueKindEx.QWord:
                        if (key.GetValue(keyname) is byte[])
                        {
                            dlgrez = new EditBinaryForm(fullpath, key, keyname, lvi.Text).ShowDialog(this);
                        }
                        else
                        {
                            dlgrez = new EditQWORDForm(fullpath, key, keyname, lvi.Text).ShowDialog(this);
                        }

                        break;
                    case RegistryValueKindEx.Binary:
                    // Binary and every unrecognised kind share the binary editor.
                    default:
                        dlgrez = new EditBinaryForm(fullpath, key, keyname, lvi.Text).ShowDialog(this);
                        break;
                }

                // The row is rebuilt with no known kind or size, so the data is read fresh. Only
                // the data and size cells are copied, leaving the name and kind cells unchanged.
                if (dlgrez == DialogResult.OK)
                {
                    var newItem = PrepareListViewItem(key, fullpath, keyname);
                    lvi.SubItems[2].Text = newItem.SubItems[2].Text;
                    lvi.SubItems[3].Text = newItem.SubItems[3].Text;
                }

                ctlListViewValues.Focus();
                myVirtualTreeView1.Invalidate();
            }
        }

        /// <summary>
        /// Opens a read-only binary viewer for one row. A null row does nothing.
        /// </summary>
        public void ShowBinaryForm(ListViewItem? lvi)
        {
            if (lvi is null)
                return;
            string fullpath = myVirtualTreeView1.SelectedNode.GetFullPath(myVirtualTreeView1);
            string? keyname = lvi.Tag as string;
            using (RegistryKeyEx? key = RegistryItemKey.GetRegistryKey(fullpath, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.QueryValues))
            {
                new ViewBinaryForm(fullpath, key, keyname, lvi.Text).ShowDialog(this);
                ctlListViewValues.Focus();
            }

        }

        /// <summary>
        /// Forcing Binary makes any value, whatever its stored kind, open in the binary editor.
        /// This follows the same one-row rule as plain Edit.
        /// </summary>
        private void EditBinaryToolStripMenuItemValues_Click(object? sender, EventArgs e)
        {
            if (ctlListViewValues.SelectedItems.Count == 1)
            {
                ShowEditForm(ctlListViewValues.SelectedItems[0], RegistryValueKindEx.Binary);
            }
            else
            {
                System.Media.SystemSounds.Asterisk.Play();
            }
        }

        private void RegistryForm_Load(object? sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens the add-favorite dialog for a node, passing an optional value name. The path is
        /// null when node is null, and the method returns true only when the dialog ends with OK.
        /// </summary>
        public bool AddSelectedNodeToFavorite(MyVirtualTreeNode? node, string? pValue = null)
        {
            return new AddFavoriteForm(node?.GetFullPath(myVirtualTreeView1), s_RegistrySeparator, pValue).ShowDialog(this) == DialogResult.OK;
        }

        /// <summary>
        /// Runs before a checkbox changes. Checking a row opens the add-favorite dialog, and
        /// cancelling it flips e.NewValue back so the box stays clear. Unchecking a row removes the
        /// matching favorites.
        /// </summary>
        private void ctlListViewValues_ItemCheck(object? sender, ItemCheckEventArgs e)
        {
            bool saveNeeded = false;
            ListViewItem addOrRemove = ctlListViewValues.Items[e.Index];
            if (e.NewValue == CheckState.Checked) // Favorite
            {
                if (AddSelectedNodeToFavorite(myVirtualTreeView1.SelectedNode, addOrRemove.Tag as string))
                {
                    saveNeeded = true;
                }
                else
                {
                    e.NewValue = CheckState.Unchecked;
                }
            }
            else // UnFavorite
            {
                var nodePath = myVirtualTreeView1.SelectedNode?.GetFullPath(myVirtualTreeView1);
                // The path is built as node path, NUL, value name, the same form IsFavorite
                // receives when the row is created.
                nodePath += "\0" + addOrRemove.Tag?.ToString();
                // Every stored favorite whose path matches, ignoring case, is removed, so
                // duplicates all go at once.
                foreach (var couple in RegistryItemKey.GetRegeditFavorites())
                {
                    if (string.Compare(couple.Value, nodePath, true) == 0)
                    {
                        RegistryItemKey.RemoveFavorite(couple.Key);
                        saveNeeded = true;
                    }
                }
            }
            ctlListViewValues.Focus();
            ctlListViewValues.Invalidate(true);

            // The parent reloads its favorites only when something was added or removed.
            if (saveNeeded)
            {
                MdiParent.LoadFavorites();
            }
        }

        private void ctlListViewValues_ItemSelectionChanged(object? sender, ListViewItemSelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Shows the hand cursor while the pointer is over the checkbox column of a row. That
        /// column spans a 4-unit margin plus the state image width (16 when no state image list is
        /// set), scaled to the current DPI. At 150%, for example, the hand shows for x from 6 up to
        /// 29, because LogicalToDeviceUnits(4) is 6 and LogicalToDeviceUnits(20) is 30.
        /// </summary>
        private void ctlListViewValues_MouseMove(object? sender, MouseEventArgs e)
        {
            Point LVLocation = ctlListViewValues.PointToClient(Cursor.Position);
            if (ctlListViewValues.GetItemAt(LVLocation.X, LVLocation.Y) is ListViewItem itm)
            {
                int stateImageMouseDownMarginX = 4;
                int stateImageSizeX = 16;
                if (ctlListViewValues.StateImageList != null)
                {
                    stateImageSizeX = ctlListViewValues.StateImageList.ImageSize.Width;
                }
                if (LVLocation.X < LogicalToDeviceUnits(stateImageSizeX + stateImageMouseDownMarginX) && LVLocation.X >= LogicalToDeviceUnits(stateImageMouseDownMarginX))
                {
                    Cursor.Current = Cursors.Hand;
                }
                else
                {
                    Cursor.Current = Cursors.Default;
                }
            }

        }

        /// <summary>
        /// Edits the first selected row even when several are selected. Nothing happens when none
        /// is selected.
        /// </summary>
        private void EditSelectedValue()
        {
            if (ctlListViewValues.SelectedItems.Count > 0)
            {
                ShowEditForm(ctlListViewValues.SelectedItems[0]);
            }
        }

        private void ctlListViewValues_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Marking the key as handled keeps Enter from also being processed by the list's
                // default handling.
                e.Handled = true;
                EditSelectedValue();
            }
        }

        /// <summary>
        /// Only the data column (index 2) is drawn here, and every other column asks for default
        /// drawing. The data text is drawn first. Extra hints from GetMoreInfo follow in gray: one
        /// for the data, plus one for the row name on every row after the first.
        /// </summary>
        private void ctlListViewValues_DrawSubItem(object? sender, DrawListViewSubItemEventArgs e)
        {
            if (e.ColumnIndex == 2)
            {
                string line0_value = e.SubItem!.Text;
                e.DrawDefault = false;
                List<string?> lines = new();


                GetMoreInfo(EnhancementsRegistry, null, null, line0_value, out Icon? icoToUseForLine0, out string? info0);
                lines.Add(info0);

                Icon? icoToUseForLine1 = null;
                if (e.ItemIndex > 0)
                {
                    var line1_value = e.Item!.Text;
                    GetMoreInfo(EnhancementsRegistry, null, null, line1_value, out icoToUseForLine1, out string? info1);
                    lines.Add(info1);
                }

                var itemTextBounds = e.SubItem.Bounds;
                // The data's icon takes priority over the name's. The chosen icon is drawn 16×16
                // logical units at a 4-unit indent, and the text is pushed right by the icon width
                // plus 4. At 100% scale that is a 20-pixel shift.
                if (icoToUseForLine0 != null)
                {
                    int cx = LogicalToDeviceUnits(16);
                    int cy = LogicalToDeviceUnits(16);
                    e.Graphics.DrawIcon(icoToUseForLine0, new Rectangle(itemTextBounds.X + LogicalToDeviceUnits(4), itemTextBounds.Y, cx, cy));
                    itemTextBounds.X += cx + LogicalToDeviceUnits(4);
                    itemTextBounds.Width -= cx + LogicalToDeviceUnits(4);
                    icoToUseForLine0?.Dispose();
                }
                else if (icoToUseForLine1 != null)
                {
                    int cx = LogicalToDeviceUnits(16);
                    int cy = LogicalToDeviceUnits(16);
                    e.Graphics.DrawIcon(icoToUseForLine1, new Rectangle(itemTextBounds.X + LogicalToDeviceUnits(4), itemTextBounds.Y, cx, cy));
                    itemTextBounds.X += cx + LogicalToDeviceUnits(4);
                    itemTextBounds.Width -= cx + LogicalToDeviceUnits(4);
                    icoToUseForLine1?.Dispose();
                }

                var font = ctlListViewValues.Font;
                var size0 = TextRenderer.MeasureText(line0_value, font);
                TextRenderer.DrawText(e.Graphics, line0_value, font, itemTextBounds, ctlListViewValues.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.WordEllipsis | TextFormatFlags.NoPrefix);
                if (lines.Where(a=> !string.IsNullOrEmpty(a)).Count() > 0)
                {
                    // Empty hints are skipped, so no " - " separator is left dangling.
                    string moreinfo = string.Join(" - ", lines.Where(a => !string.IsNullOrWhiteSpace(a)));
                    // The gray hints start right after the measured width of the data text, within
                    // the same cell.
                    itemTextBounds.X += size0.Width;
                    itemTextBounds.Width -= size0.Width;
                    TextRenderer.DrawText(e.Graphics, moreinfo, font, itemTextBounds, Color.Gray, TextFormatFlags.VerticalCenter | TextFormatFlags.WordEllipsis | TextFormatFlags.NoPrefix);
                }
            }
            else
            {
                e.DrawDefault = true;
            }
        }

        /// <summary>
        /// Turning off default item drawing leaves every cell to ctlListViewValues_DrawSubItem,
        /// which draws column 2 itself and asks for default drawing of the others.
        /// </summary>
        private void ctlListViewValues_DrawItem(object? sender, DrawListViewItemEventArgs e)
        {
            e.DrawDefault = false;
        }

        /// <summary>
        /// The menu item's text must parse as a GUID. It is formatted with braces ("B") under CLSID
        /// in HKEY_CLASSES_ROOT. If that key exists, the editor navigates to its full name.
        /// Otherwise the asterisk sound plays.
        /// </summary>
        private void GoToGUIDRootToolStripMenuItem_Click(object? sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem itm && Guid.TryParse(itm.Text, out Guid gres))
            {
                string sPath1 = @"CLSID\" + gres.ToString("B");
                using (RegistryKey? key = Registry.ClassesRoot.OpenSubKey(sPath1))
                {
                    if (key is not null)
                    {
                        SetRegistryPath(key.Name);
                    }
                    else
                    {
                        System.Media.SystemSounds.Asterisk.Play();
                    }
                }
            }
        }

        /// <summary>
        /// The Tag is the ProcessStartInfo built in UpdateEditValuesMenu, started through the
        /// shell.
        /// </summary>
        private void OpenToolStripMenuItemValues_Click(object? sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem itm)
            {
                Process.Start(itm.Tag as ProcessStartInfo);
            }
        }

        /// <summary>
        /// Sets menu visibility from the selection count. The GUID and Open submenus are then
        /// rebuilt from the single selected row: its name cell and data cell are each tested as a
        /// GUID, an absolute URI and a command line. With zero or several rows selected, both
        /// strings are null.
        /// </summary>
        private void UpdateEditValuesMenu(int nbSelected)
        {

            NewToolStripMenuItemValues.Visible = nbSelected == 0;
            DeleteToolStripMenuItemValues.Visible = nbSelected != 0;
            RenameToolStripMenuItemValues.Visible = nbSelected != 0;
            toolStripSeparator5.Visible = nbSelected != 0;
            EditToolStripMenuItemValues.Visible = nbSelected == 1;
            EditBinaryToolStripMenuItemValues.Visible = nbSelected == 1;
            CutValueToolStripMenuItem.Enabled = nbSelected != 0;
            CopyValueToolStripMenuItem.Enabled = nbSelected != 0;

            ListViewItem? item = null;
            if (nbSelected == 1)
            {
                item = ctlListViewValues.SelectedItems[0];
            }
            string? nameselected = item?.SubItems[0]?.Text;
            string? valuselected = item?.SubItems[2]?.Text;

            bool isNameGUID = Guid.TryParse(nameselected, out Guid guidname);
            bool isValuGUID = Guid.TryParse(valuselected, out Guid guidvalu);
            GoToGUIDRootToolStripMenuItem.Visible = isNameGUID | isValuGUID;
            // An absolute URI with the file scheme does not count here, so only other schemes
            // qualify.
            bool isNameURI = Uri.TryCreate(nameselected, UriKind.Absolute, out Uri? uriname) && uriname.Scheme != "file";
            bool isValuURI = Uri.TryCreate(valuselected, UriKind.Absolute, out Uri? uriValu) && uriValu.Scheme != "file";
            bool isNameCMD = ParseCommandLine(nameselected, out string? _, out _);
            bool isValuCMD = ParseCommandLine(valuselected, out string? _, out _);
            OpenToolStripMenuItemValues.Visible = isNameURI | isValuURI | isNameCMD | isValuCMD;

            // One string can land in listuri twice if it passes both the URI test and the
            // command-line test. In that case it yields two sets of entries.
            List<string> listguids = new List<string>(2);
            List<string> listuri = new List<string>(4);
            if (isNameGUID)
            {
                listguids.Add(nameselected);
            }
            if (isValuGUID)
            {
                listguids.Add(valuselected);
            }
            if (isNameURI)
            {
                listuri.Add(nameselected);
            }
            if (isValuURI)
            {
                listuri.Add(valuselected);
            }
            if (isNameCMD)
            {
                listuri.Add(nameselected);
            }
            if (isValuCMD)
            {
                listuri.Add(valuselected);
            }
            // Both submenus are cleared on every call, so entries from an earlier selection never
            // pile up.
            GoToGUIDRootToolStripMenuItem.DropDownItems.Clear();

            OpenToolStripMenuItemValues.DropDownItems.Clear();

            foreach (var itemGuid in listguids)
            {
                GetMoreInfo(EnhancementsRegistry, null, null, itemGuid, out Icon? icoToUse, out string? info);
                // The icon is copied to a bitmap for the menu and then disposed. The text color
                // follows the current theme: black for the light theme, white otherwise.
                var x0 = new ToolStripMenuItem(itemGuid)
                {
                    Image = icoToUse?.ToBitmap(),
                    ForeColor = ThemeUtils.CurrentTheme == ThemeUtils.Theme.Light ? Color.Black : Color.White
                };
                icoToUse?.Dispose();
                x0.Click += GoToGUIDRootToolStripMenuItem_Click;
                GoToGUIDRootToolStripMenuItem.DropDownItems.Add(x0);
            }
            foreach (var itemUri in listuri)
            {
                var sOnlyFilename = itemUri;
                bool haveArgs = false;
                string[]? args;
                // When the string parses as a command line, the executable part becomes the target
                // and the arguments are joined with spaces. Otherwise the whole string is the
                // target and it is started with no arguments.
                if (haveArgs = ParseCommandLine(sOnlyFilename, out var sOnlyExename, out args))
                {
                    sOnlyFilename = sOnlyExename;
                }

                GetMoreInfo(EnhancementsRegistry, null, null, sOnlyFilename, out Icon? icoToUse, out string? info);

                string? sArgs = args != null ? string.Join(' ', args) : null;

                // The first entry shows the original text and starts the target with its
                // arguments. For instance, if ParseCommandLine splits a value into
                // C:\Tools\app.exe and --x, this entry runs app.exe with --x.
                ToolStripMenuItem x0 = new(itemUri)
                {
                    Image = icoToUse?.ToBitmap(),
                    ForeColor = ThemeUtils.CurrentTheme == ThemeUtils.Theme.Light ? Color.Black : Color.White,
                    Tag = new ProcessStartInfo(sOnlyFilename, sArgs) { UseShellExecute = true }
                };
                x0.Click += OpenToolStripMenuItemValues_Click;
                OpenToolStripMenuItemValues.DropDownItems.Add(x0);

                // When there are arguments, a second entry starts the executable alone.
                if (sArgs?.Length > 0)
                {
                    ToolStripMenuItem x1 = new(sOnlyFilename)
                    {
                        Image = icoToUse?.ToBitmap(),
                        ForeColor = ThemeUtils.CurrentTheme == ThemeUtils.Theme.Light ? Color.Black : Color.White,
                        Tag = new ProcessStartInfo(sOnlyFilename, null) { UseShellExecute = true }
                    };
                    x1.Click += OpenToolStripMenuItemValues_Click;
                    OpenToolStripMenuItemValues.DropDownItems.Add(x1);
                }

                icoToUse?.Dispose();

                // For a parsed command line whose target is a fully qualified path that is not an
                // existing directory, a further entry opens the folder containing it. In the
                // example above, that is C:\Tools.
                if (haveArgs)
                {
                    bool IsDir = Path.IsPathFullyQualified(sOnlyFilename);
                    if (Directory.Exists(sOnlyFilename) == false && IsDir)
                    {
                        string? getfoldername = new FileInfo(sOnlyFilename).Directory?.FullName;
                        GetMoreInfo(EnhancementsRegistry, null, null, getfoldername, out icoToUse, out info);
                        x0 = new ToolStripMenuItem(getfoldername)
                        {
                            Image = icoToUse?.ToBitmap(),
                            ForeColor = ThemeUtils.CurrentTheme == ThemeUtils.Theme.Light ? Color.Black : Color.White,
                            Tag = new ProcessStartInfo(getfoldername) { UseShellExecute = true }
                        };
                        icoToUse?.Dispose();
                        x0.Click += OpenToolStripMenuItemValues_Click;
                        OpenToolStripMenuItemValues.DropDownItems.Add(x0);
                    }
                }


            }



        }

        /// <summary>
        /// Imports a user-chosen file into the given registry path. Any exception is shown in a
        /// message box, and the cursor is reset in finally, whatever the outcome.
        /// </summary>
        public async Task ImportBranch(string pRegistryPath)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                importFileDialog.Title = Strings.IDS_IMPORTREGFILETITLE;
                if (importFileDialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The dialog's FilterIndex is cast directly to ImportExportType. The enum
                    // values must therefore match the filter positions, which count from 1.
                    ImportExportType importExportType = (ImportExportType)importFileDialog.FilterIndex;

                    await ImportRegFileAsync(pRegistryPath, importFileDialog.FileName, importExportType);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }

        }
    }
}
