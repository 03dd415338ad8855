/*
 * Applies imported registry data: it creates keys level by level, writes values and deletes keys
 * or values. When ComputerName is set it is put in front of the path in DeleteKey, WriteKey and
 * WriteValue. ImportProgression is a plain holder for a path, a value name and a position and
 * length.
 */
using System.Linq;
using static RegeditSharp.Models.RegistryItemKey;

namespace RegeditSharp.ImportExport;
public class ImportProgression
{
	public string RegPath;
	public string RegValue;
	public long Position;
	public long Length;
}
public class ImportBuilder
{
	public string ComputerName { get; set; }

	public void DeleteKey(string psFullName)
	{
		try
		{
			if (!string.IsNullOrEmpty(ComputerName))
			{
				psFullName = $"{ComputerName}{'\\'}{psFullName}";
			}
			var split = psFullName.Split('\\');
			// A single-segment path such as a bare hive is never deleted; "HKEY_CURRENT_USER\A\B"
			// opens parent "HKEY_CURRENT_USER\A" and deletes subtree "B".
			if (split.Length > 1)
			{
				var pkeyPath = string.Join('\\', split.SkipLast(1));
				var pname = split?.LastOrDefault();
				using var psKey = GetRegistryKey(pkeyPath, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.WriteKey);
				// Passing false means a missing subkey raises no error, and any other failure is
				// swallowed by the catch.
				psKey?.DeleteSubKeyTree(pname, false);
			}
		}
		catch (Exception)
		{
		}
	}

	public void DeleteValue(string pKeyFullName, string valueName)
	{
		try
		{
			using var psKey = GetRegistryKey(pKeyFullName, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.SetValue | System.Security.AccessControl.RegistryRights.Delete);
			psKey?.DeleteValue(valueName, false);
		}
		catch (Exception)
		{
		}
	}

	public void WriteKey(string psFullName)
	{
		if (!string.IsNullOrEmpty(ComputerName))
		{
			psFullName = $"{ComputerName}{'\\'}{psFullName}";
		}
		using var psKey = GetRegistryKey(psFullName);
		// Example "HKCU\A\B" with A missing: i=1 finds "HKCU\A" absent and creates "A" under
		// "HKCU"; i=2 then creates "B" under the new "HKCU\A".
		if (psKey == null) //not exist
		{
			var split = psFullName.Split('\\', StringSplitOptions.RemoveEmptyEntries);
			for (int i = 1; i < split.Length; i++)
			{
				var subKeyFullName = string.Join('\\', split.Take(i + 1));
				using var psKeyTest = GetRegistryKey(subKeyFullName);
				if (psKeyTest == null)//not exist
				{
					var hasSubName = string.Join('\\', split.Take(i));
					using var psKeyParent = GetRegistryKey(hasSubName, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.WriteKey);
					if (psKeyParent != null)
					{
						var subProp = split[i];
						psKeyParent.CreateSubKey(subProp);
					}
				}
			}
		}
	}
	public void WriteValue(string pRegFullName, string pPropName, Models.RegistryValueKindEx kind, object val)
	{
		if(!string.IsNullOrEmpty(ComputerName))
		{
			pRegFullName = $"{ComputerName}{'\\'}{pRegFullName}";
		}
		using var currentKey = GetRegistryKey(pRegFullName, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.SetValue);
		if (currentKey != null)
		{
			// "@" is how the default value is named in the import data; the registry stores it
			// under the empty name.
			if (pPropName == @"@") pPropName = string.Empty;

			// Raw byte payloads bypass SetValue and go to RegSetValueEx with the given kind; a
			// non-zero status is raised as a Win32Exception.
			if (val is byte[] bytes)
			{
				int result = RegSetValueEx(currentKey, pPropName, kind, bytes, bytes.Length);
				if (result != 0)
				{
					throw new System.ComponentModel.Win32Exception(result);
				}
			}
			else
			{
				switch (kind)
				{
					// Unsigned values are cast unchecked to signed with the same bits, so
					// 4294967295 is stored as -1, which is DWORD 0xFFFFFFFF.
					case Models.RegistryValueKindEx.DWord:
						if (val is uint)
							val = (int)(uint)val;
						break;
					case Models.RegistryValueKindEx.QWord:
						if (val is ulong)
							val = (long)(ulong)val;
						break;
				}
				if (val is byte[] valueBytes)
				{
					RegSetValueEx(currentKey, pPropName, kind, valueBytes, valueBytes.Length);
				}
				else
				{
					currentKey.SetValue(pPropName, val, kind);
				}
			}
		}
	}
}
