/*
 * Holds one search hit: the node path, the matched value, the option that matched, and an optional
 * date. IsFoundInCurrentValues is set only after construction.
 */
using System;
using RegeditSharp.Utils;

namespace RegeditSharp.Services;

public class FindResult
{
    public FindResult()
    {
    }

    public FindResult(string pathNode, string value, FIND_OPTIONS type, DateTime? date) 
    {
        PathNode = pathNode;
        Value = value;
        Type = type;
        Date = date;
    }

    public string PathNode { get; set; }

    public string Value { get; set; }

    public DateTime? Date { get; set; }

    public FIND_OPTIONS Type { get; set; }

    public Boolean IsFoundInCurrentValues { get; set; }
}
