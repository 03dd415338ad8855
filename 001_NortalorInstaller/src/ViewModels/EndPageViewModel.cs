/*
 * View model of the final page: it holds the install details, an icon taken from the system's
 * shell32.dll and LaunchCommand. That command starts the installed program unless the run was a
 * maintenance uninstall, then closes the main window.
 */
using Nortalor.Installer.Controls;
using Nortalor.Installer.Models;
using Nortalor.Installer.Utils;
using RegeditSharp.Registry;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Media;

namespace Nortalor.Installer.ViewModels {
  class EndPageViewModel : BaseViewModel {
    public MSIInstall Install { get; set; }
    public Command LaunchCommand { get; set; }
    const string CST_URL_POST_INSTALL = "https://www.product.example/exe-post-install";
    public ImageSource ExecuteImage { get; set; }

    public EndPageViewModel(MSIInstall pInstall) {
      this.Install = pInstall;
      // The null-conditional call leaves ExecuteImage null when no icon image is obtained.
      ExecuteImage = RegeditSharp.Utils.ShellIcon.GetImageFromExe($"{Environment.SystemDirectory}{Path.DirectorySeparatorChar}shell32.dll", 25)?.ToBitmapSource();
      // The window closes in every case after the launch attempt; only an exit code of 0 marks the
      // app as launched on the window.
      this.LaunchCommand = new Command(async (a) => {
        if (!this.Install.IsMaintenanceUninstall) {
          // Prefers an exe whose path contains Nortalor.exe, since true sorts before false;
          // otherwise the first exe found is used.
          var exitCode = ProcessUtils.ExecuteProcess(Directory.EnumerateFiles(this.Install.InstallPath, "*.exe").OrderByDescending(b => b.IndexOf("Nortalor.exe", StringComparison.OrdinalIgnoreCase) >= 0).FirstOrDefault());

          if (exitCode==0 && CurrentWindow!=null) {
            CurrentWindow.IsAppLaunched = true;
          }
        }

        this.CurrentWindow?.Close();
      });
    }

    public override void OnPageClosed() {
    }

    /* BEGIN POST INSTALL PART*/
    public async Task LaunchUrlPostInstall() {
      this.CurrentWindow.Activate();
    }

    public override void Dispose() {
      base.Dispose();
    }
  }
}
