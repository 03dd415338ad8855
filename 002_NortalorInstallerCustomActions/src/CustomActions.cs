/*
 * Installer custom actions that run during the setup's install, commit, uninstall and rollback
 * phases. Install creates an all-users Start-menu shortcut to Nortalor.exe on a reinstall or fresh
 * install and records that in the saved state. Commit rewrites the product's Add/Remove Programs
 * entry to point at a custom uninstaller, then may launch an executable as the active user.
 * Uninstall removes that entry and the per-user Applets keys, kills running Nortalor processes and
 * deletes the shortcut, while Rollback deletes the shortcut only when Install reports creating it.
 * Each phase first calls InstallLog so the static LogWrite writes to that phase's installer log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Nortalor.Installer.CustomActions
{
    internal class BrowserUtils
    {
        /// <summary>
        /// Looks up the user's chosen http handler under HKEY_USERS\&lt;pSID&gt;, then reads the
        /// default value of that ProgId's shell\open\command key in HKEY_CLASSES_ROOT. The result
        /// is the raw command-line string as stored there, or null when neither this lookup nor the
        /// fallback finds one.
        /// </summary>
        public static String GetDefaultWebBrowserParametrized(string pSID)
        {
            String val = null;
            string regPathIEIntegrationProgId = pSID + @"\Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";
            using (var rkShellAssoc = Registry.Users.OpenSubKey(regPathIEIntegrationProgId))
            {
                if (rkShellAssoc != null)
                {
                    // The "as string" cast yields null when the value is missing or not a string,
                    // which the next check treats like an absent choice.
                    string progId = rkShellAssoc.GetValue(@"ProgId") as string;
                    if (!String.IsNullOrEmpty(progId))
                    {
                        using (var browserPathKeyD = Registry.ClassesRoot.OpenSubKey(progId + @"\shell\open\command", false))
                        {
                            if (browserPathKeyD != null)
                                val = browserPathKeyD.GetValue(null) as string;
                        }
                    }
                }
            }
            // .Net Windows.Forms way to resolve missing path issue
            if (String.IsNullOrEmpty(val))
            {
                // The fallback runs when the user has no UserChoice key, its ProgId is empty, or
                // that ProgId has no open command.
                using (var browserPathKey = Registry.ClassesRoot.OpenSubKey(@"HTTP\shell\open\command", false))
                {
                    if (browserPathKey != null)
                        val = browserPathKey.GetValue(null) as string;
                }
            }
            return val;
        }
    }

    [RunInstaller(true)]
    public class CustomActions : System.Configuration.Install.Installer
    {
        /// <summary>
        /// Static so the static LogWrite can reach it; InstallLog sets it at the start of each
        /// phase, and until then LogWrite writes nothing.
        /// </summary>
        private static InstallContext StaticContext;

        const string GOOGLE_ANALYTICS_ID = "UA-XXXXXXXXX-X";
        /// <summary>
        /// These are the names looked up in Context.Parameters, a StringDictionary, so matching
        /// ignores case and a missing key reads as null.
        /// </summary>
        const string KEY_LOGFILE = "LOGFILE";
        const string KEY_LAUNCHEXE = "LAUNCHEXE";
        const string KEY_PRODUCTCODE = "PRODUCTCODE";
        const string KEY_SETUPPATH = "SETUPPATH";
        const string KEY_LINKKEY = "LINKKEY";
        const string KEY_REINSTALL = "REINSTALL";
        const string KEY_TARGETDIR = "TARGETDIR";
        const string KEY_PREVIOUSVERSIONSINSTALLED = "PREVIOUSVERSIONSINSTALLED";
        const string CST_APPLOCALDIRECTORAPPNAME = "Nortalor";
        bool IsShortcutInstalled = false;
        const string RegistryApplets = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Applets";

        /// <summary>
        /// Resolves to the Nortalor folder inside the roaming AppData of the account that runs the
        /// installer.
        /// </summary>
        private string RoamingDir
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CST_APPLOCALDIRECTORAPPNAME);
            }
        }

        #region Logging

        /// <summary>
        /// string.Format runs only when arguments are given, so a message with literal braces and
        /// no arguments is logged as is. Any formatting or logging error is swallowed so logging
        /// can never break an install phase.
        /// </summary>
        public static void LogWrite(string pMessage, params object[] args)
        {
            try
            {
                string logMessage = args == null || args.Length == 0 ? pMessage : string.Format(pMessage, args);

                StaticContext?.LogMessage(logMessage);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        static CustomActions()
        {
        }

        #region Helpers

        /// <summary>
        /// Must run before any logging in a phase, because it points StaticContext at this
        /// instance's context; the Action parameter falls back to "unknown".
        /// </summary>
        private void InstallLog()
        {
            StaticContext = Context;
            string vsAction = Context.Parameters.ContainsKey("Action") ? Context.Parameters["Action"] : "unknown";
            LogWrite("=========================");
            LogWrite("== CustomActions: " + vsAction + " ==");
            LogWrite("== {0} ==", DateTime.Now);
            LogWrite("========================");
        }

        private bool IsReinstall
        {
            get
            {
                // Both checks are needed: the key can be present with an empty value, which counts
                // as no reinstall.
                return Context.Parameters.ContainsKey(KEY_REINSTALL) && !String.IsNullOrEmpty(Context.Parameters[KEY_REINSTALL]);
            }
        }

        private string RaltarioLinkKey
        {
            get
            {
                // Returns null when LINKKEY is not passed.
                if (!Context.Parameters.ContainsKey(KEY_LINKKEY))
                    return null;
                return Context.Parameters[KEY_LINKKEY];
            }
        }

        #endregion

        #region Installer members

        public override void Install(IDictionary stateSaver)
        {
            InstallLog();
            LogWrite("<CustomActions:Install>");

            try
            {
                // The base call runs first, so any failure there skips the shortcut and goes to
                // the outer catch.
                base.Install(stateSaver);

                string version = Context.Parameters.ContainsKey(KEY_PREVIOUSVERSIONSINSTALLED) ? Context.Parameters[KEY_PREVIOUSVERSIONSINSTALLED] : null;
                string targetDir = Context.Parameters.ContainsKey(KEY_TARGETDIR) ? Context.Parameters[KEY_TARGETDIR] : null;

                // Makes the path absolute; a malformed path throws here and fails the install
                // through the outer catch.
                if (!String.IsNullOrEmpty(targetDir))
                    targetDir = new DirectoryInfo(targetDir).FullName;

                // A shortcut is made only on a reinstall or when no previous version is reported,
                // so an upgrade keeps the existing one.
                if (IsReinstall || String.IsNullOrEmpty(version))
                {
                    //shortcut
                    if (!String.IsNullOrEmpty(targetDir))
                    {
                        // A shortcut failure is swallowed, leaving the flag false, so the install
                        // still succeeds and Rollback will not delete a shortcut it did not make.
                        try
                        {
                            var nortalorPath = Path.Combine(targetDir, "Nortalor.exe");
                            var lnkPath = GetNortalorShortcutLNK();
                            Shortcut.CreateLink(nortalorPath, CST_APPLOCALDIRECTORAPPNAME, lnkPath);
                            // Rollback reads this flag, or the saved state when it runs on another
                            // instance, to remove only a shortcut this step created.
                            IsShortcutInstalled = true;
                            stateSaver[nameof(IsShortcutInstalled)] = true;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is shown and logged, then rethrown so the installer fails this
                // step and rolls back.
                MessageBox.Show($"ERROR : {ex}");
                LogWrite("EXCEPTION: {0}", ex);
                throw;
            }

            LogWrite("</CustomActions:Install>");
        }

        /// <summary>
        /// With product code {P} the values go under
        /// HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{P}; Registry.SetValue creates
        /// that key if it is missing. Removing ModifyPath and setting WindowsInstaller to "0" leave
        /// the custom uninstaller as the listed way to remove the product. Any error, such as
        /// Path.Combine throwing on a null setup path, is swallowed, so Commit continues.
        /// </summary>
        public void UpdateARPKeys(string pProductCode, string pSetupPath, string pTargetPath)
        {
            try
            {

                string productInstallerKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + pProductCode;
                string productInstallerKeyHKLM = @"HKEY_LOCAL_MACHINE\" + productInstallerKey;

                const string customUninstallerEXEName = @"nortalor_uninstaller.exe";
                var customUninstaller = Path.Combine(pSetupPath, customUninstallerEXEName);

                // With a setup path of C:\Setup this gives "C:\Setup\nortalor_uninstaller.exe"
                // /maintenance; the quotes keep paths with spaces intact.
                var undeinstallString = $"\"{customUninstaller}\" /maintenance";

                Registry.SetValue(productInstallerKeyHKLM, "DisplayIcon", customUninstaller); //icon in register
                Registry.SetValue(productInstallerKeyHKLM, @"WindowsInstaller", "0");
                Registry.SetValue(productInstallerKeyHKLM, @"UninstallString", undeinstallString);
                Registry.SetValue(productInstallerKeyHKLM, @"InstallLocation", pTargetPath);
                using (var productInstallerKeyHKLMSub = Registry.LocalMachine.OpenSubKey(productInstallerKey, true))
                {
                    productInstallerKeyHKLMSub?.DeleteValue("ModifyPath", false);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// An empty product code returns early, because the key path would then be the Uninstall
        /// key itself and DeleteSubKeyTree would remove every entry under it.
        /// </summary>
        public void DeleteARPKeys(string pProductCode)
        {
            try
            {
                if (String.IsNullOrEmpty(pProductCode))
                    return;

                string productInstallerKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + pProductCode;
                string productInstallerKeyHKLM = @"HKEY_LOCAL_MACHINE\" + productInstallerKey;

                using (var productInstallerKeyHKLMSub = Registry.LocalMachine.OpenSubKey(productInstallerKey, true))
                    productInstallerKeyHKLMSub?.DeleteValue("DisplayIcon", false);
                // The false argument means no error when the key is already gone.
                Registry.LocalMachine.DeleteSubKeyTree(productInstallerKey, false);

            }
            catch (Exception)
            {
            }
        }

        public override void Commit(IDictionary savedState)
        {
            InstallLog();
            LogWrite("<CustomActions:Commit>");

            try
            {
                // Parameters are read after the base commit; missing keys come back null and are
                // passed on as null.
                base.Commit(savedState);

                var productCode = Context.Parameters[KEY_PRODUCTCODE];
                var setupPath = Context.Parameters[KEY_SETUPPATH];
                if (!String.IsNullOrEmpty(setupPath))
                    setupPath = new DirectoryInfo(setupPath).FullName;

                var targetPath = Context.Parameters[KEY_TARGETDIR];
                if (!String.IsNullOrEmpty(targetPath))
                    targetPath = new DirectoryInfo(targetPath).FullName;

                UpdateARPKeys(productCode, setupPath, targetPath);

                // The executable runs only when LAUNCHEXE is given and the file exists. It is
                // started through ImpersonateUtils with the SID that GetActiveUserSID returns.
                if (Context.Parameters.ContainsKey(KEY_LAUNCHEXE))
                {
                    var laucnhExe = Context.Parameters[KEY_LAUNCHEXE];
                    if (File.Exists(laucnhExe))
                    {
                        ImpersonateUtils.LaunchWithSID(ImpersonateUtils.GetActiveUserSID(), laucnhExe);
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike Install, nothing is shown to the user; the error is logged and rethrown.
                LogWrite("EXCEPTION: {0}", ex);
                throw;
            }

            LogWrite("</CustomActions:Commit>");
        }

        /// <summary>
        /// Each read creates the folder when needed, typically C:\ProgramData\Nortalor, so callers
        /// get an existing directory.
        /// </summary>
        public static string AppLocalDir
        {
            get
            {
                string realAppDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CST_APPLOCALDIRECTORAPPNAME);
                if (!Directory.Exists(realAppDir))
                    Directory.CreateDirectory(realAppDir);
                return realAppDir;
            }
        }

        /// <summary>
        /// Install and DeleteShortcut both take the shortcut path from here, so the two always
        /// agree.
        /// </summary>
        private string GetNortalorShortcutLNK()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), "Nortalor.lnk");
        }

        private void DeleteShortcut()
        {
            try
            {
                string lnkShortCut = GetNortalorShortcutLNK();
                if (File.Exists(lnkShortCut))
                    File.Delete(lnkShortCut);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// HKEY_USERS lists only the loaded user hives, so profiles not loaded at this time keep
        /// their Applets key. Each SID has its own try, so one failing hive does not stop the rest.
        /// </summary>
        private void DeleteHKCRApplets()
        {

            try
            {
                foreach (string sid in Registry.Users.GetSubKeyNames())
                {
                    try
                    {
                        // For example
                        // S-1-5-21-1-2-3-1001\SOFTWARE\Microsoft\Windows\CurrentVersion\Applets\Nortalor;
                        // false means no error when the key is absent.
                        Registry.Users.DeleteSubKeyTree($@"{sid}\{RegistryApplets}\{CST_APPLOCALDIRECTORAPPNAME}", false);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Errors are logged and never rethrown, so the uninstall goes on. DeleteARPKeys and
        /// DeleteHKCRApplets already swallow their own errors, and the process kill has its own
        /// catch, so the shortcut is still deleted after a kill fails.
        /// </summary>
        public override void Uninstall(IDictionary savedState)
        {
            InstallLog();
            LogWrite("<CustomActions:Uninstall>");
            try
            {
                base.Uninstall(savedState);
                var productCode = Context.Parameters[KEY_PRODUCTCODE];
                DeleteARPKeys(productCode);
                DeleteHKCRApplets();
                try
                {
                    // The name is matched without the .exe extension. An error on one Kill ends
                    // the loop for the remaining processes.
                    var processes = Process.GetProcessesByName(CST_APPLOCALDIRECTORAPPNAME);
                    if (processes != null)
                    {
                        foreach (var proc in processes)
                        {
                            proc.Kill();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogWrite("EXCEPTION: {0}", ex);
                }
                DeleteShortcut();
            }
            catch (Exception ex)
            {
                LogWrite("EXCEPTIONA: {0}", ex);
            }
            LogWrite("</CustomActions:Uninstall>");
        }

        /// <summary>
        /// Errors are logged and not rethrown, so a failed shortcut delete does not stop the rest
        /// of the rollback.
        /// </summary>
        public override void Rollback(IDictionary savedState)
        {
            InstallLog();
            LogWrite("<CustomActions:Rollback>");
            try
            {
                base.Rollback(savedState);
                // This flag is set by Install on the same object, and saved in the state for another
                // one, so the shortcut is removed only when that run created it.
                if (IsShortcutInstalled || savedState?[nameof(IsShortcutInstalled)] is true)
                {
                    DeleteShortcut();
                }
            }
            catch (Exception ex)
            {
                LogWrite("EXCEPTION: {0}", ex);
            }
            LogWrite("</CustomActions:Rollback>");
        }

        #endregion
    }
}
