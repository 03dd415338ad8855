/*
 * Checks the registry file import and export round trip, and the import's parsing rules, on the
 * scratch registry. MakeBranch writes a branch that covers each value kind, escaped and accented
 * names, and a nested key. ReadBranch flattens that branch into a sorted map from paths to kind
 * and data. A branch that is written, exported, deleted and then imported can therefore be
 * compared entry for entry with what was written. ImportText sends hand-written version 5 text
 * through the same import path to test continuation rows, escaped names, deletions and error
 * reporting.
 */
using System.Text;
using Microsoft.Win32;
using RegeditSharp.ImportExport;

namespace RegeditSharp.Tests;

public class ImportExportTests : ScratchTest
{
    private const string Branch = @"Software\ImportExportTests\Branch";
    private const string FullBranch = @"HKEY_CURRENT_USER\" + Branch;

    private static void MakeBranch()
    {
        using var key = Registry.CurrentUser.CreateSubKey(Branch);
        key.SetValue("", "default data");
        key.SetValue("plain", "text");
        key.SetValue("command", "\"C:\\app.exe\" \"%1\"");
        // This name holds a quote, a backslash and an accented letter, and the data holds quotes,
        // backslashes and accents, so the export must handle both escaping and its character set.
        key.SetValue("q\"uote back\\slash clé", "say \"hi\" C:\\dir\\ à l'été");
        key.SetValue("expand", @"%HOME%\x", RegistryValueKind.ExpandString);
        key.SetValue("multi", new[] { "a", "b c", "dé" }, RegistryValueKind.MultiString);
        // These are seventy bytes whose values wrap as the cast truncates: i = 37 gives 259, which
        // is stored as 3.
        key.SetValue("binary", Enumerable.Range(0, 70).Select(i => (byte)(i * 7)).ToArray(), RegistryValueKind.Binary);
        // 0xFFFFFFFE does not fit in an int, so unchecked turns it into -2; the DWORD keeps the
        // same 32 bits.
        key.SetValue("dword", unchecked((int)0xFFFFFFFE), RegistryValueKind.DWord);
        key.SetValue("qword", 0x123456789ABCDEF0, RegistryValueKind.QWord);
        key.SetValue("small qword", 5L, RegistryValueKind.QWord);
        using var grand = key.CreateSubKey(@"Child\Grand Clé");
        grand.SetValue("deep", 42, RegistryValueKind.DWord);
    }

    /// <summary>
    /// Every key below the branch with each value's kind and data, as the runtime reads them.
    /// </summary>
    private static SortedDictionary<string, string> ReadBranch()
    {
        var result = new SortedDictionary<string, string>();
        void Read(RegistryKey key, string path)
        {
            // Every key is recorded even when it has no values, so an empty key such as Child must
            // also come back after the import.
            result[path] = "";
            foreach (var name in key.GetValueNames())
            {
                // Without expansion, %HOME% stays literal, so the expand string is compared by its
                // stored text.
                object value = key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                // Bytes become dashed hex and multi-strings are joined by bars, so the map's
                // values compare as plain strings.
                string data = value switch { byte[] b => BitConverter.ToString(b), string[] s => string.Join("|", s), _ => value.ToString() };
                result[path + ":" + name] = key.GetValueKind(name) + "=" + data;
            }
            foreach (var sub in key.GetSubKeyNames())
                using (var child = key.OpenSubKey(sub)) Read(child, path + "\\" + sub);
        }
        using (var root = Registry.CurrentUser.OpenSubKey(Branch)) Read(root, "");
        return result;
    }

    [Theory]
    [InlineData("reg5")]
    [InlineData("reg4")]
    [InlineData("json")]
    public void ABranchExportedAndDeletedIsRestoredByItsImport(string format)
    {
        MakeBranch();
        var written = ReadBranch();
        string file = Path.Combine(Folder, "branch." + format);
        using (var stream = File.Create(file))
        using (var export = (IDisposable)(format == "reg5" ? new ExportNT5(stream) : format == "reg4" ? new ExportNT4(stream) : new ExportJSON(stream)))
            ExportService.ExportReg((IExport)export, FullBranch);
        Registry.CurrentUser.DeleteSubKeyTree(Branch);

        using (var stream = File.OpenRead(file))
            (format == "json" ? new ImportJSON(stream) : (IImport)new ImportNT(stream)).Import(new ImportBuilder());

        Assert.Equal(written, ReadBranch());
        // JSON has no header line to check; reg5 is read as UTF-16 and reg4 with code page 28591
        // before their first lines are checked.
        if (format != "json")
            Assert.StartsWith(format == "reg5" ? "Windows Registry Editor Version 5.00" : "REGEDIT4", File.ReadAllText(file, format == "reg5" ? Encoding.Unicode : Encoding.GetEncoding(28591)));
    }

    private static void ImportText(string text)
    {
        using var stream = new MemoryStream(Encoding.Unicode.GetBytes(text));
        new ImportNT(stream).Import(new ImportBuilder());
    }

    [Fact]
    public void HexRowsContinueEscapedNamesReadBackAndMinusEntriesDelete()
    {
        using (var key = Registry.CurrentUser.CreateSubKey(@"Software\ImportExportTests\Rules\Gone"))
            key.SetValue("x", 1);
        using (var key = Registry.CurrentUser.CreateSubKey(@"Software\ImportExportTests\Rules"))
            key.SetValue("old", "value");

        // The hex value spans three lines joined by trailing backslashes, and the name's doubled
        // backslashes are escapes. "old"=- deletes that value, and the bracketed minus line
        // deletes the Gone key.
        ImportText("Windows Registry Editor Version 5.00\r\n\r\n" +
            "[HKEY_CURRENT_USER\\Software\\ImportExportTests\\Rules]\r\n" +
            "\"hex\"=hex:01,02,\\\r\n  03,04,\\\r\n  05\r\n" +
            "\"big\"=hex(5):00,00,01,00\r\n" +
            "\"C:\\\\dir\\\\a.exe\"=\"x\"\r\n" +
            "\"old\"=-\r\n\r\n" +
            "[-HKEY_CURRENT_USER\\Software\\ImportExportTests\\Rules\\Gone]\r\n");

        using var rules = Registry.CurrentUser.OpenSubKey(@"Software\ImportExportTests\Rules");
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, rules.GetValue("hex"));
        // Kind 5 takes its bytes most significant first, so 00 00 01 00 reads as 0x100, which is
        // 256.
        Assert.Equal(256, rules.GetValue("big"));
        Assert.Equal("x", rules.GetValue(@"C:\dir\a.exe"));
        Assert.Null(rules.GetValue("old"));
        Assert.Empty(rules.GetSubKeyNames());
    }

    [Fact]
    public void AMalformedLineIsReportedWithItsNumberAndAnEmptyFileIsRefused()
    {
        var error = Assert.ThrowsAny<Exception>(() => ImportText("Windows Registry Editor Version 5.00\r\n\r\n" +
            "[HKEY_CURRENT_USER\\Software\\ImportExportTests\\Malformed]\r\n\"fine\"=\"yes\"\r\n\"bad\"=nonsense\r\n"));
        // The bad entry is on the fifth line of the text: header, blank line, key, fine value, bad
        // value.
        Assert.Contains(" 5 ", error.Message);
        // Text with no header at all is refused with BadImageFormatException.
        Assert.Throws<BadImageFormatException>(() => ImportText(""));
    }
}
