namespace RegeditSharp;

/// <summary>
/// Keeps the application running while any of its forms is open and ends it when the last one
/// closes.
/// </summary>
internal class ApplicationContextMultipleForm : ApplicationContext
{
    private int _OpenForms;

    public ApplicationContextMultipleForm(params Form[] forms)
    {
        foreach (var form in forms)
        {
            _OpenForms++;
            form.FormClosed += (sender, e) =>
            {
                if (--_OpenForms == 0) ExitThread();
            };
            form.Show();
        }
    }
}
