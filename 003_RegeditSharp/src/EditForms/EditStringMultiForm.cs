/*
 * Shows a multi-string value one string per line in a scrolling, unwrapped text box and, on OK,
 * splits the text back into strings that the frame writes as MultiString.
 */
using RegeditSharp.Models;
using RegeditSharp.Resources;

namespace RegeditSharp.EditForms;

/// <summary>
/// Edits a multi-string value, one string per line; empty lines are dropped, as the kind holds
/// no empty string.
/// </summary>
public class EditStringMultiForm : EditValueForm
{
    private readonly TextBox _Data;

    public EditStringMultiForm(string fullPath, RegistryKeyEx? key, string? valueName, string displayName)
        : this(fullPath, key, valueName, displayName, new TextBox { Name = "DataBox", Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Both, WordWrap = false })
    {
    }

    private EditStringMultiForm(string fullPath, RegistryKeyEx? key, string? valueName, string displayName, TextBox data)
        : base(Strings.EditMultiStringTitle, fullPath, key, valueName, displayName, data)
    {
        _Data = data;
        // Anything that is not a string array, such as a missing value, starts as an empty box;
        // for example, {"a","b"} shows as two lines.
        _Data.Text = string.Join(Environment.NewLine, CurrentData as string[] ?? []);
    }

    protected override bool TryGetData(out object data, out RegistryValueKindEx kind)
    {
        // Both CRLF and a lone LF count as breaks, so text pasted from either kind of source
        // splits the same way; "a\r\n\r\nb" gives {"a","b"}.
        data = _Data.Text.Split(["\r\n", "\n"], StringSplitOptions.RemoveEmptyEntries);
        kind = RegistryValueKindEx.MultiString;
        return true;
    }
}
