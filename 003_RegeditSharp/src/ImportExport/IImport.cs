using System.Threading;

namespace RegeditSharp.ImportExport;

/// <summary>
/// One import format: reads its stream and sends each key and value to the builder.
/// </summary>
public interface IImport
{
    void Import(ImportBuilder pImportBuilder, string? strInitialCurrentKey = null, Action<ImportProgression>? callbackProgression = null, CancellationToken token = default);
}
