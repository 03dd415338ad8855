using System.Threading;
using System.Threading.Tasks;

namespace Nortalor.Installer.Utils
{
  public static class WaitHandleExtensions {
    /// <summary>
    /// True once the handle is signaled; false when the token is cancelled first.
    /// </summary>
    public static Task<bool> WaitOneAsync(this WaitHandle handle, CancellationToken token) {
      var result = new TaskCompletionSource<bool>();
      RegisteredWaitHandle registered = ThreadPool.RegisterWaitForSingleObject(handle, (state, timedOut) => result.TrySetResult(true), null, Timeout.Infinite, true);
      CancellationTokenRegistration cancel = token.Register(() => result.TrySetResult(false));
      result.Task.ContinueWith(a => { registered.Unregister(null); cancel.Dispose(); });
      return result.Task;
    }
  }
}
