/*
 * Runs a registry search on a worker thread while the window shows a marquee and the path being
 * searched. Built with three arguments, it looks for one match through Search, stores it in
 * FindResult and closes itself. The four-argument constructor adds a results list; on Shown it
 * then runs SearchRecursiveNoStop, adds each match to the list, and stays open with a count.
 * Progress and results reach the UI thread through BeginInvoke, and Cancel signals the one token
 * that every search call receives.
 */
using System.Threading;
using RegeditSharp.Models;
using RegeditSharp.Resources;
using RegeditSharp.Services;
using RegeditSharp.Utils;

namespace RegeditSharp;

/// <summary>
/// Walks the registry from the selected key for the next (or previous) match, showing where it
/// is; Cancel stops the walk. Forward, it searches below the key, then the keys after it, level
/// by level up to the last hive; backward, the keys before it, level by level up to the first.
/// </summary>
public class FindWaitForm : Form
{
    private readonly RegistryKeyEx? _Key;
    /// <summary>
    /// True when the search starts at a computer node, which has no key.
    /// </summary>
    private readonly bool _IsRoot;
    private readonly FindQuery _Query;
    private readonly CancellationTokenSource _Cancel = new();
    private readonly Label _Path = new() { Dock = DockStyle.Top, AutoEllipsis = true, Height = 40 };

    public FindWaitForm(RegistryKeyEx? key, bool isRoot, FindQuery query)
    {
        _Key = key;
        _IsRoot = isRoot;
        _Query = query;
        Text = Strings.FindTitle;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        ShowInTaskbar = false;
        MinimizeBox = MaximizeBox = ControlBox = false;
        ClientSize = new Size(420, 100);
        var cancel = new Button { Text = Strings.Cancel, Dock = DockStyle.Bottom };
        cancel.Click += (sender, e) => _Cancel.Cancel();
        Controls.AddRange([cancel, new ProgressBar { Dock = DockStyle.Top, Style = ProgressBarStyle.Marquee }, _Path]);
        Shown += async (sender, e) =>
        {
            // _Results is set by the other constructor before the form is shown, so this test
            // picks the mode when Shown fires.
            if (_Results is null)
            {
                // After the await the code is back on the UI thread for Close; a cancelled search
                // leaves FindResult null, because Search returns null then.
                FindResult = await Task.Run(() => Search(progress => BeginInvoke(new Action(() => _Path.Text = progress.Path))));
                Close();
                return;
            }
            // Unlike Search, this walk does not climb to the keys that follow afterwards, so only
            // matches below the start are listed.
            await Task.Run(() => SearchService.SearchRecursiveNoStop(new SearchService.SearchProgression(), _IsRoot, true, _Key, null, null, -1, _IsRoot ? null : _Query.FullPath, _Query, _Cancel.Token,
                progress => BeginInvoke(new Action(() => _Path.Text = progress.Path)),
                result => BeginInvoke(new Action(() => _Results.Items.Add(new ListViewItem([result.PathNode, result.Value ?? string.Empty]) { Tag = result })))));
            // Once the walk ends, whether finished or cancelled, the marquee is hidden and Cancel
            // becomes Close; its first handler still runs, on a token no walk uses any more.
            Controls.OfType<ProgressBar>().First().Visible = false;
            _Path.Text = string.Format(Strings.FindAllDone, _Results.Items.Count);
            cancel.Text = Strings.Close;
            cancel.Click += (sender2, e2) => Close();
        };
    }

    private readonly ListView? _Results;

    /// <summary>
    /// Lists every match below the key (below the hives from the computer), as they are found;
    /// a double-click opens one.
    /// </summary>
    public FindWaitForm(RegistryKeyEx? key, bool isRoot, FindQuery query, Action<FindResult> open) : this(key, isRoot, query)
    {
        // This body runs after the chained constructor, so it overrides that constructor's fixed
        // size and border.
        FormBorderStyle = FormBorderStyle.Sizable;
        ClientSize = new Size(600, 400);
        _Results = new ListView { Name = "ResultsList", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        _Results.Columns.Add(Strings.Key, 380);
        _Results.Columns.Add(Strings.ValueName, 180);
        // FocusedItem can be null, and Tag is checked so that only result rows open.
        _Results.DoubleClick += (sender, e) => { if (_Results.FocusedItem?.Tag is FindResult result) open(result); };
        Controls.Add(_Results);
        _Results.BringToFront();
    }

    public FindResult? FindResult { get; private set; }

    /// <summary>
    /// Runs the single-match search on the calling thread, with no progress callback.
    /// </summary>
    public FindResult? StartSearchForBenchmark() => Search(null);

    private FindResult? Search(Action<SearchService.SearchProgression>? callback)
    {
        var progress = new SearchService.SearchProgression();
        bool isBackward = _Query.IsPreviousSearch;
        var token = _Cancel.Token;
        // From a computer node every hive is searched, from the first or the last, and there is no
        // level above to climb to.
        if (_IsRoot)
        {
            return isBackward
                ? SearchService.SearchRecursivePrevious(progress, true, true, null, null, null, -1, null, _Query, token, callback)
                : SearchService.SearchRecursive(progress, true, true, null, null, null, -1, null, _Query, token, callback);
        }
        // First the search runs from the selected key itself.
        FindResult? result = isBackward
            ? SearchService.SearchRecursivePrevious(progress, false, true, _Key, null, null, -1, _Query.FullPath, _Query, token, callback)
            : SearchService.SearchRecursive(progress, false, true, _Key, null, null, -1, _Query.FullPath, _Query, token, callback);
        string path = _Query.FullPath;
        // While nothing is found, each pass searches the siblings after (or before) the current
        // key and then moves up one level. For HKCU\A\B that means the siblings of B under HKCU\A,
        // then the siblings of A under HKCU, then the hives after HKCU.
        while (result is null && !token.IsCancellationRequested && !string.IsNullOrEmpty(path))
        {
            int separator = path.LastIndexOf('\\');
            string name = path.Substring(separator + 1);
            // A path with no backslash is a hive name, which has no parent key.
            string parentPath = separator < 0 ? null : path.Substring(0, separator);
            if (parentPath is null)
            {
                // At the hives: the ones after (or before) this one.
                var hives = RegistryItemKey.CST_ListRootRegistriesWithDates(_Query.ComputerName).Select(a => a.KeyName).ToList();
                // Reversing the list lets a backward search use the same index logic to walk from
                // this hive toward the first.
                if (isBackward) hives.Reverse();
                // The position of the current hive, found ignoring case, marks where the walk
                // resumes.
                int index = hives.IndexOf(a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase));
                result = isBackward
                    ? SearchService.SearchRecursivePrevious(progress, true, false, null, null, null, index, null, _Query, token, callback)
                    : SearchService.SearchRecursive(progress, true, false, null, null, null, index, null, _Query, token, callback);
            }
            else
            {
                using var parent = RegistryItemKey.GetRegistryKey(parentPath);
                // If the parent key cannot be opened the climb stops and the result stays null.
                if (parent is null) break;
                var siblings = parent.GetSubKeyNamesPlusDate();
                // Siblings are sorted with the walk's comparer, reversed for a backward search, so
                // the index found next is the key's place in that order.
                Array.Sort(siblings, new MyKeyNameDateComparer(isBackward));
                int index = siblings.IndexOf(a => string.Equals(a.KeyName, name, StringComparison.OrdinalIgnoreCase));
                result = isBackward
                    ? SearchService.SearchRecursivePrevious(progress, false, false, parent, parent.GetLastWriteTime(), siblings, index, parentPath, _Query, token, callback)
                    : SearchService.SearchRecursive(progress, false, false, parent, null, siblings, index, parentPath, _Query, token, callback);
            }
            // After a hive the path becomes null, which ends the loop.
            path = parentPath;
        }
        // A cancelled walk reports no match, even one found just before the cancel.
        return token.IsCancellationRequested ? null : result;
    }
}
