using Nortalor.Installer.Controls;
using Nortalor.Installer.Models;
using Nortalor.Installer.ViewModels;

namespace Nortalor.Installer.Views
{
  /// <summary>
  /// The last page: Finish starts the installed program (not after an uninstall) and closes.
  /// </summary>
  public partial class EndPage : MyPage {
    readonly EndPageViewModel viewModel;

    public EndPage(MSIInstall pInstall) {
      this.DataContext = viewModel = new EndPageViewModel(pInstall);
      this.InitializeComponent();
    }

    public override void Dispose() {
      base.Dispose();
      viewModel.Dispose();
    }
  }
}
