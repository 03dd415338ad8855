/*
 * Holds shared static pieces for the registry control: precompiled regexes that split SID strings,
 * localized-text references, resource references and command lines into parts; a case-insensitive
 * icon cache keyed by extension; and the key path separator. It also nests a history entry, a name
 * comparer for tree nodes, and enums that number the import/export formats and the tree image-list
 * slots.
 */
using RegeditSharp.Controls;
using RegeditSharp.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using static RegeditSharp.RegistryForm;

namespace RegeditSharp
{
	public partial class RegistryForm : UserControl
	{
		private static readonly Guid GuidOpenFileDialog = Guid.Parse("ab7cce78-c7e8-4f9e-a771-0071224f012f");

		/// <summary>
		/// Matches whole strings such as "S-1-5-18": an S followed by one or more dash-and-digits
		/// groups.
		/// </summary>
		private static Regex regexSID = new Regex(@"^S(-\d+)+$", RegexOptions.IgnoreCase);
		private static Regex regexLocalizedText = new Regex(@"^@(.+?),-(\d+)", RegexOptions.IgnoreCase);
		private static Regex regexLocalizedTextINF = new Regex(@"^@(.+?),%([^;]+)%;(.+)", RegexOptions.IgnoreCase);
		/// <summary>
		/// Keys compare ignoring case, so ".TXT" and ".txt" share one cached icon.
		/// </summary>
		private static Dictionary<string, Icon> _ExtensionCacheIcon = new Dictionary<string, Icon>(StringComparer.InvariantCultureIgnoreCase);

		private static Regex regexMsResource = new Regex(@"@\{(.+?)\?ms-resource://.+?/.+?/(.+?)\}");
		private static Regex regexFileResource = new Regex(@"^(\w+\.\w+)#(\d+)$");
		private static Regex regexProtocolResource = new Regex(@"^(\w+)://.+");
		/// <summary>
		/// Lazy matching stops at the first .exe or .dll followed by whitespace or the end, so
		/// "C:\a\b.exe /x" matches "C:\a\b.exe".
		/// </summary>
		private static Regex regexParseCommandLine = new Regex(@"^\w:.+?\.(exe|dll)(?=\s|$)", RegexOptions.IgnoreCase);
		private static Regex regexParseWeirdPath = new Regex(@"^\w:\|", RegexOptions.IgnoreCase);

		public static readonly char s_RegistrySeparator = '\\';

		internal class OneHistory
		{
			public string FullPath { get; set; }
			public int ImageIndex { get; set; }
		}

		private string GetNodeText(MyVirtualTreeNode node)
		{
			return node.GetText(TreeView);
		}

		public class NodeSorter : IComparer
		{
			/// <summary>
			/// Compare the Node values by name
			/// </summary>
			/// <param name="x">The X Node</param>
			/// <param name="y">The Y Node</param>
			/// <returns>The ordering of the two node names</returns>
			public int Compare(object x, object y)
			{
				var uX = x as TreeNode;
				var uY = y as TreeNode;

				// Ignores case under the current culture, so "alpha" and "Alpha" compare equal.
				return String.Compare(uX.Text, uY.Text, StringComparison.CurrentCultureIgnoreCase);
			}
		}

		private enum ImportExportType
		{
			FILE_TYPE_REGEDIT5 = 1,
			FILE_TYPE_REGEDT32 = 2,
			FILE_TYPE_TEXT = 3,
			FILE_TYPE_REGEDIT4 = 4,
			FILE_TYPE_STREAM = 5,
		}

		private enum TVIMAGELIST
		{
			MYCOMPUTER = 0,
			FOLDER = 1,
			SOFTWARE = 2,
			NETWORKCOMPUTER = 3
		}
	}
}
