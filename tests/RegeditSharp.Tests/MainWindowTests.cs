/*
 * Drives the main window through its menus and dialogs to check find, network computers, the Edit
 * and File menu actions, language, theme, saved settings and the update check. Menu items are
 * found by resource key rather than by their shown text, so the same lookups keep working after
 * the language changes. A dialog is handled by a WhenShown callback or a message answer. That
 * callback or answer is registered first, and only then is the menu item clicked that opens the
 * dialog. Settings that the window stores are put back in finally blocks, so later tests start
 * from the defaults.
 */
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using RegeditSharp.Controls;
using RegeditSharp.Models;
using RegeditSharp.Resources;
using RegeditSharp.Services;
using RegeditSharp.Utils;

namespace RegeditSharp.Tests;

public class MainWindowTests : UiTest
{
    /// <summary>
    /// Flattens a menu depth-first: at every depth, each item comes before the items of its
    /// drop-down.
    /// </summary>
    private static IEnumerable<ToolStripMenuItem> All(ToolStripItemCollection items) => items.OfType<ToolStripMenuItem>().SelectMany(a => new[] { a }.Concat(All(a.DropDownItems)));

    /// <summary>
    /// The main window's menu item with the text of the resource key.
    /// </summary>
    private ToolStripMenuItem MenuItem(string key) => All(Window.MainMenuStrip.Items).First(a => Field<ComponentTextExtender>(Window, "_Texts").GetText_ResourceKey(a) == key);

    private void Click(string key)
    {
        MenuItem(key).PerformClick();
        // Waits for the values list after the click, so the assertions see the selection the click
        // caused.
        WaitForValues();
    }

    private void Find(string search, FIND_OPTIONS options, bool all = false)
    {
        // The handler is registered before Click opens the find dialog. It sets the search text,
        // checks exactly the options in the flags, and presses Find Next or Find All.
        WhenShown<FindForm>(form =>
        {
            Named<TextBox>(form, "SearchBox").Text = search;
            // Every flag except FIND_BACKWARD is mapped to the check box named after it, which is
            // checked when the flag is set.
            foreach (var option in Enum.GetValues(typeof(FIND_OPTIONS)).Cast<FIND_OPTIONS>().Where(a => a != FIND_OPTIONS.FIND_BACKWARD))
                Named<CheckBox>(form, option.ToString()).Checked = options.HasFlag(option);
            Named<Button>(form, all ? "FindAllButton" : "FindNextButton").PerformClick();
        });
        Click("MenuFind");
    }

    /// <summary>
    /// Gives the key relative to the test branch, plus the selected value name when exactly one
    /// value is selected. The key Alpha with the value Text gives "alpha|Text"; a key with no
    /// selected value gives "beta\needle".
    /// </summary>
    private string Found => SelectedPath.Replace(@"Computer\HKEY_CURRENT_USER\software\findtests\", "") + (Values.SelectedItems.Count == 1 ? "|" + Values.SelectedItems[0].Tag : "");

    private static void MakeFindTests()
    {
        // There is one match of each sort: Alpha's data, Beta's subkey name, and Gamma's value
        // name, whose DWORD data is 5.
        MakeKey(@"Software\FindTests\Alpha", ("Other", "x", RegistryValueKind.String), ("Text", "a needle in text", RegistryValueKind.String));
        MakeKey(@"Software\FindTests\Beta\Needle");
        MakeKey(@"Software\FindTests\Gamma", ("NEEDLE", 5, RegistryValueKind.DWord));
    }

    [Fact]
    public void FindNextPreviousAndAllWalkTheKeysValuesAndDataInTreeOrder()
    {
        MakeFindTests();
        WithWindow(() =>
        {
            TypePath(@"HKEY_CURRENT_USER\Software\FindTests");
            Find("needle", FIND_OPTIONS.FIND_KEYS | FIND_OPTIONS.FIND_VALUES | FIND_OPTIONS.FIND_DATA);
            // Matches come in tree order: Alpha's data, then the key Beta\Needle, then Gamma's
            // value name. Find Previous steps back by one match.
            Assert.Equal("alpha|Text", Found);
            Click("MenuFindNext");
            Assert.Equal(@"beta\needle", Found);
            Click("MenuFindNext");
            Assert.Equal("gamma|NEEDLE", Found);
            Click("MenuFindPrevious");
            Assert.Equal(@"beta\needle", Found);

            TypePath(@"HKEY_CURRENT_USER\Software\FindTests");
            Find("needle", FIND_OPTIONS.FIND_KEYS | FIND_OPTIONS.FIND_VALUES | FIND_OPTIONS.FIND_DATA, all: true);
            var results = Application.OpenForms.OfType<FindWaitForm>().Single();
            // Find All keeps running after the click; its dialog's single button turns to Close
            // when the search ends, so the list is read only after that.
            PumpUntil(() => results.Controls.OfType<Button>().Single().Text == Strings.Close);
            var list = Named<ListView>(results, "ResultsList");
            // The results are sorted before the comparison, so the order in which Find All adds
            // them does not matter.
            Assert.Equal(new[] { @"alpha|Text", @"beta\needle|", "gamma|NEEDLE" },
                list.Items.Cast<ListViewItem>().Select(a => a.Text.Replace(@"HKEY_CURRENT_USER\software\findtests\", "") + "|" + a.SubItems[1].Text).OrderBy(a => a));
            list.FocusedItem = list.Items.Cast<ListViewItem>().First(a => a.SubItems[1].Text == "NEEDLE");
            // Double-clicking the focused result selects that key and value in the main window.
            Call(list, "OnDoubleClick", EventArgs.Empty);
            WaitForValues();
            Assert.Equal("gamma|NEEDLE", Found);
            results.Close();
        });
    }

    [Fact]
    public void FindKeepsToCaseWholeStringDataOnlyAndRegexAndSaysWhenNothingIsLeft()
    {
        MakeFindTests();
        WithWindow(() =>
        {
            TypePath(@"HKEY_CURRENT_USER\Software\FindTests");
            // In this case and as a whole string, only Gamma's value name is NEEDLE; Alpha's data
            // has "needle" in lower case inside longer text.
            Find("NEEDLE", FIND_OPTIONS.FIND_KEYS | FIND_OPTIONS.FIND_VALUES | FIND_OPTIONS.FIND_DATA | FIND_OPTIONS.FIND_CASE_SENSITIVE | FIND_OPTIONS.FIND_ONLY_COMPLETE_WORD);
            Assert.Equal("gamma|NEEDLE", Found);

            TypePath(@"HKEY_CURRENT_USER\Software\FindTests");
            Find("^a ne+dle", FIND_OPTIONS.FIND_DATA | FIND_OPTIONS.FIND_REGEX);
            Assert.Equal("alpha|Text", Found);

            TypePath(@"HKEY_CURRENT_USER\Software\FindTests");
            Find("needle", FIND_OPTIONS.FIND_DATA);
            Assert.Equal("alpha|Text", Found);
            // The answer is registered before the click. With nothing after Alpha, Find Next
            // reports FindNothing and the selection stays where it was.
            var message = AnswerMessage(DialogResult.OK);
            Click("MenuFindNext");
            Assert.Contains(Strings.FindNothing, message());
            Assert.Equal("alpha|Text", Found);

            // From the computer, neither way walks the performance data.
            using (Registry.PerformanceData.CreateSubKey("PerfNeedle")) { }
            try
            {
                TypePath("Computer");
                message = AnswerMessage(DialogResult.OK);
                Find("perfneedle", FIND_OPTIONS.FIND_KEYS);
                Assert.Contains(Strings.FindNothing, message());
                message = AnswerMessage(DialogResult.OK);
                Click("MenuFindPrevious");
                Assert.Contains(Strings.FindNothing, message());
                Assert.Equal("Computer", SelectedPath);
            }
            finally
            {
                // With false, DeleteSubKeyTree does not throw when the key is missing.
                Registry.PerformanceData.DeleteSubKeyTree("PerfNeedle", false);
            }
        });
    }

    [Fact]
    public void ANetworkRegistryShowsItsComputerWhichTheAddressBarReaches()
    {
        WithWindow(() =>
        {
            WhenShown<NetworkRegistryForm>(form => { Named<TextBox>(form, "NameBox").Text = "otherpc"; Named<Button>(form, "OkButton").PerformClick(); });
            Click("MenuConnectNetwork");
            // Connecting selects the new computer node, and the address bar later reaches it by
            // its name alone.
            Assert.Equal("otherpc", SelectedPath);

            TypePath("HKEY_CURRENT_USER");
            TypePath("otherpc");
            Assert.Equal("otherpc", SelectedPath);

            // Connecting the same name in a different case brings up a message and still leaves
            // one network computer.
            WhenShown<NetworkRegistryForm>(form => { Named<TextBox>(form, "NameBox").Text = "OTHERPC"; Named<Button>(form, "OkButton").PerformClick(); });
            var message = AnswerMessage(DialogResult.OK);
            Click("MenuConnectNetwork");
            PumpUntil(() => message() is not null);
            Assert.Single(Editor._RootNetworkNodeComputers);
        });
    }

    private bool OffersInEditMenu(string key)
    {
        // Available is read while the Edit drop-down is open, matching what a user opening the
        // menu sees, and the drop-down is then closed again.
        MenuItem("MenuEdit").ShowDropDown();
        bool offered = MenuItem(key).Available;
        MenuItem("MenuEdit").HideDropDown();
        return offered;
    }

    [Fact]
    public void TheMainMenusActOnTheSelectedComputerKeyOrValues()
    {
        MakeKey(@"Software\MenuTests\Sub");
        MakeKey(@"Software\MenuTests", ("a", "1", RegistryValueKind.String), ("b", "2", RegistryValueKind.String), ("c", "3", RegistryValueKind.String));
        string file = Path.Combine(Folder, "all.reg");
        string bytes = null;
        WithWindow(() =>
        {
            TypePath("Computer");
            // Permissions is not offered for the computer, but it is offered for a key.
            Assert.False(OffersInEditMenu("Permissions"));
            // Neither the computer nor a hive is deleted, or even asked about.
            var asked = AnswerMessage(DialogResult.Yes);
            Click("Delete");
            // The save dialog is reached through the form's owner field and driven by FileDialog's
            // non-public combo box and button, which are found by reflection.
            WhenShown<Form>(form =>
            {
                var dialog = Field<CommonDialog>(form, "owner");
                ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(dialog)).Text = file;
                ((Button)typeof(FileDialog).GetField("openSaveButton", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(dialog)).PerformClick();
            });
            MenuItem("MenuExport").PerformClick();
            // Export from the computer writes every hive, so the file gains HKEY_LOCAL_MACHINE as
            // well as the test's own key; the wait ends once that header is in the file.
            PumpUntil(() => File.Exists(file) && File.ReadAllText(file).Contains(@"[HKEY_LOCAL_MACHINE]"));
            Assert.Contains(@"\menutests\sub]", File.ReadAllText(file), StringComparison.OrdinalIgnoreCase);
            TypePath("HKEY_CURRENT_CONFIG");
            Click("Delete");
            // asked() is still null, so deleting the computer and a hive showed no question.
            Assert.Null(asked());

            TypePath(@"HKEY_CURRENT_USER\Software\MenuTests");
            Assert.True(OffersInEditMenu("Permissions"));
            Values.Items.Cast<ListViewItem>().First(a => (string)a.Tag == "a").Selected = true;
            // Value a holds "1"; as a REG_SZ its bytes begin 31 00, the UTF-16 code of that
            // character, which is checked after the window closes.
            WhenShown<RegeditSharp.EditForms.ViewBinaryForm>(form => { bytes = Named<TextBox>(form, "DataBox").Text; form.Close(); });
            Click("ViewBinaryTitle");
            // Setting Selected on c adds it to the selection, so both a and c are deleted and only
            // b is left.
            Values.Items.Cast<ListViewItem>().First(a => (string)a.Tag == "c").Selected = true;
            // With the values list focused, Delete acts on the selected values and not on the key.
            // Because the answer is Yes, asked() is no longer null afterwards.
            Values.Focus();
            Click("Delete");
            Assert.NotNull(asked());
        });
        Assert.StartsWith("31 00", bytes);
        using var key = Key(@"Software\MenuTests");
        Assert.Equal(new[] { "b" }, key.GetValueNames());
        Assert.Equal(new[] { "sub" }, key.GetSubKeyNames(), StringComparer.OrdinalIgnoreCase);
    }

    [Fact]
    public void ALanguageChangesEveryTextOfTheWindowAndIsRemembered()
    {
        try
        {
            WithWindow(() =>
            {
                // The French item is found by the CultureInfo in its Tag.
                All(Window.MainMenuStrip.Items).First(a => (a.Tag as CultureInfo)?.Name == "fr").PerformClick();
                Assert.Equal("Éditeur du Registre", Window.Text);
                Assert.Equal("&Fichier", MenuItem("MenuFile").Text);
                Assert.Equal("Ordinateur", Editor._RootNodeComputer.GetText(Tree));
                Assert.True(All(Window.MainMenuStrip.Items).First(a => (a.Tag as CultureInfo)?.Name == "fr").Checked);
                WhenShown<FindForm>(form =>
                {
                    // Each button of the find dialog must be wider than its French text needs.
                    Assert.All(form.Controls.OfType<Button>(), a => Assert.True(a.Width > TextRenderer.MeasureText(a.Text, a.Font).Width, a.Text));
                    form.Close();
                });
                Click("MenuFind");
            });
            // The choice is remembered outside the window, since it is still French after the
            // window has closed.
            Assert.Equal("fr", RegistryItemKey.GetCultureInfo().Name);
        }
        finally
        {
            RegistryItemKey.SetCultureInfo(null);
            // The current UI culture is set per thread, so it is reset on the UI thread, where the
            // window changed it.
            OnUiThread(() => CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture ?? CultureInfo.InstalledUICulture);
        }
    }

    [Fact]
    public void ThemeFontEnhancementsAndWindowPlaceAreSavedAndComeBackAtTheNextStart()
    {
        var place = new Rectangle(40, 50, 900, 600);
        // The test starts from all enhancements and no saved window place, so the second window's
        // state can only come from the first window.
        RegistryItemKey.SetEnhancement(EnhancementsRegistry.All);
        RegistryItemKey.SetLastWindowPosition(null);
        WithWindow(() =>
        {
            Click("ThemeDark");
            Assert.Equal(ThemeUtils.Theme.Dark, ThemeUtils.ForcedAppTheme);
            Assert.NotEqual(SystemColors.Window, Field<Panel>(Editor, "panelTreeViewHost").BackColor);
            // Mono draws a drop-down with its own renderer unless it is given the theme's.
            Assert.All(All(Window.MainMenuStrip.Items).Where(a => a.HasDropDownItems), a => Assert.Same(Window.MainMenuStrip.Renderer, a.DropDown.Renderer));
            var treeMenu = Field<ContextMenuStrip>(Editor, "ContextMenuTreeView");
            Assert.All(All(treeMenu.Items).Where(a => a.HasDropDownItems), a => Assert.Same(treeMenu.Renderer, a.DropDown.Renderer));

            // The font dialog is reached through the form's owner field; a bold 14 pt serif font
            // is set and OK is pressed.
            WhenShown<Form>(form =>
            {
                ((FontDialog)Field<CommonDialog>(form, "owner")).Font = new Font("DejaVu Serif", 14f, FontStyle.Bold);
                form.Controls.Cast<Control>().OfType<Button>().First(a => a.Text == "OK").PerformClick();
            });
            Click("MenuFont");
            Assert.Equal("DejaVu Serif", Tree.Font.Name);

            Click("EnhancementShowDate");
            // Clicking the checked item turns Show date off, which leaves All without ShowDate, as
            // asserted after the window closes.
            Assert.False(MenuItem("EnhancementShowDate").Checked);
            Window.Bounds = place;
        });
        Assert.Equal(EnhancementsRegistry.All & ~EnhancementsRegistry.ShowDate, RegistryItemKey.GetEnhancement());
        try
        {
            WithWindow(() =>
            {
                // A new window brings back the first window's bounds, dark theme and font.
                Assert.Equal(place, Window.Bounds);
                Assert.NotEqual(SystemColors.Window, Field<Panel>(Editor, "panelTreeViewHost").BackColor);
                Assert.Equal((Name: "DejaVu Serif", Size: 14f, Bold: true), (Tree.Font.Name, Tree.Font.Size, Tree.Font.Bold));
                Click("ThemeNone");
                Assert.Equal(ThemeUtils.Theme.None, ThemeUtils.ForcedAppTheme);
                Assert.Equal(SystemColors.Window, Field<Panel>(Editor, "panelTreeViewHost").BackColor);
            });
        }
        finally
        {
            RegistryItemKey.SetEnhancement(EnhancementsRegistry.All);
            // Enhancements are put back to All and this key tree is deleted; false makes a missing
            // key no error.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Regedit", false);
        }
    }

    [Fact]
    public void UpdatesFindANewerVersionOnTheServerAndNotAnEqualOne()
    {
        string folder = Path.Combine(Folder, "updates");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, $"RegeditSharp-{AutoUpdateService.CurrentVersion}.exe"), "same build");
        string root = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root);
        // Port 0 lets the system choose a free port; the listener is stopped at once so the stub
        // server can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        using var server = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(root, "stubs", "update-server", "update_server.py")}\" \"{folder}\" {port}") { UseShellExecute = false, RedirectStandardOutput = true });
        try
        {
            // Waits for the server's first line of output before any request is made.
            server.StandardOutput.ReadLine();
            Properties.Settings.Default["UpdateBaseUrl"] = $"http://127.0.0.1:{port}/";
            WithWindow(() =>
            {
                var message = AnswerMessage(DialogResult.OK);
                Click("MenuCheckUpdates");
                PumpUntil(() => message() is not null);
                Assert.Contains(Strings.UpdateNone, message());

                // A build numbered above the running version now sits beside the equal one, so the
                // check offers 99.1.0; the offer is answered No.
                File.WriteAllText(Path.Combine(folder, "RegeditSharp-99.1.0.exe"), "newer build");
                message = AnswerMessage(DialogResult.No);
                Click("MenuCheckUpdates");
                PumpUntil(() => message() is not null);
                Assert.Contains(string.Format(Strings.UpdateAvailable, "99.1.0"), message());
            });
            var newer = AutoUpdateService.GetLastVersionAvailableAsync().Result;
            using (var stream = AutoUpdateService.GetUpdateStreamAsync(newer).Result.Item1)
                Assert.Equal("newer build", new StreamReader(stream).ReadToEnd());
            // A build the server no longer has gives no update, not its error page.
            File.Delete(Path.Combine(folder, "RegeditSharp-99.1.0.exe"));
            Assert.Null(AutoUpdateService.GetUpdateStreamAsync(newer).Result.Item1);
        }
        finally
        {
            server.Kill();
            // Reset puts UpdateBaseUrl and every other setting back to its default.
            Properties.Settings.Default.Reset();
        }
    }
}
