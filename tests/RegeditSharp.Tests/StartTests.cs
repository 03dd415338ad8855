/*
 * Runs the program's entry point on a UI thread with a French culture set. Meanwhile a second
 * thread waits up to 30 seconds for the main window to be created and shown. It then reads the
 * window's title through Invoke and closes the window, which lets Main return. The test checks the
 * French title and restores the culture afterwards.
 */
using System.Globalization;
using System.Reflection;
using System.Threading;
using RegeditSharp.Models;

namespace RegeditSharp.Tests;

public class StartTests : ScratchTest
{
    [Fact]
    public void MainOpensTheWindowInTheSavedLanguageAndEndsWhenItCloses()
    {
        RegistryItemKey.SetCultureInfo(new CultureInfo("fr"));
        string title = null;
        try
        {
            // Main is not public, so reflection is needed to call it.
            var main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            var closing = new Thread(() =>
            {
                MainFormMDI window = null;
                SpinWait.SpinUntil(() => (window = Application.OpenForms.OfType<MainFormMDI>().FirstOrDefault()) is { IsHandleCreated: true, Visible: true }, 30000);
                title = (string)window?.Invoke(new Func<string>(() => window.Text));
                // BeginInvoke queues the close without waiting, so this thread can end while the
                // UI thread is still running Main.
                window?.BeginInvoke(new Action(window.Close));
            });
            closing.Start();
            // Main returns only once the application context ends, after its window closed.
            OnUiThread(() => main.Invoke(null, [Array.Empty<string>()]));
            Assert.True(closing.Join(30000));
            Assert.Equal("Éditeur du Registre", title);
        }
        finally
        {
            RegistryItemKey.SetCultureInfo(null);
            OnUiThread(() => CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture ?? CultureInfo.InstalledUICulture);
        }
    }
}
