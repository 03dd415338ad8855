/*
 * Reads a registry export written as JSON and replays it into an ImportBuilder one token at a
 * time, without loading the whole document. DeserializeStepByStep pulls bytes from the stream into
 * a pooled buffer, runs Utf8JsonReader over them and passes each token to a callback as a
 * JsonTokenEvent. The callback in Import tracks object and array depth. Top-level property names
 * that begin with HKEY become keys, names one object deeper become value names, and each value is
 * a two-element array of a kind name and its data. WriteKey and WriteProperty forward to the
 * builder that Import stores, so they depend on Import having run first.
 */
using RegeditSharp.Models;
using RegeditSharp.Utils;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;

namespace RegeditSharp.ImportExport
{
    internal class ImportJSON : IImport
    {
        Stream _Stream;
        ImportBuilder? _ImportBuilder;

        /// <summary>
        /// This is the upper bound for the first pooled buffer. A shorter stream gets a buffer
        /// sized to its length, and the buffer doubles only when a single token does not fit.
        /// </summary>
        const int DefaultCopyBufferSize = 81920;

        public ImportJSON(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            _Stream = stream;
        }

        public void WriteKey(string pFullName)
        {
            _ImportBuilder!.WriteKey(pFullName);
        }
        public void WriteProperty(string pKeyFullName, string propName, RegistryValueKindEx kind, object pObject)
        {
            // Data for any kind other than String and ExpandString that arrives as JSON text is
            // read as Base64 and becomes a byte array. Numbers and string lists pass through
            // unchanged.
            if (pObject is string && kind != RegistryValueKindEx.String && kind != RegistryValueKindEx.ExpandString)
            {
                pObject = Convert.FromBase64String((string)pObject);
            }
            _ImportBuilder!.WriteValue(pKeyFullName, propName, kind, pObject);
        }

        public void Import(ImportBuilder pImportBuilder, string? strInitialCurrentKey = null, Action<ImportProgression>? callbackProgression = null, CancellationToken token = default)
        {
            if (pImportBuilder == null)
                throw new ArgumentNullException(nameof(pImportBuilder));

            this._ImportBuilder = pImportBuilder;

            // levelObject 1 is the root object that holds keys, and 2 is a key's object that holds
            // values. levelArray 1 is a value's [kind, data] pair, and 2 is a nested string list
            // for multi-string data.
            int levelObject = 0;
            int levelArray = 0;
            List<object> currentArray = new List<object>();
            List<object> currentArrayValue = new List<object>();

            string? sCurrentKey = null;
            string? sCurrentProperty = null;

            DeserializeStepByStep(_Stream, (e) =>
            {
                switch (e.Type)
                {
                    case JsonTokenType.StartObject: levelObject++; break;
                    // Leaving any object clears the current key. The next key comes from the next
                    // HKEY property name.
                    case JsonTokenType.EndObject: levelObject--; sCurrentKey = null; break;
                    case JsonTokenType.StartArray:
                        levelArray++;
                        if (levelArray == 1)
                            currentArray.Clear();
                        else if (levelArray > 1)
                        {
                            // A nested array reuses the single currentArrayValue list. The list is
                            // emptied, added as an element of the pair, and then filled by the
                            // level-2 tokens below.
                            currentArrayValue.Clear();
                            currentArray.Add(currentArrayValue);
                        }
                        break;
                    case JsonTokenType.EndArray:
                        levelArray--;
                        // When the outer array closes, its first element must parse as a
                        // RegistryValueKindEx name, or the pair is dropped. For example, ["DWord",
                        // 10] writes the uint 10 as DWord. ["String", ["a","b"]] is written as
                        // MultiString with {"a","b"}, whatever kind was named.
                        if (levelArray == 0 && Enum.TryParse(currentArray.FirstOrDefault() as string, out RegistryValueKindEx kind))
                        {
                            object value = currentArray[1];
                            if (currentArray[1] is List<object>)
                            {
                                kind = RegistryValueKindEx.MultiString;
                                value = ((List<object>)value).Cast<string>().ToArray();
                            }

                            WriteProperty(sCurrentKey, sCurrentProperty, kind, value);
                            sCurrentProperty = null;
                        }
                        break;
                }

                // Scalar tokens are collected after the switch has updated the depths, and array
                // boundaries are excluded. Level 1 therefore gathers the pair, and level 2 gathers
                // the strings of a multi-string list.
                if (levelArray == 1 && e.Type != JsonTokenType.StartArray && e.Type != JsonTokenType.EndArray)
                {
                    currentArray.Add(e.ObjectValue);
                }
                else if (levelArray == 2 && e.Type != JsonTokenType.StartArray && e.Type != JsonTokenType.EndArray)
                {
                    currentArrayValue.Add(e.ObjectValue);
                }
                else if (levelObject == 1 && e.Type == JsonTokenType.PropertyName)
                {
                    sCurrentKey = e.PropertyName;
                    // The null-conditional result is negated and compared with true. A name that
                    // does not start with HKEY (case-insensitive) leaves sCurrentKey null and
                    // creates no key. A name such as HKEY_CURRENT_USER\Software is written as a
                    // key at once.
                    if (!sCurrentKey?.StartsWith("HKEY", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        sCurrentKey = null;
                    }
                    else if (sCurrentKey != null)
                    {
                        WriteKey(e.PropertyName!);
                    }
                }
                else if (levelObject == 2 && e.Type == JsonTokenType.PropertyName)
                {
                    sCurrentProperty = e.PropertyName;
                }

                // Progress is reported for every token, with the absolute byte position and the
                // stream length computed in DeserializeStepByStep.
                callbackProgression?.Invoke(new()
                {
                    RegPath = sCurrentKey,
                    RegValue = sCurrentProperty,
                    Position = e.Position,
                    Length = e.MaxLength,
                });

            }, token);
        }

        /// <summary>
        /// Streams the JSON through a resumable Utf8JsonReader. When Read returns false, the unread
        /// tail of the buffer moves to its start, more bytes are appended after it, and a new
        /// reader continues from CurrentState. The loop ends on cancellation, or once a reader has
        /// been built over a block marked final.
        /// </summary>
        void DeserializeStepByStep(Stream stream, Action<JsonTokenEvent> cb, CancellationToken token)
        {
            var arrayPool = ArrayPool<byte>.Shared;
            byte[] bufferCopy = arrayPool.Rent((int)Math.Min(DefaultCopyBufferSize, stream.Length));
            int iSizeRead = stream.Read(bufferCopy);

            JsonReaderState state = new JsonReaderState(new JsonReaderOptions
            {
                AllowTrailingCommas = true,
                CommentHandling = JsonCommentHandling.Skip
            });
            Utf8JsonReader reader = new Utf8JsonReader(bufferCopy.AsSpan(0, iSizeRead), false, state);

            long iMaxLength = 0;
            // Length is read inside a try, so a stream that cannot report it leaves the progress
            // length at zero.
            try { iMaxLength = stream.Length; }
            catch (Exception) { }
            long iPosInFile = 0;
            // iPosInFile counts the bytes consumed by earlier readers, and iReaderConsumed counts
            // those of the current one, so Position is an absolute offset. For example, if the
            // first reader consumed 81900 of 81920 bytes, the 20 left are carried over and later
            // positions start from 81900.
            long iReaderConsumed = 0;

            while (!token.IsCancellationRequested && (!reader.IsFinalBlock))
            {
                if (!reader.Read())
                {
                    // read Json
                    int iRead;
                    if (reader.BytesConsumed < iSizeRead)
                    {
                        var sp = bufferCopy.AsSpan((int)reader.BytesConsumed, iSizeRead - (int)reader.BytesConsumed);
                        // If the leftover fills the whole buffer, one token is larger than the
                        // buffer, so the buffer is doubled before more is read.
                        if (sp.Length == bufferCopy.Length)
                        {
                            arrayPool.ResizeBufferFromPool(ref bufferCopy, bufferCopy.Length * 2);
                        }
                        sp.CopyTo(bufferCopy);
                        iRead = stream.Read(bufferCopy.AsSpan(sp.Length));
                        iSizeRead = sp.Length + iRead;
                    }
                    else
                    {
                        iRead = stream.Read(bufferCopy);
                        iSizeRead = iRead;
                    }
                    // A read of zero bytes marks the new block as final, which lets the reader
                    // complete the last token.
                    reader = new Utf8JsonReader(bufferCopy.AsSpan(0, iSizeRead), iRead == 0, reader.CurrentState);
                    iPosInFile += iReaderConsumed;
                    iReaderConsumed = 0;
                }
                else
                {
                    iReaderConsumed = reader.BytesConsumed;

                    object? oValue = null;
                    switch (reader.TokenType)
                    {
                        case JsonTokenType.String: oValue = reader.GetString(); break;
                        case JsonTokenType.Number:
                            // A JSON number becomes a uint when it fits in 32 bits and a ulong
                            // otherwise. Negative or fractional numbers leave ObjectValue null.
                            if (reader.TryGetUInt64(out ulong ul))
                            {
                                oValue = ul;
                                if (ul <= uint.MaxValue)
                                    oValue = (uint)ul;
                            }
                            else if (reader.TryGetUInt32(out uint ui))
                            {
                                oValue = ui;
                            }

                            break;
                    }
                    // ObjectMemory points at the token's raw bytes inside the pooled buffer. It
                    // holds only until the buffer is refilled, resized or returned.
                    Memory<byte> memMore = bufferCopy.AsMemory((int)reader.TokenStartIndex, (int)(reader.BytesConsumed - reader.TokenStartIndex));

                    cb(new JsonTokenEvent()
                    {
                        Type = reader.TokenType,
                        PropertyName = reader.TokenType == JsonTokenType.PropertyName ? reader.GetString() : null,
                        ObjectValue = oValue,
                        ObjectMemory = memMore,
                        Position = iReaderConsumed + iPosInFile,
                        MaxLength = iMaxLength,
                    });
                }
            }

            arrayPool.Return(bufferCopy, false);
        }


        /// <summary>
        /// Carries one token from DeserializeStepByStep to the callback in Import. Position and
        /// MaxLength feed the progress report.
        /// </summary>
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
