using System.Windows.Controls;
using Nortalor.Installer.ViewModels;

namespace Nortalor.Installer.Controls
{
  /// <summary>
  /// The setup's pages: each subscribes its events while it is shown.
  /// </summary>
  public class MyPage : Page {
    public MyPage() {
      Loaded += (sender, e) => SubscribeEvents();
      Unloaded += (sender, e) => UnSubscribeEvents();
    }

    public virtual void Dispose() {
    }

    public virtual void SubscribeEvents() {
    }

    public virtual void UnSubscribeEvents() {
    }

    /// <summary>
    /// Tells the page's view model that the page is left.
    /// </summary>
    protected void CallOnPageClosed() {
      (DataContext as BaseViewModel)?.OnPageClosed();
    }
  }
}
