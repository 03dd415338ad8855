/*
 * Keeps the registry editor form's tree, values list, tab header and breadcrumb in step with the
 * registry. Expanding a node lists its subkeys, or the root hives when the node has no opened key.
 * It compares them case-insensitively with the node's existing children, adds new names and
 * deletes the ones that are gone. Showing values queues requests while the background worker is
 * busy, cancels it, and reruns with the newest request once it is idle; the worker builds list
 * items in parallel, reports progress, and the completion handler adds them in one batch. The
 * breadcrumb turns a path into split buttons whose drop-downs list subkeys in a popup list.
 */
#region "Imports"

#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;
using RegeditSharp.Controls;
using RegeditSharp.Models;
using RegeditSharp.Services;
using RegeditSharp.Utils;
using static RegeditSharp.Controls.MyTabControl;
using static RegeditSharp.Controls.MyVirtualTreeView;
using Application = System.Windows.Forms.Application;
using Image = System.Drawing.Image;

#endregion

#endregion

namespace RegeditSharp;

/// <summary>
///     VirtualRegedit.
/// </summary>
public partial class RegistryEditorForm
{
    #region "Methods"
    public void UpdateTabControlDisplay(MyVirtualTreeView? tv = null, MyVirtualTreeNode? node = null)
    {
        // Both parameters default to the main tree and its current selection, so a call with no
        // arguments refreshes the tab for the selected node.
        tv = tv??myVirtualTreeView1;
        node = node??myVirtualTreeView1.SelectedNode;

            // Nothing happens unless the tab page is hosted in a MyTabControl, whose image list
            // holds the tab icons.
            if (TabPage.Parent is MyTabControl myTabControl)
            {
                var args = new MyVirtualTreeViewMoreTextArgs(node,
                    node.GetText(tv));
                GetMoreInfoOnNode(tv, args);
                // Indices up to the number of TVIMAGELIST names are treated as the tree's standard
                // images, and higher indices as icons this method appended earlier, which are
                // disposed before the tab gets a new one.
                var iImageOffset = Enum.GetNames<TVIMAGELIST>().Length;
                if (TabPage.ImageIndex > iImageOffset)
                {
                    myTabControl.ImageList.Images[TabPage.ImageIndex].Dispose();
                }

                if (args.Icon != null)
                {
                    // A custom icon from GetMoreInfoOnNode is appended, so its index is the last
                    // slot of the list.
                    myTabControl.ImageList.Images.Add(args.Icon);
                    TabPage.ImageIndex = myTabControl.ImageList.Images.Count - 1;
                }
                else
                    TabPage.ImageIndex = (int)node.GetImage(tv);

                TabPage.Text = node.GetText(tv);
                // This runs after Text is updated, so the control is handed the tab with the
                // node's current name.
                myTabControl.GenerateTextWithCloseButton(TabPage);
            }

    }
    /// <summary>
    ///     Handle event : virtual treeview will delete item.
    /// </summary>
    /// <param name="sender">parameter not use : always null</param>
    /// <param name="e">contain node selectionned to delete</param>
    private void MyVirtualTreeView1_OnDeletingItem(object sender, MyVirtualTreeViewEventArgs e)
    {
        // Only a node whose Tag holds a non-zero native key handle has anything to release.
        if (e.Node?.Tag != IntPtr.Zero)
        {
            e.Node?.GetFullPath(myVirtualTreeView1);
            try
            {
                // ownsHandle is true here, so disposing the wrapper at the end of the using closes
                // the key handle the node was holding; any failure is swallowed.
                using var test = new SafeRegistryHandle(e.Node.Tag, true);
            }
            catch (Exception)
            {
                // No need to show window error
            }
        }
    }

    /// <summary>
    ///     Handle event : virtual treeview expand item.
    /// </summary>
    /// <param name="sender">the virtual treeview to expand in</param>
    /// <param name="e">contain node selectionned to epxand</param>
    private void MyVirtualTreeView1_OnBeforeExpand(object sender, MyVirtualTreeViewCancelEventArgs e)
    {
        // Children are refreshed from the registry just before the node opens, so the expanded
        // view matches the current keys.
        ExpandAddNewAndRemoveOld(sender as MyVirtualTreeView, e.Node);
    }

    private bool IsCurrentNodeLocalComputer(MyVirtualTreeNode currentSelectedNode)
    {
        var nodeRoot = currentSelectedNode.GetRootNode(myVirtualTreeView1);
        // Roots are compared by their _hitem, so only nodes under the local computer root return
        // true; a node with no root returns false.
        return nodeRoot != null && nodeRoot._hitem == _RootNodeComputer._hitem;
    }
    /// <summary>
    ///     This function add new keys and remove old key / value to treeview
    /// </summary>
    /// <param name="tv"></param>
    /// <param name="node"></param>
    public void ExpandAddNewAndRemoveOld(MyVirtualTreeView tv, MyVirtualTreeNode node)
    {
        // Shows a wait cursor for the whole refresh; the finally restores it even on the early
        // IOException return.
        Cursor.Current = Cursors.WaitCursor;
        try
        {
            var vNodeRoot = node.GetRootNode(tv);
            var vTraceOperation = new List<string>();
            var stopwatch = Stopwatch.StartNew();

            // The computer name decides whose root hives are listed when the node has no key of
            // its own.
            var sComputerName = GetComputerName(node);

            // Starts true and is set false only when root hives are listed; it is passed as the
            // last argument of AddNodes.
            var bLocalComputerMode = true;
            if (node?.GetFullPath(tv) != null)
            {
                RegistryKeyEx? vReg = null;
                // A RegistryKeyEx is built only for a node with an opened key handle that is
                // neither the local computer root nor a network computer root.
                if (node?.Tag != IntPtr.Zero && node?.Tag != _RootNodeComputer.Tag && !_RootNetworkNodeComputers.Any(a => a.Value._hitem == node._hitem))
                {
                    // ownsHandle is false, so the handle stays with the node and is closed only
                    // when the node is deleted.
                    vReg = RegistryItemKey.FromHandle(new SafeRegistryHandle(node.Tag, false), GetComputerName(node));
                }

                string[] vKeys = null;

                // Computer roots and nodes without a handle get the list of root hives for
                // sComputerName instead of subkeys.
                if (vReg == null)
                {
                    //is it local computer
                    vKeys = RegistryItemKey.CST_ListRootRegistries(sComputerName);
                    bLocalComputerMode = false;
                }
                else
                {
                    try
                    {
                        // On IOException the subkeys cannot be listed, so the node's children are
                        // left as they are.
                        vKeys = vReg.GetSubKeyNames();
                    }
                    catch (IOException)
                    {
                        //Whatever! Happens too often
                        return;
                    }
                    catch (Exception)
                    {
                        // Any other failure is treated as a key with no subkeys, so every existing
                        // child ends up in the removal list.
                        vKeys = Array.Empty<string>();
                    }
                }

                // Each phase's elapsed milliseconds are recorded and the stopwatch restarted,
                // giving per-step timings.
                vTraceOperation.Add($"RegEnum : {stopwatch.ElapsedMilliseconds}");
                stopwatch.Restart();
                // compare old key with new
                var vOldNodes = node.GetNodes(tv).ToList();

                vTraceOperation.Add($"GetNodes : {stopwatch.ElapsedMilliseconds}");
                stopwatch.Restart();
                var vOldNodesString = vOldNodes.Select(a => a.GetText(tv)).ToList();
                vTraceOperation.Add($"GetTextNodes : {stopwatch.ElapsedMilliseconds}");
                stopwatch.Restart();
                IEnumerable<string> vNewNodes = null;
                if (vOldNodesString.Count == 0)
                {
                    // With no existing children every listed name is new, so no comparison is
                    // needed.
                    vNewNodes = vKeys;
                }
                else
                {
                    vNewNodes = new List<string>();
                    var vNewNodesList = (List<string>)vNewNodes;
                    foreach (var sKey in vKeys)
                    {
                        // Matching ignores case, and each match consumes one old name, so whatever
                        // is left over names removed keys. Example: old [Software, System] and
                        // keys [SOFTWARE, Setup] give new [Setup] and leftover [System].
                        int iOldIndex = vOldNodesString.FindIndex(a => string.Equals(a, sKey, StringComparison.OrdinalIgnoreCase));
                        if (iOldIndex < 0)
                        {
                            vNewNodesList.Add(sKey);
                        }
                        else
                        {
                            vOldNodesString.RemoveAt(iOldIndex);
                        }
                    }
                }

                vTraceOperation.Add($"Detect New / Old : {stopwatch.ElapsedMilliseconds}");
                stopwatch.Restart();
                // The leftover old names are exactly the children to delete.
                var vRemovedStrings = vOldNodesString;

                var cptString = 0;

                // Add name to treeview
                if (vNewNodes?.Count() > 0)
                {
                    // Only the names not already present become new nodes, so existing children
                    // and their expanded state are kept.
                    node.AddNodes(tv, vNewNodes.Select(sItem => new MyVirtualTreeNode(sItem)), a => a.GetText(tv), null,
                        bLocalComputerMode);
                }

                vTraceOperation.Add($"AddNodes : {stopwatch.ElapsedMilliseconds}");
                stopwatch.Restart();
                // Contains is case-sensitive, but the leftover strings are the old nodes' own
                // texts, so each one matches its node exactly.
                var vOldNodesRemove = vRemovedStrings.Count > 0
                    ? vOldNodes.Where(a => vRemovedStrings.Contains(a.GetText(tv))).ToList()
                    : null;
                vTraceOperation.Add($"Prepare Remove : {stopwatch.ElapsedMilliseconds}");
                stopwatch.Restart();
                if (vOldNodesRemove != null)
                {
                    foreach (var vOldNode in vOldNodesRemove)
                    {
                        // Deleting a node raises the deleting event, which closes the key handle
                        // it held.
                        vOldNode.Delete(tv);
                    }
                }

                vTraceOperation.Add($"Removed : {stopwatch.ElapsedMilliseconds}");
                stopwatch.Restart();
                // Repaints the form and its children so additions and removals show at once.
                Invalidate(true);
            }

            stopwatch.Stop();
            // Shows the timings as one line, for example "RegEnum : 3,GetNodes : 0,...".
            textBox1.Text = string.Join(",", vTraceOperation);
        }
        finally
        {
            Cursor.Current = Cursors.Default;
        }
    }

    /// <summary>
    ///     This event is trigger when backgroundworker finish to get values
    /// </summary>
    public event EventHandler OnShowValuesEnd;

    /// <summary>
    ///     Display all registry keys in RegistryTable.
    /// </summary>
    /// <param name="pNode">Node to show values.</param>
    private void ShowValues(MyVirtualTreeNode pNode)
    {
        // Only one load runs at a time. A call made while the worker is busy records the node,
        // asks the worker to cancel, and leaves the reload to one waiting task.
        if (backgroundWorkerValues.IsBusy)
        {
            lock (NodeListShowValues)
            {
                NodeListShowValues.Add(pNode);
            }
            backgroundWorkerValues.CancelAsync();
            // The flag keeps a single waiter task alive; later calls only add their node to the
            // list.
            if (!_bIsWaitingForAvailability)
            {
                _bIsWaitingForAvailability = true;
                Task.Run(() =>
                {
                    try
                    {
                        // Polls every 100 ms until the cancelled worker has really stopped.
                        while (backgroundWorkerValues.IsBusy)
                        {
                            Thread.Sleep(100);
                        }

                        MyVirtualTreeNode nodeToShow;
                        lock (NodeListShowValues)
                        {
                            // Only the most recent request is kept; earlier queued nodes are
                            // dropped, so rapid selection changes load just the last node.
                            nodeToShow = NodeListShowValues.LastOrDefault();
                            NodeListShowValues.Clear();
                        }

                        // Back on the UI thread, which owns the list and the worker; by now the
                        // worker is idle, so this reaches the normal loading path below.
                        BeginInvoke(new Action(() =>
                        {
                            _bIsWaitingForAvailability = false;
                            // Calling ShowValues again on the UI thread reaches the normal loading
                            // path, or queues again if another load has started meanwhile.
                            ShowValues(nodeToShow);
                        }));
                    }
                    catch (Exception)
                    {
                        // On failure the queue and flag are reset, so a later request can start a
                        // new waiter.
                        lock (NodeListShowValues)
                        {
                            NodeListShowValues.Clear();
                        }
                        _bIsWaitingForAvailability = false;
                    }
                });
            }

            return;
        }

        // Old values are cleared before the worker starts, so the list stays empty until the
        // completion handler adds the new items.
        ctlListViewValues.Items.Clear();

        // Read all key and value
        pNode.LoadItem(myVirtualTreeView1);
        // Uses the same handle rule as expanding. Computer roots and handleless nodes pass null,
        // and the worker then produces no items.
        var vReg = pNode.Tag != IntPtr.Zero && pNode.Tag != _RootNodeComputer.Tag && !_RootNetworkNodeComputers.Any(a => a.Value._hitem == pNode._hitem)
            ? RegistryItemKey.FromHandle(new SafeRegistryHandle(pNode.Tag, false), GetComputerName(pNode))
            : null;

        var fullpath = myVirtualTreeView1.SelectedNode?.GetFullPath(myVirtualTreeView1);
        // The key and path travel to the worker as one tuple, which DoWork unpacks.
        backgroundWorkerValues.RunWorkerAsync(Tuple.Create(vReg, fullpath));
    }

    /// <summary>
    ///     Worker thread to display REG_SZ, REG_DWORD, REG_BINARY in registry table
    /// </summary>
    /// <param name="sender">Use to get param.</param>
    /// <param name="e">Unused param.</param>
    private void backgroundWorkerValues_DoWork(object sender, DoWorkEventArgs e)
    {
        ListViewItem[] vListLVI = null;
        try
        {
            // With a null key nothing is set as Result, so the completion handler adds no items.
            var (reg, sFullPath) = (e.Argument as Tuple<RegistryKeyEx, string>)!;
            if (reg != null)
            {
                //Sort values prior to entry instantiation
                var vRegValues = reg.GetValueNamesKindLength().OrderBy(a => a.Name, _MyStringRegistryComparer).ToList();
                // If no unnamed default value is listed, an entry with empty name, kind 1 and
                // length -1 is put first so the default value row always shows.
                if (!vRegValues.Any(a => a.Name == string.Empty)) 
                    vRegValues.Insert(0, new RegistryKeyEx.ValueNameKindLength(string.Empty, 1, -1)); // FIX a bug in registry.GetValueNamesKindLength
                var sDefaultValue = Resources.Strings.DefaultValue;

                // Progress reports are throttled. A report is sent only when none is pending or
                // when Value equals Max, and ProgressChanged clears the pending flag. The percent
                // is Value*100/Max, so 150 of 600 gives 25; Max 0 sends nothing.
                var cbProgress = (SearchService.SearchProgression a) =>
                {
                    if (!_IsUpdatingReport || a.Max == a.Value)
                    {
                        _IsUpdatingReport = true;

                        if (a.Max > 0)
                            backgroundWorkerValues?.ReportProgress((int)((a.Value * 100) / a.Max), a);
                    }
                };

                int iMax = vRegValues.Count;
                int iCpt = 0;
                vListLVI = new ListViewItem[vRegValues.Count];
                // Task.Run with Wait keeps DoWork blocked until the parallel loop ends, so Result
                // is set only after every slot is filled or the loop stops.
                Task.Run(() =>
                    {
                        // An initial 1-of-2000 report makes the bar appear as barely started
                        // before any item is ready.
                        cbProgress(new SearchService.SearchProgression() { Value = 1, Max = 2000 });

                        Parallel.For(0, vRegValues.Count, (i, state) =>
                        {
                            if (backgroundWorkerValues.CancellationPending)
                            {
                                // Cancellation marks the result cancelled and stops new iterations
                                // from starting; the completion handler then discards the array.
                                e.Cancel = true;
                                state.Stop();
                            }

                            var lviResult = PrepareListViewItem(reg, sFullPath, vRegValues[i].Name, vRegValues[i].Kind, vRegValues[i].Length);

                            // Each iteration writes only its own slot, so the sorted order is kept
                            // despite parallel work, and the shared counter is raised with
                            // Interlocked.
                            vListLVI[i] = lviResult;
                            Interlocked.Increment(ref iCpt);
                            cbProgress(new SearchService.SearchProgression() { Value = iCpt, Max = iMax });
                    });
                }).Wait();

                // Value equals Max here, which forces a final report past the throttle.
                cbProgress(new SearchService.SearchProgression() { Value = 100, Max = 100 });
                e.Result = vListLVI;
            }
        }
        catch (Exception)
        {
            //We dont'care logging
        }
    }

    /// <summary>
    ///     Worker thread to manage progress bar id PrepareListViewItem
    /// </summary>
    /// <param name="sender">Use to get param.</param>
    /// <param name="e">Unused param.</param>
    private void backgroundWorkerValues_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        // UserState is the SearchProgression passed with the report; without it the bar is left as
        // it is.
        var cgp = (e.UserState as SearchService.SearchProgression)!;

        if (cgp != null)
        {
            progressBarLoading.Maximum = (int)cgp.Max;
            // Maximum is set before Value, and Value is capped at Max, keeping it in the bar's
            // range.
            progressBarLoading.Value = (int)Math.Min(cgp.Max, cgp.Value);
            progressBarLoading.Visible = true;
            // Clearing the flag lets the worker send its next throttled report.
            _IsUpdatingReport = false;
        }
    }

    /// <summary>
    ///     After finish to run the backgroundWorker to display data , sort list if there is.
    /// </summary>
    /// <param name="sender">Unused.</param>
    /// <param name="e">Used to get worker result to display data in ListView ctlListValues.</param>
    private void backgroundWorkerValues_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        progressBarLoading.Visible = false;
        // A cancelled or failed run yields no items, so the list stays empty.
        var vListLVI = e.Cancelled || e.Error != null ? null : e.Result as ListViewItem[];
        if (vListLVI != null && !e.Cancelled)
        {
            ctlListViewValues.BeginUpdate();
            // The ItemCheck handler is detached while items are added, so it does not run for rows
            // created here, then reattached.
            ctlListViewValues.ItemCheck -= ctlListViewValues_ItemCheck;
            ctlListViewValues.Items.AddRange(vListLVI);
            ctlListViewValues.ItemCheck += ctlListViewValues_ItemCheck;
            ctlListViewValues.EndUpdate();
        }
        // The event is raised on every completion, including cancelled and failed runs.
        OnShowValuesEnd?.Invoke(this, EventArgs.Empty);
    }

  
    /// <summary>
    ///     Get the path part (without the last item) from the ctlTextBoxPath
    /// </summary>
    /// <param name="pText">Text to extract the path.</param>
    /// <returns>String array to compare with item explore.</returns>
    private string[] GetRegPart(string pText)
    {
        // Drops the last segment. Example with a backslash separator:
        // "HKEY_LOCAL_MACHINE\SOFTWARE\Classes" gives ["HKEY_LOCAL_MACHINE", "SOFTWARE"]; text
        // with no separator gives one empty string.
        var lastSeparatorIndex = pText.LastIndexOf(s_RegistrySeparator);
        pText = lastSeparatorIndex >= 0 ? pText.Substring(0, lastSeparatorIndex) : string.Empty;

        var split = pText.Split('\\');
        return split;
    }

    /// <summary>
    ///     When the path is updated show autocomplete command.
    /// </summary>
    /// <param name="sender">Unused.</param>
    /// <param name="e">Unused.</param>
    private void ctlTextBoxPath_TextChanged(object sender, EventArgs e)
    {
        // Every edit of the path box refreshes the suggestions.
        UpdateAutoSuggest(ctlTextBoxPath.Text);
    }

    /// <summary>
    ///     Update breadcrumb with the tab path in the ctlBreadcrumb control
    /// </summary>
    /// <param name="pPath">Path to explode and display in breadcrumb</param>
    private void UpdateBreadCrumb(string pPath)
    {
        try
        {
            ctlBreadcrumb.DefaultDropDownDirection = ToolStripDropDownDirection.BelowRight;
            // The breadcrumb is rebuilt from scratch on each call, and the previous image list is
            // disposed before its replacement.
            ctlBreadcrumb.Items.Clear();

            ctlBreadcrumb.ImageList?.Dispose();
            ctlBreadcrumb.ImageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit };
            var bIsLightTheme = ThemeUtils.CurrentTheme == ThemeUtils.Theme.Light;
            // Index 0 holds the right chevron and index 1 the down chevron, chosen to match the
            // light or dark theme.
            ctlBreadcrumb.ImageList.Images.Add(bIsLightTheme
                ? Resources.ResourceIcons.chevronrightblack
                : Resources.ResourceIcons.chevronrightwhite);
            ctlBreadcrumb.ImageList.Images.Add(bIsLightTheme
                ? Resources.ResourceIcons.chevronbottomblack
                : Resources.ResourceIcons.chevronbottomwhite);

            // Every segment but the last becomes a split button with a subkey drop-down; the last
            // is a plain button. Example: "A\B\C" gives split A, split B, button C.
            var vSplit = pPath.Split(s_RegistrySeparator);
            for (var i = 0; i < vSplit.Length; i++)
            {
                //if not last then use TsSplitBtn
                if (i < vSplit.Length - 1)
                {
                    var b = new MyToolStripSplitButton { Text = vSplit[i], ImageIndex = 0 };
                    b.ImageTransparentColor = Color.Magenta;
                    b.TextImageRelation = TextImageRelation.TextBeforeImage;
                    b.DropDownOpening += VBreadCrumbButton_DropDownOpening;
                    b.DropDownClosed += VBreadCrumbButton_DropDownClosed;
                    b.ButtonClick += VBreadCrumbButton_ButtonClick;

                    ctlBreadcrumb.Items.Add(b);
                }
                else
                {
                    var stripBtn = new ToolStripButton { Text = vSplit[i] };
                    ctlBreadcrumb.Items.Add(stripBtn);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Closing the drop-down turns the chevron back to point right.
    /// </summary>
    private void VBreadCrumbButton_DropDownClosed(object sender, EventArgs e)
    {
        (sender as ToolStripMenuItem)!.ImageIndex = 0;
    }

    private void VBreadCrumbButton_DropDownOpening(object sender, EventArgs e)
    {
        try
        {
            if (sender is ToolStripMenuItem vBreadCrumbBtn)
            {
                //if there is sub level then add a image
                vBreadCrumbBtn.ImageIndex = 1;
                // The path runs through this button, so the drop-down lists that key's children.
                var regpath = GetPRegistryFullPathFromNavBarAddressButton(sender as ToolStripItem);
                if (!string.IsNullOrEmpty(regpath))
                {
                    // When the path does not open a key, the root hives of the selected node's
                    // computer are listed instead.
                    using var vRegKey = RegistryItemKey.GetRegistryKey(regpath);

                    var vListTemp = vRegKey != null
                        // Get registry subfolder in selected key
                        ? vRegKey.GetSubKeyNames()?.OrderBy(a => a, _MyStringRegistryComparer)
                        // if path is empty then get a root registry
                        : RegistryItemKey.CST_ListRootRegistries(GetComputerName(SelectedNode))?
                            .OrderBy(a => a, _MyStringRegistryComparer);

                    // Image index 1 is the open-folder icon, the second one added below.
                    var vListViewItems = vListTemp.Select(x => new ListViewItem(x, 1)).ToArray();

                    var lv = new MyListView();
                        
                        // Column width is 268 logical pixels minus the scrollbar width and 4,
                        // scaled for the current DPI.
                        lv.Columns.Add("", LogicalToDeviceUnits(268 -
                                                                (SystemInformation.VerticalScrollBarWidth + 4)));
                        lv.View = View.Details;
                        lv.HeaderStyle = ColumnHeaderStyle.None;
                        // Icon order matters: index 0 computer, 1 open folder, 2 stack, matching
                        // the item image indices.
                        var imgList = new ImageList { ColorDepth = ColorDepth.Depth32Bit, TransparentColor = Color.Transparent, ImageSize = new Size(16, 16) };
                        ConvertPixelsListImageToDPI(imgList);
                        imgList.Images.Add(ShellIcon.GetShellIcon(ShellIcon.SHSTOCKICONID.SIID_DESKTOPPC,
                            ShellIcon.SHGSI.SHGSI_ICON | ShellIcon.SHGSI.SHGSI_SMALLICON));
                        imgList.Images.Add(ShellIcon.GetShellIcon(ShellIcon.SHSTOCKICONID.SIID_FOLDEROPEN,
                            ShellIcon.SHGSI.SHGSI_ICON | ShellIcon.SHGSI.SHGSI_SMALLICON));
                        imgList.Images.Add(ShellIcon.GetShellIcon(ShellIcon.SHSTOCKICONID.SIID_STACK,
                            ShellIcon.SHGSI.SHGSI_ICON | ShellIcon.SHGSI.SHGSI_SMALLICON));

                        lv.SmallImageList = imgList;
                        lv.Items.AddRange(vListViewItems);
                        lv.MultiSelect = false;
                        lv.FullRowSelect = true;
                        lv.GridLines = false;
                        lv.IsWindowsTheme = true;
                        lv.IsShowFocusRectangle = false;
                        lv.MouseMove += ListView_MouseMove;
                        lv.MouseLeave += ListView_MouseLeave;
                        lv.MouseDown += ListView_MouseDown;
                        lv.MouseUp += ListView_MouseUp;

                        // The list keeps its breadcrumb button in Tag so MouseUp can rebuild the
                        // target path.
                        lv.Tag = vBreadCrumbBtn;

                        // Show Popup                        
                        var vPopup = new PopupBox(lv);
                        // A new popup is created on every opening, so the list always reflects the
                        // registry at that moment.
                        vBreadCrumbBtn.DropDown = vPopup;

                        // The height grows with the item count, by the height the list gives its
                        // rows in the drop-down's font, up to a 383-pixel cap. Example: 5 rows of
                        // 20 pixels give 5 * 20 + 4 = 104.
                        var vListHeight = vListViewItems.Length * lv.GetItemRect(0).Height + LogicalToDeviceUnits(4);
                        lv.Height = Math.Min(LogicalToDeviceUnits(383), vListHeight);
                        // The scrollbar width is added only when the full height exceeds the
                        // 383-pixel cap, which is when a scrollbar appears. With no subkeys,
                        // GetItemRect(0) throws and the catch skips sizing and focusing.
                        lv.Width = (int)lv.Columns[0].Width + LogicalToDeviceUnits(4) + (vListHeight > LogicalToDeviceUnits(383) ? SystemInformation.VerticalScrollBarWidth : 0);
                        
                        // Focus is asked for again once the window handle exists, since a control
                        // without a handle cannot take focus.
                        lv.HandleCreated += (sender1, e1) =>
                        {                            
                            lv.Focus();                            
                        };

                        lv.Focus();
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Handle mouse up
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ListView_MouseUp(object sender, MouseEventArgs e)
    {
        var myListView = (sender as System.Windows.Forms.ListView)!;
        var clickedItem = myListView.GetItemAt(e.X, e.Y);
        // Navigation happens only when the button is released on the same item it was pressed on,
        // so a press that is dragged off or onto another item, or made off the items, does nothing.
        if (clickedItem != null && _lastMenuClick == clickedItem)
        {
            // MouseMove selects the row under the pointer, so the first selected item is the one
            // clicked.
            var vClickedItem = myListView.SelectedItems[0].Text;
            var vClickedToolStripBtn = myListView.Parent as ToolStripDropDown;
            // The popup is closed before navigating.
            vClickedToolStripBtn.Close();

            //fetch  sender
            ToolStripMenuItem dropDownItem = myListView.Tag as ToolStripMenuItem;

            // The clicked subkey name is appended to the path of the button that owns the list.
            var vNewRegeditPath = GetPRegistryFullPathFromNavBarAddressButton(dropDownItem);
            if (!string.IsNullOrEmpty(vNewRegeditPath))
            {
                vNewRegeditPath = $"{vNewRegeditPath}{s_RegistrySeparator}{vClickedItem}";
                SetRegistryPath(vNewRegeditPath);
            }
        }

        // Cleared after every release, so each click needs its own press.
        _lastMenuClick = null;
    }

    /// <summary>
    /// Handle mouse down
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ListView_MouseDown(object sender, MouseEventArgs e)
    {
        var clickedItem = (sender as System.Windows.Forms.ListView)!.GetItemAt(e.X, e.Y);

        // Records the row under the press, or null off the rows, for MouseUp to compare.
        _lastMenuClick = clickedItem;
    }

    private void ListView_MouseLeave(object sender, EventArgs e)
    {
        var lv = (sender as System.Windows.Forms.ListView)!;
        if (lv.SelectedItems.Count > 0)
        {
            // Leaving the list removes the hover highlight.
            foreach (var item in lv.SelectedItems) (item as ListViewItem)!.Selected = false;
        }
    }

    private void ListView_MouseMove(object sender, MouseEventArgs e)
    {
        var image = (sender as System.Windows.Forms.ListView)!;
        var clickedItem = image.GetItemAt(e.X, e.Y);
        // Hover tracking. The list takes focus on each move, the row under the pointer is selected
        // and focused, and moving off the rows clears the selection.
        image.Focus();
        if (clickedItem != null)
        {
            clickedItem.Selected = clickedItem.Focused = true;
        }
        else if (image.SelectedItems.Count > 0)
        {
            foreach (var item in image.SelectedItems) (item as ListViewItem)!.Selected = false;
        }
    }

    /// <summary>
    /// Joins the texts of all breadcrumb items up to and including pButton. Example: items
    /// [HKEY_CURRENT_USER, Software, Classes] with Software give "HKEY_CURRENT_USER" + separator +
    /// "Software". A null button, a missing parent, or a button not in the list gives null.
    /// </summary>
    private string GetPRegistryFullPathFromNavBarAddressButton(ToolStripItem pButton)
    {
        string result = null;

        if (pButton != null)
        {
            var parent = pButton.GetCurrentParent();
            if (parent != null)
            {
                //Add one first because we want the item to be selected
                var index = parent.Items.IndexOf(pButton) + 1;
                // IndexOf returns -1 for a missing item, which becomes 0 and yields null.
                if (index > 0)
                {
                    result = string.Join(s_RegistrySeparator,
                        //we add a last item because the element we want to change registry to is part of the list
                        parent.Items.Cast<ToolStripItem>()
                            .Take(index)
                            .Select(a => a.Text));
                }
            }
        }

        return result;
    }

    /// <summary>
    ///     Handle the breadcrumb button (can only handle basic method)
    /// </summary>
    /// <param name="sender">ToolStripBtn</param>
    /// <param name="e">unused</param>
    private void VBreadCrumbButton_ButtonClick(object sender, EventArgs e)
    {
        var vNewRegeditPath = GetPRegistryFullPathFromNavBarAddressButton(sender as ToolStripItem);
        // Clicking the main part of a split button goes to that level; a null or empty path is
        // ignored.
        if (!string.IsNullOrEmpty(vNewRegeditPath)) SetRegistryPath(vNewRegeditPath);
    }

    #endregion
}
