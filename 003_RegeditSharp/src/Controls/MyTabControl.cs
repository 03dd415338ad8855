namespace RegeditSharp.Controls;

/// <summary>
/// Tabs that each show a close mark after their text; a click on it closes the tab.
/// </summary>
public class MyTabControl : TabControl
{
    private const string CloseMark = "×";
    private const string CloseRoom = "      ";

    public MyTabControl()
    {
        DrawMode = TabDrawMode.OwnerDrawFixed;
    }

    /// <summary>
    /// Makes room after the page's text for the close mark.
    /// </summary>
    public void GenerateTextWithCloseButton(TabPage page)
    {
        page.Text = page.Text.TrimEnd() + CloseRoom;
    }

    private Rectangle CloseBounds(int index)
    {
        var tab = GetTabRect(index);
        var size = TextRenderer.MeasureText(CloseMark, Font);
        return new Rectangle(tab.Right - size.Width - 4, tab.Top + (tab.Height - size.Height) / 2, size.Width, size.Height);
    }

    protected override void OnDrawItem(DrawItemEventArgs e)
    {
        var page = TabPages[e.Index];
        var bounds = GetTabRect(e.Index);
        int imageWidth = 0;
        if (ImageList is not null && page.ImageIndex >= 0 && page.ImageIndex < ImageList.Images.Count)
        {
            imageWidth = ImageList.ImageSize.Width + 2;
            e.Graphics.DrawImage(ImageList.Images[page.ImageIndex], bounds.Left + 3, bounds.Top + (bounds.Height - ImageList.ImageSize.Height) / 2, ImageList.ImageSize.Width, ImageList.ImageSize.Height);
        }
        var textBounds = new Rectangle(bounds.Left + 3 + imageWidth, bounds.Top, bounds.Width - imageWidth - 3, bounds.Height);
        TextRenderer.DrawText(e.Graphics, page.Text.TrimEnd(), Font, textBounds, page.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.NoPrefix);
        TextRenderer.DrawText(e.Graphics, CloseMark, Font, CloseBounds(e.Index), Color.Gray, TextFormatFlags.NoPrefix);
    }

    /// <summary>
    /// Closes the page, but never the last one: a neighbouring tab is selected, and the focus
    /// leaves the page, before the page is removed.
    /// </summary>
    public void CloseTab(TabPage page)
    {
        int index = TabPages.IndexOf(page);
        if (index < 0 || TabCount < 2) return;
        if (SelectedIndex == index) SelectedIndex = index == TabCount - 1 ? index - 1 : index + 1;
        Focus();
        TabPages.Remove(page);
        page.Dispose();
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        for (int i = 0; i < TabCount; i++)
        {
            if (CloseBounds(i).Contains(e.Location))
            {
                CloseTab(TabPages[i]);
                return;
            }
        }
        base.OnMouseUp(e);
    }
}
