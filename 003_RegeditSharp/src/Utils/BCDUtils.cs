using System.Text.RegularExpressions;

namespace RegeditSharp.Utils;

/// <summary>
/// Names of the boot configuration (BCD) objects that Windows gives well-known identifiers, as
/// bcdedit names them; the store keeps them under HKEY_LOCAL_MACHINE\BCD00000000\Objects.
/// </summary>
internal static class BCDUtils
{
    private static readonly Dictionary<Guid, (string Alias, string Description)> s_WellKnown = new()
    {
        [new Guid("9dea862c-5cdd-4e70-acc1-f32b344d4795")] = ("{bootmgr}", "Windows Boot Manager"),
        [new Guid("a5a30fa2-3d06-4e9f-b5f4-a01df9d1fcba")] = ("{fwbootmgr}", "Firmware Boot Manager"),
        [new Guid("b2721d73-1db4-4c62-bf78-c548a880142d")] = ("{memdiag}", "Windows Memory Tester"),
        [new Guid("466f5a88-0af2-4f76-9038-095b170dc21c")] = ("{ntldr}", "Legacy Windows Loader"),
        [new Guid("fa926493-6f1c-4193-a414-58f0b2456d1e")] = ("{current}", "Current boot entry"),
        [new Guid("1cae1eb7-a0df-4d4d-9851-4860e34ef535")] = ("{default}", "Default boot entry"),
        [new Guid("5189b25c-5558-4bf2-bca4-289b11bd29e2")] = ("{badmemory}", "RAM defects"),
        [new Guid("6efb52bf-1766-41db-a6b3-0ee5eff72bd7")] = ("{bootloadersettings}", "Boot loader settings"),
        [new Guid("4636856e-540f-4170-a130-a84776f4c654")] = ("{dbgsettings}", "Debugger settings"),
        [new Guid("0ce4991b-e6b3-4b16-b23c-5e0d9250e5d9")] = ("{emssettings}", "Emergency Management Services settings"),
        [new Guid("7ea2e1ac-2e61-4728-aaa3-896d9d0a9f0e")] = ("{globalsettings}", "Global settings"),
        [new Guid("7ff607e0-4395-11db-b0de-0800200c9a66")] = ("{hypervisorsettings}", "Hypervisor settings"),
        [new Guid("1afa9c49-16ab-4a5c-901b-212802da9460")] = ("{resumeloadersettings}", "Resume loader settings"),
        [new Guid("ae5534e0-a924-466c-b836-758539a3ee3a")] = ("{ramdiskoptions}", "Ramdisk options"),
    };

    private static readonly Regex s_ObjectPath = new(@"\\BCD\d+\\Objects\\(\{[0-9a-f-]+\})", RegexOptions.IgnoreCase);

    public static bool TryGetResourceFromGuid(Guid guid, out string resource)
    {
        resource = s_WellKnown.TryGetValue(guid, out var known) ? $"{known.Alias} {known.Description}" : null;
        return resource is not null;
    }

    /// <summary>
    /// For a path inside a BCD object's key, the object's alias and what it is.
    /// </summary>
    public static bool TryGetHelpFromRegistryPathGuid(string registryPath, out string title, out string text)
    {
        title = text = null;
        var match = s_ObjectPath.Match(registryPath ?? string.Empty);
        if (!match.Success || !s_WellKnown.TryGetValue(Guid.Parse(match.Groups[1].Value), out var known)) return false;
        title = known.Alias;
        text = known.Description;
        return true;
    }
}
