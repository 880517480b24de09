using System;
using System.Threading;
using System.Threading.Tasks;

namespace Briteza.Tts.Net
{
    internal static class SemaphoreSlimExtensionMethods
    {
        /// <summary>
        /// Runs op while holding the lock. Cancellation while waiting, or an
        /// OperationCanceledException from op, ends quietly; the lock is released only if it was
        /// taken. Other exceptions propagate after the release.
        /// </summary>
        public static async Task DoLockedOperation(this SemaphoreSlim llock, Func<CancellationToken, Task> op, CancellationToken cancellationToken)
        {
            try
            {
                await llock.WaitAsync(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            try
            {
                await op(cancellationToken);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                llock.Release();
            }
        }
    }
}
