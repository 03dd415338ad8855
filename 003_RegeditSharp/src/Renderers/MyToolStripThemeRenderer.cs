/*
 * Paints tool strips and menus; in the light theme the background, border and item highlight fall
 * back to the professional renderer, while in the dark theme they are drawn here from the shared
 * dark colours. SetTheme only stores the theme, which each paint then reads.
 */
using RegeditSharp.Shared;
using RegeditSharp.Utils;

namespace RegeditSharp.Renderers;

/// <summary>
/// Draws tool strips and menus in the light or the dark theme.
/// </summary>
internal class MyToolStripThemeRenderer : ToolStripProfessionalRenderer
{
    private ThemeUtils.Theme _Theme = ThemeUtils.Theme.Light;

    public bool IsDrawBorder { get; set; } = true;

    public void SetTheme(ThemeUtils.Theme pTheme)
    {
        _Theme = pTheme;
    }

    private bool IsDark => _Theme == ThemeUtils.Theme.Dark;

    protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
    {
        if (!IsDark)
        {
            base.OnRenderToolStripBackground(e);
            return;
        }
        // Drop-down menus get the dark button colour; other strips keep their own back colour.
        using var brush = new SolidBrush(e.ToolStrip is ToolStripDropDown ? Constants.ButtonDark : e.BackColor);
        e.Graphics.FillRectangle(brush, e.AffectedBounds);
    }

    protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
    {
        if (!IsDrawBorder) return;
        if (!IsDark)
        {
            base.OnRenderToolStripBorder(e);
            return;
        }
        using var pen = new Pen(Constants.ActiveBorderDark);
        // One pixel comes off the size because DrawRectangle's outline spans width plus one pixel.
        e.Graphics.DrawRectangle(pen, new Rectangle(Point.Empty, e.ToolStrip.Size - new Size(1, 1)));
    }

    protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
    {
        // In the dark theme an unselected item draws no background, so the strip's fill shows
        // through.
        if (!IsDark || !e.Item.Selected)
        {
            if (!IsDark) base.OnRenderMenuItemBackground(e);
            return;
        }
        using var brush = new SolidBrush(Constants.ActiveBorderDark);
        e.Graphics.FillRectangle(brush, new Rectangle(Point.Empty, e.Item.Size));
    }

    protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
    {
        e.TextColor = ThemeUtils.GetColor(_Theme, e.Item.Enabled ? SystemColors.ControlText : SystemColors.GrayText, e.Item.Enabled ? Color.White : Color.Gray);
        base.OnRenderItemText(e);
    }
}
