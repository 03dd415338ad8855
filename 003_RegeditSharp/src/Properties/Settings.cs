using System.Configuration;

namespace RegeditSharp.Properties;

/// <summary>
/// The program's settings, read from its configuration file (app.config).
/// </summary>
internal sealed class Settings : ApplicationSettingsBase
{
    public static Settings Default { get; } = (Settings)Synchronized(new Settings());

    /// <summary>
    /// The address of the update server, which serves version.php and download.php.
    /// </summary>
    [ApplicationScopedSetting]
    [DefaultSettingValue("https://nortalor-updates.example/")]
    public string UpdateBaseUrl => (string)this[nameof(UpdateBaseUrl)];
}
