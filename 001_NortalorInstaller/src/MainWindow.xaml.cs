using System;
using System.Windows;
using System.Windows.Controls;
using Nortalor.Installer.Controls;
using Nortalor.Installer.Views;

namespace Nortalor.Installer
{
  /// <summary>
  /// The setup's window: its frame shows one page at a time, the first page once it is shown.
  /// </summary>
  public partial class MainWindow : Window {
    public MainWindow() {
      InitializeComponent();
      Loaded += (sender, e) => CurrentPage = new MainPage();
      Closed += (sender, e) => (CurrentPage as MyPage)?.Dispose();
    }

    /// <summary>
    /// The page shown; setting it navigates to the page, which stays in the journal for going back.
    /// </summary>
    public Page CurrentPage {
      get => Navigation.Content as Page;
      set => Navigation.Navigate(value);
    }

    /// <summary>
    /// Set once the installed program was started from the end page.
    /// </summary>
    public bool IsAppLaunched { get; set; }
  }
}
