/*
 * Awaits a task without making the caller wait, and hands any exception to the optional logger so
 * it never escapes the async void method.
 */
using System;
using System.Threading.Tasks;

namespace Briteza.Tts.TheVoiceKeeper
{
   internal static class TaskExtensions
   {
      public static async void FireAndForget(this Task task, Action<String> logger)
      {
         try
         {
            await task.ConfigureAwait(false);
         }
         catch (Exception ex)
         {
            logger?.Invoke(String.Format("Exception thrown during FireAndForget.\n\t {0}", ex));
         }
      }
   }
}
