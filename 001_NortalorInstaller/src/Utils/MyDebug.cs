namespace Nortalor.Installer.Utils
{
  /// <summary>
  /// The setup's trace, seen in a debugger or a trace listener.
  /// </summary>
  public static class MyDebug {
    public static void WriteLine(string message) => System.Diagnostics.Debug.WriteLine(message);
  }
}
