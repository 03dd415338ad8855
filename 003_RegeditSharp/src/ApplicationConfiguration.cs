namespace RegeditSharp;

/// <summary>
/// What the WinForms source generator writes on .NET 6 and later; net48 has no generator.
/// </summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
