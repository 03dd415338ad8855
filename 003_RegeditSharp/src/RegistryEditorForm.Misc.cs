/*
 * Holds the shared static patterns and small helper types for the registry editor control. The
 * regular expressions recognise security identifiers, localized-string references, resource
 * strings, protocol URLs and executable paths inside command lines. An icon cache is keyed by file
 * extension. A comparer orders tree nodes by their text.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Tracing;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Net.Security;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Security.Principal;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using RegeditSharp.Controls;
using RegeditSharp.Models;

namespace RegeditSharp
{
    public partial class RegistryEditorForm : UserControl
    {
        //GUID to OpenFileDialog for Import and Export to remember path
        private static readonly Guid GuidOpenFileDialog = Guid.Parse("ab7cce78-c7e8-4f9e-a771-0071224f012f");
        #region regEx

        /// <summary>
        /// Anchored at both ends, so "S-1-5-18" matches but "S-1-5-" does not.
        /// </summary>
        private static readonly Regex regexSID = new Regex(@"^S(-\d+)+$", RegexOptions.IgnoreCase);
        private static readonly Regex regexLocalizedText = new Regex(@"^@(.+?),-(\d+)", RegexOptions.IgnoreCase);
        private static readonly Regex regexLocalizedTextINF = new Regex(@"^@(.+?),%([^;]+)%;(.+)", RegexOptions.IgnoreCase);

        /// <summary>
        /// Keys ignore case, so ".TXT" and ".txt" share one entry, and the static cache is shared
        /// by every instance.
        /// </summary>
        private static readonly Dictionary<string, Icon> _ExtensionCacheIcon = new Dictionary<string, Icon>(StringComparer.InvariantCultureIgnoreCase);

        #endregion
        private string ff(MyVirtualTreeNode a)
        {
            return a.GetText(TreeView);
        }

        internal class OneHistory
        {
            public string FullPath { get; set; }
            public int ImageIndex { get; set; }
        }

        public class NodeSorter : IComparer
        {
            public int Compare(object x, object y)
            {
                var treeNode1 = x as TreeNode;
                var treeNode2 = y as TreeNode;
                // Both arguments must be TreeNode, otherwise the Text access throws; the
                // comparison is culture-aware and ignores case.
                return string.Compare(treeNode1.Text, treeNode2.Text, StringComparison.CurrentCultureIgnoreCase);
            }
        }

        public static readonly char s_RegistrySeparator = '\\';

        private static Regex regexMsResource = new Regex(@"@\{(.+?)\?ms-resource://.+?/.+?/(.+?)\}");
        private static Regex regexFileResource = new Regex(@"^(\w+\.\w+)#(\d+)$");
        private static Regex regexProtocolResource = new Regex(@"^(\w+)://.+");

        /// <summary>
        /// For "C:\a\b.exe -x", this matches "C:\a\b.exe" and excludes the arguments.
        /// </summary>
        private static Regex regexParseCommandLine = new Regex(@"^\w:.+?\.(exe|dll)(?=\s|$)", RegexOptions.IgnoreCase);
        private static Regex regexParseWeirdPath = new Regex(@"^\w:\|", RegexOptions.IgnoreCase);

        private enum ImportExportType { FILE_TYPE_REGEDIT5 = 1
                                            , FILE_TYPE_REGEDT32 = 2
                                            , FILE_TYPE_TEXT = 3
                                            , FILE_TYPE_REGEDIT4 = 4
                                            , FILE_TYPE_STREAM = 5
                                            }

        private enum TVIMAGELIST { MYCOMPUTER, FOLDER, SOFTWARE, NETWORKCOMPUTER}
    }
}
