using System;
using System.Windows.Input;

namespace Nortalor.Installer.Utils
{
  /// <summary>
  /// A command the pages bind, running its action with the command parameter.
  /// </summary>
  public class Command : ICommand {
    private readonly Action<object> execute;

    public Command(Action<object> execute) {
      this.execute = execute;
    }

    public event EventHandler CanExecuteChanged { add { } remove { } }

    public bool CanExecute(object parameter) => true;

    public void Execute(object parameter) => execute(parameter);
  }
}
