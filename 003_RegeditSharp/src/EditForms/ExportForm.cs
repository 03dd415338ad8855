using System.Threading;
using RegeditSharp.ImportExport;
using RegeditSharp.Resources;

namespace RegeditSharp.EditForms;

/// <summary>
/// Runs an export with its progress shown; Cancel stops it.
/// </summary>
public class ExportForm : Form
{
    private readonly ProgressBar _Progress = new() { Dock = DockStyle.Top, Style = ProgressBarStyle.Continuous };
    private readonly Label _Path = new() { Dock = DockStyle.Top, AutoEllipsis = true, Height = 24 };
    private readonly CancellationTokenSource _Cancel = new();

    public ExportForm()
    {
        Text = Strings.IDS_EXPORT_TITLE;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        ShowInTaskbar = false;
        MinimizeBox = MaximizeBox = ControlBox = false;
        ClientSize = new Size(420, 100);
        var cancel = new Button { Text = Strings.Cancel, Dock = DockStyle.Bottom };
        cancel.Click += (sender, e) => _Cancel.Cancel();
        Controls.AddRange([cancel, _Path, _Progress]);
    }

    /// <summary>
    /// Exports the key of registryPath (every hive when it is null) and returns when it is done.
    /// </summary>
    public void Export(IWin32Window owner, IExport export, string? registryPath)
    {
        int done = 0, total = 0;
        Shown += async (sender, e) =>
        {
            try
            {
                await Task.Run(() => ExportService.ExportReg(export, registryPath, true, _Cancel.Token, (step, unused, count, path) =>
                {
                    // Each key adds one step done, and each listing of subkeys adds its count.
                    Interlocked.Add(ref done, step);
                    Interlocked.Add(ref total, count);
                    BeginInvoke(new Action(() =>
                    {
                        _Progress.Maximum = Math.Max(1, total);
                        _Progress.Value = Math.Min(done, _Progress.Maximum);
                        if (path is not null) _Path.Text = path;
                    }));
                }));
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            Close();
        };
        ShowDialog(owner);
    }
}
