namespace RegeditSharp.Models;

/// <summary>
/// Extra information shown beside keys and values; saved as one DWORD.
/// </summary>
[Flags]
public enum EnhancementsRegistry
{
    None = 0,
    ShowDefaultValue = 1,
    ShowProgramInfo = 2,
    ShowSID = 4,
    ShowBCD = 8,
    ShowIcon = 16,
    ShowDate = 32,
    ShowLocalizedText = 64,
    All = ShowDefaultValue | ShowProgramInfo | ShowSID | ShowBCD | ShowIcon | ShowDate | ShowLocalizedText
}
