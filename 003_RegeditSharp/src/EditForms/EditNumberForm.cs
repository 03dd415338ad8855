using System.Globalization;
using RegeditSharp.Models;
using RegeditSharp.Resources;

namespace RegeditSharp.EditForms;

/// <summary>
/// Edits a DWORD or QWORD value in hexadecimal or decimal; a number that is not valid in the
/// chosen base, or does not fit the kind, is refused.
/// </summary>
public abstract class EditNumberForm : EditValueForm
{
    private readonly TextBox _Data;
    private readonly RadioButton _Hexadecimal;
    private readonly ulong _Maximum;
    private readonly RegistryValueKindEx _Kind;

    protected EditNumberForm(string title, RegistryValueKindEx kind, ulong maximum, string fullPath, RegistryKeyEx? key, string? valueName, string displayName)
        : this(title, kind, maximum, fullPath, key, valueName, displayName, new TableLayoutPanel { ColumnCount = 2, Height = 80 })
    {
    }

    private EditNumberForm(string title, RegistryValueKindEx kind, ulong maximum, string fullPath, RegistryKeyEx? key, string? valueName, string displayName, TableLayoutPanel editor)
        : base(title, fullPath, key, valueName, displayName, editor)
    {
        _Kind = kind;
        _Maximum = maximum;
        _Data = new TextBox { Name = "DataBox", Dock = DockStyle.Top };
        _Hexadecimal = new RadioButton { Text = Strings.Hexadecimal, Checked = true, AutoSize = true, Name = "HexadecimalButton" };
        var decimalButton = new RadioButton { Text = Strings.Decimal, AutoSize = true, Name = "DecimalButton" };
        var baseBox = new GroupBox { Text = Strings.Base, Height = 70, Dock = DockStyle.Fill };
        baseBox.Controls.Add(new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Controls = { _Hexadecimal, decimalButton } });
        editor.Controls.Add(_Data);
        editor.Controls.Add(baseBox);
        ulong current = CurrentData switch { int i => (uint)i, long l => (ulong)l, _ => 0 };
        _Data.Text = current.ToString("x");
        _Hexadecimal.CheckedChanged += (sender, e) =>
        {
            // The number typed so far is shown again in the other base.
            if (TryParse(!_Hexadecimal.Checked, out ulong number)) _Data.Text = number.ToString(_Hexadecimal.Checked ? "x" : "d");
        };
        Height = 240;
    }

    private bool TryParse(bool isHexadecimal, out ulong number) =>
        ulong.TryParse(_Data.Text.Trim(), isHexadecimal ? NumberStyles.AllowHexSpecifier : NumberStyles.None, CultureInfo.InvariantCulture, out number) && number <= _Maximum;

    protected override bool TryGetData(out object data, out RegistryValueKindEx kind)
    {
        kind = _Kind;
        data = null!;
        if (!TryParse(_Hexadecimal.Checked, out ulong number)) return Refuse(Strings.InvalidNumber);
        data = _Kind == RegistryValueKindEx.DWord ? unchecked((int)(uint)number) : unchecked((long)number);
        return true;
    }
}

public class EditDWORDForm : EditNumberForm
{
    public EditDWORDForm(string fullPath, RegistryKeyEx? key, string? valueName, string displayName)
        : base(Strings.EditDWORDTitle, RegistryValueKindEx.DWord, uint.MaxValue, fullPath, key, valueName, displayName)
    {
    }
}

public class EditQWORDForm : EditNumberForm
{
    public EditQWORDForm(string fullPath, RegistryKeyEx? key, string? valueName, string displayName)
        : base(Strings.EditQWORDTitle, RegistryValueKindEx.QWord, ulong.MaxValue, fullPath, key, valueName, displayName)
    {
    }
}
