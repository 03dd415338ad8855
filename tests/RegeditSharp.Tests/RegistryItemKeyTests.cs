using System.Globalization;
using Microsoft.Win32;
using RegeditSharp.Models;

namespace RegeditSharp.Tests;

public class RegistryItemKeyTests : ScratchTest
{
    [Fact]
    public void GetRegistryKeyOpensFullAndComputerPrefixedPathsAndNullForAMissingKey()
    {
        using (var made = Registry.CurrentUser.CreateSubKey(@"Software\RegistryItemKeyTests\Paths\Sub"))
            made.SetValue("Name", "data");

        foreach (var path in new[] {
            @"HKEY_CURRENT_USER\Software\RegistryItemKeyTests\Paths\Sub",
            @"Computer\HKEY_CURRENT_USER\Software\RegistryItemKeyTests\Paths\Sub\",
            @"Ordinateur\HKCU\\Software\RegistryItemKeyTests\Paths\Sub" })
        {
            using var key = RegistryItemKey.GetRegistryKey(path);
            Assert.Equal("data", key?.GetValue("Name"));
        }
        Assert.Null(RegistryItemKey.GetRegistryKey(@"HKEY_CURRENT_USER\Software\RegistryItemKeyTests\Missing"));
        Assert.Null(RegistryItemKey.GetRegistryKey(@"Computer\HKEY_NOWHERE\Software"));
    }

    [Fact]
    public void SettingsReadBackAsWritten()
    {
        RegistryItemKey.AddFavorite("Fav", @"Computer\HKEY_CURRENT_USER\Software");
        Assert.Contains(new KeyValuePair<string, string>("Fav", @"Computer\HKEY_CURRENT_USER\Software"), RegistryItemKey.GetRegeditFavorites());
        RegistryItemKey.RemoveFavorite("Fav");
        Assert.DoesNotContain(RegistryItemKey.GetRegeditFavorites(), a => a.Key == "Fav");

        RegistryItemKey.SetCultureInfo(new CultureInfo("fr"));
        Assert.Equal("fr", RegistryItemKey.GetCultureInfo().Name);
        RegistryItemKey.SetCultureInfo(null);
        Assert.Equal(CultureInfo.CurrentUICulture, RegistryItemKey.GetCultureInfo());

        RegistryItemKey.SetFont(new Font(FontFamily.GenericSansSerif, 12.5f, FontStyle.Italic));
        using (var font = RegistryItemKey.GetFont())
        {
            Assert.Equal(FontFamily.GenericSansSerif.Name, font.FontFamily.Name);
            Assert.Equal(12.5f, font.Size);
            Assert.True(font.Italic);
        }

        RegistryItemKey.SetLastOpenedKeys([@"Computer\HKEY_CURRENT_USER", @"Computer\HKEY_LOCAL_MACHINE\SOFTWARE"]);
        Assert.Equal([@"Computer\HKEY_CURRENT_USER", @"Computer\HKEY_LOCAL_MACHINE\SOFTWARE"], RegistryItemKey.GetLastOpenedKeys());

        RegistryItemKey.SetLastWindowPosition(new RegistryItemKey.LastWindowPosition { Bounds = new Rectangle(10, 20, 640, 480), State = FormWindowState.Maximized });
        var position = RegistryItemKey.GetLastWindowPosition();
        Assert.Equal(new Rectangle(10, 20, 640, 480), position.Bounds);
        Assert.Equal(FormWindowState.Maximized, position.State);

        Assert.Equal(EnhancementsRegistry.All, RegistryItemKey.GetEnhancement());
        RegistryItemKey.SetEnhancement(EnhancementsRegistry.ShowSID | EnhancementsRegistry.ShowDate);
        Assert.Equal(EnhancementsRegistry.ShowSID | EnhancementsRegistry.ShowDate, RegistryItemKey.GetEnhancement());
        // The windows of the other tests open with the default font, place and enhancements.
        Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Regedit", false);
        Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Applets\Nortalor", false);
    }
}
