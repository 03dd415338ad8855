/*
 * Code-behind of the first page. It chooses between the install panel and the maintenance panel
 * from the view model's install state, and prefills the folder box. While the page is shown, it
 * listens for SetInstallDir messages from its view model. Repair sets the install flags and
 * continues through the view model's command with the box's path. Uninstall sets the flags and
 * moves to the uninstall page.
 */
using System;
using System.IO;
using System.Windows;
using Nortalor.Installer.Controls;
using Nortalor.Installer.MVVM;
using Nortalor.Installer.ViewModels;

namespace Nortalor.Installer.Views
{
  /// <summary>
  /// The first page: the installation folder and Install; when the program is already installed,
  /// Repair or Uninstall.
  /// </summary>
  public partial class MainPage : MyPage {
    readonly MainPageViewModel viewModel;

    public MainPage() {
      // The DataContext is set before InitializeComponent, so the XAML bindings find the view
      // model at once.
      this.DataContext = viewModel = new MainPageViewModel();
      this.InitializeComponent();
      bool isMaintenance = viewModel.Install.IsMaintenance;
      InstallPanel.Visibility = isMaintenance ? Visibility.Collapsed : Visibility.Visible;
      MaintenancePanel.Visibility = isMaintenance ? Visibility.Visible : Visibility.Collapsed;
      // Uses the installed product's folder when there is one, or else Nortalor under Program
      // Files.
      InstallPath.Text = viewModel.GetInstalledMSIPath() ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Nortalor");
    }

    public override void SubscribeEvents() {
      // The subscription holds this page in the static list, so the matching Unsubscribe on
      // Unloaded releases it.
      MessagingCenter.Subscribe<MainPageViewModel, string>(this, "SetInstallDir", (sender, path) => InstallPath.Text = path);
    }

    public override void UnSubscribeEvents() {
      MessagingCenter.Unsubscribe<MainPageViewModel, string>(this, "SetInstallDir");
    }

    private void Repair_Click(object sender, RoutedEventArgs e) {
      // Both flags are set explicitly, because an earlier Uninstall click may have left
      // IsUninstall true.
      viewModel.Install.IsRepair = true;
      viewModel.Install.IsUninstall = false;
      viewModel.ContinueCommand.Execute(InstallPath.Text);
    }

    private void Uninstall_Click(object sender, RoutedEventArgs e) {
      viewModel.Install.IsUninstall = true;
      viewModel.Install.IsRepair = false;
      viewModel.CurrentPage = new UninstallPage(viewModel.Install);
    }
  }
}
