/*
 * Helpers for tasks: one observes a task without awaiting, logging its exception; the other
 * blocks, rethrowing the original exception rather than AggregateException.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Snap.Core.Utilities
{
  public static class TaskExtensions
  {
    public static async void FireAndForget(this Task task, ILogger logger = null)
    {
      try
      {
        await task.ConfigureAwait(false);
      }
      catch(Exception ex)
      {
        logger?.LogError(ex, "Exception thrown during FireAndForget.");
      }
    }

    public static void WaitUnwrapped(this Task task)
    {
      task.GetAwaiter().GetResult();
    }
  }
}
