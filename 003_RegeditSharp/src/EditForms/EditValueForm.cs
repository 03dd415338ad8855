/*
 * Builds the shared dialog for one registry value: a one-column layout with the read-only name,
 * the subclass's data editor, and the buttons. OK runs Save, which asks the subclass for data and
 * kind through TryGetData, reopens the key by its path with write rights, and calls Write. The
 * dialog closes with OK only when the write succeeds. Subclasses read the existing value through
 * CurrentData and CurrentKind, which use the key passed in, and report bad input through Refuse.
 */
using Microsoft.Win32;
using RegeditSharp.Models;
using RegeditSharp.Resources;
using System.Security.AccessControl;

namespace RegeditSharp.EditForms;

/// <summary>
/// The frame of the value editors: the value's name, an editor for its data, OK and Cancel. On
/// OK the data is written under the value's name, on the key opened for writing by its path.
/// </summary>
public abstract class EditValueForm : Form
{
    protected readonly string _FullPath;
    protected readonly RegistryKeyEx? _Key;
    protected readonly string? _ValueName;
    protected readonly TableLayoutPanel _Layout;

    /// <summary>
    /// With isReadOnly there is no OK button, so Save cannot run, and Cancel takes the Close text.
    /// </summary>
    protected EditValueForm(string title, string fullPath, RegistryKeyEx? key, string? valueName, string displayName, Control dataEditor, bool isReadOnly = false)
    {
        _FullPath = fullPath;
        _Key = key;
        _ValueName = valueName;
        Text = title;
        FormBorderStyle = FormBorderStyle.SizableToolWindow;
        StartPosition = FormStartPosition.CenterParent;
        ShowInTaskbar = false;
        MinimizeBox = MaximizeBox = false;
        Size = new Size(420, 300);
        _Layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, Padding = new Padding(8) };
        _Layout.Controls.Add(new Label { Text = Strings.ValueName, AutoSize = true });
        _Layout.Controls.Add(new TextBox { Text = displayName, ReadOnly = true, Dock = DockStyle.Fill, Name = "ValueNameBox" });
        _Layout.Controls.Add(new Label { Text = Strings.ValueData, AutoSize = true });
        dataEditor.Dock = DockStyle.Fill;
        _Layout.Controls.Add(dataEditor);
        // The name and label rows size to their content and the editor row takes all the height
        // left, so resizing the dialog grows only the editor.
        _Layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        _Layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        _Layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        _Layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(8) };
        var cancel = new Button { Text = isReadOnly ? Strings.Close : Strings.Cancel, DialogResult = DialogResult.Cancel, Name = "CancelButton" };
        buttons.Controls.Add(cancel);
        if (!isReadOnly)
        {
            var ok = new Button { Text = Strings.OK, Name = "OkButton" };
            // OK has no DialogResult, so the dialog stays open until Save sets one after a write
            // succeeds; a failed write leaves it open so the user can retry.
            ok.Click += (sender, e) => Save();
            buttons.Controls.Add(ok);
            AcceptButton = ok;
        }
        CancelButton = cancel;
        // The buttons are added last, so they dock first and keep their bottom strip, and the Fill
        // layout takes the rest.
        Controls.Add(_Layout);
        Controls.Add(buttons);
    }

    /// <summary>
    /// The data as the editor holds it, or false after telling the user what is wrong.
    /// </summary>
    protected abstract bool TryGetData(out object data, out RegistryValueKindEx kind);

    /// <summary>
    /// By default the value is set on the key that Save has just opened, not on _Key.
    /// </summary>
    protected virtual void Write(RegistryKeyEx key, object data, RegistryValueKindEx kind) => key.SetValue(_ValueName, data, kind);

    private void Save()
    {
        if (!TryGetData(out object data, out RegistryValueKindEx kind)) return;
        try
        {
            // The key is reopened from _FullPath so the write has SetValue rights whatever rights
            // _Key has; it is disposed when this block ends.
            using var key = RegistryItemKey.GetRegistryKey(_FullPath, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.QueryValues | RegistryRights.SetValue);
            Write(key, data, kind);
            DialogResult = DialogResult.OK;
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// With no key the given default is returned.
    /// </summary>
    protected RegistryValueKindEx CurrentKind(RegistryValueKindEx defaultKind) => _Key?.GetValueKind(_ValueName, defaultKind) ?? defaultKind;

    /// <summary>
    /// Null when no key was given.
    /// </summary>
    protected object? CurrentData => _Key?.GetValue(_ValueName, false);

    /// <summary>
    /// Returns false so that a TryGetData override can end with return Refuse(...).
    /// </summary>
    protected bool Refuse(string message)
    {
        MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        return false;
    }
}
