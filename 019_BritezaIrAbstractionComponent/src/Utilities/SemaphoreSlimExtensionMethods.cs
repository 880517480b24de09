/*
 * Runs an async operation while holding a SemaphoreSlim. The semaphore is released in a finally
 * block whether the operation returns or throws.
 */
namespace Briteza.IrAbstractionComponent.Utilities {
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    internal static class SemaphoreSlimExtensionMethods {
        public static async Task<T> DoLockedOperation<T>(this SemaphoreSlim semLock, Func<CancellationToken, Task<T>> op, CancellationToken cancellationToken, Action<string> logAction = null) {
            var shouldReleaseGuard = true;

            try {
                try {
                    await semLock.WaitAsync(cancellationToken);
                } catch (OperationCanceledException) {
                    shouldReleaseGuard = false;
                    throw;
                }

                logAction?.Invoke("Got Lock - Executing Now");

                return await op(cancellationToken);
            } finally {
                if (shouldReleaseGuard) {
                    logAction?.Invoke("Releasing Lock");
                    semLock.Release();
                }
            }
        }
    }
}
