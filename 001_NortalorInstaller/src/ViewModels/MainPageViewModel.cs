/*
 * Drives the installer's first page. At construction it extracts the embedded MSI package to the
 * temp folder and, unless maintenance is forced, sets maintenance mode by comparing that package's
 * version with the installed product's version. One MSIInstall object is created here;
 * ContinueCommand fills it with the chosen folder and hands it to the ProgressPage that runs the
 * install. BrowseCommand publishes a picked folder through MessagingCenter, and closing the window
 * disposes the model, which deletes the extracted package. GetInstalledMSIPath finds an installed
 * copy's folder, first from installer properties and then from the uninstall registry key.
 */
using Microsoft.Win32;
using Nortalor.Installer.Controls;
using Nortalor.Installer.Models;
using Nortalor.Installer.MVVM;
using Nortalor.Installer.Strings;
using Nortalor.Installer.Utils;
using Nortalor.Installer.Views;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using static Nortalor.Installer.Utils.MSIInterop;
using MessageBox = System.Windows.MessageBox;

namespace Nortalor.Installer.ViewModels
{
    class MainPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Opened with the system's default handler by AcceptPolicyCommand.
        /// </summary>
        private const string URL_SHELBLOCK_PRIVACY_POLICY = "https://www.vendor-site.example/info/privacy-policies";
        /// <summary>
        /// These are backing fields for the bindable counters further down. Each one is changed
        /// only through SetProperty, so bound views are notified.
        /// </summary>
        private bool isProxyStarted;
        private int nbAdsBlocked;
        private int nbNoProxyCount;
        public Command ContinueCommand { get; set; }
        public Command BrowseCommand { get; set; }
        public Command AcceptPolicyCommand { get; set; }
        /// <summary>
        /// Holds the shared install settings. This same instance goes to each ProgressPage that
        /// ContinueCommand creates, so the folder and mode set here reach the install step.
        /// </summary>
        public MSIInstall Install { get; set; }

        /// <summary>
        /// Order matters here. Install must exist before the commands run and before
        /// ProcessExtractMSI fills MSIExtractedPath, because IsMSIAlreadyInstalled then opens that
        /// path.
        /// </summary>
        public MainPageViewModel()
        {
            // Dispose when close mainwindow
            CurrentWindow.Closing += CurrentWindow_Closing;

            Install = new MSIInstall();

            // Continue command
            ContinueCommand = new Command((pParam) =>
            {
                // Uninstall skips path validation and only asks for confirmation. Answering No
                // leaves the current page in place.
                if (Install.IsMaintenanceUninstall)
                {
                    if (MessageBox.Show(LocalizedStrings.Instance["CONFIRM_UNINSTALL_DESCRIPTION"],
                        LocalizedStrings.Instance["CONFIRM_UNINSTALL_TITLE"], MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        Install.InstallPath = pParam as string;
                        CurrentPage = new ProgressPage(Install);
                    }
                }
                else
                {
                    // Init Installer Path
                    Install.InstallPath = pParam as string;
                    // The Uri parse is the only path check. An absolute path such as C:\Program
                    // Files\App parses as a file URI and moves on to the progress page. A relative
                    // text such as App, or an empty string, throws UriFormatException and shows
                    // BAD_PATH.
                    try
                    {
                        // Check Path
                        Uri u = new Uri(Install.InstallPath, UriKind.Absolute);
                        // Check
                        CurrentPage = new ProgressPage(Install);
                    }
                    catch (UriFormatException)
                    {
                        MessageBox.Show(LocalizedStrings.Instance["BAD_PATH"], LocalizedStrings.Instance["ERROR"],
                                     MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    catch (Exception ex)
                    {
                        // Other failures show the full exception text instead. One example is a
                        // non-string or null parameter, which makes the Uri constructor throw
                        // ArgumentNullException.
                        MessageBox.Show(ex.ToString(), LocalizedStrings.Instance["ERROR"],
                                     MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            });

            // Browse command
            BrowseCommand = new Command((a) =>
            {
                // The dialog opens at the parent of the current text, so C:\Program Files\App
                // starts in C:\Program Files. A blank text, or a root such as C:\ that has no
                // parent, leaves SelectedPath null.
                FolderBrowserDialog dialog = new FolderBrowserDialog()
                {
                    RootFolder = Environment.SpecialFolder.Desktop,
                    SelectedPath = !string.IsNullOrWhiteSpace(a as string) ? new DirectoryInfo(a as string)?.Parent?.FullName : null
                };

                using (dialog)
                {
                    // Only an OK result publishes the folder, under the SetInstallDir message with
                    // this model as sender. Cancelling changes nothing.
                    if (DialogResult.OK == dialog.ShowDialog())
                        MessagingCenter.Send(this, "SetInstallDir", dialog.SelectedPath);
                }
            });

            // Accept policy command
            AcceptPolicyCommand = new Command((a) =>
            {
                Process.Start(URL_SHELBLOCK_PRIVACY_POLICY);
            });

            // When maintenance is forced, no package is extracted and IsMaintenance is set to true
            // directly. Otherwise, maintenance mode means the extracted package's version equals
            // the installed one.
            if (!IsForceMaintenance)
            {
                ProcessExtractMSI();

                Install.IsMaintenance = IsMSIAlreadyInstalled();
            }
            else
                Install.IsMaintenance = true;
        }

        /// <summary>
        /// Unsubscribes before disposing, so this handler disposes the model at most once.
        /// </summary>
        void CurrentWindow_Closing(object sender, CancelEventArgs e)
        {
            CurrentWindow.Closing -= CurrentWindow_Closing;
            Dispose();
        }
        /// <summary>
        /// Returns the install folder of the product whose code GetMSIProductCode gives. It tries
        /// the InstallLocation installer property first, then the InstallLocation value under that
        /// product's uninstall registry key. It returns null when both are empty or when no product
        /// code is found.
        /// </summary>
        internal string GetInstalledMSIPath()
        {
            string sMSIProductCode = GetMSIProductCode();
            if (!string.IsNullOrEmpty(sMSIProductCode))
            {
                string sMsiLocalPackagePath = GetMSIProperty(sMSIProductCode, MsiPropertyName.LocalPackage);

                string sMSIInstallPath = GetMSIProperty(sMSIProductCode, MsiPropertyName.InstallLocation);

                if (!string.IsNullOrEmpty(sMSIInstallPath))
                {
                    return sMSIInstallPath;
                }
                // Registry.GetValue returns null when the key or value is missing, and the as cast
                // gives null for a non-string value. Both cases fall through to null.
                sMSIInstallPath = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\Uninstall\" + sMSIProductCode,
                  "InstallLocation", null) as string;
                if (!string.IsNullOrEmpty(sMSIInstallPath))
                {
                    return sMSIInstallPath;

                }
            }
            return null;
        }
        /// <summary>
        /// Extract Msi resource in tmp file
        /// </summary>
        internal void ProcessExtractMSI()
        {
            try
            {
                // The package is written under a fixed name in the user's temp folder.
                string sFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), MSI_FINAL_RESOURCE_NAME);

                // MSIExtractedPath is set only when ExtractEmbeddedResourceInFile reports success,
                // so a false result leaves it unset.
                if (ExtractEmbeddedResourceInFile(MSI_RESOURCE_NAME, sFile))
                    Install.MSIExtractedPath = sFile;
            }
            catch (Exception ex)
            {
                // Any extraction error is shown as a warning and closes the window. Closing raises
                // Closing, which runs CurrentWindow_Closing and therefore Dispose.
                MessageBox.Show(ex.Message, LocalizedStrings.Instance["ERROR"], MessageBoxButton.OK, MessageBoxImage.Warning);
                CurrentWindow.Close();
            }
        }
        /// <summary>
        /// Deletes the extracted package if it still exists. Errors such as a locked file are only
        /// logged, so nothing here throws to Dispose.
        /// </summary>
        internal void DeleteExtractedMSI()
        {
            try
            {
                if (!string.IsNullOrEmpty(Install.MSIExtractedPath) && File.Exists(Install.MSIExtractedPath))
                    File.Delete(Install.MSIExtractedPath);
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(string.Format("EX-DeleteMSI:{0}", e));
            }
        }
        /// <summary>
        /// Removes the temp package before the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            DeleteExtractedMSI();
            base.Dispose();
        }
        #region Properties
        public bool IsProxyStarted
        {
            get { return isProxyStarted; }
            set { SetProperty(ref isProxyStarted, value); }
        }
        public int NbAdsBlocked
        {
            get { return nbAdsBlocked; }
            set { SetProperty(ref nbAdsBlocked, value); }
        }
        public int NbNoProxyCount
        {
            get { return nbNoProxyCount; }
            set { SetProperty(ref nbNoProxyCount, value); }
        }
        #endregion
        #region Accessors
        public string AppVersion => App.AppVersion.ToString();

        /// <summary>
        /// Returns true only when the extracted package's ProductVersion equals the VersionString
        /// of the installed product with the same ProductCode. Any failed installer call leaves
        /// false. For example, package 2.1.0 with 2.1.0 installed gives true, while 2.1.0 over
        /// 2.0.5, or with no installed product, gives false.
        /// </summary>
        public bool IsMSIAlreadyInstalled()
        {
            bool bIsInstalled = false;
            IntPtr pPackage = IntPtr.Zero;
            MSIInterop.INSTALLUILEVEL currentUiLevel = MSIInterop.INSTALLUILEVEL.INSTALLUILEVEL_NOCHANGE;

            // Installer UI is made silent while the package is opened. The previous level returned
            // here is restored in finally on every exit, including the early return.
            try
            {
                // Set silent mode
                currentUiLevel = MSIInterop.MsiSetInternalUI(
                    (MSIInterop.INSTALLUILEVEL.INSTALLUILEVEL_NONE |
                     MSIInterop.INSTALLUILEVEL.INSTALLUILEVEL_SOURCERESONLY |
                     MSIInterop.INSTALLUILEVEL.INSTALLUILEVEL_UACONLY),
                    IntPtr.Zero
                );

                MsiErrorCodes err = MsiOpenPackageEx(Install.MSIExtractedPath, 0, out pPackage);
                // A package that cannot be opened ends here with false, and finally still restores
                // the UI level.
                if (err != MsiErrorCodes.ERROR_SUCCESS)
                {
                    return bIsInstalled;
                }

                // check install info    
                StringBuilder productCode = new StringBuilder(1024);
                StringBuilder productVersion = new StringBuilder(1024);

                // Buffer sizes are passed in characters. The calls update them to the length
                // actually read.
                int productCodeLength = productCode.Capacity;
                int productVersionLength = productVersion.Capacity;

                err = MsiGetProperty(pPackage, "ProductCode", productCode, ref productCodeLength);
                if (err != MsiErrorCodes.ERROR_SUCCESS)
                {
                    // NOOP
                }
                else
                {
                    err = MsiGetProperty(pPackage, "ProductVersion", productVersion, ref productVersionLength);

                    if (err != MsiErrorCodes.ERROR_SUCCESS)
                    {
                        //NOOP
                    }
                    else
                    {
                        // check product version is same as installed one
                        StringBuilder installedVersionBuf = new StringBuilder(1024);
                        int installedVersionLength = installedVersionBuf.Capacity;

                        // This call fails when no product with this code is installed, which is
                        // the plain not-installed case and leaves false.
                        err = MSIInterop.MsiGetProductInfo(productCode.ToString(), "VersionString", installedVersionBuf, ref installedVersionLength);

                        if (err != MsiErrorCodes.ERROR_SUCCESS)
                        {
                            // NOOP
                        }
                        else
                        {
                            Version msiVersion = new Version(productVersion.ToString());
                            Version installedVersion = new Version(installedVersionBuf.ToString());

                            bIsInstalled = ((msiVersion == installedVersion) ? true : false);
                        }
                    }
                }
            }
            finally
            {
                // The package handle is closed only if it was opened.
                if (pPackage != IntPtr.Zero)
                    MSIInterop.MsiCloseHandle(pPackage);

                currentUiLevel = MSIInterop.MsiSetInternalUI(currentUiLevel, IntPtr.Zero);
            }

            return bIsInstalled;
        }
        #endregion
    }
}
