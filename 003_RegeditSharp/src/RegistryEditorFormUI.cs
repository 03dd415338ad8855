/*
 * Links the path text box to the tree view. UpdateAutoSuggest fills the auto-complete list for the
 * text typed so far, and SelectPathAsNode, run on Enter, resolves that text into a tree node and
 * can then select a value in the list. ExpandTreeViewWithPath walks the tree one path segment at a
 * time and expands each level. Before the walk, it turns a bare GUID into a CLSID key path via
 * GetShortcutGUIDRegistry and adds the computer segment when it is absent. Path parts are split
 * and joined with s_RegistrySeparator, and the parts last used for suggestions are cached in
 * _LastCachePath.
 */
using RegeditSharp.Controls;
using RegeditSharp.Resources;
using RegeditSharp.Utils;
using RegeditSharp.Shared;
using RegeditSharp.Winapi;

namespace RegeditSharp;

public partial class RegistryEditorForm : UserControl
{
    private void UpdateAutoSuggest(string pSourceText)
    {
        try
        {
            string[] _arrPathsS = GetRegPart(pSourceText);
            Boolean iscomputer = false;
            // A path that starts with a hive name is treated as local by prefixing the computer
            // segment; iscomputer then keeps that prefix out of the suggestions, so they read like
            // what was typed.
            if (_arrPathsS != null && _arrPathsS.Length > 0 && RegeditSharp.Models.RegistryItemKey.CST_ListRootRegistries(null).Contains(_arrPathsS[0], StringComparer.OrdinalIgnoreCase))
            {
                String sttmp = $"{Constants.Computer}{s_RegistrySeparator}{pSourceText}";
                _arrPathsS = GetRegPart(sttmp);
                iscomputer = true;
            }

            // Text starting with a brace is taken as the start of a GUID.
            Boolean isguid = pSourceText?.StartsWith('{') ?? false;
            String spathfirst = String.Join(s_RegistrySeparator, _arrPathsS);
            // The suggestion list is rebuilt only when the joined parts change or nothing is
            // cached yet, so keystrokes that leave the parts unchanged reuse the current list.
            if (_LastCachePath != spathfirst || _LastCachePath == string.Empty)
            {
                _LastCachePath = spathfirst;
                String[] arrNeteworkpath = TreeView.RootNode.GetNodes(TreeView).Select(ff => ff.GetKeyName(TreeView)).ToArray();
                String[] result = null;
                String sComputerName = iscomputer ? String.Empty : _arrPathsS[0];
                if (_arrPathsS.Length == 1)
                {
                    // With a single empty part, a GUID start lists the subkey names of
                    // HKEY_CLASSES_ROOT\CLSID in order; anything else lists the computer nodes
                    // under the tree root followed by the root hive names.
                    if (_arrPathsS[0] == String.Empty)
                    {
                        if (isguid)
                        {
                            using (var key = RegeditSharp.Models.RegistryItemKey.GetRegistryKey("HKEY_CLASSES_ROOT\\CLSID"))
                            {
                                result = key.GetSubKeyNames().Order().ToArray();
                            }
                        }
                        else
                        {
                            List<string> lstAll = new List<string>();
                            lstAll.AddRange(arrNeteworkpath);
                            lstAll.AddRange(RegeditSharp.Models.RegistryItemKey.CST_ListRootRegistries(null));
                            result = lstAll.ToArray();
                        }
                    }
                    else if (_arrPathsS.Length <= 2 && arrNeteworkpath != null && arrNeteworkpath.Contains(_arrPathsS[0], StringComparer.OrdinalIgnoreCase))
                    {
                        string sComputerPrefix = string.IsNullOrEmpty(sComputerName) ? string.Empty : $"{sComputerName}{s_RegistrySeparator}";
                        result = RegeditSharp.Models.RegistryItemKey.CST_ListRootRegistries(_arrPathsS[0]).Select(ki => $"{sComputerPrefix}{ki}").Order().ToArray();
                    }
                }
                else if (arrNeteworkpath != null && arrNeteworkpath.Contains(_arrPathsS[0], StringComparer.OrdinalIgnoreCase))
                {
                    // For deeper paths, part 0 is the computer and part 1 is the hive; the hive is
                    // opened on that computer and the remaining parts are opened below it.
                    using (var key = RegeditSharp.Models.RegistryItemKey.GetRootRegistryKey(_arrPathsS[1], _arrPathsS[0]))
                    {
                        if (key != null)
                        {
                            // Joins parts 2 and beyond back into a relative path. For
                            // "Computer\HKEY_LOCAL_MACHINE\SOFTWARE\Mic" this is "SOFTWARE".
                            string sPath = string.Join($"{s_RegistrySeparator}", _arrPathsS.Skip(2).Take(_arrPathsS.Length - 2));
                            using (var osKey = key.OpenSubKey(sPath))
                            {
                                string sComputerPrefix = string.IsNullOrEmpty(sComputerName) ? string.Empty : $"{sComputerName}{s_RegistrySeparator}";
                                // Each suggestion is a full path: for
                                // "HKEY_LOCAL_MACHINE\SOFTWARE\Mic" the parts become Computer,
                                // HKEY_LOCAL_MACHINE and SOFTWARE, and each subkey of SOFTWARE
                                // yields "HKEY_LOCAL_MACHINE\SOFTWARE\<subkey>", sorted with the
                                // registry comparer.
                                if (osKey != null)
                                    result = osKey.GetSubKeyNames().Select(kh => $"{sComputerPrefix}{string.Join($"{s_RegistrySeparator}", _arrPathsS.Skip(1))}{s_RegistrySeparator}{kh}").Order(_MyStringRegistryComparer).ToArray();
                            }
                        }
                    }
                }

                // The list is cleared before filling, so a lookup with no result leaves no
                // suggestions.
                _AutoCompleteStringCollection.Clear();
                if (result != null && result != null && result.Length > 0)
                {
                    _AutoCompleteStringCollection.AddRange(result);
                }
            }
        }
        catch (Exception) { }
    }

    private void ctlTextBoxPath_PreviewKeyDown(object? sender, PreviewKeyDownEventArgs e)
    {
        switch (e.KeyCode)
        {
            case Keys.Enter:
                // Enter resolves the typed path; Escape hands focus back to the tree without
                // navigating.
                SelectPathAsNode();
                break;
            case Keys.Escape:
                myVirtualTreeView1.Focus();
                break;
        }
    }

    public Boolean SelectPathAsNode(string? pValue = null)
    {
        Boolean isOk = false;
        MyVirtualTreeNode? selectnode = myVirtualTreeView1.SelectedNode;
        // The new node is resolved before anything changes, so a failed lookup keeps the old
        // selection.
        MyVirtualTreeNode? selectednodenew = ExpandTreeViewWithPath(myVirtualTreeView1, ctlTextBoxPath.Text);
        if (selectednodenew == null)
        {
            // A non-blank path that cannot be resolved beeps and restores the previous node; a
            // blank path does nothing.
            if (!string.IsNullOrWhiteSpace(ctlTextBoxPath.Text))
            {
                System.Media.SystemSounds.Asterisk.Play();
                if (selectnode != null) //Recovery at animation
                {
                    myVirtualTreeView1.SelectedNode = null;
                    myVirtualTreeView1.SelectedNode = selectnode;
                    selectnode.EnsureVisible(myVirtualTreeView1);
                }
            }
        }

        else
        {
            myVirtualTreeView1.SelectedNode = null;
            myVirtualTreeView1.SelectedNode = selectednodenew;
            selectednodenew.EnsureVisible(myVirtualTreeView1);

            myVirtualTreeView1.Focus();
            // pValue names a value to pick after navigation; it is matched exactly against each
            // item's Tag, and every other item is deselected.
            if (pValue != null)
            {
                Action selectValue = () =>
                {
                    foreach (ListViewItem item in ctlListViewValues.Items)
                    {
                        if (item.Tag as string == pValue)
                        {
                            item.EnsureVisible();
                            ctlListViewValues.Focus();
                            item.Selected = item.Focused = true;
                        }
                        else
                            item.Selected = false;
                    }
                };
                // While the values are still loading, the value is selected once they are listed.
                if (backgroundWorkerValues.IsBusy)
                {
                    // The handler removes itself on its first call, so the value is selected only
                    // once even if loading runs again later.
                    EventHandler onShowValuesEnd = null;
                    onShowValuesEnd = (sender, e) =>
                    {
                        OnShowValuesEnd -= onShowValuesEnd;
                        selectValue();
                    };
                    OnShowValuesEnd += onShowValuesEnd;
                }
                else
                    selectValue();
            }
            // True only when the path resolved to a node, whether or not the value was found.
            isOk = true;
        }
        return isOk;
    }

    public Boolean SelectValue(string pValue)
    {
        Boolean isOk = false;
        var aa = ctlListViewValues.Items.Cast<ListViewItem>();
        ListViewItem? litem = null;
        // An empty name picks the first listed value; otherwise the match is on the item text
        // ignoring case, unlike SelectPathAsNode, which compares Tag exactly.
        if (String.IsNullOrEmpty(pValue))
            litem = aa.FirstOrDefault();
        else
            litem = ctlListViewValues.Items.Cast<ListViewItem>().FirstOrDefault(a => (String.Compare(a.Text, pValue, true) == 0));

        if (litem != null)
        {
            // The index counts items as they are enumerated so that EnsureVisible scrolls to the
            // chosen one; only that item stays selected and focused.
            Int32 iIndex = 0;
            foreach (ListViewItem aitm in aa)
            {
                aitm.Selected = aitm == litem;
                aitm.Focused = aitm.Selected;
                if (aitm.Selected)
                    ctlListViewValues.EnsureVisible(iIndex);
                iIndex++;
            }
            ctlListViewValues.Focus();
            isOk = true;
        }
        return isOk;
    }

    private String GetShortcutGUIDRegistry(Guid guid)
    {
        string? sNewPath = null;
        // The machine-wide class registration is tried first, then the per-user one under
        // HKEY_CURRENT_USER\SOFTWARE\Classes; null means neither key could be opened.
        sNewPath = $"HKEY_CLASSES_ROOT{s_RegistrySeparator}CLSID{s_RegistrySeparator}{guid.ToString("B")}";
        using (var str = RegeditSharp.Models.RegistryItemKey.GetRegistryKey(sNewPath))
        {
            if (str != null)
                return sNewPath;
            else
            {
                sNewPath = $"HKEY_CURRENT_USER{s_RegistrySeparator}SOFTWARE{s_RegistrySeparator}Classes{s_RegistrySeparator}CLSID{s_RegistrySeparator}{guid.ToString("B")}";
                using (var str2 = RegeditSharp.Models.RegistryItemKey.GetRegistryKey(sNewPath))
                {
                    if (str2 != null)
                        return sNewPath;
                    else
                        return null;
                }
            }
        }
    }

    private MyVirtualTreeNode? ExpandTreeViewWithPath(MyVirtualTreeView tv, string pPath)
    {
        MyVirtualTreeNode? nodeResult = null;
        MyVirtualTreeNode? findNode = tv.RootNode;
        Guid guidresult;
        // A GUID in any format that Guid.TryParse accepts becomes the path of its CLSID key; if no
        // such key opens, the GUID text is walked as a plain path.
        if (Guid.TryParse(pPath, out guidresult)) //Shortcut for guid key
        {
            string? sKeyguid = GetShortcutGUIDRegistry(guidresult);
            if (sKeyguid != null)
                pPath = sKeyguid;
        }
        // Empty entries are dropped, so doubled or trailing separators do not matter; an empty
        // path gives no parts, the loop does not run and null is returned.
        var arrPaths = pPath.Split(s_RegistrySeparator, StringSplitOptions.RemoveEmptyEntries).ToList();
        var arrNeteworkpath = _RootNetworkNodeComputers.Keys.ToList();
        // A path that does not start with a computer gets the local computer segment, so
        // "HKEY_CURRENT_USER\Software" becomes Computer, HKEY_CURRENT_USER, Software.
        if (arrPaths.Count > 0 && !RegeditSharp.Models.RegistryItemKey.IsComputerName(arrPaths[0]) && !arrNeteworkpath.Contains(arrPaths[0], StringComparer.OrdinalIgnoreCase))
            arrPaths.Insert(0, Constants.Computer);

        for (int i = 0; i < arrPaths.Count; i++)
        {
            // Each level is expanded before its children are listed and matched.
            findNode.Expand(tv);
            var schildren = findNode.GetNodes(tv).ToList();
            var arrnames = schildren.Select(a => a.GetText(tv)).ToList();

            string sPart = arrPaths[i];
            if (i == 1) // if is root register replace with the full path name
                sPart = RegeditSharp.Models.RegistryItemKey.ConvertRootShortcutToFullKey(sPart);

            nint localmachine = _RootNodeComputer._hitem;
            // When the first child at this level is the local computer node, index 0 is taken
            // without comparing names, unless the segment names a network computer. This is what
            // lets the inserted computer segment match.
            Int32 iResult = localmachine == schildren?.FirstOrDefault()?._hitem && !arrNeteworkpath.Contains(sPart, StringComparer.OrdinalIgnoreCase) ? 0 : arrnames.IndexOf(a => string.Equals(a, sPart, StringComparison.OrdinalIgnoreCase));

            // The walk stops at the first segment with no matching child and returns null;
            // otherwise the last matched node is returned.
            if (iResult >= 0)
            {
                findNode = schildren[iResult];
                nodeResult = findNode;
            }
            else
            {
                nodeResult = null;
                break;
            }
        }

        return nodeResult;
    }

    private void ctlTreeViewRegistry_WMPaint(object? sender, PaintEventArgs e) { }

    private void myVirtualTreeView1_OnContextMenuOpening(object? sender, MyVirtualTreeView.MyVirtualTreeViewCancelEventArgs e)
    {
    }

}
