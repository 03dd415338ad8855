using RegeditSharp;
using RegeditSharp.Services;
using RegeditSharp.Utils;
using System.Globalization;

namespace RegeditSharp
{
    static class Program
    {
        internal static ApplicationContextMultipleForm AppContext { get; private set; } = null!;

        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(params string[] args)
        {
            AutoUpdateService.CleanOldExe();

            // Captured before the saved language is applied, so it keeps the system's neutral
            // two-letter culture (e.g. "en" rather than "en-US") as the default.
            ResourcesUtils.DefaultCurrentUICulture = new CultureInfo(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);

            System.Globalization.CultureInfo userLang = Models.RegistryItemKey.GetCultureInfo();
            // Without a saved language the system UI culture stays in effect.
            if (userLang != null)
                System.Globalization.CultureInfo.CurrentUICulture = userLang;

            // To customize application configuration such as set high DPI settings or default font,
            // see https://aka.ms/applicationconfiguration.
            ApplicationConfiguration.Initialize();
            // Assigned before Run so other code can reach the shared context while forms open and
            // close.
            AppContext = new ApplicationContextMultipleForm(new MainFormMDI());
            Application.Run(AppContext);
        }
    }
}
