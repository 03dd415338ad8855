using RegeditSharp.Resources;

namespace RegeditSharp;

/// <summary>
/// The main window.
/// </summary>
public partial class MainFormMDI : Form
{
    public MainFormMDI()
    {
        Text = Strings.WindowTitle;
        Size = new Size(1000, 700);
    }
}
