/*
 * Parses a Windows .reg text export and replays its keys and values into an ImportBuilder. The
 * header line selects the text encoding: Latin-1 for REGEDIT4 and UTF-16 for version 5.00. Import
 * then reads line by line. Bracketed lines set or delete the current key, and name=data lines
 * write or delete a value. Hex data ending in a backslash accumulates across continuation lines
 * before it is written. Each key or value operation first raises a cancellable event, and keys can
 * be relocated under DestinationPath.
 */
using RegeditSharp.Models;
using RegeditSharp.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;


namespace RegeditSharp.ImportExport
{
    internal class ImportNT : IImport
    {
        Stream _Stream;
        ImportBuilder? _ImportBuilder;
        Encoding? _CurrentEncoder;
        /// <summary>
        /// A handler's StopLoop sets this flag, and the Import loop checks it before each line.
        /// Import clears it at the start of every run.
        /// </summary>
        bool _CancelByEvent;
        /// <summary>
        /// Event data shared by all four events. Cancel skips only the current operation. StopLoop
        /// skips it as well and ends the import before the next line.
        /// </summary>
        public class ImportCancelEventArgs : CancelEventArgs
        {
            public string? Path { get; set; }
            public string? ValueName { get; set; }
            public bool StopLoop { get; set; }
        }
        // The events using the defined delegate.
        public event ImportCancelEventHandler? OnWriteKey;
        public event ImportCancelEventHandler? OnDeleteKey;
        public event ImportCancelEventHandler? OnWriteValue;
        public event ImportCancelEventHandler? OnDeleteValue;

        public delegate void ImportCancelEventHandler(object sender, ImportCancelEventArgs e);

        const int DefaultCopyBufferSize = 81920;

        /// <summary>
        /// Each format's header text and encoding are virtual, so a derived reader can accept other
        /// headers. TryGetEncoding tries the NT4 pair first.
        /// </summary>
        protected virtual string HeaderNT4 => "REGEDIT4";
        protected virtual Encoding TextEncodingNT4 => Encoding.Latin1;
        protected virtual string HeaderNT5 => "Windows Registry Editor Version 5.00";
        protected virtual Encoding TextEncodingNT5 => Encoding.Unicode;


        public ImportNT(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            _Stream = stream;
        }

        /// <summary>
        /// WriteKey, DeleteKey, DeleteValue and WriteValue follow one pattern. With a handler
        /// attached, they raise the event, check StopLoop before Cancel, and pass to the builder
        /// only when neither is set. With no handler, the call goes straight to the builder.
        /// </summary>
        public void WriteKey(string pFullName)
        {
            if (this.OnWriteKey != null)
            {
                ImportCancelEventArgs e = new ImportCancelEventArgs()
                {
                    Path = pFullName
                };
                this.OnWriteKey?.Invoke(this, e);
                if (e.StopLoop)
                {
                    _CancelByEvent = true;
                    return;
                }
                if (e.Cancel)
                {
                    return;
                }
            }
            this._ImportBuilder!.WriteKey(pFullName);
        }
        public void DeleteKey(string pFullName)
        {
            if (this.OnDeleteKey != null)
            {
                ImportCancelEventArgs e = new ImportCancelEventArgs()
                {
                    Path = pFullName
                };
                this.OnDeleteKey?.Invoke(this, e);
                if (e.StopLoop)
                {
                    _CancelByEvent = true;
                    return;
                }
                if (e.Cancel)
                {
                    return;
                }
            }
            this._ImportBuilder!.DeleteKey(pFullName);
        }
        public void DeleteValue(string pKeyFullPath, string valueName)
        {
            if (this.OnDeleteValue != null)
            {
                ImportCancelEventArgs e = new ImportCancelEventArgs()
                {
                    Path = pKeyFullPath,
                    ValueName = valueName,
                };
                this.OnDeleteValue?.Invoke(this, e);
                if (e.StopLoop)
                {
                    _CancelByEvent = true;
                    return;
                }
                if (e.Cancel)
                {
                    return;
                }
            }
            this._ImportBuilder!.DeleteValue(pKeyFullPath, valueName);
        }
        public void WriteValue(string pKeyFullName, string? valueName, RegistryValueKindEx kind, object pObject)
        {
            if (this.OnWriteValue != null)
            {
                ImportCancelEventArgs e = new ImportCancelEventArgs()
                {
                    Path = pKeyFullName,
                    ValueName = valueName == "@" ? string.Empty : valueName,
                };
                this.OnWriteValue?.Invoke(this, e);
                if (e.StopLoop)
                {
                    _CancelByEvent = true;
                    return;
                }
                if (e.Cancel)
                {
                    return;
                }
            }

            // Hex data typed as a string is decoded with the file's encoding; the final NUL (one
            // byte in Latin-1, two in UTF-16) is the terminator and dropped, and the Math.Max keeps
            // the count at or above zero for shorter arrays.
            if (pObject is byte[])
            {
                int terminator = _CurrentEncoder!.GetByteCount("\0");
                if (kind == RegistryValueKindEx.String || kind == RegistryValueKindEx.ExpandString)
                {
                    var tmp = (byte[])pObject;
                    pObject = _CurrentEncoder!.GetString(tmp, 0, Math.Max(0, tmp.Length - terminator));
                }
                else if (kind == RegistryValueKindEx.MultiString)
                {
                    var data = (byte[])pObject;
                    pObject = _CurrentEncoder!.GetString(data, 0, Math.Max(0, data.Length - terminator))
                        .Split('\0', StringSplitOptions.RemoveEmptyEntries);
                }
            }
            this._ImportBuilder!.WriteValue(pKeyFullName, valueName!, kind, pObject);
        }

        /// <summary>
        /// Decodes the first line as Latin-1 and, failing that, as UTF-16, comparing the trimmed
        /// line with each header case-insensitively. A UTF-16 file read as Latin-1 shows NUL
        /// characters between its letters, so it can only match the second test. StreamPosition
        /// marks where data starts after the header, and FirstKey seeks to it. The stream is set to
        /// 0 before each attempt and left wherever that reader stopped.
        /// </summary>
        bool TryGetEncoding(out Encoding? pEncoding, out long StreamPosition)
        {
            pEncoding = null;
            StreamPosition = 0;

            _Stream.Position = 0;
            using (var sr = new StreamReader(_Stream, TextEncodingNT4, detectEncodingFromByteOrderMarks: false, bufferSize: 1024, leaveOpen: true))
            {
                var line = sr.ReadLine();
                var sLine = line?.Trim();
                if (sLine != null && string.Compare(sLine, HeaderNT4, ignoreCase: true) == 0)
                {
                    pEncoding = TextEncodingNT4;
                    StreamPosition = Math.Min(_Stream.Length, line!.Length + Environment.NewLine.Length);
                }
            }
            if (pEncoding == null)
            {
                _Stream.Position = 0;
                using (var sr = new StreamReader(_Stream, TextEncodingNT5, detectEncodingFromByteOrderMarks: false, bufferSize: 1024, leaveOpen: true))
                {
                    var line = sr.ReadLine();
                    var sLine = line?.Trim();
                    if (sLine != null && string.Compare(sLine, HeaderNT5, ignoreCase: true) == 0)
                    {
                        pEncoding = TextEncodingNT5;
                        StreamPosition = line!.Length;
                    }
                }
            }

            return pEncoding != null;
        }

        /// <summary>
        /// Checks only the header. The position is reset to 0 because the readers in TryGetEncoding
        /// move it.
        /// </summary>
        public bool IsValid
        {
            get
            {
                bool retour = TryGetEncoding(out _, out _);
                _Stream.Position = 0;
                return retour;
            }
        }
        public string? DestinationPath { get; set; }
        /// <summary>
        /// Returns the first bracketed key after the header, with any leading - removed, or null
        /// when there is none. As a side effect it sets _CurrentEncoder, and it throws
        /// BadImageFormatException for an unknown header.
        /// </summary>
        public string? FirstKey
        {
            get
            {
                if (!TryGetEncoding(out this._CurrentEncoder, out long StreamPosition))
                {
                    throw new BadImageFormatException("Bad Header or Bad Encoding file");
                }
                string? sLine = null;
                using (var sr = new StreamReader(_Stream, this._CurrentEncoder!, detectEncodingFromByteOrderMarks: true, bufferSize: 1024, leaveOpen: true))
                {
                    // The seek comes after the reader is built but before its first read, so the
                    // reader's first buffer fill starts at StreamPosition.
                    _Stream.Seek(StreamPosition, SeekOrigin.Begin);
                    while ((sLine = sr.ReadLine()) != null)
                    {
                        if (TryReadKey(sLine, out string? sCurrentKey, out _))
                        {
                            return sCurrentKey;
                        }
                    }
                    return null;
                }
            }
        }
        public string? ValuesNames
        {
            get
            {
                if (!TryGetEncoding(out this._CurrentEncoder, out long StreamPosition))
                {
                    throw new BadImageFormatException("Bad Header or Bad Encoding file");
                }
                string? sLine = null;
                using (var sr = new StreamReader(_Stream, this._CurrentEncoder!, detectEncodingFromByteOrderMarks: true, bufferSize: 1024, leaveOpen: true))
                {
                    _Stream.Seek(StreamPosition, SeekOrigin.Begin);
                    while ((sLine = sr.ReadLine()) != null)
                    {
                        if (TryReadKey(sLine, out string? sCurrentKey, out _))
                        {
                            return sCurrentKey;
                        }
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Matches a whole line of the form [path], trimmed inside the brackets, and turns \[ and
        /// \] back into plain brackets. A leading - marks a deletion: [-HKEY_A\B] gives HKEY_A\B
        /// with bIsRemoveKey set to true.
        /// </summary>
        bool TryReadKey(string sLine, out string? sCurrentKey, out bool bIsRemoveKey)
        {
            sCurrentKey = null;
            bIsRemoveKey = false;
            var matchKey = regexKey.Match(sLine);
            if (matchKey.Success)
            {
                sCurrentKey = matchKey.Groups[1].Value.ToCharArray()
                    .AsSpan().ReplaceString("\\[".AsSpan(), "[".AsSpan())
                    .ReplaceString("\\]".AsSpan(), "]".AsSpan()).ToString();
                if (sCurrentKey.Length > 0 && sCurrentKey[0] == '-')
                {
                    bIsRemoveKey = true;
                    sCurrentKey = sCurrentKey[1..];
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Splits a value line into its name and the data text after the = that follows the name.
        /// Data of exactly - marks the value for deletion, as in "Name"=-.
        /// </summary>
        bool TryReadValue(string sLine, out string? sCurrentValue, out string? sCurrentData, out bool bIsRemoveValue)
        {
            sCurrentValue = null;
            sCurrentData = null;
            bIsRemoveValue = false;
            var matchValue = regexValue.Match(sLine);
            if (matchValue.Success)
            {
                // A quoted name has its escapes (\" and \\) turned back into plain characters; an
                // empty quoted name falls back to group 1, which is the quoted text itself.
                sCurrentValue = matchValue.Groups[2].Value.Length > 0 ? matchValue.Groups[2].Value.ToCharArray()
                    .AsSpan().Trim()
                    .EscapeString().ToString() : matchValue.Groups[1].Value;
                sCurrentData = matchValue.Groups[3].Value.Trim();
                bIsRemoveValue = sCurrentData == "-";
                return true;
            }
            return false;
        }

        /// <summary>
        /// regexValue takes either @ or a quoted name whose closing quote is not preceded by a
        /// backslash, so in "a\"b"=1 the name captured is a\"b. Group 3 is everything after the =.
        /// </summary>
        static Regex regexKey = new Regex(@"^\[\s*(.+?)\s*\]$", RegexOptions.Compiled);
        static Regex regexValue = new Regex(@"^(@|""(.*?(?<!\\))"")=(.*)", RegexOptions.Compiled);

        /// <summary>
        /// Validates the header, then reads every line with a StreamReader that owns the stream, so
        /// the stream is closed when Import returns. Each line is dispatched as a key, a value or a
        /// hex continuation row. Progress is reported after every line, including comments and
        /// blank lines.
        /// </summary>
        public void Import(ImportBuilder pImportBuilder, string? strInitialCurrentKey = null, Action<ImportProgression>? callbackProgression = null, CancellationToken token = default)
        {
            _CancelByEvent = false;
            if (pImportBuilder == null)
                throw new ArgumentNullException(nameof(pImportBuilder));

            if (!TryGetEncoding(out this._CurrentEncoder, out long StreamPosition))
            {
                throw new BadImageFormatException("Bad Header or Bad Encoding file");
            }

            this._ImportBuilder = pImportBuilder;
            _Stream.Position = 0;

            using (var sr = new StreamReader(_Stream, this._CurrentEncoder!))
            {
                // The reader reads the header line itself, whatever its encoding and line break,
                // so that the next line read is line 2.
                sr.ReadLine();

                string? sLine = null;
                bool bIsHex = false;
                bool bIsBigEndian = false;
                string? sCurrentKey = strInitialCurrentKey;
                string? sCurrentValue = null;
                string? sInitialCurrentKey = null;

                // Progress positions add each line's character count plus the Environment.NewLine
                // length to the position reached after the header. They therefore count
                // characters, not bytes.
                long CurrentPosition = _Stream.Position;
                long length = _Stream.Length;
                long newLineLength = Environment.NewLine.Length;

                // nbLine starts at 1 for the header, so the number in error messages is the line
                // number in the file.
                int nbLine = 1;
                List<byte> vbValue = new List<byte>();
                RegistryValueKindEx HexKind = RegistryValueKindEx.None;

                while (!_CancelByEvent && !token.IsCancellationRequested && (sLine = sr.ReadLine()) != null)
                {
                    nbLine++;
                    CurrentPosition += sLine.Length + newLineLength;
                    sLine = sLine.Trim();
                    // A blank line ends the current key's section. Values that follow it before a
                    // new key line are passed with no key.
                    if (sLine.Length == 0)
                    {
                        sCurrentKey = null;
                    }

                    // Lines starting with ; are comments. They are not parsed, but they still
                    // produce a progress report.
                    if (!sLine.StartsWith(';'))
                    {
                        // In continuation mode, each line is another row of comma-separated hex
                        // bytes appended to vbValue. When a row no longer ends in a backslash, the
                        // whole buffer is written with the kind from the value's first line, and
                        // vbValue is cleared.
                        if (bIsHex)
                        {
                            var hexRow = GetHexRow(sLine.AsSpan(), bIsBigEndian, out bIsHex);
                            if (hexRow == null)
                            {
                                throw new Exception($"Format de la valeur à la ligne {nbLine} invalide : '{sLine}'");
                            }

                            if (hexRow != null)
                                vbValue.AddRange(hexRow);
                            if (!bIsHex)
                            {
                                WriteValue(sCurrentKey, sCurrentValue, HexKind, vbValue?.ToArray()!);
                                vbValue.Clear();
                            }
                        }
                        else
                        {
                            if (TryReadKey(sLine, out string? key, out bool bRemoveKey))
                            {
                                sCurrentKey = key;
                                if (sInitialCurrentKey == null)
                                    sInitialCurrentKey = sCurrentKey;

                                // Moves keys under DestinationPath: the first key read is the root
                                // that gets replaced. For example, with a first key of HKEY_A\X
                                // and a destination of HKEY_B\Y, HKEY_A\X\Z becomes HKEY_B\Y\Z.
                                // A later key that is not that first key or under it keeps its path.
                                if (!string.IsNullOrEmpty(DestinationPath) && (sCurrentKey + "\\").StartsWith(sInitialCurrentKey + "\\", StringComparison.OrdinalIgnoreCase))
                                {
                                    sCurrentKey = DestinationPath + sCurrentKey![sInitialCurrentKey!.Length..];
                                }

                                if (bRemoveKey)
                                {
                                    DeleteKey(sCurrentKey);
                                }
                                else
                                {
                                    WriteKey(sCurrentKey);
                                }
                            }
                            else if (TryReadValue(sLine, out string? value, out string? data, out bool bRemoveValue))
                            {
                                sCurrentValue = value;
                                data = data!.Trim();

                                if (bRemoveValue)
                                {
                                    DeleteValue(sCurrentKey!, sCurrentValue!);
                                }
                                else
                                {
                                    // TryGetValue chooses the kind from the prefix of the data,
                                    // and data it does not recognise aborts the import with the
                                    // line number. A complete value is written at once. A hex
                                    // value whose first row ends in a backslash starts vbValue and
                                    // switches to continuation mode for the following lines.
                                    if (!TryGetValue(data!, out object? val, out HexKind, out bIsBigEndian, out bIsHex))
                                    {
                                        throw new Exception($"Format de la valeur à la ligne {nbLine} invalide : '{sLine}'");
                                    }

                                    if (val != null && !bIsHex)
                                    {
                                        if (!bIsHex)
                                        {
                                            WriteValue(sCurrentKey!, sCurrentValue!, HexKind, val);
                                        }
                                    }
                                    else if (bIsHex)
                                    {
                                        vbValue.AddRange((byte[])val!);
                                    }
                                }
                            }
                        }
                    }

                    if (callbackProgression != null)
                    {
                        ImportProgression p = new ImportProgression()
                        {
                            RegPath = sCurrentKey,
                            RegValue = sCurrentValue,
                            Position = CurrentPosition,
                            Length = length,
                        };
                        callbackProgression(p);
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches on how the data starts: a quote means a string, dword: a 32-bit number, and
        /// hex a byte list. Anything else, such as an unquoted word, returns false.
        /// </summary>
        bool TryGetValue(string psValueString, out object? outVal, out RegistryValueKindEx outKind, out bool outIsBigEndian, out bool outIsNewHexLineExpected)
        {
            bool bGetValue = true;
            outVal = null;
            outKind = RegistryValueKindEx.None;
            outIsNewHexLineExpected = false;
            outIsBigEndian = false;
            var vSpan = psValueString.ToCharArray().AsSpan();
            if (vSpan.StartsWith("\"".AsSpan()))
                outVal = GetString(vSpan, out outKind);
            else if (psValueString?.StartsWith("dword:", StringComparison.OrdinalIgnoreCase) == true)
                outVal = GetDWORD(vSpan, out outKind);
            else if (psValueString?.StartsWith("hex", StringComparison.OrdinalIgnoreCase) == true)
                outVal = GetHex(vSpan, out outKind, out outIsBigEndian, out outIsNewHexLineExpected);
            else
                bGetValue = false;
            return bGetValue;
        }

        string GetString(Span<char> vSpan, out RegistryValueKindEx outKind)
        {
            // Only the opening and closing quotes go, so an escaped quote that ends the text stays.
            var retour = ((ReadOnlySpan<char>)vSpan.Slice(1, Math.Max(0, vSpan.Length - 2))).EscapeString().ToString();
            outKind = RegistryValueKindEx.String;
            return retour;
        }

        /// <summary>
        /// Parses the part after the colon as hexadecimal, so dword:0000000a yields 10. If it does
        /// not parse, TryParse leaves the value at 0 and the kind is still DWord.
        /// </summary>
        uint GetDWORD(ReadOnlySpan<char> vSpan, out RegistryValueKindEx outKind)
        {
            var vEnumerator = vSpan.Split(':');
            vEnumerator.MoveNext();//type
            vEnumerator.MoveNext();//value
            uint.TryParse(vEnumerator.Current.Entry, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out uint value);
            uint retour = value;
            outKind = RegistryValueKindEx.DWord;
            return retour;
        }

        /// <summary>
        /// The part before the colon names the type. hex(2) splits on the parentheses into hex, 2
        /// and an empty entry, so the second entry supplies the type character 2. Plain hex has no
        /// second entry and passes NUL. ExportNT4.GetHexType maps that character to a kind and a
        /// byte order, and the text after the colon becomes the first row of bytes.
        /// </summary>
        byte[]? GetHex(ReadOnlySpan<char> vSpan, out RegistryValueKindEx outKind, out bool outIsBigEndian, out bool outIsNewHexLineExpected)
        {
            var retour = Array.Empty<byte>();
            outKind = RegistryValueKindEx.None;
            outIsNewHexLineExpected = false;
            outIsBigEndian = false;
            var vEnumerator = vSpan.Split(':');
            //type
            if (vEnumerator.MoveNext())
            {
                var item = vEnumerator.Current;
                var vEnumeratorType = item.Entry.Split('(', ')');
                char cType = '\0';
                if (vEnumeratorType.MoveNext() && vEnumeratorType.MoveNext())
                {
                    cType = vEnumeratorType.Current.Entry[0];
                }
                outKind = ExportNT4.GetHexType(cType, out outIsBigEndian);
            }
            //value
            if (vEnumerator.MoveNext())
            {
                retour = GetHexRow(vEnumerator.Current, outIsBigEndian, out outIsNewHexLineExpected);
            }
            return retour;
        }

        /// <summary>
        /// Parses one row of comma-separated hex bytes. Entries that are not a byte, such as the
        /// empty one after a trailing comma, are skipped. The exception is an entry starting with a
        /// backslash, which means the value continues on the next line and ends the row. For
        /// example, 01,ff,\ gives {0x01, 0xFF} with a continuation expected. The capacity estimate
        /// assumes three characters per byte, and for big-endian types the row's bytes are
        /// reversed.
        /// </summary>
        byte[] GetHexRow(ReadOnlySpan<char> vSpan, bool isBigEndian, out bool outIsNewHexLineExpected)
        {
            byte[]? retour = null;
            outIsNewHexLineExpected = false;
            var vEnumerator = vSpan.Split(',', StringSplitOptions.None);
            var lHex = new List<byte>((vSpan.Length + 1) / 3);
            while (vEnumerator.MoveNext())
            {
                var item = vEnumerator.Current.Entry;
                if (byte.TryParse(item, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out byte value))
                {
                    lHex.Add(value);
                }
                else
                {
                    //it's a new line when item == '\'
                    if (item.Length > 0 && item[0] == '\\')
                    {
                        outIsNewHexLineExpected = true;
                        break;
                    }
                }
            }
            if (isBigEndian)
            {
                retour = lHex.Reverse<byte>().ToArray();
            }
            else
            {
                retour = lHex.ToArray();
            }
            return retour;
        }

        public class JsonTokenEvent
        {
            public JsonTokenType Type { get; set; }
            public string? PropertyName { get; set; }
            public object? ObjectValue { get; set; }
            public Memory<byte> ObjectMemory { get; set; }
            public long Position { get; set; }
            public long MaxLength { get; set; }
        }
    }
}
