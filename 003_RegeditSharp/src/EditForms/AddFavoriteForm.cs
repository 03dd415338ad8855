using RegeditSharp.Models;
using RegeditSharp.Resources;

namespace RegeditSharp.EditForms;

/// <summary>
/// Asks the name under which a key, or a value of it, is kept in the favourites. A value is kept
/// as its key's path and its name with a NUL between them.
/// </summary>
public class AddFavoriteForm : Form
{
    private readonly TextBox _Name;

    public AddFavoriteForm(string? fullPath, char separator, string? valueName)
    {
        Text = Strings.AddFavoriteTitle;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        ShowInTaskbar = false;
        MinimizeBox = MaximizeBox = false;
        ClientSize = new Size(360, 110);
        _Name = new TextBox { Name = "NameBox", Text = valueName ?? fullPath?.Split(separator).LastOrDefault() ?? string.Empty, Location = new Point(12, 32), Width = 336 };
        var ok = new Button { Text = Strings.OK, Name = "OkButton", Location = new Point(192, 72) };
        var cancel = new Button { Text = Strings.Cancel, DialogResult = DialogResult.Cancel, Location = new Point(273, 72) };
        ok.Click += (sender, e) =>
        {
            if (string.IsNullOrWhiteSpace(_Name.Text))
            {
                MessageBox.Show(this, Strings.EmptyName, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            RegistryItemKey.AddFavorite(_Name.Text.Trim(), valueName is null ? fullPath : $"{fullPath}\0{valueName}");
            DialogResult = DialogResult.OK;
        };
        Controls.AddRange([new Label { Text = Strings.FavoriteName, Location = new Point(12, 12), AutoSize = true }, _Name, ok, cancel]);
        AcceptButton = ok;
        CancelButton = cancel;
    }
}
