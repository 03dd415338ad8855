using System;
using System.Diagnostics;

namespace RegeditSharp.Registry
{
  public static class ProcessUtils {
    /// <summary>
    /// Starts the program and returns without waiting for it: 0 once started, -1 when there is no
    /// program or it cannot start.
    /// </summary>
    public static int ExecuteProcess(string fileName) {
      try {
        return fileName != null && Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true }) != null ? 0 : -1;
      } catch (Exception ex) {
        Nortalor.Installer.Utils.MyDebug.WriteLine($"EX-ExecuteProcess {ex}");
        return -1;
      }
    }
  }
}
