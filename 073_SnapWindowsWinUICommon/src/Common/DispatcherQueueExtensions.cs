/*
 * Lets code on any thread run work on a DispatcherQueue's thread and await the outcome. The
 * generic RunTaskAsync enqueues the delegate and passes its result or exception back through a
 * TaskCompletionSource. The Func<Task> and Action overloads wrap their delegate into that generic
 * form, so all three share one completion path.
 */
using Microsoft.UI.Dispatching;
using DispatcherQueuePriority = Microsoft.UI.Dispatching.DispatcherQueuePriority;

namespace Snap.Windows.WinUI.Common.Common;

public static class DispatcherQueueExtensions
{
    public static async Task<T> RunTaskAsync<T>(this DispatcherQueue dispatcher,
        Func<Task<T>> func, DispatcherQueuePriority priority = DispatcherQueuePriority.Normal)
    {
        var taskCompletionSource = new TaskCompletionSource<T>();
        dispatcher.TryEnqueue(priority, async () =>
        {
            try
            {
                // An Action that throws is caught here too, because its wrapper runs inside
                // func(), so the caller's await rethrows it.
                taskCompletionSource.SetResult(await func());
            }
            catch (Exception ex)
            {
                taskCompletionSource.SetException(ex);
            }
        });
        return await taskCompletionSource.Task;
    }

    public static async Task RunTaskAsync(this DispatcherQueue dispatcher, Func<Task> func,
        DispatcherQueuePriority priority = DispatcherQueuePriority.Normal)
    {
        await dispatcher.RunTaskAsync(async () =>
        {
            await func();
            return true;
        }, priority);
    }

    public static async Task RunTaskAsync(this DispatcherQueue dispatcher, Action action,
        DispatcherQueuePriority priority = DispatcherQueuePriority.Normal)
    {
        await dispatcher.RunTaskAsync(() =>
        {
            action();
            return Task.CompletedTask;
        }, priority);
    }
}
