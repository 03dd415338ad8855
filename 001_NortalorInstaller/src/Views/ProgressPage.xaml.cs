/*
 * Code-behind of the progress page: once loaded it hooks the main window's Closing event and
 * queues LaunchInstallMSI on the dispatcher. For new installs and repairs, the install first makes
 * sure the .NET 7 desktop runtime is present, then asks the view model to install the extracted
 * MSI. Success navigates to the EndPage; a failure shows a message, goes back and calls
 * CallOnPageClosed. While the page is loaded, closing the window pauses the install, asks whether
 * to abort, and never lets the window close.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Nortalor.Installer.Models;
using Nortalor.Installer.Controls;
using System.Net.Http;
using System.IO;
using Nortalor.Installer.ViewModels;
using Nortalor.Installer.Strings;

namespace Nortalor.Installer.Views {
  /// <summary>
  /// Logique d'interaction pour ProgressPage.xaml
  /// </summary>
  public partial class ProgressPage : MyPage {
    ProgressPageViewModel viewModel = null;
    const string DOTNET7_URL = "https://download.visualstudio.microsoft.com/download/pr/04f1126b-2f97-45b8-838d-1844484af007/f9e892ad558abd3db479e16f65c762f3/windowsdesktop-runtime-7.0.1-win-x64.exe";
    const string DOTNET7_FRAMEWORK_NAME = "Microsoft.WindowsDesktop.App 7.0";

    public ProgressPage(MSIInstall pMSIInstall) {
      if (!DesignerProperties.GetIsInDesignMode(this)) {
        this.DataContext = viewModel = new ProgressPageViewModel(pMSIInstall);
      }

      this.InitializeComponent();
    }

    public override void Dispose() {
      base.Dispose();
      viewModel.Dispose();
    }

    public override void SubscribeEvents() {
    }

    public override void UnSubscribeEvents() {
    }

    public async Task LaunchInstallDotNet() {
      // Declining the download returns without error, so the MSI install goes on. Download or
      // launch errors are swallowed and judged only by the second presence check.
      if (!await viewModel.IsDotNetCorePresent(DOTNET7_FRAMEWORK_NAME)) {
        if (MessageBox.Show(LocalizedStrings.Instance["DOWNLOAD_DOTNET"], LocalizedStrings.Instance["DOWNLOAD_DOTNET_TITLE"], MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
          string sFileDotNet = null;
          try {
            sFileDotNet = await viewModel.DownloadExecutableAsync(DOTNET7_URL);
            if (sFileDotNet != null) {
              await viewModel.LaunchProcess(sFileDotNet);
            }
          } catch (Exception) {
          }

          // File.Exists returns false for null, so this is skipped when no file was downloaded.
          if (File.Exists(sFileDotNet)) {
            try {
              File.Delete(sFileDotNet);
            } catch (Exception) {
            }
          }

          if (!await viewModel.IsDotNetCorePresent(DOTNET7_FRAMEWORK_NAME)) {
            if (MessageBox.Show(LocalizedStrings.Instance["MISSING_DOTNET"], LocalizedStrings.Instance["DOWNLOAD_DOTNET_TITLE"], MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) {
              // Caught by the generic handler of LaunchInstallMSI, which shows this title as the
              // error message and leaves the page.
              throw new Exception(LocalizedStrings.Instance["DOWNLOAD_DOTNET_TITLE"]);
            }
          }
        }
      }


    }

    public async Task LaunchInstallMSI() {
      try {
        // The runtime check runs for a first install or for a repair, not for other maintenance
        // runs.
        if (!viewModel.Install.IsMaintenance || viewModel.Install.IsRepair) {
          await LaunchInstallDotNet();
        }

        if (await viewModel.InstallMSI(viewModel.Install.MSIExtractedPath)) {
          Dispatcher.Invoke(async () => {
            await Task.Delay(500); // let time to progress bar to achieve anim

            EndPage endPage = new EndPage(viewModel.Install);
            EndPageViewModel endPageViewModel = (EndPageViewModel)endPage.DataContext;

            if (!viewModel.Install.IsMaintenance) {
              // Once the end page has replaced this one, whose Closing handler refuses to close.
              endPage.Loaded += (sender, e) => endPageViewModel.LaunchCommand.Execute(null);
            }
            viewModel.Navigation.Navigate(endPage);
          });
        }
      } catch (Utils.MSIException ex) {
        Dispatcher.Invoke(() => {
          // User cancellation and a generic install failure leave silently; other codes show the
          // system message for the code, with the code in the title.
          if (ex.ErrorCode != Utils.MSIInterop.MsiErrorCodes.ERROR_INSTALL_USEREXIT &&
            ex.ErrorCode != Utils.MSIInterop.MsiErrorCodes.ERROR_INSTALL_FAILURE) {
            _ = MessageBox.Show(Utils.Win32Utils.GetErrorMessage(Convert.ToInt32(ex.ErrorCode)), string.Format("{0} {1}", LocalizedStrings.Instance["ERROR"], (uint)ex.ErrorCode), MessageBoxButton.OK, MessageBoxImage.Hand);
          }
          if (viewModel.Navigation.CanGoBack) {
            viewModel.Navigation.GoBack();
            viewModel.Navigation.RemoveBackEntry();
          }
          CallOnPageClosed();
        });
      } catch (Exception ex) {
        Dispatcher.Invoke(() => {
          _ = MessageBox.Show(ex.Message, LocalizedStrings.Instance["ERROR"], MessageBoxButton.OK, MessageBoxImage.Hand);
          if (viewModel.Navigation.CanGoBack) {
            viewModel.Navigation.GoBack();
            viewModel.Navigation.RemoveBackEntry();
          }
          CallOnPageClosed();
        });
      }
    }

    private void Page_Loaded(object sender, RoutedEventArgs e) {
      ((MainWindow)Application.Current.MainWindow).Closing += ProgressPage_Closing;
      // BeginInvoke defers the install until the Loaded handling has returned; the task it starts
      // is not awaited.
      Dispatcher.BeginInvoke(new Action(() => LaunchInstallMSI()));
    }

    private void Page_Unloaded(object sender, RoutedEventArgs e) {
      ((MainWindow)Application.Current.MainWindow).Closing -= ProgressPage_Closing;
    }

    private void ProgressPage_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
      // The install is paused while the confirmation box is open and resumed afterwards, even
      // after a cancel. e.Cancel is set in every case, so the window stays open while this handler
      // is attached.
      viewModel.PauseInstall();
      if (MessageBoxResult.Yes == MessageBox.Show(LocalizedStrings.Instance["CONFIRM_ABORT_INSTALL"], LocalizedStrings.Instance["CONFIRM"], MessageBoxButton.YesNo, MessageBoxImage.Question)) {
        viewModel.CancelInstall();
      }
      viewModel.ResumeInstall();
      e.Cancel = true;
    }
  }
}
