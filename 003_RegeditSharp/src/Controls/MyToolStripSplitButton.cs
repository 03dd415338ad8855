namespace RegeditSharp.Controls;

/// <summary>
/// A breadcrumb segment: a click on its text is a ButtonClick, a click on its chevron opens its
/// drop-down, which its DropDownOpening handlers fill.
/// </summary>
internal class MyToolStripSplitButton : ToolStripMenuItem
{
    private bool _IsTextPressed;

    public event EventHandler? ButtonClick;

    // Mono's ToolStrip gives its items the mouse position within the whole strip, .NET's within the item.
    private static readonly bool s_IsXInOwner = Type.GetType("Mono.Runtime") is not null;

    private bool IsOnText(MouseEventArgs e) => e.X - (s_IsXInOwner ? Bounds.X : 0) < Width - (Owner?.ImageList?.ImageSize.Width ?? 16) - Padding.Right - 2;

    protected override void OnMouseDown(MouseEventArgs e)
    {
        _IsTextPressed = e.Button == MouseButtons.Left && IsOnText(e);
        if (_IsTextPressed) return;
        if (e.Button == MouseButtons.Left && !DropDown.Visible) ShowDropDown();
        else base.OnMouseDown(e);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        if (_IsTextPressed && IsOnText(e))
        {
            _IsTextPressed = false;
            ButtonClick?.Invoke(this, EventArgs.Empty);
            return;
        }
        base.OnMouseUp(e);
    }
}
