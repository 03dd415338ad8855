/*
 * Checks that GetRegistryKey opens the same key from three forms of path: a full hive path, a path
 * with a Computer prefix and a trailing backslash, and an Ordinateur-prefixed path using HKCU and
 * a doubled backslash. It also checks that GetRegistryKey gives null for a missing key or an
 * unknown hive.
 */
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
}
