/*
 * Task helpers: an already-completed Task, and a way to run a task without awaiting it while
 * logging any exception it throws, cancellations included.
 */
namespace Briteza.IrAbstractionComponent.Utilities {
    using System;
    using System.Threading.Tasks;
    using Logging;

#pragma warning disable SA1649 // File name should match first type name
    internal static class TaskUtilities {
#pragma warning restore SA1649 // File name should match first type name
        public static Task CompletedTask() {
            return Task.FromResult(false);
        }

        /// <summary>
        /// As an async void method it returns to the caller at its first await. With a null logger,
        /// exceptions are swallowed silently.
        /// </summary>
        public static async void FireAndForget(this Task task, ILogger logger) {
            try {
                await task.ConfigureAwait(false);
            } catch (Exception ex) {
                logger?.Error(ex);
            }
        }
    }
}
