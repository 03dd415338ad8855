using System.Configuration;

namespace RegeditSharp.Properties;

/// <summary>
/// The program's settings, read from its configuration file (app.config).
/// </summary>
internal sealed class Settings : ApplicationSettingsBase
{
    public static Settings Default { get; } = (Settings)Synchronized(new Settings());
}
