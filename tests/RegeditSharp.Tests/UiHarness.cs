using System.Reflection;
using Microsoft.Win32;
using RegeditSharp.Controls;

namespace RegeditSharp.Tests;

/// <summary>
/// The main window as Program opens it, and the parts of its current tab that a user works with.
/// </summary>
public abstract class UiTest : ScratchTest
{
    protected MainFormMDI Window;
    protected RegistryEditorForm Editor => Window.Editor;
    protected MyVirtualTreeView Tree => Editor.TreeView;

    /// <summary>
    /// Opens the main window on a UI thread, runs the steps there, then closes it.
    /// </summary>
    protected void WithWindow(Action steps)
    {
        OnUiThread(() =>
        {
            Window = new MainFormMDI();
            Window.Show();
            try
            {
                PumpUntil(() => Editor?.SelectedNode is not null);
                WaitForValues();
                steps();
            }
            finally
            {
                Window.Close();
                Window.Dispose();
            }
        });
    }

    protected static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

    protected static object Call(object target, string name, params object[] args) =>
        target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(target, args);

    protected ListView Values => Field<ListView>(Editor, "ctlListViewValues");

    protected TextBox PathBox => Field<TextBox>(Editor, "ctlTextBoxPath");

    /// <summary>
    /// Waits until the values of the selected key are listed.
    /// </summary>
    protected void WaitForValues() => PumpUntil(() => !Field<System.ComponentModel.BackgroundWorker>(Editor, "backgroundWorkerValues").IsBusy);

    /// <summary>
    /// Types a path in the address bar and presses Enter, as a user does.
    /// </summary>
    protected void TypePath(string path)
    {
        PathBox.Focus();
        PathBox.Text = path;
        Call(PathBox, "OnPreviewKeyDown", new PreviewKeyDownEventArgs(Keys.Enter));
        WaitForValues();
    }

    protected string SelectedPath => Editor.SelectedPath;

    protected string[] Rows(int column) => Values.Items.Cast<ListViewItem>().Select(a => a.SubItems[column].Text).ToArray();

    protected static void MakeKey(string path, params (string Name, object Value, RegistryValueKind Kind)[] values)
    {
        using var key = Registry.CurrentUser.CreateSubKey(path);
        foreach (var (name, value, kind) in values) key.SetValue(name, value, kind);
    }
}
