/*
 * Writes the "Windows Registry Editor Version 5.00" format, with UTF-16 text that the StreamWriter
 * prefixes with a byte-order mark.
 */
using System;
using System.Text;
using static RegeditSharp.Models.RegistryItemKey;

namespace RegeditSharp.ImportExport;

internal class ExportNT5 : ExportNT4
{
	public ExportNT5(Stream stream) : base(stream)
	{
	}

	/// <summary>
	/// Also doubles the NUL padding after multi-strings and expand-strings, since the padding is
	/// encoded with TextEncoding.
	/// </summary>
	internal override Encoding TextEncoding => Encoding.Unicode;
	internal override string Header => "Windows Registry Editor Version 5.00";
}
