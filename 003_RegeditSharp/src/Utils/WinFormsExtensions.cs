/*
 * Turns off rounded toolstrip corners when the renderer is a ToolStripProfessionalRenderer; other
 * renderers stay as they are.
 */
using System.Windows.Forms;

namespace RegeditSharp.Utils;

internal static class WinFormsExtensions
{
    public static void DisableRoundedEdges(this ToolStripRenderer renderer)
    {
        if (renderer is ToolStripProfessionalRenderer Professional) Professional.RoundedEdges = false;
    }
}
