/*
 * Hosts a registry editor view: a virtual tree of computers and keys beside a values list, with a
 * path box and a navigation toolbar. Construction runs InitializeComponent and then InitializeEx,
 * which scales the image lists to DPI, fills them with icons, wires the tree callbacks, adds the
 * local Computer root and applies the current theme. Each tree node carries an IntPtr tag: 1 marks
 * the local root, 2 and up mark network computers added by AddNetworkRegistry, and the callbacks
 * treat other tags as registry key handles when choosing a node's image, text, child flag and
 * favorite state. After a theme is applied, the list and tree rebuild a star state image list
 * sized for the current DPI, loaded from shellstyle.dll or from an embedded bitmap.
 */
using static RegeditSharp.Utils.ShellIcon.Win32;
using RegeditSharp.Utils;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Drawing.Design;
using RegeditSharp.Controls;
using Microsoft.Win32.SafeHandles;
using RegeditSharp.Models;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using RegeditSharp.Resources;
using System.Windows.Forms;
using Microsoft.VisualBasic.FileIO;
using static RegeditSharp.Utils.ShellIcon;
using RegeditSharp.Renderers;
using System;
using RegeditSharp.Shared;
using static RegeditSharp.Shared.Constants;

namespace RegeditSharp
{
    public partial class RegistryEditorForm : UserControl
    {
        private bool _bIsHistorySelectingNode = false;
        private bool _bIsWaitingForAvailability;
        private bool _IsUpdatingReport;

        internal HistoryNode<OneHistory> History
        {
            get
            {
                return _History;
            }
            // Replacing the history also refreshes the navigation buttons against the node
            // currently selected in the tree, so they match the new history at once.
            set
            {
                _History = value;
                this.UpdateNavigationMenuButtons(myVirtualTreeView1.SelectedNode);
            }
        }

        /// <summary>
        /// Scales the list's logical image size to the control's DPI through LogicalToDeviceUnits;
        /// a 16x16 list on a 144 DPI display becomes 24x24.
        /// </summary>
        private void ConvertPixelsListImageToDPI(ImageList ctlImageList)
        {
            ctlImageList.ImageSize = new Size(
                LogicalToDeviceUnits(ctlImageList.ImageSize.Width),
                LogicalToDeviceUnits(ctlImageList.ImageSize.Height)
                );
        }
        #region Properties
        /// <summary>
        /// Parent MDI
        /// </summary>

        public MainFormMDI MdiParent { get; set; }


        public TabPage TabPage { get; set; }
        #endregion

        /// <summary>
        /// Add a new computer node
        /// </summary>
        public void AddNetworkRegistry(string pComputerName)
        {
            // Finds the lowest free identifier from 2 upward, because 1 is the Tag of
            // _RootNodeComputer; with tags 2 and 3 already used by network roots the loop stops at
            // 4. The callbacks compare against these small tags rather than a key handle.
            int iNewId = 2;
            while (_RootNetworkNodeComputers.Any(a => a.Value.Tag == (IntPtr)iNewId)) iNewId++;
            MyVirtualTreeNode vRootNodeComputer = new MyVirtualTreeNode() { Tag = (IntPtr)iNewId };

            // Keys compare case-insensitively, so a name that differs only in case from an
            // existing one makes Dictionary.Add throw before any tree node is created.
            this._RootNetworkNodeComputers.Add(pComputerName, vRootNodeComputer);

            // The node is appended as the last child of the tree root with a text callback that
            // always returns the computer name, and then becomes the selection.
            var aa = TreeView.RootNode.AddNode(this.TreeView, vRootNodeComputer, (a) => pComputerName, MyVirtualTreeView.ComCtl32.TVI.LAST, true);
            this.TreeView.SelectedNode = aa;
        }

        HistoryNode<OneHistory> _History = new HistoryNode<OneHistory>();

        /// <summary>
        /// Handle to the main VTreeNode who will contain our computers
        /// </summary>
        public MyVirtualTreeNode _RootNodeComputer = new MyVirtualTreeNode() { Tag = new IntPtr(1) };

        /// <summary>
        /// Handle to the main VTreeNode who will contain our network computers
        /// </summary>
        public Dictionary<string, MyVirtualTreeNode> _RootNetworkNodeComputers = new Dictionary<string, MyVirtualTreeNode>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Cache to avoid getting the same messages a thousand time
        /// </summary>
        Dictionary<string, Icon> CacheGetMoreInfo = new Dictionary<string, Icon>();

        /// <summary>
        /// Cache RenderInfo on subitem
        /// </summary>
        List<MyVirtualTreeNode> NodeListShowValues = new List<MyVirtualTreeNode>();

        /// <summary>
        /// Cache control to avoid call DoCreateControl too often
        /// Especially usefull for comboboxs like timezone which can take 1sec to load
        /// </summary>
        static Control _CacheControl;

        /// <summary>
        /// Cache old updated path to delete from autocompletion list if user / service change something
        /// </summary>
        string _LastCachePath;

        /// <summary>
        /// Bound as the path box's AutoCompleteCustomSource in InitializeEx, so entries placed in
        /// this collection become suggestions there.
        /// </summary>
        MyAutoCompleteStringCollection _AutoCompleteStringCollection = new MyAutoCompleteStringCollection();

        /// <summary>
        /// last click in menu item
        /// </summary>
        object _lastMenuClick;

        #region Pinvoke
        /// <summary>
        /// Positions of the two icons InitializeEx adds to imageListListView: the binary icon goes
        /// in first, the string icon second.
        /// </summary>
        private const int LVI_ICON_DATA = 0;
        private const int LVI_ICON_STRING = 1;
        private const int ERROR_PRIVILEGE_NOT_HELD = 1314;
        private const int ERROR_INVALID_HANDLE = 6;

        /// <summary>
        /// Applies a visual-style class to a window handle; the return value is an HRESULT, so 0
        /// means success.
        /// </summary>
        [DllImport("uxtheme.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern int SetWindowTheme(IntPtr hwnd, string pszSubAppName, string pszSubIdList);

        /// <summary>
        /// PathFindOnPath searches the standard directories and PATH for the file named in the
        /// buffer and, on success, overwrites the buffer with the full path, so the StringBuilder
        /// needs MAX_PATH capacity.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
        private static extern bool PathFindOnPath([In, Out, MarshalAs(UnmanagedType.LPTStr)] StringBuilder pszFile, IntPtr unused);
        #endregion

        MyStringRegistryComparer _MyStringRegistryComparer = new MyStringRegistryComparer(false);

        RegistrySecurityEditor _RegistrySecurityEditor;

        /// <summary>
        /// Context menu back/next
        /// </summary>
        ContextMenuStrip _ContextMenuHistory;

        internal const string CLIPBOARD_FORMAT_EXPORT = "RegistryExportFormat";

        #region Controls
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private RegeditSharp.Controls.MyTextBox ctlTextBoxPath;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        public RegeditSharp.Controls.MyListView ctlListViewValues;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private RegeditSharp.Controls.ComponentTextExtender RESOURCE_STRINGS;
        private System.Windows.Forms.ImageList imageListTreeView;
        private System.Windows.Forms.ImageList imageListListView;
        public RegeditSharp.Controls.MyVirtualTreeView myVirtualTreeView1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.ContextMenuStrip ContextMenuTreeView;
        private System.Windows.Forms.ToolStripMenuItem JumpToGuidRootToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ExpandToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem CollapseToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem NewToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem NewKeyToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem DeleteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem RenameToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem CopyKeyNameToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ExportToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem PermissionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem OpenNewTabToolStripMenuItem1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ImageList imageListNav;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton PreviousToolStripButton;
        private System.Windows.Forms.ToolStripButton NextToolStripButton;
        private System.Windows.Forms.ToolStripButton TopToolStripButton;
        private System.Windows.Forms.ToolStripButton HistoryToolStripButton;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.MenuStrip ctlBreadcrumb;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.ContextMenuStrip ContextMenuValues;
        private System.Windows.Forms.ToolStripMenuItem NewToolStripMenuItemValues;
        private System.Windows.Forms.ToolStripMenuItem EditToolStripMenuItemValues;
        private System.Windows.Forms.ToolStripMenuItem EditBinaryToolStripMenuItemValues;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem DeleteToolStripMenuItemValues;
        private System.Windows.Forms.ToolStripMenuItem RenameToolStripMenuItemValues;
        private System.Windows.Forms.ToolStripMenuItem NewKeyToolStripMenuItemValues;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem NewStringToolStripMenuItemValues;
        private System.Windows.Forms.ToolStripMenuItem NewBinaryToolStripMenuItemValues;
        private System.Windows.Forms.ToolStripMenuItem NewDWORDToolStripMenuItemValues;
        private System.Windows.Forms.ToolStripMenuItem NewQWORDToolStripMenuItemValues;
        private System.Windows.Forms.ToolStripMenuItem NewStringMultipleToolStripMenuItemValues;
        private System.Windows.Forms.ToolStripMenuItem NewStringExpandableToolStripMenuItemValues;
        private System.Windows.Forms.ToolStripMenuItem NewStringToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem NewBinaryToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem NewDWORDToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem NewQWORDToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem NewMultiStringToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem NewStringExpandableStripMenuItem;
        private System.Windows.Forms.ImageList imageListStateListView;
        private System.Windows.Forms.ToolStripMenuItem GoToGUIDRootToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem OpenToolStripMenuItemValues;
        private System.Windows.Forms.SaveFileDialog exportFileDialog;
        private System.Windows.Forms.OpenFileDialog importFileDialog;
        private System.Windows.Forms.ToolStripMenuItem ExportAllStripMenuItem;
        private System.Windows.Forms.ImageList imageListNavDark;
        private System.Windows.Forms.Panel panelTreeViewHost;
        private System.Windows.Forms.Panel panelListViewHost;
        private System.Windows.Forms.ProgressBar progressBarLoading;
        private System.ComponentModel.BackgroundWorker backgroundWorkerValues;
        private System.Windows.Forms.ToolStripMenuItem CutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem CopyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem PasteToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripMenuItem CutValueToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem CopyValueToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem PasteValueToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem SelectAllValueToolStripMenuItem;
        #endregion

        /// <summary>
        /// contructor call by mdi
        /// </summary>
        /// <param name="parent"></param>
        public RegistryEditorForm(MainFormMDI parent)
        {
            // InitializeEx configures the controls that InitializeComponent creates, so the order
            // matters; this constructor also assigns MdiParent before that setup runs.
            this.InitializeComponent();

            this.MdiParent = parent;
            this.InitializeEx();
        }

        /// <summary>
        /// For designer
        /// </summary>
        public RegistryEditorForm()
        {
            // Identical to the parent constructor except that MdiParent stays null.
            this.InitializeComponent();

            this.InitializeEx();
        }

        /// <summary>
        /// Runs once per instance after InitializeComponent: renderers, dialog filters, DPI-scaled
        /// image lists and their icons, tree callbacks and the Computer root are set up, and the
        /// current theme is applied last.
        /// </summary>
        private void InitializeEx()
        {
            ((ToolStrip)this.ContextMenuTreeView).Renderer = new MyToolStripThemeRenderer();
            ((ToolStrip)this.ContextMenuValues).Renderer = new MyToolStripThemeRenderer();
            // The navigation strip's renderer draws no border, unlike the menu renderers around
            // it.
            this.toolStrip1.Renderer = new MyToolStripThemeRenderer() { IsDrawBorder = false };
            ((ToolStrip)this.ctlBreadcrumb).Renderer = new MyToolStripThemeRenderer();

            // Main
            this.exportFileDialog.AutoUpgradeEnabled = true;
            this.exportFileDialog.AddExtension = true;
            // The resource string uses '#' where FileDialog.Filter expects '|'. Trimming removes a
            // leading or trailing bar, since a filter ending in '|' splits into an odd number of
            // parts and the setter throws ArgumentException.
            this.exportFileDialog.Filter = Strings.IDS_REGEXPORTFILEFILTER.Replace("#", "|").Trim('|');
            this.importFileDialog.AutoUpgradeEnabled = true;
            this.importFileDialog.AddExtension = true;
            this.importFileDialog.Filter = Strings.IDS_REGEXPORTFILEFILTER.Replace("#", "|").Trim('|');

            // Text
            this.ctlTextBoxPath.PlaceholderText = Strings.SearchPlacerholder;

            #region DPI Management
            // Scaling happens before any Images.Add below, so every image is added at the
            // device-sized dimensions.
            ConvertPixelsListImageToDPI(this.imageListTreeView);
            ConvertPixelsListImageToDPI(this.imageListListView);
            ConvertPixelsListImageToDPI(this.imageListNav);
            ConvertPixelsListImageToDPI(this.imageListNavDark);
            #endregion

            ctlListViewValues.BeforeApplyTheme += CtlListViewValues_BeforeApplyTheme;
            ctlListViewValues.AfterApplyTheme += CtlListViewValues_AfterApplyTheme;

            #region Navigation
            // Both navigation lists receive the same four roles in the same order (left, right,
            // chevron, top), so the ImageIndex values assigned below stay valid whichever list
            // toolStrip1 uses.
            this.imageListNav.Images.Add(Resources.ResourceIcons.leftwhite);
            this.imageListNav.Images.Add(Resources.ResourceIcons.rightwhite);
            this.imageListNav.Images.Add(Resources.ResourceIcons.chevronbottomblack);
            this.imageListNav.Images.Add(Resources.ResourceIcons.topwhite);

            this.imageListNavDark.Images.Add(Resources.ResourceIcons.leftdark);
            this.imageListNavDark.Images.Add(Resources.ResourceIcons.rightdark);
            this.imageListNavDark.Images.Add(Resources.ResourceIcons.chevronbottomwhite);
            this.imageListNavDark.Images.Add(Resources.ResourceIcons.topwhitedark);

            this.toolStrip1.ImageList = this.imageListNav;
            this.PreviousToolStripButton.ImageIndex = 0;
            this.NextToolStripButton.ImageIndex = 1;
            this.HistoryToolStripButton.ImageIndex = 2;
            this.TopToolStripButton.ImageIndex = 3;
            #endregion

            #region Tree
            // Insertion order fixes the indexes in imageListTreeView: desktop PC 0, open folder 1,
            // stack 2, network 3; reordering these lines shifts every one of them.
            imageListTreeView.Images.Add(RegeditSharp.Utils.ShellIcon.GetShellIcon(RegeditSharp.Utils.ShellIcon.SHSTOCKICONID.SIID_DESKTOPPC, RegeditSharp.Utils.ShellIcon.SHGSI.SHGSI_ICON | RegeditSharp.Utils.ShellIcon.SHGSI.SHGSI_SMALLICON));
            imageListTreeView.Images.Add(RegeditSharp.Utils.ShellIcon.GetShellIcon(RegeditSharp.Utils.ShellIcon.SHSTOCKICONID.SIID_FOLDEROPEN, RegeditSharp.Utils.ShellIcon.SHGSI.SHGSI_ICON | RegeditSharp.Utils.ShellIcon.SHGSI.SHGSI_SMALLICON));
            imageListTreeView.Images.Add(RegeditSharp.Utils.ShellIcon.GetShellIcon(RegeditSharp.Utils.ShellIcon.SHSTOCKICONID.SIID_STACK, RegeditSharp.Utils.ShellIcon.SHGSI.SHGSI_ICON | RegeditSharp.Utils.ShellIcon.SHGSI.SHGSI_SMALLICON));
            imageListTreeView.Images.Add(RegeditSharp.Utils.ShellIcon.GetShellIcon(RegeditSharp.Utils.ShellIcon.SHSTOCKICONID.SIID_MYNETWORK, RegeditSharp.Utils.ShellIcon.SHGSI.SHGSI_ICON | RegeditSharp.Utils.ShellIcon.SHGSI.SHGSI_SMALLICON));
            #endregion

            #region List
            // The icon is first built square at width x width from the resource, then resized to
            // the list's width x height. It lands at index 0, matching LVI_ICON_DATA, and the
            // string icon below lands at 1, matching LVI_ICON_STRING.
            Icon bConvertedIconData = ImageExtends.CreateIconAndChangeSize(new Icon(Resources.ResourceIcons.binary, new Size(imageListListView.ImageSize.Width, imageListListView.ImageSize.Width)), new Size(imageListListView.ImageSize.Width, imageListListView.ImageSize.Height));
            imageListListView.Images.Add(bConvertedIconData);
            Icon bConvertedIconString = ImageExtends.CreateIconAndChangeSize(new Icon(Resources.ResourceIcons._string, new Size(imageListListView.ImageSize.Width, imageListListView.ImageSize.Width)), new Size(imageListListView.ImageSize.Width, imageListListView.ImageSize.Height));
            imageListListView.Images.Add(bConvertedIconString);
            #endregion

            // Binding TextBox with list
            ctlTextBoxPath.AutoCompleteCustomSource = _AutoCompleteStringCollection;

            #region My VirtualTreeView paint handler
            // Indent of 16 logical pixels, which is 24 device pixels at 144 DPI.
            myVirtualTreeView1.Indent = LogicalToDeviceUnits(16);
            // Node text is stored on the node, while children, images and the selected image come
            // from callbacks; one function serves both image kinds.
            myVirtualTreeView1.IsTextUseCallback = false;
            myVirtualTreeView1.IsChildrenUseCallback = true;

            myVirtualTreeView1.IsImageUseCallback = true;
            myVirtualTreeView1.IsSelectedImageUseCallback = true;
            myVirtualTreeView1.DrawMode = TreeViewDrawMode.OwnerDrawText;
            myVirtualTreeView1.CallbackGetImage = myVirtualTreeView1.CallbackGetSelectedImage = TreeViewCallbackGetImage;
            myVirtualTreeView1.CallbackGetState = TreeViewCallbackGetState;
            myVirtualTreeView1.CallbackGetString = TreeViewCallbackGetString;
            myVirtualTreeView1.CallbackGetHasChildren = TreeViewCallbackGetHasChildren;
            // Adds the local root, whose Tag is 1, under the tree's root with fixed text
            // Constants.Computer.
            this.myVirtualTreeView1.RootNode.AddNodes(myVirtualTreeView1, new[] { _RootNodeComputer }, a => Constants.Computer, null, true);
            #endregion

            this.toolStrip1.Renderer.DisableRoundedEdges();

            this.SetTheme(ThemeUtils.CurrentTheme);
        }

        /// <summary>
        /// The tag is checked first: Tag 1 is the local root, and a tag equal to a network root's
        /// Tag is a network computer. For any other node, text that parses as a Guid, including the
        /// braced form such as a CLSID subkey name, selects SOFTWARE, and everything else keeps
        /// FOLDER.
        /// </summary>
        private int TreeViewCallbackGetImage(MyVirtualTreeNode node, nint tagHKEY)
        {
            TVIMAGELIST imageLIst = TVIMAGELIST.FOLDER;

            if (tagHKEY == this._RootNodeComputer.Tag)
            {
                imageLIst = TVIMAGELIST.MYCOMPUTER;
            }
            else
            {
                if (this._RootNetworkNodeComputers.Any(a => a.Value.Tag == tagHKEY))
                {
                    imageLIst = TVIMAGELIST.NETWORKCOMPUTER;
                }
                else if (Guid.TryParse(node.GetText(myVirtualTreeView1), out var _))
                {
                    imageLIst = TVIMAGELIST.SOFTWARE;
                }
            }

            return (int)imageLIst;
        }

        /// <summary>
        /// Maps a node to a state value: 0 for first-level nodes (no parent, or a parent whose
        /// _hitem is zero), 2 when IsFavorite matches the node's path, 1 otherwise.
        /// </summary>
        private int TreeViewCallbackGetState(MyVirtualTreeNode node, nint tagHKEY, MyVirtualTreeNode nodeParent, string pCurrentNodeText)
        {
            // The path is parent path, registry separator, node text. With a null parent it starts
            // with the separator, but that case returns 0 anyway because bIsFirstLevel is true.
            string vSubObservairFavorite = $"{nodeParent?.GetFullPath(this.myVirtualTreeView1, true)}{s_RegistrySeparator}{pCurrentNodeText}";
            bool bIsFirstLevel = nodeParent == null || nodeParent._hitem == IntPtr.Zero;
            int state = 0;
            if (!bIsFirstLevel)
            {

                if (IsFavorite(vSubObservairFavorite))
                {
                    state = 2; // Favorite
                }
                else
                {
                    state = 1;
                }

            }

            return state;
        }

        /// <summary>
        /// <list type="bullet">
        /// <item>Callback for getting node text</item>
        /// <item>Root: Computer</item>
        /// <item>HKEY: HKEY_CURRENT_USER</item>
        /// <item>Standard node: Software</item>
        /// </list>
        /// </summary>
        private string TreeViewCallbackGetString(MyVirtualTreeNode node, nint tagHKEY)
        {
            // The local root never touches the registry; its text is the constant.
            if (tagHKEY == this._RootNodeComputer.Tag)
            {
                return Constants.Computer;
            }

            try
            {
                // The node's root supplies the computer name: the root is loaded, its text is
                // read, and that text goes to FromHandle with the handle held in this node's tag.
                MyVirtualTreeNode vRootNode = node.GetRootNode(myVirtualTreeView1);
                vRootNode.LoadItem(myVirtualTreeView1);
                string vComputerName = vRootNode.GetText(myVirtualTreeView1);
                // The SafeRegistryHandle is created with ownsHandle false, so releasing it does
                // not close the key handle the tree keeps in the tag.
                return RegistryItemKey.FromHandle(new SafeRegistryHandle(tagHKEY, false), vComputerName).Name;
            }
            catch (Exception)
            {
                // Any exception while resolving the name ends as the localized error text rather
                // than propagating out of the callback.
                return Strings.Error;
            }
        }

        /// <summary>
        /// Both kinds of computer root always report children so they can be expanded; a key
        /// reports children only when its SubKeyCount is above zero.
        /// </summary>
        private bool TreeViewCallbackGetHasChildren(MyVirtualTreeNode node, nint tagHKEY)
        {
            if (tagHKEY == this._RootNodeComputer.Tag)
            {
                return true;
            }

            if (this._RootNetworkNodeComputers.Any(a => a.Value.Tag == tagHKEY))
            {
                return true;
            }

            string vComputerName = GetComputerName(node);
            try
            {
                if (tagHKEY != IntPtr.Zero)
                {
                    // A null RegistryItemKey makes the lifted comparison false, so such a key
                    // shows no expander; a zero tag and any caught exception also give false.
                    return RegistryItemKey.FromHandle(new SafeRegistryHandle(tagHKEY, false), vComputerName)?.SubKeyCount > 0;
                }
                return false;
            }
            catch (Exception)
            {
            }

            return false;
        }

        #region RenderInfo
        public void SetFont(Font font)
        {
            if (font != null)
            {
                this.ctlTextBoxPath.Font = font;
                // The top panel grows with the font: 34 logical pixels plus the font height beyond
                // 16. A font of height 20 gives 38 logical pixels, which is 57 device pixels at
                // 144 DPI.
                this.panel1.Size = new Size(this.panel1.Size.Width, LogicalToDeviceUnits(34 + (font.Height - 16)));
                this.myVirtualTreeView1.Font = font;
                this.ctlListViewValues.Font = font;
                this.ctlBreadcrumb.Font = font;
            }
        }
        #endregion

        /// <summary>
        /// The translator plugin is supposed to call this function when the language is being changed
        /// This would update the descriptions
        /// </summary>
        public void UpdateLanguage()
        {
            // After the string resources are applied again, the root text is reset
            // (GetComputerName on the local root returns the Computer constant) and the selection
            // handler runs again so the views show the new language.
            this.RESOURCE_STRINGS.EndInit();

            this._RootNodeComputer.SetText(this.TreeView, this.GetComputerName(this._RootNodeComputer));
            this.OnAfterSelectNode(this.SelectedNode);
        }



        /// <summary>
        /// Resolves a node's computer through its root. The local root yields the Computer
        /// constant, and a network root yields the name it was added under, found by matching
        /// _hitem. With no match, FirstOrDefault returns a default pair whose Key is null, so the
        /// result is null.
        /// </summary>
        public string GetComputerName(MyVirtualTreeNode e)
        {
            MyVirtualTreeView vView = myVirtualTreeView1;
            MyVirtualTreeNode vRoot = e.GetRootNode(vView);
            if (vRoot._hitem == this._RootNodeComputer._hitem) return Computer;
            var vKey = _RootNetworkNodeComputers.FirstOrDefault((a) => a.Value._hitem == vRoot._hitem).Key;
            if (vKey != null) return vKey;
            return null;
        }

        /// <summary>
        /// Maps a star size in device pixels to a resource id by upper bounds. 17 logical pixels
        /// give 17 at 96 DPI, so 29; 21 at 120 DPI, so 31; 34 at 192 DPI, so 33. Any size above 68
        /// falls back to 29, the same id as the smallest size.
        /// </summary>
        private int GetStarResourceId(int dpi)
        {
            int starResourceIdx = 29;

            if (dpi <= 17)
                return 29;
            if (dpi <= 21)
                return 31;
            if (dpi <= 26)
                return 32;
            if (dpi <= 34)
                return 33;
            if (dpi <= 42)
                return 34;
            if (dpi <= 52)
                return 35;
            if (dpi <= 68)
                return 36;
            return starResourceIdx;
        }

        private void CtlListViewValues_BeforeApplyTheme(object? sender, EventArgs e)
        {
        }

        /// <summary>
        /// Enabling checkboxes gives every item a state image slot; the star list built next then
        /// replaces the list view's state image list.
        /// </summary>
        private void CtlListViewValues_AfterApplyTheme(object? sender, EventArgs e)
        {
            ctlListViewValues.CheckBoxes = true;

            var hList = BuildImageListForStars();

            // A zero handle means neither source produced a list, and the control keeps its
            // current state images. Each removal shifts later images down one place: removing
            // index 1 four times drops original images 1 to 4, then index 2 drops original 6,
            // leaving originals 0, 5, 7 onward.
            if (hList != IntPtr.Zero)
            {
                // Remove basic unmatching items
                ImageList_Remove(hList, 1);
                ImageList_Remove(hList, 1);
                ImageList_Remove(hList, 1);
                ImageList_Remove(hList, 1);
                ImageList_Remove(hList, 2);

                ctlListViewValues.SetImageList(MyListView.LVSIL.STATE, hList);
            }
        }

        private void myVirtualTreeView1_AfterApplyTheme(object? sender, EventArgs? e)
        {
            // Same steps as the list view handler, but for the tree and with its own set of
            // removals.
            this.myVirtualTreeView1.CheckBoxes = true;
            var hList = BuildImageListForStars();

            // Removals shift later images down: index 1 twice drops originals 1 and 2, index 2
            // then drops original 4, and index 3 drops original 6. That leaves originals 0, 3, 5,
            // 7 onward.
            if (hList != IntPtr.Zero)
            {
                // Remove basic unmatching items
                ImageList_Remove(hList, 1);
                ImageList_Remove(hList, 1);
                ImageList_Remove(hList, 2);
                ImageList_Remove(hList, 3);

                myVirtualTreeView1.SetImageList(MyVirtualTreeView.TVSIL.STATE, hList);
            }
        }

        private IntPtr BuildImageListForStars()
        {
            // The star size is 17 logical pixels in device units, which picks the resource id. The
            // native list from shellstyle.dll is tried first, and only a zero handle leads to the
            // embedded bitmap route.
            int size = LogicalToDeviceUnits(17);

            int resize = GetStarResourceId(size);

            IntPtr hbarStars = GetImageListFromExeNative("shellstyle.dll", resize, 0, false);

            if (hbarStars == IntPtr.Zero)
            {
                // Use fallback from embedded resource
                string strTempFile = Path.GetTempFileName();
                string strFile = strTempFile + ".bmp";
                // The embedded bitmap's name is the same id with a Stars prefix, so id 31 reads
                // Stars31; a missing resource gives null from the as-cast.
                var vData = Resources.ResourceIcons.ResourceManager.GetObject($"Stars{resize}") as Bitmap;

                try
                {
                    vData.Save(strFile);
                    hbarStars = GetImageListFromFile(null, strFile, 0, false);
                }
                finally
                {
                    // This runs even when Save or the load throws, so neither the bitmap nor the
                    // empty file GetTempFileName made is left in the temp folder, and the exception
                    // still propagates to the theme handler.
                    File.Delete(strFile);
                    File.Delete(strTempFile);
                }
            }

            // Zero when neither route produced a list; both theme handlers check for that before
            // installing it.
            return hbarStars;
        }



        /// <summary>
        /// Fastest event to check if the visible item is in cache or not
        /// a cache will occurs instantly without InfoOnlyControl
        /// </summary>
        private void MyVirtualTreeView1_OnGetMoreText(object sender, MyVirtualTreeView.MyVirtualTreeViewMoreTextArgs e)
        {
            // The as-cast yields null when the sender is not a MyVirtualTreeView, and that null is
            // passed on to GetMoreInfoOnNode unchanged.
            MyVirtualTreeView vSender = sender as MyVirtualTreeView;
            this.GetMoreInfoOnNode(vSender, e);
        }
    }
}
