/*
 * Runs the Windows Installer install, repair or uninstall for the shared MSIInstall and turns the
 * installer's callback messages into bound progress values. InstallMSI first waits until no other
 * installer holds the global execute mutex. It then silences the built-in UI, registers
 * OnMSIMessages as the external handler, builds the property command line and calls
 * MsiInstallProduct, restoring the previous handler afterwards. OnMSIMessages shows dialogs for
 * prompts and errors and keeps progress state in the g_ fields, Maximum, Progression and Step.
 * PauseInstall, ResumeInstall and CancelInstall reach that callback through a reset event and a
 * cancel flag.
 */
using Microsoft.Win32;
using Nortalor.Installer.Models;
using Nortalor.Installer.Strings;
using Nortalor.Installer.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using static Nortalor.Installer.Utils.MSIInterop;
using WinForms = System.Windows.Forms;

namespace Nortalor.Installer.ViewModels
{
    internal class ProgressPageViewModel : BaseViewModel
    {
        /// <summary>
        /// These are the progress scale and per-action step. Installer progress messages replace
        /// both during a run.
        /// </summary>
        private int maximum = 100;
        private int step = 10;
        private long progressionPercent;
        private bool isWaitingForMSI;
        private long progression;
        private bool isindeterminate;
        /// <summary>
        /// Created again by each InstallMSI call. CancelInstall cancels it to stop the wait for
        /// another installer.
        /// </summary>
        private CancellationTokenSource _ctsCancelWaitForMSI;
        /// <summary>
        /// The callback delegate is kept in a field so it stays reachable while native code can
        /// still call it.
        /// </summary>
        private MSIInterop.InstallUIHandler mNewHandler;
        public MSIInstall Install { get; set; }
        public long ProgressionPercent
        {
            get
            {
                // The value is computed from Progression and Maximum with integer division and
                // capped at 100. For example, 750 of 1000 gives 75, 999 of 1000 gives 99, and 1200
                // of 1000 gives 100. With Maximum 0 it is 100 only when Progression is also 0, and
                // 0 otherwise.
                return Math.Min(100, Maximum > 0 ? (Progression * 100) / Maximum : (Progression == Maximum ? 100L : 0L));
            }
            set
            {
                // The assignment is posted asynchronously to the page's dispatcher, so it can be
                // called from the installer's callback thread.
                CurrentPage.Dispatcher.BeginInvoke(new Action(() =>
                {
                    SetProperty(ref progressionPercent, value);
                }));
            }
        }
        public bool IsWaitingForMSI
        {
            get { return isWaitingForMSI; }
            set { SetProperty(ref isWaitingForMSI, value); }
        }
        public long Progression
        {
            get { return progression; }
            set
            {
                SetProperty(ref progression, value);
                // Each change also announces ProgressionPercent, because that value is derived
                // from this one.
                OnPropertyChanged(nameof(ProgressionPercent));

                if (ProgressionPercent < 0L)
                {
                }
            }
        }
        public int Maximum
        {
            get { return maximum; }
            set
            {
                SetProperty(ref maximum, value);
                // Changing the scale also announces ProgressionPercent again.
                OnPropertyChanged(nameof(ProgressionPercent));
            }
        }

        public bool IsIndeterminate
        {
            get { return isindeterminate; }
            set { SetProperty(ref isindeterminate, value); }
        }
        public int Step
        {
            get { return step; }
            set { SetProperty(ref step, value); }
        }

        /// <summary>
        /// Starts signaled, so messages flow. PauseInstall resets it, and OnMSIMessages then blocks
        /// the installer's thread until ResumeInstall sets it.
        /// </summary>
        private ManualResetEvent mPauseEvent = new ManualResetEvent(true);

        public ProgressPageViewModel(MSIInstall pInstall)
        {
            Install = pInstall;
        }
        /// <summary>
        /// Returns true when the named mutex does not exist or is free. Otherwise it awaits the
        /// mutex with pCancel. IsWaitingForMSI is true only during that wait and is cleared in
        /// finally on every path.
        /// </summary>
        public async Task<bool> IsMsiExecFree(TimeSpan maxWaitTime, CancellationToken pCancel)
        {
            Mutex vMutex = null;
            bool isMsiExecFree = false;
            try
            {
                // Synchronize rights are enough to wait on the mutex. Failing to open it means no
                // installer is running, so the check passes at once.
                if (!Mutex.TryOpenExisting("Global\\_MSIExecute", System.Security.AccessControl.MutexRights.Synchronize, out vMutex))
                {
                    isMsiExecFree = true;
                }
                else
                {
                    // A 1 ms probe sets the waiting flag only when the mutex is really held, so
                    // the UI shows waiting just in that case; a probe that takes it gives it back.
                    IsWaitingForMSI = !vMutex.WaitOne(1);
                    if (!IsWaitingForMSI) vMutex.ReleaseMutex();
                    // When the mutex is held, the result is what the cancellable WaitOneAsync
                    // yields. A false result makes InstallMSI throw ERROR_INSTALL_USEREXIT.
                    isMsiExecFree = !IsWaitingForMSI || await vMutex.WaitOneAsync(pCancel);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                IsWaitingForMSI = false;
            }
            return isMsiExecFree;
        }
        /// <summary>
        /// Returns true on success and throws MSIException otherwise. The code is
        /// ERROR_INSTALL_USEREXIT when the wait for another installer fails, ERROR_FILE_NOT_FOUND
        /// when no package path is found, or whatever MsiInstallProduct returned. A null
        /// pMSIfileName means maintenance on the installed product, so its cached package is used.
        /// </summary>
        public async Task<bool> InstallMSI(string pMSIfileName)
        {
            bool bOk = false;
            // Progress restarts at zero for each run.
            Progression = 0;
            InstallUIHandler vPreviousHandler = null;
            bool bMustDeleteMSI = false;
            try
            {
                // A fresh source per call means CancelInstall only affects the current wait.
                _ctsCancelWaitForMSI = new CancellationTokenSource();
                if (!await IsMsiExecFree(TimeSpan.MaxValue, _ctsCancelWaitForMSI.Token))
                {
                    throw new MSIException(MsiErrorCodes.ERROR_INSTALL_USEREXIT);
                }
                // The built-in UI is silenced, leaving only source resolution and UAC prompts to
                // Windows Installer, so other interaction goes to the external handler.
                MsiSetInternalUI(
                    MSIInterop.INSTALLUILEVEL.INSTALLUILEVEL_NONE |
                    MSIInterop.INSTALLUILEVEL.INSTALLUILEVEL_SOURCERESONLY |
                    MSIInterop.INSTALLUILEVEL.INSTALLUILEVEL_UACONLY,
                    IntPtr.Zero
                );
                INSTALLLOGMODE iLogMode;
                // These flags choose which message kinds MsiSetExternalUI forwards to
                // OnMSIMessages. A kind missing here never reaches its switch.
                iLogMode = INSTALLLOGMODE.INSTALLLOGMODE_FATALEXIT |
                                         INSTALLLOGMODE.INSTALLLOGMODE_ERROR |
                                         INSTALLLOGMODE.INSTALLLOGMODE_WARNING |
                                         INSTALLLOGMODE.INSTALLLOGMODE_USER |
                                         INSTALLLOGMODE.INSTALLLOGMODE_INFO |
                                         INSTALLLOGMODE.INSTALLLOGMODE_FILESINUSE |
                                         INSTALLLOGMODE.INSTALLLOGMODE_RESOLVESOURCE |
                                         INSTALLLOGMODE.INSTALLLOGMODE_OUTOFDISKSPACE |
                                         INSTALLLOGMODE.INSTALLLOGMODE_ACTIONSTART |
                                         INSTALLLOGMODE.INSTALLLOGMODE_ACTIONDATA |
                                         INSTALLLOGMODE.INSTALLLOGMODE_COMMONDATA |
                                         INSTALLLOGMODE.INSTALLLOGMODE_PROGRESS |
                                         INSTALLLOGMODE.INSTALLLOGMODE_INITIALIZE |
                                         INSTALLLOGMODE.INSTALLLOGMODE_TERMINATE |
                                         INSTALLLOGMODE.INSTALLLOGMODE_SHOWDIALOG;

                mNewHandler = new MSIInterop.InstallUIHandler(this.OnMSIMessages);

                // The previous handler is kept so finally can put it back. A null result means
                // nothing is restored.
                vPreviousHandler = MsiSetExternalUI(mNewHandler, iLogMode, IntPtr.Zero);
                MyDebug.WriteLine("vPreviousHandler : " + (vPreviousHandler == null ? "NULL" : "NON EMPTY"));

                // A maintenance repair gives REINSTALL=ALL followed by the reboot suffix, and an
                // uninstall gives REMOVE=ALL with the same suffix. A first install gives only the
                // suffix, after a leading space. Reboots are suppressed in every case.
                string insArgs = "";
                if (Install.IsMaintenance)
                {
                    if (Install.IsRepair)
                        insArgs = "REINSTALL=ALL";
                    else if (Install.IsUninstall)
                        insArgs = "REMOVE=ALL";
                }
                insArgs += " REBOOT=ReallySuppress REBOOTPROMPT=\"\"";
                // Install Process
                if (pMSIfileName == null)
                {
                    // Get MSI Path and others params
                    string sProdCode = GetMSIProductCode();
                    // Without an installed product code, pMSIfileName stays null and the check
                    // below throws ERROR_FILE_NOT_FOUND.
                    if (!string.IsNullOrEmpty(sProdCode))
                    {
                        var sLocalMsiPath = GetMSIProperty(sProdCode, MsiPropertyName.LocalPackage);
                        if (Install.IsRepair)
                        {
                            // Repair works on a temp copy of the cached package. The copy uses the
                            // same temp name as ProcessExtractMSI and overwrites that file, and
                            // finally deletes it. Uninstall uses the cached package directly.
                            pMSIfileName = Path.Combine(Path.GetTempPath(), MSI_FINAL_RESOURCE_NAME);
                            System.IO.File.Copy(sLocalMsiPath, pMSIfileName, true);
                            bMustDeleteMSI = true;
                        }
                        else
                            pMSIfileName = sLocalMsiPath;
                    }
                }
                if (string.IsNullOrEmpty(pMSIfileName))
                {
                    throw new MSIException(MsiErrorCodes.ERROR_FILE_NOT_FOUND);
                }
                // A quote inside the folder is written twice for the property syntax, so a"b
                // becomes a""b, and a null InstallPath gives an empty TARGETDIR. LINKKEY takes
                // HappinyLinkKey as it stands.
                MsiErrorCodes vRetMSI = MsiInstallProduct(pMSIfileName, "TARGETDIR=\"" + Install.InstallPath?.Replace("\"", "\"\"") + "\" LINKKEY=\"" + HappinyLinkKey + "\" " + insArgs);
                if (vRetMSI != MsiErrorCodes.ERROR_SUCCESS)
                {
                    throw new MSIException(vRetMSI);
                }
                bOk = true;
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                // Whether the install succeeded or threw, finally puts back the previous external
                // handler and removes the temp repair copy.
                if (vPreviousHandler != null)
                {
                    MsiSetExternalUI(vPreviousHandler, 0, IntPtr.Zero);
                }
                if (bMustDeleteMSI && File.Exists(pMSIfileName))
                    File.Delete(pMSIfileName);
            }
            return bOk;
        }

        /// <summary>
        /// Reads progress text made of pairs such as 1: 2 2: 1500 3: 0 4: 1 into an array where
        /// field n lands at index n-1, giving [2, 1500, 0, 1]. Missing fields stay 0, and text with
        /// no pair gives null. Only one-digit field numbers match.
        /// </summary>
        private int[] ParseProgressMessage(string pMessage)
        {
            int[] parameters = new int[4];
            Regex regex = new Regex(@"(\d): (\d+)");
            MatchCollection matches = regex.Matches(pMessage);
            bool found = false;

            foreach (Match match in matches)
            {
                found = true;
                int num = int.Parse(match.Groups[1].Value);
                int value = int.Parse(match.Groups[2].Value);
                parameters[num - 1] = value;
            }

            if (!found)
            {
                parameters = null;
            }

            return parameters;
        }
        /// <summary>
        /// Parses common-data messages the same way, with room for three fields. For example, 1: 0
        /// 2: 1033 gives [0, 1033, 0].
        /// </summary>
        private int[] ParseCommonDataMessage(string pMessage)
        {
            int[] parameters = new int[3];
            Regex regex = new Regex(@"(\d): (\d+)");
            MatchCollection matches = regex.Matches(pMessage);
            bool found = false;

            foreach (Match match in matches)
            {
                found = true;
                int num = int.Parse(match.Groups[1].Value);
                int value = int.Parse(match.Groups[2].Value);
                parameters[num - 1] = value;
            }

            if (!found)
            {
                parameters = null;
            }

            return parameters;
        }
        /// <summary>
        /// Pausing and resuming take effect at the next installer message, since only OnMSIMessages
        /// waits on the event.
        /// </summary>
        public void PauseInstall()
        {
            mPauseEvent.Reset();
        }
        public void ResumeInstall()
        {
            mPauseEvent.Set();
        }
        /// <summary>
        /// These fields hold progress state shared by successive OnMSIMessages calls in one run. A
        /// Reset progress message sets them up again.
        /// </summary>
        bool g_bEnableActionData;
        private int g_iProgressTotal;
        private int g_iProgress;
        private bool g_bForwardProgress;
        private bool g_bScriptInProgress;
        private int iCurPos;
        private bool g_bCancelInstall;
        private const int LANG_NEUTRAL = 0;
        private short g_wLANGID;
        /// <summary>
        /// Cancels the wait for another installer and sets the flag that makes OnMSIMessages answer
        /// IDCANCEL to every later non-blank message.
        /// </summary>
        public void CancelInstall()
        {
            _ctsCancelWaitForMSI?.Cancel();
            g_bCancelInstall = true;

        }
        bool bFirstTime = false;
        /// <summary>
        /// Windows Installer calls this for each forwarded message on its own thread, not the UI
        /// thread, and uses the returned value as the reply, such as a dialog button. Blank
        /// messages return DoNotHandle at once, without pausing or checking for cancel.
        /// </summary>
        public MSIInterop.IDVALUES OnMSIMessages(IntPtr context, UInt32 messageType, string message)
        {

            IDVALUES retValue = IDVALUES.DoNotHandle;
            if (string.IsNullOrWhiteSpace(message))
            {
                return retValue;
            }
            // Blocks here while paused, which holds the installer itself.
            mPauseEvent.WaitOne();
            // Splits messageType. The top byte is the message kind used by the switch, and the
            // lower 24 bits are flags; the dialog cases below use bits 0x0F for buttons and bits
            // 0xF0 for the icon.
            INSTALLMESSAGE installMessage = (INSTALLMESSAGE)(int)(messageType & 0xff000000);
            UInt32 messageValue = (messageType & 0x00FFFFFF);
            MyDebug.WriteLine(string.Format("OnMSIMessages: {0} {1}", installMessage, message));


            switch ((installMessage))
            {
                case INSTALLMESSAGE.INSTALLMESSAGE_RESOLVESOURCE:
                    {
                        retValue = IDVALUES.DoNotHandle;
                        break;
                    }
                case INSTALLMESSAGE.INSTALLMESSAGE_FILESINUSE:
                    {
                        EventWaitHandle vEvent;
                        // If another process has created this named event, it is signaled and IDOK
                        // is returned. Without the event, DoNotHandle is returned.
                        if (EventWaitHandle.TryOpenExisting("Global\\NortalorExitEvent", out vEvent))
                        {
                            vEvent.Set();
                            vEvent.Dispose();
                            retValue = IDVALUES.IDOK;
                        }
                        else
                            retValue = IDVALUES.DoNotHandle;
                        break;
                    }
                case INSTALLMESSAGE.INSTALLMESSAGE_RMFILESINUSE:
                    {
                        // The low bits hold Win32 MB_ button flags, which Windows Forms' buttons take
                        // as they are (WPF lacks some), and the result is returned as the installer reply.
                        retValue = (IDVALUES)WinForms.MessageBox.Show(message,
                                                             LocalizedStrings.Instance["APP_TITLE"],
                                                             (WinForms.MessageBoxButtons)(messageValue & 0x0F),
                                                             WinForms.MessageBoxIcon.Question);
                        break;
                    }
                case INSTALLMESSAGE.INSTALLMESSAGE_TERMINATE:
                    {
                        retValue = IDVALUES.IDOK;
                        break;
                    }
                case INSTALLMESSAGE.INSTALLMESSAGE_INITIALIZE:
                    {
                        retValue = IDVALUES.IDOK;
                        break;
                    }
                case INSTALLMESSAGE.INSTALLMESSAGE_SHOWDIALOG:
                    {
                        // These dialogs carry buttons from the flags and no icon.
                        retValue = (IDVALUES)WinForms.MessageBox.Show(message,
                                                             LocalizedStrings.Instance["APP_TITLE"],
                                                             (WinForms.MessageBoxButtons)(messageValue & 0x0F));
                        break;
                    }
                case INSTALLMESSAGE.INSTALLMESSAGE_USER:
                    {
                        // The icon comes from bits 0xF0 when any is set. Otherwise it falls back
                        // to 0x40, the Information value of MessageBoxIcon.
                        retValue = (IDVALUES)WinForms.MessageBox.Show(message,
                                                             LocalizedStrings.Instance["APP_TITLE"],
                                                             (WinForms.MessageBoxButtons)(messageValue & 0x0F),
                                                             (WinForms.MessageBoxIcon)((messageValue & 0xF0) != 0 ? messageValue & 0xF0 : 0x00000040));
                        break;
                    }
                case INSTALLMESSAGE.INSTALLMESSAGE_FATALEXIT:
                    {
                        // Fatal exits also fall back to the Information icon.
                        retValue = (IDVALUES)WinForms.MessageBox.Show(message,
                                                             LocalizedStrings.Instance["ERROR"],
                                                             (WinForms.MessageBoxButtons)(messageValue & 0x0F),
                                                             (WinForms.MessageBoxIcon)((messageValue & 0xF0) != 0 ? messageValue & 0xF0 : 0x00000040));

                        break;
                    }
                case INSTALLMESSAGE.INSTALLMESSAGE_ERROR:
                    {
                        // Errors fall back to 0x10, the Error value of MessageBoxIcon.
                        retValue = (IDVALUES)WinForms.MessageBox.Show(message,
                                                             LocalizedStrings.Instance["ERROR"],
                                                             (WinForms.MessageBoxButtons)(messageValue & 0x0F),
                                                             (WinForms.MessageBoxIcon)((messageValue & 0xF0) != 0 ? messageValue & 0xF0 : 0x00000010));
                        break;
                    }
                case INSTALLMESSAGE.INSTALLMESSAGE_WARNING:
                    {

                        // Warnings fall back to 0x30, the Warning value of MessageBoxIcon.
                        retValue = (IDVALUES)WinForms.MessageBox.Show(message,
                                                             LocalizedStrings.Instance["WARNING"],
                                                             (WinForms.MessageBoxButtons)(messageValue & 0x0F),
                                                             (WinForms.MessageBoxIcon)((messageValue & 0xF0) != 0 ? messageValue & 0xF0 : 0x00000030));
                        break;
                    }
                case INSTALLMESSAGE.INSTALLMESSAGE_ACTIONSTART:
                    {
                        // A new action stops per-message ticking until an ActionInfo progress
                        // message enables it again.
                        g_bEnableActionData = false;
                        break;
                    }
                case INSTALLMESSAGE.INSTALLMESSAGE_COMMONDATA:
                    {
                        // Only parsed messages get IDOK, and text without fields keeps
                        // DoNotHandle. The language field is stored, while caption and
                        // cancel-button data are accepted and not used.
                        int[] commonParams = ParseCommonDataMessage(message);
                        if (commonParams != null)
                        {
                            switch ((CommonDataAction)commonParams[(int)CommonDataParams.ActionCode])
                            {
                                case CommonDataAction.Language:
                                    {
                                        g_wLANGID = Convert.ToInt16(commonParams[(int)CommonDataParams.Data]);
                                        break;
                                    }
                                case CommonDataAction.Caption:
                                    {
                                        break;
                                    }
                                case CommonDataAction.CancelShow:
                                    {
                                        break;
                                    }
                            }
                            retValue = IDVALUES.IDOK;
                        }
                        break;
                    }
                case INSTALLMESSAGE.INSTALLMESSAGE_ACTIONDATA:
                    {
                        // Each action-data message moves the bar by Step, forward or back. This
                        // happens only when a total is known and the current action enabled
                        // ticking. For example, with Step 10, three messages move Progression from
                        // 200 to 230 in forward mode.
                        if (g_iProgressTotal != 0)
                        {
                            if (g_bEnableActionData)
                            {
                                if (g_bForwardProgress)
                                {
                                    Progression += Step;
                                }
                                else
                                {
                                    Progression -= Step;
                                }
                            }
                        }
                        break;
                    }
                case INSTALLMESSAGE.INSTALLMESSAGE_PROGRESS:
                    {

                        int[] progressParams = ParseProgressMessage(message);
                        if (progressParams != null)
                        {
                            switch ((ProgressAction)(int)(progressParams[(int)ProgressParams.MessageSubType]))
                            {
                                case ProgressAction.Reset:
                                    {
                                        // Reset starts a new phase. A total of 1000 with direction
                                        // 0 and no script gives Maximum 1000 and Progression 0. A
                                        // non-zero direction starts at 1000 and counts down, and a
                                        // script in progress shows the bar full at 1000.
                                        g_iProgressTotal = progressParams[(int)ProgressParams.Total];
                                        if (progressParams[(int)ProgressParams.Direction] == 0)
                                        {
                                            g_bForwardProgress = true;
                                        }
                                        else
                                        {
                                            g_bForwardProgress = false;
                                        }
                                        g_bScriptInProgress = (progressParams[(int)ProgressParams.ScriptInProgress] == 1) ? true : false;

                                        g_iProgress = (g_bForwardProgress ? 0 : g_iProgressTotal);
                                        Maximum = g_iProgressTotal;
                                        Progression = (g_bScriptInProgress ? (long)g_iProgressTotal : (long)g_iProgress);
                                        // Tick reports restart from zero for the new phase.
                                        iCurPos = 0;
                                        break;
                                    }
                                case ProgressAction.ActionInfo:
                                    {
                                        // A non-zero Enabled field makes later action-data
                                        // messages step by TickCount, and zero turns that off.
                                        if (progressParams[(int)ProgressParams.Enabled] != 0)
                                        {
                                            Step = progressParams[(int)ProgressParams.TickCount];
                                            g_bEnableActionData = true;
                                        }
                                        else
                                        {
                                            g_bEnableActionData = false;
                                        }
                                        break;
                                    }
                                case ProgressAction.ProgressReport:
                                    {
                                        // Reports that arrive while the total is 0, such as before
                                        // any Reset, are ignored.
                                        if (g_iProgressTotal != 0)
                                        {
                                            if (progressParams[(int)ProgressParams.Increment] != 0)
                                            {
                                                // Increments accumulate in iCurPos. With total 1000
                                                // and two increments of 250, iCurPos is 500, so both
                                                // directions show 500. After a third increment,
                                                // forward shows 750 and backward shows 1000 - 750 =
                                                // 250.
                                                iCurPos += progressParams[(int)ProgressParams.Increment];
                                                Progression = (g_bForwardProgress ? iCurPos : Maximum - iCurPos);
                                                IsIndeterminate = false;
                                            }
                                            else
                                            {
                                                // A zero increment marks the bar indeterminate only
                                                // while Progression is still 0.
                                                IsIndeterminate = Progression == 0;
                                            }
                                        }
                                        break;
                                    }
                                case ProgressAction.ProgressAddition:
                                    {
                                        // Extra ticks announced by the installer widen the scale
                                        // while Progression keeps its value, so the percentage
                                        // drops.
                                        Maximum += progressParams[(int)ProgressParams.NewTotal];
                                        break;
                                    }
                            }
                        }
                        break;
                    }
                case INSTALLMESSAGE.INSTALLMESSAGE_INFO:

                    break;
                case INSTALLMESSAGE.INSTALLMESSAGE_OUTOFDISKSPACE:
                    break;
                default:

                    break;
            }
            // Cancel overrides any reply chosen above, including a dialog answer just given.
            if (g_bCancelInstall)
            {
                return IDVALUES.IDCANCEL;
            }
            MyDebug.WriteLine(string.Format("RETURN {0} for {1} {2}", retValue, installMessage, message));
            return retValue;
        }
        /// <summary>
        /// Returns true as soon as a line from dotnet --list-runtimes starts with the prefix. The
        /// default matches Microsoft.WindowsDesktop.App 7.0.5 but not 6.0.1 or 8.0.0. A missing
        /// dotnet.exe or any other error returns false, and so does a null prefix, which reads all
        /// output first.
        /// </summary>
        public async Task<bool> IsDotNetCorePresent(string sDotNetFramework = "Microsoft.WindowsDesktop.App 7.0")
        {
            try
            {
                // must be launch under administrator rights
                using var vProc = Process.Start(new ProcessStartInfo
                {
                    FileName = "dotnet.exe",
                    Arguments = "--list-runtimes",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                });
                // Standard output is read before waiting, so a full pipe buffer cannot block the
                // child; disposing the process closes the pipe when a line matches.
                string sLine = null;
                while ((sLine = await vProc.StandardOutput.ReadLineAsync()) != null)
                {
                    if (sDotNetFramework != null && sLine.StartsWith(sDotNetFramework))
                    {
                        return true;
                    };
                }
                // Reached only when no line matched. The process is waited for before false is
                // returned.
                vProc.WaitForExit();
            }
            catch (Exception)
            {

            }
            return false;
        }
        /// <summary>
        /// Streams the response into a new temp file named by a 32-digit hex GUID plus .exe and
        /// returns its path, which the caller then owns. Errors propagate, including the exception
        /// GetStreamAsync throws for a non-success HTTP status.
        /// </summary>
        public async Task<string> DownloadExecutableAsync(string sUrl)
        {
            string sFile = null;
            try
            {
                using HttpClient vhtpClient = new HttpClient();
                using var sTreamToReadFrom = await vhtpClient.GetStreamAsync(sUrl);
                sFile = Path.GetTempPath() + Guid.NewGuid().ToString("N") + ".exe";
                using (FileStream vStreamFile = System.IO.File.OpenWrite(sFile))
                {
                    await sTreamToReadFrom.CopyToAsync(vStreamFile);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return sFile;
        }
        /// <summary>
        /// Starts the program, waits for it to finish and returns its exit code. Its output is read
        /// and discarded, and Process.Start errors such as a missing file propagate.
        /// </summary>
        public async Task<int> LaunchProcess(string psFileNameExe, string psArguments = null)
        {
            var vProc = Process.Start(new ProcessStartInfo
            {
                FileName = psFileNameExe,
                Arguments = psArguments,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            });
            // The redirected output is drained, so a child that writes much is not blocked on the pipe.
            await vProc.StandardOutput.ReadToEndAsync();
            // Called once the output stream has ended, so this wait only covers the final exit.
            vProc.WaitForExit();
            return vProc.ExitCode;
        }
    }
}
