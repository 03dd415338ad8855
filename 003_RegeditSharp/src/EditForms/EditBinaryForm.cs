using System.Globalization;
using RegeditSharp.Models;
using RegeditSharp.Resources;

namespace RegeditSharp.EditForms;

/// <summary>
/// Edits the bytes of any value, as pairs of hexadecimal digits; they are written back raw in the
/// value's own kind.
/// </summary>
public class EditBinaryForm : EditValueForm
{
    private readonly TextBox _Data;

    public EditBinaryForm(string fullPath, RegistryKeyEx? key, string? valueName, string displayName)
        : this(Strings.EditBinaryTitle, fullPath, key, valueName, displayName, false)
    {
    }

    protected EditBinaryForm(string title, string fullPath, RegistryKeyEx? key, string? valueName, string displayName, bool isReadOnly)
        : this(title, fullPath, key, valueName, displayName, isReadOnly, new TextBox { Name = "DataBox", Multiline = true, ScrollBars = ScrollBars.Vertical, Font = new Font(FontFamily.GenericMonospace, 9f) })
    {
    }

    private EditBinaryForm(string title, string fullPath, RegistryKeyEx? key, string? valueName, string displayName, bool isReadOnly, TextBox data)
        : base(title, fullPath, key, valueName, displayName, data, isReadOnly)
    {
        _Data = data;
        _Data.ReadOnly = isReadOnly;
        byte[] bytes = Array.Empty<byte>();
        if (key is not null && RegistryItemKey.RegQueryValueEx(key, valueName, out _, out byte[] raw) == 0) bytes = raw;
        _Data.Text = string.Join(Environment.NewLine, bytes.Chunk(8).Select(row => string.Join(" ", row.Select(b => b.ToString("X2")))));
    }

    protected override bool TryGetData(out object data, out RegistryValueKindEx kind)
    {
        kind = CurrentKind(RegistryValueKindEx.Binary);
        var bytes = new List<byte>();
        foreach (string pair in _Data.Text.Split([' ', '\r', '\n', '\t', ','], StringSplitOptions.RemoveEmptyEntries))
        {
            if (pair.Length != 2 || !byte.TryParse(pair, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out byte b))
            {
                data = null!;
                return Refuse(Strings.InvalidBinary);
            }
            bytes.Add(b);
        }
        data = bytes.ToArray();
        return true;
    }

    protected override void Write(RegistryKeyEx key, object data, RegistryValueKindEx kind)
    {
        var bytes = (byte[])data;
        RegistryItemKey.RegSetValueEx(key, _ValueName, kind, bytes, bytes.Length, true);
    }
}

/// <summary>
/// Shows the bytes of a value without letting them change.
/// </summary>
public class ViewBinaryForm : EditBinaryForm
{
    public ViewBinaryForm(string fullPath, RegistryKeyEx? key, string? valueName, string displayName)
        : base(Strings.ViewBinaryTitle, fullPath, key, valueName, displayName, true)
    {
    }
}
