namespace RegeditSharp.Models;

/// <summary>
/// Every registry value kind Windows knows, numbered as its REG_* constants.
/// </summary>
public enum RegistryValueKindEx
{
    Unknown = -1,
    None = 0,
    String = 1,
    ExpandString = 2,
    Binary = 3,
    DWord = 4,
    DWordBigEndian = 5,
    Link = 6,
    MultiString = 7,
    ResourceList = 8,
    FullResourceDescriptor = 9,
    ResourceRequirementsList = 10,
    QWord = 11
}
