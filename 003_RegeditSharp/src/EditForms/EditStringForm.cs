/*
 * Shows a string value's current data in a single-line text box and, on OK, returns the text to
 * the frame to be written, keeping ExpandString when the value already has that kind.
 */
using RegeditSharp.Models;
using RegeditSharp.Resources;

namespace RegeditSharp.EditForms;

/// <summary>
/// Edits a string or an expandable string value; its kind stays as it is.
/// </summary>
public class EditStringForm : EditValueForm
{
    private readonly TextBox _Data;

    public EditStringForm(string fullPath, RegistryKeyEx? key, string? valueName, string displayName)
        : this(fullPath, key, valueName, displayName, new TextBox { Name = "DataBox" })
    {
    }

    /// <summary>
    /// The public constructor makes the text box here so that one instance goes both to the base
    /// constructor, which lays it out, and into _Data.
    /// </summary>
    private EditStringForm(string fullPath, RegistryKeyEx? key, string? valueName, string displayName, TextBox data)
        : base(Strings.EditStringTitle, fullPath, key, valueName, displayName, data)
    {
        _Data = data;
        // Data that is not a string, such as a missing value, starts the box empty instead of
        // failing.
        _Data.Text = CurrentData as string ?? string.Empty;
        Height = 180;
    }

    protected override bool TryGetData(out object data, out RegistryValueKindEx kind)
    {
        data = _Data.Text;
        // A missing value, or any kind but ExpandString, gives String; for example, a DWORD value
        // opened here is written back as a string.
        kind = CurrentKind(RegistryValueKindEx.String) == RegistryValueKindEx.ExpandString ? RegistryValueKindEx.ExpandString : RegistryValueKindEx.String;
        return true;
    }
}
