namespace Nortalor.Installer.Utils
{
  public static class Win32Utils {
    /// <summary>
    /// The system's text for a Windows (or Windows Installer) error code.
    /// </summary>
    public static string GetErrorMessage(int errorCode) => new System.ComponentModel.Win32Exception(errorCode).Message;
  }
}
