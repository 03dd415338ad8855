/*
 * Holds the state shared by the RegistryEditorForm parts: the path box, the value list and tree
 * controls, the context-menu items that UpdateContextMenuTreeView shows or hides, the export
 * dialog, the local and network computer nodes used when resolving paths, and the auto-complete
 * cache.
 */
using RegeditSharp.Controls;
using RegeditSharp.Utils;

namespace RegeditSharp
{
    public partial class RegistryEditorForm : UserControl
    {
        /// <summary>
        /// Parts last used to build suggestions; an empty value means nothing is cached and forces
        /// a rebuild.
        /// </summary>
        private String _LastCachePath = String.Empty;
        private RegeditSharp.Controls.MyTextBox ctlTextBoxPath;
        public MyListView ctlListViewValues;
        public MyVirtualTreeView myVirtualTreeView1;
        private ToolStripMenuItem JumpToGuidRootToolStripMenuItem;
        private ToolStripMenuItem ExpandToolStripMenuItem;
        private ToolStripMenuItem CollapseToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem NewToolStripMenuItem1;
        private ToolStripMenuItem DeleteToolStripMenuItem;
        private ToolStripMenuItem RenameToolStripMenuItem;
        private ToolStripMenuItem CopyKeyNameToolStripMenuItem;
        private ToolStripMenuItem ExportToolStripMenuItem;
        private ToolStripMenuItem PermissionsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripSeparator toolStripSeparator3;
        private SaveFileDialog exportFileDialog;
        private ToolStripMenuItem CutToolStripMenuItem;
        private ToolStripMenuItem CopyToolStripMenuItem;
        private ToolStripMenuItem PasteToolStripMenuItem;
        /// <summary>
        /// Its item handle marks the local computer node when path lookup decides whether the first
        /// child may be taken without a name match.
        /// </summary>
        public MyVirtualTreeNode _RootNodeComputer;
        /// <summary>
        /// Keyed by network computer name; ExpandTreeViewWithPath compares these keys ignoring case
        /// to decide whether a path already names a computer.
        /// </summary>
        public Dictionary<String, MyVirtualTreeNode> _RootNetworkNodeComputers;
        private MyAutoCompleteStringCollection _AutoCompleteStringCollection;
        private MyStringRegistryComparer _MyStringRegistryComparer = new MyStringRegistryComparer();
        /// <summary>
        /// Backslash, used both to split typed paths and to join suggestion paths.
        /// </summary>
        public static readonly Char s_RegistrySeparator = '\\';
        public MyVirtualTreeNode SelectedNode
        {
            get { return myVirtualTreeView1.SelectedNode; }
        }

        public MyVirtualTreeView TreeView
        {
            get
            {
                return myVirtualTreeView1;
            }

        }
    }
}
