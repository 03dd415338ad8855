/*
 * A fixed, centred dialog with a label, a name box and OK and Cancel buttons; either button closes
 * it with its DialogResult, and Enter or Escape press them through AcceptButton and CancelButton.
 */
using RegeditSharp.Resources;

namespace RegeditSharp;

/// <summary>
/// Asks the name of the computer whose registry is shown beside this one's.
/// </summary>
public class NetworkRegistryForm : Form
{
    private readonly TextBox _Name;

    public NetworkRegistryForm()
    {
        Text = Strings.MenuConnectNetwork;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        ShowInTaskbar = false;
        MinimizeBox = MaximizeBox = false;
        ClientSize = new Size(360, 110);
        _Name = new TextBox { Name = "NameBox", Location = new Point(12, 32), Width = 336 };
        var ok = new Button { Text = Strings.OK, Name = "OkButton", DialogResult = DialogResult.OK, Location = new Point(192, 72) };
        var cancel = new Button { Text = Strings.Cancel, DialogResult = DialogResult.Cancel, Location = new Point(273, 72) };
        Controls.AddRange([new Label { Text = Strings.ComputerName, Location = new Point(12, 12), AutoSize = true }, _Name, ok, cancel]);
        AcceptButton = ok;
        CancelButton = cancel;
    }

    /// <summary>
    /// Surrounding spaces are dropped, so " host " gives "host"; an empty box gives an empty
    /// string.
    /// </summary>
    public string ComputerName => _Name.Text.Trim();
}
