/*
 * Runs a synchronous function on the thread pool, returning its result or exception as a task.
 */
using System;
using System.Threading.Tasks;

namespace RegeditSharp.Utils;
internal class TaskUtil
{
	public static Task<T> ExecuteAsync<T>(Func<T> pFuncSync) 
	{
		TaskCompletionSource<T> tcs = new TaskCompletionSource<T>();

		Task.Run(() =>
		{
			try
            {
                T result = pFuncSync();
				
				tcs.TrySetResult(result);
            }
            catch (Exception e) 
			{
                // A thrown exception faults the returned task instead of escaping.
                tcs.TrySetException(e);
            }
        });
        
		
		
		return tcs.Task;
    }
}
