/*
 * Runs the setup's custom-action assembly through the installer host in a separate mono process,
 * and checks what it leaves: the shortcut, the uninstall entry under HKEY_LOCAL_MACHINE, the
 * removed per-user keys and the started program. Each test gives the host a working folder of its
 * own, /NAME=value options and assembly paths, and first checks the host's exit code.
 */
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Text;
using Microsoft.Win32;

namespace RegeditSharp.Tests;

/// <summary>
/// A step of the setup that fails after the custom actions installed, so that they roll back.
/// </summary>
[RunInstaller(true)]
public class FailingInstaller : Installer
{
    /// <summary>
    /// Listed after the custom actions, its failure makes the host roll back every installer up to
    /// and including this one, in reverse order.
    /// </summary>
    public override void Install(IDictionary stateSaver) => throw new InstallException("a later step failed");
}

/// <summary>
/// The setup's custom actions, run by the installer host as Windows Installer runs them, each in
/// a folder of its own (Mono has no common Start menu: the shortcut is written there).
/// </summary>
public class CustomActionsTests : ScratchTest
{
    private const string ProductCode = "{6F1A2B3C-4D5E-6F70-8192-A3B4C5D6E7F8}";
    private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + ProductCode;

    /// <summary>
    /// Climbs from the test output folder to the first folder holding stubs, and takes the
    /// configuration from the folder above the output one, so Debug tests use the Debug build of
    /// the other project's net48 output.
    /// </summary>
    private static string Build(string project, string file)
    {
        string root = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root);
        string configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
        return Path.Combine(root, project, "bin", configuration, "net48", file);
    }

    /// <summary>
    /// The process's real user id, which the uninstall test puts into the user's SID.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("libc")]
    private static extern uint getuid();

    private static readonly string CustomActions = Build("002_NortalorInstallerCustomActions", "NortalorInstallerCustomActions.dll");

    private static int RunHost(string folder, params string[] args)
    {
        Directory.CreateDirectory(folder);
        // The host path and every argument are put in double quotes, so paths with spaces reach
        // the host as one argument each.
        var start = new ProcessStartInfo("mono", string.Join(" ", new[] { Build("stubs/installer-host", "InstallerHost.exe") }.Concat(args).Select(a => $"\"{a}\"")))
            { WorkingDirectory = folder, UseShellExecute = false };
        using var host = Process.Start(start);
        // A host that hangs fails the test after 60 seconds instead of blocking the run.
        Assert.True(host.WaitForExit(60000));
        return host.ExitCode;
    }

    /// <summary>
    /// The local path a shell link points at (its LinkInfo's LocalBasePathUnicode).
    /// </summary>
    private static string LinkTarget(string lnk)
    {
        // The int at offset 0 is the link header's size; LinkInfo is taken to follow it directly,
        // which holds when the link has no target ID list, and offset 0x1C of LinkInfo gives where
        // the UTF-16 local path starts.
        byte[] bytes = File.ReadAllBytes(lnk);
        int linkInfo = BitConverter.ToInt32(bytes, 0);
        string text = Encoding.Unicode.GetString(bytes, linkInfo + BitConverter.ToInt32(bytes, linkInfo + 0x1C), bytes.Length - linkInfo - BitConverter.ToInt32(bytes, linkInfo + 0x1C));
        // The path ends at its null terminator; the bytes after it are dropped.
        return text.Substring(0, text.IndexOf('\0'));
    }

    private static string MakeProgram(string folder)
    {
        Directory.CreateDirectory(folder);
        string program = Path.Combine(folder, "Nortalor.exe");
        // The program is a shell script that leaves a file named ran in its folder, so a test can
        // tell it was started.
        File.WriteAllText(program, $"#!/bin/sh\ntouch \"{folder}/ran\"\n");
        Process.Start("chmod", $"+x \"{program}\"").WaitForExit();
        return program;
    }

    [Fact]
    public void InstallLinksTheProgramAndCommitRegistersAndStartsIt()
    {
        string folder = Path.Combine(Folder, "install"), target = Path.Combine(folder, "app"), setup = Path.Combine(folder, "setup");
        string program = MakeProgram(target);
        // The host commits only after every Install succeeded, so exit code 0 means all installers
        // installed and committed.
        Assert.Equal(0, RunHost(folder, "/Action=install", $"/TARGETDIR={target}", $"/PRODUCTCODE={ProductCode}", $"/SETUPPATH={setup}", $"/LAUNCHEXE={program}", CustomActions));

        Assert.Equal(program, LinkTarget(Path.Combine(folder, "Nortalor.lnk")));
        using (var key = Registry.LocalMachine.OpenSubKey(UninstallKey))
        {
            string uninstaller = Path.Combine(setup, "nortalor_uninstaller.exe");
            Assert.Equal(new object[] { uninstaller, "0", $"\"{uninstaller}\" /maintenance", target },
                new[] { "DisplayIcon", "WindowsInstaller", "UninstallString", "InstallLocation" }.Select(a => key.GetValue(a)));
        }
        // Polls for up to 10 seconds, as the program writes its file from a process of its own.
        Assert.True(SpinWait.SpinUntil(() => File.Exists(Path.Combine(target, "ran")), 10000), "the program was not started");

        // An upgrade keeps the shortcut it has: it writes none.
        string upgrade = Path.Combine(Folder, "upgrade");
        Assert.Equal(0, RunHost(upgrade, "/Action=install", $"/TARGETDIR={target}", "/PREVIOUSVERSIONSINSTALLED=1.0.0", CustomActions));
        Assert.False(File.Exists(Path.Combine(upgrade, "Nortalor.lnk")));
    }

    [Fact]
    public void UninstallRemovesTheEntryThePerUserKeysAndTheShortcut()
    {
        string folder = Path.Combine(Folder, "uninstall"), target = Path.Combine(folder, "app");
        MakeProgram(target);
        Assert.Equal(0, RunHost(folder, "/Action=install", $"/TARGETDIR={target}", $"/PRODUCTCODE={ProductCode}", $"/SETUPPATH={folder}", CustomActions));
        // The signed-in user is this process's user, whose SID the stand-in makes of its uid.
        string applets = $@"S-1-22-1-{getuid()}\SOFTWARE\Microsoft\Windows\CurrentVersion\Applets\Nortalor";
        using (var key = Registry.Users.CreateSubKey(applets)) key.SetValue("LastPosition", "{}");

        // With /u the host calls Uninstall on each installer in reverse order, with no saved
        // state.
        Assert.Equal(0, RunHost(folder, "/u", "/Action=uninstall", $"/PRODUCTCODE={ProductCode}", CustomActions));
        Assert.Null(Registry.LocalMachine.OpenSubKey(UninstallKey));
        Assert.Null(Registry.Users.OpenSubKey(applets));
        Assert.False(File.Exists(Path.Combine(folder, "Nortalor.lnk")));
    }

    [Fact]
    public void AFailedInstallRollsBackTheShortcutItMade()
    {
        string folder = Path.Combine(Folder, "rollback"), target = Path.Combine(folder, "app");
        MakeProgram(target);
        // Exit code 1 means an Install threw and rollback ran.
        Assert.Equal(1, RunHost(folder, "/Action=install", $"/TARGETDIR={target}", CustomActions, typeof(FailingInstaller).Assembly.Location));
        Assert.False(File.Exists(Path.Combine(folder, "Nortalor.lnk")));
    }
}
