/*
 * Runs asynchronous operations one at a time behind a SemaphoreSlim. The untyped overloads wrap
 * the operation so that it returns a dummy 0, then forward to the generic overload. The generic
 * overload waits for the semaphore, runs the operation with the same token, and releases the
 * semaphore in a finally block. Cancellation during the wait or the operation is swallowed and
 * yields default(T), while other exceptions propagate after the release.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Briteza.Tts.TheVoiceKeeper
{
   internal static class SemaphoreSlimExtensionMethods
   {
      public static Task DoLockedOperation(this SemaphoreSlim llock, Func<CancellationToken, Task> op)
      {
         return DoLockedOperation(llock, op, CancellationToken.None);
      }

      public static Task DoLockedOperation(this SemaphoreSlim llock, Func<CancellationToken, Task> op, CancellationToken cancellationToken)
      {
         return DoLockedOperation<Int32>(llock, async (ct) =>
         {
            await op(ct);
            return 0;
         }, cancellationToken);
      }

      public static async Task<T> DoLockedOperation<T>(this SemaphoreSlim llock, Func<CancellationToken, Task<T>> op, CancellationToken cancellationToken)
      {
         var result = default(T);
         var release = true;

         try
         {
            try
            {
               await llock.WaitAsync(cancellationToken);
            }
            catch (OperationCanceledException)
            {
               // the lock was never taken, so it must not be released
               release = false;
               return result;
            }

            try
            {
               // An OperationCanceledException from the operation returns default(T), such as null
               // for a reference type, and the finally block still releases.
               result = await op(cancellationToken);
            }
            catch (OperationCanceledException)
            {
               return result;
            }
         }
         finally
         {
            if (release)
            {
               llock.Release();
            }
         }

         return result;
      }
   }
}
