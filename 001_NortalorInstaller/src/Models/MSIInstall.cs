namespace Nortalor.Installer.Models
{
  /// <summary>
  /// One run of the setup: a fresh install, or in maintenance a repair or an uninstall.
  /// </summary>
  public class MSIInstall {
    public bool IsMaintenance { get; set; }
    public bool IsRepair { get; set; }
    public bool IsUninstall { get; set; }
    public bool IsMaintenanceUninstall => IsMaintenance && IsUninstall;
    public string InstallPath { get; set; }
    public string MSIExtractedPath { get; set; }
  }
}
