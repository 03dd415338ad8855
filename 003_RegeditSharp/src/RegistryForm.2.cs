/*
 * Runs the values pane of a registry editor. It builds list rows from registry values, deletes
 * them, and opens a kind-specific editor for each one. It also turns row check boxes into
 * favorites, owner-draws the data column with icons and extra info, fills the context menu with
 * GUID jumps and launch targets, and imports a branch from a file. The key path always comes from
 * `myVirtualTreeView1.SelectedNode`. Each row's `Tag` holds the raw value name, and its sub-items
 * follow a fixed order: name, kind, data, size.
 */
using System.Diagnostics;
using System.Media;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms.VisualStyles;
using Microsoft.Win32;
using RegeditSharp.Controls;
using RegeditSharp.EditForms;
using RegeditSharp.Models;
using RegeditSharp.Utils;

namespace RegeditSharp;

public partial class RegistryForm : UserControl
{
    /// <summary>
    /// Builds one row for value `Label` of `vReg`. A caller that has already enumerated the key can
    /// pass the kind and byte size, so the row is made without a second lookup. A size of 0 leaves
    /// the data null. A string-kind size of 0 to 2 bytes gives an empty string without reading the
    /// key. Any other size, or the default -1, reads the value, and the second argument says
    /// whether a size was supplied.
    /// </summary>
    private ListViewItem PrepareListViewItem(RegistryKeyEx vReg, string sFullPath, string Label,
        RegistryValueKindEx kindAlreadyKnown = RegistryValueKindEx.None, int sizeAlreadyKnown = -1)
    {
        object? Value = null;

        if (sizeAlreadyKnown is 0)
        {
            // Value stays null
        }
        else if (sizeAlreadyKnown is >= 0 and <= 2 && (kindAlreadyKnown is RegistryValueKindEx.String
                                                       or RegistryValueKindEx.ExpandString or RegistryValueKindEx.MultiString))
        {
            Value = string.Empty;
        }
        else
        {
            Value = vReg.GetValue(Label, sizeAlreadyKnown >= 0);
        }

        // An unnamed (default) value with no data counts as not set. When no kind was passed in,
        // its kind is taken as String instead of being asked of the key. That branch needs `Label`
        // to be exactly "", not null.
        bool emptyDefaultValue = string.IsNullOrEmpty(Label) && Value is null;
        RegistryValueKindEx valueKind = kindAlreadyKnown is not RegistryValueKindEx.None
            ? kindAlreadyKnown
            : Label == "" && emptyDefaultValue
                ? RegistryValueKindEx.String
                : vReg.GetValueKind(Label);

        bool isString = valueKind is RegistryValueKindEx.String or RegistryValueKindEx.MultiString
                            or RegistryValueKindEx.ExpandString;
        // Image index 1 marks the three string kinds and 0 marks every other kind. `Tag` keeps the
        // raw name, which is empty for the default value, while the visible text shows the
        // localized default-value label.
        ListViewItem newItem = new(string.IsNullOrWhiteSpace(Label) ? Resources.Strings.DefaultValue : Label,
            isString ? 1 : 0)
        {
            Tag = Label,
            Checked = IsFavorite(sFullPath = $"{sFullPath}\0{Label}")
        };

        // The state image follows the check state, so favorites show the checked glyph.
        newItem.StateImageIndex = newItem.Checked ? 1 : 0;
        // Sub-items are added in a fixed order: kind (1), data (2), size (3). `ShowEditForm` and
        // the delete handler write to those indexes directly.
        newItem.SubItems.Add(RegistryItemKey.GetRegKindString(valueKind));
        newItem.SubItems.Add(emptyDefaultValue ? Resources.Strings.IDS_VALUENOTSET :
            RegistryItemKey.GetRegValueForShow(valueKind, Value));
        // The size column comes from the kind and the data just read, not from `sizeAlreadyKnown`.
        newItem.SubItems.Add(RegistryItemKey.GetRegValueSize(valueKind, Value).ToString());

        return newItem;
    }

    public bool IsFavorite(string pFullPath)
    {
        // Favorites are stored by the parent window, and this form only asks it.
        return MdiParent.IsFavorite(pFullPath);
    }

    private void DeleteToolStripMenuItemValues_Click(object sender, EventArgs e)
    {
        // With nothing selected the whole handler does nothing, including the tree repaint.
        if (ctlListViewValues.SelectedItems.Count > 0)
        {
            // The confirmation text is the plural form when more than one row is selected.
            if (MessageBox.Show(ctlListViewValues.SelectedItems.Count > 1
                                    ? Resources.Strings.IDS_CONFIRMDELVALMULTITEXT
                                    : Resources.Strings.IDS_CONFIRMDELVALTEXT,
                    Resources.Strings.IDS_CONFIRMDELVALTITLE,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning
                ) == DialogResult.Yes)
            {
                // Opens the key with set and delete rights on top of query. If it can't be opened,
                // nothing is deleted and no error is shown.
                using (RegistryKeyEx? vReg = RegistryItemKey.GetRegistryKey(
                           myVirtualTreeView1.SelectedNode.GetFullPath(myVirtualTreeView1, true),
                           RegistryKeyPermissionCheck.ReadWriteSubTree,
                           RegistryRights.QueryValues | RegistryRights.SetValue | RegistryRights.Delete
                       ))
                {
                    if (vReg != null)
                    {
                        try
                        {
                            // Copies the selection into an array first, because rows are taken out
                            // of `Items` inside the loop, which also changes `SelectedItems`.
                            foreach (ListViewItem item in ctlListViewValues.SelectedItems.Cast<ListViewItem>()
                                         .ToArray())
                            {
                                if (item.Tag is string vValue)
                                {
                                    // An exception here ends the loop. Values deleted before the
                                    // failing one stay deleted, and the error is shown once.
                                    vReg.DeleteValue(vValue, true);
                                    // The default value's row is never removed. After its data is
                                    // deleted, the row is reset to a String row built from
                                    // whatever the key now returns for the empty name.
                                    if (string.IsNullOrEmpty(vValue))
                                    {
                                        string sLabel = Resources.Strings.DefaultValue;
                                        string name = "";
                                        object? vData = vReg.GetValue(name);
                                        RegistryValueKindEx kind = RegistryValueKindEx.String;
                                        bool isString = kind is RegistryValueKindEx.String or RegistryValueKindEx.MultiString
                                                            or RegistryValueKindEx.ExpandString;
                                        item.Text = string.IsNullOrWhiteSpace(name) ? sLabel : name;
                                        item.ImageIndex = isString ? 1 : 0;
                                        item.Tag = name;
                                        item.SubItems[1].Text = RegistryItemKey.GetRegKindString(kind);
                                        item.SubItems[2].Text = RegistryItemKey.GetRegValueForShow(kind, vData);
                                        item.SubItems[3].Text = RegistryItemKey.GetRegValueSize(kind, vData).ToString();
                                    }
                                    else
                                    {
                                        ctlListViewValues.Items.Remove(item);
                                    }
                                }
                            }
                        }
                        catch (Exception err)
                        {
                            MessageBox.Show(err.Message, Resources.Strings.Error, MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                        }
                    }
                }
            }

            // Repaints the tree after any answer to the prompt, even No.
            myVirtualTreeView1.Invalidate();
        }
    }

    private void NewKeyToolStripMenuItemValues_Click(object sender, EventArgs e)
    {
        CreateNewKey();
    }

    /// <summary>
    /// The handlers below map each "New" menu item to the value kind it creates. There are two
    /// sets, this one for the values context menu and a second one below with the same kinds.
    /// </summary>
    private void NewStringToolStripMenuItemValues_Click(object sender, EventArgs e)
    {
        CreateNewValue(RegistryValueKindEx.String);
    }

    private void NewBinaryToolStripMenuItemValues_Click(object sender, EventArgs e)
    {
        CreateNewValue(RegistryValueKindEx.Binary);
    }

    private void NewDWORDToolStripMenuItemValues_Click(object sender, EventArgs e)
    {
        CreateNewValue(RegistryValueKindEx.DWord);
    }

    private void NewQWORDToolStripMenuItemValues_Click(object sender, EventArgs e)
    {
        CreateNewValue(RegistryValueKindEx.QWord);
    }

    private void NewStringMultipleToolStripMenuItemValues_Click(object sender, EventArgs e)
    {
        CreateNewValue(RegistryValueKindEx.MultiString);
    }

    private void NewStringExpandableToolStripMenuItemValues_Click(object sender, EventArgs e)
    {
        CreateNewValue(RegistryValueKindEx.ExpandString);
    }

    /// <summary>
    /// Second set of "New" handlers, which create the same kinds as the first set.
    /// </summary>
    private void NewStringToolStripMenuItem_Click(object sender, EventArgs e)
    {
        CreateNewValue(RegistryValueKindEx.String);
    }

    private void NewBinaryToolStripMenuItem_Click(object sender, EventArgs e)
    {
        CreateNewValue(RegistryValueKindEx.Binary);
    }

    private void NewDWORDToolStripMenuItem_Click(object sender, EventArgs e)
    {
        CreateNewValue(RegistryValueKindEx.DWord);
    }

    private void NewQWORDToolStripMenuItem_Click(object sender, EventArgs e)
    {
        CreateNewValue(RegistryValueKindEx.QWord);
    }

    private void NewMultiStringToolStripMenuItem_Click(object sender, EventArgs e)
    {
        CreateNewValue(RegistryValueKindEx.MultiString);
    }

    private void NewStringExpandableStripMenuItem_Click(object sender, EventArgs e)
    {
        CreateNewValue(RegistryValueKindEx.ExpandString);
    }

    private void EditToolStripMenuItemValues_Click(object sender, EventArgs e)
    {
        // Editing needs exactly one selected row. Any other count plays the asterisk sound.
        if (ctlListViewValues.SelectedItems.Count == 1)
        {
            ShowEditForm(ctlListViewValues.SelectedItems[0]);
        }
        else
        {
            SystemSounds.Asterisk.Play();
        }
    }

    private void ctlListViewValues_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        // Double-click and Enter both edit the first selected row.
        EditSelectedValue();
    }

    /// <summary>
    /// Opens the dialog that fits the value's kind, then refreshes the row. The key is opened for
    /// query only. If `GetValueKind` throws, for example because the key is null or the value is
    /// gone, the kind stays String. A non-null `forcedValueKind` skips the lookup.
    /// </summary>
    public void ShowEditForm(ListViewItem lvi, RegistryValueKindEx? forcedValueKind = null)
    {
        string sFullPath = myVirtualTreeView1.SelectedNode.GetFullPath(myVirtualTreeView1, true);
        if (lvi.Tag is string sName)
        {
            using RegistryKeyEx? rKey = RegistryItemKey.GetRegistryKey(sFullPath, RegistryKeyPermissionCheck.ReadSubTree,
                RegistryRights.QueryValues);
            RegistryValueKindEx valueKind = RegistryValueKindEx.String;
            try
            {
                valueKind = forcedValueKind ?? rKey!.GetValueKind(sName);
            }
            catch (Exception) { }

            DialogResult dRes = default;
            switch (valueKind)
            {
                case RegistryValueKindEx.String:
                case RegistryValueKindEx.ExpandString:
                    dRes = new EditStringForm(sFullPath, rKey!, sName, lvi.Text).ShowDialog(this);
                    break;
                case RegistryValueKindEx.MultiString:
                    dRes = new EditStringMultiForm(sFullPath, rKey!, sName, lvi.Text).ShowDialog(this);
                    break;
                // A DWord or QWord whose data comes back as a byte array is opened in the binary
                // editor instead of the numeric one.
                case RegistryValueKindEx.DWord:
                    if (rKey?.GetValue(sName) is byte[])
                        dRes = new EditBinaryForm(sFullPath, rKey!, sName, lvi.Text).ShowDialog(this);
                    else dRes = new EditDWORDForm(sFullPath, rKey!, sName, lvi.Text).ShowDialog(this);
                    break;
                case RegistryValueKindEx.QWord:
                    if (rKey?.GetValue(sName) is byte[])
                        dRes = new EditBinaryForm(sFullPath, rKey!, sName, lvi.Text).ShowDialog(this);
                    else dRes = new EditQWORDForm(sFullPath, rKey!, sName, lvi.Text).ShowDialog(this);
                    break;
                // Binary, None and any other kind, as well as a forced Binary, go to the binary
                // editor.
                default:
                    dRes = new EditBinaryForm(sFullPath, rKey!, sName, lvi.Text).ShowDialog(this);
                    break;
            }

            // Only OK refreshes the row. It rebuilds a scratch item by reading the value again and
            // copies just the data and size columns, so the name, kind and check state stay as
            // they were.
            if (dRes == DialogResult.OK)
            {
                var v = PrepareListViewItem(rKey!, sFullPath, sName);
                lvi.SubItems[2].Text = v.SubItems[2].Text;
                lvi.SubItems[3].Text = v.SubItems[3].Text;
            }
            
            ctlListViewValues.Focus();
            myVirtualTreeView1.Invalidate();
        }
    }

    /// <summary>
    /// Shows the value read-only in a binary viewer and changes nothing in the list.
    /// </summary>
    public void ShowBinaryForm(ListViewItem lvi)
    {
        string sFullPath = myVirtualTreeView1.SelectedNode.GetFullPath(myVirtualTreeView1, true);
        if (lvi.Tag is string sName)
        {
            using RegistryKeyEx? rKey = RegistryItemKey.GetRegistryKey(sFullPath, RegistryKeyPermissionCheck.ReadSubTree,
                RegistryRights.QueryValues);
            new ViewBinaryForm(sFullPath, rKey!, sName, lvi.Text).ShowDialog(this);
            ctlListViewValues.Focus();
        }
    }

    private void EditBinaryToolStripMenuItemValues_Click(object sender, EventArgs e)
    {
        if (ctlListViewValues.SelectedItems.Count == 1)
        {
            // Forcing Binary sends any value, string or numeric, to `EditBinaryForm` through the
            // default branch of `ShowEditForm`.
            ShowEditForm(ctlListViewValues.SelectedItems[0], RegistryValueKindEx.Binary);
        }
        else
        {
            SystemSounds.Asterisk.Play();
        }
    }

    private void RegistryForm_Load(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Returns true only when the user confirms the dialog. The path is null when `node` is null,
    /// and `pValue` names the value being added.
    /// </summary>
    public bool AddSelectedNodeToFavorite(MyVirtualTreeNode? node, string? pValue = null)
    {
        return new AddFavoriteForm(node?.GetFullPath(myVirtualTreeView1, true), s_RegistrySeparator, pValue)
                   .ShowDialog(this) == DialogResult.OK;
    }

    /// <summary>
    /// Turns a check-box change into a favorite change. Checking opens the add-favorite dialog.
    /// Unchecking removes the matching favorites, and the parent's favorite list is reloaded only
    /// if something changed.
    /// </summary>
    private void ctlListViewValues_ItemCheck(object sender, ItemCheckEventArgs e)
    {
        bool updateFavIni = false;
        ListViewItem? item = ctlListViewValues.Items[e.Index];
        if (e.NewValue == CheckState.Checked)
        {
            if (AddSelectedNodeToFavorite(myVirtualTreeView1.SelectedNode, item.Tag as string))
            {
                updateFavIni = true;
            }
            else
            {
                // Setting `NewValue` back cancels the check, so the box stays clear when the
                // dialog is dismissed.
                e.NewValue = CheckState.Unchecked;
            }
        }
        else
        {
            string fullPath = myVirtualTreeView1.SelectedNode?.GetFullPath(myVirtualTreeView1, true);
            // Builds the same path-NUL-name key that `PrepareListViewItem` passes to `IsFavorite`.
            fullPath = $"{fullPath}\0{item.Tag?.ToString()}";
            foreach (var fav in RegistryItemKey.GetRegeditFavorites())
            {
                // The match ignores case, and every favorite that matches is removed, not just the
                // first one.
                if (string.Compare(fav.Value, fullPath, true) == 0)
                {
                    RegistryItemKey.RemoveFavorite(fav.Key);
                    updateFavIni = true;
                }
            }
        }

        ctlListViewValues.Focus();
        ctlListViewValues.Invalidate(true);

        if (updateFavIni)
        {
            MdiParent.LoadFavorites();
        }
    }

    private void ctlListViewValues_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
    {
    }

    /// <summary>
    /// Shows a hand cursor while the pointer is over a row's check-box glyph. The hot zone runs
    /// from the margin to the margin plus the state-image width, scaled to device units. At 150%
    /// scale with 16-pixel images, 6 ≤ x &lt; 30.
    /// </summary>
    private void ctlListViewValues_MouseMove(object sender, MouseEventArgs e)
    {
        Point clientPoint = ctlListViewValues.PointToClient(Cursor.Position);
        ListViewItem? item = ctlListViewValues.GetItemAt(clientPoint.X, clientPoint.Y);
        if (item is not null)
        {
            int iHorizontalMargin = 4;
            // Used when no state image list is set.
            int nStateImageWidth = 16;
            if (ctlListViewValues.StateImageList is not null)
            {
                nStateImageWidth = ctlListViewValues.StateImageList.ImageSize.Width;
            }

            if (clientPoint.X < LogicalToDeviceUnits(nStateImageWidth + iHorizontalMargin) &&
                clientPoint.X >= LogicalToDeviceUnits(iHorizontalMargin))
            {
                Cursor.Current = Cursors.Hand;
            }
            else
            {
                Cursor.Current = Cursors.Default;
            }
        }
    }

    private void EditSelectedValue()
    {
        if (ctlListViewValues.SelectedItems.Count > 0)
        {
            ShowEditForm(ctlListViewValues.SelectedItems[0]);
        }
    }

    private void ctlListViewValues_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Enter)
        {
            // Marking the key as handled stops the list view from also processing Enter by
            // default.
            e.Handled = true;
            EditSelectedValue();
        }
    }

    /// <summary>
    /// Owner-draws only the data column. It draws an optional icon, then the data text, then any
    /// extra info in gray. Every other column uses default drawing.
    /// </summary>
    private void ctlListViewValues_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
    {
        if (e.ColumnIndex == 2)
        {
            string result = e.SubItem.Text;
            e.DrawDefault = false;
            List<string> additionalText = new List<string>();
            // Looks up an icon and a tooltip for the data text itself.
            GetMoreInfo(EnhancementsRegistry, null, null, result, out var icon, out var tooltip);
            additionalText.Add(tooltip);
            Icon icoProgramPath = null;
            // Rows after the first also look up the value's name. Row 0 gets no name lookup.
            if (e.ItemIndex > 0)
            {
                string sProgramPath = e.Item.Text;
                GetMoreInfo(EnhancementsRegistry, null, null, sProgramPath, out icoProgramPath, out tooltip);
                additionalText.Add(tooltip);
            }

            Rectangle rectBounds = e.SubItem.Bounds;
            // The data's icon takes priority. The name's icon is drawn only when the data has
            // none. Either way the text is moved right by 16 + 4 logical units.
            if (icon is not null)
            {
                int nIconWidth = LogicalToDeviceUnits(16);
                int nIconHeight = LogicalToDeviceUnits(16);
                e.Graphics.DrawIcon(icon,
                    new Rectangle(rectBounds.X + LogicalToDeviceUnits(4), rectBounds.Y, nIconWidth, nIconHeight));
                rectBounds.X += nIconWidth + LogicalToDeviceUnits(4);
                rectBounds.Width -= nIconWidth + LogicalToDeviceUnits(4);
                // Both icons are disposed once drawing is done, including the name icon that
                // wasn't drawn.
                icon?.Dispose();
                icoProgramPath?.Dispose();
            }
            else if (icoProgramPath is not null)
            {
                int nIconWidth = LogicalToDeviceUnits(16);
                int nIconHeight = LogicalToDeviceUnits(16);
                e.Graphics.DrawIcon(icoProgramPath,
                    new Rectangle(rectBounds.X + LogicalToDeviceUnits(4), rectBounds.Y, nIconWidth, nIconHeight));
                rectBounds.X += nIconWidth + LogicalToDeviceUnits(4);
                rectBounds.Width -= nIconWidth + LogicalToDeviceUnits(4);
                icoProgramPath?.Dispose();
            }

            Font font = ctlListViewValues.Font;
            Size textSize = TextRenderer.MeasureText(result, font);
            TextRenderer.DrawText(e.Graphics, result, font, rectBounds, ctlListViewValues.ForeColor,
                TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            // The extra text starts right after the measured width of the data text. Non-blank
            // tooltips are joined with " - ", so "A" and "" give just "A".
            if (additionalText.Where(a => !string.IsNullOrEmpty(a)).Count() > 0)
            {
                string sAdditionalText = String.Join(" - ", additionalText.Where(a => !string.IsNullOrWhiteSpace(a)));
                rectBounds.X += textSize.Width;
                rectBounds.Width -= textSize.Width;
                TextRenderer.DrawText(e.Graphics, sAdditionalText, font, rectBounds, Color.Gray,
                    TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            }
        }
        else
        {
            e.DrawDefault = true;
        }
    }

    private void ctlListViewValues_DrawItem(object sender, DrawListViewItemEventArgs e)
    {
        // Whole-row drawing is turned off, which leaves the cells to the sub-item handler above.
        e.DrawDefault = false;
    }

    private void GoToGUIDRootToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // The clicked menu item's text is the GUID. Format "B" adds braces, so it can be looked up
        // under `HKEY_CLASSES_ROOT\CLSID`.
        if (sender is ToolStripMenuItem control)
        {
            if (Guid.TryParse(control.Text, out Guid guidResult))
            {
                string sSubKey = "CLSID\\" + guidResult.ToString("B");
                using (RegistryKey? rKey = Registry.ClassesRoot.OpenSubKey(sSubKey))
                {
                    if (rKey is not null)
                    {
                        // `rKey.Name` is the full key name, starting with `HKEY_CLASSES_ROOT`,
                        // which `SetRegistryPath` uses to move the tree. A CLSID that isn't
                        // registered plays the asterisk sound.
                        SetRegistryPath(rKey.Name);
                    }
                    else
                        SystemSounds.Asterisk.Play();
                }
            }
        }
    }

    private void OpenToolStripMenuItemValues_Click(object sender, EventArgs e)
    {
        if (sender is ToolStripMenuItem control)
        {
            // `Tag` holds the `ProcessStartInfo` built in `UpdateEditValuesMenu`.
            Process.Start(control.Tag as ProcessStartInfo);
        }
    }

    /// <summary>
    /// Sets the values context menu to match the selection count. With exactly one row selected, it
    /// also adds submenus built from that row's name (column 0) and data (column 2). For any other
    /// count both strings are null and every parse test fails.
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

        string? sValue = item?.SubItems[0]?.Text;
        string? sData = item?.SubItems[2]?.Text;
        bool bNameIsGuid = Guid.TryParse(sValue, out Guid guidName);
        bool bDataIsGuid = Guid.TryParse(sData, out Guid guidData);
        GoToGUIDRootToolStripMenuItem.Visible = bNameIsGuid | bDataIsGuid;

        // Absolute URIs count as openable links unless their scheme is "file". A local path such
        // as a drive path parses as a file URI, so it is left to the command-line test.
        bool bNameIsUri = Uri.TryCreate(sValue, UriKind.Absolute, out Uri? uriName) && (uriName.Scheme != "file");
        bool bDataIsUri = Uri.TryCreate(sData, UriKind.Absolute, out Uri? uriData) && (uriData.Scheme != "file");

        bool bNameIsCmd = ParseCommandLine(sValue, out string? sName, out string[]? parameters);
        bool bDataIsCmd = ParseCommandLine(sData, out string? sData2, out string[]? parameters2);
        OpenToolStripMenuItemValues.Visible = bNameIsUri | bDataIsUri | bNameIsCmd | bDataIsCmd;

        // A string that passes both the URI and the command-line test is added to `targets` twice.
        List<string> guids = new List<string>(2);
        List<string> targets = new List<string>(4);
        if (bNameIsGuid)
        {
            guids.Add(sValue);
        }

        if (bDataIsGuid)
        {
            guids.Add(sData);
        }

        if (bNameIsUri)
        {
            targets.Add(sValue);
        }

        if (bDataIsUri)
        {
            targets.Add(sData);
        }

        if (bNameIsCmd)
        {
            targets.Add(sValue);
        }

        if (bDataIsCmd)
        {
            targets.Add(sData);
        }

        // Both submenus are cleared before they are rebuilt, so entries don't pile up each time
        // the menu opens.
        GoToGUIDRootToolStripMenuItem.DropDownItems.Clear();
        OpenToolStripMenuItemValues.DropDownItems.Clear();
        foreach (string guid in guids)
        {
            GetMoreInfo(EnhancementsRegistry, null, null, guid, out var icon, out var tooltip);
            var b = new ToolStripMenuItem(guid);
            b.Image = icon?.ToBitmap();
            // Text colour is set from the current theme, black on the light theme and white
            // otherwise.
            b.ForeColor = ThemeUtils.CurrentTheme == ThemeUtils.Theme.Light ? Color.Black : Color.White;
            ToolStripMenuItem guidStripMenuItem = b;
            icon?.Dispose();
            guidStripMenuItem.Click += GoToGUIDRootToolStripMenuItem_Click;
            GoToGUIDRootToolStripMenuItem.DropDownItems.Add(guidStripMenuItem);
        }

        // Each target gives up to three entries. The first launches the parsed program with its
        // arguments through the shell. If there are arguments, the second launches the program
        // alone. If the program path is fully qualified and isn't a directory, the third opens its
        // folder. If parsing gives `C:\Tools\app.exe` with parameters `/s`, the entries run it
        // with "/s", run it bare, and open `C:\Tools`.
        foreach (string target in targets)
        {
            string innerTarget = target;
            bool hasParams = false;
            // When parsing fails, the whole target string is passed on unchanged.
            if (hasParams = ParseCommandLine(innerTarget, out string? actualTarget, out var @params))
            {
                innerTarget = actualTarget;
            }

            GetMoreInfo(EnhancementsRegistry, null, null, innerTarget, out var icon, out var programDescription);
            string args = @params is not null ? String.Join(" ", @params) : null;
            var b = new ToolStripMenuItem(target);
            b.Image = icon?.ToBitmap();
            b.ForeColor = ThemeUtils.CurrentTheme == ThemeUtils.Theme.Light ? Color.Black : Color.White;
            b.Tag = new ProcessStartInfo(innerTarget, args) { UseShellExecute = true };
            ToolStripMenuItem versionMenuItem = b;
            versionMenuItem.Click += OpenToolStripMenuItemValues_Click;
            OpenToolStripMenuItemValues.DropDownItems.Add(versionMenuItem);
            if (args?.Length > 0)
            {
                b = new ToolStripMenuItem(innerTarget);
                b.Image = icon?.ToBitmap();
                b.ForeColor = ThemeUtils.CurrentTheme == ThemeUtils.Theme.Light ? Color.Black : Color.White;
                b.Tag = new ProcessStartInfo(innerTarget, null) { UseShellExecute = true };
                versionMenuItem = b;
                versionMenuItem.Click += OpenToolStripMenuItemValues_Click;
                OpenToolStripMenuItemValues.DropDownItems.Add(versionMenuItem);
            }

            // The icon is disposed only after the bitmap copies for the menu items have been made.
            icon?.Dispose();
            if (hasParams)
            {
                bool isInnerTargetRooted = Path.IsPathFullyQualified(innerTarget);
                if (!Directory.Exists(innerTarget) && isInnerTargetRooted)
                {
                    // `Directory.FullName` is the folder holding the target, and the folder entry
                    // gets its own icon lookup.
                    string path = new FileInfo(innerTarget).Directory.FullName;
                    GetMoreInfo(EnhancementsRegistry, null, null, path, out icon, out programDescription);
                    versionMenuItem = new ToolStripMenuItem(path)
                    {
                        Image = icon?.ToBitmap(),
                        ForeColor = ThemeUtils.CurrentTheme == ThemeUtils.Theme.Light ? Color.Black : Color.White,
                        Tag = new ProcessStartInfo(path)
                        {
                            UseShellExecute = true
                        }
                    };
                    icon?.Dispose();
                    versionMenuItem.Click += OpenToolStripMenuItemValues_Click;
                    OpenToolStripMenuItemValues.DropDownItems.Add(versionMenuItem);
                }
            }
        }
    }

    /// <summary>
    /// Asks for a file and imports it under `pRegistryPath`. Any exception is shown in a message
    /// box, and the `finally` block always restores the cursor.
    /// </summary>
    public async Task ImportBranch(string pRegistryPath)
    {
        try
        {
            Cursor.Current = Cursors.WaitCursor;
            importFileDialog.Title = Resources.Strings.IDS_IMPORTREGFILETITLE;
            if (importFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                // `FilterIndex` starts at 1, so `ImportExportType` values must follow the order of
                // the dialog's filters starting from 1.
                ImportExportType type = (ImportExportType)importFileDialog.FilterIndex;
                await ImportRegFileAsync(pRegistryPath, importFileDialog.FileName, type);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, Resources.Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            Cursor.Current = Cursors.Default;
        }
    }
}
