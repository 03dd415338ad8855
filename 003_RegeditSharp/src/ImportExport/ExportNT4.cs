/*
 * Writes registry keys and values as .reg text, starting with the "REGEDIT4" header and using
 * Latin-1 text; subclasses can change the header, the encoding and the line layout through virtual
 * members. WriteValue builds one line per value: the quoted or "@" name, then a type prefix and
 * data returned by a per-kind method. Strings stay quoted text and DWORDs become eight hex digits.
 * Other kinds become comma-separated hex byte lists that WriteBytesInHexa wraps into
 * backslash-continued lines. GetHexType maps the character inside "hex(x):" back to a value kind.
 */
using System.Linq;
using System.Text;
using RegeditSharp.Utils;
using static RegeditSharp.Models.RegistryItemKey;

namespace RegeditSharp.ImportExport;

public class ExportNT4 : IExport, IDisposable
{
	private const string TYPE_STRING = "";
	private const string TYPE_HEX = "hex:";
	private const string TYPE_DWORD = "dword:";
	private const string TYPE_REG_NONE = "hex(0):";
	private const string TYPE_REG_SZ = "hex(1):";
	private const string TYPE_REG_EXPAND_SZ = "hex(2):";
	private const string TYPE_REG_BINARY = "hex(3):";
	private const string TYPE_REG_DWORD_LE = "hex(4):";
	private const string TYPE_REG_DWORD_BE = "hex(5):";
	private const string TYPE_REG_LINK = "hex(6):";
	private const string TYPE_REG_MULTI_SZ = "hex(7):";
	private const string TYPE_REG_RESOURCE_LIST = "hex(8):";
	private const string TYPE_REG_RESOURCE_REQUIREMENTS_LIST = "hex(a):";
	private const string TYPE_QWORD = "hex(b):";

	private StreamWriter _Stream;

	internal virtual string Header => "REGEDIT4";
	internal virtual Encoding TextEncoding => Encoding.Latin1;

	public ExportNT4(Stream stream)
	{
		// TextEncoding is read through its virtual property here, so a subclass override already
		// decides how the StreamWriter encodes.
		_Stream = new StreamWriter(stream, TextEncoding);
	}

	public void Dispose()
	{
		_Stream?.Dispose();
	}
	public void WriteHeader()
	{
		_Stream.WriteLine(Header);
	}

	public void WriteEnd()
	{
		// WriteLine of a newline puts out two line breaks, so the file ends with an empty line
		// before the final flush.
		_Stream.WriteLine(Environment.NewLine);
		_Stream.Flush();
	}

	public void WriteKey(string pPath)
	{
		// Brackets inside the path are escaped so they cannot end the section header early: "A[1]"
		// becomes "[A\[1\]]", preceded by an empty line.
		_Stream.WriteLine($"\r\n[{pPath.Replace(@"[", @"\[").Replace(@"]", @"\]")}]");
	}
	private void WriteLine(params string[] array)
	{
		foreach (var item in array)
			_Stream.Write(item);
		_Stream.WriteLine();
	}

	public void WriteEndKey(string pPath)
	{
		_Stream.Flush();
	}

	public void WriteValue(string pName, Models.RegistryValueKindEx kind, object pVal)
	{
		string strLine = string.Empty;
		string strLineHeaderName;
		// The default value is written as @=; other names are quoted with backslashes and quotes
		// escaped, so a\"b becomes "a\\\"b"=.
		if (string.IsNullOrEmpty(pName))
			strLineHeaderName = @"@=";
		else
			strLineHeaderName = $"\"{pName.Replace(@"\", @"\\").Replace("\"", "\\\"")}\"=";

		// Example: name Foo gives the header "Foo"= of 6 characters, so cursorPos is 6 + 7 - 1 =
		// 12, the column the hex data is assumed to start at.
		int cursorPos = strLineHeaderName.Length + 7 - 1; // 7 is the 6 next charactere to make a tabulation + 1 
		switch (kind)
		{
			case Models.RegistryValueKindEx.String:
				strLine = WriteString(pName, kind, pVal, cursorPos);
				break;
			case Models.RegistryValueKindEx.MultiString:
				strLine = WriteMultiString(pName, kind, pVal, cursorPos);
				break;
			case Models.RegistryValueKindEx.ExpandString:
				strLine = WriteExpandString(pName, kind, pVal, cursorPos);
				break;
			case Models.RegistryValueKindEx.Binary:
				strLine = WriteBinary(pName, kind, pVal, cursorPos);
				break;
			case Models.RegistryValueKindEx.DWord:
				strLine = WriteDWORD(pName, kind, pVal, cursorPos);
				break;

			case Models.RegistryValueKindEx.DWordBigEndian:
				strLine = WriteDWORD_BE(pName, kind, pVal, cursorPos);
				break;

			case Models.RegistryValueKindEx.QWord:
				strLine = WriteQWORD(pName, kind, pVal, cursorPos);
				break;

			case Models.RegistryValueKindEx.None:
				strLine = WriteNone(pName, kind, pVal, cursorPos);
				break;
			case Models.RegistryValueKindEx.Unknown:
				throw new Exception(string.Format("how to handle that type {0}??", pName));

			default:
				strLine = WriteOtherType(pName, kind, pVal, cursorPos);
				break;
		}
		// The whole entry goes out as one WriteLine; a long byte list already carries its own
		// continuation line breaks.
		strLineHeaderName += strLine;
		_Stream.WriteLine(strLineHeaderName);
	}

	public virtual string WriteNone(string pName, Models.RegistryValueKindEx kind, object pVal, int iCurrentPos) => TYPE_REG_NONE + WriteBytesInHexa(pVal as byte[], iCurrentPos);

	public virtual string WriteString(string pName, Models.RegistryValueKindEx kind, object pVal, int iCurrentPos)
	{
		// Backslashes are doubled first and quotes escaped after, so the added escapes are not
		// doubled again; a null or non-string payload yields "".
		return $"\"{(pVal as string)?.Replace(@"\", @"\\").Replace("\"", "\\\"")}\"";
	}

	private byte[] PaddingMultiString => TextEncoding.GetBytes("\0\0");
	private byte[] PaddingMultiStringEmpty => TextEncoding.GetBytes("\0");
	private byte[] PaddingExpandString => TextEncoding.GetBytes("\0");

	public virtual string WriteMultiString(string pName, Models.RegistryValueKindEx kind, object pVal, int iCurrentPos)
	{
		byte[] bytes = null;
		bool bIsString = pVal is string[];
		if (!bIsString)
		{
			bytes = (byte[])pVal;
		}
		else
		{
			// Strings are joined with NUL separators and encoded with TextEncoding, so ["a","b"]
			// under Latin-1 gives bytes 61,00,62.
			bytes = TextEncoding.GetBytes(string.Join('\0', pVal as string[]));
		}
		// An empty list is followed by one NUL and a non-empty one by two, each encoded with
		// TextEncoding: ["a","b"] ends as 61,00,62,00,00.
		return TYPE_REG_MULTI_SZ + WriteBytesInHexa(bytes, iCurrentPos, bytes.Length == 0 ? PaddingMultiStringEmpty : PaddingMultiString);
	}

	public virtual string WriteExpandString(string pName, Models.RegistryValueKindEx kind, object pVal, int iCurrentPos)
	{
		byte[] bytes = null;
		bool bIsString = pVal is string;
		if (!bIsString)
		{
			bytes = (byte[])pVal;
		}
		else
		{ bytes = TextEncoding.GetBytes(pVal as string); }
		// One encoded NUL terminator follows the text; under Latin-1, "%X%" becomes 25,58,25,00.
		return TYPE_REG_EXPAND_SZ + WriteBytesInHexa(bytes, iCurrentPos, PaddingExpandString);
	}

	public virtual string WriteBinary(string pName, Models.RegistryValueKindEx kind, object pVal, int iCurrentPos)
	{
		byte[] bytes = (byte[])pVal;
		return TYPE_HEX + WriteBytesInHexa(bytes, iCurrentPos);
	}

	public virtual string WriteDWORD(string pName, Models.RegistryValueKindEx kind, object pVal, int iCurrentPos)
	{
		byte[] bytes = null;
		if (pVal is byte[] valBytes)
		{
			bytes = valBytes;
		}
		else if (pVal is long || pVal is ulong)
		{
			bytes = BitConverter.GetBytes(pVal is ulong u64Val ? u64Val : (ulong)(long)pVal);

		}
		else
		{
			bytes = BitConverter.GetBytes((uint)(int)pVal);
		}
		// BitConverter yields the low byte first on little-endian machines; reversing puts the
		// high byte first, so 0x12345678 becomes "dword:12345678".
		Array.Reverse(bytes);
		return TYPE_DWORD + $"{Convert.ToHexString(bytes)}";
	}

	public virtual string WriteDWORD_BE(string pName, Models.RegistryValueKindEx kind, object pVal, int iCurrentPos)
	{
		byte[] bytes = null;
		if (pVal is byte[] valBytes)
		{
			bytes = valBytes;
		}
		else if (pVal is long || pVal is ulong)
		{
			bytes = BitConverter.GetBytes(pVal is ulong u64Val ? u64Val : (ulong)(long)pVal);

		}
		else
		{
			bytes = BitConverter.GetBytes((uint)(int)pVal);
		}
		// Unlike WriteDWORD, the bytes keep BitConverter's order and are written as a hex(5) byte
		// list.
		return TYPE_REG_DWORD_BE + WriteBytesInHexa(bytes, iCurrentPos);
	}

	public virtual string WriteQWORD(string pName, Models.RegistryValueKindEx kind, object pVal, int iCurrentPos)
	{
		byte[] bytes = null;
		if (pVal is byte[] valBytes)
		{
			bytes = valBytes;
		}
		else if (pVal is int || pVal is uint)
		{
			bytes = BitConverter.GetBytes(pVal is uint u32Val ? u32Val : (uint)(int)pVal);
		}
		else
		{
			bytes = BitConverter.GetBytes((ulong)(long)pVal);
		}
		// Bytes are written in BitConverter order under hex(b); a long gives 8 bytes and an int or
		// uint gives 4.
		return TYPE_QWORD + WriteBytesInHexa(bytes, iCurrentPos);
	}

	public virtual string WriteOtherType(string pName, Models.RegistryValueKindEx kind, object pVal, int iCurrentPos)
	{
		byte[] bytes = (byte[])pVal;
		// The prefix carries the kind's numeric value in lowercase hex, so a kind value of 10
		// gives "hex(a):".
		return $"hex({((int)kind):x}):" + WriteBytesInHexa(bytes, iCurrentPos);
	}

	/// <summary>
	/// Layout limits: the first hex line fills up to column 79, and each continuation line holds 25
	/// bytes (75 characters plus the 2-space indent).
	/// </summary>
	public virtual int MaxWidthCols => 79;
	public virtual int MaxHexPerLine => 25;
	/// <summary>
	/// Each break is a comma, a backslash continuation marker, CRLF and a two-space indent.
	/// </summary>
	public virtual string HexLineSeparator => ",\\\r\n  ";
	private string WriteBytesInHexa(byte[] vBytes, int iCurrentPos, byte[] Padding = null)
	{
		StringBuilder result = new StringBuilder(vBytes?.Length ?? 0);
		// The padding is combined with the payload through Merge; when the payload is null, the
		// padding alone is written, and with neither present the result is empty.
		vBytes = vBytes?.Merge(Padding) ?? Padding;
		if (vBytes == null || vBytes.Length == 0)
		{
			return result.ToString();
		}

		// Each byte takes three columns ("XX,"), so the first line gets the free width over 3,
		// never less than one byte; from column 12 that is floor(67 / 3) = 22.
		int maxHexPerLine = Math.Max(1, (int)Math.Floor((MaxWidthCols - iCurrentPos) / 3.0));
		var theFirstFew = vBytes.Take(maxHexPerLine);
		string theFirstFewToString = $"{string.Join(',', theFirstFew.Select(b => b.ToString("X2")))}";
		if (vBytes.Length > maxHexPerLine)
		{
			theFirstFewToString += HexLineSeparator;
		}
		result.Append(theFirstFewToString);

		// The remaining bytes go out in groups of MaxHexPerLine: 30 bytes from column 12 give 22
		// on the first line and 8 on the next.
		if (vBytes.Length > maxHexPerLine)
		{
			result.Append(string.Join(HexLineSeparator,
										vBytes.Skip(maxHexPerLine)
											.Chunk(MaxHexPerLine)
											.Select(a => $"{string.Join(',', a.Select(b => b.ToString("X2")))}")));
		}
		return result.ToString();
	}

	/// <summary>
	/// Turns the character from a "hex(x):" prefix into a value kind; the out flag tells the caller
	/// that the DWORD data is big-endian.
	/// </summary>
	public static Models.RegistryValueKindEx GetHexType(char indice, out bool outIsBigEndian)
	{
		outIsBigEndian = false;
		var res = Models.RegistryValueKindEx.None;
		//read type char
		switch (indice)
		{
			case '0': //REG_NONE
				res = Models.RegistryValueKindEx.None;
				break;
			case '1': //REG_SZ
				res = Models.RegistryValueKindEx.String;
				break;
			case '2': //REG_EXPAND_SZ
				res = Models.RegistryValueKindEx.ExpandString;
				break;
			case '3': //REG_BINARY
				res = Models.RegistryValueKindEx.Binary;
				break;
			case '4': //REG_DWORD_LITTLE_ENDIAN
				res = Models.RegistryValueKindEx.DWord;
				break;
			case '5': //REG_DWORD_BIG_ENDIAN
				// Big-endian DWORDs share the DWord kind, so the byte order travels only in
				// outIsBigEndian.
				outIsBigEndian = true;
				res = Models.RegistryValueKindEx.DWord;
				break;
			case '7': //REG_MULTI_SZ
				res = Models.RegistryValueKindEx.MultiString;
				break;
			case '8': //?? REG_RESOURCE_LIST
				res = Models.RegistryValueKindEx.Unknown;
				break;
			case 'A':
			case 'a': //?? REG_RESOURCE_REQUIREMENTS_LIST
				res = Models.RegistryValueKindEx.Unknown;
				break;
			case 'B':
			case 'b': //https://learn.microsoft.com/en-us/windows/win32/api/winreg/nf-winreg-regsetvalueexw
				res = Models.RegistryValueKindEx.QWord;
				break;
			// Characters with no case of their own, such as '6' or '9', are treated as binary
			// data.
			default:
				res = Models.RegistryValueKindEx.Binary;
				break;
		}
		return res;
	}
}
