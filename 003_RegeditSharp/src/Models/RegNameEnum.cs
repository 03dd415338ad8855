namespace RegeditSharp.Models;

/// <summary>
/// Registry value names the editor reads for extra information; each name is the value's name.
/// </summary>
public enum RegNameEnum
{
    DisplayName,
    ProductName,
    DeviceDesc,
    ProviderName,
    NeutralName,
    DisplayIcon,
    LowIcon,
    Icon,
    UninstallString
}
