/*
 * Sets the native cue banner whenever the hint changes or the handle is (re)created. Before the
 * handle exists, the value is only stored.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace RegeditSharp.Controls;

/// <summary>
/// A text box that shows a grey hint while it is empty (the edit control's cue banner).
/// </summary>
public class MyTextBox : TextBox
{
    private const int EM_SETCUEBANNER = 0x1501;
    private string _PlaceholderText = string.Empty;

    [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SendMessageW")]
    private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);

    public MyTextBox()
    {
    }

    public MyTextBox(IContainer container) : this()
    {
        container.Add(this);
    }

    public string PlaceholderText
    {
        get => _PlaceholderText;
        set
        {
            _PlaceholderText = value ?? string.Empty;
            // Without a handle, the text waits for OnHandleCreated.
            if (IsHandleCreated) SendMessage(Handle, EM_SETCUEBANNER, IntPtr.Zero, _PlaceholderText);
        }
    }

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        // A recreated handle has lost its banner, so it is set again. A wParam of zero hides the
        // hint while the box has focus.
        SendMessage(Handle, EM_SETCUEBANNER, IntPtr.Zero, _PlaceholderText);
    }
}
