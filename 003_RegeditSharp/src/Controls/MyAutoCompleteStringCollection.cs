namespace RegeditSharp.Controls;

/// <summary>
/// The suggestions of the path box, rebuilt as the typed path changes.
/// </summary>
internal class MyAutoCompleteStringCollection : AutoCompleteStringCollection
{
}
