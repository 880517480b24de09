using System;
using System.Threading;
using System.Threading.Tasks;

namespace Snap.Core.Utilities
{
    public static class SemaphoreSlimExtensionMethods
    {
        /// <summary>
        /// Perform 'cancellable locked operation' with the given <see cref="SemaphoreSlim"/>.  The lock is first
        /// attempted to be acquired using the given token.  If that is successful, the given operation is executed
        /// and the lock is released (assuming it was successfully acquired).
        /// </summary>
        public static Task DoLockedOperation(this SemaphoreSlim llock, Func<CancellationToken, Task> op, CancellationToken cancellationToken)
        {
            // Wraps the op so it can reuse the generic path. The dummy result 0 is discarded.
            return llock.DoLockedOperation(async ct => { await op(ct); return 0; }, cancellationToken);
        }

        /// <summary>
        /// Perform 'cancellable locked operation' with the given <see cref="SemaphoreSlim"/>.  The lock is first
        /// attempted to be acquired using the given token.  If both are successful, the given operation is executed
        /// and the lock is released (assuming it was successfully acquired).
        /// </summary>
        public static async Task<T> DoLockedOperation<T>(this SemaphoreSlim llock, Func<CancellationToken, Task<T>> op, CancellationToken cancellationToken)
        {
            // If cancellation happens while waiting or inside op, this returns default(T) instead
            // of throwing. Other exceptions propagate after the lock is released.
            var result = default(T);
            bool release = true;

            try
            {
                try
                {
                    await llock.WaitAsync(cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // The wait was cancelled, so the lock is not held and must not be released.
                    release = false;
                    return result;
                }

                try
                {
                    result = await op(cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // The finally block still releases the lock, because it was acquired.
                    return result;
                }
            }
            finally
            {
                if (release)
                    llock.Release();
            }

            return result;
        }
    }
}
