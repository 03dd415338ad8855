namespace RegeditSharp.Utils;

/// <summary>
/// Where a search looks and how it compares.
/// </summary>
[Flags]
public enum FIND_OPTIONS
{
    FIND_KEYS = 1,
    FIND_VALUES = 2,
    FIND_DATA = 4,
    FIND_ONLY_COMPLETE_WORD = 8,
    FIND_CASE_SENSITIVE = 16,
    FIND_REGEX = 32,
    FIND_BACKWARD = 64
}

/// <summary>
/// The kinds of value whose data a search compares.
/// </summary>
[Flags]
public enum FIND_TYPES
{
    REG_NONE = 1,
    REG_SZ = 2,
    REG_EXPAND_SZ = 4,
    REG_BINARY = 8,
    REG_DWORD = 16,
    REG_DWORD_BIG_ENDIAN = 32,
    REG_LINK = 64,
    REG_MULTI_SZ = 128,
    REG_RESOURCE_LIST = 256,
    REG_FULL_RESOURCE_DESCRIPTOR = 512,
    REG_RESOURCE_REQUIREMENTS_LIST = 1024,
    REG_QWORD = 2048,
    ALL = REG_NONE | REG_SZ | REG_EXPAND_SZ | REG_BINARY | REG_DWORD | REG_DWORD_BIG_ENDIAN | REG_LINK | REG_MULTI_SZ
        | REG_RESOURCE_LIST | REG_FULL_RESOURCE_DESCRIPTOR | REG_RESOURCE_REQUIREMENTS_LIST | REG_QWORD
}
