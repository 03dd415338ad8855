/*
 * Lets a Color convert itself to a Win32 color integer through ColorTranslator.
 */
using System.Drawing;
using System.Windows.Forms.VisualStyles;

namespace RegeditSharp.Controls;

internal static class ColorExtensions
{
    public static int ToWin32(this Color color)
    {
        return ColorTranslator.ToWin32(color);
    }
}
