/*
 * Shows any control as a popup by hosting it in a drop-down that sizes itself to that control.
 */
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace RegeditSharp.Controls;

internal class PopupBox : ToolStripDropDown
{
    private ToolStripControlHost mHost;

    public ToolStripControlHost Host => mHost;

    public PopupBox(Control content)
    {
        ResizeRedraw = true;
        // Zeroed margins and padding here and on the host leave no gap around the content.
        Margin = Padding.Empty;
        Padding = Padding.Empty;
        AutoSize = true;
        mHost = new ToolStripControlHost(content);
        mHost.Margin = Padding.Empty;
        mHost.Padding = Padding.Empty;
        mHost.AutoSize = true;
        Items.Add(mHost);
    }
}
