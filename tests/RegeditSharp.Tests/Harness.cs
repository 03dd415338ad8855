using System.Threading;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RegeditSharp.Tests;

/// <summary>
/// Every test runs on the scratch registry that scratch.runsettings names (HOME and
/// MONO_REGISTRY_PATH); it is emptied before Mono's registry is first used.
/// </summary>
public abstract class ScratchTest
{
    public static readonly string Folder = EmptyScratchFolder();

    private static string EmptyScratchFolder()
    {
        string folder = Path.GetDirectoryName(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") ?? "");
        Assert.True(Path.GetFileName(folder) == "regeditsharp-tests" && Environment.GetEnvironmentVariable("HOME")?.StartsWith(folder) == true,
            "run the tests with scratch.runsettings");
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
        Directory.CreateDirectory(Environment.GetEnvironmentVariable("HOME"));
        return folder;
    }

    protected ScratchTest()
    {
        Assert.NotNull(Folder);
    }

    private static readonly System.Collections.Concurrent.BlockingCollection<Action> s_UiWork = StartUiThread();

    /// <summary>
    /// One STA thread runs every window of the tests: Mono's WinForms hands background work back
    /// to the first thread that made a window.
    /// </summary>
    private static System.Collections.Concurrent.BlockingCollection<Action> StartUiThread()
    {
        var work = new System.Collections.Concurrent.BlockingCollection<Action>();
        var thread = new Thread(() =>
        {
            foreach (var action in work.GetConsumingEnumerable()) action();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return work;
    }

    /// <summary>
    /// Runs the action on the UI thread and rethrows what it threw.
    /// </summary>
    protected static void OnUiThread(Action action)
    {
        Exception error = null;
        using var done = new ManualResetEventSlim();
        s_UiWork.Add(() =>
        {
            try { action(); }
            catch (Exception e) { error = e; }
            finally { done.Set(); }
        });
        Assert.True(done.Wait(TimeSpan.FromMinutes(2)), "the UI thread did not end");
        if (error is not null) throw new Exception("on the UI thread", error);
    }

    /// <summary>
    /// Lets the window handle its pending messages until the condition holds.
    /// </summary>
    protected static void PumpUntil(Func<bool> condition, int timeoutMs = 10000)
    {
        var end = DateTime.Now.AddMilliseconds(timeoutMs);
        while (!condition() && DateTime.Now < end)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
        Assert.True(condition(), "timed out");
    }
}
