namespace Nortalor.Installer.Shared.Models
{
  /// <summary>
  /// A reason offered on the uninstall page, with the question and hint of its message box.
  /// </summary>
  public class UninstallChoice {
    public string Answer { get; set; }
    public string Question { get; set; }
    public string Placeholder { get; set; }
  }
}
