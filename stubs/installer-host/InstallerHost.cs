// Stand-in for InstallUtil, which Windows Installer runs for the setup's custom actions (not the
// real one): it takes InstallUtil's command line, builds the InstallContext from its options and
// runs the installers of the assemblies named, in one transaction: Install then Commit, Rollback
// after a failed Install, or with /u Uninstall.
//
//   mono InstallerHost.exe [/u] [/LogFile=file] [/NAME=value ...] assembly.dll [...]
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;

static class InstallerHost
{
    static int Main(string[] args)
    {
        // An option starts with / or -; here an absolute path does too, so a file is not one.
        bool IsOption(string arg) => (arg.StartsWith("/") || arg.StartsWith("-")) && !File.Exists(arg);
        var context = new InstallContext(args.Where(IsOption).Select(a => a.Split(new[] { '=' }, 2)).FirstOrDefault(a => a[0].Substring(1).Equals("LogFile", StringComparison.OrdinalIgnoreCase))?.ElementAtOrDefault(1), new string[0]);
        foreach (var option in args.Where(IsOption).Select(a => a.Substring(1).Split(new[] { '=' }, 2)))
            context.Parameters[option[0]] = option.Length > 1 ? option[1] : "true";
        var installers = args.Where(a => !IsOption(a))
            .SelectMany(a => Assembly.LoadFrom(Path.GetFullPath(a)).GetTypes())
            .Where(a => typeof(Installer).IsAssignableFrom(a) && a.GetCustomAttribute<RunInstallerAttribute>()?.RunInstaller == true)
            .Select(a => (Installer)Activator.CreateInstance(a)).ToList();
        installers.ForEach(a => a.Context = context);
        try
        {
            if (context.IsParameterTrue("u"))
            {
                // There is no state saved by the install here.
                installers.AsEnumerable().Reverse().ToList().ForEach(a => a.Uninstall(null));
                return 0;
            }
            var states = installers.ToDictionary(a => a, a => (IDictionary)new Hashtable());
            int done = 0;
            try
            {
                for (; done < installers.Count; done++) installers[done].Install(states[installers[done]]);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Install failed, rolled back: {ex.Message}");
                for (int i = Math.Min(done, installers.Count - 1); i >= 0; i--)
                {
                    // Each installer rolls back, even when one before it fails to.
                    try { installers[i].Rollback(states[installers[i]]); }
                    catch (Exception rollbackError) { Console.Error.WriteLine($"Rollback failed: {rollbackError.Message}"); }
                }
                return 1;
            }
            installers.ForEach(a => a.Commit(states[a]));
            return 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex);
            return 1;
        }
    }
}
