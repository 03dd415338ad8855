using System;
using RegeditSharp.Controls;
using RegeditSharp.Utils;

namespace RegeditSharp.Services;

public class FindQuery
{
    public string Search { get; set; }
    public string ComputerName { get; set; }
    public string FullPath { get; set; }
    /// <summary>
    /// Write-only from outside; read only through HasOneFlag and HasAllFlag. HasOneFlag(0) is
    /// always false, and HasAllFlag(0) is always true.
    /// </summary>
    public FIND_OPTIONS FindOptions { private get; set; }
    public FIND_TYPES FindTypes { get; set; }
    public Boolean IsPreviousSearch { get; set; }
    public Boolean IsForBenchamrk { get; set; }
    /// <summary>
    /// Both bounds default to the full DateTime range and may be set to null.
    /// </summary>
    public DateTime? MinDate { get; set; } = DateTime.MinValue;
    public DateTime? MaxDate { get; set; } = DateTime.MaxValue;
    public MyVirtualTreeNode SelectedNode { get; set; }
    
    /// <summary>
    /// Test multi-flag
    /// </summary>
    /// <param name="pFlags">flag wanted</param>
    /// <returns>true if has one flag</returns>
    public Boolean HasOneTypeFlag(FIND_TYPES pFlags) => (FindTypes & pFlags) != default(FIND_TYPES);
    /// <summary>
    /// Test multi-flag
    /// </summary>
    /// <param name="pFlags">flag wanted</param>
    /// <returns>true if has one flag</returns>
    public Boolean HasOneFlag(FIND_OPTIONS pFlags) => (FindOptions & pFlags) != default(FIND_OPTIONS);
    /// <summary>
    /// Test multi-flag, can have more
    /// </summary>
    /// <param name="pFlags">flag wanted</param>
    /// <returns>true if has all flag</returns>
    public Boolean HasAllFlag(FIND_OPTIONS pFlags) => (FindOptions & pFlags) == pFlags;
}
