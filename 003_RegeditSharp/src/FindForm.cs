/*
 * Builds the find dialog: a search box, one check box per FIND_OPTIONS flag, and the Find next,
 * Find all and Cancel buttons. The caller seeds it with the last search and options. After OK, the
 * caller reads back Search, FindOptions rebuilt from the ticked boxes, and IsFindAll, which only
 * the Find all button sets.
 */
using RegeditSharp.Resources;
using RegeditSharp.Utils;

namespace RegeditSharp;

/// <summary>
/// Asks what to find and where to look: key names, value names, data; the whole string only,
/// the case, or a regular expression. Find next closes it with OK, as does Find all.
/// </summary>
public class FindForm : Form
{
    private readonly TextBox _Search;
    private readonly Dictionary<FIND_OPTIONS, CheckBox> _Options = new();

    public FindForm(string? search, FIND_OPTIONS options)
    {
        Text = Strings.FindTitle;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        ShowInTaskbar = false;
        MinimizeBox = MaximizeBox = false;
        // The buttons take the width of the longest of their texts, in every language.
        int width = Math.Max(88, new[] { Strings.MenuFindNext, Strings.FindAll, Strings.Cancel }.Max(a => TextRenderer.MeasureText(a, Font).Width + 16));
        // The 332 pixels hold the left column (search box at x=12, 300 wide) and the margins, and
        // the buttons at x=324 add the measured width; a width of 100 gives a client width of 432.
        ClientSize = new Size(332 + width, 250);
        _Search = new TextBox { Name = "SearchBox", Text = search ?? string.Empty, Location = new Point(12, 32), Width = 300 };
        Controls.AddRange([new Label { Text = Strings.FindWhat, Location = new Point(12, 12), AutoSize = true }, _Search]);
        int y = 64;
        foreach (var (option, text) in new[] { (FIND_OPTIONS.FIND_KEYS, Strings.Key), (FIND_OPTIONS.FIND_VALUES, Strings.ValueName), (FIND_OPTIONS.FIND_DATA, Strings.ValueData),
            (FIND_OPTIONS.FIND_ONLY_COMPLETE_WORD, Strings.FindWholeString), (FIND_OPTIONS.FIND_CASE_SENSITIVE, Strings.FindMatchCase), (FIND_OPTIONS.FIND_REGEX, Strings.FindRegex) })
        {
            // Each box is keyed by its flag and starts ticked when that flag is set in the options
            // passed in.
            _Options[option] = new CheckBox { Name = option.ToString(), Text = text, Checked = (options & option) != 0, Location = new Point(12, y), AutoSize = true };
            Controls.Add(_Options[option]);
            // Rows are 26 pixels apart from y=64, so the sixth box sits at y=194, inside the
            // height of 250.
            y += 26;
        }
        var next = new Button { Name = "FindNextButton", Text = Strings.MenuFindNext, DialogResult = DialogResult.OK, Location = new Point(324, 30), Width = width };
        var all = new Button { Name = "FindAllButton", Text = Strings.FindAll, DialogResult = DialogResult.OK, Location = new Point(324, 62), Width = width };
        // Both buttons close with OK, so this flag is the only way to tell which one was pressed.
        all.Click += (sender, e) => IsFindAll = true;
        var cancel = new Button { Text = Strings.Cancel, DialogResult = DialogResult.Cancel, Location = new Point(324, 94), Width = width };
        Controls.AddRange([next, all, cancel]);
        AcceptButton = next;
        CancelButton = cancel;
    }

    public string Search => _Search.Text;

    /// <summary>
    /// ORs together the flags of the ticked boxes; with none ticked the result is the zero value.
    /// </summary>
    public FIND_OPTIONS FindOptions => _Options.Where(a => a.Value.Checked).Aggregate(default(FIND_OPTIONS), (a, b) => a | b.Key);

    public bool IsFindAll { get; private set; }
}
