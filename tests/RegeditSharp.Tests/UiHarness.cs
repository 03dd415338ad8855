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
    protected void WaitForValues() => PumpUntil(() => !Field<System.ComponentModel.BackgroundWorker>(Editor, "backgroundWorkerValues").IsBusy && !Field<bool>(Editor, "_bIsWaitingForAvailability"));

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

    /// <summary>
    /// When the job opens a window of type T, does what a user does in it; each answer is for
    /// one window, in order.
    /// </summary>
    protected static void WhenShown<T>(params Action<T>[] answers) where T : Form
    {
        var pending = new Queue<Action<T>>(answers);
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        var answered = new HashSet<Form>();
        timer.Tick += (sender, e) =>
        {
            var form = Application.OpenForms.OfType<T>().FirstOrDefault(a => a.Visible && a is not MainFormMDI && !answered.Contains(a));
            if (form is null) return;
            answered.Add(form);
            pending.Dequeue()(form);
            if (pending.Count == 0) timer.Dispose();
        };
        timer.Start();
    }

    /// <summary>
    /// Closes the next message box with the given answer and gives its text.
    /// </summary>
    protected static Func<string> AnswerMessage(DialogResult answer)
    {
        string text = null;
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (sender, e) =>
        {
            var box = Application.OpenForms.Cast<Form>().FirstOrDefault(a => a.GetType().Name == "MessageBoxForm" && a.Visible);
            if (box is null) return;
            timer.Dispose();
            text = string.Join(" ", box.Controls.Cast<Control>().Select(a => a.Text)) + " " + Field<string>(box, "msgbox_text");
            box.DialogResult = answer;
        };
        timer.Start();
        return () => text;
    }

    protected static T Named<T>(Control parent, string name) where T : Control =>
        (T)parent.Controls.Find(name, true).First();

    protected static RegistryKey Key(string path) => Registry.CurrentUser.OpenSubKey(path);
}
