namespace RegeditSharp.Utils;

internal static class ImageExtends
{
    /// <summary>
    /// A copy of the icon drawn at the given size.
    /// </summary>
    public static Icon CreateIconAndChangeSize(Icon icon, Size size)
    {
        using var bitmap = new Bitmap(size.Width, size.Height);
        using (var graphics = Graphics.FromImage(bitmap))
        {
            graphics.DrawIcon(icon, new Rectangle(Point.Empty, size));
        }
        return Icon.FromHandle(bitmap.GetHicon());
    }
}
