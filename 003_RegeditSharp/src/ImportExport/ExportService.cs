/*
 * Walks the registry and feeds an IExport writer. ExportReg writes one key's values and then
 * recurses depth-first into its subkeys, while ExportValues writes only the chosen values of one
 * key. Only the outermost call writes the header and end, and progress goes to an optional
 * callback.
 */
using System.Threading;
using static RegeditSharp.Models.RegistryItemKey;

namespace RegeditSharp.ImportExport;

internal class ExportService
{
	public static void ExportReg(IExport pExport, string strSelectedPath, bool bIsRoot = true, CancellationToken token = default, Action<int, int, int, string> callback = null)
	{
		if (token.IsCancellationRequested)
			return;
		if (bIsRoot)
		{
			pExport.WriteHeader();
		}
		var searchPaths = new List<string>();
		// A null path means all root hives from CST_ListRootRegistries are exported in turn.
		if(strSelectedPath == null)
			searchPaths.AddRange(Models.RegistryItemKey.CST_ListRootRegistries());
		else
			searchPaths.Add(strSelectedPath);
		
		foreach (string path in searchPaths)
		{
			if (callback != null)
				callback(1, 0, bIsRoot?1:0, path);
			// A SecurityException on a key skips that key and its subtree; the export goes on with
			// the next path.
			try
			{
				using var psCurrentReg = GetRegistryKey(path);
				if (psCurrentReg != null)
				{
					pExport.WriteKey(psCurrentReg.Name);

					foreach (var propName in psCurrentReg.GetValueNamesEnumerable())
					{
						if (token.IsCancellationRequested)
							return;
						var kind = psCurrentReg.GetValueKind(propName);
						// DoNotExpandEnvironmentNames keeps %VAR% references in expand-strings as
						// stored, rather than expanded.
						var val = psCurrentReg.GetValue(propName, null, Microsoft.Win32.RegistryValueOptions.DoNotExpandEnvironmentNames);
						pExport.WriteValue(propName, kind, val);
					}
					// The key is closed before its subkeys are visited, so every subkey comes out
					// as its own section after its parent instead of nested inside it.
					pExport.WriteEndKey(psCurrentReg?.Name);
					var count = psCurrentReg.SubKeyCount;
					if (count > 0)
					{
						if (callback != null)
							callback(0, 0, count, null);
						foreach (var psSubKeyName in psCurrentReg.GetSubKeyNamesEnumerable())
						{
							// Cancellation returns at once from every level, so the root call then
							// skips WriteEnd and the output is left unterminated.
							if (token.IsCancellationRequested)
								return;
							var strNewFullPath = path + @"\" + psSubKeyName;
							ExportReg(pExport, strNewFullPath, false, token, callback);
						}
					}
				}
			}
			catch (Exception cryEx) when (cryEx is System.Security.SecurityException)
			{

			}
		}
		if (bIsRoot)
		{
			pExport.WriteEnd();
		}
	}

	public static void ExportValues(IExport pExport, string strSelectedPath, string[] names, bool bIsRoot = true, CancellationToken token = default, Action<int, int, int, string> callback = null)
	{
		if (token.IsCancellationRequested)
			return;
		if (bIsRoot)
		{
			pExport.WriteHeader();
		}
		if (callback != null)
			callback(1, 0, bIsRoot ? 1 : 0, strSelectedPath);
		try
		{
			using var psCurrentReg = GetRegistryKey(strSelectedPath);
			if (psCurrentReg != null)
			{
				// No WriteKey is issued here; the values go straight to the writer, and the
				// callback fires once per value.
				foreach (var propName in names)
				{
					if (token.IsCancellationRequested)
						return;
					var kind = psCurrentReg.GetValueKind(propName);
					var val = psCurrentReg.GetValue(propName, null, Microsoft.Win32.RegistryValueOptions.DoNotExpandEnvironmentNames);
					pExport.WriteValue(propName, kind, val);
					if (callback != null)
						callback(1, 0, bIsRoot ? 1 : 0, strSelectedPath);
				}
			}
		}
		catch (Exception cryEx) when (cryEx is System.Security.SecurityException)
		{

		}
		
		if (bIsRoot)
		{
			pExport.WriteEnd();
		}
	}
}
