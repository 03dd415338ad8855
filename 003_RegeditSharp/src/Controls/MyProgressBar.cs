/*
 * Draws the control's Text over a ProgressBar after each WM_PAINT. The text uses a 6-point font of
 * the control's family and the alignment chosen in TextAlignment.
 */
using System.ComponentModel;

namespace RegeditSharp.Controls;

internal class MyProgressBar : ProgressBar
{
	private const int WM_PAINT = 15;

	[Browsable(true)]
	public ContentAlignment TextAlignment { get; set; } = ContentAlignment.MiddleRight;

	public MyProgressBar()
	{
	}

	protected override void WndProc(ref Message m)
	{
		if (m.Msg == 15)
		{
			Invalidate(invalidateChildren: true);
			base.WndProc(ref m);
			// Runs after the base paint so the text lands on top of the bar.
			PaintText();
		}
		else
		{
			base.WndProc(ref m);
		}
	}

	/// <summary>
	/// Left and Top are the zero values of TextFormatFlags, so TopLeft adds nothing to PathEllipsis
	/// and MiddleLeft adds only VerticalCenter.
	/// </summary>
	protected void PaintText()
	{
		using Graphics graphics = Graphics.FromHwnd(base.Handle);
		TextFormatFlags textFormatFlags = TextFormatFlags.PathEllipsis;
		switch (TextAlignment)
		{
			case ContentAlignment.TopLeft:
				textFormatFlags |= TextFormatFlags.Left;
				break;
			case ContentAlignment.TopCenter:
				textFormatFlags |= TextFormatFlags.HorizontalCenter;
				break;
			case ContentAlignment.TopRight:
				textFormatFlags |= TextFormatFlags.Right;
				break;
			case ContentAlignment.MiddleLeft:
				textFormatFlags |= TextFormatFlags.VerticalCenter;
				break;
			case ContentAlignment.MiddleCenter:
				textFormatFlags |= TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
				break;
			case ContentAlignment.MiddleRight:
				textFormatFlags |= TextFormatFlags.Right | TextFormatFlags.VerticalCenter;
				break;
			case ContentAlignment.BottomLeft:
				textFormatFlags |= TextFormatFlags.Bottom;
				break;
			case ContentAlignment.BottomCenter:
				textFormatFlags |= TextFormatFlags.HorizontalCenter | TextFormatFlags.Bottom;
				break;
			case ContentAlignment.BottomRight:
				textFormatFlags |= TextFormatFlags.Right | TextFormatFlags.Bottom;
				break;
		}
		// Client coordinates start at 0,0, so only the size of Bounds is used.
		Rectangle bounds = new Rectangle(0, 0, base.Bounds.Width, base.Bounds.Height);
		using Font font = new Font(Font.FontFamily, 6f);
		TextRenderer.DrawText(graphics, Text, font, bounds, ForeColor, textFormatFlags);
	}
}
