/*
 * Code-behind of the uninstall page: outside the designer it creates an UninstallPageViewModel for
 * the given install and binds it as DataContext, disposes it along with the page, and subscribes
 * no events.
 */
using System.Windows;
using System.Windows.Controls;
using Nortalor.Installer.Models;
using Nortalor.Installer.Controls;
using Nortalor.Installer.ViewModels;
using RegeditSharp.Registry;

namespace Nortalor.Installer.Views {
  /// <summary>
  /// Logique d'interaction pour UninstallPage.xaml
  /// </summary>
  public partial class UninstallPage : MyPage {
    UninstallPageViewModel viewModel;

    public UninstallPage(MSIInstall pInstall) {
      if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) {
        this.DataContext = viewModel = new UninstallPageViewModel(pInstall);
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
  }
}
