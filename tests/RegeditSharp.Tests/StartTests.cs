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
        try
        {
            var main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { main.Invoke(null, [Array.Empty<string>()]); }
                catch (Exception e) { error = e; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            MainFormMDI window = null;
            Assert.True(SpinWait.SpinUntil(() => (window = Application.OpenForms.OfType<MainFormMDI>().FirstOrDefault()) is { IsHandleCreated: true, Visible: true }, 30000));
            Assert.Equal("Éditeur du Registre", (string)window.Invoke(new Func<string>(() => window.Text)));

            window.BeginInvoke(new Action(window.Close));
            Assert.True(thread.Join(30000), "Main did not return after its window closed");
            Assert.Null(error);
        }
        finally
        {
            RegistryItemKey.SetCultureInfo(null);
        }
    }
}
