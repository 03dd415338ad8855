namespace RegeditSharp.ImportExport;

/// <summary>
/// One export format: ExportService walks a branch and hands each key and value to it.
/// </summary>
public interface IExport
{
    void WriteHeader();
    void WriteKey(string pPath);
    void WriteValue(string pName, Models.RegistryValueKindEx kind, object pVal);
    void WriteEndKey(string pPath);
    void WriteEnd();
}
