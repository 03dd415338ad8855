/*
 * Serialises registry keys and values into one indented JSON document through a Utf8JsonWriter.
 * Callers open the root object with WriteHeader, then for each key call WriteKey, WriteValue per
 * value and WriteEndKey, and finish with WriteEnd; the writer keeps the nesting, so this order
 * must hold. Each key becomes an object named by its path, and each value becomes a two-element
 * array of kind name and data. The per-kind writers are virtual, and any value that does not have
 * the expected typed form is written as Base64 of its bytes.
 */
using System.Diagnostics;
using System.Text;
using System.Text.Json;

namespace RegeditSharp.ImportExport;

internal class ExportJSON : IExport, IDisposable
{
	Utf8JsonWriter _Stream;
	/// <summary>
	/// Process name, product version and the local time in sortable "s" form, for example "app
	/// 1.2.3 2024-05-01T13:45:00"; it is built again on each read.
	/// </summary>
	protected virtual string Header => $"{Process.GetCurrentProcess().ProcessName} {Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductVersion} {DateTime.Now:s}";
	protected virtual Encoding TextEncoding => Encoding.Latin1;
	public ExportJSON(Stream fileStream)
	{
		// The writer owns the output from here on, and Dispose releases it; Indented puts each
		// property and array item on its own line.
		_Stream = new Utf8JsonWriter(fileStream, new JsonWriterOptions() { Indented = true });
	}
	public void Dispose()
	{
		_Stream?.Dispose();
	}
	public void WriteHeader()
	{
		_Stream.WriteStartObject();
	}

	/// <summary>
	/// Writes the trailing comment and closes the object opened by WriteHeader.
	/// </summary>
	public void WriteEnd()
	{
		_Stream.WriteCommentValue(Header);
		_Stream.WriteEndObject();
	}

	public void WriteKey(string pPath)
	{
		_Stream.WriteStartObject(pPath);
	}
	public void WriteEndKey(string pPath)
	{
		// Closes the object opened by WriteKey, then flushes so each finished key reaches the
		// stream.
		_Stream.WriteEndObject();
		_Stream.Flush();
	}
	const string STR_Type = "Type";
	const string STR_Value = "Value";
	const string STR_Date = "Date";
	public void WriteValue(string pName, Models.RegistryValueKindEx kind, object pVal)
	{
		// The unnamed default value has an empty name, which would give an empty JSON property; it
		// is stored as "@" instead.
		if (string.IsNullOrEmpty(pName))
		{
			pName = "@";
		}
		// Shape per value: "Name": ["DWord", 5], with the kind's enum name first and the data
		// second.
		_Stream.WriteStartArray(pName);
		_Stream.WriteStringValue(kind.ToString());
		var strInputValue = STR_Value;
		switch (kind)
		{
			case Models.RegistryValueKindEx.String:
				WriteString(strInputValue, kind, pVal);
				break;
			case Models.RegistryValueKindEx.MultiString:
				WriteMultiString(strInputValue, kind, pVal);
				break;
			case Models.RegistryValueKindEx.ExpandString:
				WriteExpandString(strInputValue, kind, pVal);
				break;
			case Models.RegistryValueKindEx.Binary:
				WriteBinary(strInputValue, kind, pVal);
				break;
			case Models.RegistryValueKindEx.DWord:
				WriteDWORD(strInputValue, kind, pVal);
				break;
			case Models.RegistryValueKindEx.QWord:
				WriteQWORD(strInputValue, kind, pVal);
				break;

			case Models.RegistryValueKindEx.None:
				WriteNone(strInputValue, kind, pVal);
				break;
			case Models.RegistryValueKindEx.Unknown:
				throw new Exception(string.Format("how to handle that type {0}??", pName));

			default:
				WriteOtherType(strInputValue, kind, pVal);
				break;
		}
		_Stream.WriteEndArray();
	}

	public virtual void WriteNone(string pName, Models.RegistryValueKindEx kind, object pVal)
	{
		// A byte payload becomes a Base64 string; anything else is written through "as string", so
		// a non-string object comes out as JSON null.
		if (pVal is byte[] bytes)
		{
			bytes = pVal as byte[];
			_Stream.WriteBase64StringValue(bytes);
		}
		else
			_Stream.WriteStringValue(pVal as string);
	}

	public virtual void WriteString(string pName, Models.RegistryValueKindEx kind, object pVal)
	{
		_Stream.WriteStringValue(pVal as string);
	}

	private byte[] PaddingMultiString => TextEncoding.GetBytes("\0\0");
	private byte[] PaddingMultiStringEmpty => TextEncoding.GetBytes("\0");
	private byte[] PaddingExpandString => TextEncoding.GetBytes("\0");

	public virtual void WriteMultiString(string pName, Models.RegistryValueKindEx kind, object pVal)
	{
		// A string[] is written as a nested JSON array of strings; otherwise the payload must be a
		// byte[], or the cast throws.
		bool bIsString = pVal is string[];
		if (!bIsString)
		{
			byte[] bytes = (byte[])pVal;
			_Stream.WriteBase64StringValue(bytes);
			return;
		}
		_Stream.WriteStartArray();
		foreach (var item in pVal as string[])
		{
			_Stream.WriteStringValue(item);
		}
		_Stream.WriteEndArray();
	}

	public virtual void WriteExpandString(string pName, Models.RegistryValueKindEx kind, object pVal)
	{
		bool bIsString = pVal is string;
		if (!bIsString)
		{
			byte[] bytes = (byte[])pVal;
			_Stream.WriteBase64StringValue(bytes);
			return;
		}
		_Stream.WriteStringValue(pVal as string);
	}

	public virtual void WriteBinary(string pName, Models.RegistryValueKindEx kind, object pVal)
	{
		byte[] bytes = (byte[])pVal;
		_Stream.WriteBase64StringValue(bytes);
	}

	public virtual void WriteDWORD(string pName, Models.RegistryValueKindEx kind, object pVal)
	{
		// An int or uint is written as a number, and any other payload must be a byte[] written as
		// Base64.
		var bIsInt32 = pVal is int;
		if (!bIsInt32 && pVal is not uint)
		{
			byte[] bytes = (byte[])pVal;
			_Stream.WriteBase64StringValue(bytes);
			return;
		}
		// An int is reinterpreted as unsigned, so -1 is written as 4294967295, keeping the full
		// 32-bit pattern positive.
		uint u32Val = pVal is uint uVal ? uVal : (uint)(int)pVal;
		_Stream.WriteNumberValue(u32Val);
	}

	public virtual void WriteQWORD(string pName, Models.RegistryValueKindEx kind, object pVal)
	{
		bool bIsInt64 = pVal is long;
		if (!bIsInt64 && pVal is not ulong)
		{
			byte[] bytes = (byte[])pVal;
			_Stream.WriteBase64StringValue(bytes);
			return;
		}
		// Same reinterpretation at 64 bits: a long of -1 becomes 18446744073709551615.
		ulong u64val = pVal is ulong uVal ? uVal : (ulong)(long)pVal;
		_Stream.WriteNumberValue(u64val);
	}

	/// <summary>
	/// Kinds with no case of their own land here and are always written as Base64 bytes.
	/// </summary>
	public virtual void WriteOtherType(string pName, Models.RegistryValueKindEx kind, object pVal)
	{
		byte[] bytes = (byte[])pVal;
		_Stream.WriteBase64StringValue(bytes);
	}
}
