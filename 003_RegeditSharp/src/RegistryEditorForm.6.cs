using System;
using System.Windows.Forms;

namespace RegeditSharp;

public partial class RegistryEditorForm : UserControl
{
    /// <summary>
    /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
    /// le contenu de cette méthode dans l'éditeur de code.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RegistryEditorForm));
        this.imageListTreeView = new System.Windows.Forms.ImageList(this.components);
        this.splitContainer1 = new System.Windows.Forms.SplitContainer();
        this.panelTreeViewHost = new System.Windows.Forms.Panel();
        this.myVirtualTreeView1 = new RegeditSharp.Controls.MyVirtualTreeView(this.components);
        this.ContextMenuTreeView = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.CollapseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.ExpandToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.NewToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
        this.NewKeyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
        this.NewStringToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.NewBinaryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.NewDWORDToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.NewQWORDToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.NewMultiStringToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.NewStringExpandableStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
        this.CutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.CopyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.PasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
        this.JumpToGuidRootToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.DeleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.RenameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
        this.ExportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.ExportAllStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.PermissionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
        this.CopyKeyNameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.OpenNewTabToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
        this.textBox1 = new System.Windows.Forms.TextBox();
        this.panelListViewHost = new System.Windows.Forms.Panel();
        this.ctlListViewValues = new RegeditSharp.Controls.MyListView(this.components);
        this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
        this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
        this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
        this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
        this.ContextMenuValues = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.NewToolStripMenuItemValues = new System.Windows.Forms.ToolStripMenuItem();
        this.NewKeyToolStripMenuItemValues = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
        this.NewStringToolStripMenuItemValues = new System.Windows.Forms.ToolStripMenuItem();
        this.NewBinaryToolStripMenuItemValues = new System.Windows.Forms.ToolStripMenuItem();
        this.NewDWORDToolStripMenuItemValues = new System.Windows.Forms.ToolStripMenuItem();
        this.NewQWORDToolStripMenuItemValues = new System.Windows.Forms.ToolStripMenuItem();
        this.NewStringMultipleToolStripMenuItemValues = new System.Windows.Forms.ToolStripMenuItem();
        this.NewStringExpandableToolStripMenuItemValues = new System.Windows.Forms.ToolStripMenuItem();
        this.EditToolStripMenuItemValues = new System.Windows.Forms.ToolStripMenuItem();
        this.EditBinaryToolStripMenuItemValues = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
        this.CutValueToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.CopyValueToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.PasteValueToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.SelectAllValueToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
        this.OpenToolStripMenuItemValues = new System.Windows.Forms.ToolStripMenuItem();
        this.GoToGUIDRootToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.DeleteToolStripMenuItemValues = new System.Windows.Forms.ToolStripMenuItem();
        this.RenameToolStripMenuItemValues = new System.Windows.Forms.ToolStripMenuItem();
        this.imageListListView = new System.Windows.Forms.ImageList(this.components);
        this.imageListStateListView = new System.Windows.Forms.ImageList(this.components);
        this.ctlBreadcrumb = new System.Windows.Forms.MenuStrip();
        this.ctlTextBoxPath = new RegeditSharp.Controls.MyTextBox(this.components);
        this.RESOURCE_STRINGS = new RegeditSharp.Controls.ComponentTextExtender();
        this.panel1 = new System.Windows.Forms.Panel();
        this.panel5 = new System.Windows.Forms.Panel();
        this.panel2 = new System.Windows.Forms.Panel();
        this.panel3 = new System.Windows.Forms.Panel();
        this.progressBarLoading = new System.Windows.Forms.ProgressBar();
        this.panel4 = new System.Windows.Forms.Panel();
        this.toolStrip1 = new System.Windows.Forms.ToolStrip();
        this.PreviousToolStripButton = new System.Windows.Forms.ToolStripButton();
        this.NextToolStripButton = new System.Windows.Forms.ToolStripButton();
        this.TopToolStripButton = new System.Windows.Forms.ToolStripButton();
        this.HistoryToolStripButton = new System.Windows.Forms.ToolStripButton();
        this.imageListNav = new System.Windows.Forms.ImageList(this.components);
        this.exportFileDialog = new System.Windows.Forms.SaveFileDialog();
        this.importFileDialog = new System.Windows.Forms.OpenFileDialog();
        this.imageListNavDark = new System.Windows.Forms.ImageList(this.components);
        this.backgroundWorkerValues = new System.ComponentModel.BackgroundWorker();
        ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
        this.splitContainer1.Panel1.SuspendLayout();
        this.splitContainer1.Panel2.SuspendLayout();
        this.splitContainer1.SuspendLayout();
        this.panelTreeViewHost.SuspendLayout();
        this.ContextMenuTreeView.SuspendLayout();
        this.panelListViewHost.SuspendLayout();
        this.ContextMenuValues.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.RESOURCE_STRINGS)).BeginInit();
        this.panel1.SuspendLayout();
        this.panel5.SuspendLayout();
        this.panel2.SuspendLayout();
        this.panel3.SuspendLayout();
        this.panel4.SuspendLayout();
        this.toolStrip1.SuspendLayout();
        this.SuspendLayout();
        // 
        // imageListTreeView
        // 
        this.imageListTreeView.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
        this.imageListTreeView.ImageSize = new System.Drawing.Size(16, 16);
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.imageListTreeView, null);
        this.imageListTreeView.TransparentColor = System.Drawing.Color.Transparent;
        // 
        // splitContainer1
        // 
        this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.splitContainer1.Location = new System.Drawing.Point(0, 34);
        this.splitContainer1.Name = "splitContainer1";
        // 
        // splitContainer1.Panel1
        // 
        this.splitContainer1.Panel1.Controls.Add(this.panelTreeViewHost);
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.splitContainer1.Panel1, null);
        // 
        // splitContainer1.Panel2
        // 
        this.splitContainer1.Panel2.Controls.Add(this.textBox1);
        this.splitContainer1.Panel2.Controls.Add(this.panelListViewHost);
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.splitContainer1.Panel2, null);
        this.splitContainer1.Size = new System.Drawing.Size(800, 416);
        this.splitContainer1.SplitterDistance = 261;
        this.splitContainer1.SplitterWidth = 2;
        this.splitContainer1.TabIndex = 1;
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.splitContainer1, null);
        // 
        // panelTreeViewHost
        // 
        this.panelTreeViewHost.BackColor = System.Drawing.SystemColors.HotTrack;
        this.panelTreeViewHost.Controls.Add(this.myVirtualTreeView1);
        this.panelTreeViewHost.Dock = System.Windows.Forms.DockStyle.Fill;
        this.panelTreeViewHost.Location = new System.Drawing.Point(0, 0);
        this.panelTreeViewHost.Name = "panelTreeViewHost";
        this.panelTreeViewHost.Padding = new System.Windows.Forms.Padding(1, 1, 1, 0);
        this.panelTreeViewHost.Size = new System.Drawing.Size(261, 416);
        this.panelTreeViewHost.TabIndex = 5;
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.panelTreeViewHost, null);
        // 
        // myVirtualTreeView1
        // 
        this.myVirtualTreeView1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(25)))), ((int)(((byte)(25)))));
        this.myVirtualTreeView1.CallbackGetHasChildren = null;
        this.myVirtualTreeView1.CallbackGetImage = null;
        this.myVirtualTreeView1.CallbackGetSelectedImage = null;
        this.myVirtualTreeView1.CallbackGetState = null;
        this.myVirtualTreeView1.CallbackGetString = null;
        this.myVirtualTreeView1.CallbackSetHasChildren = null;
        this.myVirtualTreeView1.CallbackSetImage = null;
        this.myVirtualTreeView1.CallbackSetSelectedImage = null;
        this.myVirtualTreeView1.CallbackSetState = null;
        this.myVirtualTreeView1.CallbackSetString = null;
        this.myVirtualTreeView1.CheckBoxes = true;
        this.myVirtualTreeView1.ContextMenuStrip = this.ContextMenuTreeView;
        this.myVirtualTreeView1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.myVirtualTreeView1.DrawMode = System.Windows.Forms.TreeViewDrawMode.Normal;
        this.myVirtualTreeView1.ForeColor = System.Drawing.Color.White;
        this.myVirtualTreeView1.FullRowSelect = false;
        this.myVirtualTreeView1.HideSelection = false;
        this.myVirtualTreeView1.HotTracking = false;
        this.myVirtualTreeView1.ImageList = this.imageListTreeView;
        this.myVirtualTreeView1.Indent = 19;
        this.myVirtualTreeView1.IsChildrenUseCallback = false;
        this.myVirtualTreeView1.IsImageUseCallback = false;
        this.myVirtualTreeView1.IsSelectedImageUseCallback = false;
        this.myVirtualTreeView1.IsStateUseCallback = false;
        this.myVirtualTreeView1.IsTextUseCallback = false;
        this.myVirtualTreeView1.LabelEdit = true;
        this.myVirtualTreeView1.Location = new System.Drawing.Point(1, 1);
        this.myVirtualTreeView1.Name = "myVirtualTreeView1";
        this.myVirtualTreeView1.OddHeight = false;
        this.myVirtualTreeView1.RightToLeftLayout = false;
        this.myVirtualTreeView1.Separator = "\\";
        this.myVirtualTreeView1.ShowLines = true;
        this.myVirtualTreeView1.ShowNodeToolTips = false;
        this.myVirtualTreeView1.ShowPlusMinus = true;
        this.myVirtualTreeView1.ShowRootLines = true;
        this.myVirtualTreeView1.Size = new System.Drawing.Size(259, 415);
        this.myVirtualTreeView1.TabIndex = 4;
        this.myVirtualTreeView1.Text = "?-NotFound?";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.myVirtualTreeView1, null);
        this.myVirtualTreeView1.AfterApplyTheme += new System.EventHandler<EventArgs>(this.myVirtualTreeView1_AfterApplyTheme);
        this.myVirtualTreeView1.OnBeforeLabelEdit += new RegeditSharp.Controls.MyVirtualTreeView.MyNodeLabelEditEventHandler(this.myVirtualTreeView1_OnBeforeLabelEdit);
        this.myVirtualTreeView1.OnAfterLabelEdit += new RegeditSharp.Controls.MyVirtualTreeView.MyNodeLabelEditEventHandler(this.myVirtualTreeView1_OnAfterLabelEdit);
        this.myVirtualTreeView1.OnAfterSelect += new RegeditSharp.Controls.MyVirtualTreeView.MyTreeViewEventHandler(this.MyVirtualTreeView1_OnAfterSelect);
        this.myVirtualTreeView1.OnBeforeSelect += new RegeditSharp.Controls.MyVirtualTreeView.MyTreeViewCancelEventHandler(this.myVirtualTreeView1_OnBeforeSelect);
        this.myVirtualTreeView1.OnBeforeExpand += new RegeditSharp.Controls.MyVirtualTreeView.MyTreeViewCancelEventHandler(this.MyVirtualTreeView1_OnBeforeExpand);
        this.myVirtualTreeView1.OnDeletingItem += new RegeditSharp.Controls.MyVirtualTreeView.MyTreeViewEventHandler(this.MyVirtualTreeView1_OnDeletingItem);
        this.myVirtualTreeView1.OnDrawNode += new RegeditSharp.Controls.MyVirtualTreeView.MyDrawTreeNodeEventHandler(this.MyVirtualTreeView1_OnDrawNode);
        this.myVirtualTreeView1.OnGetMoreText += new RegeditSharp.Controls.MyVirtualTreeView.MyTreeViewMoreTextEventHandler(this.MyVirtualTreeView1_OnGetMoreText);
        this.myVirtualTreeView1.OnContextMenuOpening += new RegeditSharp.Controls.MyVirtualTreeView.MyTreeViewCancelEventHandler(this.myVirtualTreeView1_OnContextMenuOpening);
        this.myVirtualTreeView1.BeforeCheck += new RegeditSharp.Controls.MyVirtualTreeView.MyTreeViewCancelEventHandler(this.myVirtualTreeView1_BeforeCheck);
        this.myVirtualTreeView1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.myVirtualTreeView1_MouseMove);
        this.myVirtualTreeView1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.myVirtualTreeView1_MouseUp);
        // 
        // ContextMenuTreeView
        // 
        this.ContextMenuTreeView.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.CollapseToolStripMenuItem,
            this.ExpandToolStripMenuItem,
            this.NewToolStripMenuItem1,
            this.toolStripSeparator7,
            this.CutToolStripMenuItem,
            this.CopyToolStripMenuItem,
            this.PasteToolStripMenuItem,
            this.toolStripSeparator1,
            this.JumpToGuidRootToolStripMenuItem,
            this.DeleteToolStripMenuItem,
            this.RenameToolStripMenuItem,
            this.toolStripSeparator4,
            this.ExportToolStripMenuItem,
            this.PermissionsToolStripMenuItem,
            this.toolStripSeparator3,
            this.CopyKeyNameToolStripMenuItem,
            this.OpenNewTabToolStripMenuItem1});
        this.ContextMenuTreeView.Name = "contextMenuStrip1";
        this.ContextMenuTreeView.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
        this.ContextMenuTreeView.Size = new System.Drawing.Size(209, 314);
        this.ContextMenuTreeView.Text = "?Expand-NotFound?";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.ContextMenuTreeView, "Expand");
        // 
        // CollapseToolStripMenuItem
        // 
        this.CollapseToolStripMenuItem.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
        this.CollapseToolStripMenuItem.Name = "CollapseToolStripMenuItem";
        this.CollapseToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
        this.CollapseToolStripMenuItem.Text = "#Collapse";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.CollapseToolStripMenuItem, "Collapse");
        this.CollapseToolStripMenuItem.Click += new System.EventHandler(this.CollapseToolStripMenuItem_Click);
        // 
        // ExpandToolStripMenuItem
        // 
        this.ExpandToolStripMenuItem.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
        this.ExpandToolStripMenuItem.Name = "ExpandToolStripMenuItem";
        this.ExpandToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
        this.ExpandToolStripMenuItem.Text = "#Expand";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.ExpandToolStripMenuItem, "Expand");
        this.ExpandToolStripMenuItem.Click += new System.EventHandler(this.ExpandToolStripMenuItem_Click);
        // 
        // NewToolStripMenuItem1
        // 
        this.NewToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.NewKeyToolStripMenuItem,
            this.toolStripSeparator2,
            this.NewStringToolStripMenuItem,
            this.NewBinaryToolStripMenuItem,
            this.NewDWORDToolStripMenuItem,
            this.NewQWORDToolStripMenuItem,
            this.NewMultiStringToolStripMenuItem,
            this.NewStringExpandableStripMenuItem});
        this.NewToolStripMenuItem1.Name = "NewToolStripMenuItem1";
        this.NewToolStripMenuItem1.Size = new System.Drawing.Size(208, 22);
        this.NewToolStripMenuItem1.Text = "#New";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.NewToolStripMenuItem1, "New");
        // 
        // NewKeyToolStripMenuItem
        // 
        this.NewKeyToolStripMenuItem.Name = "NewKeyToolStripMenuItem";
        this.NewKeyToolStripMenuItem.Size = new System.Drawing.Size(207, 22);
        this.NewKeyToolStripMenuItem.Text = "#Key";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.NewKeyToolStripMenuItem, "Key");
        this.NewKeyToolStripMenuItem.Click += new System.EventHandler(this.NewKeyToolStripMenuItem1_Click);
        // 
        // toolStripSeparator2
        // 
        this.toolStripSeparator2.Name = "toolStripSeparator2";
        this.toolStripSeparator2.Size = new System.Drawing.Size(204, 6);
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.toolStripSeparator2, null);
        // 
        // NewStringToolStripMenuItem
        // 
        this.NewStringToolStripMenuItem.Name = "NewStringToolStripMenuItem";
        this.NewStringToolStripMenuItem.Size = new System.Drawing.Size(207, 22);
        this.NewStringToolStripMenuItem.Text = "#String Value";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.NewStringToolStripMenuItem, "StringValue");
        this.NewStringToolStripMenuItem.Click += new System.EventHandler(this.NewStringToolStripMenuItem_Click);
        // 
        // NewBinaryToolStripMenuItem
        // 
        this.NewBinaryToolStripMenuItem.Name = "NewBinaryToolStripMenuItem";
        this.NewBinaryToolStripMenuItem.Size = new System.Drawing.Size(207, 22);
        this.NewBinaryToolStripMenuItem.Text = "#Binary Value";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.NewBinaryToolStripMenuItem, "BinaryValue");
        this.NewBinaryToolStripMenuItem.Click += new System.EventHandler(this.NewBinaryToolStripMenuItem_Click);
        // 
        // NewDWORDToolStripMenuItem
        // 
        this.NewDWORDToolStripMenuItem.Name = "NewDWORDToolStripMenuItem";
        this.NewDWORDToolStripMenuItem.Size = new System.Drawing.Size(207, 22);
        this.NewDWORDToolStripMenuItem.Text = "#DWORD (32-bit) Value";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.NewDWORDToolStripMenuItem, "DWORDValue");
        this.NewDWORDToolStripMenuItem.Click += new System.EventHandler(this.NewDWORDToolStripMenuItem_Click);
        // 
        // NewQWORDToolStripMenuItem
        // 
        this.NewQWORDToolStripMenuItem.Name = "NewQWORDToolStripMenuItem";
        this.NewQWORDToolStripMenuItem.Size = new System.Drawing.Size(207, 22);
        this.NewQWORDToolStripMenuItem.Text = "#QWORD (64-bit) Value";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.NewQWORDToolStripMenuItem, "QWORDValue");
        this.NewQWORDToolStripMenuItem.Click += new System.EventHandler(this.NewQWORDToolStripMenuItem_Click);
        // 
        // NewMultiStringToolStripMenuItem
        // 
        this.NewMultiStringToolStripMenuItem.Name = "NewMultiStringToolStripMenuItem";
        this.NewMultiStringToolStripMenuItem.Size = new System.Drawing.Size(207, 22);
        this.NewMultiStringToolStripMenuItem.Text = "#Multi-String Value";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.NewMultiStringToolStripMenuItem, "MultiStringValue");
        this.NewMultiStringToolStripMenuItem.Click += new System.EventHandler(this.NewMultiStringToolStripMenuItem_Click);
        // 
        // NewStringExpandableStripMenuItem
        // 
        this.NewStringExpandableStripMenuItem.Name = "NewStringExpandableStripMenuItem";
        this.NewStringExpandableStripMenuItem.Size = new System.Drawing.Size(207, 22);
        this.NewStringExpandableStripMenuItem.Text = "#Expandable String Value";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.NewStringExpandableStripMenuItem, "ExpandableStringValue");
        this.NewStringExpandableStripMenuItem.Click += new System.EventHandler(this.NewStringExpandableStripMenuItem_Click);
        // 
        // toolStripSeparator7
        // 
        this.toolStripSeparator7.Name = "toolStripSeparator7";
        this.toolStripSeparator7.Size = new System.Drawing.Size(205, 6);
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.toolStripSeparator7, null);
        // 
        // CutToolStripMenuItem
        // 
        this.CutToolStripMenuItem.Name = "CutToolStripMenuItem";
        this.CutToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.X)));
        this.CutToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
        this.CutToolStripMenuItem.Text = "#Cut";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.CutToolStripMenuItem, "IDS_CUT");
        this.CutToolStripMenuItem.Click += new System.EventHandler(this.CutToolStripMenuItem_Click);
        // 
        // CopyToolStripMenuItem
        // 
        this.CopyToolStripMenuItem.Name = "CopyToolStripMenuItem";
        this.CopyToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
        this.CopyToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
        this.CopyToolStripMenuItem.Text = "#Copy";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.CopyToolStripMenuItem, "IDS_COPY");
        this.CopyToolStripMenuItem.Click += new System.EventHandler(this.CopyToolStripMenuItem_Click);
        // 
        // PasteToolStripMenuItem
        // 
        this.PasteToolStripMenuItem.Name = "PasteToolStripMenuItem";
        this.PasteToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V)));
        this.PasteToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
        this.PasteToolStripMenuItem.Text = "#Paste";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.PasteToolStripMenuItem, "IDS_PASTE");
        this.PasteToolStripMenuItem.Click += new System.EventHandler(this.PasteToolStripMenuItem_Click);
        // 
        // toolStripSeparator1
        // 
        this.toolStripSeparator1.Name = "toolStripSeparator1";
        this.toolStripSeparator1.Size = new System.Drawing.Size(205, 6);
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.toolStripSeparator1, null);
        // 
        // JumpToGuidRootToolStripMenuItem
        // 
        this.JumpToGuidRootToolStripMenuItem.Name = "JumpToGuidRootToolStripMenuItem";
        this.JumpToGuidRootToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F12;
        this.JumpToGuidRootToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
        this.JumpToGuidRootToolStripMenuItem.Text = "#Jump To GUID Root";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.JumpToGuidRootToolStripMenuItem, "GoToGUIDRoot");
        this.JumpToGuidRootToolStripMenuItem.Click += new System.EventHandler(this.JumpToGuidRootToolStripMenuItem_Click);
        // 
        // DeleteToolStripMenuItem
        // 
        this.DeleteToolStripMenuItem.Name = "DeleteToolStripMenuItem";
        this.DeleteToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Delete;
        this.DeleteToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
        this.DeleteToolStripMenuItem.Text = "#Delete";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.DeleteToolStripMenuItem, "Delete");
        this.DeleteToolStripMenuItem.Click += new System.EventHandler(this.DeleteToolStripMenuItem_Click);
        // 
        // RenameToolStripMenuItem
        // 
        this.RenameToolStripMenuItem.Name = "RenameToolStripMenuItem";
        this.RenameToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F2;
        this.RenameToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
        this.RenameToolStripMenuItem.Text = "#Rename";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.RenameToolStripMenuItem, "Rename");
        this.RenameToolStripMenuItem.Click += new System.EventHandler(this.RenameToolStripMenuItem_Click);
        // 
        // toolStripSeparator4
        // 
        this.toolStripSeparator4.Name = "toolStripSeparator4";
        this.toolStripSeparator4.Size = new System.Drawing.Size(205, 6);
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.toolStripSeparator4, null);
        // 
        // ExportToolStripMenuItem
        // 
        this.ExportToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ExportAllStripMenuItem});
        this.ExportToolStripMenuItem.Name = "ExportToolStripMenuItem";
        this.ExportToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
        this.ExportToolStripMenuItem.Text = "#&Export...";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.ExportToolStripMenuItem, "Export");
        // 
        // ExportAllStripMenuItem
        // 
        this.ExportAllStripMenuItem.Name = "ExportAllStripMenuItem";
        this.ExportAllStripMenuItem.Size = new System.Drawing.Size(95, 22);
        this.ExportAllStripMenuItem.Text = "#All";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.ExportAllStripMenuItem, "IDS_ALL");
        this.ExportAllStripMenuItem.Click += new System.EventHandler(this.ExportAllStripMenuItem_Click);
        // 
        // PermissionsToolStripMenuItem
        // 
        this.PermissionsToolStripMenuItem.Name = "PermissionsToolStripMenuItem";
        this.PermissionsToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
        this.PermissionsToolStripMenuItem.Text = "#Permissions...";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.PermissionsToolStripMenuItem, "Permissions");
        this.PermissionsToolStripMenuItem.Click += new System.EventHandler(this.PermissionsToolStripMenuItem_Click);
        // 
        // toolStripSeparator3
        // 
        this.toolStripSeparator3.Name = "toolStripSeparator3";
        this.toolStripSeparator3.Size = new System.Drawing.Size(205, 6);
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.toolStripSeparator3, null);
        // 
        // CopyKeyNameToolStripMenuItem
        // 
        this.CopyKeyNameToolStripMenuItem.Name = "CopyKeyNameToolStripMenuItem";
        this.CopyKeyNameToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
        this.CopyKeyNameToolStripMenuItem.Text = "#Copy Key Name";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.CopyKeyNameToolStripMenuItem, "CopyKeyName");
        this.CopyKeyNameToolStripMenuItem.Click += new System.EventHandler(this.CopyKeyNameToolStripMenuItem_Click);
        // 
        // OpenNewTabToolStripMenuItem1
        // 
        this.OpenNewTabToolStripMenuItem1.Name = "OpenNewTabToolStripMenuItem1";
        this.OpenNewTabToolStripMenuItem1.Size = new System.Drawing.Size(208, 22);
        this.OpenNewTabToolStripMenuItem1.Text = "#Open Key in New Tab";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.OpenNewTabToolStripMenuItem1, "OpenKeyInNewTab");
        this.OpenNewTabToolStripMenuItem1.Click += new System.EventHandler(this.OpenNewTabToolStripMenuItem1_Click);
        // 
        // textBox1
        // 
        this.textBox1.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.textBox1.Location = new System.Drawing.Point(0, 393);
        this.textBox1.Name = "textBox1";
        this.textBox1.ReadOnly = true;
        this.textBox1.Size = new System.Drawing.Size(537, 23);
        this.textBox1.TabIndex = 5;
        this.textBox1.Text = "?-NotFound?";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.textBox1, null);
        this.textBox1.Visible = false;
        // 
        // panelListViewHost
        // 
        this.panelListViewHost.BackColor = System.Drawing.SystemColors.HotTrack;
        this.panelListViewHost.Controls.Add(this.ctlListViewValues);
        this.panelListViewHost.Dock = System.Windows.Forms.DockStyle.Fill;
        this.panelListViewHost.Location = new System.Drawing.Point(0, 0);
        this.panelListViewHost.Name = "panelListViewHost";
        this.panelListViewHost.Padding = new System.Windows.Forms.Padding(1, 1, 1, 0);
        this.panelListViewHost.Size = new System.Drawing.Size(537, 416);
        this.panelListViewHost.TabIndex = 6;
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.panelListViewHost, null);
        // 
        // ctlListViewValues
        // 
        this.ctlListViewValues.AlignIconToRight = false;
        this.ctlListViewValues.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
        this.ctlListViewValues.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.ctlListViewValues.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
        this.ctlListViewValues.ContextMenuStrip = this.ContextMenuValues;
        this.ctlListViewValues.Dock = System.Windows.Forms.DockStyle.Fill;
        this.ctlListViewValues.ForeColor = System.Drawing.Color.White;
        this.ctlListViewValues.HeaderBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
        this.ctlListViewValues.HeaderForeColor = System.Drawing.Color.White;
        this.ctlListViewValues.IsCheckWhenDoubleClick = false;
        this.ctlListViewValues.IsCurrentlyEditing = false;
        this.ctlListViewValues.IsShowFocusRectangle = true;
        this.ctlListViewValues.IsWindowsTheme = true;
        this.ctlListViewValues.LabelEdit = true;
        this.ctlListViewValues.Location = new System.Drawing.Point(1, 1);
        this.ctlListViewValues.Name = "ctlListViewValues";
        this.ctlListViewValues.OwnerDraw = true;
        this.ctlListViewValues.Size = new System.Drawing.Size(535, 415);
        this.ctlListViewValues.SmallImageList = this.imageListListView;
        this.ctlListViewValues.TabIndex = 2;
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.ctlListViewValues, null);
        this.ctlListViewValues.UseCompatibleStateImageBehavior = false;
        this.ctlListViewValues.View = System.Windows.Forms.View.Details;
        this.ctlListViewValues.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.ctlListViewValues_AfterLabelEdit);
        this.ctlListViewValues.BeforeLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.ctlListViewValues_BeforeLabelEdit);
        this.ctlListViewValues.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.ctlListViewValues_DrawItem);
        this.ctlListViewValues.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.ctlListViewValues_DrawSubItem);
        this.ctlListViewValues.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.ctlListViewValues_ItemCheck);
        this.ctlListViewValues.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.ctlListViewValues_ItemSelectionChanged);
        this.ctlListViewValues.SelectedIndexChanged += new System.EventHandler(this.ctlListViewValues_SelectedIndexChanged);
        this.ctlListViewValues.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ctlListViewValues_KeyDown);
        this.ctlListViewValues.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.ctlListViewValues_MouseDoubleClick);
        this.ctlListViewValues.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ctlListViewValues_MouseMove);
        // 
        // columnHeader1
        // 
        this.columnHeader1.Text = "Nom";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.columnHeader1, null);
        this.columnHeader1.Width = 220;
        // 
        // columnHeader2
        // 
        this.columnHeader2.Text = "Type";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.columnHeader2, null);
        this.columnHeader2.Width = 170;
        // 
        // columnHeader3
        // 
        this.columnHeader3.Text = "Données";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.columnHeader3, null);
        this.columnHeader3.Width = 400;
        // 
        // columnHeader4
        // 
        this.columnHeader4.Text = "Taille";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.columnHeader4, null);
        // 
        // ContextMenuValues
        // 
        this.ContextMenuValues.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.NewToolStripMenuItemValues,
            this.EditToolStripMenuItemValues,
            this.EditBinaryToolStripMenuItemValues,
            this.toolStripSeparator8,
            this.CutValueToolStripMenuItem,
            this.CopyValueToolStripMenuItem,
            this.PasteValueToolStripMenuItem,
            this.SelectAllValueToolStripMenuItem,
            this.toolStripSeparator5,
            this.OpenToolStripMenuItemValues,
            this.GoToGUIDRootToolStripMenuItem,
            this.DeleteToolStripMenuItemValues,
            this.RenameToolStripMenuItemValues});
        this.ContextMenuValues.Name = "ContextMenuValues";
        this.ContextMenuValues.Size = new System.Drawing.Size(192, 258);
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.ContextMenuValues, null);
        this.ContextMenuValues.Opening += new System.ComponentModel.CancelEventHandler(this.ContextMenuValues_Opening);
        // 
        // NewToolStripMenuItemValues
        // 
        this.NewToolStripMenuItemValues.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.NewKeyToolStripMenuItemValues,
            this.toolStripSeparator6,
            this.NewStringToolStripMenuItemValues,
            this.NewBinaryToolStripMenuItemValues,
            this.NewDWORDToolStripMenuItemValues,
            this.NewQWORDToolStripMenuItemValues,
            this.NewStringMultipleToolStripMenuItemValues,
            this.NewStringExpandableToolStripMenuItemValues});
        this.NewToolStripMenuItemValues.Name = "NewToolStripMenuItemValues";
        this.NewToolStripMenuItemValues.Size = new System.Drawing.Size(191, 22);
        this.NewToolStripMenuItemValues.Text = "#New";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.NewToolStripMenuItemValues, "New");
        // 
        // NewKeyToolStripMenuItemValues
        // 
        this.NewKeyToolStripMenuItemValues.Name = "NewKeyToolStripMenuItemValues";
        this.NewKeyToolStripMenuItemValues.Size = new System.Drawing.Size(207, 22);
        this.NewKeyToolStripMenuItemValues.Text = "#Key";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.NewKeyToolStripMenuItemValues, "Key");
        this.NewKeyToolStripMenuItemValues.Click += new System.EventHandler(this.NewKeyToolStripMenuItemValues_Click);
        // 
        // toolStripSeparator6
        // 
        this.toolStripSeparator6.Name = "toolStripSeparator6";
        this.toolStripSeparator6.Size = new System.Drawing.Size(204, 6);
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.toolStripSeparator6, null);
        // 
        // NewStringToolStripMenuItemValues
        // 
        this.NewStringToolStripMenuItemValues.Name = "NewStringToolStripMenuItemValues";
        this.NewStringToolStripMenuItemValues.Size = new System.Drawing.Size(207, 22);
        this.NewStringToolStripMenuItemValues.Text = "#String Value";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.NewStringToolStripMenuItemValues, "StringValue");
        this.NewStringToolStripMenuItemValues.Click += new System.EventHandler(this.NewStringToolStripMenuItemValues_Click);
        // 
        // NewBinaryToolStripMenuItemValues
        // 
        this.NewBinaryToolStripMenuItemValues.Name = "NewBinaryToolStripMenuItemValues";
        this.NewBinaryToolStripMenuItemValues.Size = new System.Drawing.Size(207, 22);
        this.NewBinaryToolStripMenuItemValues.Text = "#Binary Value";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.NewBinaryToolStripMenuItemValues, "BinaryValue");
        this.NewBinaryToolStripMenuItemValues.Click += new System.EventHandler(this.NewBinaryToolStripMenuItemValues_Click);
        // 
        // NewDWORDToolStripMenuItemValues
        // 
        this.NewDWORDToolStripMenuItemValues.Name = "NewDWORDToolStripMenuItemValues";
        this.NewDWORDToolStripMenuItemValues.Size = new System.Drawing.Size(207, 22);
        this.NewDWORDToolStripMenuItemValues.Text = "#DWORD (32-bit) Value";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.NewDWORDToolStripMenuItemValues, "DWORDValue");
        this.NewDWORDToolStripMenuItemValues.Click += new System.EventHandler(this.NewDWORDToolStripMenuItemValues_Click);
        // 
        // NewQWORDToolStripMenuItemValues
        // 
        this.NewQWORDToolStripMenuItemValues.Name = "NewQWORDToolStripMenuItemValues";
        this.NewQWORDToolStripMenuItemValues.Size = new System.Drawing.Size(207, 22);
        this.NewQWORDToolStripMenuItemValues.Text = "#QWORD (64-bit) Value";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.NewQWORDToolStripMenuItemValues, "QWORDValue");
        this.NewQWORDToolStripMenuItemValues.Click += new System.EventHandler(this.NewQWORDToolStripMenuItemValues_Click);
        // 
        // NewStringMultipleToolStripMenuItemValues
        // 
        this.NewStringMultipleToolStripMenuItemValues.Name = "NewStringMultipleToolStripMenuItemValues";
        this.NewStringMultipleToolStripMenuItemValues.Size = new System.Drawing.Size(207, 22);
        this.NewStringMultipleToolStripMenuItemValues.Text = "#Multi-String Value";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.NewStringMultipleToolStripMenuItemValues, "MultiStringValue");
        this.NewStringMultipleToolStripMenuItemValues.Click += new System.EventHandler(this.NewStringMultipleToolStripMenuItemValues_Click);
        // 
        // NewStringExpandableToolStripMenuItemValues
        // 
        this.NewStringExpandableToolStripMenuItemValues.Name = "NewStringExpandableToolStripMenuItemValues";
        this.NewStringExpandableToolStripMenuItemValues.Size = new System.Drawing.Size(207, 22);
        this.NewStringExpandableToolStripMenuItemValues.Text = "#Expandable String Value";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.NewStringExpandableToolStripMenuItemValues, "ExpandableStringValue");
        this.NewStringExpandableToolStripMenuItemValues.Click += new System.EventHandler(this.NewStringExpandableToolStripMenuItemValues_Click);
        // 
        // EditToolStripMenuItemValues
        // 
        this.EditToolStripMenuItemValues.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
        this.EditToolStripMenuItemValues.Name = "EditToolStripMenuItemValues";
        this.EditToolStripMenuItemValues.Size = new System.Drawing.Size(191, 22);
        this.EditToolStripMenuItemValues.Text = "#&Edit";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.EditToolStripMenuItemValues, "Edit");
        this.EditToolStripMenuItemValues.Click += new System.EventHandler(this.EditToolStripMenuItemValues_Click);
        // 
        // EditBinaryToolStripMenuItemValues
        // 
        this.EditBinaryToolStripMenuItemValues.Name = "EditBinaryToolStripMenuItemValues";
        this.EditBinaryToolStripMenuItemValues.Size = new System.Drawing.Size(191, 22);
        this.EditBinaryToolStripMenuItemValues.Text = "#Modify Binary Data...";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.EditBinaryToolStripMenuItemValues, "IDS_MODIFYBINARYDATA");
        this.EditBinaryToolStripMenuItemValues.Click += new System.EventHandler(this.EditBinaryToolStripMenuItemValues_Click);
        // 
        // toolStripSeparator8
        // 
        this.toolStripSeparator8.Name = "toolStripSeparator8";
        this.toolStripSeparator8.Size = new System.Drawing.Size(188, 6);
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.toolStripSeparator8, null);
        // 
        // CutValueToolStripMenuItem
        // 
        this.CutValueToolStripMenuItem.Name = "CutValueToolStripMenuItem";
        this.CutValueToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.X)));
        this.CutValueToolStripMenuItem.Size = new System.Drawing.Size(191, 22);
        this.CutValueToolStripMenuItem.Text = "#Cut";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.CutValueToolStripMenuItem, "IDS_CUT");
        this.CutValueToolStripMenuItem.Click += new System.EventHandler(this.CutValueToolStripMenuItem_Click);
        // 
        // CopyValueToolStripMenuItem
        // 
        this.CopyValueToolStripMenuItem.Name = "CopyValueToolStripMenuItem";
        this.CopyValueToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
        this.CopyValueToolStripMenuItem.Size = new System.Drawing.Size(191, 22);
        this.CopyValueToolStripMenuItem.Text = "#Copy";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.CopyValueToolStripMenuItem, "IDS_COPY");
        this.CopyValueToolStripMenuItem.Click += new System.EventHandler(this.CopyValueToolStripMenuItem_Click);
        // 
        // PasteValueToolStripMenuItem
        // 
        this.PasteValueToolStripMenuItem.Name = "PasteValueToolStripMenuItem";
        this.PasteValueToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V)));
        this.PasteValueToolStripMenuItem.Size = new System.Drawing.Size(191, 22);
        this.PasteValueToolStripMenuItem.Text = "#Paste";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.PasteValueToolStripMenuItem, "IDS_PASTE");
        this.PasteValueToolStripMenuItem.Click += new System.EventHandler(this.PasteValueToolStripMenuItem_Click);
        // 
        // SelectAllValueToolStripMenuItem
        // 
        this.SelectAllValueToolStripMenuItem.Name = "SelectAllValueToolStripMenuItem";
        this.SelectAllValueToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.A)));
        this.SelectAllValueToolStripMenuItem.Size = new System.Drawing.Size(191, 22);
        this.SelectAllValueToolStripMenuItem.Text = "#Select All";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.SelectAllValueToolStripMenuItem, "IDS_SELECTALL");
        this.SelectAllValueToolStripMenuItem.Click += new System.EventHandler(this.SelectAllValueToolStripMenuItem_Click);
        // 
        // toolStripSeparator5
        // 
        this.toolStripSeparator5.Name = "toolStripSeparator5";
        this.toolStripSeparator5.Size = new System.Drawing.Size(188, 6);
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.toolStripSeparator5, null);
        // 
        // OpenToolStripMenuItemValues
        // 
        this.OpenToolStripMenuItemValues.Name = "OpenToolStripMenuItemValues";
        this.OpenToolStripMenuItemValues.Size = new System.Drawing.Size(191, 22);
        this.OpenToolStripMenuItemValues.Text = "#Open";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.OpenToolStripMenuItemValues, "Open");
        // 
        // GoToGUIDRootToolStripMenuItem
        // 
        this.GoToGUIDRootToolStripMenuItem.Name = "GoToGUIDRootToolStripMenuItem";
        this.GoToGUIDRootToolStripMenuItem.Size = new System.Drawing.Size(191, 22);
        this.GoToGUIDRootToolStripMenuItem.Text = "#Jump To GUID Root";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.GoToGUIDRootToolStripMenuItem, "GoToGUIDRoot");
        // 
        // DeleteToolStripMenuItemValues
        // 
        this.DeleteToolStripMenuItemValues.Name = "DeleteToolStripMenuItemValues";
        this.DeleteToolStripMenuItemValues.ShortcutKeys = System.Windows.Forms.Keys.Delete;
        this.DeleteToolStripMenuItemValues.Size = new System.Drawing.Size(191, 22);
        this.DeleteToolStripMenuItemValues.Text = "#Delete";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.DeleteToolStripMenuItemValues, "Delete");
        this.DeleteToolStripMenuItemValues.Click += new System.EventHandler(this.DeleteToolStripMenuItemValues_Click);
        // 
        // RenameToolStripMenuItemValues
        // 
        this.RenameToolStripMenuItemValues.Name = "RenameToolStripMenuItemValues";
        this.RenameToolStripMenuItemValues.ShortcutKeys = System.Windows.Forms.Keys.F2;
        this.RenameToolStripMenuItemValues.Size = new System.Drawing.Size(191, 22);
        this.RenameToolStripMenuItemValues.Text = "#Rename";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.RenameToolStripMenuItemValues, "Rename");
        this.RenameToolStripMenuItemValues.Click += new System.EventHandler(this.RenameToolStripMenuItemValues_Click);
        // 
        // imageListListView
        // 
        this.imageListListView.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
        this.imageListListView.ImageSize = new System.Drawing.Size(16, 17);
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.imageListListView, null);
        this.imageListListView.TransparentColor = System.Drawing.Color.Transparent;
        // 
        // imageListStateListView
        // 
        this.imageListStateListView.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
        this.imageListStateListView.ImageSize = new System.Drawing.Size(16, 16);
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.imageListStateListView, null);
        this.imageListStateListView.TransparentColor = System.Drawing.Color.Transparent;
        // 
        // ctlBreadcrumb
        // 
        this.ctlBreadcrumb.BackColor = System.Drawing.SystemColors.Window;
        this.ctlBreadcrumb.Dock = System.Windows.Forms.DockStyle.Fill;
        this.ctlBreadcrumb.Location = new System.Drawing.Point(0, 0);
        this.ctlBreadcrumb.Name = "ctlBreadcrumb";
        this.ctlBreadcrumb.Size = new System.Drawing.Size(703, 28);
        this.ctlBreadcrumb.TabIndex = 5;
        this.ctlBreadcrumb.Text = "toolStrip2";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.ctlBreadcrumb, null);
        this.ctlBreadcrumb.MouseClick += new System.Windows.Forms.MouseEventHandler(this.ctlBreadcrumb_MouseClick);
        // 
        // ctlTextBoxPath
        // 
        this.ctlTextBoxPath.AutoCompleteCustomSource.AddRange(new string[] {
            "Ordinateur\\HKEY_CLASSES_ROOT",
            "Ordinateur\\HKEY_CURRENT_CONFIG",
            "Ordinateur\\HKEY_CURRENT_USER",
            "Ordinateur\\HKEY_LOCAL_MACHINE",
            "Ordinateur\\HKEY_USERS"});
        this.ctlTextBoxPath.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
        this.ctlTextBoxPath.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
        this.ctlTextBoxPath.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(25)))), ((int)(((byte)(25)))));
        this.ctlTextBoxPath.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.ctlTextBoxPath.Dock = System.Windows.Forms.DockStyle.Fill;
        this.ctlTextBoxPath.ForeColor = System.Drawing.Color.White;
        this.ctlTextBoxPath.Location = new System.Drawing.Point(5, 7);
        this.ctlTextBoxPath.Name = "ctlTextBoxPath";
        this.ctlTextBoxPath.Size = new System.Drawing.Size(693, 16);
        this.ctlTextBoxPath.TabIndex = 0;
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.ctlTextBoxPath, null);
        this.ctlTextBoxPath.TextChanged += new System.EventHandler(this.ctlTextBoxPath_TextChanged);
        this.ctlTextBoxPath.Enter += new System.EventHandler(this.ctlTextBoxPath_Enter);
        this.ctlTextBoxPath.Leave += new System.EventHandler(this.ctlTextBoxPath_Leave);
        this.ctlTextBoxPath.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.ctlTextBoxPath_PreviewKeyDown);
        // 
        // _RESOURCE_STRINGS
        // 
        this.RESOURCE_STRINGS.ResourceClassName = "RegeditSharp.Resources.Strings";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.RESOURCE_STRINGS, null);
        // 
        // panel1
        // 
        this.panel1.BackColor = System.Drawing.Color.Transparent;
        this.panel1.Controls.Add(this.panel5);
        this.panel1.Controls.Add(this.toolStrip1);
        this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
        this.panel1.Location = new System.Drawing.Point(0, 0);
        this.panel1.Name = "panel1";
        this.panel1.Padding = new System.Windows.Forms.Padding(2, 2, 0, 2);
        this.panel1.Size = new System.Drawing.Size(800, 34);
        this.panel1.TabIndex = 2;
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.panel1, null);
        // 
        // panel5
        // 
        this.panel5.Controls.Add(this.panel2);
        this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
        this.panel5.Location = new System.Drawing.Point(95, 2);
        this.panel5.Name = "panel5";
        this.panel5.Size = new System.Drawing.Size(705, 30);
        this.panel5.TabIndex = 1;
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.panel5, null);
        // 
        // panel2
        // 
        this.panel2.BackColor = System.Drawing.SystemColors.ActiveBorder;
        this.panel2.Controls.Add(this.panel3);
        this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
        this.panel2.Location = new System.Drawing.Point(0, 0);
        this.panel2.Name = "panel2";
        this.panel2.Padding = new System.Windows.Forms.Padding(1);
        this.panel2.Size = new System.Drawing.Size(705, 30);
        this.panel2.TabIndex = 4;
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.panel2, null);
        // 
        // panel3
        // 
        this.panel3.BackColor = System.Drawing.SystemColors.Control;
        this.panel3.Controls.Add(this.progressBarLoading);
        this.panel3.Controls.Add(this.ctlBreadcrumb);
        this.panel3.Controls.Add(this.panel4);
        this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
        this.panel3.Location = new System.Drawing.Point(1, 1);
        this.panel3.Name = "panel3";
        this.panel3.Size = new System.Drawing.Size(703, 28);
        this.panel3.TabIndex = 5;
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.panel3, null);
        // 
        // progressBarLoading
        // 
        this.progressBarLoading.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.progressBarLoading.Location = new System.Drawing.Point(0, 27);
        this.progressBarLoading.Name = "progressBarLoading";
        this.progressBarLoading.Size = new System.Drawing.Size(703, 1);
        this.progressBarLoading.TabIndex = 1;
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.progressBarLoading, null);
        // 
        // panel4
        // 
        this.panel4.BackColor = System.Drawing.SystemColors.Window;
        this.panel4.Controls.Add(this.ctlTextBoxPath);
        this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
        this.panel4.Location = new System.Drawing.Point(0, 0);
        this.panel4.Name = "panel4";
        this.panel4.Padding = new System.Windows.Forms.Padding(5, 7, 5, 7);
        this.panel4.Size = new System.Drawing.Size(703, 28);
        this.panel4.TabIndex = 6;
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.panel4, null);
        // 
        // toolStrip1
        // 
        this.toolStrip1.BackColor = System.Drawing.Color.Transparent;
        this.toolStrip1.Dock = System.Windows.Forms.DockStyle.Left;
        this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.PreviousToolStripButton,
            this.NextToolStripButton,
            this.TopToolStripButton,
            this.HistoryToolStripButton});
        this.toolStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
        this.toolStrip1.Location = new System.Drawing.Point(2, 2);
        this.toolStrip1.Name = "toolStrip1";
        this.toolStrip1.Padding = new System.Windows.Forms.Padding(0, 5, 1, 0);
        this.toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
        this.toolStrip1.Size = new System.Drawing.Size(93, 30);
        this.toolStrip1.TabIndex = 3;
        this.toolStrip1.Text = "toolStrip1";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.toolStrip1, null);
        // 
        // PreviousToolStripButton
        // 
        this.PreviousToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.PreviousToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("PreviousToolStripButton.Image")));
        this.PreviousToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.PreviousToolStripButton.Name = "PreviousToolStripButton";
        this.PreviousToolStripButton.Size = new System.Drawing.Size(23, 20);
        this.PreviousToolStripButton.Text = "#Previous";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.PreviousToolStripButton, "IDS_PREVIOUS");
        this.PreviousToolStripButton.Click += new System.EventHandler(this.PreviousToolStripButton_Click);
        // 
        // NextToolStripButton
        // 
        this.NextToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.NextToolStripButton.Enabled = false;
        this.NextToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("NextToolStripButton.Image")));
        this.NextToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.NextToolStripButton.Name = "NextToolStripButton";
        this.NextToolStripButton.Size = new System.Drawing.Size(23, 20);
        this.NextToolStripButton.Text = "#Next";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.NextToolStripButton, "IDS_NEXT");
        this.NextToolStripButton.Click += new System.EventHandler(this.NextToolStripButton_Click);
        // 
        // TopToolStripButton
        // 
        this.TopToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.TopToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("TopToolStripButton.Image")));
        this.TopToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.TopToolStripButton.Name = "TopToolStripButton";
        this.TopToolStripButton.Size = new System.Drawing.Size(23, 20);
        this.TopToolStripButton.Text = "#Parent";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.TopToolStripButton, "IDS_PARENT");
        this.TopToolStripButton.Click += new System.EventHandler(this.TopToolStripButton_Click);
        // 
        // HistoryToolStripButton
        // 
        this.HistoryToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.HistoryToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("HistoryToolStripButton.Image")));
        this.HistoryToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.HistoryToolStripButton.Name = "HistoryToolStripButton";
        this.HistoryToolStripButton.Size = new System.Drawing.Size(23, 20);
        this.HistoryToolStripButton.Text = "#History";
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.HistoryToolStripButton, "IDS_HISTORY");
        this.HistoryToolStripButton.Click += new System.EventHandler(this.HistoryToolStripButton_Click);
        // 
        // imageListNav
        // 
        this.imageListNav.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
        this.imageListNav.ImageSize = new System.Drawing.Size(16, 16);
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.imageListNav, null);
        this.imageListNav.TransparentColor = System.Drawing.Color.Transparent;
        // 
        // exportFileDialog
        // 
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.exportFileDialog, null);
        // 
        // importFileDialog
        // 
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.importFileDialog, null);
        // 
        // imageListNavDark
        // 
        this.imageListNavDark.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
        this.imageListNavDark.ImageSize = new System.Drawing.Size(16, 16);
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.imageListNavDark, null);
        this.imageListNavDark.TransparentColor = System.Drawing.Color.Transparent;
        // 
        // backgroundWorkerValues
        // 
        this.RESOURCE_STRINGS.SetText_ResourceKey(this.backgroundWorkerValues, null);
        this.backgroundWorkerValues.WorkerReportsProgress = true;
        this.backgroundWorkerValues.WorkerSupportsCancellation = true;
        this.backgroundWorkerValues.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerValues_DoWork);
        this.backgroundWorkerValues.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorkerValues_ProgressChanged);
        this.backgroundWorkerValues.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorkerValues_RunWorkerCompleted);
        // 
        // RegistryEditorForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BackColor = System.Drawing.SystemColors.Window;
        this.Controls.Add(this.splitContainer1);
        this.Controls.Add(this.panel1);
        this.Name = "RegistryEditorForm";
        this.Size = new System.Drawing.Size(800, 450);
        this.RESOURCE_STRINGS.SetText_ResourceKey(this, "WindowTitle");
        this.Load += new System.EventHandler(this.RegistryForm_Load);
        this.splitContainer1.Panel1.ResumeLayout(false);
        this.splitContainer1.Panel2.ResumeLayout(false);
        this.splitContainer1.Panel2.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
        this.splitContainer1.ResumeLayout(false);
        this.panelTreeViewHost.ResumeLayout(false);
        this.ContextMenuTreeView.ResumeLayout(false);
        this.panelListViewHost.ResumeLayout(false);
        this.ContextMenuValues.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.RESOURCE_STRINGS)).EndInit();
        this.panel1.ResumeLayout(false);
        this.panel1.PerformLayout();
        this.panel5.ResumeLayout(false);
        this.panel2.ResumeLayout(false);
        this.panel3.ResumeLayout(false);
        this.panel3.PerformLayout();
        this.panel4.ResumeLayout(false);
        this.panel4.PerformLayout();
        this.toolStrip1.ResumeLayout(false);
        this.toolStrip1.PerformLayout();
        this.ResumeLayout(false);

    }
}
